using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using UTILS;

namespace PDV
{
    // =================================================================================
    static class Cotateur
    {
        #region COTATION_DIMENSIONS

        // Séquence (à partir d'un élément linké) :
        //                 1 - cherche les pièces contenues dans l'appartement
        //                 2 - cherche le contour de l'appartement issu du calque des gaines
        //                 3 - génère les traces de cotation
        // ----------------------------------------------------------------------------------
        internal static bool fillRoomParameters = false;
        internal static void coteTaVue(RevitLinkInstance rli, View view, ElementId lvlId, string appartement, SortedDictionary<int, Curve> contourAppart)
        {
            Document docArchi = GLOBAL.docSource;

            // A null link means the host document is dimensioned with an identity transform; an
            // unloaded link gives no document and the method returns before anything is cleared.
            Document doc; if (rli == null) { doc = GLOBAL.docSource; MesDonnees.tf = Transform.Identity; }
            else { doc = rli.GetLinkDocument(); MesDonnees.tf = rli.GetTotalTransform(); if (doc == null) { return; } }

            GestionnaireStreamWriter.EcritStreamWriter("  Gestion du document : " + doc.PathName);

            // Traces pour le dessin
            // 0. Quel paramètre de pièce a-t-on à modifier ?
            fillRoomParameters = false;
            if (DATA_Interface.pgd)
            {
                MesDonnees.parametreLongueurPiece = null;
                MesDonnees.parametreLargeurPiece = null;
                try
                {
                    // Only the first room of the host document is read for the two parameter
                    // definitions; with no rooms First throws and the empty catch leaves both
                    // definitions null.
                    foreach (Parameter p in new FilteredElementCollector(GLOBAL.docSource).OfCategory(DATA_Interface.roomCat).Cast<SpatialElement>().ToList().First().Parameters)
                    {
                        if (p.Definition.Name == DATA_Interface.paramDim_X) { MesDonnees.parametreLongueurPiece = p.Definition; }
                        if (p.Definition.Name == DATA_Interface.paramDim_Y) { MesDonnees.parametreLargeurPiece = p.Definition; }
                    }
                    // The flag, cleared above on each call, is set only when both are found.
                    if (!(MesDonnees.parametreLongueurPiece == null) && !(MesDonnees.parametreLargeurPiece == null)) { fillRoomParameters = true; }
                }
                catch { }
            }

            // 1. Recherche de toutes les pièces dans l'appartement et à ce niveau
            List<ElementId> idsRooms = GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][appartement][lvlId];

            // 2. Recherche des points supérieur gauche et inférieur droit de l'appartement
            // remarque : on travaille avec la BoundingBoxXYZ de l'appartement
            // ceci permet de s'affranchir de comparaisons coordonnées par coordonnées
            XYZ p0 = null;
            XYZ p1 = null;
            // Only the start point of each curve is read; this covers every vertex only while the
            // contour is a closed chain. An empty contour leaves p0 null and the lines below
            // throw.
            foreach (int i in contourAppart.Keys)
            {
                XYZ currentXYZ = contourAppart[i].GetEndPoint(0);
                // The first point seeds both corners, so p0 ends as (min X, min Y) and p1 as (max
                // X, max Y), keeping the first point's Z.
                if (p0 == null) p0 = currentXYZ;
                if (p1 == null) p1 = currentXYZ;
                if (currentXYZ.X < p0.X) p0 = new XYZ(currentXYZ.X, p0.Y, p0.Z);
                if (currentXYZ.Y < p0.Y) p0 = new XYZ(p0.X, currentXYZ.Y, p0.Z);
                if (currentXYZ.X > p1.X) p1 = new XYZ(currentXYZ.X, p1.Y, p1.Z);
                if (currentXYZ.Y > p1.Y) p1 = new XYZ(p1.X, currentXYZ.Y, p1.Z);
            }

            // 5. Trace les Lines
            XYZ pA = new XYZ(p0.X, p1.Y, p0.Z);
            // pA and pB are the other two corners; for p0 (0,0) and p1 (10,5), pA is (0,5) and pB
            // is (10,0).
            XYZ pB = new XYZ(p1.X, p0.Y, p0.Z);
            // Order is bottom, right, top, left; a zero width or height makes a degenerate line
            // and CreateBound throws.
            List<Line> lsLignes = new List<Line>
            {
                Line.CreateBound(p0, pB), // bas
                Line.CreateBound(pB, p1), // droite
                Line.CreateBound(p1, pA), // haut
                Line.CreateBound(pA, p0) // gauche
            };

            // Existing room dimensions are cleared even when no room passes the area filter.
            CotationPieces.CleanCotationPiece(view);
            foreach (ElementId idRoom in idsRooms)
            {
                // Rooms under 0.2 m² are skipped; the area is converted to internal units first,
                // so the threshold stays in square metres whatever the model units.
                if (doc.GetElement(idRoom) is SpatialElement loc && !(loc.Area < UnitUtils.ConvertToInternalUnits(0.20, DisplayUnitType.DUT_SQUARE_METERS)))
                {
                    // 3. On trace cette pièce
                    CotationPieces.TraceCotationsPiece(view, doc, idRoom, lsLignes);
                }
            }
        }
        internal static void coteTaVue(RevitLinkInstance rli, View view, ElementId lvlId, string appartement, Boucle contourAppart)
        {
            Document docArchi = GLOBAL.docSource;

            // Same document choice as the other overload: a null link uses the host, an unloaded
            // link returns early.
            Document doc; if (rli == null) { doc = GLOBAL.docSource; MesDonnees.tf = Transform.Identity; }
            else { doc = rli.GetLinkDocument(); MesDonnees.tf = rli.GetTotalTransform(); if (doc == null) { return; } }

            GestionnaireStreamWriter.EcritStreamWriter("  Gestion du document : " + doc.PathName);

            // Traces pour le dessin
            // 0. Quel paramètre de pièce a-t-on à modifier ?
            fillRoomParameters = false;
            if (DATA_Interface.pgd)
            {
                MesDonnees.parametreLongueurPiece = null;
                MesDonnees.parametreLargeurPiece = null;
                try
                {
                    foreach (Parameter p in new FilteredElementCollector(GLOBAL.docSource).OfCategory(DATA_Interface.roomCat).Cast<SpatialElement>().ToList().First().Parameters)
                    {
                        if (p.Definition.Name == DATA_Interface.paramDim_X) { MesDonnees.parametreLongueurPiece = p.Definition; }
                        if (p.Definition.Name == DATA_Interface.paramDim_Y) { MesDonnees.parametreLargeurPiece = p.Definition; }
                    }
                    if (!(MesDonnees.parametreLongueurPiece == null) && !(MesDonnees.parametreLargeurPiece == null)) { fillRoomParameters = true; }
                }
                catch { }
            }

            // 1. Recherche de toutes les pièces dans l'appartement et à ce niveau
            List<ElementId> idsRooms = GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][appartement][lvlId];

            // 2. Recherche des points supérieur gauche et inférieur droit de l'appartement
            // remarque : on travaille avec la BoundingBoxXYZ de l'appartement
            // ceci permet de s'affranchir de comparaisons coordonnées par coordonnées
            Coordonnee p0 = null;
            Coordonnee p1 = null;
            // An empty vertex list leaves p0 null and the conversion below throws.
            foreach (Coordonnee currentXYZ in contourAppart.listeSommets)
            {
                if (p0 == null) p0 = currentXYZ;
                if (p1 == null) p1 = currentXYZ;
                if (currentXYZ.X < p0.X) p0 = new Coordonnee(currentXYZ.X, p0.Y);
                if (currentXYZ.Y < p0.Y) p0 = new Coordonnee(p0.X, currentXYZ.Y);
                if (currentXYZ.X > p1.X) p1 = new Coordonnee(currentXYZ.X, p1.Y);
                if (currentXYZ.Y > p1.Y) p1 = new Coordonnee(p1.X, currentXYZ.Y);
            }

            // 5. Trace les Lines
            XYZ p0XYZ = p0.ConvertitXYZ(0d);
            XYZ p1XYZ = p1.ConvertitXYZ(0d);
            // The corner Z is MesDonnees.z while p0XYZ and p1XYZ are built with 0, so the two
            // pairs share a plane only when that value is zero.
            XYZ pA = new XYZ(p0.X, p1.Y, MesDonnees.z);
            XYZ pB = new XYZ(p1.X, p0.Y, MesDonnees.z);
            List<Line> lsLignes = new List<Line>
            {
                Line.CreateBound(p0XYZ, pB), // bas
                Line.CreateBound(pB, p1XYZ), // droite
                Line.CreateBound(p1XYZ, pA), // haut
                Line.CreateBound(pA, p0XYZ) // gauche
            };

            CotationPieces.CleanCotationPiece(view);
            foreach (ElementId idRoom in idsRooms)
            {
                // Same 0.2 m² threshold as the other overload, compared in internal units.
                if (doc.GetElement(idRoom) is SpatialElement loc && !(loc.Area < UnitUtils.ConvertToInternalUnits(0.20, DisplayUnitType.DUT_SQUARE_METERS)))
                {
                    // 3. On trace cette pièce
                    CotationPieces.TraceCotationsPiece(view, doc, idRoom, lsLignes);
                }
            }
        }

        #endregion
    }
}
