/*
 * Runs as a Revit command that asks the user for a line style, a filled region type, an element id
 * from a third list and a text prefix, then creates filled regions from UTILS_doc.vuesATraiter and
 * UTILS_doc.ceilingParNiveau and gives their boundary curves the chosen line style. The dataStorer
 * and UTILS_doc setup calls must succeed before the dialog opens. The dialog values are read only
 * on OK. All document changes run inside one transaction group, which is merged into a single undo
 * step at the end.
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
    public class ElreRex_FP_create : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            FilledRegionSelection viewUI = new FilledRegionSelection();
            dataStorer.init(doc);
            // A false result from either setup call ends the command as Cancelled before the
            // dialog shows or the document changes.
            if (!UTILS_doc.init(uidoc)) { return Autodesk.Revit.UI.Result.Cancelled; }
            if (!UTILS_doc.initInterface(viewUI)) { return Autodesk.Revit.UI.Result.Cancelled; }

            GraphicsStyle newLineStyle = null;
            ElementId newRegionType = null, newFilterId = null;
            if (viewUI.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The casts expect each combo box to hold a selected item of the matching wrapper
                // type, and the prefix is kept in shared UTILS_doc state instead of being passed
                // as an argument.
                newLineStyle = ((ItemLS)viewUI.cb_lt.SelectedItem).Value;
                newRegionType = ((ItemFRT)viewUI.cb_frt.SelectedItem).Value;
                newFilterId = ((ItemTS)viewUI.cb_txt.SelectedItem).Value;
                UTILS_doc.sma.prefixeFP = viewUI.tb_prefix.Text;
            }
            else { return Autodesk.Revit.UI.Result.Cancelled; }


            UTILS_FP utilsFP = new UTILS_FP();

            // A Revit TransactionGroup that is disposed while still started is rolled back, so any
            // early return inside this block discards what makeFilledRegions did.
            using (TransactionGroup outerTransGroup = new TransactionGroup(doc, "Création des faux-plafonds"))
            {
                outerTransGroup.Start();

                List<FilledRegion> regionList = utilsFP.makeFilledRegions(doc, UTILS_doc.vuesATraiter, UTILS_doc.ceilingParNiveau, newRegionType, newFilterId);
                // A null or empty region list ends the command as Failed, and the group's changes
                // are rolled back on disposal.
                if (regionList == null || regionList.Count < 1) { return Autodesk.Revit.UI.Result.Failed; }

                sketchBoundaryUtil sketchBoundaryUtil = new sketchBoundaryUtil(doc);
                // The curve elements returned here are the ones that receive the new line style
                // below.
                List<CurveElement> sketchList = sketchBoundaryUtil.ListBoundaryCorners(regionList);


                //ferme la transaction pour changer le linestyle des sketchlines
                Transaction trans = new Transaction(doc, "Changelinestyle");
                trans.Start();
                foreach (CurveElement sk in sketchList)
                {
                    sk.LineStyle = newLineStyle;
                }
                // Regenerating before the commit makes the line style change take effect inside
                // this transaction.
                doc.Regenerate();
                trans.Commit();
                // Assimilate merges the group's inner transactions into one undo entry.
                outerTransGroup.Assimilate();
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
