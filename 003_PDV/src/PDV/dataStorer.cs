/*
 * Tags Revit views with four strings through Extensible Storage: the apartment value, the plan
 * level, the presentation template's sheet number and a view type such as "plan" or "reperage".
 * init must run first for the document; it finds or builds the schema and keeps it in static
 * state. store writes an entity on a view, retrieve reads one back into the retrieved* fields for
 * the caller to read right after, and release clears everything so the next init scans the schemas
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace PDV
{
    static class dataStorer
    {
        /// <summary>
        /// Stays set across calls until release, so init scans and builds schemas only once per
        /// release.
        /// </summary>
        static Schema schema = null;
        /// <summary>
        /// Schemas are matched by this name and their field list, not by GUID, because each build
        /// gets a new GUID.
        /// </summary>
        static string schName = "RalneFen_data";
        static string vendorName = "Lanbevan";
        static Document doc;
        static Field apptNrField;//Pour guarder le nom de l'appartement
        static Field apptLvlField;//Pour guarder le niveau du plan
        static Field vsTplField;//Pour guarder le sheetnumber du template
        static Field vTypeField;//Pour guarder Le type de la vue (plan ou repérage)
        /// <summary>
        /// Outputs of the last retrieve call. Each call overwrites them, so callers must read them
        /// before retrieving another view.
        /// </summary>
        static internal Entity retrievedEntity = null;
        static internal string retrievedApt = null;
        static internal string retrievedAptLvl = null;
        static internal string retrievedTpl = null;
        static internal string retrievedViewType = null;

        /// <summary>
        /// Loads the existing schema only when it has all four fields. A schema with the expected
        /// name but missing fields is erased together with all its entities, and a new schema is
        /// built under a fresh GUID when no complete one is in memory.
        /// </summary>
        static internal bool init(Document idoc)
        {

            // The document is replaced on every call, even when the schema is already loaded and
            // the scan is skipped.
            doc = idoc;
            //Mise a jour du schema
            if (schema == null)
            {

                UTILS.GestionnaireStreamWriter.EcritStreamWriter(
               "-------- INITIALISATION DATASTORER ---------" + "\n" +
               " doc: " + doc.PathName);
                try
                {
                    foreach (Schema sch in Schema.ListSchemas())
                    {
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                            "\n\t--- Traitement du schema existant: " + sch.SchemaName.ToString()
                            + "--- GUID: " +sch.GUID.ToString());

                        // Schemas with other names are only logged.
                        if (sch.SchemaName == schName)
                        {

                            List<string> listeFields = new List<string>();
                            foreach (Field f in sch.ListFields())
                            {
                                listeFields.Add(f.FieldName);
                            }

                            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                "\n\t- listeFields.Contains(view_generating_value)" + listeFields.Contains("view_generating_value"));
                            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                "\n\t- listeFields.Contains(view_lvl_value)" + listeFields.Contains("view_lvl_value"));
                            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                "\n\t- listeFields.Contains(vs_template_value)" + listeFields.Contains("vs_template_value"));
                            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                "\n\t- listeFields.Contains(view_type)" + listeFields.Contains("view_type"));


                            // Several complete schemas of this name can be in memory, one per session
                            // that built it: the first one is taken, unless the document holds
                            // entities of a later one, whose tags it then reads.
                            if (listeFields.Contains("view_generating_value") && listeFields.Contains("view_lvl_value") && listeFields.Contains("vs_template_value") && listeFields.Contains("view_type")
                                && (schema == null || new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Any(v => v.GetEntity(sch).IsValid())))
                            {
                                schema = sch;
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                "\n\t- ALL TRUE");
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                "\n\n Schema CHARGE");
                            }
                            // This block runs after the check above and only when at least one
                            // field is missing, so a complete schema is never erased here, and one
                            // already taken is kept.
                            if (!listeFields.Contains("view_generating_value") || !listeFields.Contains("view_lvl_value") || !listeFields.Contains("vs_template_value") || !listeFields.Contains("view_type"))
                            {
                                try
                                {
                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                        "\n\n Suppression du schema...");
                                    using (Transaction tEraseSchema = new Transaction(doc))
                                    {
                                        tEraseSchema.Start("Suppression des stockages de données obsolètes");
                                        // Passing true lets the erase override the schema's write
                                        // access using the user's permission.
                                        Schema.EraseSchemaAndAllEntities(sch, true);
                                        tEraseSchema.Commit();
                                    }
                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                        "\n\n ... Schema supprimé");
                                }
                                catch
                                {
                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                        "\n\n ... Impossible de supprimer le schéma");
                                }

                            }
                            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                "\n\n Fin du nettoyage...");
                        }
                    }

                    // Reached when no complete schema was found, including when the only ones of
                    // this name were just erased.
                    if (schema == null)
                    {
                        Transaction t0 = new Transaction(doc, "tCreateAndStore");
                        t0.Start();
                        
                        // A new GUID on each build means schemas built in separate runs never
                        // share an id.
                        SchemaBuilder sb = new SchemaBuilder(Guid.NewGuid());
                        sb.SetReadAccessLevel(AccessLevel.Public);
                        sb.SetWriteAccessLevel(AccessLevel.Public);
                        sb.SetVendorId(vendorName);
                        sb.SetSchemaName(schName);


                        // These field names must match those checked in the scan and read in store
                        // and retrieve; if one changed, the next init would erase the old schema
                        // together with its data.
                        sb.AddSimpleField("view_generating_value", typeof(string)).SetDocumentation("Represente la valeur de la variable qui genere le PDV");
                        sb.AddSimpleField("view_lvl_value", typeof(string)).SetDocumentation("Represente la valeur du niveau du plan si duplex");
                        sb.AddSimpleField("vs_template_value", typeof(string)).SetDocumentation("Represente le sheetnumber du modele de presentation");
                        sb.AddSimpleField("view_type", typeof(string)).SetDocumentation("Represente le type de la vue: plan ou reperage");
                        schema = sb.Finish();
                        t0.Commit();
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                            "\n\n Schema BUILT:"
                            );
                    }
                }
                catch (Exception e)
                {
                    // Any failure while scanning or building is logged, shown as an internal
                    // error, and returned as false.
                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n ******* ERREUR: IMPOSSIBLE DE CREER LE DATASTORER ******* ");
                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n ******* ERREUR: " + e.ToString() + " ******* ");
                    TaskDialog.Show(UTILS.GLOBAL.Langue["W_Title"][UTILS.GLOBAL.Language], UTILS.GLOBAL.Langue["W_internalError"][UTILS.GLOBAL.Language]);
                    return false;

                }
            }
            return true;
        }


        /// <summary>
        /// Arguments map in order to view_generating_value, view_lvl_value, view_type and
        /// vs_template_value, so viewType comes before vsTmpl. Omitted values are stored as empty
        /// strings.
        /// </summary>
        static internal void store(View view, string apptNr="", string apptLvl="",string viewType="",string vsTmpl="")
        {
            try
            {
                UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                    "-------- ECRITURE DANS LE DATASTORER --------- VUE: " + view.Name + "-------------");

                using (Transaction trans = new Transaction(doc, "Store"))
                {
                    trans.Start();

                    // A new entity is built on each call, and SetEntity replaces any entity of
                    // this schema already on the view, so all four values are rewritten together.
                    Entity entity = new Entity(schema);

                    // Field handles are fetched again on each call and kept in the static fields.
                    apptNrField = schema.GetField("view_generating_value");
                    apptLvlField = schema.GetField("view_lvl_value");
                    vsTplField = schema.GetField("vs_template_value");
                    vTypeField = schema.GetField("view_type");

                    entity.Set<string>(apptNrField, apptNr);
                    entity.Set<string>(apptLvlField, apptLvl);
                    entity.Set<string>(vsTplField, vsTmpl);
                    entity.Set<string>(vTypeField, viewType);

                    view.SetEntity(entity);

                    trans.Commit();
                }
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, and the transaction is not committed.
                UTILS.GestionnaireStreamWriter.EcritStreamWriter("- ERREUR ------- ECRITURE IMPOSSIBLE DANS LE DATASTORER --------- VUE: " + view.Name + "-------------");

                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n ******* ERREUR: " + e.ToString() + " ******* ");
                return;
            }

        }


        static internal bool retrieve(View view)
        {
            try
            {
                //Remise à zero
                retrievedEntity = null;
                // Outputs are cleared first so a failed read never leaves values from a previous
                // view.
                retrievedApt = null;
                retrievedAptLvl = null;
                retrievedTpl = null;
                retrievedViewType = null;

                // Any exception while reading returns false; values read before it stay set.
                retrievedEntity = view.GetEntity(schema);
                retrievedApt = retrievedEntity.Get<string>(schema.GetField("view_generating_value"));
                retrievedAptLvl = retrievedEntity.Get<string>(schema.GetField("view_lvl_value"));

                retrievedTpl = retrievedEntity.Get<string>(schema.GetField("vs_template_value"));
                retrievedViewType = retrievedEntity.Get<string>(schema.GetField("view_type"));
            }
            catch
            {
                return false;
            }
            // true means all four values were read; callers such as appliqueContours then compare
            // retrievedApt and retrievedViewType.
            return true;
        }


        static internal void release()
        {
            // Clearing schema makes the next init scan the schemas again and build one if none is
            // complete; the document, field handles and outputs are dropped as well.
            schema = null;
            doc = null;
            retrievedEntity = null;
            retrievedApt = null;
            retrievedAptLvl = null;
            retrievedTpl = null;
            retrievedViewType = null;
            apptNrField = null;//Pour guarder le nom de l'appartement
            apptLvlField = null;//Pour guarder le niveau du plan
            vsTplField = null;//Pour guarder le sheetnumber du template
            vTypeField = null;//Pour guarder Le type de la vue (plan ou repérage)

        }





    }
}
