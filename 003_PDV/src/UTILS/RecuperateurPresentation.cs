/*
 * Reads a template sheet from the host Revit document and keeps what it finds in static fields for
 * later use. It stores the sheet's viewports, sorted into legends, plans and an optional location
 * (repérage) plan, along with the schedules and their filters. It also keeps the most frequent tag
 * and dimension types, and the annotation, image, title block and compass elements placed on the
 * sheet. init must run first to set the documents and clear state through reset. RecupereModele
 * then fills the fields, and checkModele reads them to build warningsModele. Because all state is
 * static, values persist between calls until reset or the next extraction assigns them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using PDV;
using System.Linq;

namespace UTILS
{
    /// <summary>
    /// Static holder for everything extracted from the template sheet; there is no instance, so
    /// every caller sees the same values.
    /// </summary>
    internal static class RecuperateurPresentation
    {
        /// <summary>
        /// Document the sheet, views, schedules and tags are read from; set only by init.
        /// </summary>
        private static Document documentHote;
        /// <summary>
        /// Used only for the filled region lookups around the location view, which collect from
        /// this UI document's Document rather than from documentHote.
        /// </summary>
        private static UIDocument uidoc;
        private static UIApplication uiApp;
        internal static ElementId viewTemplate;
        internal static ElementId viewTemplateReperage;
        /// <summary>
        /// Stays INVALID until a schedule on the sheet is defined on rooms or on MEP spaces.
        /// </summary>
        internal static BuiltInCategory bicEspaces;
        /// <summary>
        /// Plan viewport whose scale exceeds MesDonnees.seuilEchReperage; it is removed from
        /// ListPlans once chosen.
        /// </summary>
        internal static Viewport viewportReperage;
        /// <summary>
        /// Midpoint of the location viewport's bounding box in sheet coordinates.
        /// </summary>
        internal static XYZ vpReperagecenter;
        /// <summary>
        /// Type of the first filled region found in the location view, or null if that view has
        /// none or the type is not found.
        /// </summary>
        internal static FilledRegionType frtReperage;

        /// <summary>
        /// Ids of all viewports on the sheet, in the order GetAllViewports returns them.
        /// </summary>
        internal static List<ElementId> viewportList;
        /// <summary>
        /// Crop shape loops of the location view, read from its crop region shape manager.
        /// </summary>
        internal static IList<CurveLoop> cropshapeReperage;
        /// <summary>
        /// Sheet instances of the kept schedules; index i matches scheduleList[i] because both are
        /// appended together.
        /// </summary>
        internal static List<ScheduleSheetInstance> scheduleSIList;
        internal static List<ViewSchedule> scheduleList;
        internal static List<Viewport> ListViewport;

        /// <summary>
        /// Family instances on the sheet that are neither the title block nor the saver family
        /// type.
        /// </summary>
        internal static List<FamilyInstance> annotationsFamList;
        internal static List<ElementId> annotationsFamIdList;
        /// <summary>
        /// Ids of annotationElemList, built after the title block, saver and compass are filtered
        /// out.
        /// </summary>
        internal static List<ElementId> annotationElemIdList;
        internal static List<ElementId> imagesElemIdList;


        /// <summary>
        /// Raster images placed on the sheet; kept apart from annotations.
        /// </summary>
        internal static List<Element> imagesElemList;
        /// <summary>
        /// Lines, text notes and family instances owned by the sheet, minus the title block, the
        /// saver instances and the compass.
        /// </summary>
        internal static List<Element> annotationElemList;
        /// <summary>
        /// Title block instance of the sheet; when several exist, the last one enumerated wins.
        /// </summary>
        internal static FamilyInstance cartouche;
        internal static FamilyInstance roseDesVentsReperage;
        internal static FamilyInstance roseDesVentsPlans;
        internal static Parameter scheduleFilterLgtParam;
        /// <summary>
        /// Room tag type used most often in the main plan view.
        /// </summary>
        internal static RoomTagType rTagType;
        internal static SpaceTagType sTagType;
        /// <summary>
        /// Template sheet currently being read; every sheet-scoped collector below uses its Id.
        /// </summary>
        internal static ViewSheet vs;
        /// <summary>
        /// Dimension type used most often in the main plan view.
        /// </summary>
        internal static DimensionType dimType;
        internal static View vReperage;
        /// <summary>
        /// View of the first plan after the elevation sort, i.e. the plan on the highest level.
        /// </summary>
        internal static View vPrincipale;
        /// <summary>
        /// Viewport type of the main plan, read from its ELEM_TYPE_PARAM.
        /// </summary>
        internal static ElementId vpTemplate;
        
        /// <summary>
        /// Editable text parameters of the sheet, keyed by name and inserted in ascending name
        /// order.
        /// </summary>
        internal static Dictionary<string,Parameter> sheetParametersList;
        internal static Dictionary<string,Parameter> viewParametersList;
        /// <summary>
        /// Created at declaration so checkModele and reset can clear it even before init runs.
        /// </summary>
        internal static List<string> warningsModele = new List<string>();
        internal static Dictionary<string,Viewport> reperagePotentialList;
        /// <summary>
        /// Maps each string or integer schedule filter to the parameter id of the field it filters;
        /// stays null when the sheet has no schedule instances.
        /// </summary>
        internal static Dictionary<ScheduleFilter, ElementId> templateSchedulesfilterslist;

        internal static List<Viewport> ListLegendes;
        /// <summary>
        /// Plan viewports (floor, ceiling, engineering, area), excluding the location one once it
        /// is detected.
        /// </summary>
        internal static List<Viewport> ListPlans;

        /// <summary>
        /// Returns the shared state to empty: some collections become new empty instances while
        /// others become null, so readers must handle null until RecupereModele has run.
        /// </summary>
        internal static void reset()
        {
            //recuperateur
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

            sheetParametersList = new Dictionary<string, Parameter>();
            viewParametersList = new Dictionary<string, Parameter>();
            reperagePotentialList = new Dictionary<string, Viewport>();
            templateSchedulesfilterslist = null;
            ListLegendes = null;
            

        }

        /// <summary>
        /// Must be called before RecupereModele, which reads documentHote and uidoc; it also calls
        /// reset, so a new session starts with no leftover template data.
        /// </summary>
        internal static void init(UIApplication App, UIDocument doc, Document docHote)
        {
            documentHote = docHote;
            uidoc = doc;
            uiApp = App;
            reset();
        }

        /// <summary>
        /// Fills the static fields from uvs, or from the sheet returned by
        /// UTILS_modele_PDV.getViewSheetToCopy when uvs is null. Returns false only when no sheet
        /// can be found, and in that case no log is written. Plans are split and sorted before
        /// listeParamVue runs, because that method reads the first entry of ListPlans.
        /// </summary>
        internal static bool RecupereModele(ViewSheet uvs = null)
        {
            warningsModele.Clear();
            // The whole log is accumulated in this string and written once, at the end.
            string logFile = "\r\n\r\n --------------------------- RECUPERATION DE LA PRESENTATION MODELE ----------------------------";
            //trouver la présentation type
            if (uvs == null)
            {
                vs = UTILS_modele_PDV.getViewSheetToCopy(documentHote);
                if (vs == null)
                {
                    logFile += "Impossible de trouver la présentation type";
                    return false;
                }
            }
            else
            {
                vs = uvs;
            }

            //récupérer la liste des paramètres de la feuille
            sheetParametersList = listeParamFeuille();

            //récupérer les viewport de la feuille
            viewportList = vs.GetAllViewports().ToList();


            logFile += "\r\n\r\n Vues : ";
            //récupérer et traiter chacun des viewports
            ListPlans = new List<Viewport>();   //liste des viewports contenant des plans
            ListLegendes = new List<Viewport>();
            ListViewport = new List<Viewport>();
            // Each viewport is classified by its view type; 3D, drafting and detail views, like
            // any other type, go only into ListViewport.
            foreach (ElementId vpid in viewportList)
            {
                Viewport v = (Viewport)documentHote.GetElement(vpid);
                View Vue = (View)documentHote.GetElement(v.ViewId);

                switch (Vue.ViewType)
                {
                    case ViewType.Legend:
                        ListLegendes.Add(v);
                        break;
                    case ViewType.FloorPlan:
                    case ViewType.CeilingPlan:
                    case ViewType.EngineeringPlan:
                    case ViewType.AreaPlan:
                        ListPlans.Add(v);
                        break;
                    case ViewType.ThreeD:
                        break;
                    case ViewType.DraftingView:
                        break;
                    case ViewType.Detail:
                        break;
                }

                ListViewport.Add(v);
                logFile += "\r\n Vue trouvée: " + Vue.Name;
                logFile += "\n\t -Echelle: " + Vue.Scale;
                logFile += "\n\t -Gabarit Id: " + Vue.ViewTemplateId;
                logFile += "\n\t -Position X: " + v.GetBoxCenter().X + " --- Y: "
                    + v.GetBoxCenter().Y + " --- Z: "
                    + v.GetBoxCenter().Z;


            }
            //trier la liste des viewports sur l'échelle croissante
            ListPlans.Sort(delegate (Viewport x, Viewport y)
            {
                // View.Scale is the denominator of the scale, so 1:500 compares as 500 and 1:50 as
                // 50.
                return ((View)documentHote.GetElement(x.ViewId)).Scale.CompareTo(((View)documentHote.GetElement(y.ViewId)).Scale);
            });
            // After the reverse the largest denominator comes first; for scales 50, 100 and 500
            // the order becomes 500, 100, 50.
            ListPlans.Reverse();
            //vérifier si la premiere vue sur la liste est à l'échelle de repérage
            if (ListPlans.Count > 0 && ((View)documentHote.GetElement(ListPlans.First().ViewId)).Scale > MesDonnees.seuilEchReperage)
            {
                viewportReperage = ListPlans.First();
                logFile += "\n\t -REPERAGE : " + ((View)documentHote.GetElement(viewportReperage.ViewId)).Name;
                cropshapeReperage = ((View)documentHote.GetElement(viewportReperage.ViewId)).GetCropRegionShapeManager().GetCropShape();
                //l'enlever de la liste principale
                ListPlans.RemoveAt(0);
            }

            if (viewportReperage != null)
            {
                var frtList = new FilteredElementCollector(uidoc.Document).OfClass(typeof(FilledRegionType)).Cast<FilledRegionType>().ToList();
                var fillRegionInReperage = new FilteredElementCollector(uidoc.Document, viewportReperage.ViewId).OfClass(typeof(FilledRegion)).Cast<FilledRegion>().ToList();
                // Only the first filled region in the location view decides the filled region type
                // kept.
                if (fillRegionInReperage.Count() > 0)
                {
                    var frtReperageList = frtList.Where(f => f.Id == fillRegionInReperage.First().GetTypeId()).ToList();
                    if (frtReperageList.Count > 0)
                    {
                        frtReperage = frtReperageList.First();
                    }
                }
                // The bounding box is asked for in the sheet's coordinates, so the average of Min
                // and Max gives the viewport centre on the sheet.
                vpReperagecenter = (viewportReperage.get_BoundingBox(vs).Min + viewportReperage.get_BoundingBox(vs).Max) / 2;
                vReperage = (View)documentHote.GetElement(viewportReperage.ViewId);
            }

            //trier la liste principale des vues 
            if (ListPlans.Count > 1)
            {
                // Orders the remaining plans by the elevation of their associated level, ascending
                // before the reverse below.
                ListPlans.Sort(delegate (Viewport x, Viewport y)
                {
                    return ((View)documentHote.GetElement(x.ViewId)).GenLevel.Elevation.CompareTo(((View)documentHote.GetElement(y.ViewId)).GenLevel.Elevation);
                });
                //dans le sens de celle avec le plus d'altitude de niveau
                ListPlans.Reverse();
            }
            if (ListPlans.Count > 0)
            {
                // The type of the first plan's viewport, its view and its view template are read
                // after sorting, so they come from the highest level's plan.
                vpTemplate = ListPlans.First().get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM).AsElementId();
                vPrincipale = (View)documentHote.GetElement(ListPlans.First().ViewId);
                viewTemplate = ((View)documentHote.GetElement(ListPlans.First().ViewId)).ViewTemplateId;
            }
            if (viewportReperage != null)
            {
                viewTemplateReperage = ((View)documentHote.GetElement(viewportReperage.ViewId)).ViewTemplateId;
            }

            //récupérer les paramètres de la vue
            viewParametersList = listeParamVue();

            //récupérer les nomenclatures de la feuille
            scheduleSIList = new List<ScheduleSheetInstance>();
            // Collects only schedule instances owned by the sheet.
            var shedulesIC = new FilteredElementCollector(documentHote, vs.Id).OfClass(typeof(ScheduleSheetInstance));
            logFile += "\r\n\r\n Schedules : ";
            if (shedulesIC.Count() > 0)
            {
                templateSchedulesfilterslist = new Dictionary<ScheduleFilter, ElementId>();
                foreach (Element elem in shedulesIC)
                {
                    ScheduleSheetInstance ssi = (ScheduleSheetInstance)elem;
                    // Revision schedules embedded in the title block, and instances that point to
                    // no schedule, are skipped.
                    if (!ssi.IsTitleblockRevisionSchedule && ssi.ScheduleId != ElementId.InvalidElementId)
                    {
                        ViewSchedule vsched = (ViewSchedule)documentHote.GetElement(ssi.ScheduleId);

                        //determiner la catégorie de l'espace utilisée
                        if (vsched.Definition.CategoryId == documentHote.Settings.Categories[BuiltInCategory.OST_Rooms].Id)
                        {
                            logFile += "\r\n\t - Espaces de type: ROOMS ";
                            bicEspaces = BuiltInCategory.OST_Rooms;
                        }

                        if (vsched.Definition.CategoryId == documentHote.Settings.Categories[BuiltInCategory.OST_MEPSpaces].Id)
                        {
                            logFile += "\r\n\t - Espaces de type: SPACES ";
                            bicEspaces = BuiltInCategory.OST_MEPSpaces;
                        }

                        //si il y à des filtres
                        if (vsched.Definition.GetFilters().Count > 0)
                        {
                            foreach (var sf in vsched.Definition.GetFilters())
                            {
                                //prendre que les filtres sur des chaines de caractères ou des entiers
                                if (sf.IsStringValue || sf.IsIntegerValue)
                                {
                                    if (!templateSchedulesfilterslist.Keys.Contains(sf))
                                    {
                                        templateSchedulesfilterslist.Add(sf, vsched.Definition.GetField(sf.FieldId).ParameterId);
                                    }
                                }
                            }
                        }

                        // Both lists are appended together so their indexes stay aligned.
                        scheduleSIList.Add(ssi);
                        scheduleList.Add(vsched);



                        logFile += "\r\n Schedule trouvé: " + elem.Name;
                        logFile += "\n\t -Position X: " + elem.get_BoundingBox(vs).Min.X + " --- Y: "
                        + elem.get_BoundingBox(vs).Min.Y + " --- Z: "
                        + elem.get_BoundingBox(vs).Min.Z;
                    }
                }
            }
            else
            {
                logFile += "\n\t PAS DE NOMENCLATURE DE TROUVEE";
            }


            //recupérer les types de repère par défaut
            if (ListPlans.Count > 0)
            {
                // Tag types are counted in the main plan view only.
                var allRT = new FilteredElementCollector(documentHote, ListPlans.First().ViewId).OfClass(typeof(SpatialElementTag))
                    .ToElements().Where(e => e is RoomTag).ToList().Cast<RoomTag>().ToList();
                if (allRT.Count > 0)
                {
                    var DictRoomTag = new Dictionary<ElementId, int>();
                    foreach (RoomTag rt in allRT)
                    {
                        if (!DictRoomTag.ContainsKey(rt.RoomTagType.Id))
                        {
                            DictRoomTag.Add(rt.RoomTagType.Id, 0);
                        }
                        int count = DictRoomTag[rt.RoomTagType.Id] + 1;
                        DictRoomTag[rt.RoomTagType.Id] = count;
                    }
                    // The type taken is the one used most often.
                    rTagType = (RoomTagType)documentHote.GetElement(DictRoomTag.OrderBy(kvp => kvp.Value).Reverse().First().Key);
                }

                var allST = new FilteredElementCollector(documentHote, ListPlans.First().ViewId).OfClass(typeof(SpatialElementTag))
                    .ToElements().Where(e => e is SpaceTag).ToList().Cast<SpaceTag>().ToList();
                if (allST.Count > 0)
                {
                    var DictSpaceTag = new Dictionary<ElementId, int>();
                    foreach (SpaceTag rt in allST)
                    {
                        if (!DictSpaceTag.ContainsKey(rt.SpaceTagType.Id))
                        {
                            DictSpaceTag.Add(rt.SpaceTagType.Id, 0);
                        }
                        int count = DictSpaceTag[rt.SpaceTagType.Id] + 1;
                        DictSpaceTag[rt.SpaceTagType.Id] = count;
                    }
                    // Same counting as for room tags: the space tag type with the most tags in the
                    // main plan view.
                    sTagType = (SpaceTagType)documentHote.GetElement(DictSpaceTag.OrderBy(kvp => kvp.Value).Reverse().First().Key);
                }

                //récupérer les type de cotes par défaut
                var allDims = new FilteredElementCollector(documentHote, ListPlans.First().ViewId).OfClass(typeof(Dimension))
                    .ToElements().Cast<Dimension>().ToList();
                if (allDims.Count > 0)
                {
                    var DictDim = new Dictionary<ElementId, int>();
                    foreach (Dimension dim in allDims)
                    {
                        if (!DictDim.ContainsKey(dim.DimensionType.Id))
                        {
                            DictDim.Add(dim.DimensionType.Id, 0);
                        }
                        int count = DictDim[dim.DimensionType.Id] + 1;
                        DictDim[dim.DimensionType.Id] = count;
                    }
                    // Unlike the tag types, the counted dimension type id is resolved in
                    // GLOBAL.docSource rather than in documentHote.
                    dimType = (DimensionType)GLOBAL.docSource.GetElement(DictDim.OrderBy(e => e.Value).Reverse().First().Key);
                }
            }


            //récupérer les familles d'annotations et les autres types
            annotationElemList = new List<Element>();
            imagesElemList = new List<Element>();
            // Lines, text notes and every family instance owned by the sheet start as annotations;
            // the family instance loop below removes the title block and saver instances.
            annotationElemList.AddRange(new FilteredElementCollector(documentHote, vs.Id).OfCategory(BuiltInCategory.OST_Lines).ToList());

            annotationElemList.AddRange(new FilteredElementCollector(documentHote, vs.Id).OfCategory(BuiltInCategory.OST_TextNotes).ToList());
            annotationElemList.AddRange(new FilteredElementCollector(documentHote, vs.Id).OfClass(typeof(FamilyInstance)).ToList());
            imagesElemList.AddRange(new FilteredElementCollector(documentHote, vs.Id).OfCategory(BuiltInCategory.OST_RasterImages).ToList());
            


            annotationsFamList = new List<FamilyInstance>();
            annotationsFamIdList = new List<ElementId>();
            var annotationsIC = new FilteredElementCollector(documentHote, vs.Id).OfClass(typeof(FamilyInstance));
            logFile += "\r\n\r\n Annotations : ";
            if (annotationsIC.Count() > 0)
            {
                foreach (Element elem in annotationsIC)
                {
                    FamilyInstance fi = (FamilyInstance)elem;
                    // The title block is recognised by category and is kept apart as cartouche
                    // instead of as an annotation.
                    if (fi.Category.Id == documentHote.Settings.Categories[BuiltInCategory.OST_TitleBlocks].Id)
                    {
                        cartouche = fi;
                        logFile += "\r\n Cartouche trouvé: " + fi.Symbol.FamilyName;
                        annotationElemList = removeElemFromList(annotationElemList, elem);
                    }
                    else if (fi.Symbol.Name == DATA_savers.saverTName && fi.Symbol.Family.Name == DATA_savers.saverFName)
                    {
                        // Instances of the family type named by DATA_savers.saverFName and
                        // saverTName are dropped from the annotations and not kept anywhere else.
                        annotationElemList = removeElemFromList(annotationElemList, elem);
                    }
                    else
                    {
                        // Every other family instance is kept as an annotation family, both as an
                        // object and as an id.
                        annotationsFamList.Add(fi);
                        annotationsFamIdList.Add(fi.Id);
                        logFile += "\r\n Annotation trouvée: " + fi.Symbol.FamilyName + "Categorie:" + fi.Category.Id + "--comparateur:" + documentHote.Settings.Categories[BuiltInCategory.OST_TitleBlocks].Id ;

                    }

                }

            }
            else
            {
                logFile += "\n\t PAS DE FAMILLES D'ANNOTATIONS DE TROUVEES";

            }

            // The compass is looked up only when that feature is active and a compass type is
            // chosen; names are compared in upper case, so case differences still match.
            if (DATA_Interface.rdvActive && DATA_Interface.rdvPlanFs != null)
            {
                IEnumerable<Element> allRose = new FilteredElementCollector(documentHote, vs.Id).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                    .Where(x => x.Symbol.Name.ToUpper() == DATA_Interface.rdvPlanFs.Name.ToUpper())
                    .Where(x => x.Symbol.FamilyName.ToUpper() == DATA_Interface.rdvPlanFs.FamilyName.ToUpper());
                if (allRose.Count() > 0)
                {
                    // When several instances match, only the first is kept as the plan compass.
                    roseDesVentsPlans = (FamilyInstance)allRose.First();
                    logFile += "\r\n Rose des vents plans trouvée: " + roseDesVentsPlans.Symbol.FamilyName;
                    annotationElemList = removeElemFromList(annotationElemList, roseDesVentsPlans);

                }
            }
            annotationElemIdList = new List<ElementId>();
            if (annotationElemList.Count > 0)
            {
                logFile += "\n\r\t\t " + annotationElemList.Count + " ELEMENTS D'ANNOTATIONS TROUVES:";
                int cpt = 0;
                foreach (Element ele in annotationElemList)
                {
                    annotationElemIdList.Add(ele.Id);
                    // If reading the name or category throws, only that log line is skipped; the
                    // id has already been added.
                    try
                    {
                        logFile += "\n\r\t\t\t INDEX: " + cpt + " Element: " + ele.Name + " of Category:" + ele.Category.Name;
                    }
                    catch
                    {

                    }
                    cpt++;
                }
            }
            imagesElemIdList = new List<ElementId>();
            if (imagesElemList.Count > 0)
            {
                logFile += "\n\r\t\t " + imagesElemList.Count + " ELEMENTS D'ANNOTATIONS TROUVES:";
                int cpt = 0;
                foreach (Element ele in imagesElemList)
                {
                    imagesElemIdList.Add(ele.Id);
                    try
                    {
                        logFile += "\n\r\t\t\t INDEX: " + cpt + " Element: " + ele.Name + " of Category:" + ele.Category.Name;
                    }
                    catch
                    {

                    }
                    cpt++;
                }
            }

            // The accumulated log is written only on this path, after every section has run.
            GestionnaireStreamWriter.EcritStreamWriter(logFile);
            return true;
        }

        /// <summary>
        /// Reads the fields set by RecupereModele, so it must run after it; it rebuilds
        /// warningsModele and always returns true, leaving the caller to decide from the warnings.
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
                // The view's VIEW_DEPENDENCY text must be one of the values in
                // GLOBAL.view_dependant, or a warning is added.
                if (!GLOBAL.view_dependant.Contains(vReperage.get_Parameter(BuiltInParameter.VIEW_DEPENDENCY).AsString()))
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
                if (!GLOBAL.view_dependant.Contains(vPrincipale.get_Parameter(BuiltInParameter.VIEW_DEPENDENCY).AsString()))
                {
                    warningsModele.Add(GLOBAL.Langue["W_vprin_dependant"][GLOBAL.Language]);
                }
            }
            else
            {
                // Having no main plan is itself a warning.
                warningsModele.Add(GLOBAL.Langue["W_vprin_no_exist"][GLOBAL.Language]);
            }

            var nbSchedOk = 0;
            if (scheduleList.Count > 0)
            {
                int allSched = scheduleSIList.Count;
                foreach (ViewSchedule sched in scheduleList)
                {
                    // A schedule counts as valid when no DATA_Interface.paramIdLgt is set, or when
                    // UTILS_Schedule.findApptFilterField finds its filter field.
                    if (DATA_Interface.paramIdLgt == null || UTILS_Schedule.findApptFilterField(documentHote, sched) != null)
                    {
                        nbSchedOk += 1;
                    }
                }
                if (allSched - nbSchedOk > 0)
                {
                    // The number of schedules that failed is put in front of the translated
                    // message, e.g. 3 instances with 1 valid schedule gives "2" plus the text.
                    warningsModele.Add((allSched - nbSchedOk).ToString() + GLOBAL.Langue["W_Sched_param"][GLOBAL.Language]);
                }

            }
            else
            {
                warningsModele.Add(GLOBAL.Langue["W_sched_no_exist"][GLOBAL.Language]);
            }

            return true;

        }

        /// <summary>
        /// Returns a new list with every element whose Id differs from elem's Id; the input list is
        /// not modified, so callers assign the result back.
        /// </summary>
        static List<Element> removeElemFromList(List<Element> list, Element elem)
        {
            List<Element> returnList = new List<Element>();
            foreach (var el in list)
            {
                if (el.Id != elem.Id)
                {
                    returnList.Add(el);
                }
            }
            return returnList;
        }



        /// <summary>
        /// Collects the sheet's text parameters that the user can edit; when two share a name the
        /// first one enumerated is kept.
        /// </summary>
        static Dictionary<string, Parameter> listeParamFeuille()
        {
            var allParamsList = new Dictionary<string, Parameter>();
            foreach (Parameter p in vs.Parameters)
            {
                if (p.Definition.ParameterType == ParameterType.Text
                    && !allParamsList.Keys.Contains(p.Definition.Name)
                    && p.UserModifiable && !p.IsReadOnly)
                {
                    allParamsList.Add(p.Definition.Name, p);
                }
            }
            var newallParamsList = new Dictionary<string, Parameter>();
            // The entries are copied into a new dictionary in ascending name order, so they are
            // inserted sorted by name.
            foreach (var entry in allParamsList.OrderBy(l => l.Key))
            {
                newallParamsList.Add(entry.Key, entry.Value);
            }

            return newallParamsList;
        }

        /// <summary>
        /// Same selection as listeParamFeuille, applied to the main plan's view; returns an empty
        /// dictionary when no plan remains after the location view is removed.
        /// </summary>
        static Dictionary<string, Parameter> listeParamVue()
        {
            var allParamsList = new Dictionary<string, Parameter>();
            if (ListPlans.Count < 1)
            {
                return allParamsList;
            }
            foreach (Parameter p in ((View)documentHote.GetElement(ListPlans.First().ViewId)).Parameters)
            {
                if (p.Definition.ParameterType == ParameterType.Text
                    && !allParamsList.Keys.Contains(p.Definition.Name)
                    && p.UserModifiable && !p.IsReadOnly)
                {
                    allParamsList.Add(p.Definition.Name, p);
                }
            }
            var newallParamsList = new Dictionary<string, Parameter>();
            foreach (var entry in allParamsList.OrderBy(l => l.Key))
            {
                newallParamsList.Add(entry.Key, entry.Value);
            }

            return newallParamsList;
        }

       
    }
}
