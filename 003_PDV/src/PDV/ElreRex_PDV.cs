/*
 * Runs the main PDV command. It resets static state, loads the language strings, checks the
 * session connection, initializes shared data and shows the IHM_PDV window. The dialog result and
 * the window's modeProduction pick the path: Abort fails, Yes with mode 0 deletes a saved
 * configuration, mode 1 produces cut-out plans, and mode 3 builds locating views and assembles
 * presentations inside one transaction group. Most exits call INIT_Master.flushStatic, and many
 * also dataStorer.release, so static data does not carry over to the next run.
 */
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using UTILS;
using UTILS_layout;
using System.Windows.Forms;

namespace PDV
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ElreRex_PDV : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //Récuperation des informations sur l'application et le document actif
            UIApplication uiApp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            // Static data is flushed before anything else, so no value from an earlier run is read
            // while the language for this document loads.
            INIT_Master.flushStatic();
            UTILS.GLOBAL.chargeLangue(doc);
            //Connexion obligatoire
            if (RalneFen_Environnement.GLOBALDATA.SI.Connected == false)
            {
                TaskDialog.Show("LanbeVan", "Veuillez vous connectez pour pouvoir utiliser le plugin");
                return Result.Cancelled;
            }
            if (INIT_Master.Init(doc, uidoc, uiApp) == false) { return Result.Failed; }
            IHM_PDV fenetre = new IHM_PDV(uiApp, uidoc, doc);

            // si la fenetre ne convient pas on sort du programme
            if (fenetre.isConform == false) { INIT_Master.flushStatic(); return Result.Failed; }
            fenetre.Text = GLOBAL.Langue["I_title"][GLOBAL.Language];
            fenetre.ShowDialog();

            // Si l'utilisateur annule 
            if (fenetre.DialogResult == DialogResult.Abort)
            {
                dataStorer.release();
                INIT_Master.flushStatic();
                return Result.Failed;

            }

            //Si l'utilisateur supprime un planDeMasse
            if (fenetre.DialogResult == DialogResult.Yes)
            {
                //-----------------------------------
                // 1) Suppression de vues de planDeMasse
                //-----------------------------------
                if (fenetre.modeProduction == 0)
                {

                    TaskDialog ConfirmDelete = new TaskDialog(GLOBAL.Langue["W_Title"][GLOBAL.Language]);
                    // The confirmation text names the sheet as number-name, and the same text is
                    // assigned to message, the command's out string.
                    ConfirmDelete.MainContent = message = GLOBAL.Langue["W_DEL_config"][GLOBAL.Language] + fenetre.selectedVS.SheetNumber + "-" + fenetre.selectedVS.Name + " ?";
                    ConfirmDelete.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                    TaskDialogResult tResult = ConfirmDelete.Show();
                    if (tResult == TaskDialogResult.Yes)
                    {
                        using (Transaction t = new Transaction(doc, GLOBAL.Langue["T_DEL_conf"][GLOBAL.Language]))
                        {
                            t.Start();
                            // The element to delete is found in DATA_savers.saversList by the
                            // selected sheet number, and it is deleted in its own transaction.
                            doc.Delete((DATA_savers.saversList[fenetre.selectedVS.SheetNumber]).Id);
                            t.Commit();
                        }

                        dataStorer.release();
                        INIT_Master.flushStatic();
                        return Result.Succeeded;

                    }
                    else

                    { dataStorer.release(); INIT_Master.flushStatic(); return Result.Succeeded; }
                }
                //-----------------------------
                //2) Mise en production simple
                //-----------------------------
                if (fenetre.modeProduction == 1)
                {
                    // The user confirms against the number of apartments to process; declining
                    // ends as Succeeded with nothing produced.
                    if (!RalneFen_Environnement.GLOBALDATA.SI.InterfaceDeConfirmation(MesDonnees.apptATraiter.Count)) { return Result.Succeeded; }
                    Createur_Plan_Detoure2 monCreateurDePlansDetoures = new Createur_Plan_Detoure2(commandData.Application, uidoc, doc);
                    monCreateurDePlansDetoures.checkBeforeProduction(); // verifie la présence de vues cibles
                    // Warnings are shown first and then errors, with true passed for errors; if
                    // either call returns false, the command stops as Cancelled before
                    // CreerContours runs.
                    if (!WARNINGS.showWarnings(monCreateurDePlansDetoures._msgWarnings, false)) { return Result.Cancelled; }
                    if (!WARNINGS.showWarnings(monCreateurDePlansDetoures._msgErrors, true)) { return Result.Cancelled; }
                    if (monCreateurDePlansDetoures.CreerContours())
                    {
                        INIT_Master.flushStatic();
                        RalneFen_Environnement.GLOBALDATA.SI.liberePlans();
                        return Result.Succeeded;
                    }

                    else { dataStorer.release(); INIT_Master.flushStatic(); RalneFen_Environnement.GLOBALDATA.SI.liberePlans(); return Result.Failed; }

                }
                else if (fenetre.modeProduction == 3)
                {
                    bool isSuccessful = false;
                    // The group gathers every transaction of both steps, and Assimilate merges
                    // them into one undo entry whatever the outcome.
                    using (TransactionGroup tGrp = new TransactionGroup(doc))
                    {
                        tGrp.Start(GLOBAL.Langue["T_NEW_conf"][GLOBAL.Language]);
                        if (DATA_Interface.reperage_Active)
                        {
                            CreateurReperage monCreateurDeReperage = new CreateurReperage(commandData.Application, uidoc, doc);
                            // Contours come after view creation because appliqueContours searches
                            // the host for views already tagged "reperage".
                            if (monCreateurDeReperage.CreerReperageHub())
                            {
                                {
                                    monCreateurDeReperage.creerContourHub();
                                }
                            }
                        }
                        AssembleurPresentation monAssembleurPresentation = new AssembleurPresentation(doc, uidoc, commandData.Application);
                        if (monAssembleurPresentation.assemblePresentationHub())
                        {
                            isSuccessful = true;
                            INIT_Master.flushStatic();
                        }
                        else
                        {
                            isSuccessful = false;
                            dataStorer.release();
                            INIT_Master.flushStatic();
                        }
                        tGrp.Assimilate();
                    }
                    // A failed assembly ends as Cancelled rather than Failed.
                    if (isSuccessful)
                    {
                        return Result.Succeeded;
                    }
                    else
                    {
                        return Result.Cancelled;
                    }
                }
            }
            // OK ends as Succeeded. Any other result, including Yes with a mode other than 0, 1 or
            // 3, reaches the last lines and also ends as Succeeded.
            if (fenetre.DialogResult == DialogResult.OK)
            {
                dataStorer.release();
                INIT_Master.flushStatic();
                return Result.Succeeded;
            }
            INIT_Master.flushStatic();
            dataStorer.release();
            return Result.Succeeded;

        }
    }
}
