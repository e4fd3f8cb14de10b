/*
 * Copies a template schedule under a unit's name, narrows its filter to that unit, and places
 * schedules on sheets. DupliqueSchedule duplicates and renames the template, asks
 * findApptFilterField which column carries the unit name, and writes that name into the first
 * existing filter on that column; no new filter is added. findApptFilterField picks the column
 * from the schedule's category (zones, spaces or rooms) and parameters looked up in the linked
 * document, falling back to a zone column. PlaceSchedule anchors a schedule on a sheet at the
 * title block's lower corner. Revit only accepts these changes inside an open transaction, which
 * the caller must hold.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UTILS
{
    static class UTILS_Schedule
    {
        // paramètre de zone lu sur les zones CVC
        const BuiltInParameter paramZone = (BuiltInParameter)(-1114300);
        // paramètre de zone lu sur les espaces
        const BuiltInParameter paramZoneEspace = (BuiltInParameter)(-1114384);

        /// <summary>
        /// Without nomVueDupliquee, the name is prefixe_plans followed by the unit name, e.g. a
        /// prefix "P_" and unit "A12" give "P_A12".
        /// </summary>
        static internal ViewSchedule DupliqueSchedule(Document documentHote, Document documentLie, string nomAppartement, ElementId idTableauDuplique, string nomVueDupliquee = null)
        {
            if (nomVueDupliquee == null)
            {
                nomVueDupliquee = PDV.DATA_Interface.prefixe_plans + nomAppartement;
            }
            string stTrace = "Vérification de DupliqueSchedule";
            // on duplique un tableau modèle
            ViewSchedule idTableauModele = documentHote.GetElement(idTableauDuplique) as ViewSchedule;
            ElementId idDupTmp = idTableauModele.Duplicate(ViewDuplicateOption.Duplicate);
            ViewSchedule tableau = documentHote.GetElement(idDupTmp) as ViewSchedule;
            // Revit requires unique view names, so a name already used by another view makes this
            // assignment fail.
            tableau.Name = nomVueDupliquee;
            stTrace += "\r\n Tableau " + idTableauModele.Name + " dupliqué en " + tableau.Name;
            // When no column is found, the schedule is returned with its filters untouched and
            // stTrace is never written out.
            ScheduleField colonneApptFilter = findApptFilterField(documentLie, tableau);
            if (colonneApptFilter != null)
            {
                GestionnaireStreamWriter.EcritStreamWriter(stTrace);
                stTrace = "";
                IList<ScheduleFilter> filtres = tableau.Definition.GetFilters();  // on recupere les filtres existants
                // index tracks the filter's position in the list, because SetFilter replaces a
                // filter by position.
                int index = 0;
                string testFilters = "";
                foreach (ScheduleFilter eachFilter in filtres)
                {
                    testFilters += "\n- compare sclf.FieldId: " + eachFilter.FieldId.ToString() + " ---à colonneNomAppart.FieldId: " + colonneApptFilter.FieldId.ToString();
                    if (eachFilter.FieldId == colonneApptFilter.FieldId)
                    {
                        testFilters += "\n- ---TROUVE -----";
                        // Only the first filter on the unit column gets the unit name; later ones
                        // on the same column keep their values because of the break.
                        eachFilter.SetValue(nomAppartement);
                        tableau.Definition.SetFilter(index, eachFilter);
                        break;
                    }
                    index += 1;
                }
                GestionnaireStreamWriter.EcritStreamWriter(testFilters);
            }
            return tableau;
        }

        /// <summary>
        /// Returns null for any schedule that is not a zone, space or room schedule, or when no
        /// matching column exists. Category ids come from GLOBAL.docSource while parameters come
        /// from documentLie.
        /// </summary>
        static internal ScheduleField findApptFilterField(Document documentLie, ViewSchedule tableau)
        {
            ScheduleField colonneNomAppart = null;
            bool personnalisable = false;
            bool canBeZone = false;
            Parameter paraPat = null;
            Parameter paraLgmt = null;

            Categories docCats = GLOBAL.docSource.Settings.Categories;
            ElementId idCatZone = docCats.get_Item(BuiltInCategory.OST_HVAC_Zones).Id;
            ElementId idCatPiece = docCats.get_Item(BuiltInCategory.OST_Rooms).Id;
            ElementId idCatEsp = docCats.get_Item(BuiltInCategory.OST_MEPSpaces).Id;
            if (tableau.Definition.CategoryId == idCatZone)
            {   // tableau de zones
                // For zone schedules both lookups use the same parameter, so the unit column and
                // the zone column resolve to the same field.
                paraPat = UTILS_Parametres.TrouveBuiltInParametre(documentLie, BuiltInCategory.OST_HVAC_Zones, paramZone);
                paraLgmt = UTILS_Parametres.TrouveBuiltInParametre(documentLie, BuiltInCategory.OST_HVAC_Zones, paramZone);
                personnalisable = true;
                canBeZone = true;
            }
            else if (tableau.Definition.CategoryId == idCatEsp)
            {
                // tableau d'espace
                paraPat = UTILS_Parametres.TrouveBuiltInParametre(documentLie, MesDonnees.pieceOuEspace, paramZoneEspace);
                // Spaces use the dedicated zone parameter for the fallback column and the
                // configured unit-name parameter for the preferred one.
                paraLgmt = UTILS_Parametres.TrouveParametre(documentLie, MesDonnees.pieceOuEspace, MesDonnees.nomParamNomLogement, true, false, false);
                personnalisable = true;
                canBeZone = true;
            }
            else if (tableau.Definition.CategoryId == idCatPiece)
            {
                // tableau de pièces
                paraLgmt = UTILS_Parametres.TrouveParametre(documentLie, MesDonnees.pieceOuEspace, MesDonnees.nomParamNomLogement, true, false, false);
                // Room schedules get no zone fallback since canBeZone stays false.
                personnalisable = true;
            }
            if (personnalisable)
            {
                ScheduleField colonneZone = null;
                IList<ScheduleFieldId> ilColonnesTableau = tableau.Definition.GetFieldOrder();
                string resultat = "Essaie de trouver dans le tableau: " + tableau.Name;
                // Fields are scanned in display order and each match overwrites the previous one,
                // so the last matching column wins.
                foreach (ScheduleFieldId colIndex in ilColonnesTableau)
                {
                    ScheduleField colField = tableau.Definition.GetField(colIndex);
                    if (canBeZone)
                    {
                        if (colField.GetName() == paraPat.Definition.Name)
                        {
                            colonneZone = colField;
                        }
                    }
                    resultat += "\n - Nom du champ testé:" + tableau.Definition.GetField(colIndex).ColumnHeading;
                    if (colField.GetName() == paraLgmt.Definition.Name)
                    { // si le tableau a un champ filtrable, on le choisit
                        colonneNomAppart = colField;
                        resultat += "\n - Champ trouvé: " + colField.GetName() + " ==" + paraLgmt.Definition.Name + "\r\n" + colonneNomAppart.FieldId.ToString();
                    }
                }
                string debugTxt = "personnalisable: " + personnalisable.ToString() + "\n canbezone: " + canBeZone.ToString();
                debugTxt += colonneNomAppart == null ? "\n colonneNomAppart: null" : "\n colonneNomAppart: " + colonneNomAppart.ColumnHeading;
                debugTxt += colonneZone == null ? "\n colonneZone: null" : "\n colonneZone: " + colonneZone.ColumnHeading;
                // The zone column is used only when no unit-name column matched, so the unit-name
                // column takes priority.
                if (colonneNomAppart == null && colonneZone != null) // si le tableau n'a pas trouvé de colonne Filtrable, on assigne zone à la colonne où filtrer
                {
                    debugTxt += "\n- Assigne colonneZone à colonneNomAppart";
                    colonneNomAppart = colonneZone;
                }
            }
            return colonneNomAppart;
        }

        /// <summary>
        /// Returns null when the sheet holds no title block. Without locationPoint, the schedule is
        /// placed at the minimum corner of the first title block's bounding box in the sheet's
        /// coordinates.
        /// </summary>
        static internal ScheduleSheetInstance PlaceSchedule(ViewSchedule schedule, ViewSheet feuille, Document documentHote, XYZ locationPoint = null)
        {
            XYZ locationPointTemp;
            IEnumerable<Element> cartouche = new FilteredElementCollector(documentHote)
                                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                                .OwnedByView(feuille.Id);

            if (cartouche.Count() < 1)
            {
                return null;
            }
            if (locationPoint == null)
            {
                locationPointTemp = cartouche.First().get_BoundingBox(feuille).Min;
            }
            else
            {
                locationPointTemp = locationPoint;
            }
            return ScheduleSheetInstance.Create(documentHote, feuille.Id, schedule.Id, locationPointTemp);
        }
    }
}
