namespace UTILS
{
    using Autodesk.Revit.DB;
    using PDV;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Ensemble des fonctions liées aux murs, aux séparateurs de pièces et d'espaces, et aux toits
    /// </summary>
    internal static class UTILS_murs
    {
        /// <summary>
        /// Crée une liste des murs du document lié
        /// </summary>
        /// <param name="documentLie">Document aux murs de qui s'intéresse l'algorithme</param>
        /// <returns>Liste des ID de murs dans le document documentLie</returns>
        internal static List<ElementId> CreationListeMurs(Document documentLie)
        {
            List<ElementId> MurList = new List<ElementId>();

            FilteredElementCollector wallCollector = new FilteredElementCollector(documentLie).OfClass(typeof(Wall));
            foreach (Element e in wallCollector)
            {
                Wall w = e as Wall;
                if (null != w)
                {
                    // Curtain walls are excluded by matching the family name in either language,
                    // whatever its case.
                    if (w.WallType.FamilyName.ToUpper().Contains("RIDEAU") || w.WallType.FamilyName.ToUpper().Contains("CURTAIN"))
                    {
                        continue;
                    }

                    MurList.Add(e.Id);
                }
            }

            return MurList;
        }

        /// <summary>
        /// Crée une liste des murs du document lié, aux épaisseurs suffisante pour être considérées comme contour (selon
        /// valeur extérieur de l'interface)
        /// </summary>
        /// <param name="documentLie">Document aux murs de qui s'intéresse l'algorithme</param>
        /// <param name="afficheMessage">Afficher un message ou non</param>
        /// <returns>Liste des ID de murs dans le document documentLie dont une couche a une épaisseur supérieure à celle du mur considéré comme extérieur sur l'interface</returns>
        internal static List<ElementId> CreationListeMursContour(Document documentLie, bool afficheMessage = false)
        {
            List<ElementId> MurList = new List<ElementId>();

            FilteredElementCollector wallCollector = new FilteredElementCollector(documentLie).OfClass(typeof(Wall));

            string messageDebug = "\t\t\t Vérification de CréationListeMursContour";
            messageDebug += string.Format("\t\t\t collecteur de murs avec {0} murs", wallCollector.Count());

            // The wall index only advances for walls with a layered structure, so log numbers do
            // not follow the collector order.
            int i = 0;
            foreach (Element e in wallCollector)
            {
                messageDebug += "\r\n\t\t\t Mur n°" + i.ToString() + "";
                Wall w = e as Wall;
                if (null != w)
                {
                    CompoundStructure structure = w.WallType.GetCompoundStructure();
                    // Walls without a compound structure never qualify as outline walls.
                    if (structure != null && structure.LayerCount >= 1)
                    {
                        int numCouche = 0;
                        foreach (CompoundStructureLayer couche in structure.GetLayers())
                        {
                            messageDebug += string.Format(" - layer n°{0}, epaisseur {1} à comparer à {2}", numCouche, couche.Width, UnitUtils.ConvertToInternalUnits(PDV.DATA_Interface.adv_mur_ep, DisplayUnitType.DUT_CENTIMETERS));
                            // The threshold is entered in centimetres and converted to feet; for
                            // example 20 cm gives about 0.656 ft. A wall qualifies when any single
                            // layer is strictly thicker, not the total thickness.
                            if (couche.Width > UnitUtils.ConvertToInternalUnits(PDV.DATA_Interface.adv_mur_ep, DisplayUnitType.DUT_CENTIMETERS))
                            {
                                MurList.Add(w.Id);
                                // One qualifying layer is enough, so the wall is added once and
                                // the remaining layers are not checked.
                                break;
                            }
                            numCouche++;
                        }
                        i++;
                    }
                }
            }

            if (afficheMessage)
            {
                // The message is always built, even when not written out.
                GestionnaireStreamWriter.EcritStreamWriter(messageDebug);
            }

            return MurList;
        }

        /// <summary>
        /// Recense les Line des modèles de lignes assignés au séparateurs de pièces
        /// </summary>
        /// <param name="documentLie">Document aux modèles de pièces de qui s'intéresse l'algorithme</param>
        /// <returns>Liste des ID des Line des modèles de lignes assignés au séparateurs de pièces</returns>
        internal static List<ElementId> CreationListeSeparateursPieces(Document documentLie)
        {
            List<ElementId> RoomSeparationList = new List<ElementId>();
            FilteredElementCollector collector = new FilteredElementCollector(documentLie).OfClass(typeof(CurveElement));
            // Only room separation lines pass; space separation lines are collected by the next
            // method.
            CurveElementFilter filterRoomSeparation = new CurveElementFilter(CurveElementType.RoomSeparation);
            var listRoomSeparation = collector.WherePasses(filterRoomSeparation).ToList();
            foreach (Element e in listRoomSeparation)
            {
                RoomSeparationList.Add(e.Id);
            }
            return RoomSeparationList;
        }

        /// <summary>
        /// Recense les Line des modèles de lignes assignés au séparateurs d'Espaces
        /// </summary>
        /// <param name="documentLie">Document aux modèles d'espaces de qui s'intéresse l'algorithme</param>
        /// <returns>Liste des ID des Line des modèles de lignes assignés au séparateurs d'espaces</returns>
        internal static List<ElementId> CreationListeSeparateursEspaces(Document documentLie)
        {
            List<ElementId> SpaceSeparationList = new List<ElementId>();
            FilteredElementCollector collector = new FilteredElementCollector(documentLie).OfClass(typeof(CurveElement));
            CurveElementFilter filterSpaceSeparationLines = new CurveElementFilter(CurveElementType.SpaceSeparation);
            var listSpaceSeparation = collector.WherePasses(filterSpaceSeparationLines).ToList();
            foreach (Element e in listSpaceSeparation)
            {
                SpaceSeparationList.Add(e.Id);
            }
            return SpaceSeparationList;
        }

        /// <summary>
        /// Recense les ID des Toits du document
        /// </summary>
        /// <param name="documentLie">Document aux toits de qui s'intéresse l'algorithme</param>
        /// <returns>Liste des ID des toits du document documentLie</returns>
        internal static List<ElementId> CreationListeToits(Document documentLie)
        {
            // Roofs are gathered three ways and merged without duplicates, so roof elements found
            // by class but not by category are also caught.
            FilteredElementCollector roofcollector = new FilteredElementCollector(documentLie)
                .OfCategory(BuiltInCategory.OST_Roofs);

            List<ElementId> IDSroofList = new List<ElementId>();
            foreach (Element e in roofcollector)
            {
                IDSroofList.Add(e.Id);
            }

            foreach (Element c in new FilteredElementCollector(documentLie).OfClass(typeof(RoofBase)))
            {
                // List lookup is linear, which makes the merge quadratic in the number of roofs.
                if (!IDSroofList.Contains(c.Id))
                {
                    IDSroofList.Add(c.Id);
                }
            }

            foreach (Element c in new FilteredElementCollector(documentLie).OfClass(typeof(FootPrintRoof)))
            {
                if (!IDSroofList.Contains(c.Id))
                {
                    IDSroofList.Add(c.Id);
                }
            }

            return IDSroofList;
        }
    }
}
