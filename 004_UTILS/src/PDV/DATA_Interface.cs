/*
 * Keeps one set of module settings in static fields and moves them to and from the parameters of a
 * family instance placed on a sheet. DATA_savers.saversList maps sheet numbers to these instances.
 * save writes every field into the matching parameter inside one transaction, and calls
 * createSaver first when the sheet has no instance yet. The load overloads pick an instance by
 * sheet or sheet number, reset the fields with setDefault, then copy the parameters back through
 * loadFamToGestPDV. Text values pass through secureString and recoverString, lists are stored as
 * comma-joined text, and flags as 1 or 0. init must run first, because every transaction and
 * collector uses doc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using System.Windows;
using PDV;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using UTILS;

namespace PDV
{
    /// <summary>
    /// Shared, process-wide state: all members are static, so one loaded configuration is visible
    /// at a time, and each load or setDefault overwrites what the last one left.
    /// </summary>
    internal static class DATA_Interface
    {
        /// <summary>
        /// Template sheet. load sets it from the sheet passed in, or from the VStemplate parameter
        /// when no sheet is passed, and setDefault clears it.
        /// </summary>
        internal static ViewSheet vsTpl = null;
        internal static bool rdvActive = false;
        /// <summary>
        /// Document for every transaction, collector and GetElement call in this class, set by
        /// init; nothing here works before init has run.
        /// </summary>
        internal static Document doc;

        /// <summary>
        /// When false, the roomCat setter ignores every assignment, including the ones made by
        /// setDefault and by loading the isRoom parameter.
        /// </summary>
        internal static bool roomCatAccessible = true;
        private static BuiltInCategory internalRmCat = BuiltInCategory.OST_Rooms;
        /// <summary>
        /// Category used for room-like elements. It is stored in the saver as 1 or 2 through
        /// bicToNr and read back through nrToBic.
        /// </summary>
        internal static BuiltInCategory roomCat
        {
            get { return internalRmCat; }
            set
            {
                if (roomCatAccessible) internalRmCat = value;
            }
        }

        /// <summary>
        /// Annotation type that is saved as "Family,Type" text and looked up again by those two
        /// names among generic annotation family symbols.
        /// </summary>
        internal static FamilySymbol rdvPlanFs = null;
        /// <summary>
        /// Cached type used by createSaver to place new instances; it is filled from
        /// DATA_savers.saverSymbol on first use and is not reset by setDefault.
        /// </summary>
        internal static FamilySymbol saverSymbol = null;
        internal static string prefixe_feuille = "";
        internal static string prefixe_titre_feuille = "";
        internal static string suffixe_titre_feuille = "";
        /// <summary>
        /// Instance whose parameters hold the settings. save and the ViewSheet and string load
        /// overloads overwrite it, and setDefault leaves it unchanged.
        /// </summary>
        internal static FamilyInstance saver = null;
        internal static string paramIdLgt = null;
        /// <summary>
        /// Saved as one comma-joined string. An item that itself holds a comma comes back as two
        /// items after a load.
        /// </summary>
        internal static List<string> selectedAppts = new List<string>();
        internal static List<string> paramsFeuille = new List<string>();
        internal static List<string> paramsVue = new List<string>();
        internal static string prefixe_plans = "";
        internal static string suffixe_reperage = "";
        internal static List<string> selectedLayouts = new List<string>();
        internal static string paramDim_X = null;
        internal static string paramDim_Y = null;
        internal static bool pgd = false;
        /// <summary>
        /// Written to and read from the saver as an integer, unlike the boolean flags, which are
        /// stored as 1 or 0.
        /// </summary>
        internal static int sched_Placement = 2;
        internal static string sched_Prefixe = "PDV_";
        internal static bool IA_niveaux = false;
        internal static bool IA_typo = false;
        internal static string prefixe_typo = "";
        internal static string suffixe_typo = "";
        internal static string param_typo = "";
        internal static string param_niveau = "";
        internal static bool IA_nom_lgt = false;
        internal static string param_nom_lgt = "";
        internal static string txt0pieces = "studio";
        /// <summary>
        /// setDefault does not reset this flag, nameReperage or selectedLayouts, so after a load
        /// they keep earlier values unless the saver carries their parameters.
        /// </summary>
        internal static bool reperage_Active = false;
        internal static string nameReperage = "";

        internal static bool etiquette_vues_active = false;
        internal static bool cote_vues_active = false;

        internal static double adv_angle_rot = 1.0;
        internal static double adv_mur_ep = 15.0;
        internal static double adv_dec_cotes = 40.0;
        internal static double adv_dec_rm_ext = 40.0;
        internal static double adv_tol_dec_niveaux = 1.0;

        private static string msg = "";

        /// <summary>
        /// Must run before any other member, since doc is null until it does.
        /// </summary>
        internal static void init(Document documenthote)
        {
            doc = documenthote;
        }

        /// <summary>
        /// The defaults set here differ from some field initializers: prefixe_plans becomes "PDV_",
        /// suffixe_reperage becomes "_reperage", and paramIdLgt, paramDim_X and paramDim_Y become
        /// empty strings instead of null.
        /// </summary>
        internal static void setDefault()
        {
            vsTpl = null;
            rdvActive = false;
            rdvPlanFs = null;
            prefixe_plans = "PDV_";
            suffixe_reperage = "_reperage";
            IA_typo = false;
            IA_niveaux = false;
            param_typo = "";
            param_niveau = "";
            prefixe_typo = "";
            suffixe_typo = "";
            etiquette_vues_active = false;
            cote_vues_active = false;
            param_nom_lgt = "";
            prefixe_feuille = "";
            suffixe_titre_feuille = "";
            prefixe_titre_feuille = "";
            IA_nom_lgt = false;
            sched_Prefixe = "PDV_";
            sched_Placement = 2;
            paramIdLgt = "";
            // Clear empties the existing list objects. loadFamToGestPDV later assigns new list
            // objects instead of filling these ones.
            selectedAppts.Clear();
            paramsFeuille.Clear();
            paramsVue.Clear();
            pgd = false;
            paramDim_X = "";
            paramDim_Y = "";

                // This goes through the setter, so it has no effect while roomCatAccessible is
                // false, though the log line below is still written.
                roomCat = BuiltInCategory.OST_Rooms;
                // The second category wins only when its count is strictly larger. For example,
                // counts [5, 12] give MEPSpaces, and [7, 7] keep Rooms.
                if (GLOBAL.roomAndSpaceCount[0] < GLOBAL.roomAndSpaceCount[1])
                {
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t- RoomCat default = MEPSpaces");
                    roomCat = BuiltInCategory.OST_MEPSpaces;
                }
                else
                {
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t- RoomCat default = OST_ROOMS");
                }
        }

        /// <summary>
        /// Writes every field into the matching parameter of the sheet's saver, creating the saver
        /// first when the sheet has none. It returns true once the save is committed, false when
        /// no saver could be created.
        /// </summary>
        internal static bool save(ViewSheet vs)
        {
            GestionnaireStreamWriter.EcritStreamWriter("------ Sauvegarde des données: ");
            // Cleared first so a saver left over from an earlier sheet is never written to when
            // this sheet has none.
            saver = null;
            try
            {
                // When the sheet number is not a key, saver stays null and the log line after this
                // block throws on saver.OwnerViewId; the empty catch swallows that, so only the
                // log line is lost.
                if (DATA_savers.saversList.Keys.Contains(vs.SheetNumber))
                {
                    saver = DATA_savers.saversList[vs.SheetNumber];
                }
                //patch Vue propriétaire inexistante
                GestionnaireStreamWriter.EcritStreamWriter("\n\t: dans saver existant: " + doc.GetElement(saver.OwnerViewId).Name);
            }
            catch
            { }
            // No saver yet: createSaver places one and registers it, and save stops with false if
            // no saver type is available.
            if (saver == null)
            {
                if (!createSaver(vs)) return false;
            }

            // createSaver has already committed its own transaction, so this one starts after it.
            // Revit refuses to start a transaction while another is open on the document.
            Transaction saveTrans = new Transaction(doc, "Sauvegarde de la configuration");
            saveTrans.Start();
            // Only parameters whose names match a case below are written; any other parameter of
            // the family is left untouched.
            foreach (Parameter p in saver.Parameters)
            {
                switch (p.Definition.Name.ToString())
                {
                    case "VStemplate":
                        try
                        {
                            // Stores the number of the sheet being saved, not vsTpl. On load, this
                            // number is what resolves vsTpl when no sheet is passed.
                            p.Set(vs.SheetNumber);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Présentation modèle enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la présentation modèle");
                        }
                        break;
                    case "isRoom":
                        try
                        {
                            // Rooms is written as 1 and MEPSpaces as 2; any other category in
                            // roomCat is written as 0, which nrToBic later resolves from the
                            // element counts.
                            p.Set(bicToNr(roomCat));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-isRoom enregistré");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement type d'espace");
                        }
                        break;
                    case "paramIdLgt":
                        try
                        {
                            p.Set(paramIdLgt);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Parametre d'identification du logement enregistré");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du paramètre d'identification du logement");
                        }
                        break;
                    case "rdvPlanFs":
                        try
                        {
                            // A null rdvPlanFs throws here, and the catch only logs. The parameter
                            // then keeps whatever value it held before.
                            p.Set(rdvPlanFs.Family.Name + "," + rdvPlanFs.Name);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Rose des vents plans correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la Rose des vents plans");
                        }
                        break;
                    case "selectedAppts":
                        try
                        {
                            // Joins with commas and no trailing separator: ["A1", "B2"] gives
                            // "A1,B2", and an empty list gives "". The same pattern is used for
                            // the two parameter lists and the layout list.
                            string result = "";
                            bool firstTour = true;
                            foreach (string str in selectedAppts)
                            {
                                if (firstTour) firstTour = false;
                                else result += ",";
                                result += str;
                            }
                            p.Set(result);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-liste de logements à traiter correctement enregistrée, appt sauvegardes: " + result);

                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la liste des logements");
                        }
                        break;
                    case "params_feuille":
                        try
                        {
                            string result = "";
                            bool firstTour = true;
                            foreach (string str in paramsFeuille)
                            {
                                if (firstTour) firstTour = false;
                                else result += ",";
                                result += str;
                            }
                            p.Set(result);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-liste de paramètres de feuille à copier correctement enregistrée, paramètres sauvegardes: " + result);

                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la liste des paramètres de feuille");
                        }
                        break;
                    case "params_vue":
                        try
                        {
                            string result = "";
                            bool firstTour = true;
                            foreach (string str in paramsVue)
                            {
                                if (firstTour) firstTour = false;
                                else result += ",";
                                result += str;
                            }
                            p.Set(result);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-liste de paramètres de Vue à copier correctement enregistrée, paramètres sauvegardes: " + result);

                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la liste des paramètres de vue");
                        }
                        break;
                    case "RdvActive":
                        // Flags are written as 1 or 0 with no try block of their own, so an
                        // exception from one of these Set calls leaves save and skips the Commit
                        // below.
                        p.Set((rdvActive) ? 1 : 0);
                        GestionnaireStreamWriter.EcritStreamWriter("\t-Cherche rdvActive: " + p.AsValueString() + "--- Value: " + rdvActive);
                        break;
                    case "prefixe_plans":
                        try
                        {
                            // Spaces are encoded before writing. A prefix of "PDV A" is stored as
                            // "PDV%20%A" and restored by recoverString on load.
                            p.Set(secureString(prefixe_plans));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Préfixe des vues en plan correctement enregistré");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du préfixe es vues en plan");
                        }
                        break;
                    case "suffixe_reperage":
                        try
                        {
                            p.Set(secureString(suffixe_reperage));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Suffixe des vues reperage correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du suffixe reperage");
                        }
                        break;
                    case "prefixe_nr_feuille":
                        try
                        {
                            p.Set(secureString(prefixe_feuille));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Prefixe des feuilles correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du Prefixe des feuilles");
                        }
                        break;
                    case "prefixe_titre_feuille":
                        try
                        {
                            p.Set(secureString(prefixe_titre_feuille));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Prefixe du titre des feuilles correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du Prefixe du titre des feuilles");
                        }
                        break;
                    case "suffixe_titre_feuille":
                        try
                        {
                            p.Set(secureString(suffixe_titre_feuille));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Suffixe du titre des feuilles correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du suffixe du titre des feuilles");
                        }
                        break;
                    case "IA_niveaux":
                        p.Set((IA_niveaux) ? 1 : 0);
                        GestionnaireStreamWriter.EcritStreamWriter("\t-Cherche IA_niveaux: " + p.AsValueString());
                        break;
                    case "IA_typo":
                        p.Set((IA_typo) ? 1 : 0);
                        GestionnaireStreamWriter.EcritStreamWriter("\t-Cherche IA_typo: " + p.AsValueString());
                        break;
                    case "nom_lgt_active":
                        p.Set((IA_nom_lgt) ? 1 : 0);
                        GestionnaireStreamWriter.EcritStreamWriter("\t-Cherche IA_nom_lgt: " + p.AsValueString());
                        break;

                    case "suffixe_typo":
                        try
                        {
                            p.Set(secureString(suffixe_typo));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Suffixe de IA_typo correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du Suffixe de IA_typo");
                        }
                        break;
                    case "prefixe_typo":
                        try
                        {
                            p.Set(secureString(prefixe_typo));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Prefixe de IA_typo correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du Prefixe de IA_typo");
                        }
                        break;
                    case "param_typo":
                        try
                        {
                            p.Set(param_typo);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Parametre de IA_typo correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du parametre de IA_typo");
                        }
                        break;
                    case "param_nom_lgt":
                        try
                        {
                            p.Set(param_nom_lgt);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Parametre du nom du logement correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du parametre du nom du logement");
                        }
                        break;
                    case "param_niveau":
                        try
                        {
                            p.Set(param_niveau);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Parametre de IA_niveau correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du Parametre de IA_niveau");
                        }
                        break;
                    case "RepActive":
                        p.Set((reperage_Active) ? 1 : 0);
                        GestionnaireStreamWriter.EcritStreamWriter("\t-Cherche Reperage actif: " + p.AsValueString() + "--- Value: " + reperage_Active);
                        break;
                    case "nameReperage":
                        try
                        {
                            p.Set(secureString(nameReperage));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Vue de reperage enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la Vue de reperage");
                        }
                        break;
                    case "selectedLayouts":
                        try
                        {
                            string result = "";
                            bool firstTour = true;
                            foreach (string str in selectedLayouts)
                            {
                                if (firstTour) firstTour = false;
                                else result += ",";
                                result += str;
                            }
                            p.Set(result);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-liste de présentations à traiter correctement enregistrée, appt sauvegardes: " + result);

                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la liste des présentations");
                        }


                        break;

                    case "etq_views":
                        p.Set((etiquette_vues_active) ? 1 : 0);
                        break;

                    case "cotation_auto":
                        p.Set((cote_vues_active) ? 1 : 0);
                        break;
                    case "sched_prefix":
                        try
                        {
                            p.Set(secureString(sched_Prefixe));
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Prefixe de nomenclatures correctement enregistrée");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du Prefixe de nomenclatures");
                        }
                        break;
                    case "sched_placement":
                        try
                        {
                            // Set with an int, matching the AsInteger read in loadFamToGestPDV.
                            p.Set(sched_Placement);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Placement de nomenclatures correctement enregistré");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du Placement de nomenclatures");
                        }
                        break;

                    case "rooms_pgd":
                        p.Set((pgd) ? 1 : 0);
                        GestionnaireStreamWriter.EcritStreamWriter("\t-Cherche PGD: " + p.AsValueString());
                        break;
                    case "param_rm_pgd_X":
                        try
                        {
                            p.Set(paramDim_X);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Parametre dim X correctement enregistré");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du Parametre dim X");
                        }
                        break;
                    case "param_rm_pgd_Y":
                        try
                        {
                            p.Set(paramDim_Y);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-Parametre dim Y correctement enregistré");
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement du Parametre dim Y");
                        }
                        break;
                }

            }
            // All parameter writes of this call are committed together here; a Set that failed
            // inside a try is simply missing from the result.
            saveTrans.Commit();
            return true;
        }

        /// <summary>
        /// Applies the given instance's parameters on top of the current field values, without
        /// calling setDefault first and without changing the saver field or
        /// DATA_savers.saverEnCours. It returns true in every case.
        /// </summary>
        internal static bool load(FamilyInstance saver)
        {
            loadFamToGestPDV(saver);
            return true;
        }

        /// <summary>
        /// Charge les paramètres à partir de la famille de sauvegarde trouvée à partir de la feuille active. Remet les paramètres à défaut si pas de famille trouvée.
        /// </summary>
        /// <param name="vs"></param>
        /// <returns>true</returns>
        internal static bool load(ViewSheet vs = null)
        {
            // "null" is only a label for the log line below.
            string vsname = "null";
            if(vs != null) vsname = vs.Name;
            GestionnaireStreamWriter.EcritStreamWriter("\n\t- Chargement des données dans le gestionnaire, vs: " + vsname);
            // vsTpl is set only when at least one saver exists. setDefault clears it again, and it
            // is set back from vs only when this sheet's saver is loaded.
            if (vs != null && DATA_savers.saversList.Count > 0)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Relatives à la présentation: " + vs.Name);
                vsTpl = vs;
                try
                {
                    // The dictionary indexer throws KeyNotFoundException when the sheet has no
                    // saver. The catch then clears saver, so the defaults are applied instead of
                    // the saver of a sheet read earlier.
                    DATA_savers.saverEnCours = saver = DATA_savers.saversList[vs.SheetNumber];
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t-Famille de sauvegarde trouvée");
                }
                catch
                {
                    DATA_savers.saverEnCours = saver = null;
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t-Famille de sauvegarde INTROUVABLE");
                }
            }
            // When vs is null, the if above is skipped and the saver from the previous save or
            // load is reloaded. With vs null, vsTpl is also cleared below and VStemplate is then
            // read from that saver.
            if (saver == null || DATA_savers.saversList.Count < 1)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Saver non trouvé, set default");
                setDefault();
            }
            else
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Saver trouvé, récupération des paramètres");
                setDefault();
                // setDefault has cleared vsTpl: it is set from vs again, and passing vs means the
                // VStemplate parameter is skipped.
                vsTpl = vs;
                loadFamToGestPDV(saver, vs);
            }
            return true;
        }

        /// <summary>
        /// Returns false only when defaults were applied. As in the ViewSheet overload, a failed
        /// key lookup clears the saver, so an unknown sheet number gets the defaults.
        /// </summary>
        internal static bool load(string sheetNumber)
        {
            // Unlike the ViewSheet overload, vsTpl is never taken from a sheet here: it comes from
            // the VStemplate parameter, because loadFamToGestPDV is called without a sheet.
            GestionnaireStreamWriter.EcritStreamWriter("\n\t- Chargement des données dans le gestionnaire, sheetnumber: " + sheetNumber);
            // With an empty saversList the field is not touched, and the Count < 1 test below
            // still forces the defaults.
            if (DATA_savers.saversList.Count > 0)
            {
                try
                {
                    DATA_savers.saverEnCours = saver = DATA_savers.saversList[sheetNumber];
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t-Famille de sauvegarde trouvée");
                }
                catch
                {
                    DATA_savers.saverEnCours = saver = null;
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t-Famille de sauvegarde INTROUVABLE");
                }
            }
            if (saver == null || DATA_savers.saversList.Count < 1)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Saver non trouvé, set default");
                setDefault();
                return false;
            }
            else
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Saver trouvé, récupération des paramètres");
                setDefault();
                // setDefault runs first, so any parameter missing from the saver or failing to
                // read leaves its field at the default value.
                loadFamToGestPDV(saver);
                return true;
            }
        }

        /// <summary>
        /// Each recognised parameter is read in its own try, so a failure logs FAIL and keeps the
        /// field's current value. vs, when given, suppresses the VStemplate lookup.
        /// </summary>
        private static void loadFamToGestPDV(FamilyInstance fs, ViewSheet vs = null)
        {
            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t-Charge depuis la famille de sauvegarde les paramètres:");
            foreach (Parameter p in fs.Parameters)
            {
                // Log text for this parameter. Each case appends its result, and a name with no
                // matching case is logged as the bare name.
                string phrase = "\n\t\t\t- " + p.Definition.Name;
                switch (p.Definition.Name.ToString())
                {
                    case "VStemplate":
                        // The lookup runs only when no sheet was passed, because the callers that
                        // pass a sheet have already set vsTpl from it.
                        if (vs == null)
                        {
                            try
                            {
                                // First throws when no sheet has the stored number. The catch then
                                // leaves vsTpl as setDefault cleared it, or unchanged in the
                                // FamilyInstance overload.
                                vsTpl = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Sheets).Cast<ViewSheet>().Where(f => f.SheetNumber == p.AsString()).First();
                                phrase += "Présentation modèle--OK";
                            }
                            catch
                            {
                                phrase += "Présentation modèle--FAIL";
                            }
                        }
                        break;
                    case "isRoom":
                        try
                        {
                            // nrToBic maps 1 to Rooms and 2 to MEPSpaces, chooses between them by
                            // element counts for 0, and maps anything else to Rooms. The
                            // assignment still depends on roomCatAccessible.
                            roomCat = nrToBic(p.AsInteger());
                            phrase = phrase + "Type d'espace --OK: " + p.AsValueString();
                        }
                        catch
                        {
                            phrase += "Type d'espace --FAIL ";
                        }

                        break;
                    case "paramIdLgt":
                        try
                        {
                            paramIdLgt = p.AsString();
                            phrase = phrase + "Parametre d'identification du logement --- OK --- Value: " + paramIdLgt;
                        }
                        catch
                        {
                            phrase += "Parametre d'identification du logement --- FAIL";
                        }
                        break;
                    case "rdvPlanFs":
                        try
                        {
                            // "Rose,Standard" gives family "Rose" and type "Standard". Text
                            // without a comma makes fsparse[1] throw inside the lambda, and no
                            // match makes First throw; both end in FAIL.
                            string[] fsparse = p.AsString().Split(',');
                            rdvPlanFs = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_GenericAnnotation).Cast<FamilySymbol>().Where(f => f.Family.Name == fsparse[0]).Where(f => f.Name == fsparse[1]).First();
                            phrase = phrase + "Rose des vents plans --- OK: " + rdvPlanFs.FamilyName;
                        }
                        catch
                        {
                            phrase += "Rose des vents plans --- FAIL: ";
                        }
                        break;
                    case "selectedAppts":
                        try
                        {
                            // Splitting "" gives a list holding one empty string, not an empty
                            // list. A null AsString throws, and the list then stays as setDefault
                            // left it.
                            selectedAppts = p.AsString().Split(',').ToList();
                        }
                        catch
                        {
                        }
                        break;
                    case "params_feuille":
                        try
                        {
                            paramsFeuille = p.AsString().Split(',').ToList();
                        }
                        catch
                        { }
                        break;
                    case "params_vue":
                        try
                        {
                            paramsVue = p.AsString().Split(',').ToList();
                        }
                        catch
                        {
                        }
                        break;
                    case "RdvActive":
                        try
                        {
                            // Only exactly 1 reads as true; 0 and any other stored integer read as
                            // false. The same rule applies to every flag below.
                            rdvActive = (p.AsInteger() == 1);
                            phrase = phrase + "rdvActive ----OK " + p.AsValueString() + "--- Value: " + rdvActive;
                        }
                        catch
                        {
                            phrase += "rdvActive ----FAIL ";
                        }
                        break;
                    case "prefixe_plans":
                        try
                        {
                            // Reverses secureString: "PDV%20%A" becomes "PDV A". Stored text that
                            // already contained "%20%" also comes back with a space.
                            prefixe_plans = recoverString(p.AsString());
                            phrase = phrase + "prefixe_plans: -----OK " + p.AsString() + "--- Value: " + prefixe_plans;
                        }
                        catch
                        {
                            phrase += "prefixe_plans: -----FAIL";
                        }
                        break;
                    case "prefixe_nr_feuille":
                        try
                        {
                            prefixe_feuille = recoverString(p.AsString());
                            phrase = phrase + "prefixe_feuilles: -----OK: " + p.AsString() + "--- Value: " + prefixe_feuille;
                        }
                        catch
                        {
                            phrase += "prefixe_feuilles: -----FAIL";
                        }
                        break;
                    case "prefixe_titre_feuille":
                        try
                        {
                            prefixe_titre_feuille = recoverString(p.AsString());
                            phrase = phrase + "prefixe_titre_feuille: -----OK: " + p.AsString() + "--- Value: " + prefixe_titre_feuille;
                        }
                        catch
                        {
                            phrase += "prefixe_titre_feuille: -----FAIL ";
                        }
                        break;
                    case "suffixe_titre_feuille":
                        try
                        {
                            suffixe_titre_feuille = recoverString(p.AsString());
                            phrase = phrase + "suffixe_titre_feuille -----OK: " + p.AsString() + "--- Value: " + suffixe_titre_feuille;
                        }
                        catch
                        {
                            phrase += "suffixe_titre_feuille -----FAIL";
                        }
                        break;
                    case "suffixe_reperage":
                        try
                        {
                            suffixe_reperage = recoverString(p.AsString());
                            phrase = phrase + "suffixe_reperage -----OK: " + p.AsString() + "--- Value: " + suffixe_reperage;
                        }
                        catch
                        {
                            phrase += "suffixe_reperage -----FAIL";
                        }
                        break;
                    case "IA_niveaux":
                        try
                        {
                            IA_niveaux = p.AsInteger() == 1;
                            phrase = phrase + "IA_niveaux -----OK: " + p.AsValueString() + "--- Value: " + IA_niveaux;
                        }
                        catch
                        {
                            phrase += "IA_niveaux -----FAIL";
                        }
                        break;
                    case "IA_typo":
                        try
                        {
                            IA_typo = p.AsInteger() == 1;
                            phrase = phrase + "IA_typo -----OK: " + p.AsValueString() + "--- Value: " + IA_typo;
                        }
                        catch
                        {
                            phrase += "IA_typo -----FAIL";
                        }
                        break;
                    case "nom_lgt_active":
                        try
                        {
                            IA_nom_lgt = p.AsInteger() == 1;
                            phrase = phrase + "IA_nom_lgt -----OK: " + p.AsValueString() + "--- Value: " + IA_nom_lgt;
                        }
                        catch
                        {
                            phrase += "IA_nom_lgt -----FAIL";
                        }
                        break;

                    case "suffixe_typo":
                        try
                        {
                            suffixe_typo = recoverString(p.AsString());
                            phrase = phrase + "suffixe_typo -----OK: " + p.AsString() + "--- Value: " + suffixe_typo;
                        }
                        catch
                        {
                            phrase += "suffixe_typo -----FAIL";
                        }
                        break;
                    case "prefixe_typo":
                        try
                        {
                            prefixe_typo = recoverString(p.AsString());
                            phrase = phrase + "prefixe_typo -----OK: " + p.AsString() + "--- Value: " + prefixe_typo;
                        }
                        catch
                        {
                            phrase += "prefixe_typo -----FAIL";
                        }
                        break;
                    case "param_typo":
                        try
                        {
                            param_typo = p.AsString();
                            phrase = phrase + "param_typo -----OK: " + p.AsString() + "--- Value: " + param_typo;
                        }
                        catch
                        {
                            phrase += "param_typo -----FAIL";
                        }
                        break;
                    case "param_niveau":
                        try
                        {
                            param_niveau = p.AsString();
                            phrase = phrase + "param_niveau -----OK: " + p.AsString() + "--- Value: " + param_niveau;
                        }
                        catch
                        {
                            phrase += "param_niveau -----FAIL";
                        }
                        break;
                    case "param_nom_lgt":
                        try
                        {
                            param_nom_lgt = p.AsString();
                            phrase = phrase + "param_nom_lgt -----OK: " + p.AsString() + "--- Value: " + param_nom_lgt;
                        }
                        catch
                        {
                            phrase += "param_nom_lgt -----FAIL";
                        }
                        break;
                    case "RepActive":
                        try
                        {
                            reperage_Active = p.AsInteger() == 1;
                            phrase = phrase + "reperage actif -----OK: " + p.AsValueString() + "--- Value: " + reperage_Active;
                        }
                        catch
                        {
                            phrase += "reperage actif -----FAIL";
                        }
                        break;
                    case "nameReperage":
                        try
                        {
                            nameReperage = recoverString(p.AsString());
                            phrase = phrase + "nom vue reperage -----OK: " + p.AsString() + "--- Value: " + nameReperage;
                        }
                        catch
                        {
                            phrase += "nom vue reperage -----FAIL";
                        }
                        break;
                    case "selectedLayouts":
                        try
                        {
                            // Replaces the list object, so the cleared list from setDefault, or
                            // the previous list, is no longer the one held in this field.
                            selectedLayouts = p.AsString().Split(',').ToList();
                        }
                        catch
                        {
                        }

                        break;

                    case "etq_views":
                        try
                        {
                            etiquette_vues_active = p.AsInteger() == 1;
                            phrase = phrase + "etiquette_vues_active -----OK: " + p.AsValueString() + "--- Value: " + etiquette_vues_active;
                        }
                        catch
                        {
                            phrase += "etiquette_vues_active -----FAIL";
                        }
                        break;

                    case "cotation_auto":
                        try
                        {
                            cote_vues_active = p.AsInteger() == 1;
                            phrase = phrase + "cote_vues_active -----OK: " + p.AsValueString() + "--- Value: " + cote_vues_active;
                        }
                        catch
                        {
                            phrase += "cote_vues_active -----FAIL";
                        }
                        break;
                    case "sched_prefix":
                        try
                        {
                            sched_Prefixe = recoverString(p.AsString());
                            phrase = phrase + "sched_Prefixe -----OK: " + p.AsString() + "--- Value: " + sched_Prefixe;
                        }
                        catch
                        {
                            phrase += "sched_Prefixe -----FAIL";
                        }
                        break;
                    case "sched_placement":
                        try
                        {
                            // Read as an integer, so an empty parameter yields 0 rather than the
                            // default of 2.
                            sched_Placement = p.AsInteger();
                            phrase = phrase + "sched_Placement -----OK: " + p.AsString() + "--- Value: " + sched_Placement;
                        }
                        catch
                        {
                            phrase += "sched_Placement -----FAIL";
                        }
                        break;
                    case "rooms_pgd":
                        try
                        {
                            pgd = p.AsInteger() == 1;
                            phrase = phrase + "PGD_active -----OK: " + p.AsValueString() + "--- Value: " + pgd;
                        }
                        catch
                        {
                            phrase += "PGD_active -----FAIL";
                        }
                        break;
                    case "param_rm_pgd_X":
                        try
                        {
                            paramDim_X = p.AsString();
                            phrase = phrase + "Parametre dimension X --- OK --- Value: " + paramDim_X;
                        }
                        catch
                        {
                            phrase += "Parametre dimension X --- FAIL";
                        }
                        break;
                    case "param_rm_pgd_Y":
                        try
                        {
                            paramDim_Y = p.AsString();
                            phrase = phrase + "Parametre dimension Y --- OK --- Value: " + paramDim_Y;
                        }
                        catch
                        {
                            phrase += "Parametre dimension Y --- FAIL";
                        }
                        break;
                }//fin switch
                // One log line per parameter of the family, whether or not its name is recognised.
                GestionnaireStreamWriter.EcritStreamWriter(phrase);
            }//fin for
        }//fin loadInGEstPDV

        /// <summary>
        /// Créée la family saver dans la vue envoyée
        /// </summary>
        /// <param name="vs"></param>
        /// <returns></returns>
        internal static bool createSaver(ViewSheet vs)
        {
            // The type is looked up once and cached in saverSymbol. Without it no instance can be
            // placed, so save reports failure.
            if (saverSymbol == null)
            {
                saverSymbol = DATA_savers.saverSymbol;
                if (saverSymbol == null)
                {
                    GestionnaireStreamWriter.EcritStreamWriter("Impossible de charger le symbole, impossible de sauvegarder");
                    return false;
                }
            }
            GestionnaireStreamWriter.EcritStreamWriter("\n\t-- Dans nouveau saver...");
            // Runs in its own transaction, committed before save opens the transaction that writes
            // the parameters.
            Transaction tran = new Transaction(doc, "Création de la famille de sauvegarde");
            tran.Start();
            // Placed at the origin of the sheet view, so the instance belongs to that sheet.
            saver = doc.Create.NewFamilyInstance(XYZ.Zero, saverSymbol, vs);
            // Registered under the sheet number only when the key is free. If it is taken, the new
            // instance is still used as saver but the list keeps the old entry.
            if (!DATA_savers.saversList.Keys.Contains(vs.SheetNumber))
            {
                DATA_savers.saversList.Add(vs.SheetNumber, saver);
            }
            // Pinned and then hidden in the sheet, so the instance stays in place and does not
            // show on the sheet.
            saver.Pinned = true;
            List<ElementId> elids = new List<ElementId>();
            elids.Add(saver.Id);
            vs.HideElements(elids);
            tran.Commit();
            return true;
        }

        /// <summary>
        /// Turns the stored isRoom integer back into a category. It is the inverse of bicToNr for 1
        /// and 2.
        /// </summary>
        private static BuiltInCategory nrToBic(int n)
        {
            switch (n)
            {
                // 0 is what bicToNr writes for any category other than Rooms or MEPSpaces, so the
                // choice is made again from the element counts, as setDefault does.
                case 0:
                    if (GLOBAL.roomAndSpaceCount[0] < GLOBAL.roomAndSpaceCount[1])
                    {
                        return BuiltInCategory.OST_MEPSpaces;
                    }
                    else
                        return BuiltInCategory.OST_Rooms;
                case 1:
                    return BuiltInCategory.OST_Rooms;
                case 2:
                    return BuiltInCategory.OST_MEPSpaces;
                // Unknown numbers, such as a negative value or 3, fall back to Rooms.
                default:
                    return BuiltInCategory.OST_Rooms;
            }
        }

        /// <summary>
        /// Only the two categories handled by nrToBic get a code. Everything else becomes 0, which
        /// nrToBic resolves from the element counts on load.
        /// </summary>
        private static int bicToNr(BuiltInCategory bic)
        {
            switch (bic)
            {
                case BuiltInCategory.OST_MEPSpaces:
                    return 2;
                case BuiltInCategory.OST_Rooms:
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Encodes each space as "%20%". A null argument throws NullReferenceException, which the
        /// try blocks in save catch and log.
        /// </summary>
        private static string secureString(string s)
        {
            return (s.Replace(" ", "%20%"));
        }

        /// <summary>
        /// Decodes the "%20%" marker written by secureString back into a space, so a saved and then
        /// loaded value comes back unchanged when it held no "%20%" of its own.
        /// </summary>
        private static string recoverString(string s)
        {
            return (s.Replace("%20%", " "));
        }
    }

}
