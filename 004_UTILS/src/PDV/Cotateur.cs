/*
 * Places room dimensions in a view for one apartment on one level, taking the rooms from the host
 * document or from a linked one. Both coteTaVue overloads follow the same steps. They choose the
 * document and set the shared transform in UTILS.MesDonnees.tf, and look up the room-size
 * parameter definitions when DATA_Interface.pgd is set. They then compute an axis-aligned
 * rectangle around the apartment outline, clear the view with CotationPieces.CleanCotationPiece
 * and call CotationPieces.TraceCotationsPiece for each large enough room. They differ only in the
 * outline type: numbered curves or a Boucle of vertices.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace PDV
{
    static class Cotateur
    {
        /// <summary>
        /// Static; each call sets it again, true only when both parameters are found.
        /// </summary>
        internal static bool fillRoomParameters = false;
        internal static void coteTaVue(RevitLinkInstance rli, View view, ElementId lvlId, string appartement, SortedDictionary<int, Curve> contourAppart)
        {
            Document doc = null;
            // With no link instance, the host document is used with an identity transform.
            // Otherwise the link's total transform is stored for the code called afterwards, and a
            // link whose document is unavailable ends the call before the view is touched.
            if (rli == null)
            {
                doc = UTILS.GLOBAL.docSource;
                UTILS.MesDonnees.tf = Transform.Identity;
            }
            else
            {
                doc = rli.GetLinkDocument();
                UTILS.MesDonnees.tf = rli.GetTotalTransform();
                if (doc == null)
                    return;
            }
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("  Gestion du document : " + doc.PathName);

            #region maj paramètres room

            fillRoomParameters = false;
            if (DATA_Interface.pgd)
            {
                // Both definitions are cleared first so that only names matched during this call
                // count.
                UTILS.MesDonnees.parametreLongueurPiece = null;
                UTILS.MesDonnees.parametreLargeurPiece = null;

                try
                {
                    // The definitions come from the first room of the host document, even when the
                    // rooms being dimensioned come from a link. If the host has no room, First
                    // throws and the empty catch leaves fillRoomParameters false.
                    SpatialElement pe = new FilteredElementCollector(UTILS.GLOBAL.docSource)
                      .OfCategory(DATA_Interface.roomCat)
                      .Cast<SpatialElement>().ToList().First();
                    foreach (Parameter pm in pe.Parameters)
                    {
                        if (pm.Definition.Name == DATA_Interface.paramDim_X)
                        {
                            UTILS.MesDonnees.parametreLongueurPiece = pm.Definition;
                        }
                        if (pm.Definition.Name == DATA_Interface.paramDim_Y)
                        {
                            UTILS.MesDonnees.parametreLargeurPiece = pm.Definition;
                        }
                    }
                    if (UTILS.MesDonnees.parametreLongueurPiece != null && UTILS.MesDonnees.parametreLargeurPiece != null)
                    {
                        fillRoomParameters = true;
                    }
                }
                catch
                {
                }
            }
            #endregion
            // Room ids are grouped by document path, then apartment name, then level id. A missing
            // key at any level throws from the dictionary indexer.
            List<ElementId> idPieces = UTILS.GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][appartement][lvlId];
            XYZ pointMini = null;
            XYZ pointMaxi = null;
            // Only the start point of each curve is used, so the box spans the outline's vertices.
            // For example, starts (0,0), (4,0), (4,3), (0,3) give pointMini (0,0) and pointMaxi
            // (4,3).
            foreach (var num in contourAppart.Keys)
            {
                XYZ pn = contourAppart[num].GetEndPoint(0);
                if (pointMini == null) pointMini = pn;
                if (pointMaxi == null) pointMaxi = pn;
                if (pn.X < pointMini.X) pointMini = new XYZ(pn.X, pointMini.Y, pointMini.Z);
                if (pn.Y < pointMini.Y) pointMini = new XYZ(pointMini.X, pn.Y, pointMini.Z);
                if (pn.X > pointMaxi.X) pointMaxi = new XYZ(pn.X, pointMaxi.Y, pointMaxi.Z);
                if (pn.Y > pointMaxi.Y) pointMaxi = new XYZ(pointMaxi.X, pn.Y, pointMaxi.Z);
            }

            // The other two corners complete the rectangle, all at pointMini's Z. The four lines
            // run mini, p2, maxi, p1 and back to mini, counterclockwise in plan.
            XYZ p1 = new XYZ(pointMini.X, pointMaxi.Y, pointMini.Z);
            XYZ p2 = new XYZ(pointMaxi.X, pointMini.Y, pointMini.Z);
            List<Line> miniBox = new List<Line>() {
                Line.CreateBound(pointMini, p2),
                Line.CreateBound(p2, pointMaxi),
                Line.CreateBound(pointMaxi, p1),
                Line.CreateBound(p1, pointMini) };

            // The view is cleaned once, before the loop that draws each room.
            CotationPieces.CleanCotationPiece(view);
            foreach (ElementId id in idPieces)
            {
                SpatialElement pm = doc.GetElement(id) as SpatialElement;

                // Elements that are not spatial elements are skipped. So are rooms smaller than
                // 0.2 m², which is about 2.15 square feet in Revit internal units.
                if (pm == null || pm.Area < UnitUtils.ConvertToInternalUnits(0.2, DisplayUnitType.DUT_SQUARE_METERS)) continue;

                CotationPieces.TraceCotationsPiece(view, doc, id, miniBox);
            }
        }

        internal static void coteTaVue(RevitLinkInstance rli, View view, ElementId lvlId, string appartement, Boucle contourAppart)
        {
            Document docTraite = null;
            if (rli != null)
            {
                docTraite = rli.GetLinkDocument();
                UTILS.MesDonnees.tf = rli.GetTotalTransform();
                if (docTraite == null)
                    return;
            }
            else
            {
                docTraite = UTILS.GLOBAL.docSource;
                UTILS.MesDonnees.tf = Transform.Identity;
            }
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("  Gestion du document : " + docTraite.PathName);

            #region maj paramètres room

            fillRoomParameters = false;
            if (DATA_Interface.pgd)
            {
                UTILS.MesDonnees.parametreLongueurPiece = null;
                UTILS.MesDonnees.parametreLargeurPiece = null;

                try
                {
                    SpatialElement premiere = new FilteredElementCollector(UTILS.GLOBAL.docSource)
                      .OfCategory(DATA_Interface.roomCat)
                      .Cast<SpatialElement>().ToList().First();
                    foreach (Parameter param in premiere.Parameters)
                    {
                        string nomParam = param.Definition.Name;
                        if (nomParam == DATA_Interface.paramDim_X)
                            UTILS.MesDonnees.parametreLongueurPiece = param.Definition;
                        if (nomParam == DATA_Interface.paramDim_Y)
                            UTILS.MesDonnees.parametreLargeurPiece = param.Definition;
                    }
                    if (UTILS.MesDonnees.parametreLongueurPiece != null && UTILS.MesDonnees.parametreLargeurPiece != null)
                        fillRoomParameters = true;
                }
                catch
                {
                }
            }
            #endregion
            List<ElementId> listeIds = UTILS.GLOBAL.listeAppartementsDocsNiveaux[docTraite.PathName][appartement][lvlId];
            Coordonnee coinMini = null;
            Coordonnee coinMaxi = null;
            // The same min/max scan as the curve overload, here over Coordonnee vertices. It
            // builds new corners instead of changing the shared vertex objects.
            foreach (Coordonnee sommet in contourAppart.listeSommets)
            {
                if (coinMini == null) coinMini = sommet;
                if (coinMaxi == null) coinMaxi = sommet;
                if (sommet.X < coinMini.X) coinMini = new Coordonnee(sommet.X, coinMini.Y);
                if (sommet.Y < coinMini.Y) coinMini = new Coordonnee(coinMini.X, sommet.Y);
                if (sommet.X > coinMaxi.X) coinMaxi = new Coordonnee(sommet.X, coinMaxi.Y);
                if (sommet.Y > coinMaxi.Y) coinMaxi = new Coordonnee(coinMaxi.X, sommet.Y);
            }

            XYZ bas = coinMini.ConvertitXYZ(0d);
            XYZ haut = coinMaxi.ConvertitXYZ(0d);
            XYZ hautGauche = new XYZ(coinMini.X, coinMaxi.Y, UTILS.MesDonnees.z);
            XYZ basDroite = new XYZ(coinMaxi.X, coinMini.Y, UTILS.MesDonnees.z);
            // The frame runs bas, basDroite, haut, hautGauche and back to bas, the same corner
            // order as miniBox in the other overload.
            List<Line> cadre = new List<Line>() {
                Line.CreateBound(bas, basDroite),
                Line.CreateBound(basDroite, haut),
                Line.CreateBound(haut, hautGauche),
                Line.CreateBound(hautGauche, bas) };

            CotationPieces.CleanCotationPiece(view);
            foreach (ElementId idPiece in listeIds)
            {
                SpatialElement piece = docTraite.GetElement(idPiece) as SpatialElement;
                // Uses the same 0.2 m² threshold and null test as the other overload. Only rooms
                // that pass are dimensioned.
                bool tropPetite = piece == null || piece.Area < UnitUtils.ConvertToInternalUnits(0.2, DisplayUnitType.DUT_SQUARE_METERS);
                if (!tropPetite)
                    CotationPieces.TraceCotationsPiece(view, docTraite, idPiece, cadre);
            }
        }
    }
}
