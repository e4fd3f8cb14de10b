using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using NetTopologySuite.Geometries;

namespace RalmeRen
{
    /// <summary>
    /// Geometry helpers for the false-ceiling regions.
    /// </summary>
    static class XX_UTILS_GEO
    {
        static readonly GeometryFactory fabrique = new GeometryFactory();

        /// <summary>
        /// Clips the ceiling outline ("faux-plafond") to the view's crop shape ("viewport"). Both
        /// are lists of closed loops, outer boundary and holes in any order. The result keeps the
        /// ceiling's elevation; it is empty when the ceiling lies wholly outside the crop.
        /// </summary>
        internal static List<CurveLoop> fpInVp(List<CurveLoop> ceilingLoops, List<CurveLoop> cropLoops)
        {
            List<CurveLoop> resultat = new List<CurveLoop>();
            if (ceilingLoops.Count == 0) return resultat;
            double z = ceilingLoops[0].First().GetEndPoint(0).Z;

            Geometry partieVisible = Surface(ceilingLoops).Intersection(Surface(cropLoops));
            for (int i = 0; i < partieVisible.NumGeometries; i++)
            {
                Polygon polygone = partieVisible.GetGeometryN(i) as Polygon;
                if (polygone == null || polygone.IsEmpty || polygone.Area <= 0) continue;
                resultat.Add(Boucle(polygone.ExteriorRing, z));
                foreach (LinearRing trou in polygone.InteriorRings) resultat.Add(Boucle(trou, z));
            }
            return resultat;
        }

        /// <summary>
        /// The surface bounded by the loops: each loop toggles what it encloses, so holes come out
        /// whatever the order of the loops.
        /// </summary>
        static Geometry Surface(List<CurveLoop> boucles)
        {
            Geometry surface = fabrique.CreatePolygon();
            foreach (CurveLoop boucle in boucles)
            {
                List<Coordinate> points = boucle.SelectMany(c => c.Tessellate().Skip(1)).Select(p => new Coordinate(p.X, p.Y)).ToList();
                points.Add(points[0]);
                surface = surface.SymmetricDifference(fabrique.CreatePolygon(points.ToArray()));
            }
            return surface;
        }

        static CurveLoop Boucle(LineString anneau, double z)
        {
            CurveLoop boucle = new CurveLoop();
            Coordinate[] points = anneau.Coordinates;
            for (int i = 0; i < points.Length - 1; i++)
            {
                XYZ debut = new XYZ(points[i].X, points[i].Y, z), fin = new XYZ(points[i + 1].X, points[i + 1].Y, z);
                if (debut.DistanceTo(fin) > 1.0 / 256.0) boucle.Append(Line.CreateBound(debut, fin));
            }
            return boucle;
        }
    }
}
