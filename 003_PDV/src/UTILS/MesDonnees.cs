/*
 * Holds process-wide settings and working state shared across the add-in as static fields, plus an
 * extension that turns a Revit parameter value into display text. Lengths are kept in Revit
 * internal units (feet): some are converted with UnitUtils when the class initialises, and others
 * are written as literal foot values. Being static, every value lasts as long as the loaded
 * assembly and keeps whatever an earlier run left in it until it is reassigned.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace UTILS
{
    internal static class MesDonnees
    {
        /// <summary>
        /// Formats the value by its storage type. Element ids are wrapped in text, yes/no integers
        /// become "No" for 0 and "Yes" otherwise, and other integers are printed. Strings are
        /// returned as stored, and doubles go through AsValueString so they show in the project's
        /// display units. A parameter with no storage type returns the empty string.
        /// </summary>
        internal static string ToValueDisplayString(this Parameter p)
        {
            string valeur = string.Empty;
            switch (p.StorageType)
            {
                case StorageType.ElementId:
                    valeur = string.Format("ElementId( {0} )", p.AsElementId());
                    break;
                case StorageType.Integer:
                    if (p.Definition.ParameterType == ParameterType.YesNo)
                    {
                        // Any non-zero value, not only 1, reads as Yes.
                        valeur = p.AsInteger() == 0 ? "No" : "Yes";
                    }
                    else
                    {
                        valeur = p.AsInteger().ToString();
                    }
                    break;
                case StorageType.String:
                    valeur = p.AsString();
                    break;
                case StorageType.Double:
                    valeur = p.AsValueString();
                    break;
            }
            return valeur;
        }

        internal static List<string> apptATraiter = new List<string>();
        internal static string prefixeTabPresentation = "";
        internal static string nomParamNomLogement = "";
        internal static string nomParamStylePiece = "";
        internal static string nomParametreRangementVues = "";
        internal static string nomGabaritPLV = "";
        internal static string nomGabaritReperage = "";
        /// <summary>
        /// An id of -1 is Revit's invalid element id, marking a view family type that has not been
        /// chosen yet.
        /// </summary>
        internal static ElementId idViewFamilyTypeFloorPlan = new ElementId(-1);
        internal static ElementId idViewFamilyType3DView = new ElementId(-1);
        internal static string nomVue3D = "CALLANIA_3DCleanView";

        /// <summary>
        /// Literal foot value: 0.4921259842519685 × 30.48 gives 15 cm.
        /// </summary>
        internal static double epaisseurVoilesContour = 0.4921259842519685;
        /// <summary>
        /// 1.5 / 384 evaluates to 0.00390625 feet.
        /// </summary>
        internal static double tolerance = 1.5 / 384;
        /// <summary>
        /// Equals 1 cm in feet, since 0.03280839895013123 × 30.48 = 1.
        /// </summary>
        internal static double ecartNiveau = 0.03280839895013123;
        internal static int echelleVuePlan = 50;
        internal static int echelleVueReperage = 1000;
        /// <summary>
        /// 0.3 m converted to feet, about 0.984.
        /// </summary>
        internal static double decalageContourPiecesExterieures = UnitUtils.ConvertToInternalUnits(0.3, DisplayUnitType.DUT_METERS);
        internal static Transform tf = Transform.Identity;
        internal static double z = 0;

        /// <summary>
        /// An area tolerance: 0.01 m² converted to square feet is about 0.1076. The Douglas-Peucker
        /// tolerance below is instead a length, 1 cm in feet.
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
        /// Converting 1 foot from internal units to centimetres gives 30.48, the number of
        /// centimetres per foot, so a value in feet is multiplied by it to get centimetres.
        /// </summary>
        internal static double facteurConversionFeetCm = UnitUtils.ConvertFromInternalUnits(1, DisplayUnitType.DUT_CENTIMETERS); //à noter que puisqu'on passe des mm aux feet, le fonctionnement est inversé: éviter de diviser par cette valeur
        internal static string parametreOrdrePieces = "";
        internal static string nomChampIndice = "";
        internal static string nomChampNumero = "";
        internal static string nomChampType = "";
        internal static string nomChampNiveau = "";
        internal static Parameter paramOccupationPieces = null;
        internal static bool modeProductionContour = true;
        internal static double distanceMinSuppressionDirections = 1; //serve à determiner a partir de quelle distance on  considere une ligned direscontinue pour le contour piece
        /// <summary>
        /// Ten degrees in radians: 10 × π / 180 = 0.17453292519943295.
        /// </summary>
        internal static double angleMinRotation = 0.17453292519943295;
        internal static double decalageCote = UnitUtils.ConvertToInternalUnits(40, DisplayUnitType.DUT_CENTIMETERS);
        internal static Definition parametreLongueurPiece = null;
        internal static Definition parametreLargeurPiece = null;
        internal static double precisionCurveLoop = 0.0005;
        internal static int nbDic = 20; //Pour les murs, on divise la différence de longueur mur- piece en autant de cylindre pour evite d'avoir un chevauchement
        internal static int maxAssemblagePolygone = 4;
        /// <summary>
        /// The same 1 cm in feet as ecartNiveau.
        /// </summary>
        internal static double distanceMinChoixDirection = 0.03280839895013123;
        /// <summary>
        /// 200 cm here and 100 cm below, both converted to feet when the class initialises.
        /// </summary>
        internal static double distanceMaxRallongeContour = UnitUtils.ConvertToInternalUnits(200, DisplayUnitType.DUT_CENTIMETERS);
        internal static double longueurMorceauDeRaccord = UnitUtils.ConvertToInternalUnits(100, DisplayUnitType.DUT_CENTIMETERS);
        /// <summary>
        /// 65.61679790026247 ft × 0.3048 gives 20 m.
        /// </summary>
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
        /// Eight user messages in a fixed order; the trailing comment on each names the processing
        /// phase it reports.
        /// </summary>
        internal static List<string> listeMessages = new List<string>
        {
            "Erreur lors du passage des contours à l'extérieur des pièces, seuls les 2 premiers choix sont possibles." //(passageCombineExterieurErreur)
           ,"Erreur lors de la somme des tracés extérieurs, tous les choix sont possibles sauf le dernier."        //(passageCombineErreurSup)
           ,"Erreur lors de la création de la vue abritant le futur contour, tous les choix sont possibles."       //(difForm)
           ,"Erreur lors de l'application du contour, tous les choix d'affichage sont possibles."                  //(phaseApplicationContour)
           ,"Erreur lors de la création de la vue de repérage, tous les choix sont possibles."                      //(phaseCreation3d)
           ,"Erreur lors de la création du tableau (Schedule)"                                                     //(contourXYero)
           ,"Erreur lors de la création de la feuille abritant le futur plan de vente, munie de son cartouche."    //(phaseCreationFeuille)
           ,"Erreur lors du placement des éléments sur la feuille."                                                //(phasePlaceElements)
        }
           ;
        internal static bool pasTraitementContour = false;
        internal static string debugPath_static = "";
        internal static BuiltInCategory pieceOuEspace = BuiltInCategory.OST_Rooms;
        internal static string nomHachurePlanReperage = "";
        internal static string suffixePlansReperage = "REPERAGE"; //Choix dans les parametres projet
        internal static string prefixeVuesPlans = "CALLANIA"; //Choix dans les parametres projet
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
        internal static double seuilEchReperage = 350; //350cm de coupe = 1/50éme, on se base là-dessus.
        internal static List<string> parametres_feuille = new List<string>();
        internal static List<string> parametres_vue = new List<string>();
        //INTELLIGENCE ARTIFICIELLE
        internal static bool IA_typo = false;
        internal static string param_typo = "";
        internal static string prefixe_typo = "";
        internal static string suffixe_typo = "";
        internal static bool IA_niveaux = false;
        internal static string param_niveaux = "";


        //PIECES EXTERIEURES
        internal static List<string> nomPiecesExterieures = new List<string>
        {
            "Logg",
            "Balc",
            "Terr",
            "Ext",
            "Jard"
        };
    }
}
