using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using UTILS;

namespace PDV
{
    /// <summary>
    /// The savers of the configurations: one instance of the saving family on each template sheet,
    /// whose parameters hold that sheet's configuration (DATA_Interface.save writes them,
    /// DATA_Interface.load reads them).
    /// </summary>
    static internal class DATA_savers
    {
        internal static string saverFName = "PDV_Sauvegarde";
        internal static string saverTName = "PDV_Sauvegarde";
        internal static FamilySymbol saverSymbol = null;
        internal static FamilyInstance saverEnCours = null;
        // Template sheet number -> its saver.
        internal static Dictionary<string, FamilyInstance> saversList = new Dictionary<string, FamilyInstance>();

        /// <summary>
        /// Finds the saving family in the document, or loads it from its family file beside the
        /// add-in, then lists the savers placed on sheets by sheet number. Returns false, after a
        /// message, when the family can be neither found nor loaded.
        /// </summary>
        internal static bool init(Document doc)
        {
            saversList.Clear();
            saverSymbol = trouveSymbole(doc);
            if (saverSymbol == null)
            {
                string chemin = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "resources", saverFName + ".rfa");
                using (Transaction t = new Transaction(doc, "Chargement de la famille de sauvegarde"))
                {
                    t.Start();
                    Family famille;
                    if (doc.LoadFamily(chemin, out famille)) saverSymbol = trouveSymbole(doc);
                    t.Commit();
                }
                if (saverSymbol == null)
                {
                    TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], GLOBAL.Langue[File.Exists(chemin) ? "W_loadFam" : "W_NoFoundFam"][GLOBAL.Language]);
                    return false;
                }
            }
            foreach (FamilyInstance fi in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(f => f.Symbol.Id == saverSymbol.Id))
            {
                ViewSheet feuille = doc.GetElement(fi.OwnerViewId) as ViewSheet;
                if (feuille != null && !saversList.ContainsKey(feuille.SheetNumber)) saversList.Add(feuille.SheetNumber, fi);
            }
            return true;
        }

        static FamilySymbol trouveSymbole(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .FirstOrDefault(s => s.Name == saverTName && s.Family != null && s.Family.Name == saverFName);
        }
    }
}
