/*
 * Draws dimensions across a room's outline in a Revit view and can write the two largest spans
 * back to the room. TraceCotationsPiece drives the work: RecupereContour picks the boundary loop
 * with the largest area, CalculeDirectionsContour groups its sides by direction and puts the
 * dominant group first, and CreateurCote is called once for each pair of opposite directions.
 * CreateurCote first tries a dimension between two facing sides (TrouveCoteMax, TraiteCoteMax),
 * then rays cast across from each side (TirRayon), then a ray through the barycentre. Every
 * dimension goes through TraceCote, which opens its own transaction and uses two short detail
 * lines as references; CleanCotationPiece later deletes all dimensions and short detail lines in
 * the view. Sides and direction groups are addressed by integer keys in sorted dictionaries, first
 * created MesDonnees.nbDic apart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using UTILS;

namespace PDV {
    /// <summary>
    /// All members are static and work on GLOBAL.docSource, the MesDonnees settings and the
    /// DATA_Interface offset; CalculeAireCourbe also writes MesDonnees.numeroErreur.
    /// </summary>
    internal static class CotationPieces {
        /// <summary>
        /// Empties the view of dimensions and of short detail lines, such as those TraceCote adds
        /// as references, in one transaction on GLOBAL.docSource.
        /// </summary>
        internal static void CleanCotationPiece(View vue) {

            // Every dimension in the view is collected for deletion, not only those made by this
            // class. They are listed first, since a collector cannot be walked while deleting.
            IEnumerable<Element> cotesDejaLa = new FilteredElementCollector(GLOBAL.docSource, vue.Id).OfClass(typeof(Dimension)).ToList();

            // Every element of the lines category in the view starts as a candidate; the loop
            // below takes the long detail curves back out.
            IEnumerable<Element> elementDetailCoDoc = new FilteredElementCollector(GLOBAL.docSource, vue.Id).OfCategory(BuiltInCategory.OST_Lines);
            List<Element> elementDetailCo = elementDetailCoDoc.ToList();
            List<Element> aEnlever = new List<Element>();

            foreach (Element elem in elementDetailCo) {
                if (!(elem is DetailCurve detCurve))
                    continue;
                // Only detail curves up to five times MesDonnees.tolerance stay listed;
                // TraceCote's support lines are 1.2 times it, so they fall inside. An element of
                // this category that is not a DetailCurve is never put in aEnlever, so it stays
                // listed for deletion as well.
                if (detCurve.GeometryCurve.Length > MesDonnees.tolerance * 5)
                    aEnlever.Add(elem);
            }
            // Removal waits until the scan ends, since a list cannot change while a foreach walks
            // it.
            foreach (Element elem in aEnlever) elementDetailCo.Remove(elem);


            using (Transaction transCleanCPieces = new Transaction(GLOBAL.docSource, "Nettoie le document des cotes et DetailLine associées")) {
                transCleanCPieces.Start();

                // Each deletion has its own try: a delete that throws is skipped, the rest go on,
                // and the log line is written only when Delete returned.
                foreach (Element cotes in cotesDejaLa) {
                    try {

                        GLOBAL.docSource.Delete(cotes.Id);
                        GestionnaireStreamWriter.EcritStreamWriter("Delete tenté");
                    } catch { }
                }
                foreach (Element lignes in elementDetailCo) {
                    try {
                        GLOBAL.docSource.Delete(lignes.Id);
                        GestionnaireStreamWriter.EcritStreamWriter("Delete2 tenté");
                    } catch { }
                }
                transCleanCPieces.Commit();
            }
        }

        /// <summary>
        /// Dimensions one room: its outline is grouped by direction, the dominant direction and
        /// those at 90°, 180° and 270° from it are found, and one dimension is drawn for each pair
        /// of opposite groups. bbox supplies the four lines TesteurDistances and the horizontal
        /// test read by index. With Cotateur.fillRoomParameters set, the larger result goes to the
        /// length parameter and the smaller to the width.
        /// </summary>
        internal static void TraceCotationsPiece(View vue, Document documentLie, ElementId idPiece, List<Line> bbox) {
            string messageTest = "Vérification de TraceCotationsPiece.";
            bool test = false, testBelge = false;
            SortedDictionary<int, Curve> contour = RecupereContour(documentLie, idPiece);
            GestionnaireStreamWriter.EcritStreamWriter("\n\t-Recuperation du contour, nb de lignes : " + contour.Count);

            // Passing false turns off the per-side logging inside CalculeDirectionsContour.
            SortedDictionary<int, double> dirsContour = CalculeDirectionsContour(vue, contour, out var listeIndicesCotes, false);
            // Fewer than four direction groups stops here before anything is drawn; an empty
            // outline gives none.
            if (dirsContour.Count < 4)
                return;

            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Angles calculés : " + dirsContour.Count);

            // The first group is the longest, or the one CalculeDirectionsContour moved ahead for
            // having more parallel and perpendicular length, so its angle is the reference.
            double premierAngle = dirsContour.ElementAt(0).Value;
            // Each offset angle is folded back into [0, 2π) so it can be compared with the angles
            // from CalculeDirectionsContour. Example: 300° + 90° = 390° becomes 30°, 180° + 180°
            // becomes 0°.
            double premierAnglePlus90 = (premierAngle + Math.PI / 2 >= 2 * Math.PI)
                                            ? premierAngle - 3 * Math.PI / 2
                                            : premierAngle + Math.PI / 2;
            double premierAnglePlus180 = (premierAngle + Math.PI >= 2 * Math.PI)
                                            ? premierAngle - Math.PI
                                            : premierAngle + Math.PI;
            double premierAnglePlus270 = (premierAngle + 3 * Math.PI / 2 >= 2 * Math.PI)
                                            ? premierAngle - Math.PI / 2
                                            : premierAngle + 3 * Math.PI / 2;

            List<int> indicesAngle0 = new List<int>();
            List<int> indicesAnglePlus180 = new List<int>();
            List<int> indicesAnglePlus90 = new List<int>();
            List<int> indicesAnglePlus270 = new List<int>();


            // Each group is tested against the four reference angles by plain difference; where
            // several groups match one angle, the last in key order wins. The first group always
            // matches premierAngle, so indicesAngle0 has an element for First() below, while the
            // other three lists may stay empty and send CreateurCote to its fallback.
            foreach (int etiquette in dirsContour.Keys) {
                double tetaCourant = dirsContour[etiquette];
                if (Math.Abs(tetaCourant - premierAngle) < MesDonnees.angleTolerance) indicesAngle0 = listeIndicesCotes[etiquette];               
                if (Math.Abs(tetaCourant - premierAnglePlus180) < MesDonnees.angleTolerance) indicesAnglePlus180 = listeIndicesCotes[etiquette];               
                if (Math.Abs(tetaCourant - premierAnglePlus90) < MesDonnees.angleTolerance) indicesAnglePlus90 = listeIndicesCotes[etiquette];               
                if (Math.Abs(tetaCourant - premierAnglePlus270) < MesDonnees.angleTolerance) indicesAnglePlus270 = listeIndicesCotes[etiquette]; 
            }

            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Angles calculés : " + dirsContour.Count);

            // The 0°/180° pair uses HouV true and the 90°/270° pair false; both pass the first
            // side of the reference group, which only the barycentre fallback reads to set its ray
            // direction.
            double test1 = CreateurCote(vue, contour, indicesAngle0, indicesAnglePlus180, bbox, indicesAngle0.First(), HouV: true);

            double test2 = CreateurCote(vue, contour, indicesAnglePlus90, indicesAnglePlus270, bbox, indicesAngle0.First(), HouV: false);

            GestionnaireStreamWriter.EcritStreamWriter("\n\t-Cotes tracées ");
            if (Cotateur.fillRoomParameters) {
                // Swapping makes test1 the larger span so the length parameter never gets the
                // smaller value: 3.2 and 5.1 become 5.1 and 3.2.
                if (test2 > test1) {
                    double temp = test1;
                    test1 = test2;
                    test2 = temp;
                }
                // Parameters are written only when the room's document has the same path as the
                // host document; otherwise the method returns here.
                if (GLOBAL.docSource.PathName != documentLie.PathName) return;
                using (Transaction transFillParams = new Transaction(GLOBAL.docSource, "Remplissage des deux plus grandes dimensions")) {
                    transFillParams.Start();
                    documentLie.GetElement(idPiece).get_Parameter(MesDonnees.parametreLongueurPiece).Set(test1);
                    documentLie.GetElement(idPiece).get_Parameter(MesDonnees.parametreLargeurPiece).Set(test2);
                    transFillParams.Commit();
                }
            }
        }

        /// <summary>
        /// Returns the room's boundary loop enclosing the largest area, as curves keyed in boundary
        /// order, or an empty dictionary when there are no loops or every loop has zero area.
        /// </summary>
        internal static SortedDictionary<int, Curve> RecupereContour(Document documentLie, ElementId idPiece) {

            SpatialElement maPiece = documentLie.GetElement(idPiece) as SpatialElement;


            SortedDictionary<int, Curve> maBoucle = new SortedDictionary<int, Curve>();
            IList<IList<BoundarySegment>> bsegs = maPiece.GetBoundarySegments(new SpatialElementBoundaryOptions());

            double maxArea = 0;
            foreach (IList<BoundarySegment> bs in bsegs) {

                SortedDictionary<int, Curve> curve = new SortedDictionary<int, Curve>();
                int etiquette = 0;

                foreach (BoundarySegment b in bs) {
                    etiquette++;
                    // Keys run nbDic, 2·nbDic, 3·nbDic in segment order; with nbDic at 10 a
                    // four-segment loop gets 10, 20, 30 and 40.
                    curve.Add(etiquette * MesDonnees.nbDic, b.GetCurve());
                }
                // Only a strictly larger area replaces the kept loop, so between equal areas the
                // earlier loop stays.
                double aireCourante = CalculeAireCourbe(curve);
                if (aireCourante > maxArea) {
                    maxArea = aireCourante;
                    maBoucle = curve;
                }
            }
            return maBoucle;
        }

        /// <summary>
        /// Groups the outline's sides by direction and orders the groups. Each side gets an angle
        /// in [0, 2π) from the view's right direction towards its up direction; sides within
        /// MesDonnees.angleTolerance share a group whose lengths are summed. Groups are then sorted
        /// by total length, the first tie between neighbours may be reordered, and among the first
        /// three the one with the most parallel and perpendicular length moves to the front.
        /// listeIndicesCotes gives each group's contour keys.
        /// </summary>
        internal static SortedDictionary<int, double> CalculeDirectionsContour(View vue, SortedDictionary<int, Curve> contour,
            out SortedDictionary<int, List<int>> listeIndicesCotes, bool afficheMessages) {
            string message = "Vérification de CalculeDirectionsContour";
            SortedDictionary<int, double> angles = new SortedDictionary<int, double>();
            SortedDictionary<int, double> distances = new SortedDictionary<int, double>();

            listeIndicesCotes = new SortedDictionary<int, List<int>>();

            foreach (int i in contour.Keys) {
                Curve courbe = contour[i];
                XYZ XYZcourbe = courbe.GetEndPoint(1) - courbe.GetEndPoint(0);
                // teta1 is the cosine of the angle between the side and RightDirection, taken as a
                // unit vector.
                double teta1 = XYZcourbe.DotProduct(vue.RightDirection) / XYZcourbe.GetLength();
                double teta = 0;
                // Away from ±1, acos gives 0 to π and a side pointing against UpDirection is
                // mirrored to 2π minus that: a side along −Up has cosine 0, acos π/2 and a
                // negative up product, so teta is 3π/2. Near ±1 the angle is set to exactly 0 or π
                // without calling acos.
                if (1 - Math.Abs(teta1) > 0.000001) {
                    teta = Math.Acos(teta1);
                    double prod_scal_UpDir = XYZcourbe.DotProduct(vue.UpDirection);
                    if (prod_scal_UpDir < 0)
                        teta = 2 * Math.PI - teta;

                }
                else {
                    if (teta1 > 0)
                        teta = 0;
                    else
                        teta = Math.PI;
                }
                message += "\r\n i = " + i + " angle déterminé : " + teta;
                bool flagExiste = false;
                // The side joins the first group within tolerance. distances holds that group's
                // running total, so the group's angle switches to this side's only when the side
                // is longer than all earlier members together.
                foreach (int item in angles.Keys) { 
                    double angleCourant = angles[item];
                    if (Math.Abs(teta - angleCourant) < MesDonnees.angleTolerance) {
                        message += " - Cet angle existe déjà";
                        if (courbe.Length > distances[item]) {
                            angles[item] = teta;
                        }
                        distances[item] += courbe.Length;
                        listeIndicesCotes[item].Add(i);
                        flagExiste = true;
                        break;
                    }
                }
                if (!flagExiste) {
                    message += " - Angle qui n'existe pas. On le créé.";
                    // New keys follow the current largest key: with nbDic at 10, the first group
                    // gets 10, the second 20, the third 2·20 − 10 = 30.
                    int etiquette = CreeEtiquetteSuivante(angles, angles.Keys.DefaultIfEmpty(0).Max());
                    message += " Indice créé " + etiquette;
                    GestionnaireStreamWriter.EcritStreamWriter(message);
                    message = "";
                    angles.Add(etiquette, teta);
                    distances.Add(etiquette, courbe.Length);
                    listeIndicesCotes.Add(etiquette, new List<int> { i });
                }
            }
            if (afficheMessages) GestionnaireStreamWriter.EcritStreamWriter(message);
            message = " Résultat de la recherche des angles : ";
            foreach (int item in angles.Keys) message += "{ " + (angles[item] * 180 / Math.PI) + " ; " + distances[item] + " } ";
            GestionnaireStreamWriter.EcritStreamWriter(message);
            message = "";

            // Exchange sort by descending total length. Values move between keys while keys stay
            // put, and angle, length and side list are swapped together so the three dictionaries
            // stay aligned.
            for (int i = 0; i < angles.Count - 1; i++) {
                for (int j = i + 1; j < angles.Count; j++) {
                    int etiquetteAngle1 = angles.ElementAt(i).Key;
                    int etiquetteAngle2 = angles.ElementAt(j).Key;
                    if (distances[etiquetteAngle1] < distances[etiquetteAngle2]) {
                        double valeurAngle1 = angles[etiquetteAngle1];
                        angles[etiquetteAngle1] = angles[etiquetteAngle2];
                        angles[etiquetteAngle2] = valeurAngle1;
                        double valeurLong1 = distances[etiquetteAngle1];
                        distances[etiquetteAngle1] = distances[etiquetteAngle2];
                        distances[etiquetteAngle2] = valeurLong1;
                        List<int> valListe1 = listeIndicesCotes[etiquetteAngle1];
                        listeIndicesCotes[etiquetteAngle1] = listeIndicesCotes[etiquetteAngle2];
                        listeIndicesCotes[etiquetteAngle2] = valListe1;
                    }
                }
            }
            if (afficheMessages) GestionnaireStreamWriter.EcritStreamWriter(message);
            message = " Résultat après tri à bulle des angles en fonction des longueurs des côtés : ";
            foreach (int item in angles.Keys) message += "{ " + (angles[item] * 180 / Math.PI) + " ; " + distances[item] + " } ";
            if (afficheMessages) GestionnaireStreamWriter.EcritStreamWriter(message);
            message = "";

            bool confirmeOrth1 = false;
            // The last group's neighbour wraps round to the first key.
            for (int i = 0; i < angles.Keys.Count; i++) {
                if (confirmeOrth1) continue; //Puisque les longueurs sont classées en ordre décr.
                confirmeOrth1 = false;                  //Donc tant que l'orthogonalité n'est pas confirmée, on continue.
                int etiquette = angles.ElementAt(i).Key;
                int etiquetteSuivante = EtiquetteSuivante(angles, etiquette);
                if (Math.Abs(distances[etiquette] - distances[etiquetteSuivante]) < MesDonnees.tolerance) {
                    confirmeOrth1 = true;
                    // Of a tied pair, the second moves ahead when its angle is within 90° of
                    // RightDirection, below π/2 or above 3π/2: tied groups at π and 0 become 0
                    // then π.
                    if (angles[etiquetteSuivante] < Math.PI / 2 || angles[etiquetteSuivante] > 3 * Math.PI / 2) {
                        double valeurAngle1 = angles[etiquette];
                        angles[etiquette] = angles[etiquetteSuivante];
                        angles[etiquetteSuivante] = valeurAngle1;
                        double valeurLong1 = distances[etiquette];
                        distances[etiquette] = distances[etiquetteSuivante];
                        distances[etiquetteSuivante] = valeurLong1;
                        List<int> valListe1 = listeIndicesCotes[etiquette];
                        listeIndicesCotes[etiquette] = listeIndicesCotes[etiquetteSuivante];
                        listeIndicesCotes[etiquetteSuivante] = valListe1;
                    }
                }
            }

            // Needs at least three direction groups; with fewer (a room without boundary, say)
            // the directions are returned as they are and the caller skips the room.
            if (angles.Count < 3) return angles;
            // Each of the first three groups starts from its own total and adds the total of every
            // later group at π/2, π or 3π/2 from it, in either order.
            double[] cumulsDistances = { distances[distances.Keys.ElementAt(0)] ,
                                         distances[distances.Keys.ElementAt(1)] ,
                                         distances[distances.Keys.ElementAt(2)] };
            bool sommeDeuxContribueDe1 = false;
            bool sommeTroisContribueDe1 = false;
            // Group 1 or 2 is skipped once an earlier group has counted it, so its cumulative
            // total stays its own length and cannot outrank the group that absorbed it.
            for (int i = 0; i < 3; i++) {
                if (i == 1 && sommeDeuxContribueDe1) continue;
                if (i == 2 && sommeTroisContribueDe1) continue;
                int etiquette = angles.Keys.ElementAt(i);
                double angleDeRef = angles[etiquette];
                for (int j = i + 1; j < angles.Count; j++) {
                    int etiquetteJ = angles.Keys.ElementAt(j);
                    double angleCandidat = angles[etiquetteJ];
                    if (    Math.Abs(angleCandidat - angleDeRef - Math.PI / 2) < MesDonnees.angleTolerance
                        ||  Math.Abs(angleCandidat - angleDeRef - 3 * Math.PI / 2) < MesDonnees.angleTolerance
                        ||  Math.Abs(angleDeRef - angleCandidat - Math.PI / 2) < MesDonnees.angleTolerance
                        ||  Math.Abs(angleDeRef - angleCandidat - 3 * Math.PI / 2) < MesDonnees.angleTolerance
                        ||  Math.Abs(angleCandidat - angleDeRef - Math.PI) < MesDonnees.angleTolerance
                        ||  Math.Abs(angleDeRef - angleCandidat - Math.PI) < MesDonnees.angleTolerance) {
                        if (j == 1) sommeDeuxContribueDe1 = true;
                        if (j == 2) sommeTroisContribueDe1 = true;
                        cumulsDistances[i] += distances[etiquetteJ];
                    }
                }
            }
            int indice0 = angles.Keys.ElementAt(0);
            int indice1 = angles.Keys.ElementAt(1);
            int indice2 = angles.Keys.ElementAt(2);
            // The group with the strictly largest cumulative total takes the front place. Example:
            // groups 45° (10), 0° (8), 180° (8), 90° (7), 270° (7) give 10, 30 and 8, group 2
            // being absorbed by group 1, so 0° and 45° trade places.
            if (cumulsDistances[1] > cumulsDistances[0] && cumulsDistances[1] > cumulsDistances[2]) {
                double valeurAngle1 = angles[indice0];
                angles[indice0] = angles[indice1];
                angles[indice1] = valeurAngle1;

                double valeurLong1 = distances[indice0];
                distances[indice0] = distances[indice1];
                distances[indice1] = valeurLong1;

                List<int> valListe1 = listeIndicesCotes[indice0];
                listeIndicesCotes[indice0] = listeIndicesCotes[indice1];
                listeIndicesCotes[indice1] = valListe1;
            }
            if (cumulsDistances[2] > cumulsDistances[0] && cumulsDistances[2] > cumulsDistances[1]) {
                double valeurAngle1 = angles[indice0];
                angles[indice0] = angles[indice2];
                angles[indice2] = valeurAngle1;

                double valeurLong1 = distances[indice0];
                distances[indice0] = distances[indice2];
                distances[indice2] = valeurLong1;

                List<int> valListe1 = listeIndicesCotes[indice0];
                listeIndicesCotes[indice0] = listeIndicesCotes[indice2];
                listeIndicesCotes[indice2] = valListe1;
            }

            if (afficheMessages) GestionnaireStreamWriter.EcritStreamWriter(message);
            message = " Résultat après recherche des orthogonaux : ";
            foreach (int item in angles.Keys) message += "{ " + (angles[item] * 180 / Math.PI) + " ; " + distances[item] + " } ";
            if (afficheMessages) GestionnaireStreamWriter.EcritStreamWriter(message);
            message = "";
            return angles;
        }

        /// <summary>
        /// Returns a key to insert after etiquette. With fewer than two keys it adds nbDic; after
        /// the largest key it repeats the last gap (keys 10 and 20, from 20: 30); otherwise it
        /// takes the integer midpoint towards the next key (10 and 20 give 15), or 0 when the keys
        /// are adjacent.
        /// </summary>
        internal static int CreeEtiquetteSuivante<T>(SortedDictionary<int, T> dict, int etiquette) {
            int etiquetteCree = 0;
            if (dict.Count() < 2)
                etiquetteCree = etiquette + MesDonnees.nbDic;
            else if (etiquette == dict.Keys.Max()) {
                etiquetteCree = 2 * etiquette - EtiquettePrecedente(dict, etiquette);
            }
            else {
                int etiquetteSuivante = EtiquetteSuivante(dict, etiquette);
                etiquetteCree = (int)((double)(etiquette + etiquetteSuivante) / 2);
                if (etiquetteCree == etiquette) {
                    etiquetteCree = 0;
                }
            }
            return etiquetteCree;
        }

        /// <summary>
        /// Largest key below etiquette, wrapping to the largest key when none is below; the
        /// dictionary must hold a key, as Max on an empty sequence throws.
        /// </summary>
        internal static int EtiquettePrecedente<T>(SortedDictionary<int, T> dict, int etiquette) {
            return dict.Keys.Where(x => x < etiquette).DefaultIfEmpty(dict.Keys.Max()).Max();
        }

        /// <summary>
        /// Smallest key above etiquette, wrapping to the smallest key when none is above, so the
        /// last side's successor is the first.
        /// </summary>
        internal static int EtiquetteSuivante<T>(SortedDictionary<int, T> dict, int etiquette) {
            return dict.Keys.Where(x => x > etiquette).DefaultIfEmpty(dict.Keys.Min()).Min();
        }

        /// <summary>
        /// Draws one dimension for a pair of opposite side groups and returns its length. It tries
        /// the largest perpendicular gap between two facing sides, then the longest chord cut by
        /// rays perpendicular to each side, then a ray through the barycentre.
        /// </summary>
        internal static double CreateurCote(View vue, SortedDictionary<int, Curve> contour, List<int> listeCotes1, List<int> listeCotes2,
                                            List<Line> bbox, int ind0, bool HouV) {
            string message = "Vérification CreateurCote";
            double theMax = 0;
            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t-liste0.Count: " + listeCotes1.Count + "\n\t\t-liste180.Count: " + listeCotes2.Count);

            bool flagCotesTraces = false;
            if (listeCotes1.Count > 0 && listeCotes2.Count > 0) {
                message += "\r\n Liste des horizontales, angle pseudo 0 : ";
                foreach (int item in listeCotes1) message += " " + item;
                message += "\r\n Liste des horizontales, angle pseudo 180 : ";
                foreach (int item in listeCotes2) message += " " + item;
                flagCotesTraces = TrouveCoteMax(contour, listeCotes1, listeCotes2, out var tupCotes);

                message += "\r\n Cotes trouvés : " + flagCotesTraces;

                if (flagCotesTraces) {
                    message += " - " + tupCotes.Item1 + " et " + tupCotes.Item2;
                    GestionnaireStreamWriter.EcritStreamWriter(message);
                    message = "";
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t-Trace cote H: ");

                    theMax = TraiteCoteMax(vue, GLOBAL.docSource, contour, tupCotes, bbox);

                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t-DONE ");
                }
            }
            if (!flagCotesTraces) {
                // Both groups' sides are pooled, so this path also runs when one group is empty.
                List<int> listePlate = listeCotes1.Union(listeCotes2).ToList();
                if (listePlate.Count > 0) {
                    // theLine starts as a stub 1.2 times tolerance long that any real chord
                    // replaces; unless one beats twice tolerance, the barycentre path takes over.
                    Line theLine = Line.CreateBound(new XYZ(), new XYZ(MesDonnees.tolerance * 1.2, 0, 0));
                    foreach (int etiqLigne in listePlate) {
                        double tolAxialPiece = UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_dec_cotes, DisplayUnitType.DUT_CENTIMETERS);
                        // Sides no longer than twice the adv_dec_cotes offset, converted from
                        // centimetres, are skipped, since the ray origin is set that far in from
                        // one end.
                        if (contour[etiqLigne].Length <= 2* tolAxialPiece) continue;
                        XYZ origine = contour[etiqLigne].GetEndPoint(0);
                        bool horizontale = true;
                        // Sides within 45° of bbox[1]'s direction or its opposite count as
                        // horizontal: an angle of 100° lies between 45° and 135°, so that side is
                        // vertical.
                        double angleToOX1 = (contour[etiqLigne].GetEndPoint(1)- contour[etiqLigne].GetEndPoint(0))
                                                            .AngleOnPlaneTo(bbox[1].Direction, XYZ.BasisZ);
                        if (angleToOX1 > Math.PI / 4 && angleToOX1 < 3 * Math.PI / 4 
                            || angleToOX1 > 5 * Math.PI / 4 && angleToOX1 < 7 * Math.PI / 4)
                            horizontale = false;

                        // The ray starts adv_dec_cotes in from the start point when
                        // TesteurDistances returns true, from the end point otherwise.
                        if (TesteurDistances(vue, contour[etiqLigne].GetEndPoint(0), contour[etiqLigne].GetEndPoint(1), bbox, !horizontale)) {
                            
                            origine = contour[etiqLigne].GetEndPoint(0) + tolAxialPiece 
                                    * (contour[etiqLigne].GetEndPoint(1) - contour[etiqLigne].GetEndPoint(0)) 
                                    / (contour[etiqLigne].GetEndPoint(1) - contour[etiqLigne].GetEndPoint(0)).GetLength();
                        }
                        else {
                            
                            origine = contour[etiqLigne].GetEndPoint(1) + tolAxialPiece 
                                    * (contour[etiqLigne].GetEndPoint(0) - contour[etiqLigne].GetEndPoint(1)) 
                                    / (contour[etiqLigne].GetEndPoint(1) - contour[etiqLigne].GetEndPoint(0)).GetLength();
                        }

                        // Crossing the side with Z gives a horizontal perpendicular; its sign does
                        // not matter for an unbound ray.
                        XYZ directionRelev = (contour[etiqLigne].GetEndPoint(0) - contour[etiqLigne].GetEndPoint(1)).CrossProduct(XYZ.BasisZ);

                        Line rayon = Line.CreateUnbound(origine, directionRelev);

                        Line relevCourant = TirRayon(contour, rayon);
                        if (relevCourant.Length > theLine.Length) theLine = relevCourant;
                    }
                    if (theLine.Length > MesDonnees.tolerance * 2) {
                        TraceCote(GLOBAL.docSource, vue, theLine);
                        theMax = theLine.Length;
                    }
                    else theMax = TraceCoteBarycentre(contour, vue, ind0, HouV);
                }
                else {
                    theMax = TraceCoteBarycentre(contour, vue, ind0, HouV);

                }
            }
            return theMax;
        }

        internal static bool TesteurDistances(View vue, XYZ extremite1, XYZ extremite2,
                                            List<Line> bbox, bool horizOuVertic) {
            string message = "Testeur de TesteurDistances";
            bool flagTest = true;
            Line bboxTest;
            Line bboxTest2;
            if (horizOuVertic) {
                bboxTest = bbox[0];
                bboxTest2 = bbox[2];
            }
            else {
                bboxTest = bbox[1];
                bboxTest2 = bbox[3];
            }

            double dist1 = bboxTest.Project(extremite2).Distance;
            double dist2 = bboxTest2.Project(extremite2).Distance;

            // An extremite1 within tolerance of the origin gets distances one more than the larger
            // of extremite2's, so it never wins and the result is false.
            double dist3 = extremite1.GetLength() < MesDonnees.tolerance ?
                                        Math.Max(dist1, dist2) + 1 : bboxTest.Project(extremite1).Distance;

            double dist4 = extremite1.GetLength() < MesDonnees.tolerance ? 
                                        Math.Max(dist1, dist2) + 1 : bboxTest2.Project(extremite1).Distance;


            double[] testDist = { dist3, dist4, dist1, dist2 };

            message += "\r\n Voilà les distances calculées : " + dist3 + " ; " + dist4 + " ; " + dist1 + " ; " + dist2;
            double mindist = dist3;
            int indicemin = 0;
            // Strict comparison keeps the earlier entry on ties, so a tie between the two points
            // favours extremite1.
            for (int i = 1; i < 4; i++) {
                if (testDist[i] < mindist) {
                    mindist = testDist[i];
                    indicemin = i;
                }
            }
            if (indicemin == 0) {
                flagTest = true;
            }
            else if (indicemin == 1) {
                flagTest = true;
            }
            else if (indicemin == 2) {
                flagTest = false;
            }
            else flagTest = false;
            return flagTest;
        }

        /// <summary>
        /// Picks the pair of sides, one per list, with the longest gap from the first side's start
        /// projected onto the second side and back. A pair counts only if that connector's dot
        /// product with the first side's vector is under tolerance and the first side's ends
        /// project onto the second more than twice adv_dec_cotes apart. Returns false and (0, 0)
        /// when none qualifies.
        /// </summary>
        internal static bool TrouveCoteMax(SortedDictionary<int, Curve> contour, List<int> liste1, List<int> liste2, out Tuple<int, int> tupCotes) {
            double longueurMax = 0;
            tupCotes = new Tuple<int, int>(0, 0);
            for (int i = 0; i < liste1.Count; i++) {
                for (int j = 0; j < liste2.Count; j++) {
                    int itop1 = liste1[i];
                    int jtop2 = liste2[j];
                    XYZ xyzTop1 = contour[itop1].GetEndPoint(0);
                    // Projecting onto a bounded side gives its closest point, which sits at an end
                    // when the start does not face the side.
                    XYZ refPoint = contour[jtop2].Project(xyzTop1).XYZPoint;
                    XYZ refLocal = contour[itop1].Project(refPoint).XYZPoint;
                    XYZ debutAnalyse = contour[itop1].GetEndPoint(1);
                    XYZ refDebutAnalyse = contour[jtop2].Project(debutAnalyse).XYZPoint;
                    if ((refLocal - refPoint).DotProduct(contour[itop1].GetEndPoint(1) - contour[itop1].GetEndPoint(0)) < MesDonnees.tolerance
                        && (refDebutAnalyse - refPoint).GetLength() > 2 * UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_dec_cotes, DisplayUnitType.DUT_CENTIMETERS)) {

                        double longueurLocale = (refLocal - refPoint).GetLength();
                        if (longueurLocale > longueurMax) {
                            longueurMax = longueurLocale;
                            tupCotes = new Tuple<int, int>(itop1, jtop2);
                        }
                    }
                }
            }
            return longueurMax == 0 ? false : true;
        }

        /// <summary>
        /// Places the dimension line perpendicular between the two chosen sides. It starts from the
        /// end nearer the bbox, then slides adv_dec_cotes centimetres along the first side, towards
        /// its other end.
        /// </summary>
        internal static double TraiteCoteMax(View vue, Document documentHote, SortedDictionary<int, Curve> contour, Tuple<int, int> tupCotes, List<Line> bbox) {
            XYZ refInferieur = new XYZ();
            XYZ refLocal = new XYZ();

            XYZ xyzTop1 = contour[tupCotes.Item1].GetEndPoint(0);

            XYZ refPoint = contour[tupCotes.Item2].Project(xyzTop1).XYZPoint;

            XYZ finAnalyse = contour[tupCotes.Item1].GetEndPoint(1);
            XYZ refFinAnalyse = contour[tupCotes.Item2].Project(finAnalyse).XYZPoint;

            bool horizontale = true;
            // The same 45° split as in CreateurCote, taken here on the side's reversed vector.
            double angleToOX1 = (xyzTop1 - finAnalyse).AngleOnPlaneTo(bbox[1].Direction, XYZ.BasisZ);
            if (angleToOX1 > Math.PI / 4 && angleToOX1 < 3 * Math.PI / 4 
                || angleToOX1 > 5 * Math.PI / 4 && angleToOX1 < 7 * Math.PI / 4)
                horizontale = false;

            // Of the two projections on the second side, the one TesteurDistances finds nearer the
            // bbox becomes the dimension's end there.
            bool depuisDebut = TesteurDistances(vue, refPoint, refFinAnalyse, bbox, !horizontale);
            if (depuisDebut) refInferieur = refPoint;
            else refInferieur = refFinAnalyse;


            // Projecting back onto the first side gives the facing end, so between parallel sides
            // the line is perpendicular to both.
            refLocal = contour[tupCotes.Item1].Project(refInferieur).XYZPoint;


            XYZ direction = contour[tupCotes.Item1].GetEndPoint(1) - contour[tupCotes.Item1].GetEndPoint(0);
            // From the end point's reference the dimension moves back along the side, so it stays
            // on the span both sides share.
            if (!depuisDebut) direction = -direction;

            // The shift is adv_dec_cotes centimetres in Revit's internal feet: 30.48 cm would move
            // both ends by 1 foot.
            direction = direction / direction.GetLength() * UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_dec_cotes, DisplayUnitType.DUT_CENTIMETERS);

            refInferieur = refInferieur + direction;

            refLocal = refLocal + direction;

            Line ligneCotation = Line.CreateBound(refInferieur, refLocal);
            TraceCote(documentHote, vue, ligneCotation);
            return ligneCotation.Length;
        }

        /// <summary>
        /// Creates one dimension along ligneCotation in its own transaction, so no other
        /// transaction may be open on documentHote. Two detail lines, 1.2 times tolerance long and
        /// perpendicular to the dimension, are drawn at its ends and serve as the references it
        /// measures between.
        /// </summary>
        internal static void TraceCote(Document documentHote, View vue, Line ligneCotation) {
            XYZ directionSupport = ligneCotation.Direction.CrossProduct(XYZ.BasisZ);
            directionSupport = directionSupport * MesDonnees.tolerance * 1.2 / directionSupport.GetLength();

            Line ligneSupport1 = Line.CreateBound(ligneCotation.GetEndPoint(0), ligneCotation.GetEndPoint(0) + directionSupport);
            Line ligneSupport2 = Line.CreateBound(ligneCotation.GetEndPoint(1), ligneCotation.GetEndPoint(1) + directionSupport);

            // The supports are built from the untransformed line, then all three lines go through
            // MesDonnees.tf together.
            ligneCotation = ligneCotation.CreateTransformed(MesDonnees.tf) as Line;
            ligneSupport1 = ligneSupport1.CreateTransformed(MesDonnees.tf) as Line;
            ligneSupport2 = ligneSupport2.CreateTransformed(MesDonnees.tf) as Line;

            using (Transaction transCreeCote = new Transaction(documentHote, "Trace les cotations")) {
                transCreeCote.Start();
                DetailCurve ligneSupDim1 = documentHote.Create.NewDetailCurve(vue, ligneSupport1);
                DetailCurve ligneSupDim2 = documentHote.Create.NewDetailCurve(vue, ligneSupport2);

                ReferenceArray referenceDim = new ReferenceArray();
                referenceDim.Append(ligneSupDim1.GeometryCurve.Reference);
                referenceDim.Append(ligneSupDim2.GeometryCurve.Reference);


                Dimension dimAMettre = documentHote.Create.NewDimension(vue, ligneCotation, referenceDim);
                
                // Without a type from RecuperateurPresentation the dimension keeps Revit's default
                // type.
                if (RecuperateurPresentation.dimType != null) {
                    dimAMettre.DimensionType = RecuperateurPresentation.dimType;
                }
                transCreeCote.Commit();
            }
        }

        /// <summary>
        /// Returns the longest segment between any two points where the unbound ray meets the
        /// outline, testing every pair and taking only the first point of each side's result. With
        /// fewer than two hits it returns a stub 1.2 times tolerance long at the origin.
        /// </summary>
        internal static Line TirRayon(SortedDictionary<int, Curve> contour, Line rayon) {
            List<XYZ> intersections = new List<XYZ>();
            foreach (int etiquette in contour.Keys) {
                if (contour[etiquette].Intersect(rayon, out IntersectionResultArray resultats) == SetComparisonResult.Overlap) {
                    intersections.Add(resultats[0].XYZPoint);
                }
            }
            double valTmp = 0;
            Line dimTmp = Line.CreateBound(new XYZ(), new XYZ(MesDonnees.tolerance * 1.2, 0, 0));
            for (int i = 0; i < intersections.Count - 1; i++) {
                for (int j = i + 1; j < intersections.Count; j++) {
                    double valCourante = (intersections[i] - intersections[j]).GetLength();
                    if (valCourante > valTmp) {
                        valTmp = valCourante;
                        dimTmp = Line.CreateBound(intersections[i], intersections[j]);
                    }
                }
            }
            return dimTmp;
        }

        /// <summary>
        /// Fallback: casts a ray through the barycentre of the sides' start points, along side ind0
        /// when HouV is false or perpendicular to it when true, and draws the longest chord it cuts
        /// whatever its length.
        /// </summary>
        internal static double TraceCoteBarycentre(SortedDictionary<int, Curve> contour, View vue, int ind0, bool HouV) {
            List<XYZ> listeXYZ = new List<XYZ>();
            foreach (Curve curv in contour.Values) listeXYZ.Add(curv.GetEndPoint(0));

            XYZ barycentre = UTILS_polygones.CalculeBarycentrePolygone(listeXYZ);

            XYZ directionIntersect = contour[ind0].GetEndPoint(1) - contour[ind0].GetEndPoint(0);
            if (HouV) directionIntersect = directionIntersect.CrossProduct(XYZ.BasisZ);

            Line zeRayon = Line.CreateUnbound(barycentre, directionIntersect);

            Line ligneCotation = TirRayon(contour, zeRayon);

            TraceCote(GLOBAL.docSource, vue, ligneCotation);
            return (ligneCotation.Length);
        }

        /// <summary>
        /// Area enclosed by the curves' endpoints, by the shoelace formula on X and Y, each curve
        /// counted as its chord. The unit square (0,0), (1,0), (1,1), (0,1) gives terms 0, 0.5, 0.5
        /// and 0, so 1; null or empty input gives 0.
        /// </summary>
        internal static double CalculeAireCourbe(SortedDictionary<int, Curve> polygone) {
            double aire = 0;
            if (polygone == null) return aire;
            foreach (KeyValuePair<int, Curve> curve in polygone) {
                // The first curve's predecessor wraps to the last, closing the loop.
                int etiquettePrecedente = EtiquettePrecedente(polygone, curve.Key);
                // A gap wider than tolerance between the previous end and this start adds its own
                // closing term, so the area still spans the gap.
                if ((polygone[etiquettePrecedente].GetEndPoint(1) - curve.Value.GetEndPoint(0)).GetLength() > MesDonnees.tolerance) {
                    MesDonnees.numeroErreur = 386;  //"Contour erroné sur la courbe 'Indice - 1'.\nLe procédé va quand même obtenir la surface
                    //  au détriment de certaines courbes."
                    XYZ p1 = polygone[etiquettePrecedente].GetEndPoint(1);
                    XYZ p2 = curve.Value.GetEndPoint(0);
                    aire += 0.5 * (p1.X * p2.Y - p1.Y * p2.X);
                }
                XYZ p3 = curve.Value.GetEndPoint(0);
                XYZ p4 = curve.Value.GetEndPoint(1);
                aire += 0.5 * (p3.X * p4.Y - p3.Y * p4.X);

            }
            // The sign follows the winding direction, so the absolute value is returned.
            aire = (aire >= 0) ? aire : -aire;
            return aire;
        }

    }
}
