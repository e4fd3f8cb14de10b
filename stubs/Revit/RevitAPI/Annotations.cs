// Remplaçant de l'API Revit (hôte absent de ces machines) : styles de ligne, régions remplies, lignes,
// textes, et leurs types.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  public class Color
  {
    public Color(byte rouge, byte vert, byte bleu) { Red = rouge; Green = vert; Blue = bleu; }
    public byte Red { get; private set; }
    public byte Green { get; private set; }
    public byte Blue { get; private set; }
  }

  /// <summary>Style graphique ; ceux de la catégorie Lignes sont les styles de ligne.</summary>
  public class GraphicsStyle : Element
  {
    public Category GraphicsStyleCategory { get { return Category; } }
  }

  public class FilledRegionType : ElementType { }

  public class TextNoteType : ElementType { }

  /// <summary>Ligne tracée dans une vue ; celles d'une région remplie en forment le contour et partent avec elle.</summary>
  public class CurveElement : Element
  {
    internal Curve courbe;
    internal ElementId styleId = ElementId.InvalidElementId;
    internal ElementId regionId = ElementId.InvalidElementId;
    public Curve GeometryCurve { get { return courbe; } }
    public Element LineStyle { get { return Document.GetElement(styleId); } set { Modifie(); styleId = value.Id; } }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || regionId == id; }
    internal override string Decrit() { return base.Decrit() + " style=" + (LineStyle == null ? "" : LineStyle.Name) + " " + courbe.GetEndPoint(0) + "-" + courbe.GetEndPoint(1); }
  }

  /// <summary>Ligne de détail tracée dans une vue.</summary>
  public class DetailCurve : CurveElement
  {
    internal DetailCurve() { categorieId = new ElementId(BuiltInCategory.OST_Lines); }
  }

  public class FilledRegion : Element
  {
    internal List<CurveLoop> contour = new List<CurveLoop>();
    internal FilledRegion() { categorieId = new ElementId(BuiltInCategory.OST_DetailComponents); }

    public static FilledRegion Create(Document doc, ElementId typeId, ElementId vueId, IList<CurveLoop> boucles)
    {
      var region = doc.Cree(new FilledRegion { typeId = typeId, vueProprietaireId = vueId, contour = boucles.Select(b => CurveLoop.Create(b.ToList())).ToList() });
      var style = GetValidLineStyleIdsForFilledRegion(doc).FirstOrDefault() ?? ElementId.InvalidElementId;
      foreach (var c in region.contour.SelectMany(b => b))
        doc.Cree(new CurveElement { courbe = c, vueProprietaireId = vueId, regionId = region.Id, styleId = style, categorieId = new ElementId(BuiltInCategory.OST_Lines) });
      return region;
    }
    public static IList<ElementId> GetValidLineStyleIdsForFilledRegion(Document doc)
    {
      var lignes = new ElementId(BuiltInCategory.OST_Lines);
      return doc.elements.Values.OfType<GraphicsStyle>().Where(g => g.categorieId == lignes).Select(g => g.Id).ToList();
    }
    public IList<CurveLoop> GetBoundaries() { return contour.Select(b => CurveLoop.Create(b.ToList())).ToList(); }
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return BoundingBoxXYZ.De(contour.SelectMany(b => b.Sommets())); }
    internal override void Lit(JObject o) { contour = Modele.Boucles(o["contour"]); }
    internal override string Decrit()
    {
      return base.Decrit() + " type=" + typeId + " vue=" + vueProprietaireId + " contour=" + string.Join(" | ", contour.Select(b => string.Join(" ", b.Sommets())));
    }
  }

  public enum HorizontalTextAlignment { Left, Center, Right }

  public class TextNoteOptions
  {
    public TextNoteOptions() { TypeId = ElementId.InvalidElementId; }
    public TextNoteOptions(ElementId typeId) { TypeId = typeId; }
    public ElementId TypeId { get; set; }
    public HorizontalTextAlignment HorizontalAlignment { get; set; }
  }

  public class TextNote : Element
  {
    internal string texte = "";
    internal XYZ position = XYZ.Zero;
    internal HorizontalTextAlignment alignement;
    internal TextNote() { categorieId = new ElementId(BuiltInCategory.OST_TextNotes); }
    public string Text { get { return texte; } set { Modifie(); texte = value; } }
    public XYZ Coord { get { return position; } }
    public TextNoteType TextNoteType { get { return Document.GetElement(typeId) as TextNoteType; } }
    public HorizontalTextAlignment HorizontalAlignment { get { return alignement; } }
    public static TextNote Create(Document doc, ElementId vueId, XYZ position, string texte, TextNoteOptions options)
    {
      return doc.Cree(new TextNote { vueProprietaireId = vueId, position = position, texte = texte, typeId = options.TypeId, alignement = options.HorizontalAlignment });
    }
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return BoundingBoxXYZ.De(new[] { position }); }
    internal override void Lit(JObject o) { texte = (string)o["texte"] ?? ""; if (o["position"] != null) position = Modele.Point(o["position"]); }
    internal override string Decrit() { return base.Decrit() + " texte=\"" + texte + "\" vue=" + vueProprietaireId + " type=" + typeId + " position=" + position + " " + alignement; }
  }
}
