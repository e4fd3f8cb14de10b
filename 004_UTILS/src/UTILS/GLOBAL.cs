/*
 * Holds process-wide static state for the add-in and the two-language text table its dialogs read.
 * chargeLangue sets Language to 0 or 1 from the Revit application language, then reloads Langue,
 * where every key maps to a two-slot array with French first and English second. Other code reads
 * text as Langue[key][Language], so chargeLangue must run before any such lookup, as in
 * WARNINGS.showWarnings for its dialog title and body. Apart from their initial values, the only
 * fields this class sets are Language, view_dependant and Langue; the document, view, link and
 * list fields are shared slots that other code fills and reads.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UTILS
{
    /// <summary>
    /// Every member is static, so a value written by one command stays in place for later commands
    /// for as long as the assembly stays loaded, until code overwrites or clears it; nothing here
    /// resets the document or list fields between runs.
    /// </summary>
    public static class GLOBAL
    {
        /// <summary>
        /// Starts as an empty string rather than null; nothing in this class assigns it, so it
        /// stays empty until other code sets it.
        /// </summary>
        internal static string pluginVersion = "";
        /// <summary>
        /// No initializer, so it is null until assigned elsewhere.
        /// </summary>
        internal static string LType;
        /// <summary>
        /// Index into each two-slot array of Langue: 0 selects the French text and 1 the English
        /// text. It starts at 0 and is set in chargeLangue; being public, code outside this
        /// assembly can also read or overwrite it.
        /// </summary>
        public static int Language = 0;

        /// <summary>
        /// The list fields here start empty rather than null, so callers can Add, Clear or foreach
        /// over them without a null check; this class never fills them.
        /// </summary>
        internal static List<RevitLinkInstance> rLinksList = new List<RevitLinkInstance>();
        internal static List<Document> docSet = new List<Document>();
        internal static List<Document> completeDocSet = new List<Document>();
        internal static List<string> createdPlans = new List<string>();
        internal static List<string> nomVuesPlan = new List<string>();

        /// <summary>
        /// No initializers: docSource, uidoc and uiApp are null until other code assigns them, and
        /// reading a member through one of them before then throws NullReferenceException.
        /// ScheduleCreator passes docSource when it builds schedule names.
        /// </summary>
        internal static Document docSource;
        internal static UIDocument uidoc;
        internal static UIApplication uiApp;
        internal static List<ViewSheet> eligibleVsList = new List<ViewSheet>();

        /// <summary>
        /// Three-level lookup: a string key, then a second string key, then an ElementId, ending in
        /// a list of ElementIds. Only the outer dictionary exists at start; each inner dictionary
        /// and list must be created by whoever adds the first entry under a new key, because
        /// indexing a missing key throws KeyNotFoundException.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, Dictionary<ElementId, List<ElementId>>>> listeAppartementsDocsNiveaux
            = new Dictionary<string, Dictionary<string, Dictionary<ElementId, List<ElementId>>>>();

        /// <summary>
        /// [0] = nbre de pieces total dans doc source Host + LIENS
        /// [1] = nbre de Pieces   OUT = 0 ou 1
        /// [2] = nbre de Espaces  OUT = 0 ou 1
        /// </summary>
        internal static int[] roomAndSpaceCount; //pièces et espaces du fichier hotes et des liens
        /// <summary>
        /// [0] - nr de pièces dans le document courant
        /// [1] - nr de Espaces dans le document courant
        /// </summary>
        internal static int[] roomAndSpaceCountDocSource;//pièces et espaces du fichier hotes seulement
        /// <summary>
        /// Unlike the collection fields, this starts as null, so readers must test it before
        /// indexing; it maps an ElementId to a dictionary from ElementId to ElementId.
        /// </summary>
        internal static Dictionary<ElementId, Dictionary<ElementId, ElementId>> lvlAdaptator = null;

        internal static DisplayUnitType lengthUnitType;
        /// <summary>
        /// Text table keyed by message name; each value is a two-element array read with the
        /// Language index, e.g. Langue["I_B_tous"][1] gives "All" and Langue["I_B_tous"][0] gives
        /// "Tous". Being static, it stays filled after chargeLangue returns and is shared by every
        /// caller.
        /// </summary>
        public static Dictionary<string, string[]> Langue = new Dictionary<string, string[]>();
        /// <summary>
        /// Filled in chargeLangue with both English and French label words in one list, so a
        /// Contains check against it matches either wording whatever Language is set to.
        /// </summary>
        internal static List<string> view_dependant = new List<string>();
        internal static View3D vue3D;

        /// <summary>
        /// Sets Language from the application's language, then rebuilds view_dependant and Langue
        /// from scratch. From the document it reads only doc.Application.Language, and it returns
        /// true on every path; a duplicate key would surface as an exception from Dictionary.Add,
        /// not as a false result.
        /// </summary>
        internal static bool chargeLangue(Document doc)
        {
            // Any language other than French maps to 1, so a German or Japanese installation gets
            // the English text; only LanguageType.French yields 0.
            if (doc.Application.Language == LanguageType.French) Language = 0; else Language = 1; //Language 0=Français; 1=Anglais

            // Clearing first lets chargeLangue run more than once: Dictionary.Add throws
            // ArgumentException on a key already present, so a second call without the Clear would
            // fail on the first entry, and view_dependant would gain a second copy of each label.
            view_dependant.Clear();Langue.Clear();

            // Two English and two French labels are added in this order; the list is rebuilt with
            // the same four strings on every call.
            view_dependant.Add("Independent");view_dependant.Add("Primary");view_dependant.Add("Principale");view_dependant.Add("Indépendant");

            // Each entry below is a two-slot array, French text at index 0 and English at index 1;
            // a new entry must keep both slots, since a one-element array would throw
            // IndexOutOfRangeException when Language is 1.
            Langue.Add("L_NewConfig", new[] { "Nouvelle configuration...", "New configuration..." });
            Langue.Add("L_version", new[] { "Version", "Version" });
            Langue.Add("L_Title", new[] { "Choisir une configuration...", "Pick a configuration..." });
            Langue.Add("L_modele", new[] { "... depuis le modèle...", "... from template layout..." });
            Langue.Add("L_Bt_ouvrir", new[] { "Ouvrir", "Open" });
            Langue.Add("L_Bt_nouveau", new[] { "Nouveau", "New" });
            Langue.Add("L_Bt_supprimer", new[] { "Supprimer", "Delete" });

            Langue.Add("I_title", new[] { "Interface de génération des plans de vente", "Marketing plans factory" });
            Langue.Add("I_lien", new[] { "plus d'informations sur www.plans-vendor.example", "find out more at www.plans-vendor.example" });
            // For this address entry and I_urlNotice two lines down, both slots hold the same
            // value, so the address does not change with Language.
            Langue.Add("I_urlEA", new[] { "https://www.plans-vendor.example/plans_de_vente.html", "https://www.plans-vendor.example/plans_de_vente.html" });
            Langue.Add("I_notice", new[] { "accéder à la notice en ligne", "view online documentation" });
            Langue.Add("I_urlNotice", new[] { "https://www.plans-vendor.example/console/doc.php", "https://www.plans-vendor.example/console/doc.php" });
            Langue.Add("I_Bt_continuer", new[] { "Sauvegarder et continuer", "Save and continue" });
            Langue.Add("I_Bt_quitter", new[] { "Sauvegarder et quitter", "Save and close" });
            // The array arguments may span several source lines; only the two elements count,
            // however the text is wrapped.
            Langue.Add("I_B_warn_no_new", new[] { "Aucune feuille n'est disponible pour la création d'une  nouvelle configuration. Veuillez créer une présentation modèle avant de pouvoir créer une configuration.",
                "No sheet is available for a new configuration. Please create a new template model before you can create a new configuration." });
            // Same text as L_modele, but stored under its own key, so changing one entry leaves
            // the other as it is.
            Langue.Add("I_B_txtModele", new[] { "... depuis le modèle...", "... from template layout..." });
            Langue.Add("I_B_G_Config", new[] { "Sélectionnez une configuration...", "Pick a configuration..." });
            Langue.Add("I_B_base", new[] { "Options de base", "Basic setup" });
            Langue.Add("I_B_1", new[] { "Configuration de base", "Main options" });
            Langue.Add("I_B_G_ID", new[] { "Identification des logements", "Identify housing units" });
            Langue.Add("I_B_Pieces", new[] { "Pièces", "Rooms" });
            Langue.Add("I_B_Esp", new[] { "Espaces", "HVAC spaces" });

            // The embedded \r\n forces a line break in the displayed label, at a different point
            // in each language.
            Langue.Add("I_B_ParamID", new[] { "Sélection du paramètre \r\nd'identification du logement", "Pick housing\r\n indentification parameter" });

            Langue.Add("I_B_G_reperage", new[] { "Plans de repérage", "Location plan" });
            Langue.Add("I_B_reperage", new[] { "Ma présentation contient un plan de repérage", "My layout contains a location plan" });
            Langue.Add("I_B_2", new[] { "Créer les plans", "Create Viewplans" });
            Langue.Add("I_B_W_noPres", new[] { "Aucune présentation n'est disponible.Veuillez créer les plans avant de pouvoir créer les présentations", "No sheet is available. Please create plans views before you can lay them out." });
            Langue.Add("I_B_G_select", new[] { "Sélectionner rapidement", "Quick selection" });
            Langue.Add("I_B_tous", new[] { "Tous", "All" });
            Langue.Add("I_B_aucun", new[] { "Aucun", "None" });
            Langue.Add("I_B_plans", new[] { "Créer les plans", "Create viewplans" });
            Langue.Add("I_B_3", new[] { "Créer les présentations", "Create sheets" });
            // Same text as I_B_3 in both slots, kept as a separate key.
            Langue.Add("I_B_pres", new[] { "Créer les présentations", "Create sheets" });
            Langue.Add("I_V_vues", new[] { "Options des vues et nomenclatures", "Views and schedules options" });
            Langue.Add("I_V_G_nomVue", new[] { "Nommage des vues", "Views names" });
            Langue.Add("I_V_prefVue", new[] { "Préfixe plans", "Prefix planview" });
            Langue.Add("I_V_sufRep", new[] { "Suffixe des vues de repérage", "Suffix location plan" });
            Langue.Add("I_V_G_ParamVues", new[] { "Valeurs à dupliquer (vues)", "Values to duplicate (views)" });
            Langue.Add("I_V_NoParam", new[] { "Aucune propriété n'est éditable, pour être éditables, les propriétés ne doivent pas être incluses dans le gabarit de vue.",
                "No parameter is editable, in order to be available, parameters cannot be defined by view templates."
            });
            Langue.Add("I_V_G_annotations", new[] { "Annotations", "Annotate" });
            Langue.Add("I_V_etiq_pieces", new[] { "Etiqueter les pièces", "Tag rooms / spaces" });
            Langue.Add("I_V_comment_etq", new[] { "Cette options supprimera toutes les étiquettes présentes sur la vue. Les ESPACES dans les fichiers LIES ne peuvent pas être étiquettés de cette manière.",
                "This option will delete any room/space tag on the view. SPACES in LINKED files cannot be tagged with this option."
            });
            Langue.Add("I_V_G_cot", new[] { "Cotation automatique", "Automatic dimensions" });
            Langue.Add("I_V_cot", new[] { "Coter automatiquement", "Place dimensions" });
            Langue.Add("I_V_desc_cot", new[] { "Le plugin essaie de coter les pièces de chaque plan", "The plugin will try to add dimensions to every room/space available in the view." });
            Langue.Add("I_V_beta", new[] { "<! version beta !>", "<! Beta version !>" });
            Langue.Add("I_V_unavailable", new[] { "Cette option n'est disponible que pour les abonnements annuels.", "This option is only available to annual subscriptions." });
            Langue.Add("I_V_G_sched", new[] { "Nomenclatures:", "Schedules:" });
            Langue.Add("I_V_pref_nom", new[] { "Préfixe des nomenclatures.", "Schedules names prefix." });
            Langue.Add("I_V_plac_nom", new[] { "Placement des nomenclatures par rapport à :", "Place schedules according to :" });
            Langue.Add("I_V_plac_top", new[] { "Point haut", "Top" });
            Langue.Add("I_V_plac_middle", new[] { "Centre", "Middle" });
            Langue.Add("I_V_plac_bottom", new[] { "Point bas", "Bottom" });
            Langue.Add("I_F_feuilles", new[] { "Options des feuilles", "Sheet options" });
            Langue.Add("I_F_G_nomFeuilles", new[] { "Nommage des feuilles", "Sheet naming" });
            Langue.Add("I_F_prefNr", new[] { "Préfixe numéro de la feuille", "Sheet number prefix" });
            Langue.Add("I_F_nomLogement", new[] { "nom du logement", "housing unit name" });
            Langue.Add("I_F_exNomNr", new[] { "ex: prefixe A210", "ex: prefix A210" });
            Langue.Add("I_F_titreFeuille", new[] { "Titre de la feuille:", "Sheet title:" });
            Langue.Add("I_XXX", new[] { "XXXXX", "XXXXX" });
            Langue.Add("I_F_exName", new[] { "ex: Plan de vente XXXXXX final", "ex: Flat XXXXX marketing plan" });
            Langue.Add("I_F_RDV", new[] { "Rose des vents", "Compass rose" });
            Langue.Add("I_F_noRDV", new[] { "Aucune rose des vents n'a été détectée sur votre présentation modèle. Les roses des vents doivent être des symboles d'annotation.", "There is no suitable annotation symbol on the template layout." });
            Langue.Add("I_F_RDVplan", new[] { "Rose des vents plan", "Main plan compass rose" });
            Langue.Add("I_valACopier", new[] { "Valeurs à copier", "Values to duplicate" });
            Langue.Add("I_noParam", new[] { "Aucune propriété n'est éditable.", "No parameter is editable." });
            Langue.Add("I_F_IA_Feuilles", new[] { "Remplissage intelligent (feuilles)", "Smart parameter filling" });
            Langue.Add("I_NomLgt", new[] { "Nom du logement", " Housing unit name" });
            Langue.Add("I_F_IA_targetParam", new[] { "Paramètre à remplir", "Parameter to fill" });
            Langue.Add("I_F_IA_typo", new[] { "Typologie", "Nr of bedrooms" });
            Langue.Add("I_F_IA_commentTypo", new[] { "Le remplissage des typologies se fera selon le nombre de chambres détectées dans l'appartement", "The plugin will try to calculate the number of bedrooms in the housing unit" });
            Langue.Add("I_F_IA_exTypo", new[] { "Appartement X pièces", " X bedrooms flat" });
            Langue.Add("I_F_IA_niveau", new[] { "Niveau", "Level" });
            Langue.Add("I_F_IA_commentNiveau", new[] { "Le remplissage du niveau se fera selon le nom du niveau hébergeant le logement", "The value will be filled with the name of the level hosting the rooms/spaces" });

            // WARNINGS.showWarnings uses this as its dialog title; W_Title_DEBUG on the next line
            // holds the same text in both slots.
            Langue.Add("W_Title", new[] { "Atelier PV - Générateur de plans de vente", "Atelier PV - Marketing plans factory" });
            Langue.Add("W_Title_DEBUG", new[] { "Atelier PV - Générateur de plans de vente", "Atelier PV - Marketing plans factory" });
            // The two string literals here are separate array elements, not concatenated: the
            // first is the French slot, the second the English slot.
            Langue.Add("W_INIT_connection", new[] { "Echec de l'authentification du plugin, veuillez vérifier que vous êtes connecté à Internet et que le logiciel n'est pas bloqué par votre ordinateur.",
                    "Add-on could not authenticate, please check your internet connection and that the software is not blocked by your firewall." });
            Langue.Add("W_INIT_authent", new[] { "Echec lors de l'authentification, veuillez acheter une licence ou vérifier que votre abonnement est toujours valide.",
                    "Licence is not valid.Please renew your licence or check it is stille valid." });
            Langue.Add("W_DEL_config", new[] { "Voulez-vous vraiment supprimer la configuration basée sur la présentation:", "Do you really want to delete the configuration based on the sheet:" });
            Langue.Add("W_ZoneMarquage", new[] { "Merci d'importer un type de région remplie", "Please import a filled region type." });
            Langue.Add("W_diffRDV", new[] { "Veuillez sélectionner des types de familles différents pour les roses des vents des plans et des plans de repérage", "You must select different annotation symbol types for the plan and location compass roses." });
            Langue.Add("W_p_modele", new[] { "Il n'est pas possible de mettre à jour la présentation modèle à partir de la même présentation modèle.", "You cannot update the presentation that is the template for the presentation" });
            // The _1 and _2 entries are two halves of one question: the first ends with a space
            // and the second starts with a comma, so a housing unit name goes between them, e.g.
            // the _1 text + "A12" + the _2 text.
            Langue.Add("W_replace_pres_1", new[] { "Une présentation est déjà créée pour l'appartement ", "A layout already exists for housing unit " });
            Langue.Add("W_replace_pres_2", new[] { ", voulez-vous écraser la présentation existante ?", ", do you want to replace the existing layout?" });
            // Same split as the layout question above, applied to plans.
            Langue.Add("W_replace_plan_1", new[] { "Un plan est déjà créée pour l'appartement ", "A plan exists for housing unit " });
            Langue.Add("W_replace_plan_2", new[] { ", voulez-vous écraser le plan existant (il vous sera facturé) ?", ", do you want to replace the existing plan (it will be billed) ?" });
            // The English first half ends with ": " and the second half begins with \n, so a sheet
            // number joined between them sits on the first line and the advice on the next.
            Langue.Add("W_recrer_F_1", new[] { "Impossible de recréer la feuille nr :", "Failed to create sheet nr: " });
            Langue.Add("W_recrer_F_2", new[] { "\n Veuillez supprimer la feuille manuellement puis recréer la présentation", "\n Please delete the sheet manually before creating the sheet." });
            Langue.Add("W_Cartouche", new[] { "Il n'y a pas de cartouche sur la feuille demandée", "There is no title block on the sheet" });
            Langue.Add("W_NoView", new[] { "Merci de créer les vues avant de démarrer l'application des crop regions", "Please create views." });
            Langue.Add("W_NoCrop", new[] { "Je ne peux pas croper à la forme demandée", "Impossible to crop view" });
            Langue.Add("W_NoViewRot", new[] { "Aucune vue n'est présente, veuillez utiliser ce bouton sur une vue valide.", "No view is available, please use this button on a valid view." });
            Langue.Add("W_DEBUG_poly2", new[] { "Plusieurs intersections, on continue néanmoins", "Plusieurs intersections, on continue néanmoins" });
            Langue.Add("W_loadFam", new[] { "La famille de symbole de sauvegarde n'a pas pu être chargée, le programme va devoir quitter", "Error loading Saving family, the program will exit." });
            Langue.Add("W_NoFoundFam", new[] { "Le plugin n'arrive pas à trouver la famille de sauvegarde. Veuillez la charger manuellement ou réinstaller le plugin.", "Saving family not found. Please load it manually or reinstall the add-on." });
            // The backslash-escaped quotes put literal double quotes around the option name inside
            // the French text.
            Langue.Add("W_UpdateFam", new[] { "Vous devez mettre à jour la famille de sauvegarde des configurations. Le plugin va essayer de charger la dernière version de la famille, veuillez accepter avec l'option \"Remplacer la version existante.\".", "Saving family must be updated, plugin will load the newest version, please accept without replacing existing values." });
            Langue.Add("W_NoUpdateFam", new[] { "La famille n'a pas été mise à jour, certains de vos paramètres ne pourront pas être sauvegardés.", "Family couldn't be updated, some parameters might not be saved." });
            Langue.Add("W_internalError", new[] { "Une erreur interne est survenue. Réessayez de lancer le plugin. Si l'erreur persiste, ne gardez que le fichier de plans de vente ouvert, déchargez tous les liens Revit et relancez le plugin. Rechargez ensuite tous les liens.",
                    "An internal error has occured. If the error persists, please follow the following steps: Unload every linked Revit file, start the plugin again, then reload the links."});
            Langue.Add("W_NoSe", new[] { "Aucune entité spatiale n'a été détectée dans vos modèles (pièces ou espaces)", "No spatial element detected in your models (room or space)." });
            Langue.Add("W_NoPres", new[] { "Vous devez avoir au moins une présentation contenant un plan à une échelle supérieure à 1:350 de disponible pour servir de modèle", "You must have at least one eligible template sheet containing at least a titleblock and a plans (Scale superior than 1:350)" });
            Langue.Add("W_T_licence", new[] { "Vérification de licence...", "Checking licence..." });
            Langue.Add("W_licence", new[] { "Vous devez être connecté à votre compte Autodesk pour pouvoir utiliser ce plugin", "You must be connected to your autodesk account in oprder to use the add-on" });
            Langue.Add("W_NoSPFile", new[] { "Le fichier de paramètres partagés n'existe pas.", "Shared parameters file does not exist." });
            // Both slots end with a colon, leaving room for the list of views the text announces
            // to be appended after it.
            Langue.Add("W_DuplicateView", new[] { "Plusieurs vues rattachées à l'appartement ont été détectées. Ceci arrive si vous dupliquez une vue créée par l'addin. Les vues suivante seront utilisées:",
                "Several views linked to the housing units have been detected. This happens when you duplicate a view that has been created using the addin. The following views will be used to create the layout:" });
            // Both slots end with ": ", ready for a configuration name to be appended.
            Langue.Add("W_Sav_Config", new[] { "Voulez-vous enregistrer les modifications apportées à la configuration : ", "Do you want to save changes to : " });
            Langue.Add("W_PGD_noSpaces", new[] { "Aucun éléments spatial n'est disponible dans le document hôte. Le plugin ne peut pas modifier les propriétés des pièces dans les fichiers liés.",
                "No spatial element is available in host file. The addin cannot modify properties of spatial elements in linked models." });
            Langue.Add("W_PDG_cotation", new[] { "Cette option n'est disponible que si vous activez la cotation automatique des plans. ", "This option is available only with the \"Place dimensions\" option activated " });
            Langue.Add("W_PDG_noValue", new[] { "Aucun paramètre n'est dispobible pour les deux plus gandes dimensions. Les paramètres doivent être de type nombre ou longueur. ",
                "No parameter is available for this option. Eligible parameters must be of number or length type. " });
            Langue.Add("T_DEL_conf", new[] { "Supprimer la configuration", "Delete configuration" });
            Langue.Add("T_NEW_conf", new[] { "Création des présentations", "Create configuration" });
            Langue.Add("T_NEW_filledRegion", new[] { "Creation de la zone de masquage", "Filled region creation" });
            Langue.Add("T_DEL_sheet", new[] { "Suppression de la feuille", "Delete sheet" });
            // ERR_PGD_title and W_PGD_title on the next line differ only in their prefix; lookups
            // must match the exact key, since this Dictionary uses the default case-sensitive
            // string comparison.
            Langue.Add("ERR_PGD_title", new[] { "Atelier PV - Veuillez corriger les éléments suivants:", "Atelier PV - Please correct the following error:" });
            Langue.Add("W_PGD_title", new[] { "Atelier PV - Avertissement:", "Atelier PV - Disclaimer" });
            Langue.Add("I_V_PGD", new[] { "Renseigner les pièces avec les deux plus grandes dimensions :", "Fill room properties with main dimensions :" });
            Langue.Add("I_V_PGD_X", new[] { "Primaire", "Primary" });
            Langue.Add("I_V_PGD_Y", new[] { "Secondaire", "Secondary" });
            Langue.Add("W_PGD", new[] { "Vous avez choisi de remplir automatiquement les deux plus grandes dimensions des pièces, attention cette option ne s'applique pas aux fichiers liés. Les pièces dans les fichiers liés ne seront pas renseignées.",
                "The addin cannot modify properties of spatial elements in linked models. Spatial elements properties in linked models will not be modified." });
            Langue.Add("ERR_PGD", new[] { "Les deux paramètres de plus grandes dimensions sont identiques, veuillez sélectionner deux paramètres différents.", "Room dimensions parameters are identical. Please select different parameters. " });
            // WARNINGS.showWarnings opens its dialog body with this heading, lists each warning
            // under it, then appends W_recup_fatal or W_recup_continue depending on its fatal
            // flag.
            Langue.Add("W_recuperateur", new[] { "Les erreurs suivantes ont été repérées dans la présentation modèle:", "The following elements in the template layout may cause problems:" });
            Langue.Add("W_vprin_no_exist", new[] { "Le récupérateur n'a pas trouvé de vue principale.", "No main view has been detected. " });
            Langue.Add("W_vprin_no_template", new[] { "La vue principale n'a pas de gabarit de vue d'appliqué. Il est fortement recommandé d'appliquer un gabarit de vue.",
                "Main view has no template. We strongly recommend that you apply a template to the main view before proceeding. " });
            Langue.Add("W_vprin_dependant", new[] { "La vue principale est une vue dépendante. Le plugin ne prend pas en charge ce type de vue.",
                "Main view is a dependant view. Dependant views are not managed by the addon. " });
            Langue.Add("W_vrep_no_template", new[] { "La vue de repérage n'a pas de gabarit de vue d'appliqué. Il est fortement recommandé d'appliquer un gabarit de vue.",
                "Location view has no template. We strongly recommend that you apply a template to the main view before proceeding. " });
            Langue.Add("W_vprep_dependant", new[] { "La vue de repérage est une vue dépendante. Le plugin ne prend pas en charge ce type de vue.", "Location view is a dependant view. Dependant views are not managed by the addon. " });
            // The continue question is shown with Yes and No buttons in WARNINGS, while
            // W_recup_fatal on the next line is shown with a Cancel button only.
            Langue.Add("W_recup_continue", new[] { "Voulez-vous continuer tout de même?", "Do you want to proceed anyway? " });
            Langue.Add("W_recup_fatal", new[] { "Veuillez corriger le problème et relancer la production.", "Please correct issue(s) and start production again. " });
            // Both slots begin with a space, so the text can be joined directly after other text.
            Langue.Add("W_Sched_param", new[] { " Nomenclatures ne sont pas rattachées au paramètres du logement. Elles seront copiées telles quelles. ", " Schedules do not depend on the current housing unit prameter. They will be copied as they are." });
            Langue.Add("W_sched_no_exist", new[] { " Aucune nomenclature n'a été détectée sur la présentation. ", " No schedule have been detected on template" });
            // Reached only after every entry was added, since any failing Add throws before this
            // point.
            return true;
        }
    }
}
