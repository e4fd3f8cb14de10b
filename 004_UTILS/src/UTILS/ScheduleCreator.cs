using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit;
using System.Windows;
using Autodesk.Revit.Attributes;


namespace UTILS
{
    /// <summary>
    /// Creates the per-unit schedule copies for a sheet from the schedules placed on the template
    /// sheet, and tracks the names it hands out so that one unit never gets two copies of the same
    /// schedule.
    /// </summary>
    class ScheduleCreator
    {
        private Document documentHote; private UIDocument uidoc; private UIApplication uiApp;
        /// <summary>
        /// Maps a schedule name to its id; only the first schedule seen with a given name is kept.
        /// </summary>
        private Dictionary<string, ElementId> schedulesinProject;
        /// <summary>
        /// Names created by this instance; a name already in it means the schedule was duplicated
        /// earlier.
        /// </summary>
        List<string> schedulesCrees = new List<string>();

        internal ScheduleCreator(Document doc, UIDocument udoc, UIApplication uapp)
        {
            this.documentHote = doc;
            this.uidoc = udoc;
            this.uiApp = uapp;
            //detection des schedules deja projetes
            schedulesinProject = new Dictionary<string, ElementId>();
            // Reads every schedule in the host document at construction time, so schedules added
            // afterwards are not in the dictionary.
            var allschedule = new FilteredElementCollector(documentHote).OfClass(typeof(ViewSchedule));
            string str = "--------------- SCHEDULES in PROJECT ---------------";
            foreach (var el in allschedule)
            {
                ViewSchedule vs = el as ViewSchedule;
                // Duplicate names would make Dictionary.Add throw, so later schedules sharing a
                // name are skipped.
                if (!(schedulesinProject.Keys.Contains(vs.Name)))
                {
                    schedulesinProject.Add(vs.Name, vs.Id);
                    str += "\n NAME: " + vs.Name + " ----------- ID: " + vs.Id;
                }
            }
        }

        /// <summary>
        /// Removes every schedule instance on the destination sheet together with the schedule view
        /// it shows, leaving the sheet ready for new copies.
        /// </summary>
        internal bool cleanSchedules(ViewSheet destinationVS)
        {
            List<ScheduleSheetInstance> scheduleSIList = new List<ScheduleSheetInstance>();
            FilteredElementCollector allScheduleList = new FilteredElementCollector(documentHote, destinationVS.Id)
                .OfClass(typeof(ScheduleSheetInstance));
            // The instances are copied into a list before deleting, so the collector is not walked
            // while elements are being removed.
            foreach (var el in allScheduleList)
            {
                scheduleSIList.Add(el as ScheduleSheetInstance);
            }
            if (scheduleSIList.Count > 0)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Suppression des schedules deja existants sur la feuille");

                foreach (ScheduleSheetInstance sched in scheduleSIList)
                {
                    // The schedule id is read before the instance is deleted, because the instance
                    // can no longer be read once it is gone.
                    ElementId eid = sched.ScheduleId;
                    this.documentHote.Delete(sched.Id);
                    // Deleting the schedule view as well means later name checks don't see the old
                    // name as taken; it is no longer a copy made by this instance either, so the
                    // next request for that name makes a new copy.
                    schedulesCrees.Remove(this.documentHote.GetElement(eid).Name);
                    this.documentHote.Delete(eid); //supprime l'objet schedule
                }
            }
            // Always returns true; an empty sheet simply deletes nothing.
            return true;
        }

        /// <summary>
        /// Shared by every instance; it holds all schedule names known to the document plus the
        /// names handed out during this run.
        /// </summary>
        internal static List<String> listNamesSched = new List<string>();
        /// <summary>
        /// Copies each schedule instance from the template sheet onto the destination sheet for one
        /// unit, then moves it vertically by the chosen placement mode. documentLie is where the
        /// source schedules are read; when it is null the host document is used.
        /// </summary>
        internal bool createSchedules(List<ScheduleSheetInstance> scheduleSIList, ViewSheet templateVs, ViewSheet destinationVS, string appartement, bool overwrite, Document documentLie = null)
        {
            // The list is rebuilt from the document on every call, so names from deleted schedules
            // are freed and existing names count as taken.
            listNamesSched = new List<string>();
            List<ViewSchedule> allScheduleList = new FilteredElementCollector(documentHote)
                 .OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().ToList();
            if (allScheduleList.Count > 0)
            {
                foreach (ViewSchedule vs in allScheduleList)
                {
                    listNamesSched.Add(vs.Name);
                }
            }
            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Détection des schedules deja existants sur la feuille");
            documentLie = documentLie ?? this.documentHote;// si documentLie est different de null on l'utilise, sinon on prend le documentHote
            if (scheduleSIList.Count > 0)
            {
                int indice = 0;
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Création des nouveaux schedules");
                foreach (ScheduleSheetInstance scheduleSI in scheduleSIList)
                {
                    ElementId eid = scheduleSI.ScheduleId;
                    string schedName;
                    schedName = scheduleSIList.Count == 1 ? MesDonnees.prefixeTabPresentation + appartement
                        : MesDonnees.prefixeTabPresentation + appartement + "_" + indice;
                    // This overwrites the name built just above. The final name comes from
                    // nommeSchedule, which adds a suffix when the name is already taken.
                    schedName = nommeSchedule(GLOBAL.docSource, appartement);

                    // indice is raised before it is stored, so the first schedule is stored with
                    // "1".
                    indice++;
                    ViewSchedule duplSched = null;
                    // on ne veut pas de doublon , si il y en a deja un de cree, on le prend
                    if (!schedulesCrees.Contains(schedName))
                    {
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Schedule: " + schedName);
                        // Only the first request for a given name creates a copy; a repeat leaves
                        // duplSched null, and that null is what gets placed below.
                        duplSched = UTILS_Schedule.DupliqueSchedule(this.documentHote, documentLie, appartement, eid, schedName);
                        if (duplSched != null) PDV.dataStorer.store(duplSched, appartement, indice.ToString(), "schedule", templateVs.SheetNumber);
                    }
                    schedulesCrees.Add(schedName); // on l'ajoute a la liste de schedules crees
                    ScheduleSheetInstance scheduleSIDupl;
                    //place le  schedule au bon endroit
                    scheduleSIDupl = UTILS_Schedule.PlaceSchedule(duplSched, destinationVS, this.documentHote, scheduleSI.Point);
                    // Height of the copy on the destination sheet, used to line it up with the
                    // template's height.
                    double schedHeight = scheduleSIDupl.get_BoundingBox(destinationVS).Max.Y - scheduleSIDupl.get_BoundingBox(destinationVS).Min.Y;
                    double templSchedHeight = scheduleSI.get_BoundingBox(templateVs).Max.Y - scheduleSI.get_BoundingBox(templateVs).Min.Y;
                    // Mode 2 keeps the bottom edges level. For example, a template table 0.5 high
                    // and a copy 0.3 high moves the copy down by 0.2.
                    if (PDV.DATA_Interface.sched_Placement == 2)
                    {

                        scheduleSIDupl.Point = scheduleSIDupl.Point - new XYZ(0, templSchedHeight - schedHeight, 0);
                    }
                    // Mode 1 keeps the centres level, so it moves by half the height difference:
                    // 0.1 for the same 0.5 and 0.3.
                    if (PDV.DATA_Interface.sched_Placement == 1)
                    {
                        scheduleSIDupl.Point = scheduleSIDupl.Point - new XYZ(0, (templSchedHeight - schedHeight) / 2, 0);

                    }
                    // Mode 0 keeps the top point where PlaceSchedule put it, so nothing moves.
                    if (PDV.DATA_Interface.sched_Placement == 0)//haut
                    {

                    }
                }
            }
            return true;
        }

        /// <summary>
        /// construit le nom de nomenclature et le place dans la liste des noms utilisés dans un document
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="nomAppt"> nom du logement</param>
        /// <returns></returns>
        internal static string nommeSchedule(Document doc, string nomAppt)
        {
            string retour;
            string nomCourant = PDV.DATA_Interface.sched_Prefixe + nomAppt;
            int indice = checkNrSchedule(doc, nomCourant);
            if (indice == 0)
            {
                retour = PDV.DATA_Interface.sched_Prefixe + nomAppt;
            }
            else
            {
                retour = PDV.DATA_Interface.sched_Prefixe + nomAppt + "_" + indice;
            }
            //on l'ajoute a la liste de gestion des vues
            listNamesSched.Add(retour);

            return retour;
        }
        /// <summary>
        /// vérifie dans listNamesSched et donne un numero au title, commence par _1
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="nrToCheck"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        internal static int checkNrSchedule(Document doc, string nrToCheck, int index = 0)
        {
            string nind = "";
            if (index == 0)
            {
                nind = "";
            }
            else
            {
                nind = "_" + index;
            }
            string str = nrToCheck + nind;

            if (listNamesSched.Contains(str))
            {

                index += 1;
                index = checkNrSchedule(doc, nrToCheck, index);


            }
            return index;
        }
    }
}
