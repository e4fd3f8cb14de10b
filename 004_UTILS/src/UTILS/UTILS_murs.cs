/*
 * Builds lists of element ids from a document: walls without curtain families, walls with a layer
 * thicker than a set value, room or space separation lines, and roofs. Each method runs its own
 * collectors over the given document and returns a new list, with no state shared between them.
 * Only CreationListeMursContour reads a setting, DATA_Interface.adv_mur_ep, and it can write a
 * trace through GestionnaireStreamWriter.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using PDV;

namespace UTILS
{

    internal static class UTILS_murs
    {

        /// <summary>
        /// Returns every wall except those whose family name contains "rideau" or "curtain", in
        /// any case, so "Curtain Wall" is excluded too.
        /// </summary>
        internal static List<ElementId> CreationListeMurs(Document documentLie)
        {
            List<ElementId> mursIds = new List<ElementId>();
            FilteredElementCollector wallsFilter = new FilteredElementCollector(documentLie).OfClass(typeof(Wall));
            foreach (Element e in wallsFilter)
            {
                Wall wall = e as Wall;
                if (wall != null && !wall.WallType.FamilyName.ToUpper().Contains("RIDEAU") && !wall.WallType.FamilyName.ToUpper().Contains("CURTAIN")) mursIds.Add(e.Id);
            }

            return mursIds;
        }

        /// <summary>
        /// Keeps a wall when any layer of its type's compound structure is wider than
        /// DATA_Interface.adv_mur_ep centimetres. Walls whose type has no compound structure, or no
        /// layer, are left out.
        /// </summary>
        internal static List<ElementId> CreationListeMursContour(Document documentLie, bool afficheMessage = false)
        {
            List<ElementId> mursIds = new List<ElementId>();
            FilteredElementCollector wallsFilter = new FilteredElementCollector(documentLie).OfClass(typeof(Wall));
            string message = "\t\t\t Vérification de CréationListeMursContour";
            message += $"\t\t\t collecteur de murs avec {wallsFilter.Count()} murs";
            int counter = 0;
            foreach (Element e in wallsFilter)
            {
                // counter and layerCount only number the trace; counter does not advance for walls
                // skipped by the two continue statements.
                message = message + $"\r\n\t\t\t Mur n°{counter.ToString()}";
                Wall wall = e as Wall;
                if (wall == null) continue;
                CompoundStructure cs = wall.WallType.GetCompoundStructure();
                if (cs == null || cs.LayerCount < 1) continue;
                int layerCount = 0;
                foreach (CompoundStructureLayer csl in cs.GetLayers())
                {

                    message += $" - layer n°{layerCount}, epaisseur {csl.Width} à comparer à {UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_mur_ep, DisplayUnitType.DUT_CENTIMETERS)}";
                    // Layer width is in Revit internal units (feet), so the threshold is converted
                    // from centimetres first; e.g. 20 cm becomes about 0.656 ft, and a 25 cm layer
                    // (about 0.820 ft) qualifies the wall. The break stops at the first qualifying
                    // layer, so each wall is added at most once.
                    if (csl.Width > UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_mur_ep, DisplayUnitType.DUT_CENTIMETERS))
                    {
                        mursIds.Add(e.Id);
                        break;
                    }

                    ++layerCount;
                }

                ++counter;
            }

            if (afficheMessage) GestionnaireStreamWriter.EcritStreamWriter(message);
            return mursIds;
        }


        /// <summary>
        /// Collects room separation lines only.
        /// </summary>
        internal static List<ElementId> CreationListeSeparateursPieces(Document documentLie)
        {
            List<ElementId> separateursIds = new List<ElementId>();
            FilteredElementCollector curvesFilter = new FilteredElementCollector(documentLie).OfClass(typeof(CurveElement));
            CurveElementFilter pieceSeparatorFilter = new CurveElementFilter(CurveElementType.RoomSeparation);
            List<Element> curves = curvesFilter.WherePasses(pieceSeparatorFilter).ToList<Element>();
            foreach (Element e in curves) separateursIds.Add(e.Id);

            return separateursIds;
        }

        /// <summary>
        /// Works like the room version but keeps space separation lines instead.
        /// </summary>
        internal static List<ElementId> CreationListeSeparateursEspaces(Document documentLie)
        {
            List<ElementId> separateursIds = new List<ElementId>();
            FilteredElementCollector curvesFilter = new FilteredElementCollector(documentLie).OfClass(typeof(CurveElement));
            CurveElementFilter pieceSeparatorFilter = new CurveElementFilter(CurveElementType.SpaceSeparation);
            List<Element> curves = curvesFilter.WherePasses(pieceSeparatorFilter).ToList<Element>();
            foreach (Element e in curves) separateursIds.Add(e.Id);

            return separateursIds;
        }

        /// <summary>
        /// Merges three collectors: the roof category, the RoofBase class and the FootPrintRoof
        /// class. Ids already present are skipped, so each roof appears once, with the category
        /// results first.
        /// </summary>
        internal static List<ElementId> CreationListeToits(Document documentLie)
        {
            FilteredElementCollector roofFilter = new FilteredElementCollector(documentLie).OfCategory(BuiltInCategory.OST_Roofs);
            List<ElementId> revitRoofIds = new List<ElementId>();
            foreach (Element e in roofFilter) revitRoofIds.Add(e.Id);

            roofFilter = new FilteredElementCollector(documentLie).OfClass(typeof(RoofBase));
            foreach (Element e in roofFilter) if (!revitRoofIds.Contains(e.Id)) revitRoofIds.Add(e.Id);

            roofFilter = new FilteredElementCollector(documentLie).OfClass(typeof(FootPrintRoof));
            foreach (Element e in roofFilter) if (!revitRoofIds.Contains(e.Id)) revitRoofIds.Add(e.Id);
            return revitRoofIds;
        }
    }
    

}
