/*
 * Draws dimensions across a room in a Revit view and can store the two measured lengths as room
 * parameters. CleanCotationPiece first removes the view's dimensions and its short line fragments.
 * TraceCotationsPiece takes the room's largest-area boundary loop and groups its segments by
 * direction in the view's right/up frame. It orders the groups so that the first key carries the
 * axis with the most wall length. CreateurCote then dimensions each of the two axes between facing
 * segments, or falls back to rays cast across the contour and then through its barycentre. Every
 * delete, draw or parameter write runs in its own transaction on GLOBAL.docSource.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;
using System.Linq;
using UTILS;

namespace PDV
{
    /// <summary>
    /// No fields: every method works on its arguments and on shared settings read from GLOBAL,
    /// MesDonnees, DATA_Interface, Cotateur and RecuperateurPresentation.
    /// </summary>
    static internal class CotationPieces
    {
        /// <summary>
        /// Nettoie le modèle ouvert des cotes préexistantes dans la vue
        /// </summary>
        static internal void CleanCotationPiece(View vue)
        {
            // Listed before deleting: a collector cannot be walked while elements are deleted.
            IEnumerable<Element> cotes = new FilteredElementCollector(GLOBAL.docSource, vue.Id).OfClass(typeof(Dimension)).ToList();
            // Everything in the Lines category in the view is gathered here, and only the entries
            // left after the filtering below are deleted.
            List<Element> fragmentsCotationcurve = new FilteredElementCollector(GLOBAL.docSource, vue.Id).OfCategory(BuiltInCategory.OST_Lines).ToList();
            List<Element> toutesLesCotes = new List<Element>();
            foreach (Element fragmentCurve in fragmentsCotationcurve)
            {
                DetailCurve detail = fragmentCurve as DetailCurve;
                // Detail curves longer than five times the tolerance are set aside and kept. The
                // witness lines TraceCote draws are tolerance × 1.2 long, below that threshold, so
                // they stay in the deletion list along with any line element that is not a
                // DetailCurve.
                if (detail != null && detail.GeometryCurve.Length > MesDonnees.tolerance * 5)
                {
                    toutesLesCotes.Add(fragmentCurve);
                }
            }

            foreach (Element cote in toutesLesCotes)
            {
                fragmentsCotationcurve.Remove(cote);
            }

            // Dimensions are deleted before the line fragments, all in one transaction. An
            // exception from any single Delete is swallowed, so the remaining elements are still
            // tried and the transaction still commits.
            using (Transaction t = new Transaction(GLOBAL.docSource, "Nettoie le document des cotes et DetailLine associées"))
            {
                t.Start();
                {
                    foreach (Element cote in cotes)
                    {
                        try
                        {
                            GLOBAL.docSource.Delete(cote.Id);
                            // Reached only when Delete did not throw.
                            GestionnaireStreamWriter.EcritStreamWriter("Delete tenté");
                        }
                        catch { }
                    }
                    foreach (Element fragmentCotationCurve in fragmentsCotationcurve)
                    {
                        try
                        {
                            GLOBAL.docSource.Delete(fragmentCotationCurve.Id);
                            GestionnaireStreamWriter.EcritStreamWriter("Delete2 tenté");
                        }
                        catch { }
                    }
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Procédure principale de création des cotations des pièces
        /// </summary>
        static internal void TraceCotationsPiece(View vue, Document documentLie, ElementId idPiece, List<Line> bbox)
        {
            // Keys of the contour follow boundary order, so neighbouring keys are neighbouring
            // segments.
            SortedDictionary<int, Curve> curves = RecupereContour(documentLie, idPiece);
            GestionnaireStreamWriter.EcritStreamWriter("\n\t-Recuperation du contour, nb de lignes : "+ curves.Count);

            // Each key of angles identifies one direction group, and listeIndicesCotes maps the
            // same key to the contour keys of that group's segments. On return, the lowest key
            // holds the group whose pair of axes carries the most wall length.
            SortedDictionary<int, double> angles = CalculeDirectionsContour(vue, curves, out SortedDictionary<int, List<int>> listeIndicesCotes, false);
            // Fewer than four direction groups ends the procedure with nothing drawn and no
            // parameter filled. That covers a triangular room or a room with no boundary (empty
            // contour). A rectangle gives exactly four groups.
            if (angles.Count < 4)
            {
                return;
            }

            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Angles calculés : "+angles.Count);

            // ElementAt(0) is the lowest key, which CalculeDirectionsContour has loaded with the
            // main direction.
            double firstAngle = angles.ElementAt(0).Value;
            // The other three axis directions are derived from firstAngle and kept in [0, 2π), like
            // the directions they are compared with. For example, firstAngle = 3π/2 gives second =
            // 0, opposite = π/2, secondOpposite = π.
            double secondAngle = firstAngle + Math.PI / 2 >= 2 * Math.PI ? firstAngle - 3 * Math.PI / 2 : firstAngle + Math.PI / 2;
            double firstOppositeAngle = firstAngle + Math.PI >= 2 * Math.PI ? firstAngle - Math.PI : firstAngle + Math.PI;
            double secondOppositeAngle = firstAngle + 3 * Math.PI / 2 >= 2 * Math.PI ? firstAngle - Math.PI / 2 : firstAngle + 3 * Math.PI / 2;

            // A list stays empty when no group lies within angleTolerance of its axis;
            // CreateurCote then goes to its fallbacks.
            List<int> listeIndiceFirstAngle = new List<int>();
            List<int> listeIndiceFirstOppositeAngle = new List<int>();
            List<int> listeIndiceSecondAngle = new List<int>();
            List<int> listeIndiceSecondOppositeAngle = new List<int>();

            // on cherche chacune des listes d'indices associées aux angles obtenus
            foreach (int indiceAngle in angles.Keys)
            {
                double angle = angles[indiceAngle];
                // The four tests are independent, and a later match overwrites an earlier one.
                // When two groups lie within tolerance of the same axis, the one with the higher
                // key wins.
                if (Math.Abs(angle - firstAngle) < MesDonnees.angleTolerance)
                {
                    // Always filled: firstAngle is itself a value of angles, and every index list
                    // is created with one element, so the First() calls below find an element.
                    listeIndiceFirstAngle = listeIndicesCotes[indiceAngle];
                }
                if (Math.Abs(angle - firstOppositeAngle) < MesDonnees.angleTolerance)
                {
                    listeIndiceFirstOppositeAngle = listeIndicesCotes[indiceAngle];
                }
                if (Math.Abs(angle - secondAngle) < MesDonnees.angleTolerance)
                {
                    listeIndiceSecondAngle = listeIndicesCotes[indiceAngle];
                }
                if (Math.Abs(angle - secondOppositeAngle) < MesDonnees.angleTolerance)
                {
                    listeIndiceSecondOppositeAngle = listeIndicesCotes[indiceAngle];
                }
            }

            // Each length is the length of the dimension line CreateurCote drew for that axis.
            double longueur1 = 0;
            double longueur2 = 0;

            double temporaire;

            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Angles calculés : " + angles.Count);

            // First axis: segments along firstAngle are measured against those along its opposite,
            // and HouV true makes the barycentre fallback cast its ray across them.
            longueur1 = CreateurCote(vue, curves, listeIndiceFirstAngle, listeIndiceFirstOppositeAngle, bbox, listeIndiceFirstAngle.First(), true);
            // Second axis: the same reference segment is passed, and HouV false makes the
            // barycentre ray run along it, which crosses the walls of the second axis.
            longueur2 = CreateurCote(vue, curves, listeIndiceSecondAngle, listeIndiceSecondOppositeAngle, bbox, listeIndiceFirstAngle.First(), false);

            GestionnaireStreamWriter.EcritStreamWriter("\n\t-Cotes tracées ");

            if (Cotateur.fillRoomParameters)
            {
                // Puts the larger value in longueur1; for example 3.2 and 4.5 become longueur1 =
                // 4.5 and longueur2 = 3.2.
                if (longueur2 > longueur1)
                {
                    temporaire = longueur1;
                    longueur1 = longueur2;
                    longueur2 = temporaire;
                }
                // Parameters are written only when both documents report the same PathName. The
                // transaction below is opened on GLOBAL.docSource while the values are set on an
                // element of documentLie.
                if (GLOBAL.docSource.PathName != documentLie.PathName)
                    return;

                using (Transaction t = new Transaction(GLOBAL.docSource, "Remplissage des deux plus grandes dimensions"))
                {
                    t.Start();
                    // Values are the dimension lengths in Revit internal units, larger as length
                    // and smaller as width.
                    documentLie.GetElement(idPiece).get_Parameter(MesDonnees.parametreLongueurPiece).Set(longueur1);
                    documentLie.GetElement(idPiece).get_Parameter(MesDonnees.parametreLargeurPiece).Set(longueur2);
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Returns an empty dictionary when the room has no boundary loop or every loop has zero
        /// area.
        /// </summary>
        static internal SortedDictionary<int, Curve> RecupereContour(Document documentLie, ElementId idPiece)
        {
            SpatialElement piece = documentLie.GetElement(idPiece) as SpatialElement;

            SortedDictionary<int, Curve> curves = new SortedDictionary<int, Curve>();

            IList<IList<BoundarySegment>> bseList = piece.GetBoundarySegments(new SpatialElementBoundaryOptions());

            // Holds the largest loop area seen so far. The comparison is strict, so the first of
            // equally large loops is kept.
            double maxLength = 0;

            foreach (IList<BoundarySegment> bsl in bseList)
            {
                //Temporairement je crée une liste d'array et je récupère le plus grand contour.
                SortedDictionary<int, Curve> temporaryCurves = new SortedDictionary<int, Curve>();
                int indForCurves = 0;

                foreach (BoundarySegment bs in bsl)
                {
                    ++indForCurves;
                    // Keys are nbDic, 2·nbDic, 3·nbDic… in segment order, so EtiquettePrecedente
                    // and EtiquetteSuivante step to neighbouring segments and wrap around at the
                    // ends.
                    temporaryCurves.Add(indForCurves * MesDonnees.nbDic, bs.GetCurve());
                }
                // The shoelace area picks the loop enclosing the most surface, whatever its
                // segment count.
                double aire = CalculeAireCourbe(temporaryCurves);
                if (aire > maxLength)
                {
                    maxLength = aire;
                    curves = temporaryCurves;
                }
            }

            return curves;
        }

        /// <summary>
        /// Groups contour segments by direction, then moves group contents between keys so that the
        /// lowest key carries the main direction. Keys themselves never change. Directions, lengths
        /// and index lists are always moved together, so the three dictionaries stay aligned.
        /// afficheMessages gates only some of the log writes.
        /// </summary>
        static internal SortedDictionary<int, double> CalculeDirectionsContour(View vue, SortedDictionary<int, Curve> contour, out SortedDictionary<int, List<int>> listeIndicesCotes, bool afficheMessages)
        {
            string dataStreamWriter = "Vérification de CalculeDirectionsContour";

            SortedDictionary<int, double> listeDirections = new SortedDictionary<int, double>();
            SortedDictionary<int, double> listeDirectionsLongueur = new SortedDictionary<int, double>();             // sert de référentiel entre indices d'angles et longueur des segments correspondants
            listeIndicesCotes = new SortedDictionary<int, List<int>>();                                                         // clés : identifiant d'angle / leur valeurs : liste d'indices de contour

            foreach (int indiceCurve in contour.Keys)
            {
                Curve curve = contour[indiceCurve];
                XYZ vecteur = curve.GetEndPoint(1) - curve.GetEndPoint(0);
                double angle;
                // Cosine of the angle between the segment and the view's RightDirection; the dot
                // product is divided by the segment length only.
                double produitScalaire = vecteur.DotProduct(vue.RightDirection) / vecteur.GetLength();

                // Near ±1 the angle is snapped to 0 or π instead of calling Math.Acos, which
                // returns NaN for an input rounded just past ±1.
                if (1 - Math.Abs(produitScalaire) > 0.000001)
                {
                    angle = Math.Acos(produitScalaire);

                    // Acos only gives [0, π], so a vector pointing against UpDirection is mapped
                    // to 2π − angle and all angles lie in [0, 2π). For example, a segment along
                    // UpDirection has cosine 0 and gets π/2, while one along −UpDirection gets
                    // 3π/2.
                    if (vecteur.DotProduct(vue.UpDirection) < 0)
                    {
                        angle = 2 * Math.PI - angle;
                    }
                }
                else if (produitScalaire > 0)
                {
                    angle = 0;
                }
                else
                {
                    angle = Math.PI;
                }

                dataStreamWriter += "\r\n i = " + indiceCurve.ToString() + " angle déterminé : " + angle;

                bool angleTrouve = false;
                foreach (int indiceAngle in listeDirections.Keys)
                {
                    double direction = listeDirections[indiceAngle];
                    // A segment joins the first existing group within angleTolerance. That group's
                    // total length grows by the segment's length, and the segment's key is
                    // appended to the group's list.
                    if (Math.Abs(angle - direction) < MesDonnees.angleTolerance)
                    {
                        // l'angle est déjà dans le dictionnaire d'angles
                        dataStreamWriter += " - Cet angle existe déjà";
                        // The group's angle becomes this segment's angle only when this single
                        // segment is longer than the group's running total so far.
                        if (curve.Length > listeDirectionsLongueur[indiceAngle])
                        {
                            listeDirections[indiceAngle] = angle;
                        }
                        listeDirectionsLongueur[indiceAngle] += curve.Length;
                        listeIndicesCotes[indiceAngle].Add(indiceCurve);

                        angleTrouve = true;
                        break;
                    }
                }

                if (!angleTrouve)
                {
                    dataStreamWriter += " - Angle qui n'existe pas. On le créé.";
                    // A new group's key extends the current largest key. With N =
                    // MesDonnees.nbDic, the first group gets N, the second N + N = 2N, the third
                    // 2·2N − N = 3N, and so on.
                    int index = CreeEtiquetteSuivante(listeDirections, listeDirections.Select(kv => kv.Key).DefaultIfEmpty(0).Max());
                    dataStreamWriter += " Indice créé " + index;

                    // Written for every new group regardless of afficheMessages, after which the
                    // buffer restarts empty.
                    GestionnaireStreamWriter.EcritStreamWriter(dataStreamWriter);

                    dataStreamWriter = "";

                    listeDirections.Add(index, angle);
                    listeDirectionsLongueur.Add(index, curve.Length);
                    listeIndicesCotes.Add(index, new List<int>() { indiceCurve });
                }
            }

            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(dataStreamWriter);
            dataStreamWriter = " Résultat de la recherche des angles : ";
            foreach (int indice in listeDirections.Keys)
            {
                // Angles are logged in degrees and lengths in internal units.
                dataStreamWriter += "{ " + (listeDirections[indice] * 180 / Math.PI).ToString() + " ; " + listeDirectionsLongueur[indice].ToString() + " } ";
            }

            GestionnaireStreamWriter.EcritStreamWriter(dataStreamWriter);
            dataStreamWriter = "";

            // TRI à bulle du dictionnaire des angles en fonction des longueurs de côtés
            for (int i = 0; i < listeDirections.Count - 1; i++)
            {
                // After this exchange sort, ascending keys carry decreasing total lengths. For
                // example, lengths {3, 8, 5} on keys N, 2N, 3N go to {8, 3, 5} and then {8, 5, 3}.
                for (int j = i + 1; j < listeDirections.Count; j++)
                {
                    int indj = listeDirections.ElementAt(j).Key;
                    int indi = listeDirections.ElementAt(i).Key;
                    if (listeDirectionsLongueur[indi] < listeDirectionsLongueur[indj])
                    {
                        // on inverse les deux angles
                        double tempDir = listeDirections[indi];
                        listeDirections[indi] = listeDirections[indj];
                        listeDirections[indj] = tempDir;

                        double tempLong = listeDirectionsLongueur[indi];
                        listeDirectionsLongueur[indi] = listeDirectionsLongueur[indj];
                        listeDirectionsLongueur[indj] = tempLong;

                        // The index lists move with their direction, so listeIndicesCotes[key]
                        // still names the segments of listeDirections[key].
                        List<int> tempListeIndCot = listeIndicesCotes[indi];
                        listeIndicesCotes[indi] = listeIndicesCotes[indj];
                        listeIndicesCotes[indj] = tempListeIndCot;
                    }
                }
            }

            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(dataStreamWriter);
            dataStreamWriter = " Résultat après tri à bulle des angles en fonction des longueurs des côtés : ";
            foreach (int indice in listeDirections.Keys)
            {
                dataStreamWriter += "{ " + (listeDirections[indice] * 180 / Math.PI).ToString() + " ; " + listeDirectionsLongueur[indice].ToString() + " } ";
            }
            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(dataStreamWriter);
            dataStreamWriter = "";

            // ajout :on vérifie que les angles qui sont égaux ou proches le soient entre deux mais pas avec les autres (sinon on inverse si nécessaire)
            bool sautAvantDernier = false;
            // Looks for the first key whose total length equals, within tolerance, that of the
            // next key, with the last key wrapping to the first. Once a pair is found,
            // sautAvantDernier stays true and every later iteration is skipped, so at most one
            // pair is reordered.
            for (int i = 0; i < listeDirections.Keys.Count; i++)
            {
                if (sautAvantDernier)
                {
                    continue;
                }
                sautAvantDernier = false;
                int indice1 = listeDirections.Keys.ElementAt(i);
                // With a single group the key is its own successor, so it ties with itself and the
                // exchange changes nothing.
                int indicesuivant1 = EtiquetteSuivante(listeDirections, indice1);
                if (Math.Abs(listeDirectionsLongueur[indice1] - listeDirectionsLongueur[indicesuivant1]) < MesDonnees.tolerance)
                {
                    // If the later of the two tied directions lies within a quarter turn of 0
                    // (below π/2 or above 3π/2), the contents are exchanged so it takes the
                    // earlier key. For example, equal lengths with π on key N and 0 on key 2N
                    // become 0 on N and π on 2N.
                    sautAvantDernier = true;
                    // les angles sont d'abord égaux
                    if (listeDirections[indicesuivant1] < Math.PI / 2 || listeDirections[indicesuivant1] > 3 * Math.PI / 2)
                    {
                        // l'angle est proche des angles autres que 180° on donc on inverse son contenu angulaire avec l'autre
                        double tempDir = listeDirections[indice1];
                        listeDirections[indice1] = listeDirections[indicesuivant1];
                        listeDirections[indicesuivant1] = tempDir;

                        double tempLong = listeDirectionsLongueur[indice1];
                        listeDirectionsLongueur[indice1] = listeDirectionsLongueur[indicesuivant1];
                        listeDirectionsLongueur[indicesuivant1] = tempLong;

                        List<int> tempListeIndCot = listeIndicesCotes[indice1];
                        listeIndicesCotes[indice1] = listeIndicesCotes[indicesuivant1];
                        listeIndicesCotes[indicesuivant1] = tempListeIndCot;
                    }
                }
            }

            // ajout : on vérifie que le premier des deux angles est celui dont les angles perpendiculaires représentent le plus grand linéaire
            // With fewer than three directions (a room without boundary, say) there is nothing to
            // compare; the caller then skips the room.
            if (listeDirections.Count < 3)
            {
                return listeDirections;
            }
            // Each of the first three groups starts with its own length. The loop below adds the
            // length of every later group that is perpendicular or opposite to it, so each sum is
            // the wall length on that group's pair of axes.
            double[] sommesLongueurs = new double[] { listeDirectionsLongueur[listeDirectionsLongueur.Keys.ElementAt(0)], listeDirectionsLongueur[listeDirectionsLongueur.Keys.ElementAt(1)], listeDirectionsLongueur[listeDirectionsLongueur.Keys.ElementAt(2)] };
            bool trouveDeux, trouveTrois;
            trouveDeux = false;
            trouveTrois = false;
            for (int i = 0; i < 3; i++)
            {
                // A group already found perpendicular or opposite to an earlier one among the
                // first three is skipped, because its axes are the ones already summed.
                if (i == 1 && trouveDeux)
                    continue;
                if (i == 2 && trouveTrois)
                    continue;
                int indiceP = listeDirections.Keys.ElementAt(i);
                double angleP = listeDirections[indiceP];
                for (int j = i + 1; j < listeDirections.Count; j++)
                {
                    int indiceS = listeDirections.Keys.ElementAt(j);
                    double angleS = listeDirections[indiceS];
                    // Both angles lie in [0, 2π), so their difference lies in (−2π, 2π). A
                    // perpendicular pair then differs by ±π/2 or ±3π/2 and an opposite pair by ±π,
                    // and the six tests cover these within angleTolerance.
                    if (Math.Abs(angleS - angleP - Math.PI / 2) < MesDonnees.angleTolerance ||
                            Math.Abs(angleS - angleP - 3 * Math.PI / 2) < MesDonnees.angleTolerance ||
                            Math.Abs(angleP - angleS - Math.PI / 2) < MesDonnees.angleTolerance ||
                            Math.Abs(angleP - angleS - 3 * Math.PI / 2) < MesDonnees.angleTolerance ||
                            Math.Abs(angleS - angleP - Math.PI) < MesDonnees.angleTolerance ||
                            Math.Abs(angleP - angleS - Math.PI) < MesDonnees.angleTolerance)
                    {
                        if (j == 1)
                            trouveDeux = true;
                        if (j == 2)
                            trouveTrois = true;
                        sommesLongueurs[i] += listeDirectionsLongueur[indiceS];
                    }
                }
            }
            int ind0 = listeDirections.Keys.ElementAt(0);
            int ind90 = listeDirections.Keys.ElementAt(1);
            int ind180 = listeDirections.Keys.ElementAt(2);

            // The group with strictly the largest sum takes the lowest key, and on a tie the
            // lowest key keeps its content. For example, lengths 10 at 0, 9 at π/4, 8 at 5π/4, 7
            // at 3π/4 and 1 at π give sums 11, 24 and 8, so π/4 moves to the lowest key.
            if (sommesLongueurs[1] > sommesLongueurs[0] && sommesLongueurs[1] > sommesLongueurs[2])
            {
                // on inverse les données d'index ind0 et ind90
                double tempDir = listeDirections[ind0];
                listeDirections[ind0] = listeDirections[ind90];
                listeDirections[ind90] = tempDir;

                double tempLong = listeDirectionsLongueur[ind0];
                listeDirectionsLongueur[ind0] = listeDirectionsLongueur[ind90];
                listeDirectionsLongueur[ind90] = tempLong;

                List<int> tempListeIndCot = listeIndicesCotes[ind0];
                listeIndicesCotes[ind0] = listeIndicesCotes[ind90];
                listeIndicesCotes[ind90] = tempListeIndCot;
            }
            // The two exchanges cannot both happen, since each needs its own sum to exceed the
            // other's; the sums are not recomputed after the first exchange.
            if (sommesLongueurs[2] > sommesLongueurs[0] && sommesLongueurs[2] > sommesLongueurs[1])
            {
                // on inverse les données d'index ind0 et ind180
                double tempDir = listeDirections[ind0];
                listeDirections[ind0] = listeDirections[ind180];
                listeDirections[ind180] = tempDir;

                double tempLong = listeDirectionsLongueur[ind0];
                listeDirectionsLongueur[ind0] = listeDirectionsLongueur[ind180];
                listeDirectionsLongueur[ind180] = tempLong;

                List<int> tempListeIndCot = listeIndicesCotes[ind0];
                listeIndicesCotes[ind0] = listeIndicesCotes[ind180];
                listeIndicesCotes[ind180] = tempListeIndCot;
            }

            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(dataStreamWriter);
            dataStreamWriter = " Résultat après recherche des orthogonaux : ";
            foreach (int indice in listeDirections.Keys)
            {
                dataStreamWriter += "{ " + (listeDirections[indice] * 180 / Math.PI).ToString() + " ; " + listeDirectionsLongueur[indice].ToString() + " } ";
            }
            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(dataStreamWriter);
            dataStreamWriter = "";

            return listeDirections;
        }

        // renvoie la clé de la prochaine valeur dans le dictionnaire, par rapport à la clé de la valeur qu'on donne en input - typiquement celle qu'on vient de créer
        static internal int CreeEtiquetteSuivante<T>(SortedDictionary<int, T> dict, int etiquette)
        {
            int etiquetteSortie = 0;
            // With fewer than two keys the step is nbDic. After the largest key the last gap is
            // repeated. Otherwise the truncated midpoint to the next key is used: keys 10 and 20
            // give 15 for etiquette 10, while keys 10 and 11 leave no integer between them, and 0
            // is returned.
            if (dict.Count() < 2)
            {
                etiquetteSortie = etiquette + MesDonnees.nbDic;
            }
            else if (etiquette == dict.Keys.Max())
            {
                // With keys {N, 2N} and etiquette 2N this yields 4N − N = 3N.
                etiquetteSortie = 2 * etiquette - (EtiquettePrecedente(dict, etiquette));
            }
            else
            {
                int tempEtiq = EtiquetteSuivante(dict, etiquette);
                etiquetteSortie = (int)((etiquette + tempEtiq) / 2d);
                if (etiquetteSortie == etiquette)
                {
                    etiquetteSortie = 0;
                }
            }

            return etiquetteSortie;
        }
        // renvoie la clé de la précédente valeur dans le dictionnaire, par rapport à la clé de la valeur qu'on donne en input - typiquement celle qu'on vient de créer
        static internal int EtiquettePrecedente<T>(SortedDictionary<int, T> dict, int etiquette)
        {
            // Largest key below etiquette, wrapping to the largest key when none is lower, so keys
            // {N, 2N, 3N} give 3N for N. Max on an empty key set throws, so dict must hold a key.
            return dict.Keys.Where(x => x < etiquette).DefaultIfEmpty(dict.Keys.Max()).Max();
        }
        //renvoie la clé de la valeur suivante dans le dictionnaire, par rapport à la clé de la valeur qu'on donne en input
        static internal int EtiquetteSuivante<T>(SortedDictionary<int, T> dict, int etiquette)
        {
            // Smallest key above etiquette, wrapping to the smallest key when none is higher, so
            // keys {N, 2N, 3N} give N for 3N.
            return dict.Keys.Where(x => x > etiquette).DefaultIfEmpty(dict.Keys.Min()).Min();
        }

        /// <summary>
        /// Fonction qui recherche parmi deux listes deux indices de segments de côtés qui :
        /// - ont leurs parallèles partageant les mêmes projetés de points (- géométrie en escalier -)
        /// - ont la plus grande longueur associée (i.e. différence entre les deux extrêmités entre les projetés d'une extrémité sur les parallèles)
        /// </summary>
        static internal double CreateurCote(View vue, SortedDictionary<int, Curve> contour, List<int> listeCotes1, List<int> listeCotes2, List<Line> bbox, int ind0, bool HouV)
        {
            string mess = "Vérification CreateurCote";
            double longueurRetour = 0;
            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t-liste0.Count: " + listeCotes1.Count + "\n\t\t-liste180.Count: " + listeCotes2.Count);
            bool create = false;
            // Facing pairs need segments on both sides of the axis; otherwise the method goes
            // straight to the ray fallbacks.
            if (listeCotes1.Count > 0 && listeCotes2.Count > 0)
            {
                mess += "\r\n Liste des horizontales, angle pseudo 0 : ";
                foreach (int indh in listeCotes1)
                {
                    mess += " " + indh;
                }
                mess += "\r\n Liste des horizontales, angle pseudo 180 : ";
                foreach (int indh in listeCotes2)
                {
                    mess += " " + indh;
                }
                create = TrouveCoteMax(contour, listeCotes1, listeCotes2, out Tuple<int, int> tupCotes);
                mess += "\r\n Cotes trouvés : " + create;
                if (create)
                {
                    mess += " - " + tupCotes.Item1 + " et " + tupCotes.Item2;
                    GestionnaireStreamWriter.EcritStreamWriter(mess);
                    mess = "";
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t-Trace cote H: ");
                    // The returned length is the gap between the two chosen segments.
                    longueurRetour = TraiteCoteMax(vue, GLOBAL.docSource, contour, tupCotes, bbox);
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t-DONE ");
                }
            }
            if (!create)
            {
                // Fallback: every segment of the axis, from either side, is tried as the base of a
                // perpendicular ray across the room.
                List<int> toutesLesListes = listeCotes1.Union(listeCotes2).ToList();
                if (toutesLesListes.Count > 0)
                {
                    // Placeholder of length tolerance × 1.2, the same as TirRayon's own
                    // placeholder. The comparison below is strict, so a ray with fewer than two
                    // crossings never replaces it.
                    Line ligneCourteChoisie = Line.CreateBound(new XYZ(), new XYZ(MesDonnees.tolerance * 1.2, 0, 0));
                    foreach (int ind in toutesLesListes)
                    {
                        // epsilon is adv_dec_cotes centimetres in internal units. Segments no
                        // longer than 2·epsilon are skipped, because the offset start point would
                        // not fit on them.
                        double epsilon = UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_dec_cotes, DisplayUnitType.DUT_CENTIMETERS);
                        if (contour[ind].Length <= 2 * epsilon)
                        {
                            continue;
                        }
                        var pointEnTest = contour[ind].GetEndPoint(0);
                        bool vertical = true;
                        // AngleOnPlaneTo measures about Z in [0, 2π). Segments within 45° of
                        // bbox[1]'s direction, either way, count as vertical, while for example
                        // 90° or 270° makes vertical false.
                        double angleRadians = (contour[ind].GetEndPoint(1) - contour[ind].GetEndPoint(0)).AngleOnPlaneTo(bbox[1].Direction, XYZ.BasisZ);
                        if (angleRadians > Math.PI / 4 && angleRadians < 3 * Math.PI / 4 || angleRadians > 5 * Math.PI / 4 && angleRadians < 7 * Math.PI / 4)
                        {
                            vertical = false;
                        }

                        // The ray starts epsilon inside the segment from whichever end
                        // TesteurDistances reports as nearest the bbox lines.
                        if (TesteurDistances(vue, contour[ind].GetEndPoint(0), contour[ind].GetEndPoint(1), bbox, !vertical))
                        {
                            pointEnTest = contour[ind].GetEndPoint(0) + epsilon * (contour[ind].GetEndPoint(1) - contour[ind].GetEndPoint(0)) / (contour[ind].GetEndPoint(1) - contour[ind].GetEndPoint(0)).GetLength();
                        }
                        else
                        {
                            pointEnTest = contour[ind].GetEndPoint(1) + epsilon * (contour[ind].GetEndPoint(0) - contour[ind].GetEndPoint(1)) / (contour[ind].GetEndPoint(1) - contour[ind].GetEndPoint(0)).GetLength();
                        }
                        // Perpendicular to the segment in the XY plane. The unbound line extends
                        // both ways, so it crosses the contour on both sides of the start point.
                        var directionSecteur = (contour[ind].GetEndPoint(0) - contour[ind].GetEndPoint(1)).CrossProduct(XYZ.BasisZ);

                        Line rayon = Line.CreateUnbound(pointEnTest, directionSecteur);
                        // TirRayon gives the longest chord between this line's contour crossings;
                        // the longest chord over all tried segments is kept.
                        Line lignecote = TirRayon(contour, rayon);
                        if (lignecote.Length > ligneCourteChoisie.Length)
                        {
                            ligneCourteChoisie = lignecote;
                        }
                    }
                    // 2 × tolerance exceeds the placeholder's 1.2 × tolerance, so only a real
                    // chord is drawn; otherwise the ray through the barycentre is used.
                    if (ligneCourteChoisie.Length > MesDonnees.tolerance * 2)
                    {
                        TraceCote(GLOBAL.docSource, vue, ligneCourteChoisie);
                        longueurRetour = ligneCourteChoisie.Length;
                    }
                    else
                    {
                        longueurRetour = TraceCoteBarycentre(contour, vue, ind0, HouV);
                    }
                }
                else
                {
                    // No segment on either side of the axis: only the barycentre ray remains.
                    longueurRetour = TraceCoteBarycentre(contour, vue, ind0, HouV);
                }
            }
            return longueurRetour;
        }

        /// <summary>
        /// Détermine s'il faut inverser l'ordre des extrémités du segment pour avoir les projections dans le bon ordre pour calculer les longueurs des côtés :
        /// Exemple : si l'extrémité 1 du segment n'a pas son projeté sur le second segment entre les projetés des côtés de celui-ci, il faut alors prendre
        /// comme extrémité 1 celle du second segment.
        /// </summary>
        static internal bool TesteurDistances(View vue, XYZ extremite1, XYZ extremite2, List<Line> bbox, bool horizOuVertic)
        {
            string mess = "Testeur de TesteurDistances";
            bool doitTourner = true;
            Line bbox1, bbox2;
            if (horizOuVertic)
            {
                bbox1 = bbox[0];
                bbox2 = bbox[2];
            }
            else
            {
                bbox1 = bbox[1];
                bbox2 = bbox[3];
            }
            double dist1 = bbox1.Project(extremite2).Distance;
            double dist2 = bbox2.Project(extremite2).Distance;
            // An extremite1 within tolerance of the origin gets distances larger than both of
            // extremite2's, so it can never be the nearest.
            double dist3 = extremite1.GetLength() < MesDonnees.tolerance ? Math.Max(dist1, dist2) + 1 : bbox1.Project(extremite1).Distance;
            double dist4 = extremite1.GetLength() < MesDonnees.tolerance ? Math.Max(dist1, dist2) + 1 : bbox2.Project(extremite1).Distance;

            double[] tabDist = new double[] { dist3, dist4, dist1, dist2 };

            mess += "\r\n Voilà les distances calculées : " + dist3 + " ; " + dist4 + " ; " + dist1 + " ; " + dist2;
            // The scan starts on extremite1's first distance and replaces only on strictly smaller
            // values, so ties go to the earlier entry.
            double minTab = dist3;
            int minInd = 0;
            for (int i = 1; i < 4; i++)
            {
                if (tabDist[i] < minTab)
                {
                    minTab = tabDist[i];
                    minInd = i;
                }
            }

            // True when the nearest distance belongs to extremite1, false when it belongs to
            // extremite2. For example, distances 2 and 5 for extremite1 and 3 and 1 for extremite2
            // give false.
            if (minInd == 0)
            {
                doitTourner = true;
            }
            else if (minInd == 1)
            {
                doitTourner = true;
            }
            else if (minInd == 2)
            {
                doitTourner = false;
            }
            else
            {
                doitTourner = false;
            }

            return doitTourner;
        }

        /// <summary>
        /// On cherche le couple de segments qui présentent le plus grand segment de mesures représentable.
        /// </summary>
        static internal bool TrouveCoteMax(SortedDictionary<int, Curve> contour, List<int> liste1, List<int> liste2, out Tuple<int, int> tupCotes)
        {
            double maxPossible = 0;
            tupCotes = new Tuple<int, int>(0, 0);
            foreach (int ind1 in liste1)
            {
                foreach (int ind2 in liste2)
                {
                    // P1T is segment 1's start projected onto segment 2, P1P is P1T projected back
                    // onto segment 1, and P2T is segment 1's end projected onto segment 2; each
                    // projection is the nearest point on the bound curve.
                    XYZ tempPointProj0X0 = contour[ind1].GetEndPoint(0);
                    XYZ pointProj1PT = contour[ind2].Project(tempPointProj0X0).XYZPoint;
                    XYZ pointProj1PP = contour[ind1].Project(pointProj1PT).XYZPoint;

                    XYZ tempPointProj0X1 = contour[ind1].GetEndPoint(1);
                    XYZ pointProj2PT = contour[ind2].Project(tempPointProj0X1).XYZPoint;

                    // A pair is accepted when P1P − P1T has a dot product with segment 1's
                    // direction below tolerance, and when segment 1's two ends project onto
                    // segment 2 more than 2 × adv_dec_cotes centimetres apart. A 10 cm setting,
                    // for example, needs more than 20 cm.
                    if ((pointProj1PP - pointProj1PT).DotProduct(contour[ind1].GetEndPoint(1) - contour[ind1].GetEndPoint(0)) < MesDonnees.tolerance && (pointProj2PT - pointProj1PT).GetLength() > 2 * UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_dec_cotes, DisplayUnitType.DUT_CENTIMETERS))
                    {
                        // The score is the gap P1P–P1T between the two segments. The widest
                        // accepted pair wins, and on equal scores the first one found is kept.
                        double temporaryLength = (pointProj1PP - pointProj1PT).GetLength();
                        if (temporaryLength > maxPossible)
                        {
                            maxPossible = temporaryLength;
                            tupCotes = new Tuple<int, int>(ind1, ind2);
                        }
                    }
                }
            }
            // With no accepted pair, or only zero gaps, the method returns false and leaves
            // tupCotes as (0, 0).
            if (maxPossible != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// On trace une ligne entre les projetés des points d'extrémité du couple de lignes pour représenter l'extension horizontale ou verticale de la pièce
        /// </summary>
        static internal double TraiteCoteMax(View vue, Document documentHote, SortedDictionary<int, Curve> contour, Tuple<int, int> tupCotes, List<Line> bbox)
        {
            XYZ pointChoisi = new XYZ();
            XYZ pointProj = new XYZ();

            // Same projections as in TrouveCoteMax: both ends of segment 1 projected onto segment
            // 2.
            XYZ pointProj0X0 = contour[tupCotes.Item1].GetEndPoint(0);
            XYZ pointProj1 = contour[tupCotes.Item2].Project(pointProj0X0).XYZPoint;

            XYZ pointProj0X1 = contour[tupCotes.Item1].GetEndPoint(1);
            XYZ pointProj2 = contour[tupCotes.Item2].Project(pointProj0X1).XYZPoint;

            bool horizOuVertic = true;
            // Same 45° classification against bbox[1] as in CreateurCote, applied to segment 1.
            double angleRadians = (pointProj0X0 - pointProj0X1).AngleOnPlaneTo(bbox[1].Direction, XYZ.BasisZ);
            if (angleRadians > Math.PI / 4 && angleRadians < 3 * Math.PI / 4 || angleRadians > 5 * Math.PI / 4 && angleRadians < 7 * Math.PI / 4)
            {
                horizOuVertic = false;
            }

            // The dimension is anchored at whichever projected end TesteurDistances finds nearer
            // the bbox lines.
            bool depuisDebut = TesteurDistances(vue, pointProj1, pointProj2, bbox, !horizOuVertic);
            if (depuisDebut)
            {
                pointChoisi = pointProj1;
            }
            else
            {
                pointChoisi = pointProj2;
            }
            // The foot back on segment 1, so the line spans the gap between the two segments.
            pointProj = contour[tupCotes.Item1].Project(pointChoisi).XYZPoint;
            XYZ dir = contour[tupCotes.Item1].GetEndPoint(1) - contour[tupCotes.Item1].GetEndPoint(0);
            // The dimension line is shifted by adv_dec_cotes along segment 1, towards its other
            // end, so it sits off the corner rather than on the wall's end.
            if (!depuisDebut)
            {
                dir = -dir;
            }
            dir = dir / dir.GetLength() * UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_dec_cotes, DisplayUnitType.DUT_CENTIMETERS);
            pointChoisi = pointChoisi + dir;
            pointProj = pointProj + dir;
            Line ligneCotation = Line.CreateBound(pointChoisi, pointProj);
            TraceCote(documentHote, vue, ligneCotation);

            // Both ends were moved by the same vector, so the length is still the gap between the
            // segments.
            return ligneCotation.Length;
        }

        /// <summary>
        /// Méthode permettant de placer une cotation dans une vue
        /// </summary>
        static internal void TraceCote(Document documentHote, View vue, Line ligneCotation)
        {
            // Witness lines are tolerance × 1.2 long, perpendicular to the dimension in the XY
            // plane, one at each end. Their references become the dimension's two ends.
            XYZ dirLignes = ligneCotation.Direction.CrossProduct(XYZ.BasisZ);
            dirLignes = dirLignes * MesDonnees.tolerance * 1.2 / dirLignes.GetLength();
            Line ligne1 = Line.CreateBound(ligneCotation.GetEndPoint(0), ligneCotation.GetEndPoint(0) + dirLignes);
            Line ligne2 = Line.CreateBound(ligneCotation.GetEndPoint(1), ligneCotation.GetEndPoint(1) + dirLignes);
            // MesDonnees.tf is applied to all three lines after the witness lines are built from
            // the untransformed dimension line.
            ligneCotation = ligneCotation.CreateTransformed(MesDonnees.tf) as Line;
            ligne1 = ligne1.CreateTransformed(MesDonnees.tf) as Line;
            ligne2 = ligne2.CreateTransformed(MesDonnees.tf) as Line;
            // Opens and commits its own transaction on documentHote, so each caller here reaches
            // it while no other transaction is open.
            using (Transaction t = new Transaction(documentHote, "Trace les cotations"))
            {
                t.Start();
                {
                    DetailCurve DC1;
                    DetailCurve DC2;
                    {
                        DC1 = documentHote.Create.NewDetailCurve(vue, ligne1);
                        DC2 = documentHote.Create.NewDetailCurve(vue, ligne2);
                    }

                    ReferenceArray ra = new ReferenceArray();
                    ra.Append(DC1.GeometryCurve.Reference);
                    ra.Append(DC2.GeometryCurve.Reference);
                    Dimension dimension = documentHote.Create.NewDimension(vue, ligneCotation, ra);
                    // The centimetre format is set on the dimension's current type, which every
                    // dimension of that type shares, before the dimension may be switched to
                    // RecuperateurPresentation.dimType.
                    dimension.DimensionType.SetUnitsFormatOptions(new FormatOptions(DisplayUnitType.DUT_CENTIMETERS));
                    if (RecuperateurPresentation.dimType != null)
                    {
                        dimension.DimensionType = RecuperateurPresentation.dimType;
                    }
                }
                t.Commit();
            }
        }

        static internal Line TirRayon(SortedDictionary<int, Curve> contour, Line rayon)
        {
            List<XYZ> intersections = new List<XYZ>();
            // Each contour curve contributes only the first point of its intersection result with
            // the line.
            foreach (int ind in contour.Keys)
            {
                IntersectionResultArray ira;
                SetComparisonResult resComp = contour[ind].Intersect(rayon as Curve, out ira);
                if (resComp == SetComparisonResult.Overlap)
                {
                    intersections.Add(ira.get_Item(0).XYZPoint);
                }
            }
            double maxi = 0;

            XYZ bigO = new XYZ();
            XYZ XDir = new XYZ(MesDonnees.tolerance * 1.2, 0, 0);
            // Returned as is when fewer than two crossings are found: a line from the origin,
            // tolerance × 1.2 long.
            Line ligneCourteChoisie = Line.CreateBound(bigO, XDir);
            // Every pair of crossings is compared, so the result joins the two farthest ones. For
            // example, crossings at x = 0, 2 and 5 give the chord from 0 to 5.
            for (int i = 0; i < intersections.Count - 1; i++)
            {
                for (int j = i + 1; j < intersections.Count; j++)
                {
                    double tempLength = (intersections[i] - intersections[j]).GetLength();
                    if (tempLength > maxi)
                    {
                        maxi = tempLength;
                        ligneCourteChoisie = Line.CreateBound(intersections[i], intersections[j]);
                    }
                }
            }

            return ligneCourteChoisie;
        }

        static internal double TraceCoteBarycentre(SortedDictionary<int, Curve> contour, View vue, int ind0, bool HouV)
        {
            // Only the start point of each segment is used as a polygon vertex for the barycentre.
            List<XYZ> listeExtremes = new List<XYZ>();
            foreach (Curve tempCurve in contour.Values)
            {
                listeExtremes.Add(tempCurve.GetEndPoint(0));
            }
            XYZ pointBarycentre = UTILS_polygones.CalculeBarycentrePolygone(listeExtremes);
            // HouV true turns the reference segment's direction by 90° about Z, so the ray crosses
            // the walls parallel to it; false keeps the ray along the segment.
            XYZ direction = contour[ind0].GetEndPoint(1) - contour[ind0].GetEndPoint(0);
            if (HouV)
            {
                direction = direction.CrossProduct(XYZ.BasisZ);
            }
            Line rayon = Line.CreateUnbound(pointBarycentre, direction);
            Line ligneCourteChoisie = TirRayon(contour, rayon);

            // The chord is drawn as TirRayon returned it, and its length is handed back to the
            // caller.
            TraceCote(GLOBAL.docSource, vue, ligneCourteChoisie);

            return ligneCourteChoisie.Length;
        }

        /// <summary>
        /// Permet de calculer l'aire comprise par un périmètre de points dans le plan. Utilise la méthode du lacet (cross-lace method).
        /// </summary>
        static internal double CalculeAireCourbe(SortedDictionary<int, Curve> polygone)
        {
            double surface = 0;
            // Null input and an empty dictionary both give 0.
            if (polygone == null)
                return surface;
            foreach (KeyValuePair<int, Curve> kv in polygone)
            {
                // The predecessor of the lowest key wraps to the highest one, which closes the
                // polygon.
                int etiq = EtiquettePrecedente(polygone, kv.Key);
                // When the previous segment does not end where this one starts, the gap edge gets
                // its own shoelace term and numeroErreur is set to 386.
                if ((polygone[etiq].GetEndPoint(1) - kv.Value.GetEndPoint(0)).GetLength() > MesDonnees.tolerance)
                {
                    MesDonnees.numeroErreur = 386;
                    surface += 0.5 * (polygone[etiq].GetEndPoint(1).X * kv.Value.GetEndPoint(0).Y - polygone[etiq].GetEndPoint(1).Y * kv.Value.GetEndPoint(0).X);
                }
                // Only endpoints and X, Y are used, so an arc counts as its chord. For example,
                // the unit square (0,0)→(1,0)→(1,1)→(0,1) gives terms 0, 0.5, 0.5 and 0, for an
                // area of 1.
                surface += 0.5 * (kv.Value.GetEndPoint(0).X * kv.Value.GetEndPoint(1).Y - kv.Value.GetEndPoint(0).Y * kv.Value.GetEndPoint(1).X);
            }
            // The absolute value makes the area independent of the loop's orientation.
            surface = surface >= 0 ? surface : -surface;
            return surface;
        }
    }
}
