// Remplaçant de l'API Revit (hôte absent de ces machines) : pièces et leurs étiquettes.
// Une pièce porte ses boucles de contour ; chaque segment nomme le mur qui le longe.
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
    internal BoundarySegment(Curve courbe, ElementId element) { this.courbe = courbe; ElementId = element; LinkElementId = ElementId.InvalidElementId; }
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
    public Level Level { get { return Document.GetElement(niveauId) as Level; } }
    public double Area { get { return contour.Count == 0 ? 0 : Math.Abs(contour[0].AireXY()) - contour.Skip(1).Sum(b => Math.Abs(b.AireXY())); } }

    public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
    {
      return contour.Select(b => (IList<BoundarySegment>)b.Select(c => new BoundarySegment(c, MurLe(c))).ToList()).ToList();
    }
    /// <summary>Le mur parallèle au segment dont une face passe par son milieu.</summary>
    ElementId MurLe(Curve segment)
    {
      var milieu = segment.Evaluate(0.5, true);
      var sens = (segment.GetEndPoint(1) - segment.GetEndPoint(0)).Normalize();
      foreach (var mur in Document.elements.Values.OfType<Wall>())
      {
        if (Math.Abs(Math.Abs(mur.Direction.DotProduct(sens)) - 1) > 1e-6) continue;
        var pied = mur.ligne.Project(new XYZ(milieu.X, milieu.Y, mur.ligne.GetEndPoint(0).Z));
        if (Math.Abs(pied.Distance - mur.WallType.Width / 2) < 0.05) return mur.Id;
      }
      return ElementId.InvalidElementId;
    }
    /// <summary>Le point (en plan) est-il dans la pièce ? Règle pair-impair sur toutes les boucles.</summary>
    internal bool Contient(XYZ p)
    {
      bool dedans = false;
      foreach (var s in contour.Select(b => b.Sommets()))
        for (int i = 0, j = s.Count - 1; i < s.Count; j = i++)
          if ((s[i].Y > p.Y) != (s[j].Y > p.Y) && p.X < (s[j].X - s[i].X) * (p.Y - s[i].Y) / (s[j].Y - s[i].Y) + s[i].X) dedans = !dedans;
      return dedans;
    }
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return BoundingBoxXYZ.De(contour.SelectMany(b => b.Sommets())); }
    internal override void Lit(JObject o) { contour = Modele.Boucles(o["contour"]); }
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

  public class RoomTag : Element
  {
    internal LinkElementId piece;
    internal XYZ position = XYZ.Zero;
    internal RoomTag() { categorieId = new ElementId(BuiltInCategory.OST_RoomTags); }
    public RoomTagType RoomTagType { get { return Document.GetElement(typeId) as RoomTagType; } set { ChangeTypeId(value.Id); } }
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

  /// <summary>Les créations du document (Document.Create).</summary>
  public class Document
  {
    readonly DB.Document doc;
    internal Document(DB.Document doc) { this.doc = doc; }

    public DetailCurve NewDetailCurve(View vue, Curve courbe)
    {
      var style = FilledRegion.GetValidLineStyleIdsForFilledRegion(doc).FirstOrDefault() ?? ElementId.InvalidElementId;
      return doc.Cree(new DetailCurve { courbe = courbe, vueProprietaireId = vue.Id, styleId = style });
    }

    public RoomTag NewRoomTag(LinkElementId piece, UV point, ElementId vueId)
    {
      var type = doc.elements.Values.OfType<RoomTagType>().FirstOrDefault();
      return doc.Cree(new RoomTag { piece = piece, position = new XYZ(point.U, point.V, 0), vueProprietaireId = vueId, typeId = type == null ? ElementId.InvalidElementId : type.Id });
    }
  }
}
