using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TorriDex
{
    /// <summary>
    /// Données statiques partagées par les commandes, leurs interfaces et les classes de travail.
    /// Initialisation les remplit, les interfaces les complètent, flushStatic les remet à zéro.
    /// </summary>
    static class MesDonnees
    {
        #region Revit
        internal static UIApplication uiApp;
        internal static UIDocument uiDoc;
        internal static Document docHote;
        // Le document dont les portes sont en cours de traitement (l'hôte ou un lien).
        internal static Document docEnCours;
        internal static List<Document> docSet = new List<Document>();
        // Document -> id de son RevitLinkInstance, -1 pour l'hôte.
        internal static Dictionary<Document, ElementId> listeRLI = new Dictionary<Document, ElementId>();
        internal static double tolerance;
        // Dossier du projet, construit par ajout : il doit partir vide.
        internal static string pathDocRevit = "";
        internal static string pathRessources = "";
        internal static string pluginVersion = "";
        internal static FamilySymbol etiquettePiece = null;
        internal static FamilySymbol etiquettePorte = null;
        // Vues en plan choisies par l'utilisateur, par leur nom, et la coupe qui sert aux élévations.
        internal static List<string> listeVues = new List<string>();
        internal static ViewSection sectionView;
        // Distance ajoutée autour de la porte pour cadrer son extrait de plan (1 m, en pieds).
        internal static double offsetContourPorte = UnitUtils.ConvertToInternalUnits(100, DisplayUnitType.DUT_CENTIMETERS);
        // Écart entre deux clés successives des contours.
        internal static int nbDic = 20;
        #endregion

        #region Excel
        internal static string pathFichierExcel = "";
        internal static InterfaceExport interf;
        // Lettre de colonne de chaque donnée exportée ; "" pour ne pas la remplir.
        internal static Dictionary<int, string> dicoColonnesParametre = new Dictionary<int, string>();
        // Colonnes personnalisées du complément d'un tableau : où lire et quel paramètre.
        internal static int nbParamPersonnalises = 5;
        internal static Dictionary<int, TypeElt> dicoNumeroType = new Dictionary<int, TypeElt>();
        internal static Dictionary<int, string> dicoNumeroParametre = new Dictionary<int, string>();
        // Colonnes repérées dans un tableau existant ("" tant qu'elles ne sont pas trouvées).
        internal static string colonneIdPorte = "";
        internal static string colonneIdFichier = "";
        internal static int premiereLigneExcel = 1;
        internal static int derniereColonneExcel = 16;
        // Indice de colonne, à partir de 0, vers sa lettre : 0 -> "A", 16 -> "Q", 26 -> "AA".
        internal static Dictionary<int, string> dicoCol = CreeDicoCol();
        // Marge laissée autour d'une image dans sa cellule, en fraction de la cellule.
        internal static double bordure = 0.1;
        // Import : colonnes lues et paramètres de porte qu'elles remplissent, colonne du repérage.
        internal static string[] _colonneParam = new string[8];
        internal static Definition[] _paramCol = new Definition[8];
        internal static string _colonneIdUtilisateur = "";
        #endregion

        static Dictionary<int, string> CreeDicoCol()
        {
            Dictionary<int, string> dico = new Dictionary<int, string>();
            for (int i = 0; i < 26 * 27; i++)
            {
                dico.Add(i, (i < 26 ? "" : ((char)('A' + i / 26 - 1)).ToString()) + (char)('A' + i % 26));
            }
            return dico;
        }

        /// <summary>
        /// Clé suivante d'un contour, la dernière revenant à la première.
        /// </summary>
        internal static int EtiquetteSuivante(SortedDictionary<int, Curve> dict, int etiquette)
        {
            int suivante = dict.Keys.Min();
            foreach (int cle in dict.Keys)
            {
                if (cle > etiquette) { suivante = cle; break; }
            }
            return suivante;
        }

        /// <summary>
        /// Formats a parameter value for display: Yes/No integers become "No" only for 0, doubles
        /// use Revit's value string, and other storage types give an empty string.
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
        /// Remet à zéro ce qu'une exécution remplit, pour que la suivante reparte de rien.
        /// </summary>
        internal static void flushStatic()
        {
            dicoColonnesParametre.Clear();
            dicoNumeroType.Clear();
            dicoNumeroParametre.Clear();
            listeVues.Clear();
            sectionView = null;
            pathDocRevit = "";
            etiquettePiece = null;
            etiquettePorte = null;
            colonneIdPorte = "";
            colonneIdFichier = "";
            _colonneParam = new string[8];
            _paramCol = new Definition[8];
            _colonneIdUtilisateur = "";
        }
    }

    /// <summary>
    /// L'élément dans lequel une colonne personnalisée lit son paramètre ; 0 : aucun.
    /// </summary>
    enum TypeElt
    {
        aucun = 0,
        eltPorte,
        eltType,
        eltPieceFrom,
        eltPieceTo,
        eltHoteMur,
        eltIdPorte
    }
}
