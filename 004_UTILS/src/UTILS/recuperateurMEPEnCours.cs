/*
 * Looks on a given sheet for a placed instance of the family type held in
 * PDV.DATA_Interface.rdvPlanFs, and keeps the first one found in roseDesVentsPlans.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;


namespace UTILS
{
    class recuperateurMEPEnCours
    {
        internal FamilyInstance roseDesVentsPlans;
        internal FamilyInstance roseDesVentsReperage;

        string msg = "";

        internal recuperateurMEPEnCours(Document documentHote, ViewSheet vs)
        {
            if (PDV.DATA_Interface.rdvPlanFs != null)
            {
                // Both the type name and the family name are compared in upper case, so
                // differences in case are ignored. With no configured type or no match, the field
                // stays null.
                IEnumerable<Element> fam = new FilteredElementCollector(documentHote, vs.Id).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x =>
                x.Symbol.Name.ToUpper() == PDV.DATA_Interface.rdvPlanFs.Name.ToUpper()).Where(x => x.Symbol.FamilyName.ToUpper() == PDV.DATA_Interface.rdvPlanFs.FamilyName.ToUpper());
                if (fam.Count() > 0) { roseDesVentsPlans = fam.First() as FamilyInstance; msg += "\r\n Rose des vents plans trouvée: " + roseDesVentsPlans.Symbol.FamilyName; }
            }
        }
    }
}
