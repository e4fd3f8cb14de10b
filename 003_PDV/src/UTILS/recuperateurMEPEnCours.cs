/*
 * Finds, on a given sheet, the family instance whose type and family names match
 * PDV.DATA_Interface.rdvPlanFs, and keeps the first one in roseDesVentsPlans. Nothing is searched
 * when no type is configured.
 */
using System.Linq;
using Autodesk.Revit.DB;

namespace UTILS
{
    class recuperateurMEPEnCours
    {
        internal  FamilyInstance roseDesVentsPlans;
        internal  FamilyInstance roseDesVentsReperage;
        string msg = "";
        internal recuperateurMEPEnCours(Document documentHote, ViewSheet vs)
        {

            if (PDV.DATA_Interface.rdvPlanFs != null)
            {
              
                // The view-scoped collector limits the search to elements visible in the sheet,
                // and both name tests ignore case.
                var rdvPlanFamily = new FilteredElementCollector(documentHote, vs.Id).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Symbol.Name.ToUpper() == PDV.DATA_Interface.rdvPlanFs.Name.ToUpper()).Where(x => x.Symbol.FamilyName.ToUpper() == PDV.DATA_Interface.rdvPlanFs.FamilyName.ToUpper());

                if(rdvPlanFamily.Count()>0)
                {
                    roseDesVentsPlans = rdvPlanFamily.First() as FamilyInstance;
                    msg += "\r\n Rose des vents plans trouvée: "+ roseDesVentsPlans.Symbol.FamilyName;
                }
            }
        }
    }
}
