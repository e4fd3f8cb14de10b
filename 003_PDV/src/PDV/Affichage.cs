using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace PDV
{
    /// <summary>
    /// These methods draw detail lines and text in a view so results can be checked visually. Each
    /// one opens its own transaction, so none can be called while another transaction is open on
    /// the document.
    /// </summary>
    class Affichage
    {
        /// <summary>
        /// Méthode permettant d'afficher la boucle à l'écran pour verif de quelques opérations
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="vue"></param>
        /// <param name="boucle"></param>
        /// <param name="afficheNumeros">Donne les numéros des côtés dans le sens du parcours de la boucle (Faux par défaut)</param>
        /// <param name="nomContour">donne un nom au contour (vide par défaut)</param>
        internal static void AfficheBoucle(Document doc, View vue, Boucle boucle, bool afficheNumeros = false, string nomContour = "")
        {
            //Calcul du type d'affichage texte, s'il y en a un
            ElementId id = null;
            // A text type is searched for only when labels are requested. The type with the
            // smallest TEXT_SIZE is chosen; if none exists, id stays null and no labels are drawn.
            if (afficheNumeros || nomContour != "")
            {
                //on cherche un type de texte dans le projet
                FilteredElementCollector fec2 = new FilteredElementCollector(doc)
                                                    .OfClass(typeof(TextNoteType));
                //on determine lequel proposé on prend le plus petit
                if (fec2.Count() > 0)
                {
                    double taiMem = 1E12;
                    foreach (Element typeTexte in fec2)
                    {
                        TextNoteType typeTex = typeTexte as TextNoteType;
                        double tai = typeTex.get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble();
                        // The id == null test makes the first type found the starting candidate.
                        if (id == null || tai < taiMem)
                        {
                            id = typeTex.Id;
                            taiMem = tai;
                        }
                    }
                }
            }
            // If an exception occurs before Commit, disposing the transaction rolls back what was
            // drawn.
            using (Transaction tr = new Transaction(doc, "Affiche une curveLoop"))
            {
                tr.Start();
                bool premierPassage = false;
                for (int i = 0; i < boucle.Count(); i++)
                {
                    int sSuiv = i == boucle.Count() - 1 ? 0 : i + 1;
                    // Sides shorter than the tolerance are skipped because CreateBound rejects
                    // them, while the labels keep the original index i.
                    if ((boucle.listeSommets[i] - boucle.listeSommets[sSuiv]).longueur < UTILS.MesDonnees.tolerance) { continue; }
                    //exportation sur la vue
                    Line ligne = Line.CreateBound(boucle.listeSommets[i].ConvertitXYZ(),
                        boucle.listeSommets[sSuiv].ConvertitXYZ());
                    DetailCurve maLigne = doc.Create.NewDetailCurve(vue, ligne);
                    GraphicsStyle gs = (maLigne.LineStyle as GraphicsStyle);
                    // The colour is set on the line style's category, so it changes every line of
                    // that style in the document, not only this one.
                    gs.GraphicsStyleCategory.LineColor = new Autodesk.Revit.DB.Color(0, 255, 0);

                    //affichage des indices du contour
                    if (id!=null)
                    {
                        if (afficheNumeros)
                        {
                            XYZ milieu = ((boucle.listeSommets[i] + boucle.listeSommets[sSuiv]) * 0.5).ConvertitXYZ();
                            TextNote.Create(doc, vue.Id, milieu, i.ToString(), new TextNoteOptions(id));
                        }
                        //affichage du nom du contour si pas affiché dans le premier passage
                        if (nomContour != "" && !premierPassage)
                        {
                            // The name is placed once, at the area centroid, when the first side
                            // is drawn.
                            XYZ milieu = boucle.Centre.ConvertitXYZ();
                            TextNote.Create(doc, vue.Id, milieu, nomContour, new TextNoteOptions(id));
                            premierPassage = true;
                        }
                    }
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Messode qui affiche le contour de la boucle à l'écran (version boucle sous forme de liste de côtés List<Segment2D>)
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="vue"></param>
        /// <param name="boucle"></param>
        /// <param name="afficheNumeros">Donne les numéros des côtés dans le sens du parcours de la boucle (Faux par défaut)</param>
        /// <param name="nomContour">donne un nom au contour (vide par défaut)</param>
        internal static void AfficheBoucle(Document doc, View vue, List<Segment2D> boucle, bool afficheNumeros = false, string nomContour = "")
        {
            //Calcul du type d'affichage texte, s'il y en a un
            ElementId id = null;
            XYZ milieuBoucle = new XYZ();
            if (afficheNumeros || nomContour != "")
            {
                //on cherche un type de texte dans le projet
                FilteredElementCollector fec2 = new FilteredElementCollector(doc)
                                                    .OfClass(typeof(TextNoteType));
                //on determine lequel proposé on prend le plus petit
                if (fec2.Count() > 0)
                {
                    double taiMem = 1E12;
                    foreach (Element typeTexte in fec2)
                    {
                        TextNoteType typeTex = typeTexte as TextNoteType;
                        double tai = typeTex.get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble();
                        if (id == null || tai < taiMem)
                        {
                            id = typeTex.Id;
                            taiMem = tai;
                        }
                    }
                }
                //on cherche le milieu de la boucle pour l'affichage éventuel du nom du contour
                int cptNbSeg = 0;
                // This label position is the mean of the side midpoints, not the area centroid.
                foreach (Segment2D seg in boucle) { milieuBoucle += seg.Milieu.ConvertitXYZ(); cptNbSeg++; }
                milieuBoucle = milieuBoucle / cptNbSeg;
            }
            using (Transaction tr = new Transaction(doc, "Affiche une curveLoop"))
            {
                tr.Start();
                bool premierPassage = false;
                for (int i = 0; i < boucle.Count(); i++)
                {
                    // Degenerate sides are skipped for the same reason as in the vertex-list
                    // version.
                    if ((boucle[i].P0 - boucle[i].P1).longueur < UTILS.MesDonnees.tolerance) { continue; }
                    //exportation sur la vue
                    Line ligne = Line.CreateBound(boucle[i].P0.ConvertitXYZ(), boucle[i].P1.ConvertitXYZ());
                    DetailCurve maLigne = doc.Create.NewDetailCurve(vue, ligne);
                    GraphicsStyle gs = (maLigne.LineStyle as GraphicsStyle);
                    gs.GraphicsStyleCategory.LineColor = new Autodesk.Revit.DB.Color(0, 255, 0);

                    //affichage des indices du contour
                    if (id != null)
                    {
                        if (afficheNumeros)
                        {
                            Autodesk.Revit.DB.XYZ milieuSeg = ((boucle[i].P0 + boucle[i].P1) * 0.5).ConvertitXYZ();
                            TextNote.Create(doc, vue.Id, milieuSeg, i.ToString(), new TextNoteOptions(id));
                        }
                        //affichage du nom du contour si pas affiché dans le premier passage
                        if (nomContour != "" && !premierPassage)
                        {
                            TextNote.Create(doc, vue.Id, milieuBoucle, nomContour, new TextNoteOptions(id));
                            premierPassage = true;
                        }
                    }
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Methode d'affichage d'une liste de points avec une croix à l'endroit du point
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="vue"></param>
        /// <param name="liste"></param>
        /// <param name="afficheNumeros"></param>
        internal static void AffichePoints(Document doc, View vue, List<Coordonnee> liste, bool afficheNumeros = false)
        {
            //Calcul du type d'affichage texte, s'il y en a un
            ElementId id = null;
            if (afficheNumeros)
            {
                //on cherche un type de texte dans le projet
                FilteredElementCollector fec2 = new FilteredElementCollector(doc)
                                                    .OfClass(typeof(TextNoteType));
                //on determine lequel proposé on prend le plus petit
                if (fec2.Count() > 0)
                {
                    double taiMem = 1E12;
                    foreach (Element typeTexte in fec2)
                    {
                        TextNoteType typeTex = typeTexte as TextNoteType;
                        double tai = typeTex.get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble();
                        if (id == null || tai < taiMem)
                        {
                            id = typeTex.Id;
                            taiMem = tai;
                        }
                    }
                }
            }
            //longueur de la boulge de croix de repère
            double longueurBoucle = UnitUtils.ConvertToInternalUnits(20, DisplayUnitType.DUT_CENTIMETERS);
            using (Transaction tr = new Transaction(doc, "Affiche une curveLoop"))
            {
                tr.Start();
                for (int n  = 0; n < liste.Count() ; n ++)
                {
                    Coordonnee pt = liste[n];
                    Segment2D bras1 = new Segment2D(pt+ new Coordonnee(longueurBoucle, longueurBoucle), pt + new Coordonnee(-longueurBoucle, -longueurBoucle));
                    Segment2D bras2 = new Segment2D(pt + new Coordonnee(longueurBoucle, -longueurBoucle), pt + new Coordonnee(-longueurBoucle, longueurBoucle));
                    Line ligne1 = bras1.Convertit();
                    Line ligne2 = bras2.Convertit();
                    //exportation sur la vue
                    DetailCurve detaLigne = doc.Create.NewDetailCurve(vue, ligne1);
                    doc.Create.NewDetailCurve(vue, ligne2);
                    GraphicsStyle gs = (detaLigne.LineStyle as GraphicsStyle);
                    gs.GraphicsStyleCategory.LineColor = new Autodesk.Revit.DB.Color(0, 255, 0);

                    //affichage des indices des points
                    if (id != null)
                    {
                        // The middle of the first arm is the marked point itself, so the number is
                        // written at the centre of the cross.
                        XYZ milieu =ligne1.Evaluate(0.5, true);
                        TextNote.Create(doc, vue.Id, milieu, n.ToString(), new TextNoteOptions(id));
                    }
                }
                tr.Commit();
            }
        }
    }
}
