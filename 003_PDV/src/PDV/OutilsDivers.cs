/*
 * Finds minimum distances by brute force between points and the sides of closed contours (Boucle),
 * reporting through out parameters which contour, side or vertex gave the minimum. Both methods
 * follow the same pattern: start from a large sentinel, visit every candidate pair, project a
 * point onto a side with Projection(point, false), and keep the smallest distance with its
 * indices.
 */
using System.Collections.Generic;
using System.Linq;

namespace PDV
{
    internal class OutilsDivers
    {
        internal static double DistanceBoucleBoucle(List<Boucle> listePieces, Boucle contourGlobal, out int numeroContourListePiece, out int numeroCoteContourListePiece, out int numeroCoteContourGlobal)
        {
            numeroContourListePiece = 0;
            numeroCoteContourListePiece = 0;
            numeroCoteContourGlobal = 0;
            // Sentinel larger than any expected distance; if the lists or contours are empty, 1e12
            // is returned with every index left at 0.
            double distMin = 1e12;

            for (int j = 0; j < listePieces.Count(); j++)
            {
                var contourListePiece = listePieces[j];
                for (int k = 0; k < contourListePiece.Count(); k++)
                {
                    Coordonnee point = contourListePiece.Sommet(k);
                    for (int l = 0; l < contourGlobal.Count(); l++)
                    {
                        // Vertex k of piece j is projected onto side l of the global contour, and
                        // the distance kept is measured from that projected point back to piece
                        // loop j, not to the original vertex.
                        Coordonnee pointprojete = contourGlobal.Cote(l).Projection(point, false);
                        double dist = contourListePiece.DistancePointBoucle(pointprojete, out int num, out _);
                        // Strict comparison keeps the first pair found on ties, so the lowest j,
                        // then k, then l wins.
                        if (dist < distMin)
                        {
                            distMin = dist;
                            numeroContourListePiece = j;
                            numeroCoteContourListePiece = k;
                            numeroCoteContourGlobal = l;
                        }
                    }
                }
            }
            return distMin;
        }
        internal static double DistancePointBoucles(Coordonnee point, List<Boucle> listePieces, out int numeroContourListePiece, out int numeroCoteContourListePiece)
        {
            numeroContourListePiece = 0;
            numeroCoteContourListePiece = 0;
            double distMin = 1e12;

            for (int j = 0; j < listePieces.Count(); j++)
            {
                var contourListePiece = listePieces[j];
                for (int k = 0; k < contourListePiece.Count(); k++)
                {
                    Coordonnee pointprojete = contourListePiece.Cote(k).Projection(point, false);
                    double dist = (pointprojete - point).longueur;
                    if (dist < distMin)
                    {
                        distMin = dist;
                        numeroContourListePiece = j;
                        numeroCoteContourListePiece = k;
                    }
                }
            }
            return distMin;
        }
    }
}
