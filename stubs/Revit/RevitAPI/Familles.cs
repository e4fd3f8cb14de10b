// Remplaçant de l'API Revit (hôte absent de ces machines) : familles, types et occurrences, murs et
// leurs couches, matériaux, positions. Un fichier de famille (.rfa) est ici un simple fichier texte :
//   famille: <nom>
//   categorie: <BuiltInCategory>
//   type: <nom du type>            (une ligne par type)
//   parametre: <nom> = <ParameterType>   (paramètre d'occurrence, une ligne par paramètre)
// Dans le modèle JSON, un FamilySymbol nomme les siens : "parametresOccurrence": { "Nom": "Text" } ; une occurrence
// posée dans une vue (cartouche, annotation) a son "point" et sa "rotation" (degrés).
// Un mur délimite les pièces sauf "delimitePieces": false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  public class Family : Element { }

  public class FamilySymbol : ElementType
  {
    internal ElementId familleId = ElementId.InvalidElementId;
    internal double largeur = 3, hauteur = 7;
    internal List<KeyValuePair<string, ParameterType>> parametresOccurrence = new List<KeyValuePair<string, ParameterType>>();
    public Family Family { get { return Document.GetElement(familleId) as Family; } }
    public override string FamilyName { get { return Family == null ? nomFamille : Family.Name; } }
    internal override void Lit(JObject o)
    {
      base.Lit(o);
      if (o["famille"] != null && o["famille"].Type == JTokenType.Integer) familleId = Modele.Id(o["famille"]);
      if (categorieId == ElementId.InvalidElementId && Family != null) categorieId = Family.categorieId;
      largeur = (double?)o["largeur"] ?? largeur;
      hauteur = (double?)o["hauteur"] ?? hauteur;
      foreach (var p in (o["parametresOccurrence"] as JObject ?? new JObject()).Properties())
        parametresOccurrence.Add(new KeyValuePair<string, ParameterType>(p.Name, (ParameterType)Enum.Parse(typeof(ParameterType), (string)p.Value)));
    }
  }

  public class Material : Element { }

  public abstract class Location
  {
    public abstract bool Move(XYZ translation);
    public abstract bool Rotate(Line axe, double angle);
  }

  public class LocationPoint : Location
  {
    readonly Func<XYZ> lire;
    readonly Action<XYZ> ecrire;
    readonly Action<double> tourne;
    internal LocationPoint(Func<XYZ> lire, Action<XYZ> ecrire, Action<double> tourne = null) { this.lire = lire; this.ecrire = ecrire; this.tourne = tourne; }
    public XYZ Point { get { return lire(); } set { ecrire(value); } }
    public override bool Move(XYZ translation) { ecrire(lire() + translation); return true; }
    /// <summary>Tourne le point autour de l'axe ; l'élément tourne aussi sur lui-même autour d'un axe vertical.</summary>
    public override bool Rotate(Line axe, double angle)
    {
      ecrire(Transform.CreateRotationAtPoint(axe.Direction, angle, axe.Origin).OfPoint(lire()));
      if (tourne != null) tourne(axe.Direction.Z >= 0 ? angle : -angle);
      return true;
    }
  }

  public class LocationCurve : Location
  {
    readonly Func<Curve> lire;
    readonly Action<Curve> ecrire;
    internal LocationCurve(Func<Curve> lire, Action<Curve> ecrire) { this.lire = lire; this.ecrire = ecrire; }
    public Curve Curve { get { return lire(); } }
    public override bool Move(XYZ translation) { ecrire(lire().CreateTransformed(Transform.CreateTranslation(translation))); return true; }
    public override bool Rotate(Line axe, double angle)
    {
      ecrire(lire().CreateTransformed(Transform.CreateRotationAtPoint(axe.Direction, angle, axe.Origin)));
      return true;
    }
  }

  /// <summary>Occurrence de famille : une porte posée dans son mur hôte, ou un symbole posé dans une vue.</summary>
  public class FamilyInstance : Element
  {
    internal XYZ point = XYZ.Zero;
    internal double angle;
    internal ElementId hoteId = ElementId.InvalidElementId;
    internal bool retournee, miroir;

    public FamilySymbol Symbol { get { return Document.GetElement(typeId) as FamilySymbol; } }
    public Element Host { get { return Document.GetElement(hoteId); } }
    public override Location Location { get { return new LocationPoint(() => point, p => { Modifie(); point = p; }, a => { Modifie(); angle += a; }); } }

    /// <summary>Nouvelle occurrence d'un symbole, posée au point (dans la vue donnée), avec les paramètres d'occurrence de sa famille.</summary>
    internal static FamilyInstance Nouvelle(FamilySymbol symbole, XYZ point, ElementId vueId)
    {
      var fi = new FamilyInstance { typeId = symbole.Id, categorieId = symbole.categorieId, point = point, vueProprietaireId = vueId };
      fi.AjouteParametresDuSymbole(symbole);
      return fi;
    }
    void AjouteParametresDuSymbole(FamilySymbol symbole)
    {
      foreach (var p in symbole.parametresOccurrence.Where(p => !definitions.Any(d => d.Name == p.Key)))
      {
        var stockage = ExternalDefinition.Stockage(p.Value);
        AjouteParametre(new InternalDefinition(p.Key, BuiltInParameter.INVALID, stockage, p.Value),
          stockage == StorageType.String ? "" : stockage == StorageType.Integer ? 0 : stockage == StorageType.Double ? (object)0.0 : ElementId.InvalidElementId);
      }
    }

    /// <summary>Repère de l'occurrence : pour une porte, la main et la façade ; sinon sa rotation autour de Z.</summary>
    public Transform GetTransform()
    {
      if (Host is Wall) return new Transform(point, HandOrientation, FacingOrientation, XYZ.BasisZ);
      return new Transform(point, new XYZ(Math.Cos(angle), Math.Sin(angle), 0), new XYZ(-Math.Sin(angle), Math.Cos(angle), 0), XYZ.BasisZ);
    }
    public Transform GetTotalTransform() { return GetTransform(); }
    internal override void Transforme(Transform t)
    {
      point = t.OfPoint(point);
      angle += Math.Atan2(t.BasisX.Y, t.BasisX.X);
    }

    /// <summary>Perpendiculaire au mur hôte, à gauche de son sens de tracé (à droite si la porte est retournée).</summary>
    public XYZ FacingOrientation
    {
      get
      {
        var mur = Host as Wall;
        if (mur == null) return null;
        var d = mur.Direction;
        var f = new XYZ(-d.Y, d.X, 0);
        return retournee ? -f : f;
      }
    }
    public XYZ HandOrientation
    {
      get
      {
        var f = FacingOrientation;
        if (f == null) return null;
        var h = f.CrossProduct(XYZ.BasisZ);
        return miroir ? -h : h;
      }
    }
    /// <summary>La pièce du côté opposé à l'ouverture, et celle du côté de l'ouverture.</summary>
    public Room FromRoom { get { return PieceDuCote(-1); } }
    public Room ToRoom { get { return PieceDuCote(1); } }
    Room PieceDuCote(int sens)
    {
      var mur = Host as Wall;
      if (mur == null) return null;
      var p = point + FacingOrientation * (sens * (mur.WallType.Width / 2 + 0.5));
      return Document.elements.Values.OfType<Room>().FirstOrDefault(r => r.niveauId == niveauId && r.Contient(p));
    }

    public override BoundingBoxXYZ get_BoundingBox(View vue)
    {
      var mur = Host as Wall;
      var s = Symbol;
      if (mur == null && s != null && vueProprietaireId != ElementId.InvalidElementId)
      {
        // symbole posé dans une vue : un cartouche s'étend depuis son point, une annotation autour de lui
        bool cartouche = categorieId == new ElementId(BuiltInCategory.OST_TitleBlocks);
        double x0 = cartouche ? 0 : -s.largeur / 2, y0 = cartouche ? 0 : -s.hauteur / 2;
        var t = GetTransform();
        return BoundingBoxXYZ.De(new[] { new XYZ(x0, y0, 0), new XYZ(x0 + s.largeur, y0, 0), new XYZ(x0 + s.largeur, y0 + s.hauteur, 0), new XYZ(x0, y0 + s.hauteur, 0) }.Select(t.OfPoint));
      }
      if (mur == null || s == null) return BoundingBoxXYZ.De(new[] { point });
      var h = HandOrientation * (s.largeur / 2);
      var f = FacingOrientation * (mur.WallType.Width / 2);
      var coins = new[] { point + h + f, point + h - f, point - h + f, point - h - f };
      return BoundingBoxXYZ.De(coins.Concat(coins.Select(c => c + XYZ.BasisZ * s.hauteur)));
    }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || hoteId == id; }
    internal override void Lit(JObject o)
    {
      if (o["point"] != null) point = Modele.Point(o["point"]);
      if (o["hote"] != null) hoteId = Modele.Id(o["hote"]);
      retournee = (bool?)o["retournee"] ?? false;
      miroir = (bool?)o["miroir"] ?? false;
      angle = ((double?)o["rotation"] ?? 0) * Math.PI / 180;
      if (categorieId == ElementId.InvalidElementId && Symbol != null) categorieId = Symbol.categorieId;
      if (Symbol != null) AjouteParametresDuSymbole(Symbol);
    }
    internal override string Decrit() { return base.Decrit() + " type=" + typeId + " point=" + point + (vueProprietaireId == ElementId.InvalidElementId ? "" : " vue=" + vueProprietaireId); }
  }

  public class CompoundStructureLayer
  {
    internal CompoundStructureLayer(ElementId materiau, double largeur) { MaterialId = materiau; Width = largeur; }
    public ElementId MaterialId { get; private set; }
    public double Width { get; private set; }
  }

  public class CompoundStructure
  {
    readonly List<CompoundStructureLayer> couches;
    internal CompoundStructure(List<CompoundStructureLayer> couches) { this.couches = couches; }
    public int LayerCount { get { return couches.Count; } }
    public IList<CompoundStructureLayer> GetLayers() { return couches.ToList(); }
  }

  public class WallType : ElementType
  {
    internal List<CompoundStructureLayer> couches = new List<CompoundStructureLayer>();
    internal double largeur;
    public double Width { get { return couches.Count > 0 ? couches.Sum(c => c.Width) : largeur; } }
    public CompoundStructure GetCompoundStructure() { return couches.Count == 0 ? null : new CompoundStructure(couches.ToList()); }
    internal override void Lit(JObject o)
    {
      base.Lit(o);
      largeur = (double?)o["largeur"] ?? 0.5;
      foreach (JObject c in o["couches"] ?? new JArray()) couches.Add(new CompoundStructureLayer(Modele.Id(c["materiau"]), (double)c["epaisseur"]));
    }
  }

  /// <summary>Mur droit : sa ligne de base, posée au niveau, et son type qui donne l'épaisseur.</summary>
  public class Wall : Element
  {
    internal Curve ligne;
    internal double hauteur = 9;
    internal bool delimitePieces = true;
    internal Wall() { categorieId = new ElementId(BuiltInCategory.OST_Walls); }
    internal override IEnumerable<Parameter> ParametresCalcules()
    {
      yield return Calcule(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING, "Délimitation de pièce", StorageType.Integer, () => delimitePieces ? 1 : 0, v => delimitePieces = (int)v != 0);
    }
    public WallType WallType { get { return Document.GetElement(typeId) as WallType; } }
    public override Location Location { get { return new LocationCurve(() => ligne, c => { Modifie(); ligne = c; }); } }
    internal XYZ Direction { get { return (ligne.GetEndPoint(1) - ligne.GetEndPoint(0)).Normalize(); } }
    /// <summary>Le contour horizontal du mur : sa ligne élargie de la demi-épaisseur de chaque côté.</summary>
    internal CurveLoop Contour
    {
      get
      {
        XYZ p = ligne.GetEndPoint(0), q = ligne.GetEndPoint(1), d = Direction;
        var n = new XYZ(-d.Y, d.X, 0) * (WallType.Width / 2);
        return CurveLoop.DePoints(new[] { p - n, q - n, q + n, p + n });
      }
    }
    internal override GeometryElement Geometrie(Options options)
    {
      var z = ligne.GetEndPoint(0).Z;
      return new GeometryElement(new[] { new Solid(new List<CurveLoop> { Contour }, z, z + hauteur) });
    }
    public override BoundingBoxXYZ get_BoundingBox(View vue)
    {
      var z = ligne.GetEndPoint(0).Z;
      var pts = Contour.Sommets();
      return BoundingBoxXYZ.De(pts.Concat(pts.Select(p => new XYZ(p.X, p.Y, z + hauteur))));
    }
    internal override void Lit(JObject o)
    {
      var niveau = Document.GetElement(niveauId) as Level;
      var z = niveau == null ? 0 : niveau.Elevation;
      XYZ debut = Modele.Point(o["debut"]), fin = Modele.Point(o["fin"]);
      ligne = Line.CreateBound(new XYZ(debut.X, debut.Y, z), new XYZ(fin.X, fin.Y, z));
      hauteur = (double?)o["hauteur"] ?? hauteur;
      delimitePieces = (bool?)o["delimitePieces"] ?? true;
    }
  }

  public partial class Document
  {
    /// <summary>Charge une famille depuis son fichier texte ; faux si le fichier manque ou si la famille est déjà là.</summary>
    public bool LoadFamily(string chemin, out Family famille)
    {
      VerifieModifiable();
      famille = null;
      string[] texte;
      // lu sans File.Exists, que Mono ne fait pas passer par MONO_IOMAP
      try { texte = File.ReadAllLines(chemin); }
      catch (IOException) { return false; }
      var lignes = texte.Select(l => l.Split(new[] { ':' }, 2)).Where(l => l.Length == 2)
        .Select(l => new KeyValuePair<string, string>(l[0].Trim(), l[1].Trim())).ToList();
      var nom = lignes.First(l => l.Key == "famille").Value;
      if (elements.Values.OfType<Family>().Any(f => f.Name == nom)) return false;
      var categorie = new ElementId((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), lignes.First(l => l.Key == "categorie").Value));
      famille = Ajoute(new Family { nom = nom, categorieId = categorie });
      var parametres = lignes.Where(l => l.Key == "parametre").Select(l => l.Value.Split('=')).Select(p =>
        new KeyValuePair<string, ParameterType>(p[0].Trim(), (ParameterType)Enum.Parse(typeof(ParameterType), p[1].Trim()))).ToList();
      foreach (var type in lignes.Where(l => l.Key == "type"))
      {
        FamilySymbol symbole = categorie == new ElementId(BuiltInCategory.OST_RoomTags) ? new RoomTagType()
          : categorie == new ElementId(BuiltInCategory.OST_MEPSpaceTags) ? (FamilySymbol)new Mechanical.SpaceTagType() : new FamilySymbol();
        symbole.nom = type.Value;
        symbole.familleId = famille.Id;
        symbole.categorieId = categorie;
        symbole.parametresOccurrence = parametres.ToList();
        Ajoute(symbole);
      }
      return true;
    }
  }
}
