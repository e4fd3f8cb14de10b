/*
 * Duplicates a schedule view in the host document under a new name and, when a column holding the
 * apartment name is found, points the matching schedule filter at that apartment.
 * findApptFilterField chooses the candidate parameters from the schedule's category (zones, spaces
 * or rooms), reading their definitions from the linked document and the category ids from
 * GLOBAL.docSource, then matches schedule fields by name. PlaceSchedule puts a schedule on a
 * sheet, at the title block's lower corner unless a point is given. Progress text goes to
 * GestionnaireStreamWriter, and calls that create or rename elements need an open Revit
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PDV;

namespace UTILS
{
    /// <summary>
    /// Fonctions liées à la création et modification des tableaux
    /// </summary>
    static class UTILS_Schedule
    {
        internal static ViewSchedule DupliqueSchedule(Document documentHote, Document documentLie, string nomAppartement, ElementId idTableauDuplique, string nomVueDupliquee = null)
        {
            // With no name given, the copy is named DATA_Interface.prefixe_plans followed by the
            // apartment name, e.g. a prefix "P_" and apartment "A12" give "P_A12".
            nomVueDupliquee = nomVueDupliquee == null ? DATA_Interface.prefixe_plans + nomAppartement : nomVueDupliquee;

            string avertissementsTxt = "Vérification de DupliqueSchedule";
            bool vueTestePerso = false;
            bool champTestePerso = false;

            ViewSchedule projInfSchedule = documentHote.GetElement(idTableauDuplique) as ViewSchedule;
            ViewSchedule dupliqueSchedule = null;
            // The duplicate keeps the source definition, filters included, which is why the loop
            // below rewrites an existing filter instead of adding one.
            ElementId elementIdDupliqueVue = projInfSchedule.Duplicate(ViewDuplicateOption.Duplicate);
            dupliqueSchedule = documentHote.GetElement(elementIdDupliqueVue) as ViewSchedule;
            // Revit refuses a view name already used in the document, so this assignment throws if
            // the name is taken.
            dupliqueSchedule.Name = nomVueDupliquee;

            avertissementsTxt += "\r\n Tableau " + projInfSchedule.Name + " dupliqué en " + dupliqueSchedule.Name;

            ScheduleField colonneNomAppart = findApptFilterField(documentLie, dupliqueSchedule);
            // When no apartment column is found, the copy is returned with the source filters
            // unchanged and the log text is not written.
            if (colonneNomAppart != null)
            { // we have found the parameter and the parameter will be used as filter
                GestionnaireStreamWriter.EcritStreamWriter(avertissementsTxt);
                avertissementsTxt = "";
                IList<ScheduleFilter> existingFilters = dupliqueSchedule.Definition.GetFilters();
                int index = 0;
                string testVar ="";
                // Filters are matched by field id, and index tracks each filter's position so
                // SetFilter replaces that same slot; only the first match is changed, and if no
                // filter uses the field none is added.
                foreach (ScheduleFilter eFilter in existingFilters)
                {
                    string printFilterIDb = eFilter.FieldId.ToString();
                    printFilterIDb = colonneNomAppart.FieldId.ToString();

                    testVar += "\n- compare sclf.FieldId: " + eFilter.FieldId.ToString() + " ---à colonneNomAppart.FieldId: " + colonneNomAppart.FieldId.ToString();

                    if (eFilter.FieldId == colonneNomAppart.FieldId)
                    {
                        testVar += "\n- ---TROUVE -----";
                        // The edited filter takes effect only once written back into the
                        // definition with SetFilter.
                        eFilter.SetValue(nomAppartement);
                        dupliqueSchedule.Definition.SetFilter(index, eFilter);
                        break;
                    }
                    index++;
                }
                GestionnaireStreamWriter.EcritStreamWriter(testVar);
            }
            return dupliqueSchedule;
        }

        /// <summary>
        /// Trouve la colonne du tableau qui porte le nom de l'appartement
        /// </summary>
        /// <param name="documentLie">Document lié contenant les paramètres</param>
        /// <param name="tableau">Tableau à examiner</param>
        /// <returns></returns>
        internal static ScheduleField findApptFilterField(Document documentLie, ViewSchedule tableau)
        {
            // Stays null when the schedule's category is not zones, spaces or rooms, or when no
            // field name matches.
            ScheduleField eFieldNomLogement = null;
            bool connuTableau = false;
            bool avecFiltre = false;
            
            Parameter paramDupliqueColonneNomLogement = null;
            Parameter paramv2ColonneNomLogement = null;

            // Category ids come from GLOBAL.docSource, not from documentLie, and are compared with
            // the schedule definition's CategoryId.
            Categories docCat = GLOBAL.docSource.Settings.Categories;

            ElementId Cat_Z_Zones = docCat[BuiltInCategory.OST_HVAC_Zones].Id;

            ElementId Cat_R_Rooms = docCat[BuiltInCategory.OST_Rooms].Id;

            ElementId Cat_R_Space = docCat[BuiltInCategory.OST_MEPSpaces].Id;

            if (tableau.Definition.CategoryId == Cat_Z_Zones)
            {
                // For zones both candidates are the same built-in parameter, so a matching field
                // is found by both tests below.
                paramDupliqueColonneNomLogement = UTILS_Parametres.TrouveBuiltInParametre(
                                                                    documentLie,
                                                                    BuiltInCategory.OST_HVAC_Zones,
                                                                    (BuiltInParameter)(-1114300));
                paramv2ColonneNomLogement = UTILS_Parametres.TrouveBuiltInParametre(
                                                                    documentLie,
                                                                    BuiltInCategory.OST_HVAC_Zones,
                                                                    (BuiltInParameter)(-1114300));
                connuTableau = true;
                avecFiltre = true;

            }
            else if (tableau.Definition.CategoryId == Cat_R_Space)
            {
                // For spaces the first candidate is a built-in parameter and the second is the
                // parameter named MesDonnees.nomParamNomLogement on the MesDonnees.pieceOuEspace
                // category.
                paramDupliqueColonneNomLogement = UTILS_Parametres.TrouveBuiltInParametre(
                    documentLie, MesDonnees.pieceOuEspace,
                    (BuiltInParameter)(-1114384));

                paramv2ColonneNomLogement = UTILS_Parametres.TrouveParametre(
                                                                        documentLie,
                                                                        MesDonnees.pieceOuEspace,
                                                                        MesDonnees.nomParamNomLogement,
                                                                        true, false, false);
                connuTableau = true;
                avecFiltre = true;
            }
            else if (tableau.Definition.CategoryId == Cat_R_Rooms)
            {
                // For rooms only the named parameter is looked up; avecFiltre stays false, so the
                // null first candidate is never read thanks to the short-circuit test below.
                paramv2ColonneNomLogement = UTILS_Parametres.TrouveParametre(
                                                                        documentLie,
                                                                        MesDonnees.pieceOuEspace,
                                                                        MesDonnees.nomParamNomLogement,
                                                                        true, false, false);

                connuTableau = true;
            }

            if (connuTableau)
            {
                ScheduleField scheduleFieldZone = null;
                // Fields are scanned in column order and later matches overwrite earlier ones, so
                // the last column with a matching name wins.
                IList<ScheduleFieldId> indexColonne = tableau.Definition.GetFieldOrder();
                string testVar = "Essaie de trouver dans le tableau: " + tableau.Name;
                foreach (ScheduleFieldId sc in indexColonne)
                {
                    ScheduleField sclf = tableau.Definition.GetField(sc);

                    // Match is by the field's name against the parameter definition's name, not by
                    // parameter id.
                    if ((avecFiltre == true) && (sclf.GetName() == paramDupliqueColonneNomLogement.Definition.Name))
                    {
                        scheduleFieldZone = sclf;

                    }

                    testVar += "\n - Nom du champ testé:" + tableau.Definition.GetField(sc).ColumnHeading;
                    if (sclf.GetName() == paramv2ColonneNomLogement.Definition.Name)
                    {

                        eFieldNomLogement = sclf;

                        testVar += "\n - Champ trouvé: " + sclf.GetName() + " ==" + paramv2ColonneNomLogement.Definition.Name + "\r\n" + eFieldNomLogement.FieldId.ToString();

                    }
                }
                string msgTest = "personnalisable: " + connuTableau.ToString() + "\n canbezone: " + avecFiltre.ToString();
                msgTest += eFieldNomLogement == null ? "\n colonneNomAppart: null" : "\n colonneNomAppart: " + eFieldNomLogement.ColumnHeading;
                msgTest += scheduleFieldZone == null ? "\n colonneZone: null" : "\n colonneZone: " + scheduleFieldZone.ColumnHeading;
                // The named parameter is preferred; the built-in match is used only when the named
                // one was not found, e.g. a spaces schedule lacking the named column falls back to
                // the built-in column.
                if (eFieldNomLogement == null && scheduleFieldZone != null)
                {
                    msgTest += "\n- Assigne colonneZone à colonneNomAppart";
                    eFieldNomLogement = scheduleFieldZone;
                }
            }
            return eFieldNomLogement;
        }

        /// <summary>
        /// Place le tableau sur la feuille
        /// </summary>
        /// <param name="schedule">Tableau à placer</param>
        /// <param name="feuille">Feuille à la quelle le lier</param>
        /// <param name="documentHote">Le document hôte</param>
        /// <param name="locationPoint">Le point optionnel</param>
        internal static ScheduleSheetInstance PlaceSchedule(ViewSchedule schedule, ViewSheet feuille, Document documentHote, XYZ locationPoint = null)
        {
            XYZ dest;

            // Only title blocks owned by the given sheet are collected.
            IEnumerable<Element> elementCollector = new FilteredElementCollector(documentHote)
                        .OfCategory(BuiltInCategory.OST_TitleBlocks)
                        .OwnedByView(feuille.Id);

            // Returns null when the sheet has no title block, even if a location point was
            // supplied.
            if (elementCollector.Count() < 1) return null;

            if (locationPoint == null)
            {
                // Uses the minimum corner of the first title block's bounding box in the sheet's
                // coordinates as the insertion point.
                dest = elementCollector.First().get_BoundingBox(feuille).Min;
            }
            else
            {
                dest = locationPoint;
            }
            // Creating the instance changes the document, so the caller must hold an open
            // transaction.
            ScheduleSheetInstance created = ScheduleSheetInstance.Create(documentHote, feuille.Id, schedule.Id, dest);
            return created;
        }
    }
}
