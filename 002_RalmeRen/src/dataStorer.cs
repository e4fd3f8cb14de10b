/*
 * Manages one extensible storage schema named by schName, with a single boolean field "FP", and
 * keeps it and the document in static state. init must run first. It reuses a loaded schema of
 * that name if it has an "FP" field. Otherwise it erases that schema with all its entities and
 * builds a new one. store then attaches an entity with FP set to true in its own transaction.
 * retrieve writes what it reads into static fields. release clears everything so the next init
 * searches again.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RalmeRen
{
    static class dataStorer
    {
        private static Document doc = null;
        private static Schema schema = null;
        private static string schName = "RalneFen_FP";
        private static string vendorName = "ExampleVendor";
        /// <summary>
        /// retrieve reports its results through these two fields, and its bool return only says
        /// whether the read threw.
        /// </summary>
        internal static Entity retrievedEntity = null;
        internal static bool retrievedFP = false;
        private static Field FPField;

        internal static bool init(Document idoc)
        {
            doc = idoc;
            // The schema is cached across calls. Once it is set, init only swaps the document.
            if (schema == null)
            {
                try
                {
                    foreach (Schema s in Schema.ListSchemas())
                    {
                        if (s.SchemaName == schName)
                        {
                            List<string> fieldList = new List<string>();
                            foreach (Field f in s.ListFields()) { fieldList.Add(f.FieldName); }

                            if (fieldList.Contains("FP")) { schema = s; }

                            // A same-named schema without an "FP" field is erased with every
                            // entity using it. A failure there is swallowed, and schema stays
                            // null, so a fresh one is built below.
                            if (!fieldList.Contains("FP"))
                            {
                                try
                                {
                                    using (Transaction trans = new Transaction(doc))
                                    {
                                        trans.Start("Suppression des stockages de données obsolètes");
                                        Schema.EraseSchemaAndAllEntities(s, true);
                                        schema = null;
                                        trans.Commit();
                                    }
                                } catch { }
                            }
                            
                        }
                    }
                    if (schema == null)
                    {
                        Transaction tr = new Transaction(doc, "CreateSchemaFP");
                        tr.Start();
                        // Each new schema gets a random GUID, which is why lookups go by name
                        // rather than by GUID.
                        SchemaBuilder schemaBuilder = new SchemaBuilder(Guid.NewGuid());
                        schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                        schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                        schemaBuilder.SetVendorId(vendorName);
                        schemaBuilder.SetSchemaName(schName);
                        schemaBuilder.AddSimpleField("FP", typeof(bool)).SetDocumentation("Represente si a été généré par un FP");                     

                        schema = schemaBuilder.Finish();
                        tr.Commit();
                    }
                }catch (Exception)
                {
                    TaskDialog.Show("DEBUG", "IMPOSSIBLE DE CREER LE DATASTORER");
                    return false;
                }
                
            }
            return true;
        }

        /// <summary>
        /// Opens its own Transaction on the stored document. If that cannot start or the entity
        /// cannot be set, the exception only produces a dialog, and the caller gets no signal.
        /// </summary>
        internal static void store(Element fr)
        {
            fr = fr;
            try
            {
                using (Transaction tr = new Transaction(doc, "Store"))
                {
                    tr.Start();
                    Entity entity = new Entity(schema);
                    // The field handle is fetched again on every store and kept in FPField.
                    FPField = schema.GetField("FP");
                    entity.Set(FPField, true);
                    fr.SetEntity(entity);
                    tr.Commit();
                }
            }catch (Exception e)
            {
                TaskDialog.Show("DEBUG", "Impossible de stocker dans le datastorer\n- Doc: " + doc.PathName + e.ToString());
            }
        }
        internal static bool retrieve(Element fr)
        {
            fr = fr;
            try
            {
                // Outputs are reset before reading, so a call that throws leaves retrievedEntity
                // null and retrievedFP false.
                retrievedEntity = null;
                retrievedFP = false;
                retrievedEntity = fr.GetEntity(schema);
                retrievedFP = retrievedEntity.Get<bool>(schema.GetField("FP"));
            }catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clearing schema forces the next init to search the loaded schemas again rather than
        /// reuse the cached one.
        /// </summary>
        internal static void release()
        {
            schema = null;
            doc = null;
            retrievedEntity = null;
            retrievedFP = false;
            FPField = null;
        }
    }
}
