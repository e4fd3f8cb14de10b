/*
 * Holds the add-in's settings as static fields and persists them per sheet in the parameters of a
 * pinned, hidden family instance (the saver) placed on that sheet. save finds the sheet's saver in
 * DATA_savers.saversList, or creates one through createSaver, and writes each setting into the
 * parameter of the same name inside one transaction. loadFamToGestPDV reads them back the same
 * way. The ViewSheet and string load overloads reset the fields with setDefault before reading, so
 * most settings the saver lacks fall back to their defaults. Flags are stored as integers 1 or 0,
 * lists as comma-joined text, and several texts with spaces encoded by secureString.
 */
using Autodesk.Revit.DB;
using Level = Autodesk.Revit.DB.Level;
using System;
using System.Collections.Generic;
using System.Linq;
using UTILS;
using static UTILS.GLOBAL;
using View = Autodesk.Revit.DB.View;


namespace PDV
{
    /// <summary>
    /// All state is static, so only one configuration is live at a time. Loading another sheet's
    /// saver overwrites the fields seen by every caller.
    /// </summary>
    static internal class DATA_Interface
    {
        /// <summary>
        /// Revit document used by every collector, transaction and instance creation in this class.
        /// It is set by init and null until then.
        /// </summary>
        internal static Document doc;

        /// <summary>
        /// Sheet whose settings are currently loaded. load(ViewSheet) sets it from its argument;
        /// otherwise loadFamToGestPDV resolves it from the sheet number stored in the VStemplate
        /// parameter.
        /// </summary>
        internal static ViewSheet vsTpl = null;
        internal static bool rdvActive = false;

        /// <summary>
        /// Gate for the roomCat setter. While this is false, every assignment to roomCat is
        /// silently ignored and the current category stays, including the resets in setDefault and
        /// nrToBic results in loadFamToGestPDV.
        /// </summary>
        internal static bool roomCatAccessible = true;
        private static BuiltInCategory internalRmCat = BuiltInCategory.OST_Rooms;

        internal static BuiltInCategory roomCat
        {
            get { return internalRmCat; }
            set
            {
                if (roomCatAccessible)
                {
                    internalRmCat = value;
                }
            }
        }

        /// <summary>
        /// Generic annotation type, saved as "FamilyName,TypeName" and found again on load by
        /// matching both names.
        /// </summary>
        internal static FamilySymbol rdvPlanFs = null;
        /// <summary>
        /// Cached type used by createSaver to place savers. It is taken from
        /// DATA_savers.saverSymbol on first need and kept afterwards.
        /// </summary>
        internal static FamilySymbol saverSymbol = null;

        /// <summary>
        /// Sheet number prefix and title affixes. They are saved under prefixe_nr_feuille,
        /// prefixe_titre_feuille and suffixe_titre_feuille, with spaces encoded.
        /// </summary>
        internal static string prefixe_feuille = "";
        internal static string prefixe_titre_feuille = "";
        internal static string suffixe_titre_feuille = "";


        /// <summary>
        /// Instance on the current sheet whose parameters hold the settings. save and the ViewSheet
        /// and string load overloads replace it, and createSaver fills it with a new instance.
        /// </summary>
        internal static FamilyInstance saver = null;

        internal static string paramIdLgt = null;
        /// <summary>
        /// Entries are persisted comma-joined, so an entry that itself contains a comma comes back
        /// as two entries after a save and load.
        /// </summary>
        internal static List<string> selectedAppts = new List<string>();

        /// <summary>
        /// Parameter names for sheets and views, persisted comma-joined in the same way as
        /// selectedAppts.
        /// </summary>
        internal static List<string> paramsFeuille = new List<string>();
        internal static List<string> paramsVue = new List<string>();


        internal static string prefixe_plans = "";
        internal static string suffixe_reperage = "";

        internal static List<string> selectedLayouts = new List<string>();

        /// <summary>
        /// Names of the dimension parameters. They are stored as typed, without the space encoding
        /// applied to prefixes and suffixes.
        /// </summary>
        internal static string paramDim_X = null;
        internal static string paramDim_Y = null;
        internal static bool pgd = false;

        /// <summary>
        /// Stored in an integer parameter and read back with AsInteger; setDefault resets it to 2.
        /// </summary>
        internal static int sched_Placement = 2;
        internal static string sched_Prefixe = "PDV_";

        /// <summary>
        /// Flags like this one are saved as 1 or 0. On load, only an integer of exactly 1 reads
        /// back as true; any other value gives false.
        /// </summary>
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
        /// reperage_Active, nameReperage and selectedLayouts are saved and loaded, but setDefault
        /// does not reset them. A saver lacking their parameters therefore leaves the values from
        /// the previously loaded sheet in place.
        /// </summary>
        internal static bool reperage_Active = false;
        internal static string nameReperage = "";

        internal static bool etiquette_vues_active = false;
        internal static bool cote_vues_active = false;


        /// <summary>
        /// The adv_ values are neither written by save nor reset by setDefault. They keep whatever
        /// was last assigned for as long as the class stays loaded.
        /// </summary>
        internal static double adv_angle_rot = 1;
        internal static double adv_mur_ep = 15;

        internal static double adv_dec_cotes = 40;
        internal static double adv_dec_rm_ext = 40;

        internal static double adv_tol_dec_niveaux = 1;


        static string msg = "";

        /// <summary>
        /// Only stores the reference. No saver lookup or reset happens here, so setDefault or a
        /// load overload is still needed to initialise the settings.
        /// </summary>
        internal static void init(Document documenthote)
        {
            doc = documenthote;
        }

        /// <summary>
        /// Resets most settings and picks the default room category from the project's counts. Some
        /// values differ from the field initializers: prefixe_plans becomes PDV_ although it starts
        /// empty, and paramIdLgt and the dimension parameter names become empty strings instead of
        /// their initial null. The roomCat reset goes through the property, so it has no effect
        /// while roomCatAccessible is false.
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
            // The lists are cleared in place, so callers holding a reference see them empty.
            // loadFamToGestPDV later swaps in new list objects instead of refilling these.
            selectedAppts.Clear();
            paramsFeuille.Clear();
            paramsVue.Clear();
            pgd = false;

            paramDim_X = "";
            paramDim_Y = "";

            // Starts from rooms and switches to MEP spaces only when roomAndSpaceCount[0] is
            // strictly below roomAndSpaceCount[1]. For counts 3 and 3, or 5 and 2, rooms stay.
            roomCat = BuiltInCategory.OST_Rooms;

            if (roomAndSpaceCount[0] < roomAndSpaceCount[1])
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t- RoomCat default = MEPSpaces");
                roomCat = BuiltInCategory.OST_MEPSpaces;
            }
            else { GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t- RoomCat default = OST_ROOMS"); }
        }
        /// <summary>
        /// Writes the current settings into the saver of sheet vs. It returns false only when the
        /// sheet has no saver and none can be created. When no saver is found by sheet number,
        /// createSaver places one in its own transaction before the writing transaction starts.
        /// Most cases wrap their Set in try/catch, so one failed write is logged and the rest still
        /// go through. Parameters whose names match no case are left untouched.
        /// </summary>
        internal static bool save(ViewSheet vs)
        {
            GestionnaireStreamWriter.EcritStreamWriter("------ Sauvegarde des données: ");
            // Cleared first so that a saver kept from a previously handled sheet is never written
            // for this one.
            saver = null;
            // Without an entry for the sheet number, saver stays null. Whatever then fails inside
            // this block is swallowed, leaving creation to the null check below.
            try
            {
                if (DATA_savers.saversList.Keys.Contains(vs.SheetNumber))
                {
                    saver = DATA_savers.saversList[vs.SheetNumber];
                }
                GestionnaireStreamWriter.EcritStreamWriter(
                    $"\n\t: dans saver existant: {doc.GetElement(saver.OwnerViewId).Name}");
            }
            catch
            {
            }

            // createSaver assigns the new instance to saver and registers it under the sheet
            // number, so later saves for this sheet find it in the dictionary.
            if (saver == null)
            {
                if (!createSaver(vs))
                {
                    // Returns before any writing transaction is opened.
                    return false;
                }
            }

            // Every parameter write below shares this one transaction and is committed together at
            // the end.
            Transaction t = new Transaction(doc, "Sauvegarde de la configuration");
            t.Start();
            // Dispatch is on the parameter's definition name, so a setting reaches the saver only
            // if the saver family defines a parameter with exactly that name.
            foreach (Parameter p in saver.Parameters)
            {
                switch (p.Definition.Name.ToString())
                {
                    case "VStemplate":
                        try
                        {
                            // Stores the sheet number, not an element id; loadFamToGestPDV finds
                            // the sheet again by comparing SheetNumber.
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
                            // Encoded through bicToNr as rooms 1, MEP spaces 2, and any other
                            // category 0.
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
                            // Family name and type name joined by a comma. If rdvPlanFs is null,
                            // the dereference throws and only the failure is logged.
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
                            // Comma join: ["A12","B03"] gives "A12,B03". An empty list gives an
                            // empty string, which loads back as a list holding one empty entry.
                            string a = "";
                            bool first = true;
                            foreach (var s in selectedAppts)
                            {
                                if (first) { first = false; }
                                else { a += ","; }
                                a += s;
                            }
                            p.Set(a);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-liste de logements à traiter correctement enregistrée, appt sauvegardes: " + a);
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la liste des logements");
                        }
                        break;
                    case "params_feuille":
                        try
                        {
                            // Same join as selectedAppts, so a parameter name containing a comma
                            // does not survive the round trip intact.
                            string ps = "";
                            bool first = true;
                            foreach (var s in paramsFeuille)
                            {
                                if (first) { first = false; }
                                else { ps += ","; }
                                ps += s;
                            }
                            p.Set(ps);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-liste de paramètres de feuille à copier correctement enregistrée, paramètres sauvegardes: " + ps);
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la liste des paramètres de feuille");
                        }
                        break;
                    case "params_vue":
                        try
                        {
                            string ps = "";
                            bool first = true;
                            foreach (var s in paramsVue)
                            {
                                if (first) { first = false; }
                                else { ps += ","; }
                                ps += s;
                            }
                            p.Set(ps);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-liste de paramètres de Vue à copier correctement enregistrée, paramètres sauvegardes: " + ps);
                        }
                        catch
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("Echec de l'enregistrement de la liste des paramètres de vue");
                        }
                        break;
                    case "RdvActive":
                        // Written as integer 1 or 0 to match the == 1 test used when loading.
                        p.Set((rdvActive) ? 1 : 0);
                        GestionnaireStreamWriter.EcritStreamWriter("\t-Cherche rdvActive: " + p.AsValueString() + "--- Value: " + rdvActive);
                        break;
                    case "prefixe_plans":
                        try
                        {
                            // secureString turns each space into %20%, so "PDV plan" is stored as
                            // "PDV%20%plan"; recoverString reverses this on load. A null value
                            // makes Replace throw, which the catch logs as a failure.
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
                            // Parameter names such as this one are stored as typed, without space
                            // encoding, and load reads them back with AsString directly.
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
                            string a = "";
                            bool first = true;
                            foreach (var s in selectedLayouts)
                            {
                                if (first) { first = false; }
                                else { a += ","; }
                                a += s;
                            }
                            p.Set(a);
                            GestionnaireStreamWriter.EcritStreamWriter("\t-liste de présentations à traiter correctement enregistrée, appt sauvegardes: " + a);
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
                            // Written as an integer, matching the AsInteger read in
                            // loadFamToGestPDV.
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
                    default:
                        break;
                }
            }
            // Reached even when individual writes failed inside their try blocks, so true means
            // the transaction committed, not that every setting was stored.
            t.Commit();
            return true;
        }




        /// <summary>
        /// Reads the settings from the given instance without calling setDefault, so settings the
        /// instance lacks keep their current values. The parameter named saver hides the static
        /// field, which this overload leaves unchanged. vsTpl changes only if the instance's
        /// VStemplate lookup succeeds. The result is always true.
        /// </summary>
        internal static bool load(FamilyInstance saver)
        {
            loadFamToGestPDV(saver);
            return true;
        }
        /// <summary>
        /// Loads the settings of sheet vs. With vs null, it instead reloads whatever saver is
        /// already current, and the VStemplate lookup then sets vsTpl. Both branches reset with
        /// setDefault first and return true, whether a saver was read or only defaults were
        /// applied.
        /// </summary>
        internal static bool load(ViewSheet vs = null)
        {
            string a = "null";
            if (vs != null) { a = vs.Name; }
            GestionnaireStreamWriter.EcritStreamWriter("\n\t- Chargement des données dans le gestionnaire, vs: " + a);
            // With an empty saver list the lookup is skipped, and the check below falls back to
            // defaults even if a saver is still held from before.
            if (vs != null && DATA_savers.saversList.Count > 0)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Relatives à la présentation: " + vs.Name);
                vsTpl = vs;
                // The dictionary indexer throws when the sheet number is not a key. In that case
                // saver is cleared, so the null check below applies the defaults instead of loading
                // the saver of a sheet read earlier.
                try
                {
                    DATA_savers.saverEnCours = saver = DATA_savers.saversList[vs.SheetNumber];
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
                return true;
            }
            else
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Saver trouvé, récupération des paramètres");
                // Defaults come first, so any setting that setDefault covers and the saver lacks
                // ends at its default instead of keeping the previous sheet's value.
                setDefault();
                // setDefault has cleared vsTpl: it is set to this sheet again, and vs is passed so
                // that loadFamToGestPDV skips the VStemplate lookup.
                vsTpl = vs;
                loadFamToGestPDV(saver, vs);
                return true;
            }
        }
        /// <summary>
        /// Same lookup as load(ViewSheet), but keyed by a sheet number string. It returns false
        /// when only defaults were applied. vsTpl is not taken from the argument: it is cleared by
        /// setDefault and then set from the saver's stored sheet number, so it stays null if that
        /// lookup fails.
        /// </summary>
        internal static bool load(string sheetNumber)
        {
            GestionnaireStreamWriter.EcritStreamWriter("\n\t- Chargement des données dans le gestionnaire, sheetnumber: " + sheetNumber);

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
            // As in load(ViewSheet), a failed lookup above clears saver, so an unknown sheet
            // number gets the defaults and false.
            if (saver == null || DATA_savers.saversList.Count < 1)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Saver non trouvé, set default");
                setDefault();
                return false;
            }
            else
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Saver trouvé, récupération des paramètres");
                // As in load(ViewSheet), the reset gives every covered setting a defined value
                // before the saver's parameters overwrite it.
                setDefault();
                loadFamToGestPDV(saver);
                return true;
            }
        }
        /// <summary>
        /// Copies each recognised parameter of fs into its static field and writes one log entry
        /// per parameter. When vs is given, the VStemplate parameter is skipped because the caller
        /// has already set vsTpl. Each case catches its own exception, so a missing or unreadable
        /// value leaves that field as it was and the loop continues with the next parameter.
        /// </summary>
        static void loadFamToGestPDV(FamilyInstance fs, ViewSheet vs = null)
        {
            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t-Charge depuis la famille de sauvegarde les paramètres:");
            foreach (Parameter p in fs.Parameters)
            {
                // This local msg hides the static field of the same name, so each parameter's log
                // text starts fresh.
                string msg = "\n\t\t\t- " + p.Definition.Name;
                switch (p.Definition.Name.ToString())
                {
                    case "VStemplate":
                        if (vs == null)
                        {
                            try
                            {
                                // First throws when no sheet carries the stored number; that is
                                // logged as FAIL and leaves vsTpl unchanged.
                                vsTpl = (ViewSheet)new FilteredElementCollector(doc)
                                        .OfCategory(BuiltInCategory.OST_Sheets)
                                        .Cast<ViewSheet>()
                                        .Where(f => f.SheetNumber == p.AsString())
                                        .First();
                                msg += "Présentation modèle--OK";
                            }
                            catch
                            {
                                msg += "Présentation modèle--FAIL";
                            }
                        }
                        break;
                    case "isRoom":
                        try
                        {
                            // nrToBic turns the stored 0, 1 or 2 back into a category. The
                            // assignment goes through the roomCat setter, so it is ignored while
                            // roomCatAccessible is false, yet it is still logged as OK.
                            roomCat = nrToBic(p.AsInteger());
                            msg += "Type d'espace --OK: " + p.AsValueString();
                        }
                        catch
                        {
                            msg += "Type d'espace --FAIL ";
                        }
                        break;
                    case "paramIdLgt":
                        try
                        {
                            paramIdLgt = p.AsString();
                            msg += "Parametre d'identification du logement --- OK --- Value: " + paramIdLgt;
                        }
                        catch
                        {
                            msg += "Parametre d'identification du logement --- FAIL";
                        }
                        break;
                    case "rdvPlanFs":
                        try
                        {
                            // Expects "Family,Type" and matches the generic annotation symbol on
                            // both names. A value without a comma makes fsparse[1] throw, and no
                            // match makes First throw; either way rdvPlanFs stays as it was and
                            // FAIL is logged.
                            string[] fsparse = p.AsString().Split(',');
                            rdvPlanFs = (FamilySymbol)new FilteredElementCollector(doc)
                                          .OfClass(typeof(FamilySymbol))
                                          .OfCategory(BuiltInCategory.OST_GenericAnnotation)
                                          .Cast<FamilySymbol>()
                                          .Where(f => f.Family.Name == fsparse[0])
                                          .Where(f => f.Name == fsparse[1])
                                          .First();
                            msg += "Rose des vents plans --- OK: " + rdvPlanFs.FamilyName;
                        }
                        catch
                        {
                            msg += "Rose des vents plans --- FAIL: ";
                        }

                        break;
                    case "selectedAppts":
                        try
                        {
                            // Replaces the list object with a new one rather than filling the
                            // existing list, so references taken before loading keep the old
                            // contents. "A12,B03" gives two entries and an empty string gives one
                            // empty entry. A null value throws, and the list stays as it was.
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
                        {
                        }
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
                            // Only an integer of exactly 1 counts as true.
                            rdvActive = (p.AsInteger() == 1);
                            msg += "rdvActive ----OK " + p.AsValueString() + "--- Value: " + rdvActive;
                        }
                        catch
                        {
                            msg += "rdvActive ----FAIL ";
                        }
                        break;
                    case "prefixe_plans":
                        try
                        {
                            // recoverString undoes the space encoding, so a stored "PDV%20%plan"
                            // becomes "PDV plan".
                            prefixe_plans = recoverString(p.AsString());
                            msg += "prefixe_plans: -----OK " + p.AsString() + "--- Value: " + prefixe_plans;
                        }
                        catch
                        {
                            msg += "prefixe_plans: -----FAIL";
                        }

                        break;
                    case "prefixe_nr_feuille":
                        try
                        {
                            prefixe_feuille = recoverString(p.AsString());
                            msg += "prefixe_feuilles: -----OK: " + p.AsString() + "--- Value: " + prefixe_feuille;
                        }
                        catch
                        {
                            msg += "prefixe_feuilles: -----FAIL";
                        }
                        break;
                    case "prefixe_titre_feuille":
                        try
                        {
                            prefixe_titre_feuille = recoverString(p.AsString());
                            msg += "prefixe_titre_feuille: -----OK: " + p.AsString() + "--- Value: " + prefixe_titre_feuille;

                        }
                        catch
                        {
                            msg += "prefixe_titre_feuille: -----FAIL ";
                        }
                        break;
                    case "suffixe_titre_feuille":
                        try
                        {
                            suffixe_titre_feuille = recoverString(p.AsString());
                            msg += "suffixe_titre_feuille -----OK: " + p.AsString() + "--- Value: " + suffixe_titre_feuille;

                        }
                        catch
                        {
                            msg += "suffixe_titre_feuille -----FAIL" ;

                        }
                        break;
                    case "suffixe_reperage":
                        try
                        {
                            suffixe_reperage = recoverString(p.AsString());
                            msg += "suffixe_reperage -----OK: " + p.AsString() + "--- Value: " + suffixe_reperage;

                        }
                        catch
                        {
                            msg += "suffixe_reperage -----FAIL";

                        }
                        break;
                    case "IA_niveaux":
                        try
                        {
                            IA_niveaux = (p.AsInteger() == 1);
                            msg += "IA_niveaux -----OK: " + p.AsValueString() + "--- Value: " + IA_niveaux;

                        }
                        catch
                        {
                            msg += "IA_niveaux -----FAIL";
                        }
                        break;
                    case "IA_typo":
                        try
                        {
                            IA_typo = (p.AsInteger() == 1);
                            msg += "IA_typo -----OK: " + p.AsValueString() + "--- Value: " + IA_typo;

                        }
                        catch
                        {
                            msg += "IA_typo -----FAIL";
                        }
                        break;
                    case "nom_lgt_active":
                        try
                        {
                            IA_nom_lgt = (p.AsInteger() == 1);
                            msg += "IA_nom_lgt -----OK: " + p.AsValueString() + "--- Value: " + IA_nom_lgt;

                        }
                        catch
                        {
                            msg += "IA_nom_lgt -----FAIL";
                        }
                        break;
                    case "suffixe_typo":
                        try
                        {
                            suffixe_typo = recoverString(p.AsString());
                            msg += "suffixe_typo -----OK: " + p.AsString() + "--- Value: " + suffixe_typo;

                        }
                        catch
                        {
                            msg += "suffixe_typo -----FAIL";
                        }
                        break;
                    case "prefixe_typo":
                        try
                        {
                            prefixe_typo = recoverString(p.AsString());
                            msg += "prefixe_typo -----OK: " + p.AsString() + "--- Value: " + prefixe_typo;

                        }
                        catch
                        {
                            msg += "prefixe_typo -----FAIL";
                        }
                        break;
                    case "param_typo":
                        try
                        {
                            // Parameter names are read back raw, because save writes them without
                            // secureString.
                            param_typo = p.AsString();
                            msg += "param_typo -----OK: " + p.AsString() + "--- Value: " + param_typo;

                        }
                        catch
                        {
                            msg += "param_typo -----FAIL";
                        }
                        break;
                    case "param_niveau":
                        try
                        {
                            param_niveau = p.AsString();
                            msg += "param_niveau -----OK: " + p.AsString() + "--- Value: " + param_niveau;

                        }
                        catch
                        {
                            msg += "param_niveau -----FAIL";
                        }
                        break;
                    case "param_nom_lgt":
                        try
                        {
                            param_nom_lgt = p.AsString();
                            msg += "param_nom_lgt -----OK: " + p.AsString() + "--- Value: " + param_nom_lgt;

                        }
                        catch
                        {
                            msg += "param_nom_lgt -----FAIL";
                        }
                        break;
                    case "RepActive":
                        try
                        {
                            reperage_Active = (p.AsInteger() == 1);
                            msg += "reperage actif -----OK: " + p.AsValueString() + "--- Value: " + reperage_Active;

                        }
                        catch
                        {
                            msg += "reperage actif -----FAIL";
                        }
                        break;
                    case "nameReperage":
                        try
                        {
                            nameReperage = recoverString(p.AsString());
                            msg += "nom vue reperage -----OK: " + p.AsString() + "--- Value: " + nameReperage;

                        }
                        catch
                        {
                            msg += "nom vue reperage -----FAIL";
                        }
                        break;
                    case "selectedLayouts":
                        try
                        {
                            selectedLayouts = p.AsString().Split(',').ToList();
                        }
                        catch
                        {
                        }
                        break;
                    case "etq_views":
                        try
                        {
                            etiquette_vues_active = (p.AsInteger() == 1);
                            msg += "etiquette_vues_active -----OK: " + p.AsValueString() + "--- Value: " + etiquette_vues_active;

                        }
                        catch
                        {
                            msg += "etiquette_vues_active -----FAIL";
                        }
                        break;
                    case "cotation_auto":
                        try
                        {
                            cote_vues_active = (p.AsInteger() == 1);
                            msg += "cote_vues_active -----OK: " + p.AsValueString() + "--- Value: " + cote_vues_active;

                        }
                        catch
                        {
                            msg += "cote_vues_active -----FAIL";
                        }
                        break;
                    case "sched_prefix":
                        try
                        {
                            sched_Prefixe = recoverString(p.AsString());
                            msg += "sched_Prefixe -----OK: " + p.AsString() + "--- Value: " + sched_Prefixe;

                        }
                        catch
                        {
                            msg += "sched_Prefixe -----FAIL";
                        }
                        break;
                    case "sched_placement":
                        try
                        {
                            // Stored as an integer by save, so it is read with AsInteger rather
                            // than parsed from text.
                            sched_Placement = p.AsInteger();
                            msg += "sched_Placement -----OK: " + p.AsString() + "--- Value: " + sched_Placement;

                        }
                        catch
                        {
                            msg += "sched_Placement -----FAIL";
                        }
                        break;
                    case "rooms_pgd":
                        try
                        {
                            pgd = (p.AsInteger() == 1);
                            msg += "PGD_active -----OK: " + p.AsValueString() + "--- Value: " + pgd;

                        }
                        catch
                        {
                            msg += "PGD_active -----FAIL";
                        }
                        break;
                    case "param_rm_pgd_X":
                        try
                        {
                            paramDim_X = p.AsString();
                            msg += "Parametre dimension X --- OK --- Value: " + paramDim_X;
                        }
                        catch
                        {
                            msg += "Parametre dimension X --- FAIL";
                        }
                        break;
                    case "param_rm_pgd_Y":
                        try
                        {
                            paramDim_Y = p.AsString();
                            msg += "Parametre dimension Y --- OK --- Value: " + paramDim_Y;
                        }
                        catch
                        {
                            msg += "Parametre dimension Y --- FAIL";
                        }
                        break;
                    default:
                        break;
                }
                // Logged after the switch, so parameters with no matching case still appear, with
                // just their name.
                GestionnaireStreamWriter.EcritStreamWriter(msg);
            }
        }
        /// <summary>
        /// Places a new saver on sheet vs and registers it in DATA_savers.saversList under the
        /// sheet number. It returns false, without touching the document, only when no saver type
        /// is available from either saverSymbol or DATA_savers.saverSymbol.
        /// </summary>
        internal static bool createSaver(ViewSheet vs)
        {
            if (saverSymbol == null)
            {
                // Fetched from DATA_savers once and cached in saverSymbol, so later calls skip
                // this lookup.
                saverSymbol = DATA_savers.saverSymbol;
                if (saverSymbol == null)
                {
                    GestionnaireStreamWriter.EcritStreamWriter("Impossible de charger le symbole, impossible de sauvegarder");
                    return false;
                }
            }
            GestionnaireStreamWriter.EcritStreamWriter("\n\t-- Dans nouveau saver...");
            Transaction t = new Transaction(doc, "Création de la famille de sauvegarde");
            t.Start();
            // The view overload of NewFamilyInstance places the instance at the origin of the
            // sheet itself. This makes the sheet its owner view, which save reads through
            // OwnerViewId.
            saver = doc.Create.NewFamilyInstance(new XYZ(0, 0, 0), saverSymbol, vs);
            // An existing entry for the sheet number is kept as it is. In that case the new
            // instance is held only in the saver field, not in the dictionary.
            if (!DATA_savers.saversList.Keys.Contains(vs.SheetNumber))
            {
                DATA_savers.saversList.Add(vs.SheetNumber, saver);
            }
            // Pinned so it stays in place unless unpinned, then hidden in the sheet so it does not
            // display, while its parameters remain readable and writable.
            saver.Pinned = true;
            var eids = new List<ElementId>
            {
                saver.Id
            };
            vs.HideElements(eids);
            t.Commit();
            return true;
        }
        /// <summary>
        /// Inverse of bicToNr. Code 0, saved for a category other than rooms or spaces, is resolved
        /// by comparing roomAndSpaceCount the same way as setDefault. Codes outside 0 to 2 fall
        /// back to rooms.
        /// </summary>
        static BuiltInCategory nrToBic(int n)
        {
            switch (n)
            {
                case 0:
                    if (roomAndSpaceCount[0] < roomAndSpaceCount[1])
                    {
                        return BuiltInCategory.OST_MEPSpaces;
                    }
                    else
                    {
                        return BuiltInCategory.OST_Rooms;
                    }
                case 1:
                    return BuiltInCategory.OST_Rooms;
                case 2:
                    return BuiltInCategory.OST_MEPSpaces;
                default:
                    return BuiltInCategory.OST_Rooms;
            }
        }
        /// <summary>
        /// Maps a category to the integer kept in the isRoom parameter: rooms 1, MEP spaces 2,
        /// anything else 0.
        /// </summary>
        static int bicToNr(BuiltInCategory bic)
        {
            switch (bic)
            {
                case BuiltInCategory.OST_Rooms:
                    return 1;
                case BuiltInCategory.OST_MEPSpaces:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Encodes each space as %20% before a text is written to a saver parameter; recoverString
        /// is its inverse. For example, "Plan RDC" becomes "Plan%20%RDC". A null argument throws
        /// NullReferenceException from Replace.
        /// </summary>
        static string secureString(string s)
        {
            return s.Replace(" ", "%20%");
        }
        /// <summary>
        /// Used on load for each text that save passes through secureString. Texts saved raw, such
        /// as parameter names, are read without it.
        /// </summary>
        static string recoverString(string s)
        {
            return s.Replace("%20%", " ");
        }
    }
}
