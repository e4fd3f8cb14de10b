/*
 * Command that checks the session connection, resets and reloads shared data, initializes
 * RecuperateurPresentation, and then asks Rotateur to rotate the view, passing true.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using UTILS;

namespace PDV
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class _07_RotationH : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            UIApplication uiApp = commandData.Application;
            Document doc = commandData.Application.ActiveUIDocument.Document;

            // Unlike the main PDV command, this one checks the connection before flushing static
            // data.
            if (RalneFen_Environnement.GLOBALDATA.SI.Connected == false)
            {
                TaskDialog.Show("LanbeVan", "Veuillez vous connectez pour pouvoir utiliser le plugin");
                return Result.Cancelled;
            }

            INIT_Master.flushStatic();
            GLOBAL.chargeLangue(doc);
            if (INIT_Master.Init(doc, uidoc, uiApp) == false) { return Result.Failed; }
            RecuperateurPresentation.init(uiApp, uidoc, doc);
            Rotateur monRotateur = new Rotateur(uidoc, uiApp, doc);
            // An exception thrown during the rotation ends the command as Failed with its message.
            try
            {
                // A false return ends the command as Failed and leaves message unset, unlike the
                // exception path below.
                if (monRotateur.rotateView(true) == false) { return Result.Failed; }
            }
            catch (System.Exception ex) { message = ex.Message; return Result.Failed; }

            return Result.Succeeded;

            
        }
    }
}
