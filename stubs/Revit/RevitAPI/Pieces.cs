// Remplaçant de l'API Revit (hôte absent de ces machines) : pièces, espaces et leurs étiquettes.
// Une pièce porte ses boucles de contour ; chaque segment nomme le mur délimitant dont il longe le contour
// (face ou bout, de préférence du même niveau), la ligne de séparation posée dessus, ou le mur d'un lien
// délimitant (ElementId = l'occurrence du lien, LinkElementId = le mur dans le lien). Une pièce placée a un point
// (celui du modèle, sinon le centre de son contour extérieur). Un espace porte en plus le nom de sa zone.
// Clés du modèle JSON : Room / Space "contour", "point", Space "zone" ; RoomTag "piece" (et "lien" pour une pièce d'un lien),
// "position" ; SpaceTag "espace", "position".
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  public class SpatialElementBoundaryOptions { }

  public class BoundarySegment
  {
    readonly Curve courbe;
    internal BoundarySegment(Curve courbe, ElementId element, ElementId elementLie) { this.courbe = courbe; ElementId = element; LinkElementId = elementLie; }
    public Curve GetCurve() { return courbe; }
    public ElementId ElementId { get; private set; }
    public ElementId LinkElementId { get; private set; }
  }

  public class LinkElementId
  {
    public LinkElementId(ElementId hote) { HostElementId = hote; LinkInstanceId = ElementId.InvalidElementId; LinkedElementId = ElementId.InvalidElementId; }
    public LinkElementId(ElementId lien, ElementId elementLie) { HostElementId = ElementId.InvalidElementId; LinkInstanceId = lien; LinkedElementId = elementLie; }
    public ElementId HostElementId { get; private set; }
    public ElementId LinkInstanceId { get; private set; }
    public ElementId LinkedElementId { get; private set; }
  }

  public class SpatialElement : Element
  {
    internal List<CurveLoop> contour = new List<CurveLoop>();
    internal XYZ point;
    public Level Level { get { return Document.GetElement(niveauId) as Level; } }
    /// <summary>Le point où la pièce est posée ("point" dans le modèle, sinon le centre de son contour extérieur) ; une pièce non placée n'en a pas.</summary>
    public override Location Location
    {
      get
      {
        if (point == null && contour.Count == 0) return null;
        Func<BoundingBoxXYZ> boite = () => BoundingBoxXYZ.De(contour[0].Sommets());
        return new LocationPoint(() => point ?? (boite().Min + boite().Max) / 2, p => { Modifie(); point = p; });
      }
    }
    public double Area { get { return contour.Count == 0 ? 0 : Math.Abs(contour[0].AireXY()) - contour.Skip(1).Sum(b => Math.Abs(b.AireXY())); } }

    public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
    {
      return contour.Select(b => (IList<BoundarySegment>)b.Select(Segment).ToList()).ToList();
    }
    BoundarySegment Segment(Curve segment)
    {
      var milieu = segment.Evaluate(0.5, true);
      var sens = (segment.GetEndPoint(1) - segment.GetEndPoint(0)).Normalize();
      // un bord du contour d'un mur (une face ou un bout), ou une ligne de séparation, parallèle et passant par le milieu
      Func<Curve, bool> longe = ligne =>
      {
        var d = (ligne.GetEndPoint(1) - ligne.GetEndPoint(0)).Normalize();
        return Math.Abs(Math.Abs(d.DotProduct(sens)) - 1) < 1e-6 && ligne.Project(new XYZ(milieu.X, milieu.Y, ligne.GetEndPoint(0).Z)).Distance < 0.05;
      };
      foreach (var mur in Document.elements.Values.OfType<Wall>().Where(m => m.delimitePieces).OrderBy(m => m.niveauId == niveauId ? 0 : 1))
        if (mur.Contour.Any(longe)) return new BoundarySegment(segment, mur.Id, ElementId.InvalidElementId);
      var separation = new ElementId(this is Mechanical.Space ? BuiltInCategory.OST_MEPSpaceSeparationLines : BuiltInCategory.OST_RoomSeparationLines);
      foreach (var ligne in Document.elements.Values.OfType<CurveElement>().Where(c => c.categorieId == separation))
        if (longe(ligne.courbe)) return new BoundarySegment(segment, ligne.Id, ElementId.InvalidElementId);
      foreach (var lien in Document.elements.Values.OfType<RevitLinkInstance>().Where(l => l.lien != null && l.Delimitant))
        foreach (var mur in lien.lien.elements.Values.OfType<Wall>().Where(m => m.delimitePieces))
          if (mur.Contour.Select(c => c.CreateTransformed(lien.transformation)).Any(longe)) return new BoundarySegment(segment, lien.Id, mur.Id);
      return new BoundarySegment(segment, ElementId.InvalidElementId, ElementId.InvalidElementId);
    }
    /// <summary>Le point (en plan) est-il dans la pièce ? Règle pair-impair sur toutes les boucles.</summary>
    internal bool Contient(XYZ p) { return contour.Aggregate(false, (dedans, b) => dedans ^ CurveLoop.Entoure(b.Sommets(), p.X, p.Y)); }
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return BoundingBoxXYZ.De(contour.SelectMany(b => b.Sommets())); }
    internal override void Lit(JObject o) { contour = Modele.Boucles(o["contour"]); if (o["point"] != null) point = Modele.Point(o["point"]); }
  }

  /// <summary>Étiquette de pièce ou d'espace, posée en un point de la vue qui la possède ("position" dans le modèle).</summary>
  public class SpatialElementTag : Element
  {
    internal XYZ position = XYZ.Zero;
    internal SpatialElementTag() { }
    internal override void Transforme(Transform t) { position = t.OfPoint(position); }
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return BoundingBoxXYZ.De(new[] { position }); }
    internal override void Lit(JObject o) { if (o["position"] != null) position = Modele.Point(o["position"]); }
  }
}

namespace Autodesk.Revit.DB.Mechanical
{
  public class Space : SpatialElement
  {
    internal string zone = "Par défaut";
    internal Space() { categorieId = new ElementId(BuiltInCategory.OST_MEPSpaces); }
    internal override IEnumerable<Parameter> ParametresCalcules()
    {
      yield return Calcule(BuiltInParameter.SPACE_ZONE_NAME, "Zone", StorageType.String, () => zone);
    }
    internal override void Lit(JObject o) { base.Lit(o); zone = (string)o["zone"] ?? zone; }
  }

  public class SpaceTagType : FamilySymbol
  {
    internal SpaceTagType() { categorieId = new ElementId(BuiltInCategory.OST_MEPSpaceTags); }
  }

  public class SpaceTag : SpatialElementTag
  {
    internal ElementId espaceId = ElementId.InvalidElementId;
    internal SpaceTag() { categorieId = new ElementId(BuiltInCategory.OST_MEPSpaceTags); }
    public SpaceTagType SpaceTagType { get { return Document.GetElement(typeId) as SpaceTagType; } set { ChangeTypeId(value.Id); } }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || espaceId == id; }
    internal override void Lit(JObject o) { base.Lit(o); espaceId = Modele.Id(o["espace"]); }
    internal override string Decrit() { return base.Decrit() + " espace=" + espaceId + " vue=" + vueProprietaireId + " type=" + typeId + " position=" + position; }
  }
}

namespace Autodesk.Revit.DB.Architecture
{
  public class Room : SpatialElement
  {
    internal Room() { categorieId = new ElementId(BuiltInCategory.OST_Rooms); }
  }

  public class RoomTagType : FamilySymbol
  {
    internal RoomTagType() { categorieId = new ElementId(BuiltInCategory.OST_RoomTags); }
  }

  public class RoomTag : SpatialElementTag
  {
    internal LinkElementId piece;
    internal RoomTag() { categorieId = new ElementId(BuiltInCategory.OST_RoomTags); }
    public RoomTagType RoomTagType { get { return Document.GetElement(typeId) as RoomTagType; } set { ChangeTypeId(value.Id); } }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || piece.HostElementId == id || piece.LinkInstanceId == id; }
    internal override void Lit(JObject o)
    {
      base.Lit(o);
      piece = o["lien"] != null ? new LinkElementId(Modele.Id(o["lien"]), Modele.Id(o["piece"])) : new LinkElementId(Modele.Id(o["piece"]));
    }
    internal override string Decrit()
    {
      var p = piece.HostElementId != ElementId.InvalidElementId ? piece.HostElementId.ToString() : piece.LinkInstanceId + ":" + piece.LinkedElementId;
      return base.Decrit() + " pièce=" + p + " vue=" + vueProprietaireId + " type=" + typeId + " position=" + position;
    }
  }
}

namespace Autodesk.Revit.Creation
{
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Mechanical;

  /// <summary>Les créations du document (Document.Create).</summary>
  public class Document
  {
    readonly DB.Document doc;
    internal Document(DB.Document doc) { this.doc = doc; }

    public DetailCurve NewDetailCurve(View vue, Curve courbe)
    {
      var style = FilledRegion.GetValidLineStyleIdsForFilledRegion(doc).FirstOrDefault() ?? ElementId.InvalidElementId;
      var ligne = doc.Cree(new DetailCurve { courbe = courbe, vueProprietaireId = vue.Id, styleId = style });
      doc.AvertitSiHorsAxe(courbe, vue);
      return ligne;
    }

    public RoomTag NewRoomTag(LinkElementId piece, UV point, ElementId vueId)
    {
      var type = doc.elements.Values.OfType<RoomTagType>().FirstOrDefault();
      return doc.Cree(new RoomTag { piece = piece, position = new XYZ(point.U, point.V, 0), vueProprietaireId = vueId, typeId = type == null ? ElementId.InvalidElementId : type.Id });
    }

    public SpaceTag NewSpaceTag(Space espace, UV point, View vue)
    {
      var type = doc.elements.Values.OfType<SpaceTagType>().FirstOrDefault();
      return doc.Cree(new SpaceTag { espaceId = espace.Id, position = new XYZ(point.U, point.V, 0), vueProprietaireId = vue.Id, typeId = type == null ? ElementId.InvalidElementId : type.Id });
    }

    /// <summary>Une occurrence du symbole posée au point dans la vue (annotation, cartouche, rose des vents...).</summary>
    public FamilyInstance NewFamilyInstance(XYZ point, FamilySymbol symbole, View vue) { return doc.Cree(FamilyInstance.Nouvelle(symbole, point, vue.Id)); }

    /// <summary>Pièce non placée (sans niveau ni contour).</summary>
    public Room NewRoom(Phase phase) { return doc.Cree(new Room { nom = "Pièce" }); }
    public Space NewSpace(Phase phase) { return doc.Cree(new Space { nom = "Espace" }); }

    /// <summary>Pièce placée dans le circuit : son contour est celui du circuit.</summary>
    public Room NewRoom(Phase phase, PlanCircuit circuit)
    {
      return doc.Cree(new Room { nom = "Pièce", niveauId = circuit.niveauId, contour = new List<CurveLoop> { CurveLoop.Create(circuit.boucle.ToList()) } });
    }

    /// <summary>Pièce placée au point : son contour est le circuit du niveau qui le contient ; hors de tout circuit, elle n'est pas fermée (aire nulle).</summary>
    public Room NewRoom(Level niveau, UV point)
    {
      var circuit = PlanTopology.Calcule(doc, niveau).circuits.FirstOrDefault(c => c.Contient(point.U, point.V));
      if (circuit != null) return NewRoom(null, circuit);
      doc.avertissements.Add("La pièce n'est pas dans une région fermée.");
      return doc.Cree(new Room { nom = "Pièce", niveauId = niveau.Id });
    }

    /// <summary>Cote le long de la ligne entre les références données (les lignes qu'elle cote partent avec elle).</summary>
    public Dimension NewDimension(View vue, Line ligne, ReferenceArray references)
    {
      if (references.Size < 2) throw new Autodesk.Revit.Exceptions.ArgumentException("Une cote demande au moins deux références.");
      var type = doc.elements.Values.OfType<DimensionType>().FirstOrDefault();
      return doc.Cree(new Dimension { ligne = ligne, references = references.ToList(), vueProprietaireId = vue.Id, typeId = type == null ? ElementId.InvalidElementId : type.Id });
    }
  }
}
