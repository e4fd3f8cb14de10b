// Remplaçant de l'API Revit (hôte absent de ces machines) : styles de ligne, régions remplies, lignes,
// textes, cotes, et leurs types.
// Clés du modèle JSON : CurveElement / DetailCurve "debut", "fin", "style" ; TextNoteType "taille" ;
// DimensionType "unites" (DisplayUnitType) ; Dimension "ligne": [[x, y], [x, y]], "references": [id, id].
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  public class Color
  {
    /// <summary>
    /// The red, green and blue values are dropped: this stub keeps none of them, unlike Revit's
    /// Color, which returns them through Red, Green and Blue.
    /// </summary>
    public Color(byte rouge, byte vert, byte bleu) { }
  }

  /// <summary>Style graphique ; ceux de la catégorie Lignes sont les styles de ligne.</summary>
  public class GraphicsStyle : Element
  {
    public Category GraphicsStyleCategory { get { return Category; } }
  }

  public class FilledRegionType : ElementType { }

  public class TextNoteType : ElementType
  {
    internal double taille = 2.5 / 304.8;
    internal override IEnumerable<Parameter> ParametresCalcules()
    {
      yield return Calcule(BuiltInParameter.TEXT_SIZE, "Taille du texte", StorageType.Double, () => taille, v => taille = (double)v);
    }
    internal override void Lit(JObject o) { base.Lit(o); taille = (double?)o["taille"] ?? taille; }
  }

  /// <summary>Ligne tracée dans une vue ; celles d'une région remplie en forment le contour et partent avec elle.</summary>
  public class CurveElement : Element
  {
    internal Curve courbe;
    internal ElementId styleId = ElementId.InvalidElementId;
    internal ElementId regionId = ElementId.InvalidElementId;
    /// <summary>La courbe, avec sa référence à la ligne (pour les cotes).</summary>
    public Curve GeometryCurve { get { return courbe.AvecReference(this); } }
    public Element LineStyle { get { return Document.GetElement(styleId); } set { Modifie(); styleId = value.Id; } }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || regionId == id; }
    internal override void Transforme(Transform t) { courbe = courbe.CreateTransformed(t); }
    /// <summary>Ce que la ligne est pour Revit : séparation (pièces, espaces, surfaces), ligne de détail d'une vue, ou ligne de modèle.</summary>
    internal CurveElementType TypeDeCourbe
    {
      get
      {
        if (categorieId == new ElementId(BuiltInCategory.OST_RoomSeparationLines)) return CurveElementType.RoomSeparation;
        if (categorieId == new ElementId(BuiltInCategory.OST_MEPSpaceSeparationLines)) return CurveElementType.SpaceSeparation;
        if (categorieId == new ElementId(BuiltInCategory.OST_AreaSchemeLines)) return CurveElementType.AreaSeparation;
        return vueProprietaireId != ElementId.InvalidElementId ? CurveElementType.DetailCurve : CurveElementType.ModelCurve;
      }
    }
    internal override void Lit(JObject o)
    {
      var niveau = Document.GetElement(niveauId) as Level;
      var z = niveau == null ? 0 : niveau.Elevation;
      XYZ debut = Modele.Point(o["debut"]), fin = Modele.Point(o["fin"]);
      courbe = Line.CreateBound(new XYZ(debut.X, debut.Y, z), new XYZ(fin.X, fin.Y, z));
      if (o["style"] != null) styleId = Modele.Id(o["style"]);
    }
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
      // The type id is stored as given, with no check; Revit throws an ArgumentException when
      // typeId is not a filled region type.
      var region = doc.Cree(new FilledRegion { typeId = typeId, vueProprietaireId = vueId, contour = boucles.Select(b => CurveLoop.Create(b.ToList())).ToList() });
      region.CreeContour();
      return region;
    }
    /// <summary>Les lignes du contour, qui appartiennent à la région.</summary>
    internal void CreeContour()
    {
      var style = GetValidLineStyleIdsForFilledRegion(Document).FirstOrDefault() ?? ElementId.InvalidElementId;
      foreach (var c in contour.SelectMany(b => b))
      {
        Document.Cree(new CurveElement { courbe = c, vueProprietaireId = vueProprietaireId, regionId = Id, styleId = style, categorieId = new ElementId(BuiltInCategory.OST_Lines) });
        Document.AvertitSiHorsAxe(c, Document.GetElement(vueProprietaireId) as View);
      }
    }
    internal override void Transforme(Transform t) { contour = contour.Select(b => CurveLoop.Create(b.Select(c => c.CreateTransformed(t)).ToList())).ToList(); }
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
    public TextNoteType TextNoteType { get { return Document.GetElement(typeId) as TextNoteType; } }
    public static TextNote Create(Document doc, ElementId vueId, XYZ position, string texte, TextNoteOptions options)
    {
      return doc.Cree(new TextNote { vueProprietaireId = vueId, position = position, texte = texte, typeId = options.TypeId, alignement = options.HorizontalAlignment });
    }
    /// <summary>
    /// The box here shrinks to the insertion point and ignores the view, whereas Revit's box covers
    /// the extent of the drawn text.
    /// </summary>
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return BoundingBoxXYZ.De(new[] { position }); }
    internal override void Transforme(Transform t) { position = t.OfPoint(position); }
    internal override void Lit(JObject o) { texte = (string)o["texte"] ?? ""; if (o["position"] != null) position = Modele.Point(o["position"]); }
    internal override string Decrit() { return base.Decrit() + " texte=\"" + texte + "\" vue=" + vueProprietaireId + " type=" + typeId + " position=" + position + " " + alignement; }
  }

  public class DimensionType : ElementType
  {
    // DUT_UNDEFINED : les unités du projet
    internal DisplayUnitType unites = DisplayUnitType.DUT_UNDEFINED;
    internal DimensionType() { categorieId = new ElementId(BuiltInCategory.OST_Dimensions); }
    /// <summary>
    /// Only DisplayUnits is kept, and the accuracy and other settings in the options are dropped,
    /// whereas Revit stores the whole format options on the dimension type.
    /// </summary>
    public void SetUnitsFormatOptions(FormatOptions options) { Modifie(); unites = options.DisplayUnits; }
    internal override void Lit(JObject o) { base.Lit(o); if (o["unites"] != null) unites = (DisplayUnitType)Enum.Parse(typeof(DisplayUnitType), (string)o["unites"]); }
    internal override string Decrit() { return base.Decrit() + " unités=" + unites; }
  }

  /// <summary>Cote tracée dans une vue le long d'une ligne, entre des références ; elle part avec ce qu'elle cote.</summary>
  public class Dimension : Element
  {
    internal Line ligne;
    internal List<Reference> references = new List<Reference>();
    internal Dimension() { categorieId = new ElementId(BuiltInCategory.OST_Dimensions); }
    public DimensionType DimensionType { get { return Document.GetElement(typeId) as DimensionType; } set { ChangeTypeId(value.Id); } }
    /// <summary>Entre deux références : leur écart mesuré le long de la ligne de cote (null pour une cote à plusieurs segments).</summary>
    public double? Value
    {
      get { return references.Count == 2 ? Math.Abs((references[1].Position - references[0].Position).DotProduct(ligne.Direction)) : (double?)null; }
    }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || references.Any(r => r.Element.Id == id); }
    internal override void Transforme(Transform t) { ligne = (Line)ligne.CreateTransformed(t); }
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return BoundingBoxXYZ.De(new[] { ligne.GetEndPoint(0), ligne.GetEndPoint(1) }); }
    internal override void Lit(JObject o)
    {
      ligne = Line.CreateBound(Modele.Point(o["ligne"][0]), Modele.Point(o["ligne"][1]));
      references = (o["references"] ?? new JArray()).Select(r => new Reference(Document.GetElement(Modele.Id(r)))).ToList();
    }
    internal override string Decrit()
    {
      return base.Decrit() + " vue=" + vueProprietaireId + " type=" + typeId + " valeur=" + (Value.HasValue ? Value.Value.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture) : "-");
    }
  }
}
