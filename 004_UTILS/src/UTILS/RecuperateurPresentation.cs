/*
 * Reads a model sheet (a "présentation") from the host Revit document and stores what it finds in
 * static fields for later use: its plan, legend and schedule viewports, title block, annotations,
 * images and the most used tag and dimension types. init must run first, because it sets the
 * document, UI document and application that every query here uses, and it clears all the fields.
 * RecupereModele then fills the fields and writes a text log of its findings. checkModele reads
 * those same fields and adds localized warnings to warningsModele, so it is only meaningful after
 * RecupereModele has returned true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PDV;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace UTILS
{
    internal static class RecuperateurPresentation
    {
        /// <summary>
        /// Host document that RecupereModele and the parameter helpers query; set only by init.
        /// </summary>
        private static Document documentHote;
        private static UIDocument uidoc;
        private static UIApplication uiApp;

        /// <summary>
        /// Localized warning texts produced by checkModele; cleared at the start of both
        /// RecupereModele and checkModele.
        /// </summary>
        internal static List<string> warningsModele = new List<string>();

        internal static ElementId viewTemplate;
        internal static ElementId viewTemplateReperage;
        /// <summary>
        /// Space category detected from the sheet's schedules (rooms or MEP spaces); stays INVALID
        /// when no schedule has either category.
        /// </summary>
        internal static BuiltInCategory bicEspaces = BuiltInCategory.INVALID;
        /// <summary>
        /// Plan viewport whose scale exceeds MesDonnees.seuilEchReperage, used as the locating
        /// view; null when no plan passes that threshold.
        /// </summary>
        internal static Viewport viewportReperage;
        /// <summary>
        /// Centre of the locating viewport's bounding box in sheet coordinates.
        /// </summary>
        internal static XYZ vpReperagecenter;
        internal static FilledRegionType frtReperage;
        /// <summary>
        /// Ids of every viewport placed on the sheet, in the order GetAllViewports returns them.
        /// </summary>
        internal static List<ElementId> viewportList;

        /// <summary>
        /// Crop outline of the locating view, taken before that viewport is removed from ListPlans.
        /// </summary>
        internal static IList<CurveLoop> cropshapeReperage;

        internal static List<ScheduleSheetInstance> scheduleSIList = new List<ScheduleSheetInstance>();

        internal static List<ViewSchedule> scheduleList = new List<ViewSchedule>();
        internal static List<Viewport> ListViewport;
        internal static List<FamilyInstance> annotationsFamList = new List<FamilyInstance>();
        internal static List<ElementId> annotationsFamIdList;
        internal static List<ElementId> annotationElemIdList;
        internal static List<ElementId> imagesElemIdList;
        internal static List<Element> imagesElemList;
        internal static List<Element> annotationElemList;
        internal static FamilyInstance cartouche;
        internal static FamilyInstance roseDesVentsReperage;
        internal static FamilyInstance roseDesVentsPlans;

        internal static Parameter scheduleFilterLgtParam;

        /// <summary>
        /// Most frequent room tag type in the main plan, chosen by the counting loop in
        /// RecupereModele.
        /// </summary>
        internal static Autodesk.Revit.DB.Architecture.RoomTagType rTagType;
        internal static Autodesk.Revit.DB.Mechanical.SpaceTagType sTagType;
        internal static ViewSheet vs;
        internal static DimensionType dimType;
        internal static View vReperage;
        internal static View vPrincipale;
        /// <summary>
        /// Type id of the main plan's viewport, read from its family-and-type parameter, not a view
        /// template id.
        /// </summary>
        internal static ElementId vpTemplate;

        internal static Dictionary<string, Parameter> sheetParametersList =
            new Dictionary<string, Parameter>();

        internal static Dictionary<string, Parameter> viewParametersList = new Dictionary<string, Parameter>();

        /// <summary>
        /// Created empty here and re-created by reset; no method shown here fills it.
        /// </summary>
        internal static Dictionary<string, Viewport> reperagePotentialList = new Dictionary<string, Viewport>();

        /// <summary>
        /// Maps each string or integer schedule filter found on the sheet's schedules to the
        /// parameter id of the field it filters.
        /// </summary>
        internal static Dictionary<ScheduleFilter, ElementId> templateSchedulesfilterslist;
        internal static List<Viewport> ListLegendes;
        /// <summary>
        /// Plan viewports other than the locating one, ordered so that the first entry is the main
        /// plan.
        /// </summary>
        internal static List<Viewport> ListPlans;

        /// <summary>
        /// Clears the collected state: lists and dictionaries that callers may read without a null
        /// check are re-created empty, and the others are set to null.
        /// </summary>
        internal static void reset()
        {
            warningsModele.Clear();
            viewTemplate = null;
            viewTemplateReperage = null;
            bicEspaces = BuiltInCategory.INVALID;
            viewportReperage = null;
            vpReperagecenter = null;
            frtReperage = null;
            viewportList = null;
            cropshapeReperage = null;
            scheduleSIList = new List<ScheduleSheetInstance>();
            scheduleList = new List<ViewSchedule>();
            ListViewport = null;
            annotationsFamList = new List<FamilyInstance>();
            annotationsFamIdList = null;
            annotationElemIdList = null;
            annotationElemList = null;
            imagesElemList = null;
            imagesElemIdList = null;
            cartouche = null;
            roseDesVentsReperage = null;
            roseDesVentsPlans = null;
            scheduleFilterLgtParam = null;
            rTagType = null;
            sTagType = null;
            vs = null;
            dimType = null;
            vReperage = null;
            vPrincipale = null;
            vpTemplate = null;

            sheetParametersList =
                new Dictionary<string, Parameter>();

            viewParametersList = new Dictionary<string, Parameter>();

            reperagePotentialList = new Dictionary<string, Viewport>();

            templateSchedulesfilterslist = null;
            ListLegendes = null;
        }

        /// <summary>
        /// Must be called before RecupereModele or checkModele; it stores the document handles and
        /// then calls reset, so no data from an earlier sheet survives.
        /// </summary>
        internal static void init(UIApplication App, UIDocument doc, Document docHote)
        {
            documentHote = docHote;
            uidoc = doc;
            uiApp = App;
            reset();
        }

        /// <summary>
        /// Collects the sheet given in uvs, or finds one with UTILS_modele_PDV.getViewSheetToCopy
        /// when uvs is null, and returns false only when that lookup finds no sheet. The steps must
        /// run in order. ListPlans has to be sorted and trimmed before vPrincipale, viewTemplate
        /// and listeParamVue use its first entry. vs has to be set before listeParamFeuille and the
        /// sheet-scoped collectors run.
        /// </summary>
        internal static bool RecupereModele(ViewSheet uvs = null)
        {
            warningsModele.Clear();
            string loga =
                "\r\n\r\n --------------------------- RECUPERATION DE LA PRESENTATION MODELE ----------------------------";
            if (uvs == null)
            {
                vs = UTILS_modele_PDV.getViewSheetToCopy(documentHote);
                if (vs == null)
                {
                    loga += "Impossible de trouver la présentation type";
                    return false;
                }
            }
            else
            {
                vs = uvs;
            }

            // listeParamFeuille reads vs, so this call comes after vs is assigned.
            sheetParametersList = listeParamFeuille();

            viewportList = vs.GetAllViewports().ToList();

            loga += "\r\n\r\n Vues : ";

            ListPlans = new List<Viewport>();
            ListLegendes = new List<Viewport>();
            ListViewport = new List<Viewport>();
            // Sorts each viewport into legends or plans by the type of its view; 3D, drafting and
            // detail views, and any other type, go only into ListViewport.
            foreach (ElementId vpElemId in viewportList)
            {
                Viewport vp = (Viewport)documentHote.GetElement(vpElemId);
                View v = (View)documentHote.GetElement(vp.ViewId);

                switch (v.ViewType)
                {
                    case ViewType.Legend:
                        ListLegendes.Add(vp);
                        break;
                    case ViewType.FloorPlan:
                    case ViewType.EngineeringPlan:
                    case ViewType.AreaPlan:
                    case ViewType.CeilingPlan:
                        ListPlans.Add(vp);
                        break;
                    case ViewType.ThreeD:
                        break;
                    case ViewType.DraftingView:
                        break;
                    case ViewType.Detail:
                        break;
                }

                ListViewport.Add(vp);
                loga += "\r\n Vue trouvée: " + v.Name;
                loga += "\n\t -Echelle: " + v.Scale.ToString();
                loga += "\n\t -Gabarit Id: " + v.ViewTemplateId;
                loga += "\n\t -Position X: " + vp.GetBoxCenter().X + " --- Y: " + vp.GetBoxCenter().Y + " --- Z: " + vp.GetBoxCenter().Z;
            }


            // Sorts by scale ascending and then reverses, so the coarsest plan comes first: scales
            // 50, 100 and 500 end up as 500, 100, 50.
            ListPlans.Sort((x, y) =>
                ((View)documentHote.GetElement(x.ViewId)).Scale.CompareTo(((View)documentHote.GetElement(y.ViewId)).Scale));

            ListPlans.Reverse();

            // The coarsest plan becomes the locating view only if its scale is above the
            // threshold; it is then removed so that it cannot also be picked as the main plan.
            if (ListPlans.Count > 0 && ((View)documentHote.GetElement(ListPlans.First().ViewId)).Scale > MesDonnees.seuilEchReperage)
            {
                viewportReperage = ListPlans.First();
                loga += "\n\t -REPERAGE : " + ((View)documentHote.GetElement(viewportReperage.ViewId)).Name;
                cropshapeReperage = ((View)documentHote.GetElement(viewportReperage.ViewId)).GetCropRegionShapeManager()
                    .GetCropShape();
                ListPlans.RemoveAt(0);
            }

            // The locating view's fill style is the type of the first filled region found in that
            // view; frtReperage stays null when the view has no filled region.
            if (viewportReperage != null)
            {
                List<FilledRegionType> flrtList = new FilteredElementCollector(uidoc.Document)
                    .OfClass(typeof(FilledRegionType)).Cast<FilledRegionType>().ToList();
                List<FilledRegion> fillRegionInReperage = new FilteredElementCollector(uidoc.Document, viewportReperage.ViewId)
                    .OfClass(typeof(FilledRegion)).Cast<FilledRegion>().ToList();
                if (fillRegionInReperage.Count() > 0)
                {
                    List<FilledRegionType> flrtdRep =
                        flrtList.Where(f => f.Id == fillRegionInReperage.First().GetTypeId()).ToList();
                    if (flrtdRep.Count > 0)
                    {
                        frtReperage = flrtdRep.First();
                    }
                }

                // Averaging the bounding box's Min and Max gives the centre; for example Min
                // (0,0,0) and Max (2,1,0) give (1,0.5,0).
                vpReperagecenter = (viewportReperage.get_BoundingBox(vs).Min + viewportReperage.get_BoundingBox(vs).Max) /
                                   2;
                vReperage = (View)documentHote.GetElement(viewportReperage.ViewId);

            }

            // The remaining plans are ordered by the elevation of their level, highest first, so
            // the top level's plan becomes the main plan (vPrincipale).
            if (ListPlans.Count > 1)
            {
                ListPlans.Sort((x, y) =>
                    ((View)documentHote.GetElement(x.ViewId)).GenLevel.Elevation.CompareTo(
                        ((View)documentHote.GetElement(y.ViewId)).GenLevel.Elevation));

                ListPlans.Reverse();
            }


            // The main plan supplies the viewport type, the view and its view template; all three
            // stay null when no plan remains.
            if (ListPlans.Count > 0)
            {
                vpTemplate = ListPlans.First().get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM)
                    .AsElementId();
                vPrincipale = (View)documentHote.GetElement(ListPlans.First().ViewId);
                viewTemplate = ((View)documentHote.GetElement(ListPlans.First().ViewId)).ViewTemplateId;
            }

            if (viewportReperage != null)
            {
                viewTemplateReperage = ((View)documentHote.GetElement(viewportReperage.ViewId)).ViewTemplateId;
            }

            // listeParamVue reads ListPlans.First(), so it must follow the sort above.
            viewParametersList = listeParamVue();

            scheduleSIList = new List<ScheduleSheetInstance>();
            FilteredElementCollector scheduleSIcol = new FilteredElementCollector(documentHote, vs.Id)
                .OfClass(typeof(ScheduleSheetInstance));

            loga += "\r\n\r\n Schedules : ";


            // The filter dictionary is created only when the sheet has schedule instances;
            // otherwise templateSchedulesfilterslist keeps its earlier value, which is null after
            // reset.
            if (scheduleSIcol.Count() > 0)
            {
                templateSchedulesfilterslist = new Dictionary<ScheduleFilter, ElementId>();

                foreach (Element SIe in scheduleSIcol)
                {
                    ScheduleSheetInstance SIscels = (ScheduleSheetInstance)SIe;
                    // Revision schedules that belong to the title block, and instances without a
                    // schedule, are skipped and never reach scheduleList.
                    if (!SIscels.IsTitleblockRevisionSchedule && SIscels.ScheduleId != ElementId.InvalidElementId)
                    {
                        ViewSchedule schedcel = (ViewSchedule)documentHote.GetElement(SIscels.ScheduleId);
                        // If several schedules have space categories, the last one read sets
                        // bicEspaces.
                        if (schedcel.Definition.CategoryId ==
                            documentHote.Settings.Categories[BuiltInCategory.OST_Rooms].Id)
                        {
                            loga += "\r\n\t - Espaces de type: ROOMS ";
                            bicEspaces = BuiltInCategory.OST_Rooms;
                        }

                        if (schedcel.Definition.CategoryId ==
                            documentHote.Settings.Categories[BuiltInCategory.OST_MEPSpaces].Id)
                        {
                            loga += "\r\n\t - Espaces de type: SPACES ";
                            bicEspaces = BuiltInCategory.OST_MEPSpaces;
                        }

                        if (schedcel.Definition.GetFilters().Count > 0)
                        {
                            foreach (ScheduleFilter filter in schedcel.Definition.GetFilters())
                            {
                                // Only string or integer filters are kept; a filter already
                                // present as a key is not added again.
                                if ((filter.IsStringValue || filter.IsIntegerValue) &&
                                    !templateSchedulesfilterslist.Keys.Contains(filter))
                                {
                                    templateSchedulesfilterslist.Add(filter,
                                        schedcel.Definition.GetField(filter.FieldId).ParameterId);
                                }
                            }
                        }

                        scheduleSIList.Add(SIscels);
                        scheduleList.Add(schedcel);
                        loga += "\r\n Schedule trouvé: " + SIe.Name;
                        loga += "\n\t -Position X: " + SIe.get_BoundingBox(vs).Min.X + " --- Y: " + SIe.get_BoundingBox(vs).Min.Y +
                                " --- Z: " + SIe.get_BoundingBox(vs).Min.Z;
                    }
                }
            }
            else
            {
                loga += "\n\t PAS DE NOMENCLATURE DE TROUVEE";
            }

            // Room tags, space tags and dimensions are read from the main plan only; each type
            // field stays null when the plan has no element of that kind.
            if (ListPlans.Count > 0)
            {
                List<Autodesk.Revit.DB.Architecture.RoomTag> Rtaglist = new FilteredElementCollector(documentHote, ListPlans.First().ViewId)
                    .OfClass(typeof(SpatialElementTag)).ToElements().Where(e => e is Autodesk.Revit.DB.Architecture.RoomTag)
                    .Cast<Autodesk.Revit.DB.Architecture.RoomTag>().ToList();
                if (Rtaglist.Count > 0)
                {
                    // Counts how many tags use each type. Ordering by count and reversing puts the
                    // most used type first: counts A=3 and B=5 pick B. With equal counts, the type
                    // first met later in the list wins.
                    Dictionary<ElementId, int> htypeIndex = new Dictionary<ElementId, int>();
                    foreach (Autodesk.Revit.DB.Architecture.RoomTag thisRTag in Rtaglist)
                    {
                        if (!htypeIndex.ContainsKey(thisRTag.RoomTagType.Id))
                        {
                            htypeIndex.Add(thisRTag.RoomTagType.Id, 0);
                        }

                        int THTindex = htypeIndex[thisRTag.RoomTagType.Id] + 1;
                        htypeIndex[thisRTag.RoomTagType.Id] = THTindex;
                    }

                    rTagType = (Autodesk.Revit.DB.Architecture.RoomTagType)documentHote.GetElement(htypeIndex.OrderBy(kvp => kvp.Value).Reverse().First().Key);
                }

                List<Autodesk.Revit.DB.Mechanical.SpaceTag> Staglist = new FilteredElementCollector(documentHote, ListPlans.First().ViewId)
                    .OfClass(typeof(SpatialElementTag)).ToElements().Where(e => e is Autodesk.Revit.DB.Mechanical.SpaceTag)
                    .Cast<Autodesk.Revit.DB.Mechanical.SpaceTag>().ToList();
                if (Staglist.Count > 0)
                {
                    Dictionary<ElementId, int> htypeIndex = new Dictionary<ElementId, int>();
                    foreach (Autodesk.Revit.DB.Mechanical.SpaceTag thisRTag in Staglist)
                    {
                        if (!htypeIndex.ContainsKey(thisRTag.SpaceTagType.Id))
                        {
                            htypeIndex.Add(thisRTag.SpaceTagType.Id, 0);
                        }

                        int THTindex = htypeIndex[thisRTag.SpaceTagType.Id] + 1;
                        htypeIndex[thisRTag.SpaceTagType.Id] = THTindex;
                    }

                    sTagType = (Autodesk.Revit.DB.Mechanical.SpaceTagType)documentHote.GetElement(htypeIndex.OrderBy(kvp => kvp.Value).Reverse().First().Key);
                }

                List<Dimension> DimensionList = new FilteredElementCollector(documentHote, ListPlans.First().ViewId)
                    .OfClass(typeof(Dimension)).ToElements().Cast<Dimension>().ToList();
                if (DimensionList.Count > 0)
                {
                    Dictionary<ElementId, int> htypeIndex = new Dictionary<ElementId, int>();
                    foreach (Dimension thisRTag in DimensionList)
                    {
                        if (!htypeIndex.ContainsKey(thisRTag.DimensionType.Id))
                        {
                            htypeIndex.Add(thisRTag.DimensionType.Id, 0);
                        }

                        int THTindex = htypeIndex[thisRTag.DimensionType.Id] + 1;
                        htypeIndex[thisRTag.DimensionType.Id] = THTindex;
                    }

                    // The dimension type is looked up in GLOBAL.docSource, not in documentHote.
                    dimType = (DimensionType)GLOBAL.docSource.GetElement(htypeIndex.OrderBy(e => e.Value).Reverse().First().Key);
                }
            }

            // annotationElemList starts with every line, text note and family instance on the
            // sheet; the title block, the saver family and the wind rose are then taken out of it.
            annotationElemList = new List<Element>();
            imagesElemList = new List<Element>();

            annotationElemList.AddRange(new FilteredElementCollector(documentHote, vs.Id)
                .OfCategory(BuiltInCategory.OST_Lines).ToList());
            annotationElemList.AddRange(new FilteredElementCollector(documentHote, vs.Id)
                .OfCategory(BuiltInCategory.OST_TextNotes).ToList());
            annotationElemList.AddRange(new FilteredElementCollector(documentHote, vs.Id)
                .OfClass(typeof(FamilyInstance)).ToList());


            imagesElemList.AddRange(new FilteredElementCollector(documentHote, vs.Id)
                .OfCategory(BuiltInCategory.OST_RasterImages).ToList());

            annotationsFamList = new List<FamilyInstance>();
            annotationsFamIdList = new List<ElementId>();
            FilteredElementCollector scheduleannots = new FilteredElementCollector(documentHote, vs.Id)
                .OfClass(typeof(FamilyInstance));

            loga += "\r\n\r\n Annotations : ";

            if (scheduleannots.Count() > 0)
            {
                foreach (Element thisAfam in scheduleannots)
                {
                    FamilyInstance thisfam = (FamilyInstance)thisAfam;

                    // The title block instance is stored as cartouche and left out of both
                    // annotation lists.
                    if (thisfam.Category.Id == documentHote.Settings.Categories[BuiltInCategory.OST_TitleBlocks].Id)
                    {
                        cartouche = thisfam;
                        loga += "\r\n Cartouche trouvé: " + thisfam.Symbol.FamilyName;
                        annotationElemList = removeElemFromList(annotationElemList, thisAfam);
                        continue;
                    }

                    // An instance whose type and family names both match the DATA_savers names is
                    // dropped from both annotation lists.
                    if (thisfam.Symbol.Name == DATA_savers.saverTName &&
                        thisfam.Symbol.Family.Name == DATA_savers.saverFName)
                    {
                        annotationElemList = removeElemFromList(annotationElemList, thisAfam);
                        continue;
                    }


                    annotationsFamList.Add(thisfam);
                    annotationsFamIdList.Add(thisfam.Id);
                    loga += "\r\n Annotation trouvée: " + thisfam.Symbol.FamilyName + "Categorie:" +
                            thisfam.Category.Id + "--comparateur:" +
                            documentHote.Settings.Categories[BuiltInCategory.OST_TitleBlocks].Id;
                }
            }
            else
            {
                loga += "\n\t PAS DE FAMILLES D'ANNOTATIONS DE TROUVEES";
            }

            // Runs only when the wind rose option is on and a plan wind rose type is set. Names
            // are compared without regard to case, and only the first match is used. The match is
            // removed from annotationElemList, but it stays in annotationsFamList, which was built
            // above.
            if (DATA_Interface.rdvActive && DATA_Interface.rdvPlanFs != null)
            {
                IEnumerable<Element> rosedesV = new FilteredElementCollector(documentHote, vs.Id)
                    .OfClass(typeof(FamilyInstance))
                    .Cast<FamilyInstance>().Where(x => x.Symbol.Name.ToUpper() == DATA_Interface.rdvPlanFs.Name.ToUpper())
                    .Where(x => x.Symbol.FamilyName.ToUpper() == DATA_Interface.rdvPlanFs.FamilyName.ToUpper());
                if (rosedesV.Count() > 0)
                {
                    roseDesVentsPlans = (FamilyInstance)rosedesV.First();
                    loga += "\r\n Rose des vents plans trouvée: " + roseDesVentsPlans.Symbol.FamilyName;
                    annotationElemList = removeElemFromList(annotationElemList, roseDesVentsPlans);
                }
            }

            // The id lists are re-created on every run, so they are empty, not null, when nothing
            // is found.
            annotationElemIdList = new List<ElementId>();
            if (annotationElemList.Count > 0)
            {
                loga += "\n\r\t\t " + annotationElemList.Count + " ELEMENTS D'ANNOTATIONS TROUVES:";
                int t = 0;
                foreach (Element thisEltA in annotationElemList)
                {
                    annotationElemIdList.Add(thisEltA.Id);
                    // If reading Name or Category throws, only that log line is lost; the id has
                    // already been added.
                    try
                    {
                        loga += "\n\r\t\t\t INDEX: " + t + " Element: " + thisEltA.Name +
                                " of Category:" + thisEltA.Category.Name;
                    }
                    catch
                    {
                    }

                    t++;
                }
            }

            imagesElemIdList = new List<ElementId>();
            if (imagesElemList.Count > 0)
            {
                loga += "\n\r\t\t " + imagesElemList.Count + " ELEMENTS D'ANNOTATIONS TROUVES:";
                int t = 0;
                foreach (Element thisEltA in imagesElemList)
                {
                    imagesElemIdList.Add(thisEltA.Id);
                    try
                    {
                        loga += "\n\r\t\t\t INDEX: " + t + " Element: " + thisEltA.Name +
                                " of Category:" + thisEltA.Category.Name;
                    }
                    catch
                    {
                    }

                    t++;
                }
            }

            // The accumulated log is written in one call at the end of a successful run.
            GestionnaireStreamWriter.EcritStreamWriter(loga);

            return true;
        }
        /// <summary>
        /// Always returns true; the result of the check is the content of warningsModele. It relies
        /// on the fields that RecupereModele set.
        /// </summary>
        internal static bool checkModele()
        {
            warningsModele.Clear();

            if (viewportReperage != null)
            {
                if (vReperage.ViewTemplateId == ElementId.InvalidElementId)
                {
                    warningsModele.Add(GLOBAL.Langue["W_vrep_no_template"][GLOBAL.Language]);
                }

                // The view's dependency parameter text must be one of the values in
                // GLOBAL.view_dependant; any other value adds a warning.
                if (!GLOBAL.view_dependant.Contains(vReperage.get_Parameter(BuiltInParameter.VIEW_DEPENDENCY)
                        .AsString()))
                {
                    warningsModele.Add(GLOBAL.Langue["W_vprep_dependant"][GLOBAL.Language]);
                }
            }

            if (vPrincipale != null)
            {
                if (vPrincipale.ViewTemplateId == ElementId.InvalidElementId)
                {
                    warningsModele.Add(GLOBAL.Langue["W_vprin_no_template"][GLOBAL.Language]);
                }

                if (!GLOBAL.view_dependant.Contains(vPrincipale.get_Parameter(BuiltInParameter.VIEW_DEPENDENCY)
                        .AsString()))
                {
                    warningsModele.Add(GLOBAL.Langue["W_vprin_dependant"][GLOBAL.Language]);
                }
            }
            else
            {
                warningsModele.Add(GLOBAL.Langue["W_vprin_no_exist"][GLOBAL.Language]);
            }

            if (scheduleList.Count > 0)
            {
                // Counts the schedules that have the filter field the lookup searches for, and
                // warns about the rest. If paramIdLgt is null, every schedule counts. With 3
                // instances and 2 schedules that have the field, the warning starts with "1".
                int errSchedsi = scheduleSIList.Count;
                int countSchedule = 0;
                foreach (ViewSchedule schedulecel in scheduleList)
                {
                    if (DATA_Interface.paramIdLgt != null)
                    {
                        if(UTILS_Schedule.findApptFilterField(documentHote, schedulecel) == null)
                        {
                            continue;
                        }
                    }

                    countSchedule++;
                }

                if (errSchedsi - countSchedule > 0)
                {
                    warningsModele.Add((errSchedsi - countSchedule) +
                                       GLOBAL.Langue["W_Sched_param"][GLOBAL.Language]);
                }
            }
            else
            {
                warningsModele.Add(GLOBAL.Langue["W_sched_no_exist"][GLOBAL.Language]);
            }

            return true;
        }
        /// <summary>
        /// Returns a new list without any element whose Id equals elem's; the list passed in is not
        /// changed, so callers assign the result back.
        /// </summary>
        private static List<Element> removeElemFromList(List<Element> list, Element elem)
        {
            List<Element> tempList = new List<Element>();
            foreach (Element e in list)
            {
                if (e.Id != elem.Id)
                {
                    tempList.Add(e);
                }
            }

            return tempList;
        }

        /// <summary>
        /// Collects the sheet's text parameters that the user can change and that are not
        /// read-only. If two parameters share a name, the first one read is kept. The entries are
        /// then copied into a new dictionary in ascending name order.
        /// </summary>
        private static Dictionary<string, Parameter> listeParamFeuille()
        {
            Dictionary<string, Parameter> tempList = new Dictionary<string, Parameter>();
            foreach (Parameter p in vs.Parameters)
            {
                if (p.Definition.ParameterType == ParameterType.Text && !tempList.Keys.Contains(p.Definition.Name) &&
                    p.UserModifiable && !p.IsReadOnly)
                {
                    tempList.Add(p.Definition.Name, p);
                }
            }

            Dictionary<string, Autodesk.Revit.DB.Parameter> returnlist =
                new Dictionary<string, Parameter>();

            foreach (KeyValuePair<string, Parameter> pair in tempList.OrderBy(l => l.Key))
            {
                returnlist.Add(pair.Key, pair.Value);
            }

            return returnlist;
        }

        /// <summary>
        /// Same selection as listeParamFeuille, but from the main plan's view; returns an empty
        /// dictionary when there is no plan.
        /// </summary>
        private static Dictionary<string, Parameter> listeParamVue()
        {
            Dictionary<string, Parameter> tempList = new Dictionary<string, Parameter>();
            if (ListPlans.Count < 1)
            {
                return tempList;
            }

            foreach (Parameter p in ((View)documentHote.GetElement(ListPlans.First().ViewId)).Parameters)
            {
                if (p.Definition.ParameterType == ParameterType.Text && !tempList.Keys.Contains(p.Definition.Name) &&
                    p.UserModifiable && !p.IsReadOnly)
                {
                    tempList.Add(p.Definition.Name, p);
                }
            }

            Dictionary<string, Autodesk.Revit.DB.Parameter> returnlist =
                new Dictionary<string, Parameter>();

            foreach (KeyValuePair<string, Parameter> pair in tempList.OrderBy(l => l.Key))
            {
                returnlist.Add(pair.Key, pair.Value);
            }

            return returnlist;
        }
    }
}
