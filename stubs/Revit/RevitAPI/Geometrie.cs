// Remplaçant de l'API Revit (hôte absent de ces machines) : géométrie, en vrai calcul.
// Points et vecteurs, transformations, lignes (les seules courbes que le code trace), boucles,
// boîtes, et les solides que les éléments tirent de leur contour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class XYZ
  {
    public XYZ() { }
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; private set; }
    public double Y { get; private set; }
    public double Z { get; private set; }
    public static XYZ Zero { get { return new XYZ(); } }
    public static XYZ BasisX { get { return new XYZ(1, 0, 0); } }
    public static XYZ BasisY { get { return new XYZ(0, 1, 0); } }
    public static XYZ BasisZ { get { return new XYZ(0, 0, 1); } }
    public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    public static XYZ operator -(XYZ a) { return new XYZ(-a.X, -a.Y, -a.Z); }
    public static XYZ operator *(XYZ a, double k) { return new XYZ(a.X * k, a.Y * k, a.Z * k); }
    public static XYZ operator *(double k, XYZ a) { return a * k; }
    public static XYZ operator /(XYZ a, double k) { return new XYZ(a.X / k, a.Y / k, a.Z / k); }
    public double GetLength() { return Math.Sqrt(X * X + Y * Y + Z * Z); }
    public XYZ Normalize() { var l = GetLength(); return l == 0 ? new XYZ() : this / l; }
    public double DotProduct(XYZ v) { return X * v.X + Y * v.Y + Z * v.Z; }
    public XYZ CrossProduct(XYZ v) { return new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }
    public double TripleProduct(XYZ b, XYZ c) { return DotProduct(b.CrossProduct(c)); }
    public double DistanceTo(XYZ p) { return (this - p).GetLength(); }
    /// <summary>Angle de 0 à 2π, mesuré dans le plan de normale donnée, de ce vecteur vers l'autre.</summary>
    public double AngleOnPlaneTo(XYZ vers, XYZ normale)
    {
      var n = normale.Normalize();
      var a = this - n * DotProduct(n);
      var b = vers - n * vers.DotProduct(n);
      var angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
      return angle < 0 ? angle + 2 * Math.PI : angle;
    }
    public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.######}, {1:0.######}, {2:0.######})", X, Y, Z); }
  }

  public class UV
  {
    public UV() { }
    public UV(double u, double v) { U = u; V = v; }
    public double U { get; private set; }
    public double V { get; private set; }
  }

  public class Transform
  {
    public XYZ Origin { get; set; }
    public XYZ BasisX { get; set; }
    public XYZ BasisY { get; set; }
    public XYZ BasisZ { get; set; }
    internal Transform(XYZ origine, XYZ x, XYZ y, XYZ z) { Origin = origine; BasisX = x; BasisY = y; BasisZ = z; }
    public static Transform Identity { get { return new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ); } }
    public static Transform CreateTranslation(XYZ v) { return new Transform(v, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ); }
    public static Transform CreateRotation(XYZ axe, double angle) { return CreateRotationAtPoint(axe, angle, XYZ.Zero); }
    public static Transform CreateRotationAtPoint(XYZ axe, double angle, XYZ centre)
    {
      var k = axe.Normalize();
      Func<XYZ, XYZ> tourne = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * k.DotProduct(v) * (1 - Math.Cos(angle));
      var t = new Transform(XYZ.Zero, tourne(XYZ.BasisX), tourne(XYZ.BasisY), tourne(XYZ.BasisZ));
      t.Origin = centre - t.OfVector(centre);
      return t;
    }
    public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }
    public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }
    public Transform Multiply(Transform droite)
    {
      return new Transform(OfPoint(droite.Origin), OfVector(droite.BasisX), OfVector(droite.BasisY), OfVector(droite.BasisZ));
    }
    public Transform Inverse
    {
      // Only the transpose of the basis is taken, so a scaled or skewed basis does not give its
      // true inverse here, while Revit inverts any invertible transform.
      get
      {
        // base orthonormée : l'inverse est la transposée
        var x = new XYZ(BasisX.X, BasisY.X, BasisZ.X);
        var y = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y);
        var z = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z);
        var t = new Transform(XYZ.Zero, x, y, z);
        t.Origin = -t.OfVector(Origin);
        return t;
      }
    }
  }

  public abstract class GeometryObject { }

  /// <summary>Plan (le code ne fait que le nommer).</summary>
  public class Plane : GeometryObject { internal Plane() { } }

  public enum SetComparisonResult { Disjoint = 2, Overlap = 4, Subset = 8, Superset = 16, Equal = 64 }

  public class IntersectionResult
  {
    internal IntersectionResult(XYZ point, double distance, double parametre) { XYZPoint = point; Distance = distance; Parameter = parametre; }
    public XYZ XYZPoint { get; private set; }
    public double Distance { get; private set; }
    public double Parameter { get; private set; }
  }

  public class IntersectionResultArray : IEnumerable<IntersectionResult>
  {
    readonly List<IntersectionResult> resultats = new List<IntersectionResult>();
    internal IntersectionResultArray(IEnumerable<IntersectionResult> r) { resultats.AddRange(r); }
    [System.Runtime.CompilerServices.IndexerName("Element")]
    public IntersectionResult this[int i] { get { return resultats[i]; } }
    public IntersectionResult get_Item(int i) { return resultats[i]; }
    public IEnumerator<IntersectionResult> GetEnumerator() { return resultats.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public abstract class Curve : GeometryObject
  {
    /// <summary>La référence de la courbe quand un élément la porte (sa courbe géométrique), sinon null.</summary>
    public Reference Reference { get; private set; }
    internal Curve AvecReference(Element element) { var c = (Curve)MemberwiseClone(); c.Reference = new Reference(element, c); return c; }
    public abstract XYZ GetEndPoint(int i);
    public abstract double Length { get; }
    public abstract IList<XYZ> Tessellate();
    public abstract Curve CreateTransformed(Transform t);
    public abstract double GetEndParameter(int i);
    /// <summary>Point au paramètre brut, ou à la fraction de la courbe quand il est normalisé.</summary>
    public abstract XYZ Evaluate(double parametre, bool normalise);
    /// <summary>Le point de la courbe le plus proche.</summary>
    public abstract IntersectionResult Project(XYZ point);
    public abstract SetComparisonResult Intersect(Curve autre, out IntersectionResultArray resultats);
  }

  public class Line : Curve
  {
    readonly XYZ debut, fin;
    readonly bool borne;
    Line(XYZ debut, XYZ fin, bool borne) { this.debut = debut; this.fin = fin; this.borne = borne; }
    public static Line CreateBound(XYZ p0, XYZ p1)
    {
      if (p0.DistanceTo(p1) < 1.0 / 256.0) throw new Exceptions.ArgumentException("Les extrémités sont trop proches.");
      return new Line(p0, p1, true);
    }
    public static Line CreateUnbound(XYZ origine, XYZ direction) { return new Line(origine, origine + direction.Normalize(), false); }
    public XYZ Origin { get { return debut; } }
    public XYZ Direction { get { return (fin - debut).Normalize(); } }
    /// <summary>
    /// Any index other than 0 yields the end point, and an unbound line answers with its origin and
    /// a point one unit along its direction, while Revit accepts only 0 or 1 and throws for the end
    /// points of an unbound curve.
    /// </summary>
    public override XYZ GetEndPoint(int i) { return i == 0 ? debut : fin; }
    public override double Length { get { return debut.DistanceTo(fin); } }
    public override IList<XYZ> Tessellate() { return new List<XYZ> { debut, fin }; }
    public override Curve CreateTransformed(Transform t) { return new Line(t.OfPoint(debut), t.OfPoint(fin), borne); }
    public override double GetEndParameter(int i) { return i == 0 ? 0 : Length; }
    public override XYZ Evaluate(double parametre, bool normalise) { return debut + (fin - debut) * (normalise ? parametre : parametre / Length); }
    /// <summary>Paramètre brut (distance depuis l'origine) du pied de la perpendiculaire, borné aux extrémités pour une ligne bornée.</summary>
    double Pied(XYZ point)
    {
      var t = (point - debut).DotProduct(Direction);
      return borne ? Math.Max(0, Math.Min(Length, t)) : t;
    }
    public override IntersectionResult Project(XYZ point)
    {
      var t = Pied(point);
      var p = debut + Direction * t;
      return new IntersectionResult(p, p.DistanceTo(point), t);
    }
    public override SetComparisonResult Intersect(Curve autre, out IntersectionResultArray resultats)
    {
      resultats = null;
      var l = autre as Line;
      if (l == null) throw new NotSupportedException("Seules les lignes se croisent dans ce remplaçant.");
      XYZ d1 = Direction, d2 = l.Direction, w = l.debut - debut;
      var n = d1.CrossProduct(d2);
      const double eps = 1e-9;
      // Collinear lines give Equal with a null result array whatever their extents, even two bound
      // segments that do not touch, while Revit gives Equal only for coincident curves.
      if (n.GetLength() < eps)
      {
        // parallèles : disjointes, ou sur la même droite
        return w.CrossProduct(d1).GetLength() > eps ? SetComparisonResult.Disjoint : SetComparisonResult.Equal;
      }
      if (Math.Abs(w.DotProduct(n)) > 1e-6 * Math.Max(1, w.GetLength())) return SetComparisonResult.Disjoint;
      var t1 = w.CrossProduct(d2).DotProduct(n) / n.DotProduct(n);
      var t2 = w.CrossProduct(d1).DotProduct(n) / n.DotProduct(n);
      if ((borne && (t1 < -eps || t1 > Length + eps)) || (l.borne && (t2 < -eps || t2 > l.Length + eps))) return SetComparisonResult.Disjoint;
      var p = debut + d1 * t1;
      resultats = new IntersectionResultArray(new[] { new IntersectionResult(p, 0, t1) });
      return SetComparisonResult.Overlap;
    }
  }

  public class CurveLoop : IEnumerable<Curve>
  {
    readonly List<Curve> courbes = new List<Curve>();
    public CurveLoop() { }
    /// <summary>
    /// Curves are appended without checking that each one starts where the previous one ends,
    /// unlike Revit, whose CurveLoop.Create and Append throw for a curve that is not contiguous.
    /// </summary>
    public static CurveLoop Create(IList<Curve> courbes) { var b = new CurveLoop(); foreach (var c in courbes) b.Append(c); return b; }
    public void Append(Curve c) { courbes.Add(c); }
    public void Transform(Transform t) { for (int i = 0; i < courbes.Count; i++) courbes[i] = courbes[i].CreateTransformed(t); }
    public IEnumerator<Curve> GetEnumerator() { return courbes.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    internal List<XYZ> Sommets() { return courbes.Select(c => c.GetEndPoint(0)).ToList(); }
    /// <summary>Règle pair-impair : le point (x, y) est-il dans le polygone de ces sommets ?</summary>
    internal static bool Entoure(List<XYZ> s, double x, double y)
    {
      bool dedans = false;
      for (int i = 0, j = s.Count - 1; i < s.Count; j = i++)
        if ((s[i].Y > y) != (s[j].Y > y) && x < (s[j].X - s[i].X) * (y - s[i].Y) / (s[j].Y - s[i].Y) + s[i].X) dedans = !dedans;
      return dedans;
    }
    /// <summary>Aire signée dans le plan XY (positive quand la boucle tourne dans le sens direct).</summary>
    internal double AireXY()
    {
      var s = Sommets();
      double a = 0;
      for (int i = 0; i < s.Count; i++) { var p = s[i]; var q = s[(i + 1) % s.Count]; a += p.X * q.Y - q.X * p.Y; }
      return a / 2;
    }
    internal static CurveLoop DePoints(IList<XYZ> points)
    {
      var b = new CurveLoop();
      for (int i = 0; i < points.Count; i++) b.Append(Line.CreateBound(points[i], points[(i + 1) % points.Count]));
      return b;
    }
  }

  public class BoundingBoxXYZ
  {
    public BoundingBoxXYZ() { Min = XYZ.Zero; Max = XYZ.Zero; Transform = Transform.Identity; Enabled = true; }
    public XYZ Min { get; set; }
    public XYZ Max { get; set; }
    public Transform Transform { get; set; }
    public bool Enabled { get; set; }
    internal BoundingBoxXYZ Copie() { return new BoundingBoxXYZ { Min = Min, Max = Max, Transform = Transform, Enabled = Enabled }; }
    internal static BoundingBoxXYZ De(IEnumerable<XYZ> points)
    {
      var l = points.ToList();
      if (l.Count == 0) return null;
      return new BoundingBoxXYZ
      {
        Min = new XYZ(l.Min(p => p.X), l.Min(p => p.Y), l.Min(p => p.Z)),
        Max = new XYZ(l.Max(p => p.X), l.Max(p => p.Y), l.Max(p => p.Z)),
      };
    }
  }

  public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

  public class Options
  {
    public bool ComputeReferences { get; set; }
    public ViewDetailLevel DetailLevel { get; set; }
  }

  public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
  {
    readonly List<GeometryObject> objets;
    internal GeometryElement(IEnumerable<GeometryObject> objets) { this.objets = objets.ToList(); }
    public IEnumerator<GeometryObject> GetEnumerator() { return objets.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  /// <summary>Prisme droit tiré d'un contour horizontal (boucles extérieure et intérieures) et d'une épaisseur.</summary>
  public class Solid : GeometryObject
  {
    internal Solid(IList<CurveLoop> contour, double bas, double haut)
    {
      var faces = new FaceArray();
      faces.Append(new Face(contour.Select(b => Hauteur(b, bas)).ToList()));
      faces.Append(new Face(contour.Select(b => Hauteur(b, haut)).ToList()));
      foreach (var boucle in contour)
        foreach (var c in boucle)
        {
          XYZ p = c.GetEndPoint(0), q = c.GetEndPoint(1);
          faces.Append(new Face(new List<CurveLoop> { CurveLoop.DePoints(new[] {
            new XYZ(p.X, p.Y, bas), new XYZ(q.X, q.Y, bas), new XYZ(q.X, q.Y, haut), new XYZ(p.X, p.Y, haut) }) }));
        }
      Faces = faces;
    }
    static CurveLoop Hauteur(CurveLoop b, double z) { return CurveLoop.DePoints(b.Sommets().Select(p => new XYZ(p.X, p.Y, z)).ToList()); }
    public FaceArray Faces { get; private set; }
  }

  /// <summary>Face plane bornée par ses boucles d'arêtes (la première extérieure).</summary>
  public class Face : GeometryObject
  {
    readonly List<CurveLoop> boucles;
    internal Face(List<CurveLoop> boucles) { this.boucles = boucles; }
    XYZ Normale
    {
      get
      {
        var s = boucles[0].Sommets();
        var n = XYZ.Zero;
        for (int i = 0; i < s.Count; i++) n = n + s[i].CrossProduct(s[(i + 1) % s.Count]);
        return n.Normalize();
      }
    }
    /// <summary>Aire de la face : boucle extérieure moins les trous.</summary>
    public double Area
    {
      get
      {
        var n = Normale;
        Func<CurveLoop, double> aire = b =>
        {
          var s = b.Sommets();
          var somme = XYZ.Zero;
          for (int i = 0; i < s.Count; i++) somme = somme + s[i].CrossProduct(s[(i + 1) % s.Count]);
          return Math.Abs(somme.DotProduct(n)) / 2;
        };
        return aire(boucles[0]) - boucles.Skip(1).Sum(aire);
      }
    }
    public IList<CurveLoop> GetEdgesAsCurveLoops() { return boucles.Select(b => CurveLoop.Create(b.ToList())).ToList(); }
    /// <summary>Face plane : la même normale partout.</summary>
    public XYZ ComputeNormal(UV point) { return Normale; }
    /// <summary>L'origine UV est le premier sommet de la boucle extérieure ; U suit sa première arête.</summary>
    public XYZ Evaluate(UV point)
    {
      var s = boucles[0].Sommets();
      var u = (s[1] - s[0]).Normalize();
      return s[0] + u * point.U + Normale.CrossProduct(u) * point.V;
    }
    public EdgeArrayArray EdgeLoops { get { return new EdgeArrayArray(boucles.Select(b => new EdgeArray(b.Select(c => new Edge(c))))); } }
  }

  public class Edge : GeometryObject
  {
    readonly Curve courbe;
    internal Edge(Curve courbe) { this.courbe = courbe; }
    public Curve AsCurve() { return courbe; }
  }

  public class EdgeArray : IEnumerable<Edge>
  {
    readonly List<Edge> aretes;
    internal EdgeArray(IEnumerable<Edge> aretes) { this.aretes = aretes.ToList(); }
    public int Size { get { return aretes.Count; } }
    public IEnumerator<Edge> GetEnumerator() { return aretes.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class EdgeArrayArray : IEnumerable<EdgeArray>
  {
    readonly List<EdgeArray> boucles;
    internal EdgeArrayArray(IEnumerable<EdgeArray> boucles) { this.boucles = boucles.ToList(); }
    public EdgeArray this[int i] { get { return boucles[i]; } }
    public IEnumerator<EdgeArray> GetEnumerator() { return boucles.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class FaceArray : IEnumerable<Face>
  {
    readonly List<Face> faces = new List<Face>();
    public void Append(Face f) { faces.Add(f); }
    public IEnumerator<Face> GetEnumerator() { return faces.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }
}
