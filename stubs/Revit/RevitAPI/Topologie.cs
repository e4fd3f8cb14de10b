// Remplaçant de l'API Revit (hôte absent de ces machines) : phases, et topologie en plan d'un niveau.
// Les circuits d'un niveau sont calculés à chaque demande, d'après ce que le modèle range : les faces des murs
// délimitants de ce niveau (ceux des liens délimitants à la même altitude compris) et ses lignes de séparation
// de pièces forment un graphe plan ; les segments qui passent dans l'épaisseur d'un mur en sont ôtés, ainsi que
// les bouts pendants ; chaque face fermée (parcourue dans le sens direct) qui n'est pas dans un mur est un circuit.
// Une face qui entoure un îlot de murs garde son seul contour extérieur (l'îlot n'y fait pas de trou).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Phase du projet ("classe": "Phase" dans le modèle, dans l'ordre des identifiants).</summary>
  public class Phase : Element { }

  public class PhaseArray : IEnumerable<Phase>
  {
    readonly List<Phase> phases;
    internal PhaseArray(IEnumerable<Phase> phases) { this.phases = phases.ToList(); }
    public Phase get_Item(int i) { return phases[i]; }
    [System.Runtime.CompilerServices.IndexerName("Element")]
    public Phase this[int i] { get { return phases[i]; } }
    public IEnumerator<Phase> GetEnumerator() { return phases.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public partial class Document
  {
    public PhaseArray Phases { get { return new PhaseArray(elements.Values.OfType<Phase>()); } }
    public PlanTopology get_PlanTopology(Level niveau) { return PlanTopology.Calcule(this, niveau); }
  }

  /// <summary>Région fermée d'un niveau, bordée par des murs ou des lignes de séparation.</summary>
  public class PlanCircuit
  {
    internal readonly ElementId niveauId;
    internal readonly CurveLoop boucle;
    readonly List<XYZ> sommets;
    internal PlanCircuit(ElementId niveauId, CurveLoop boucle) { this.niveauId = niveauId; this.boucle = boucle; sommets = boucle.Sommets(); }
    public double Area { get { return Math.Abs(boucle.AireXY()); } }

    /// <summary>Règle pair-impair.</summary>
    internal bool Contient(double x, double y) { return CurveLoop.Entoure(sommets, x, y); }

    /// <summary>Un point intérieur : au milieu du premier intervalle intérieur d'une horizontale qui ne passe par aucun sommet.</summary>
    public UV GetPointInside()
    {
      var ys = sommets.Select(p => p.Y).Distinct().OrderBy(y => y).ToList();
      var y0 = ys.Count > 1 ? (ys[0] + ys[1]) / 2 : ys[0];
      var xs = new List<double>();
      for (int i = 0, j = sommets.Count - 1; i < sommets.Count; j = i++)
        if ((sommets[i].Y > y0) != (sommets[j].Y > y0)) xs.Add((sommets[j].X - sommets[i].X) * (y0 - sommets[i].Y) / (sommets[j].Y - sommets[i].Y) + sommets[i].X);
      xs.Sort();
      if (xs.Count < 2) throw new Exceptions.InvalidOperationException("Circuit dégénéré : pas de point intérieur.");
      return new UV((xs[0] + xs[1]) / 2, y0);
    }
  }

  public class PlanCircuitSet : IEnumerable<PlanCircuit>
  {
    readonly List<PlanCircuit> circuits;
    internal PlanCircuitSet(List<PlanCircuit> circuits) { this.circuits = circuits; }
    public IEnumerator<PlanCircuit> GetEnumerator() { return circuits.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class PlanTopology
  {
    internal readonly List<PlanCircuit> circuits;
    PlanTopology(List<PlanCircuit> circuits) { this.circuits = circuits; }
    public PlanCircuitSet Circuits { get { return new PlanCircuitSet(circuits.ToList()); } }

    const double Eps = 1e-6;

    internal static PlanTopology Calcule(Document doc, Level niveau)
    {
      // bords : les faces des murs et les lignes de séparation ; obstacles : l'épaisseur des murs
      var bords = new List<XYZ[]>();
      var obstacles = new List<List<XYZ>>();
      Action<Wall, Transform> ajouteMur = (mur, t) =>
      {
        var rect = mur.Contour.Sommets().Select(p => Plat(t.OfPoint(p))).ToList();
        obstacles.Add(rect);
        for (int i = 0; i < 4; i++) bords.Add(new[] { rect[i], rect[(i + 1) % 4] });
      };
      foreach (var mur in doc.elements.Values.OfType<Wall>().Where(m => m.delimitePieces && m.niveauId == niveau.Id)) ajouteMur(mur, Transform.Identity);
      var separation = new ElementId(BuiltInCategory.OST_RoomSeparationLines);
      foreach (var ligne in doc.elements.Values.OfType<CurveElement>().Where(c => c.categorieId == separation && c.niveauId == niveau.Id))
        bords.Add(new[] { Plat(ligne.courbe.GetEndPoint(0)), Plat(ligne.courbe.GetEndPoint(1)) });
      foreach (var lien in doc.elements.Values.OfType<RevitLinkInstance>().Where(l => l.lien != null && l.Delimitant))
        foreach (var mur in lien.lien.elements.Values.OfType<Wall>().Where(m => m.delimitePieces))
        {
          var n = lien.lien.GetElement(mur.niveauId) as Level;
          if (n != null && Math.Abs(n.Elevation + lien.transformation.Origin.Z - niveau.Elevation) < 0.35) ajouteMur(mur, lien.transformation);
        }

      // sommets fusionnés à Eps près, arêtes coupées à chaque croisement
      var sommets = new List<XYZ>();
      Func<XYZ, int> sommet = p =>
      {
        for (int i = 0; i < sommets.Count; i++) if (sommets[i].DistanceTo(p) < Eps) return i;
        sommets.Add(p);
        return sommets.Count - 1;
      };
      var aretes = new HashSet<Tuple<int, int>>();
      for (int i = 0; i < bords.Count; i++)
      {
        XYZ a = bords[i][0], b = bords[i][1];
        var ts = new List<double> { 0, 1 };
        for (int j = 0; j < bords.Count; j++) if (j != i) Coupes(a, b, bords[j][0], bords[j][1], ts);
        ts = ts.Distinct().OrderBy(t => t).ToList();
        for (int k = 0; k + 1 < ts.Count; k++)
        {
          XYZ p = a + (b - a) * ts[k], q = a + (b - a) * ts[k + 1];
          if (p.DistanceTo(q) < Eps || obstacles.Any(o => DansStrictement(o, (p + q) / 2))) continue;
          int u = sommet(p), v = sommet(q);
          if (u != v) aretes.Add(Tuple.Create(Math.Min(u, v), Math.Max(u, v)));
        }
      }
      // bouts pendants ôtés
      for (bool encore = true; encore; )
      {
        var degres = aretes.SelectMany(e => new[] { e.Item1, e.Item2 }).GroupBy(s => s).ToDictionary(g => g.Key, g => g.Count());
        var pendantes = aretes.Where(e => degres[e.Item1] == 1 || degres[e.Item2] == 1).ToList();
        encore = pendantes.Count > 0;
        foreach (var e in pendantes) aretes.Remove(e);
      }

      // faces : en chaque sommet, les demi-arêtes sortantes rangées par angle ; la suivante de u→v est la sortante de v qui précède v→u
      var sortantes = new Dictionary<int, List<int>>();
      foreach (var e in aretes)
      {
        if (!sortantes.ContainsKey(e.Item1)) sortantes[e.Item1] = new List<int>();
        if (!sortantes.ContainsKey(e.Item2)) sortantes[e.Item2] = new List<int>();
        sortantes[e.Item1].Add(e.Item2);
        sortantes[e.Item2].Add(e.Item1);
      }
      foreach (var kv in sortantes) kv.Value.Sort((x, y) => Angle(sommets[kv.Key], sommets[x]).CompareTo(Angle(sommets[kv.Key], sommets[y])));
      var vues = new HashSet<Tuple<int, int>>();
      var circuits = new List<PlanCircuit>();
      foreach (var depart in aretes.SelectMany(e => new[] { Tuple.Create(e.Item1, e.Item2), Tuple.Create(e.Item2, e.Item1) }).OrderBy(e => e.Item1).ThenBy(e => e.Item2))
      {
        if (vues.Contains(depart)) continue;
        var face = new List<int>();
        for (var h = depart; vues.Add(h); )
        {
          face.Add(h.Item1);
          var autour = sortantes[h.Item2];
          var suivant = autour[(autour.IndexOf(h.Item1) - 1 + autour.Count) % autour.Count];
          h = Tuple.Create(h.Item2, suivant);
        }
        var points = Simplifie(face.Select(i => sommets[i]).ToList());
        if (points.Count < 3) continue;
        var boucle = CurveLoop.DePoints(points.Select(p => new XYZ(p.X, p.Y, niveau.Elevation)).ToList());
        if (boucle.AireXY() < Eps) continue;
        var circuit = new PlanCircuit(niveau.Id, boucle);
        UV dedans;
        try { dedans = circuit.GetPointInside(); }
        catch (Exceptions.InvalidOperationException) { continue; }
        if (obstacles.Any(o => DansStrictement(o, new XYZ(dedans.U, dedans.V, 0)))) continue;
        circuits.Add(circuit);
      }
      return new PlanTopology(circuits);
    }

    static XYZ Plat(XYZ p) { return new XYZ(p.X, p.Y, 0); }
    static double Croix(XYZ a, XYZ b) { return a.X * b.Y - a.Y * b.X; }
    static double Angle(XYZ depuis, XYZ vers) { return Math.Atan2(vers.Y - depuis.Y, vers.X - depuis.X); }

    /// <summary>Ajoute à ts les paramètres (sur ab) où cd touche ab : croisement, bout posé dessus, ou recouvrement.</summary>
    static void Coupes(XYZ a, XYZ b, XYZ c, XYZ d, List<double> ts)
    {
      XYZ r = b - a, s = d - c;
      double lr = r.GetLength(), ls = s.GetLength(), denom = Croix(r, s);
      if (Math.Abs(denom) < 1e-12 * lr * ls)
      {
        if (Math.Abs(Croix(c - a, r)) / lr > Eps) return;
        foreach (var p in new[] { c, d })
        {
          var t = (p - a).DotProduct(r) / (lr * lr);
          if (t > -Eps / lr && t < 1 + Eps / lr) ts.Add(Math.Max(0, Math.Min(1, t)));
        }
        return;
      }
      double tt = Croix(c - a, s) / denom, u = Croix(c - a, r) / denom;
      if (tt > -Eps / lr && tt < 1 + Eps / lr && u > -Eps / ls && u < 1 + Eps / ls) ts.Add(Math.Max(0, Math.Min(1, tt)));
    }

    /// <summary>Dans le polygone, et pas sur son bord.</summary>
    static bool DansStrictement(List<XYZ> poly, XYZ p)
    {
      for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
      {
        XYZ a = poly[j], ab = poly[i] - a;
        var t = Math.Max(0, Math.Min(1, (p - a).DotProduct(ab) / ab.DotProduct(ab)));
        if ((a + ab * t).DistanceTo(p) < Eps) return false;
      }
      return CurveLoop.Entoure(poly, p.X, p.Y);
    }

    /// <summary>Ôte les sommets où la face continue tout droit.</summary>
    static List<XYZ> Simplifie(List<XYZ> pts)
    {
      for (bool encore = true; encore && pts.Count > 2; )
      {
        encore = false;
        for (int i = 0; i < pts.Count; i++)
        {
          XYZ avant = pts[(i - 1 + pts.Count) % pts.Count], p = pts[i], apres = pts[(i + 1) % pts.Count];
          if (Math.Abs(Croix(p - avant, apres - p)) < Eps * Math.Max(1, (p - avant).GetLength() + (apres - p).GetLength()) && (p - avant).DotProduct(apres - p) > 0)
          {
            pts.RemoveAt(i);
            encore = true;
            break;
          }
        }
      }
      return pts;
    }
  }
}
