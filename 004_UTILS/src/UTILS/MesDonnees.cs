/*
 * Holds the program's settings as static fields, plus one extension method that turns a Revit
 * parameter's value into display text. Being static and mutable, the fields form process-wide
 * state: any code that sets one changes it for every later reader. Lengths are in Revit's internal
 * feet unless a conversion here says otherwise.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Architecture;

namespace UTILS
{
    static class MesDonnees
    {
        /// <summary>
        /// Chooses the text by storage type. An ElementId gives the formatted id; an integer gives
        /// "Yes" or "No" for a Yes/No parameter and the plain number otherwise (0 gives "No", 3 on
        /// an ordinary integer gives "3"). A string is returned as stored, and a double goes
        /// through AsValueString so it carries the project's units. A parameter with no storage
        /// type matches no case and yields an empty string, while AsString can give null for an
        /// unset string.
        /// </summary>
        internal static string ToValueDisplayString(this Parameter p)
        {
            string value = string.Empty;
            switch (p.StorageType)
            {
                case StorageType.ElementId:
                    value = string.Format("ElementId( {0} )", p.AsElementId());
                    break;
                case StorageType.Integer:
                    if (p.Definition.ParameterType == ParameterType.YesNo)
                        value = (p.AsInteger() == 0) ? "No" : "Yes";
                    else value = p.AsInteger().ToString();
                    break;
                case StorageType.String:
                    value = p.AsString();
                    break;
                case StorageType.Double:
                    value = p.AsValueString();
                    break;
            }
            return value;
        }
        /// <summary>
        /// The static lists start empty and keep their items across calls until something clears
        /// them.
        /// </summary>
        internal static List<string> apptATraiter = new List<string>();
        internal static string prefixeTabPresentation = "";
        internal static string nomParamNomLogement = "";
        internal static string nomParamStylePiece = "";
        internal static string nomParametreRangementVues = "";
        internal static string nomGabaritPLV = "";
        internal static string nomGabaritReperage = "";
        /// <summary>
        /// An ElementId of -1 is Revit's invalid id, so these hold no view family type until they
        /// are assigned.
        /// </summary>
        internal static ElementId idViewFamilyTypeFloorPlan = new ElementId(-1);
        internal static ElementId idViewFamilyType3DView = new ElementId(-1);
        internal static string nomVue3D = "CALLANIA_3DCleanView";
        internal static double epaisseurVoilesContour = 0.4921259842519685;
        internal static double tolerance = 0.00390625;
        /// <summary>
        /// Dividing by 304.8, the millimetres in a foot, turns 10 mm into about 0.0328 ft.
        /// </summary>
        internal static double ecartNiveau = 10.0 / 304.8;
        internal static int echelleVuePlan = 50;
        internal static int echelleVueReperage = 1000;
        /// <summary>
        /// Converted once, when the class is first used: 0.3 m becomes about 0.984 ft.
        /// </summary>
        internal static double decalageContourPiecesExterieures = UnitUtils.ConvertToInternalUnits(0.3, DisplayUnitType.DUT_METERS);
        internal static Autodesk.Revit.DB.Transform tf = Autodesk.Revit.DB.Transform.Identity;
        internal static double z = 0;
        /// <summary>
        /// 0.01 square metres converts to about 0.1076 square feet, which is an area. The
        /// Douglas-Peucker tolerance below is a length instead: 1 cm, about 0.0328 ft.
        /// </summary>
        internal static double toleranceVisvalingam = UnitUtils.ConvertToInternalUnits(0.01, DisplayUnitType.DUT_SQUARE_METERS);
        internal static double toleranceDouglasPeucker = UnitUtils.ConvertToInternalUnits(1, DisplayUnitType.DUT_CENTIMETERS);
        internal static string nomSymboleNordPlans = "";
        internal static string nomSymboleNordReperage = "";
        /// <summary>
        /// One degree in radians, about 0.01745.
        /// </summary>
        internal static double angleTolerance = 1 * (Math.PI / 180);
        /// <summary>
        /// Converting 1 internal foot gives 30.48, so multiplying a length in feet by this factor
        /// yields centimetres.
        /// </summary>
        internal static double facteurConversionFeetCm = UnitUtils.ConvertFromInternalUnits(1, DisplayUnitType.DUT_CENTIMETERS);
        internal static string parametreOrdrePieces = "";
        internal static string nomChampIndice = "";
        internal static string nomChampNumero = "";
        internal static string nomChampType = "";
        internal static string nomChampNiveau = "";
        /// <summary>
        /// The Parameter and Definition fields start null, so readers need a null check until one
        /// is assigned.
        /// </summary>
        internal static Parameter paramOccupationPieces = null;
        internal static bool modeProductionContour = true;
        internal static double distanceMinSuppressionDirections = 1.0;
        internal static double angleMinRotation = 0.17453292519943295;
        /// <summary>
        /// 40 cm in internal feet, about 1.312.
        /// </summary>
        internal static double decalageCote = UnitUtils.ConvertToInternalUnits(40, DisplayUnitType.DUT_CENTIMETERS);
        internal static Definition parametreLongueurPiece = null;
        internal static Definition parametreLargeurPiece = null;
        internal static double precisionCurveLoop = 0.0005;
        internal static int nbDic = 20;
        internal static int maxAssemblagePolygone = 4;
        internal static double distanceMinChoixDirection = 10.0 / 304.8;
        /// <summary>
        /// 200 cm and, below, 100 cm convert to about 6.562 ft and 3.281 ft.
        /// </summary>
        internal static double distanceMaxRallongeContour = UnitUtils.ConvertToInternalUnits(200, DisplayUnitType.DUT_CENTIMETERS);
        internal static double longueurMorceauDeRaccord = UnitUtils.ConvertToInternalUnits(100, DisplayUnitType.DUT_CENTIMETERS);
        internal static double longueurMorceauxSupGaines = 65.61679790026247;
        internal static string nomParametreIntOut = "";
        internal static string valeurPieceInt = "";
        internal static string valeurPieceInt2 = "";
        internal static int pieceEnCours = 0;
        internal static bool arret = true;
        internal static int numeroErreur = 0;
        internal static bool modeDebug = false;
        internal static int retourAffichageBugs = 0;
        internal static int nbPieces = 0;
        internal static int casConsidere = 0;
        internal static List<string> listePieces = new List<string>();
        internal static string pieceChoisie = "";
        /// <summary>
        /// Eight messages in a fixed order. Any code that reads an entry by index depends on this
        /// order and on there being eight of them.
        /// </summary>
        internal static List<string> listeMessages = new List<string>() {
            "Erreur lors du passage des contours à l'extérieur des pièces, seuls les 2 premiers choix sont possibles.",
            "Erreur lors de la somme des tracés extérieurs, tous les choix sont possibles sauf le dernier.",
            "Erreur lors de la création de la vue abritant le futur contour, tous les choix sont possibles.",
            "Erreur lors de l'application du contour, tous les choix d'affichage sont possibles.",
            "Erreur lors de la création de la vue de repérage, tous les choix sont possibles.",
            "Erreur lors de la création du tableau (Schedule)",
            "Erreur lors de la création de la feuille abritant le futur plan de vente, munie de son cartouche.",
            "Erreur lors du placement des éléments sur la feuille.",
        };
        internal static bool pasTraitementContour = false;
        internal static string debugPath_static = "";
        internal static BuiltInCategory pieceOuEspace = BuiltInCategory.OST_Rooms;
        internal static string nomHachurePlanReperage = "";
        internal static string suffixePlansReperage = "REPERAGE";
        internal static string prefixeVuesPlans = "CALLANIA";
        internal static string nomParamSHAB = "";
        internal static string nomParamSannexes = "";
        internal static string nomParamStot = "";

        internal static int modeProductionFeuilles = 0;
        internal static bool MEP_cartouche = false;
        internal static bool MEP_vues = false;
        internal static bool MEP_schedules = false;
        internal static bool MEP_annotations = false;
        internal static bool MEP_legendes = false;
        internal static string numberFeuilleType = "";
        internal static double seuilEchReperage = 350.0;

        internal static List<string> parametres_feuille = new List<string>();
        internal static List<string> parametres_vue = new List<string>();

        internal static bool IA_typo = false;
        internal static string param_typo = "";
        internal static string prefixe_typo = "";
        internal static string suffixe_typo = "";

        internal static bool IA_niveaux = false;
        internal static string param_niveaux = "";

        internal static List<string> nomPiecesExterieures = new List<string>() { "Logg", "Balc", "Terr", "Ext" , "Jard" };
    }
}
