/*
 * Revit external command that checks the user's connection, resets and reinitialises the plugin's
 * shared static state for the active document, then rotates the active view through a Rotateur
 * called with true. A failed connection check returns Cancelled, while a failed initialisation, a
 * false rotation result or an exception returns Failed.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using UTILS;

namespace PDV
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    public class _07_RotationH : IExternalCommand
    {

        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            UIApplication app = commandData.Application;
            Document doc = commandData.Application.ActiveUIDocument.Document;

            // The connection check comes first, so nothing is initialised when the user is not
            // connected.
            if (!RalneFen_Environnement.GLOBALDATA.SI.Connected)
            {
                TaskDialog.Show("Northwind Studio", "Veuillez vous connectez pour pouvoir utiliser le plugin");
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            // Static data is flushed before the language load and Init, so each run starts from
            // fresh state.
            INIT_Master.flushStatic();
            GLOBAL.chargeLangue(doc);
            bool ResultInit = INIT_Master.Init(doc, uidoc, app);
            if (!ResultInit) return Autodesk.Revit.UI.Result.Failed;

            RecuperateurPresentation.init(app, uidoc, doc);
            Rotateur rot = new Rotateur(uidoc, app, doc);

            try
            {
                // A false result ends as Failed without setting message.
                if (!rot.rotateView(true))
                    return Autodesk.Revit.UI.Result.Failed;
            }
            
            catch (System.Exception ex)
            {
                // An exception thrown during the rotation also ends it as Failed, with its message.
                message = ex.Message;
                return Autodesk.Revit.UI.Result.Failed;
            }
           
            return Autodesk.Revit.UI.Result.Succeeded;
        }        
    }
}
