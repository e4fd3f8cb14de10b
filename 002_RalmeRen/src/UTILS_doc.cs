/*
 * Gathers, in shared static state, everything a run needs: the plan views to process, the
 * available filled-region, line and text styles, and the ceilings grouped by host level. init
 * takes views from the current selection, while initReDraw takes the floor plans that already own
 * tracked filled regions. Both reset the collections, then collect links, map each link level onto
 * a host level within a centimetre tolerance, and group host and linked ceilings under host level
 * ids. recenseNiveaux must run before the per-link ceiling pass, which reads its mapping.
 * initInterface later fills the dialog from these lists and writes the chosen values into the
 * SauvegardeManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SAUVEGARDE;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace RalmeRen
{
    static class UTILS_doc
    {
        static private Document doc;

        internal static List<ViewPlan> vuesATraiter;

        internal static List<FilledRegionType> filledregiontypesinmodel;
        internal static List<ElementId> lineStylesIDList;
        internal static List<TextNoteType> textStylesIDList;
        internal static ICollection<ElementId> selectedIds;
        
        /// <summary>
        /// Keyed by host level id; linked ceilings are filed under the host level their link level
        /// was matched to.
        /// </summary>
        internal static Dictionary<ElementId, List<Ceiling>> ceilingParNiveau;
        /// <summary>
        /// Per link instance id, maps a link level id to the matching host level id; a link level
        /// with no host match has no entry.
        /// </summary>
        static Dictionary<ElementId, Dictionary<ElementId, ElementId>> lvlAdaptator;
        static List<RevitLinkInstance> rLinksList;
        internal static List<Level> hostLevels;

        /// <summary>
        /// Compared in centimetres, so levels match when their elevations differ by less than 5 cm.
        /// </summary>
        static double tol_dec_niveaux = 5;

        /// <summary>
        /// Holds the saved settings: region type, line type, text style and label prefix; it is
        /// read by initInterface and by the labelling code.
        /// </summary>
        internal static SauvegardeManager  sma;

        internal static bool init(UIDocument uidoc)
        {
            doc = uidoc.Document;
            vuesATraiter = new List<ViewPlan>();
            filledregiontypesinmodel = new List<FilledRegionType>();
            lineStylesIDList = new List<ElementId>();
            ceilingParNiveau = new Dictionary<ElementId, List<Ceiling>>();
            textStylesIDList = new List<TextNoteType>();

            sma = new SauvegardeManager(doc);

            // Stops at the first failing step, so nothing after an empty or non-plan selection
            // runs.
            if (!getVuesATraiter(uidoc) || !getLineStyles(doc) || !getFRTs(doc) || !getTxtTs(doc)) return false;

            // The level mapping is only built when at least one link exists, and
            // getFPparNiveau(RevitLinkInstance) reads it, so the mapping has to come first.
            if (getRLI(doc)) recenseNiveaux(doc);

            // Host ceilings are grouped before linked ones, so a host level's list starts with its
            // own ceilings.
            getFPparNiveau(doc);

            if (rLinksList.Count > 0)
            {
                foreach (RevitLinkInstance rli in rLinksList)
                {
                    getFPparNiveau(rli);
                }
            }
            // A run with no ceilings at all, host or linked, is refused.
            if(ceilingParNiveau.Count < 1)
            {
                TaskDialog.Show("DEBUG", "Aucun plafond dans le modèle ou les fichiers liés");
                return false;
            }
            string msg = "";
            foreach (KeyValuePair<ElementId, List<Ceiling>> pair in ceilingParNiveau)
            {
                msg += "\n- Niveau: " + ((Level)doc.GetElement(pair.Key)).Name + " Nombre de FP: " + pair.Value.Count;
            }

            return true;
        }

        /// <summary>
        /// Groups the document's ceiling instances by their level id, creating a list the first
        /// time a level appears; returns false when there are none.
        /// </summary>
        static bool getFPparNiveau(Document doc)
        {
            List<Ceiling> ceilings = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Ceilings).WhereElementIsNotElementType().Cast<Ceiling>().ToList();
            if (ceilings.Count > 0)
            {
                foreach (Ceiling ceiling in ceilings)
                {
                    if (!ceilingParNiveau.ContainsKey(ceiling.LevelId))
                        ceilingParNiveau.Add(ceiling.LevelId, new List<Ceiling>());
                    ceilingParNiveau[ceiling.LevelId].Add(ceiling);
                }
            }
            else return false;


            return true;
        }
        static bool getFPparNiveau (RevitLinkInstance rli)
        {
            List<Ceiling> ceilings = new List<Ceiling>();
            // A link whose document is not loaded yields an empty list and returns false.
            if(rli.GetLinkDocument() != null) ceilings = new FilteredElementCollector(rli.GetLinkDocument()).OfCategory(BuiltInCategory.OST_Ceilings).WhereElementIsNotElementType().Cast<Ceiling>().ToList();
            if (ceilings.Count > 0)
            {
                foreach (Ceiling ceiling in ceilings)
                {
                    ElementId adaptLevel;
                    // Ceilings on link levels that matched no host level are skipped, so they
                    // never reach a view.
                    if (!lvlAdaptator[rli.Id].TryGetValue(ceiling.LevelId, out adaptLevel)) continue;
                    if (!ceilingParNiveau.ContainsKey(adaptLevel))
                        ceilingParNiveau.Add(adaptLevel, new List<Ceiling>());
                    ceilingParNiveau[adaptLevel].Add(ceiling);
                }
            }
            else return false;

            return true;
        }

        /// <summary>
        /// Keeps only selected elements whose exact runtime type is ViewPlan and whose view type is
        /// FloorPlan; other views in the selection are ignored silently.
        /// </summary>
        private static bool getVuesATraiter(UIDocument uidoc)
        {
            Document doc = uidoc.Document;
            selectedIds = uidoc.Selection.GetElementIds();

            if (selectedIds.Count == 0)
            {
                TaskDialog.Show("Revit", "Aucun élément n'a été sélectionné, veuillez sélectionner au moins une vue");
                return false;
            }

            foreach (ElementId id in selectedIds)
            {
                Element e = doc.GetElement(id);
                // The exact type comparison rejects subclasses, and the ViewType test excludes
                // other ViewPlan kinds such as ceiling plans.
                if (e.GetType() == typeof(ViewPlan) && ((ViewPlan)e).ViewType == ViewType.FloorPlan)
                {
                    vuesATraiter.Add((ViewPlan)e);
                }
            }

            if (vuesATraiter.Count == 0)
            {
                TaskDialog.Show("Revit", "Aucune vue en plan de sélectionnée");
                return false;
            }
            return true;
        }
        private static bool getLineStyles(Document doc)
        {
            lineStylesIDList = FilledRegion.GetValidLineStyleIdsForFilledRegion(doc).ToList();
            
            return true;
        }
        private static bool getFRTs (Document doc)
        {
            filledregiontypesinmodel = new FilteredElementCollector(doc).OfClass(typeof(FilledRegionType)).Cast<FilledRegionType>().ToList();
            return true;
        }
        private static bool getTxtTs(Document doc)
        {
            textStylesIDList = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).Cast<TextNoteType>().ToList();

            return true;
        }
        /// <summary>
        /// Rebuilds the view list for a redraw from the owner views of tracked filled regions,
        /// whatever is selected.
        /// </summary>
        private static bool getVuesAReprendre(Document doc)
        {
            List<FilledRegion> frList = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DetailComponents).OfClass(typeof(FilledRegion))
                                                                .Where(x => dataStorer.retrieve(x) && dataStorer.retrievedFP)
                                                                .Cast<FilledRegion>().ToList();
            List<ElementId> vuesTraitees = new List<ElementId>();
            if (frList.Count != 0)
            {
                foreach (FilledRegion fr in frList)
                {
                    // Each owner view is added once; the null-conditional cast skips owners that
                    // are not ViewPlan, such as drafting views.
                    if(!vuesTraitees.Contains(fr.OwnerViewId) && (doc.GetElement(fr.OwnerViewId) as ViewPlan)?.ViewType == ViewType.FloorPlan)
                    {
                        vuesTraitees.Add(fr.OwnerViewId);
                        vuesATraiter.Add(doc.GetElement(fr.OwnerViewId) as ViewPlan);
                    }

                }
            }


            if (vuesATraiter.Count == 0)
            {
                TaskDialog.Show("Revit", "Aucune vue en plan à traiter");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same sequence as init, except that views come from existing tracked regions instead of
        /// the selection.
        /// </summary>
        static internal bool initReDraw(Document udoc)
        {
            doc = udoc;
            vuesATraiter = new List<ViewPlan>();
            filledregiontypesinmodel = new List<FilledRegionType>();
            lineStylesIDList = new List<ElementId>();
            ceilingParNiveau = new Dictionary<ElementId, List<Ceiling>>();
            textStylesIDList = new List<TextNoteType>();

            sma = new SauvegardeManager(doc);

            if (!getVuesAReprendre(doc) || !getLineStyles(doc) || !getFRTs(doc) || !getTxtTs(doc)) return false;

            if (getRLI(doc)) recenseNiveaux(doc);

            getFPparNiveau(doc);

            if (rLinksList.Count > 0)
            {
                foreach (RevitLinkInstance rli in rLinksList)
                {
                    getFPparNiveau(rli);
                }
            }
            if (ceilingParNiveau.Count < 1)
            {
                TaskDialog.Show("DEBUG", "Aucun plafond dans le modèle ou les fichiers liés");
                return false;
            }
            string msg = "";
            foreach (KeyValuePair<ElementId, List<Ceiling>> pair in ceilingParNiveau)
            {
                msg += "\n- Niveau: " + ((Level)doc.GetElement(pair.Key)).Name + " Nombre de FP: " + pair.Value.Count;
            }

            return true;
        }
        /// <summary>
        /// Always reassigns rLinksList, possibly to an empty list, so the later Count checks read
        /// it after this call.
        /// </summary>
        static private bool getRLI(Document doc)
        {
            rLinksList = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>().ToList();
            if (rLinksList.Count > 0) return true;
            return false;
        }
        /// <summary>
        /// For each link, offsets every link level by the link's transform origin Z and pairs it
        /// with the first host level, in collector order, whose elevation lies within
        /// tol_dec_niveaux centimetres.
        /// </summary>
        static internal void recenseNiveaux(Document doc)
        {
            hostLevels = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().ToList();
            lvlAdaptator = new Dictionary<ElementId, Dictionary<ElementId, ElementId>>();

            string msg = "";
            int nbNivEnregistres = 0;

            foreach (RevitLinkInstance rli in rLinksList)
            {
                // Subtracting XYZ.Zero.Z leaves the origin's Z, the link's vertical shift in
                // internal units.
                double decalagealti = rli.GetTotalTransform().Origin.Z - XYZ.Zero.Z;
                msg += "\n\n DECALAGE ALTI:  " + UnitUtils.ConvertFromInternalUnits(decalagealti, DisplayUnitType.DUT_METERS);
                if (rli.GetLinkDocument() != null)
                {
                    Document doc_lien = rli.GetLinkDocument();
                    // A link instance already in the map is not recomputed.
                    if(!lvlAdaptator.Keys.Contains(rli.Id))
                    {
                        lvlAdaptator.Add(rli.Id, new Dictionary<ElementId, ElementId>());
                        foreach (Level niv_lien in (new FilteredElementCollector(doc_lien).OfClass(typeof(Level))).Cast<Level>().ToList())
                        {
                            msg += "\r\n Document lié : " + doc_lien.PathName + "\r\n Détermination des niveaux.";
                            char separateur = '_';
                            string[] path_split = doc_lien.Title.Split(separateur);
                            string short_name = path_split.Last();

                            double curLinkLevEle = 0;

                            msg += "\r\n Niveau en cours : " + niv_lien.Name;
                            foreach (Level niv_hote in hostLevels)
                            {
                                curLinkLevEle = niv_lien.ProjectElevation + decalagealti;
                                // Example: a host level at 300 cm and a link level at 0 in a link
                                // raised 3 m give 300 against 300, a match; 304.9 cm would match,
                                // 305 cm would not.
                                if (Math.Abs(UnitUtils.ConvertFromInternalUnits(niv_hote.ProjectElevation, DisplayUnitType.DUT_CENTIMETERS) - UnitUtils.ConvertFromInternalUnits(curLinkLevEle, DisplayUnitType.DUT_CENTIMETERS)) < tol_dec_niveaux)
                                {
                                    nbNivEnregistres++;
                                    lvlAdaptator[rli.Id].Add(niv_lien.Id, niv_hote.Id);
                                    msg += "\r\n\t- EXISTE DEJA : HOTE:" + niv_hote.Name + " - Elevation: " + UnitUtils.ConvertFromInternalUnits(niv_hote.ProjectElevation, DisplayUnitType.DUT_METERS)
                                                                    + " ------ LIEN: " + niv_lien.Name + " - Elevation: " + UnitUtils.ConvertFromInternalUnits(curLinkLevEle, DisplayUnitType.DUT_METERS);
                                    // Stops at the first host match, so a link level maps to
                                    // exactly one host level.
                                    break;
                                }
                            }

                        }
                    }
                    
                    
                }
                
            }
        }

        /// <summary>
        /// Each combo box preselects the item whose id text equals the saved value, defaulting to
        /// index 0; with duplicates, the last match wins because the loop does not stop.
        /// </summary>
        internal static bool initInterface(FilledRegionSelection frsInterface)
        {
            int frt_indx_to_select = 0;
            int i = 0;
            foreach (FilledRegionType frt in filledregiontypesinmodel)
            {
                frsInterface.cb_frt.Items.Add(new ItemFRT(frt.Name, frt.Id));
                if (sma.FRT != null && sma.FRT.ToString() == frt.Id.ToString())
                {
                    frt_indx_to_select = i;
                }
                i++;
            }
            frsInterface.cb_frt.SelectedIndex = frt_indx_to_select;
            // Writing the shown choice back means sma holds a value even on the first run, when
            // nothing was saved.
            sma.FRT = ((ItemFRT)frsInterface.cb_frt.SelectedItem).Value;

            int lt_indx_to_select = 0;
            i = 0;
            foreach (ElementId st_id in lineStylesIDList)
            {
                GraphicsStyle st = (GraphicsStyle)doc.GetElement(st_id);
                frsInterface.cb_lt.Items.Add(new ItemLS(st.Name, st));
                // Line types are compared through the stored GraphicsStyle's Id, while the other
                // two settings are compared as ElementIds directly.
                if (sma.lineType != null && sma.lineType.Id.ToString() == st.Id.ToString())
                {
                    lt_indx_to_select = i;
                }
                i++;
            }
            frsInterface.cb_lt.SelectedIndex = lt_indx_to_select;
            sma.lineType = ((ItemLS)frsInterface.cb_lt.SelectedItem).Value;

            int tt_indx_to_select = 0;
            i = 0;
            foreach (TextNoteType textStyle in textStylesIDList)
            {
                frsInterface.cb_txt.Items.Add(new ItemTS(textStyle.Name, textStyle.Id));
                if (sma.textStyle != null && sma.textStyle.ToString() == textStyle.Id.ToString())
                {
                    tt_indx_to_select = i;
                }
                i++;
            }
            frsInterface.cb_txt.SelectedIndex = tt_indx_to_select;
            sma.textStyle = ((ItemTS)frsInterface.cb_txt.SelectedItem).Value;

            // The prefix box shows the saved prefix that etiquetteFP puts before each height
            // label.
            frsInterface.tb_prefix.Text = sma.prefixeFP;

            return true;
        }
    }
}
