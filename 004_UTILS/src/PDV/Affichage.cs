/*
 * Draws a closed loop, a list of loose segments or a set of point markers as detail lines in a
 * Revit view, with optional text notes. Each method follows the same sequence. When labels are
 * requested it picks the text note type with the smallest text size. It then looks for a graphics
 * style whose category is named G_a_Curve. Finally it creates every element inside one transaction
 * committed at the end, so each call is a single undo step.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using UTILS;

namespace PDV
{
    internal class Affichage
    {
        /// <summary>
        /// Draws one detail line per edge of the loop, from vertex i to vertex i+1 and from the
        /// last vertex back to the first. With afficheNumeros each edge gets its start-vertex index
        /// at its midpoint, and a non-empty nomContour is written once at the loop's Centre.
        /// </summary>
        internal static void AfficheBoucle(Document doc, View vue, Boucle boucle, bool afficheNumeros = false, string nomContour = "")
        {
            // Stays null when no labels are requested or the document has no text note type, which
            // turns off every text note below.
            ElementId textNoteTypeId = null;
            //pour affiher les Num
            if (afficheNumeros || nomContour != "")
            {
                FilteredElementCollector collectorTextNoteType = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType));
                if (collectorTextNoteType.Count() > 0)
                {
                    double petit = 1e+12;
                    foreach (Element eie in collectorTextNoteType)
                    {
                        if (eie is TextNoteType tnt)
                        {
                            double d = (eie as TextNoteType).get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble();
                            // The first type found seeds the choice, then only a strictly smaller
                            // TEXT_SIZE replaces it, so with sizes 2.5, 1.8, 1.8 the second type
                            // is kept.
                            if (textNoteTypeId == null || d < petit)
                            {
                                textNoteTypeId = tnt.Id;
                                petit = d;
                            }

                        }
                    }
                }
            }
            ElementId lineStyleCurveId = null;
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);
            filteredElementCollector.OfClass(typeof(GraphicsStyle));

            // When several graphics styles have this category name, the last one found wins; when
            // none matches, the id stays null and the lines keep the default style.
            foreach (GraphicsStyle gs in filteredElementCollector)
            {

                if (gs.GraphicsStyleCategory.Name == "G_a_Curve")
                {

                    lineStyleCurveId = gs.Id;
                }
            }



            using (Transaction tr = new Transaction(doc, "Affiche une curveLoop"))
            {
                tr.Start();
                // nbJ makes the name note appear once, on the first edge that is actually drawn;
                // if every edge is too short, no name is placed.
                bool nbJ = true;
                for (int i = 0; i < boucle.Count(); i++)
                {
                    // Wraps the last index to 0 so the closing edge is drawn: for 4 vertices the
                    // edges are 0-1, 1-2, 2-3 and 3-0.
                    int j = (i == boucle.Count() - 1) ? 0 : i + 1;
                    // Edges shorter than MesDonnees.tolerance are skipped with neither a line nor
                    // a number, so the labels shown can jump, for example from 1 to 3.
                    if ((boucle.listeSommets[i] - boucle.listeSommets[j]).longueur < MesDonnees.tolerance) continue;
                    Line geomLine = Line.CreateBound(boucle.listeSommets[i].ConvertitXYZ(), boucle.listeSommets[j].ConvertitXYZ());
                    // The detail curve belongs to vue only and does not appear in other views.
                    DetailCurve detailCurve = doc.Create.NewDetailCurve(vue, geomLine);
                    if (lineStyleCurveId != null)
                        detailCurve.LineStyle = doc.GetElement(lineStyleCurveId) as GraphicsStyle;

                    // Without a text note type the lines are still drawn, but neither numbers nor
                    // the name are written.
                    if (textNoteTypeId != null)
                    {
                        if (afficheNumeros)
                        {
                            XYZ milieu = ((boucle.listeSommets[i] + boucle.listeSommets[j]) * 0.5).ConvertitXYZ();
                            TextNote texte = TextNote.Create(doc, vue.Id, milieu, i.ToString(), new TextNoteOptions(textNoteTypeId));
                        }
                        if (nomContour != "" && nbJ)
                        {
                            XYZ milieu = boucle.Centre.ConvertitXYZ();
                            TextNote texte = TextNote.Create(doc, vue.Id, milieu, nomContour, new TextNoteOptions(textNoteTypeId));
                            nbJ = false;
                        }
                    }
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Same drawing as the Boucle overload, but each Segment2D is drawn on its own from P0 to
        /// P1 without joining to the next. Each is numbered by its list index, and the name goes at
        /// the mean of the segment midpoints rather than at a loop centre.
        /// </summary>
        internal static void AfficheBoucle(Document doc, View vue, List<Segment2D> boucle, bool afficheNumeros = false, string nomContour = "")
        {
            ElementId textNoteTypeId = null;
            XYZ orig = new XYZ();
            //pour affiher les Num
            if (afficheNumeros || nomContour != "")
            {
                FilteredElementCollector collectorTextNoteType = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType));
                if (collectorTextNoteType.Count() > 0)
                {
                    double petit = 1e+12;
                    foreach (Element eie in collectorTextNoteType)
                    {
                        if (eie is TextNoteType tnt)
                        {
                            double d = (eie as TextNoteType).get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble();
                            if (textNoteTypeId == null || d < petit)
                            {
                                textNoteTypeId = tnt.Id;
                                petit = d;
                            }

                        }
                    }
                }
                // Averages the segment midpoints to place the name: midpoints (0,0) and (4,2) give
                // (2,1). This runs whenever numbers or a name are requested, even if no text type
                // was found.
                int co = 0;
                foreach (Segment2D seg in boucle)
                {
                    orig += seg.Milieu.ConvertitXYZ();
                    co++;
                }
                orig = orig / co;

            }
            ElementId lineStyleCurveId = null;
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);
            filteredElementCollector.OfClass(typeof(GraphicsStyle));

            foreach (GraphicsStyle gs in filteredElementCollector)
            {

                if (gs.GraphicsStyleCategory.Name == "G_a_Curve")
                {

                    lineStyleCurveId = gs.Id;
                }
            }



            using (Transaction tr = new Transaction(doc, "Affiche des Segments"))
            {
                tr.Start();
                bool nbJ = true;
                for (int i = 0; i < boucle.Count(); i++)
                {
                    // Near-zero segments are skipped, leaving a gap in the numbering shown.
                    if ((boucle[i].P0 - boucle[i].P1).longueur < MesDonnees.tolerance) continue;
                    Line geomLine = Line.CreateBound(boucle[i].P0.ConvertitXYZ(), boucle[i].P1.ConvertitXYZ());
                    DetailCurve detailCurve = doc.Create.NewDetailCurve(vue, geomLine);
                    if (lineStyleCurveId != null)
                        detailCurve.LineStyle = doc.GetElement(lineStyleCurveId) as GraphicsStyle;

                    if (textNoteTypeId != null)
                    {
                        if (afficheNumeros)
                        {
                            XYZ milieu = ((boucle[i].P0 + boucle[i].P1) * 0.5).ConvertitXYZ();
                            TextNote texte = TextNote.Create(doc, vue.Id, milieu, i.ToString(), new TextNoteOptions(textNoteTypeId));
                        }
                        if (nomContour != "" && nbJ)
                        {
                            // orig was computed before the transaction under the same condition
                            // that requested labels, so it is already set whenever this runs.
                            TextNote texte = TextNote.Create(doc, vue.Id, orig, nomContour, new TextNoteOptions(textNoteTypeId));
                            nbJ = false;
                        }
                    }
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Marks each point with an X made of two detail lines and, with afficheNumeros, writes the
        /// point's list index at the centre of the X. Points are not filtered by tolerance, so
        /// coincident points give overlapping crosses.
        /// </summary>
        internal static void AffichePoints(Document doc, View vue, List<Coordonnee> liste, bool afficheNumeros = false)
        {
            ElementId textNoteTypeId = null;
            //pour affiher les Num
            if (afficheNumeros)
            {

                FilteredElementCollector collectorTextNoteType = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType));
                if (collectorTextNoteType.Count() > 0)
                {
                    double petit = 1e+12;
                    foreach (Element eie in collectorTextNoteType)
                    {
                        if (eie is TextNoteType tnt)
                        {
                            double d = (eie as TextNoteType).get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble();
                            if (textNoteTypeId == null || d < petit)
                            {
                                textNoteTypeId = tnt.Id;
                                petit = d;
                            }
                        }
                    }
                }

            }
            ElementId lineStyleCurveId = null;
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);
            filteredElementCollector.OfClass(typeof(GraphicsStyle));

            foreach (GraphicsStyle gs in filteredElementCollector)
            {

                if (gs.GraphicsStyleCategory.Name == "G_a_Curve")
                {

                    lineStyleCurveId = gs.Id;
                }
            }
            // Half-extent of the cross along each axis: 20 cm in Revit internal units. Each
            // diagonal therefore spans 40 cm in X and 40 cm in Y, about 56.6 cm long.
            double diag = UnitUtils.ConvertToInternalUnits(20, DisplayUnitType.DUT_CENTIMETERS);


            using (Transaction tr = new Transaction(doc, "Affiche une curveLoop"))
            {
                tr.Start();

                for (int i = 0; i < liste.Count(); i++)
                {
                    Coordonnee cc = liste[i];
                    // For a point at (1,1) the first diagonal runs from (1+diag,1+diag) to
                    // (1-diag,1-diag) and the second from (1+diag,1-diag) to (1-diag,1+diag); both
                    // pass through the point.
                    Segment2D ligne1 = new Segment2D(cc + new Coordonnee(diag, diag), cc + new Coordonnee(-diag, -diag));
                    Segment2D ligne2 = new Segment2D(cc + new Coordonnee(diag, -diag), cc + new Coordonnee(-diag, diag));

                    Line geomLine1 = ligne1.Convertit();
                    Line geomLine2 = ligne2.Convertit();
                    DetailCurve detailCurve1 = doc.Create.NewDetailCurve(vue, geomLine1);
                    DetailCurve detailCurve2 = doc.Create.NewDetailCurve(vue, geomLine2);
                    // Only the first diagonal receives the line style, when the document has it; the
                    // second keeps the default detail line style.
                    if (lineStyleCurveId != null)
                        detailCurve1.LineStyle = doc.GetElement(lineStyleCurveId) as GraphicsStyle;

                    if (textNoteTypeId != null)
                    {
                        // The normalized parameter 0.5 is the midpoint of the first diagonal,
                        // which is the point itself, so the number sits at the crossing.
                        XYZ milieu = geomLine1.Evaluate(0.5, true);
                        TextNote texte = TextNote.Create(doc, vue.Id, milieu, i.ToString(), new TextNoteOptions(textNoteTypeId));
                    }
                }
                tr.Commit();
            }
        }

    }
}
