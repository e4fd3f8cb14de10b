/*
 * Works like the creation command: the same dialog, region creation, line style transaction and
 * single undo step. The one difference is the setup call, which is UTILS_doc.initReDraw on the
 * document instead of UTILS_doc.init on the UI document. The views and ceiling data passed to
 * makeFilledRegions are still read from UTILS_doc after setup.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Windows.Forms;

using Autodesk.Revit.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace RalmeRen
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ElreRex_FP_update : Autodesk.Revit.UI.IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            Document doc = commandData.Application.ActiveUIDocument.Document;
            FilledRegionSelection viewUI = new FilledRegionSelection();
            dataStorer.init(doc);
            // This is the only step that differs from the creation command. A false result cancels
            // before the dialog opens.
            if (!UTILS_doc.initReDraw(doc)) { return Autodesk.Revit.UI.Result.Cancelled; }
            if (!UTILS_doc.initInterface(viewUI)) { return Autodesk.Revit.UI.Result.Cancelled; }

            GraphicsStyle newLineStyle = null;
            ElementId newRegionType = null, newFilterId = null;
            // The selections are read only when the dialog closes with OK, and any other result
            // cancels without touching the document.
            if (viewUI.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                newLineStyle = ((ItemLS)viewUI.cb_lt.SelectedItem).Value;
                newRegionType = ((ItemFRT)viewUI.cb_frt.SelectedItem).Value;
                newFilterId = ((ItemTS)viewUI.cb_txt.SelectedItem).Value;
                UTILS_doc.sma.prefixeFP = viewUI.tb_prefix.Text;
            }
            else
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            // If the group is disposed without Assimilate, as on the Failed return below, Revit
            // rolls back everything done inside it.
            using (TransactionGroup t = new TransactionGroup(doc, "Création des faux-plafonds"))
            {
                t.Start();
                UTILS_FP utilsFP = new UTILS_FP();

                List<FilledRegion> regionList = utilsFP.makeFilledRegions(doc, UTILS_doc.vuesATraiter, UTILS_doc.ceilingParNiveau, newRegionType, newFilterId);
                // When no region comes back, the command reports Failed instead of Cancelled.
                if (regionList == null || regionList.Count < 1) { return Autodesk.Revit.UI.Result.Failed; }

                sketchBoundaryUtil sketchBoundaryUtil = new sketchBoundaryUtil(doc);
                List<CurveElement> sketchList = sketchBoundaryUtil.ListBoundaryCorners(regionList);

                //ferme la transaction pour changer le linestyle des sketchlines
                Transaction trans = new Transaction(doc, "Changelinestyle");
                // Setting LineStyle needs an open transaction. It is nested in the still-running
                // group.
                trans.Start();
                foreach (CurveElement sk in sketchList)
                {
                    sk.LineStyle = newLineStyle;
                }
                // The model is regenerated before the commit so the new line styles are applied in
                // this transaction.
                doc.Regenerate();
                trans.Commit();
                // Merges the region creation and the line style change into one undo entry.
                t.Assimilate();
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
