using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using NetTopologySuite.Geometries;

namespace PDV
{
    /// <summary>
    /// Classe Boucle (liste de points pour reindre un vecteur) <para>Permet de faire des calculs sur les boucles de points</para>
    /// </summary>
    internal class Boucle
    {
        //Liste des points de la boucle
        List<Coordonnee> _listeSommets = new List<Coordonnee>();
        /// <summary>
        /// Constructeur d'une boucle à partie d'une liste de points Coordonnee
        /// </summary>
        /// <param name="listeSommets"></param>
        internal Boucle(List<Coordonnee> listeSommets)
        {
            // The caller's list itself is kept, so the simplification methods modify that list in
            // place.
            _listeSommets = listeSommets;
        }
        /// <summary>
        /// Constructeur d'une boucle à partir d'une liste de NetTopologySuite.Geometries.Coordinate
        /// </summary>
        /// <param name="listeSommets"></param>
        internal Boucle(List<Coordinate> listeSommets)
        {
            for (int i = 0; i < listeSommets.Count(); i++)
            {
                _listeSommets.Add(new Coordonnee(listeSommets[i]));
            }
        }
        /// <summary>
        /// Constructeur d'une boucle à partir d'un contour fermé de courbes Autodesk.Revit.DB.Curve indexées
        /// </summary>
        /// <param name="contour"></param>
        internal Boucle(SortedDictionary<int, Autodesk.Revit.DB.Curve> contour)
        {
            // Only the start point of each curve is kept, taken in key order. Each curve is
            // assumed to end where the next one begins, and arcs are reduced to their chords.
            foreach (int i in contour.Keys)
            {
                _listeSommets.Add(new Coordonnee(contour[i].GetEndPoint(0)));
            }
        }
        /// <summary>
        /// Retourne la liste des sommets des boucles sous le format appelé :List<Coordonnee>
        /// </summary>
        internal List<Coordonnee> listeSommets
        {
            get { return _listeSommets; }
            set { _listeSommets = value; }
        }
        /// <summary>
        /// Retourne le nombre d'éléments dans la liste de points
        /// </summary>
        /// <returns></returns>
        internal int Count()
        {
            return _listeSommets.Count();
        }
        /// <summary>
        /// Retourne le sommet numéro i <para>Si i=0 retourne S0</para><para>Si i= -1 retourne S(n-1) le dernier sommet de la boucle</para>
        /// </summary>
        /// <param name="numero"></param>
        /// <returns></returns>
        internal Coordonnee Sommet(int numero)
        {
            // The index wraps in both directions. For example, with 5 vertices, -1 gives 4 and 7
            // gives 2. An empty loop makes the modulo divide by zero.
            int numeroBis = (numero < 0 ? ((numero % Count()) + Count()) : ((numero) % Count()));
            return _listeSommets[numeroBis];
        }
        /// <summary>
        /// Méthode qui retourne le côte numéro i entre Si et S(i+1) <para>Si On demande la côté i=n-1 (n est le nombre de sommet de la boucle) c'est le côté entre S(n-1) et S0 ou i= -1 correspond au même côte</para>
        /// </summary>
        /// <param name="numero"></param>
        /// <returns></returns>
        internal Segment2D Cote(int numero)
        {
            int numeroBis = (numero < 0 ? ((numero % Count()) + Count()) : ((numero) % Count()));
            // The last side closes the loop back to S0.
            int numeroTer = numeroBis == (_listeSommets.Count() - 1) ? 0 : numeroBis + 1;
            return new Segment2D(_listeSommets[numeroBis], _listeSommets[numeroTer]);
        }
        /// <summary>
        /// Méthode d'affichage de l'aire de la boucle <para>Attention, il faut que la boucle soit orientée dans le sens trigonométrique (anti-horraire), sinon l'aire est à l'opposée de ce qu'il devrais être</para>
        /// <para>Méthode de calcul : fomrule de Gauss pour le calcul d'aire d'un polygone (boucle en l'occurence)</para>
        /// </summary>
        internal double aire
        {
            get
            {
                double aire = 0;
                //attention l'orientation de la boucle doit être dans le sens anti-horraire
                for (int i = 0; i < _listeSommets.Count(); i++)
                {
                    int j = i == _listeSommets.Count() - 1 ? 0 : i + 1;
                    // This is the shoelace formula. The sign is dropped below, so the area is
                    // positive for either orientation. For example, the unit square gives 1.
                    aire += 0.5*(_listeSommets[i].X*_listeSommets[j].Y - _listeSommets[i].Y*_listeSommets[j].X);
                }
                if (aire < 0) { aire = -aire; }
                return aire;
            }
        }
        /// <summary>
        /// Calcul du périmetre de la boucle <para>Somme des longueurs entre deux sommets successifs de la boucle</para>
        /// </summary>
        internal double perimetre
        {
            get
            {
                double perimetre = 0;
                for (int i = 0; i < _listeSommets.Count(); i++)
                {
                    int s1 = i == (_listeSommets.Count() - 1) ? 0 : i + 1;
                    perimetre += (_listeSommets[i] - _listeSommets[s1]).longueur;
                }
                return perimetre;
            }
        }
        /// <summary>
        /// Calcul des coordonnées du centre de la boucle (barycentre des sommets pond;éré par les aires de triangles)
        /// </summary>
        internal Coordonnee Centre
        {
            get
            {
                //variables pour le calcul de la position du centre de gravité
                double Cx = 0;
                double Cy = 0;
                // The sums below are signed, so they are divided by the signed area: negative for a
                // clockwise loop.
                double aireSignee = 0;
                for (int i = 0; i < _listeSommets.Count(); i++)
                {
                    Coordonnee ptJ = _listeSommets[i];
                    int k = i == (_listeSommets.Count() - 1) ? 0 : i + 1;
                    Coordonnee ptK = _listeSommets[k];
                    // This is the polygon centroid formula. For example, the square (0,0), (2,0),
                    // (2,2), (0,2) gives (1, 1). A loop with zero area makes this divide by zero.
                    double facteur = ptJ.X * ptK.Y - ptK.X * ptJ.Y;
                    Cx += (ptJ.X + ptK.X) * facteur;
                    Cy += (ptJ.Y + ptK.Y) * facteur;
                    aireSignee += 0.5 * facteur;
                }
                Cx = Cx / (6 * aireSignee);
                Cy = Cy / (6 * aireSignee);
                return new Coordonnee(Cx, Cy);
            }
        }
        /// <summary>
        /// Méthode qui retourne les coordonnées du pooint qui est à la position du paramètre donné en entrée <para>Le paramètre le long des segments</para>
        /// <para>Le parametre est détérminé de sorte que chaque sommet de la boucle ait un paramètre correspond à la longueur de la boucle depuis le premier sommet S0 qui a donc un paramètre nul <para>Le parcours migre des indexes successifs de la boucle jusqu'à qu'on arrive sur le côté qui contient la position du parametre</para>
        /// </summary>
        /// <param name="parametre"></param>
        /// <param name="afficheMessage"></param>
        /// <returns>les coordonnées du point à la position du paramètre</returns>
        internal Coordonnee PointParParametre(double parametre, bool afficheMessage = false)
        {
            string affiche = $"Vérification PointParparametre pour parametre = {parametre}";
            double parametreBis;
            if (parametre >= 0)
            {
                // The parameter is reduced modulo the perimeter.
                parametreBis = parametre % perimetre;
            }
            else
            {
                // A negative parameter is moved into the perimeter range, for example -1 with a
                // perimeter of 10 gives 9.
                parametreBis = (parametre % perimetre + perimetre) % perimetre;
            }
            affiche += $"\r\n parametreB = {parametreBis}";
            //boucle pour trouver le bon tronçon
            int n = 0;
            double parametreTemp = 0;
            Coordonnee pointFinal = null;
            //on sort immédiatement si pour n=0, kparametre est égal au périmètre, car alors on a fait le tour de la Boucle
            while (parametreTemp < perimetre)
            {
                //trucage pour rendre la boucle circulaire si le numero du sommet final deasse le nombre de sommet
                int k = n == _listeSommets.Count() - 1 ? 0 : n + 1;
                affiche += $"\r\n\t i={n}, iS = {k}, sommet1 = {_listeSommets[n]}, sommet2 = {_listeSommets[k]}, longueurTemp = {parametreTemp} et longueur du morceau = {(_listeSommets[k] - _listeSommets[n]).longueur}";
                // The first side whose cumulative end length exceeds the reduced parameter is the
                // side that contains the point.
                if ((parametreTemp + (_listeSommets[k] - _listeSommets[n]).longueur) > parametreBis)
                {
                    //cas où c'est le morceau qu'il nous fallait
                    Coordonnee directionN = (_listeSommets[k] - _listeSommets[n]);
                    pointFinal = _listeSommets[n] + ((parametreBis - parametreTemp) * directionN / directionN.longueur);
                    break;
                }
                parametreTemp += (_listeSommets[k] - _listeSommets[n]).longueur;
                n = k;
            }
            if (afficheMessage) { UTILS.GestionnaireStreamWriter.EcritStreamWriter(affiche); }
            // Null is returned when no side matched. Callers must handle null.
            if (pointFinal == null) { return null; }
            return pointFinal;
        }
        /// <summary>
        /// Méthode qui donne le parametre (la longueur parcourue depuis S0 le premier sommet) de l'indice du sommets donné en entrée
        /// </summary>
        /// <param name="numeroSommet"></param>
        /// <returns></returns>
        internal double ParametreSommet(int numeroSommet)
        {
            //pour numero = 0 on renvoi O
            double parametre = 0;
            // This sums the sides from S0 up to the given vertex. The index i+1 does not wrap, so
            // numeroSommet must be at most Count() - 1. For example, on a square of side 2, vertex
            // 2 gives 4.
            for (int i = 0; i < numeroSommet; i++)
            {
                Segment2D seg = new Segment2D(_listeSommets[i], _listeSommets[i+1]);
                parametre += seg.longueur;
            }
            return parametre;
        }
        /// <summary>
        /// Comment retrouver le paramètre d'un point de la boucle
        /// </summary>
        /// <param name="coord"></param>
        /// <returns></returns>
        internal double ParametrePourPoint(Coordonnee coord)
        {
            //on commence par trouver le segment le plus proche du sommet en entrée
            double distanceMini = 1E13;
            Coordonnee projetMini = new Coordonnee(0, 0);
            int sommetPrecedantIndice = 0;
            for (int i = 0; i < _listeSommets.Count(); i++)
            {
                int j = i == _listeSommets.Count() - 1 ? 0 : i + 1;
                Segment2D seg = new Segment2D(_listeSommets[i], _listeSommets[j]);
                // Projection clamps to the side, so this is the distance to the segment. On a tie
                // the earliest side is kept.
                double distTemp = (seg.Projection(coord) - coord).longueur;
                if (distTemp < distanceMini)
                {
                    projetMini = seg.Projection(coord);
                    distanceMini = distTemp;
                    sommetPrecedantIndice = i;
                }
            }
            //on trouve ensuite la longueur de la boucle entre le premier sommet et le sommet précédant le projeté, puis on lui ajoite la longueur entre ce dernier sommet et le point en entrée
            return ParametreSommet(sommetPrecedantIndice) + (projetMini - _listeSommets[sommetPrecedantIndice]).longueur;
        }
        /// <summary>
        /// Comment avoir la normale intététrieure (sachant que la boucle est dans le sens trigo et que la normale est unitaire) à la boucle depuis un parametre donné le long du perimetre
        /// </summary>
        /// <param name="parametre"></param>
        /// <returns></returns>
        internal Coordonnee NormaleInterieureAuParametre(double parametre)
        {
            //on va d'abord trouver le segment du périmètre qui contient le point au parametre donné
            double parametreTemp = 0;
            int n = 0;
            Segment2D cote = null;
            Coordonnee pointParametre = new Coordonnee(0, 0);
            while (parametreTemp < perimetre)
            {
                int k = n == _listeSommets.Count() - 1 ? 0 : n + 1;
                if ((parametreTemp + (_listeSommets[k] - _listeSommets[n]).longueur) > parametre)
                {
                    //cas où c'est le morceau qu'il nous fallait
                    cote = new Segment2D(_listeSommets[n], _listeSommets[k]);
                    pointParametre = _listeSommets[n] + (parametre - parametreTemp) * cote.Direction;
                    break;
                }
                parametreTemp += (_listeSommets[k] - _listeSommets[n]).longueur;
                n = k;
            }
            //on trouve ensuite la normale sachant que la boucle est dans le sens trigo en prenant le vecteur tangent au côte
            Coordonnee normale = new Coordonnee(cote.Direction.Y, -(cote.Direction.X));
            //un test pour verifier si le point dans le sens de la normale choisie est bien un point intérieur à la boucle
            Coordonnee pointTest = pointParametre + normale * UTILS.MesDonnees.tolerance;
            // The normal is flipped if a point pushed by the tolerance along it is not inside, so
            // the result does not depend on the loop orientation. If no side matched, cote is
            // still null and the code throws before reaching this test.
            if (!this.PointInterieurBoucle(pointTest))
            {
                normale = normale * -1;
            }
            return normale;
        }
        /// <summary>
        /// Méthode d'identification pour savoir si un point est à l'intérieur ou en dehors d'un contour fermé
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        internal bool PointInterieurBoucle(Coordonnee point)
        {
        // on tire un vecteur dont l'origine est le point à tester et dont l'autre point est le milieu de côté le plus lointain en comptant le nombre de bords croisés

        var maxSommet = new Coordonnee(0, 0);
            // The test casts a segment from the point to the farthest side midpoint and counts the
            // sides it crosses (even-odd rule).
            double maxDist = 0;
            Segment2D segAux;
            int numInter;
            // boucle pour trouver le milieu de côté le plus éloigné
            //On boucle sur les bords plutôt que sur les sommets, car il y a des cas d'erreurs si le point en entrée est décalé wrt à un sommet
            for (int i = 0; i < _listeSommets.Count; i++)
            {
                var seg = Cote(i);
                var projete = seg.Projection(point);
                //cas où le projeté du point est sur le côté
                if ((projete - point).longueur < 1E-12)
                {
                    // A point lying on the boundary counts as inside.
                    return true;
                }
                // cas où le point ne rentre pas dans un prolème de projection pour le calcul d'orientation
                var milieuSeg = (seg.P0 + seg.P1)*0.5;
                var dist = (milieuSeg - point).longueur;
                if (dist > maxDist)
                {
                    maxSommet = milieuSeg;
                    maxDist = dist;
                }
            }
            segAux = new Segment2D(point, maxSommet);
            // nombre d'intersections
            numInter = 0;
            for (int i = 0; i < _listeSommets.Count; i++)
            {

                if (segAux.Intersection(Cote(i)) != null)
                    numInter++;
            }
            // nombre pair d'intersections <=> en dehors du polygone
            if ((numInter % 2) == 0) { return false; }
            // nombre impair d'intersections <=> à l'intérieur du polygone
            return true;
        }
        /// <summary>
        /// Methode qui donne la distance entre le point et le projeté le plus proche sur la boucle, en renvoyant par référence le numero du côte (Segment2D) sur lequel se trouve le projeté ainsi que les coordonnées du projeté
        /// </summary>
        /// <param name="point"></param>
        /// <param name="numeroCote"></param>
        /// <param name="projete"></param>
        /// <returns></returns>
        internal double DistancePointBoucle(Coordonnee point, out int numeroCote, out Coordonnee projete)
        {
            projete = null;
            numeroCote = 0;
            // On an empty loop the distance stays 1E12 and projete stays null.
            double distance = 1E12;
            for (int i = 0; i < _listeSommets.Count(); i++)
            {
                Segment2D cote = Cote(i);
                double distTemp = (cote.Projection(point) - point).longueur;
                if (distTemp < distance)
                {
                    distance = distTemp;
                    projete = cote.Projection(point);
                    numeroCote = i;
                }
            }
            return distance;
        }
        /// <summary>
        /// Méthode de simplification des premiers sommets de la boucle, en supprimant les sommets qui sont à proximité de la droite l'encadrant
        /// </summary>
        internal void SimplificationDouglasPeucker(double precision, bool afficheMessage = false)
        {
            string affiche = "\r\n\t\t\t\t Vérification de SimplificationDouglasPeucker";
            affiche += $"\r\n\t\t\t\t Contour en entrée à {_listeSommets.Count()} sommets";
            int tailleInitiale = _listeSommets.Count();
            int compteur = 0;
            // This makes one pass of tailleInitiale steps over consecutive triples A, M, B. M is
            // removed when it lies closer than precision to the chord AB. After a removal compteur
            // does not advance, so the same A is tested against the next vertex.
            for(int j=0; j < tailleInitiale; j++)
            {
                affiche += $"\r\n\t\t\t\t\t compteur={compteur}";
                Coordonnee pointA = _listeSommets[compteur];
                int k = compteur == _listeSommets.Count() - 1 ? 0 : compteur + 1;
                Coordonnee pointM = _listeSommets[k];
                int l = k == _listeSommets.Count() - 1 ? 0 : k + 1;
                Coordonnee pointB = _listeSommets[l];
                Segment2D segPrinc = new Segment2D(pointA, pointB);
                //par defaut la distance entre le point à tester et sa projection est supérieur au seuil, comme ca s'il n'y "a pas de projeteé, le point est consideré comme un bon sommet (à garder)
                double distance = precision+1;
                // Projection returns null only when A and B coincide; M is then kept.
                if (segPrinc.Projection(pointM) != null) { distance = (segPrinc.Projection(pointM) - pointM).longueur; }
                affiche += " distance " + distance.ToString();
                // RemoveAt shifts the later indices down by one, which is why k and l are
                // recomputed on each step.
                if (distance < precision) { _listeSommets.RemoveAt(k);  affiche += $" - n° {k} SUPPRIME"; }
                else { compteur += 1; }
            }
            affiche += $"\r\n\t\t\t\t Contour en sortie à {_listeSommets.Count()} sommets";
            if (afficheMessage) { UTILS.GestionnaireStreamWriter.EcritStreamWriter(affiche); }
        }

        /// <summary>
        /// Methode de simplification par Visvalingam
        /// </summary>
        /// <param name="precisionAire">le seuil d'aire en dessous duquel on supprime le sommet</param>
        /// <param name="afficheMessage"></param>
        internal void SimplificationVisvalingam(double precisionAire, bool afficheMessage = false)
        {
            string affiche = "\r\n\t\t\t\t Vérification de SimplificationVisvalingam";
            affiche += $"\r\n\t\t\t\t Contour en entrée à {_listeSommets.Count()} sommets";
            
            //Etape 1 : on calcule l'aire entre les sommets
            List<double> listeAires = new List<double>();
            // Each vertex is scored by the area of the triangle it forms with its two neighbours.
            for (int i = 0; i < Count(); i++)
            {
                int j = i == Count() - 1 ? 0 : i + 1;
                int k= i == 0 ? Count() - 1 : i - 1;
                var triangle = new Boucle(new List<Coordonnee>() { _listeSommets[k], _listeSommets[i], _listeSommets[j] });
                listeAires.Add(triangle.aire);
            }
            //Etape 2 : on met en route le coeur de l'algorithme
            affiche += "\r\n\t\t\t\t Coeur d'algorithme";
            bool nonTermine = true;
            do
            {
                //Etap 2.1 : on regarde l'aire la plus petite entre les sommets
                double petiteAire = Double.MaxValue;
                int iPetiteAire = 0;
                int j;
                for (j = 0; j < listeAires.Count(); j++)
                {
                    if (listeAires[j] < petiteAire)
                    {
                        petiteAire = listeAires[j];
                        iPetiteAire = j;
                    }
                }
                affiche += $"\r\n\t\t\t\t\t Aire mini : {UnitUtils.ConvertFromInternalUnits(petiteAire, DisplayUnitType.DUT_SQUARE_METERS)} pour l'indice {iPetiteAire}";
                // The vertex with the smallest area is removed repeatedly until the smallest
                // remaining area is at least precisionAire, or three vertices remain. Areas are in
                // Revit internal units (square feet); the conversion to square metres is only for
                // the log.
                if (petiteAire < precisionAire && Count() > 3)
                {
                    //Etape 2.2 : suppression du sommet et de l'aire correspondant au sommet
                    _listeSommets.RemoveAt(iPetiteAire);
                    listeAires.RemoveAt(iPetiteAire);
                    //voici le code pour le calcul des nouvelles aires des sommets avec l'ancêtre et le successeur
                    int i1 = iPetiteAire == Count() ? 0 : iPetiteAire;
                    int iS = i1 == Count() - 1 ? 0 : i1 + 1; ;
                    int iP = i1 == 0 ? Count() - 1 : i1 - 1;
                    affiche += $"\r\n i={i1}, iS={iS}, iP={iP} et Count()={Count()} ";
                    if (afficheMessage) { UTILS.GestionnaireStreamWriter.EcritStreamWriter(ref affiche); }
                    var triangle = new Boucle(new List<Coordonnee>() { _listeSommets[iP], _listeSommets[i1], _listeSommets[iS] });
                    listeAires[i1] = triangle.aire;
                    affiche += $" - aire recalculée pour {i1} : {UnitUtils.ConvertFromInternalUnits(listeAires[i1], DisplayUnitType.DUT_SQUARE_METERS)}m2";
                    //étape 2.3 recalcul de l'aire du troisième sommet impacté (le sommet précédant)
                    i1 = i1 == 0 ? Count() - 1 : i1 - 1;
                    iS = i1 == Count() - 1 ? 0 : i1 + 1; ;
                    iP = i1 == 0 ? Count() - 1 : i1 - 1;
                    triangle = new Boucle(new List<Coordonnee>() { _listeSommets[iP], _listeSommets[i1], _listeSommets[iS] });
                    listeAires[i1] = triangle.aire;
                    affiche += $" - aire recalculée pour {i1} : {UnitUtils.ConvertFromInternalUnits(listeAires[i1], DisplayUnitType.DUT_SQUARE_METERS)}m2";
                }
                else
                {
                nonTermine = false;
            }

            //Etape 3 : recommencer l'étape 2 tant qu'il reste des sommets à supprimer
        } while (nonTermine);

            affiche += $"\r\n\t\t\t\t Contour en sortie à {_listeSommets.Count()} sommets";
            if (afficheMessage) { UTILS.GestionnaireStreamWriter.EcritStreamWriter(affiche); }
        }

        /// <summary>
        /// Comment retourner une boucle au format CurveLoop de Revit API à partir d'une liste de sommets
        /// </summary>
        /// <returns></returns>
        internal CurveLoop ConvertitCurveLoop()
        {
            // Line.CreateBound throws if two consecutive vertices are nearly coincident.
            CurveLoop curveLoop = new CurveLoop();
            for (int n = 0; n < _listeSommets.Count(); n++)
            {
                int k = n == listeSommets.Count() - 1 ? 0 : n + 1;
                Line ligne = Line.CreateBound(_listeSommets[n].ConvertitXYZ(),
                                    _listeSommets[k].ConvertitXYZ());
                curveLoop.Append(ligne);
            }
            return curveLoop;
        }
    }
}
