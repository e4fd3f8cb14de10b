/*
 * Handles an external command. It resets shared static state, loads the interface language, checks
 * the user's connection and initialisation, then shows IHM_PDV and acts on its DialogResult and
 * modeProduction. Yes with mode 0 deletes a saved presentation configuration, and Yes with mode 1
 * runs the batch detouring. Yes with mode 3 builds marking plans, when enabled, and assembles
 * presentations inside one transaction group. Most exits call INIT_Master.flushStatic, and many
 * also call dataStorer.release, because the static classes used here keep their values between
 * runs. dataStorer keeps the Extensible Storage schema and the last values read in static fields:
 * init must load the schema before store or retrieve is used, and callers read the retrieved
 * fields right after retrieve.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Autodesk.Revit.Attributes;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using UTILS;
using UTILS_layout;

using View = Autodesk.Revit.DB.View;



namespace PDV
{
    /// <summary>
    ///     This is the entry point of the external command, as required by the IExternalCommand interface. 
    ///     The external command is set up to be a modal command. 
    ///     It calls a form to get user input.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ElreRex_PDV : IExternalCommand
    {
        /// <summary>
        /// Succeeded is returned not only after work is done but also when the user declines the
        /// deletion or the batch confirmation.
        /// </summary>
        public Result Execute(ExternalCommandData commandData,
                              ref string message,
                              ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            ViewSheet sheetSource = null;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            // Clears static state left by an earlier run before the language table and Init fill
            // it again.
            INIT_Master.flushStatic();
            GLOBAL.chargeLangue(doc);

            // Returns before Init, so nothing is loaded or flushed on this path.
            if (!RalneFen_Environnement.GLOBALDATA.SI.Connected)
            {
                TaskDialog.Show("LanbeVan", "Veuillez vous connectez pour pouvoir utiliser le plugin");
                return Result.Cancelled;
            }


            // A false result ends the command as Failed before the form is built.
            if (!INIT_Master.Init(doc, uidoc, uiApp))
                return Result.Failed;


            IHM_PDV form = new IHM_PDV(uiApp, uidoc, doc);

            // A form whose isConform is false is never shown; statics are flushed and the command
            // fails.
            if (!form.isConform)
            {
                INIT_Master.flushStatic();
                return Result.Failed;
            }


            form.Text = GLOBAL.Langue["I_title"][GLOBAL.Language];
            form.ShowDialog();


            // Abort releases the storage schema and the statics and reports Failed.
            if (form.DialogResult == DialogResult.Abort)
            {
                dataStorer.release();
                INIT_Master.flushStatic();

                return Result.Failed;
            }


            // Mode 0 asks for confirmation, and the prompt text is also put into message. Both
            // answers return Succeeded; only Yes deletes, in its own transaction, the element
            // DATA_savers.saversList holds for the selected sheet number.
            if (form.DialogResult == DialogResult.Yes)//=>CAS DE SUPPRESSION D'UN GABARIT DE PRESENTATION
            {
                if (form.modeProduction == 0)
                {
                    TaskDialog td = new TaskDialog(GLOBAL.Langue["W_Title"][GLOBAL.Language]);
                    td.MainContent = message = GLOBAL.Langue["W_DEL_config"][GLOBAL.Language]
                                                + form.selectedVS.SheetNumber
                                                + "-" + form.selectedVS.Name + " ?";
                    td.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;

                    if (td.Show() == TaskDialogResult.Yes)
                    {
                        Transaction tx = new Transaction(doc, GLOBAL.Langue["T_DEL_conf"][GLOBAL.Language]);
                        tx.Start();
                        doc.Delete(DATA_savers.saversList[form.selectedVS.SheetNumber].Id);
                        tx.Commit();
                        dataStorer.release();
                        INIT_Master.flushStatic();
                        return Result.Succeeded;
                    }
                    dataStorer.release();
                    INIT_Master.flushStatic();
                    return Result.Succeeded;
                }
            }

            // Mode 1 first goes through the confirmation interface with the number of apartments
            // in MesDonnees.apptATraiter; a refusal returns Succeeded with nothing made.
            // checkBeforeProduction fills the warning and error lists, which showWarnings presents
            // with false for warnings and true for errors. A false answer from either cancels
            // before any contour is made.
            if (form.DialogResult == DialogResult.Yes)//=> CAS CREATION D'UN GABARIT DE PRESENTATION EN SERIE
            {
                if (form.modeProduction == 1)
                {
                    bool warnings = true;
                    #region warning extraction
                    warnings = RalneFen_Environnement.GLOBALDATA.SI.InterfaceDeConfirmation(MesDonnees.apptATraiter.Count);
                    if (!warnings)
                        return Result.Succeeded;
                    #endregion

                    Createur_Plan_Detoure2 mycreateurDetourage = new Createur_Plan_Detoure2(commandData.Application, uidoc, doc);

                    mycreateurDetourage.checkBeforeProduction();
                    if (!WARNINGS.showWarnings(mycreateurDetourage._msgWarnings, false))
                        return Result.Cancelled;
                    if (!WARNINGS.showWarnings(mycreateurDetourage._msgErrors, true))
                        return Result.Cancelled;
                    // On success the schema is not released, only the statics are flushed;
                    // liberePlans runs on both outcomes.
                    if (mycreateurDetourage.CreerContours())
                    {
                        INIT_Master.flushStatic();
                        RalneFen_Environnement.GLOBALDATA.SI.liberePlans();
                        return Result.Succeeded;
                    }
                    else
                    {
                        dataStorer.release();
                        INIT_Master.flushStatic();
                        RalneFen_Environnement.GLOBALDATA.SI.liberePlans();
                        return Result.Failed;
                    }

                }
            }

            // Mode 3 gathers every transaction of the marking step and of the presentation
            // assembly in one TransactionGroup, and Assimilate merges them into a single undo
            // entry. Assimilate runs whether assembly succeeded or not; a failed assembly is
            // reported as Cancelled.
            if (form.DialogResult == DialogResult.Yes)//=>CAS POUR PLUGIN PLAN DE REPERAGE
            {
                if (form.modeProduction == 3)
                {
                    bool okTransac = false;
                    using (TransactionGroup transacHub = new TransactionGroup(doc))
                    {
                        transacHub.Start(GLOBAL.Langue["T_NEW_conf"][GLOBAL.Language]);
                        // Marking plans and outlines are made only when
                        // DATA_Interface.reperage_Active is set. CreerReperageHub always returns
                        // true, so creerContourHub follows it.
                        if (DATA_Interface.reperage_Active)
                        {
                            CreateurReperage mycreateurreperage = new CreateurReperage(commandData.Application, uidoc, doc);
                            if (mycreateurreperage.CreerReperageHub())
                            {
                                mycreateurreperage.creerContourHub();
                            }
                        }
                        AssembleurPresentation myAssembleurPresentation = new AssembleurPresentation(doc, uidoc, uiApp);
                        if (myAssembleurPresentation.assemblePresentationHub())
                        {
                            okTransac = true;
                            INIT_Master.flushStatic();
                        }
                        else
                        {
                            okTransac = false;
                            dataStorer.release();
                            INIT_Master.flushStatic();
                        }
                        transacHub.Assimilate();
                    }
                    if (okTransac)
                        return Result.Succeeded;
                    else
                        return Result.Cancelled;
                }
            }





            // OK ends with release and flush and no further work.
            if (form.DialogResult == DialogResult.OK)
            {
                dataStorer.release();
                INIT_Master.flushStatic();

                return Result.Succeeded;
            }


            string selection = "Nombre de vues: " + DATA_Interface.selectedAppts.Count.ToString();


            // Any other dialog result ends here, as does Yes with a mode other than 0, 1 or 3.
            INIT_Master.flushStatic();
            dataStorer.release();

            return Result.Succeeded;
        }
    }


    /// <summary>
    /// Sert à modifier les valeurs d'orientations des symboles de légendes des escaliers avec l'orientation donné par Revit dans le fi.Symbol.
    /// </summary>
    internal static class UTILS_Symbols
    {
        /// <summary>
        /// Returns, in radians, the angle from the instance's local Y axis to the view's up
        /// direction, measured in the plane whose normal is the view direction. Example: an
        /// instance whose BasisY equals the view's UpDirection gives 0. The instance must belong to
        /// a view: for a model instance GetElement returns no View and reading UpDirection throws.
        /// </summary>
        internal static double getSymbolRotationOnView(FamilyInstance fi)
        {
            View o_View = fi.Document.GetElement(fi.OwnerViewId) as View;
            double rotation;
            XYZ faceNormal = fi.GetTransform().BasisY;
            XYZ uOrient = o_View.UpDirection;
            XYZ dirOrient = o_View.ViewDirection;
            rotation = faceNormal.AngleOnPlaneTo(uOrient, dirOrient);

            return rotation;
        }
    }


    /// <summary>
    /// Permet de sauvegarder des données sous forme de clés valeurs venant avec le document dans l'entité extensible storage.
    /// </summary>
    internal static class dataStorer
    {
        /// <summary>
        /// Cached schema: init returns at once while it is set, and release clears it so the next
        /// init scans the schemas again.
        /// </summary>
        private static Autodesk.Revit.DB.ExtensibleStorage.Schema schema = null;
        /// <summary>
        /// Name init compares with in-memory schemas and gives to any schema it builds.
        /// </summary>
        private static string schName = "RalneFen_data";
        private static string vendorName = "Etudes_et_automates";
        /// <summary>
        /// Document of the last init call, on which store opens its transactions.
        /// </summary>
        private static Document doc;
        /// <summary>
        /// Field handles, refreshed by each store call from the schema.
        /// </summary>
        private static Autodesk.Revit.DB.ExtensibleStorage.Field apptNrField;
        private static Autodesk.Revit.DB.ExtensibleStorage.Field apptLvlField;
        private static Autodesk.Revit.DB.ExtensibleStorage.Field vsTplField;
        private static Autodesk.Revit.DB.ExtensibleStorage.Field vTypeField;
        /// <summary>
        /// Results of the last retrieve call, reset at its start; callers read them immediately
        /// after it, as the view filters in CreateurReperage do.
        /// </summary>
        internal static Autodesk.Revit.DB.ExtensibleStorage.Entity retrievedEntity = null;
        internal static string retrievedApt = null;
        internal static string retrievedAptLvl = null;
        internal static string retrievedTpl = null;
        internal static string retrievedViewType = null;


        /// <summary>
        /// Verifie/crée les schemas utilisés par les plugins de l'extension
        /// </summary>
        /// <param name="idoc"></param>
        /// <returns></returns>
        internal static bool init(Document idoc)
        {
            // doc is replaced on every call, even when a cached schema makes the method return at
            // once. Otherwise the method scans Schema.ListSchemas(), the schemas in memory, and
            // keeps or erases those named schName. It builds a new schema when none was kept.
            doc = idoc;

            if (schema == null)
            {
                GestionnaireStreamWriter.EcritStreamWriter("-------- INITIALISATION DATASTORER ---------\n" +
                    " doc: " + doc.PathName);

                try
                {
                    // check for existing schema
                    IList<Autodesk.Revit.DB.ExtensibleStorage.Schema> schemas = Autodesk.Revit.DB.ExtensibleStorage.Schema.ListSchemas();

                    // Only schemas with this name are tested; the others are just logged.
                    foreach (Autodesk.Revit.DB.ExtensibleStorage.Schema s in schemas)
                    {
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t--- Traitement du schema existant: "+s.SchemaName.ToString()+"--- GUID: "+s.GUID.ToString());
                        

                        if (s.SchemaName == schName)
                        {
                            List<string> listeFields = new List<string>();
                            foreach (Autodesk.Revit.DB.ExtensibleStorage.Field f in s.ListFields())
                            {
                                listeFields.Add(f.FieldName);
                            }
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t- listeFields.Contains(view_generating_value)" + listeFields.Contains("view_generating_value"));
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t- listeFields.Contains(view_lvl_value)" + listeFields.Contains("view_lvl_value"));
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t- listeFields.Contains(vs_template_value)" + listeFields.Contains("vs_template_value"));
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t- listeFields.Contains(view_type)" + listeFields.Contains("view_type"));



                            // The schema is accepted only with exactly these four field names, the
                            // same names that store and retrieve read. Several such schemas can be in
                            // memory, one per session that built it: the first one is taken, unless
                            // the document holds entities of a later one, whose tags it then reads.
                            if (listeFields.Contains("view_generating_value") && listeFields.Contains("view_lvl_value") && listeFields.Contains("vs_template_value") && listeFields.Contains("view_type")
                                && (schema == null || new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Any(v => v.GetEntity(s).IsValid())))
                            {
                                schema = s;
                                GestionnaireStreamWriter.EcritStreamWriter("\n\t- ALL TRUE");
                                GestionnaireStreamWriter.EcritStreamWriter("\n\n Schema CHARGE");
                            }
                            // This is the negation of the field test above, so a schema with the
                            // right name is either complete or erased, and one already taken is kept.
                            if (!((listeFields.Contains("view_generating_value") && listeFields.Contains("view_lvl_value") && listeFields.Contains("vs_template_value"))
                                   && listeFields.Contains("view_type")))
                            {

                                try
                                {
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\n Suppression du schema...");



                                    using (Transaction t = new Transaction(doc))
                                    {
                                        t.Start("Suppression des stockages de données obsolètes");
                                        // Erases the schema with its entities; the second argument
                                        // lets the erase bypass the schema's write access setting.
                                        // A failure is only logged and the scan goes on with the
                                        // next schema.
                                        Autodesk.Revit.DB.ExtensibleStorage.Schema.EraseSchemaAndAllEntities(s, true);
                                        t.Commit();
                                    }


                                    GestionnaireStreamWriter.EcritStreamWriter("\n\n ... Schema supprimé");

                                }
                                catch
                                {
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\n ... Impossible de supprimer le schéma");
                                }


                            }
                            GestionnaireStreamWriter.EcritStreamWriter("\n\n Fin du nettoyage...");


                        }
                    }
                    // Reached when no complete schema of this name is in memory.
                    if (schema == null)
                    {
                        // if it doesn't find one with the name, creates a new one 
                        Transaction transaction = new Transaction(doc, "tCreateAndStore");
                        transaction.Start();
                        // A fresh GUID is used each time, so every build is a distinct schema
                        // sharing the same name, and the selection above is what picks among them
                        // on a later init.
                        Autodesk.Revit.DB.ExtensibleStorage.SchemaBuilder builder = new Autodesk.Revit.DB.ExtensibleStorage.SchemaBuilder(Guid.NewGuid());
                        builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                        builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                        builder.SetVendorId(vendorName);
                        builder.SetSchemaName(schName);
                        // These four field names must match the ones store and retrieve read and
                        // the ones the scan above checks.
                        Autodesk.Revit.DB.ExtensibleStorage.FieldBuilder contentBuilder = builder.AddSimpleField("view_generating_value", typeof(string));
                        contentBuilder.SetDocumentation("Represente la valeur de la variable qui genere le PDV");

                        Autodesk.Revit.DB.ExtensibleStorage.FieldBuilder contentBuilder2 = builder.AddSimpleField("view_lvl_value", typeof(string));
                        contentBuilder2.SetDocumentation("Represente la valeur du niveau du plan si duplex");

                        Autodesk.Revit.DB.ExtensibleStorage.FieldBuilder contentBuilder3 = builder.AddSimpleField("vs_template_value", typeof(string));
                        contentBuilder3.SetDocumentation("Represente le sheetnumber du modele de presentation");

                        Autodesk.Revit.DB.ExtensibleStorage.FieldBuilder contentBuilder4 = builder.AddSimpleField("view_type", typeof(string));
                        contentBuilder4.SetDocumentation("Represente le type de la vue: plan ou reperage");

                        schema = builder.Finish();
                        transaction.Commit();
                        GestionnaireStreamWriter.EcritStreamWriter("\n\n Schema BUILT:");


                    }

                }
                catch (Exception e)
                {
                    GestionnaireStreamWriter.EcritStreamWriter("\n ******* ERREUR: IMPOSSIBLE DE CREER LE DATASTORER ******* ");
                    GestionnaireStreamWriter.EcritStreamWriter("\n ******* ERREUR: " + e.ToString() + " ******* ");
                    // Any exception makes init return false after an internal error dialog in the
                    // loaded language.
                    TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language],GLOBAL.Langue["W_internalError"][GLOBAL.Language]);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Sert à sauvegarder des clés valeurs dans l'entité extension d'une vue du document.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="apptNr"></param>
        /// <param name="apptLvl"></param>
        /// <param name="viewType"></param>
        /// <param name="vsTmpl"></param>
        internal static void store(View view, string apptNr = "", string apptLvl = "", string viewType = "", string vsTmpl = "")
        {
            // Writes the four strings as a new entity on the view. The method opens its own
            // transaction on doc, so it needs a prior init and no other transaction open on doc;
            // otherwise the exception is logged and nothing is stored. In the parameter list,
            // viewType comes before vsTmpl, and CreateurReperage filters on the view types plan
            // and reperage.
            Autodesk.Revit.DB.ExtensibleStorage.Entity ent;
            try
            {
                GestionnaireStreamWriter.EcritStreamWriter("-------- ECRITURE DANS LE DATASTORER --------- VUE: " + view.Name + "-------------");
                
                using (Transaction t = new Transaction(doc, "Store"))
                {
                        t.Start();
                        ent = new Autodesk.Revit.DB.ExtensibleStorage.Entity(schema);
                        apptNrField = schema.GetField("view_generating_value");
                        apptLvlField = schema.GetField("view_lvl_value");
                        vsTplField = schema.GetField("vs_template_value");
                        vTypeField = schema.GetField("view_type");

                        ent.Set<string>(apptNrField, apptNr);
                        ent.Set<string>(apptLvlField, apptLvl);
                        ent.Set<string>(vsTplField, vsTmpl);
                        ent.Set<string>(vTypeField, viewType);

                        // SetEntity replaces any entity of the same schema the view already had.
                        view.SetEntity(ent);

                        t.Commit();
                }

            }
            catch (Exception ex)
            {
                GestionnaireStreamWriter.EcritStreamWriter("- ERREUR ------- ECRITURE IMPOSSIBLE DANS LE DATASTORER --------- VUE: " + view.Name + "-------------");
                GestionnaireStreamWriter.EcritStreamWriter("\n ******* ERREUR: " + ex.ToString() + " ******* ");
            }

        }


        /// <summary>
        /// Permet de recupérer les entitées extensibles dans une vue selon les schémas chargés.
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        internal static bool retrieve(View view)
        {
            // Returns true only when the view's entity of the loaded schema can be read. The
            // fields are cleared first, so after a false result no value from an earlier view
            // remains, except retrievedEntity when only reading its fields failed. With schema
            // null or a view without this schema's data, the reads throw and the catch returns
            // false.
            try
            {

                retrievedEntity = null;
                retrievedApt = null ;
                retrievedAptLvl = null;
                retrievedTpl = null;
                retrievedViewType = null;

                retrievedEntity = view.GetEntity(schema);
                retrievedApt = retrievedEntity.Get<string>(schema.GetField("view_generating_value"));
                retrievedAptLvl = retrievedEntity.Get<string>(schema.GetField("view_lvl_value"));
                retrievedTpl = retrievedEntity.Get<string>(schema.GetField("vs_template_value"));
                retrievedViewType = retrievedEntity.Get<string>(schema.GetField("view_type"));

                String infos = "-------- RECUPERATION DATASTORER ---------\r vue: " + view.Name +
                "\r schema: " + schema.SchemaName + "DATASTORER, retrieved:\r-retrievedApt: " + retrievedApt + 
                "\r-retrievedAptLvl: " + retrievedAptLvl + "\r-retrievedTpl: " + retrievedTpl + "\r-retrievedViewType: " + retrievedViewType;
            }
            catch
            {
                return false;
            }


            return true;
        }


        /// <summary>
        /// Clears every static, so the next init recomputes the schema against its document;
        /// Execute calls it on most of its exits.
        /// </summary>
        internal static void release()
        {
            schema = null;
            doc = null;
            retrievedEntity = null;
            retrievedApt = null;
            retrievedAptLvl = null;
            retrievedTpl = null;
            retrievedViewType = null;
            apptNrField = null;
            apptLvlField = null;
            vsTplField = null;
            vTypeField = null;
        }


    }
}
