/*
 * Finds the closest pair between a set of loops and either another loop or a point by scanning
 * every combination and keeping the smallest distance with the indices that produced it. Both
 * methods start from 1e+12 and replace the result only on a strictly smaller distance. Ties
 * therefore keep the first combination found, and an empty list returns 1e+12 with every index at
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UTILS;

namespace PDV
{
    internal class OutilsDivers
    {
        /// <summary>
        /// Each vertex j of piece i is projected onto each side k of contourGlobal, and the
        /// distance from that projection back to piece i is measured. The cost grows as piece
        /// vertices times contour sides.
        /// </summary>
        internal static double DistanceBoucleBoucle(List<Boucle> listePieces, Boucle contourGlobal, out int numeroContourListePiece, out int numeroCoteContourListePiece, out int numeroCoteContourGlobal)
        {
            numeroContourListePiece = 0;
            numeroCoteContourListePiece = 0;
            numeroCoteContourGlobal = 0;
            double distMin = 1e+12;
            for (int i = 0; i < listePieces.Count(); i++)
            {
                Boucle boucleL = listePieces[i];
                for (int j = 0; j < boucleL.Count(); j++)
                {
                    Coordonnee pp = boucleL.Sommet(j);
                    for (int k = 0; k < contourGlobal.Count(); k++)
                    {
                        Segment2D seg = contourGlobal.Cote(k);
                        Coordonnee pd = seg.Projection(pp, false);
                        // Only the distance is used; the side index and nearest point returned by
                        // DistancePointBoucle are discarded.
                        double d = boucleL.DistancePointBoucle(pd, out int nk, out Coordonnee pr);
                        if (d < distMin)
                        {
                            distMin = d;
                            numeroContourListePiece = i;
                            numeroCoteContourListePiece = j;
                            numeroCoteContourGlobal = k;

                        }
                    }
                }

            }
            return distMin;
        }


        /// <summary>
        /// Measures the point against each side j of each loop as the distance to its projection on
        /// that side.
        /// </summary>
        internal static double DistancePointBoucles(Coordonnee point, List<Boucle> listePieces, out int numeroContourListePiece, out int numeroCoteContourListePiece)
        {
            numeroContourListePiece = 0;
            numeroCoteContourListePiece = 0;
            double distMin = 1e+12;
            for (int i = 0; i < listePieces.Count(); i++)
            {
                Boucle boucleL = listePieces[i];
                for (int j = 0; j < boucleL.Count(); j++)
                {
                    Segment2D seg = boucleL.Cote(j);
                    Coordonnee pd = seg.Projection(point, false);
                    double d = (pd - point).longueur;
                    if (d < distMin)
                    {
                        distMin = d;
                        numeroContourListePiece = i;
                        numeroCoteContourListePiece = j;
                    }
                }

            }
            return distMin;
        }




    }
}
