using System;
using NetTopologySuite.Geometries;
using Autodesk.Revit.DB;

namespace PDV
{
    /// <summary>
    /// Classe d'un segment en 2D (i.e. un segment de longueur non nulle) <para>Permet de faire des calculs avec les segements</para>
    /// </summary>
    internal class Segment2D
    {
        /// <summary>
        /// Premier point du segment
        /// </summary>
        internal Coordonnee P0 { get; set; }
        /// <summary>
        /// Deuxième point du segment
        /// </summary>
        internal Coordonnee P1 { get; set; }
        /// <summary>
        /// Constructeur classique d'un segment à partir de deux points
        /// </summary>
        /// <param name="c0"></param>
        /// <param name="c1"></param>
        internal Segment2D(Coordonnee c0, Coordonnee c1)
        {
            // The segment keeps references to the given points rather than copies, so moving one
            // of those points also moves the segment.
            P0 = c0;
            P1 = c1;
        }
        /// <summary>
        /// Constructeur d'un segment à partir de points NetTopologySuite.Geometries.Coordinate
        /// </summary>
        /// <param name="c0"></param>
        /// <param name="c1"></param>
        internal Segment2D(Coordinate c0, Coordinate c1)
        {
            P0 = new Coordonnee(c0);
            P1 = new Coordonnee(c1);
        }
        /// <summary>
        /// Constructeur d'un segment à partir d'un segment de NetTopologySuite.Geometries.LineSegment
        /// </summary>
        /// <param name="ligne"></param>
        internal Segment2D(LineSegment ligne)
        {
            P0 = new Coordonnee(ligne.P0);
            P1 = new Coordonnee(ligne.P1);
        }
        /// <summary>
        /// Constructeur d'un segment à partir d'une ligne de Autodesk.Revit.DB.Line
        /// </summary>
        /// <param name="ligne"></param>
        internal Segment2D(Line ligne)
        {
            P0 = new Coordonnee(ligne.GetEndPoint(0));
            P1 = new Coordonnee(ligne.GetEndPoint(1));
        }
        /// <summary>
        /// Comment obtenir le vecteur directeur unitaire du segment
        /// </summary>
        internal Coordonnee Direction
        {
            get
            {
                // When P0 equals P1 this divides by zero and gives NaN components.
                var direction = (P1 - P0) / (P1 - P0).longueur;
                return direction;
            }
        }
        /// <summary>
        /// Comment obtenir la longueur du segment
        /// </summary>
        internal double longueur
        {
            get
            {
                var longueur = (P1 - P0).longueur;
                return longueur;
            }
        }
        /// <summary>
        /// Comment avoir les coordonnées du milieu du segment
        /// </summary>
        internal Coordonnee Milieu
        {
            get
            {
                // For example, (0, 0)-(2, 4) gives (1, 2).
                var milieu = (P0 + P1) * 0.5;
                return milieu;
            }
        }
        /// <summary>
        /// Méthode d'affichage d'un segment
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{{{this.P0}, {this.P1}}}";
        }
        /// <summary>
        /// Méthode qui convertit le segment2D en ligne de Autodesk.Revit.DB.Line avec la côte du segment = 0 m
        /// </summary>
        /// <returns></returns>
        internal Line Convertit()
        {
            // Both ends take the elevation UTILS.MesDonnees.z. Line.CreateBound throws when the
            // ends are closer than Revit's short-curve tolerance.
            return Line.CreateBound(P0.ConvertitXYZ(), P1.ConvertitXYZ());
        }
        /// <summary>
        /// Méthode donnant les coordonnées du point d'intersection entre deux segments (renvoie null s'il n'y a pas d'intersection).
        /// <para>Possibilité d'utiliser la droite infine qui porte le segment</para>
        /// </summary>
        /// <param name="seg2">second segment pour tester l'intercestion</param>
        /// <param name="intersectionDroitesInfinies">Vrai si on yeut tester l'intersection des droites portant les segments</param>
        /// <returns></returns>
        internal Coordonnee Intersection(Segment2D seg2, bool intersectionDroitesInfinies=false)
        {
            // This fixed tolerance is used for parameters and distances, while the parallel test
            // below uses UTILS.MesDonnees.tolerance.
            double tolerance = 1e-12;
            Coordonnee intersection;
            //coefficients de paramétrisation des droites des segments pour t et tSeg2
            //P0 + t*(P1 - P0) + tSeg2*(P1Seg2 - P0Seg2);
            double detVecteurs = (P1 - P0).Determinant(seg2.P1 - seg2.P0);
            //cas où les droites portant les deux segments sont parallèles
            if (Math.Abs(detVecteurs) < UTILS.MesDonnees.tolerance)
            {
                // In the parallel case, seg2.P0 is projected onto the infinite line of this
                // segment; if it lies off that line, the segments share no point.
                Coordonnee projP0Seg2 = Projection(seg2.P0, true);
                //cas où les droites parallèles ne sont pas confondues
                if ((projP0Seg2 - seg2.P0).longueur > tolerance) { return null; }
                //cas où les droites parallèles sont confondues
                Coordonnee projection02 = seg2.Projection(Projection(seg2.P0));
                //cas où les seg ne sont pas lpa confondus
                if ((Projection(projection02) - projection02).longueur > tolerance) { return null; }
                // For collinear overlapping segments, a single point of the overlap is returned,
                // not the whole shared part. It is null when the collinear segments are disjoint.
                intersection = projection02;
                return intersection;
            }
            // Cramer's rule gives t along this segment. For example, this = (0,0)-(2,0) and seg2 =
            // (1,-1)-(1,1) give det = 4 and t = 2/4 = 0.5, which is the point (1, 0).
            double t = (seg2.P0.X - this.P0.X) * (seg2.P1 - seg2.P0).Y - (seg2.P0.Y - this.P0.Y) * (seg2.P1 - seg2.P0).X;
            t = t / detVecteurs;
            //cas des droites qui se coupent
            if (intersectionDroitesInfinies)
            {
                // With infinite lines, the 0..1 bounds on t and tSeg2 are not checked.
                intersection = P0 + t * (P1 - P0);
                return intersection;
            }
            // on vérifie que la valeur de tSeg2 est bien comprise entre 0 et 1, sinon c'est que l'intersection est à l'exterieur du segment deux (même si le point est encore sur la droite portant le segment 2)
            double tSeg2 = (seg2.P0.X - this.P0.X) * (P1 - P0).Y - (seg2.P0.Y - this.P0.Y) * (P1 - P0).X;
            tSeg2 /= detVecteurs;
            // The tolerance accepts contacts exactly at endpoints, so a crossing at a shared
            // vertex is reported for both sides that meet there.
            if (t > -tolerance && t < 1+tolerance && tSeg2 > -tolerance && tSeg2 < 1+tolerance)
            {
                intersection = P0 + t * (P1 - P0);
                return intersection;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Méthode renvoyant les coordonnées du projeté orthogonal d'un point sur un segment
        /// </summary>
        /// <param name="coord"></param>
        /// <param name="projectionDroiteInfinie"></param>
        /// <returns></returns>
        internal Coordonnee Projection(Coordonnee coord, bool projectionDroiteInfinie = false)
        {
            // A degenerate segment returns null, so callers that subtract from the result would
            // then throw.
            if ((this.P0 - this.P1).longueur < 1e-12) { return null; }
            double prodSca = ((coord.X - this.P0.X) * (this.P1 - this.P0).X + (coord.Y - this.P0.Y) * (this.P1 - this.P0).Y);
            // This is the normalized position along P0→P1: 0 at P0 and 1 at P1. For example, (1,
            // 5) on (0,0)-(2,0) gives 0.5.
            var poursuivant = prodSca / Math.Pow((this.longueur), 2);
            if (projectionDroiteInfinie) { return this.P0 + poursuivant * (this.P1 - this.P0); }
            else
            {
                if (poursuivant > -1e-12 && poursuivant < 1+1e-12) { return this.P0 + poursuivant * (this.P1 - this.P0); }
                else
                {
                    // Outside the 0..1 range the result is clamped to the nearer end, so the point
                    // returned is the closest point of the segment.
                    if (poursuivant < -1e-12) { return this.P0; } else { return this.P1; }
                }
            }
        }
    }
}
