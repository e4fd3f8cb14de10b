// Remplaçant de l'API Revit (hôte absent de ces machines) : paramètres partagés et étiquettes de porte.
// Le fichier de paramètres partagés est un vrai fichier texte, une ligne par groupe ou par paramètre :
//   GROUPE <tab> <id> <tab> <nom>
//   PARAM <tab> <guid> <tab> <nom> <tab> <ParameterType> <tab> <id du groupe>
// Lier une définition à des catégories crée dans le document son SharedParameterElement, qui porte la
// liaison : les éléments de ces catégories portent alors le paramètre.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ExternalDefinition : Definition
  {
    internal ExternalDefinition(string nom, ParameterType type, Guid guid) : base(nom, Stockage(type), type) { GUID = guid; }
    public Guid GUID { get; private set; }
    internal static StorageType Stockage(ParameterType type)
    {
      switch (type)
      {
        case ParameterType.Integer: case ParameterType.YesNo: return StorageType.Integer;
        case ParameterType.Number: case ParameterType.Length: case ParameterType.Area: case ParameterType.Volume: case ParameterType.Angle: return StorageType.Double;
        case ParameterType.Material: case ParameterType.FamilyType: return StorageType.ElementId;
        default: return StorageType.String;
      }
    }
  }

  public class ExternalDefinitionCreationOptions
  {
    /// <summary>
    /// UserModifiable is left false here, while Revit's options default it to true; neither it nor
    /// Visible reaches the definition, since Definitions.Create passes on only the name, type and
    /// GUID.
    /// </summary>
    public ExternalDefinitionCreationOptions(string nom, ParameterType type) { Name = nom; Type = type; GUID = Guid.NewGuid(); Visible = true; }
    public string Name { get; private set; }
    public ParameterType Type { get; private set; }
    public Guid GUID { get; set; }
    public bool UserModifiable { get; set; }
    public bool Visible { get; set; }
  }

  public class DefinitionFile
  {
    internal DefinitionFile(string chemin)
    {
      Filename = chemin;
      Groups = new DefinitionGroups(this);
      var lignes = File.ReadAllLines(chemin).Select(l => l.Split('\t')).ToList();
      foreach (var g in lignes.Where(l => l[0] == "GROUPE" && l.Length >= 3)) Groups.groupes.Add(new DefinitionGroup(this, int.Parse(g[1]), g[2]));
      foreach (var p in lignes.Where(l => l[0] == "PARAM" && l.Length >= 5))
      {
        var groupe = Groups.groupes.FirstOrDefault(g => g.id == int.Parse(p[4]));
        if (groupe != null) groupe.Definitions.definitions.Add(new ExternalDefinition(p[2], (ParameterType)Enum.Parse(typeof(ParameterType), p[3]), Guid.Parse(p[1])));
      }
    }
    public string Filename { get; private set; }
    public DefinitionGroups Groups { get; private set; }
    internal void Ecrit(params string[] champs) { File.AppendAllLines(Filename, new[] { string.Join("\t", champs) }); }
  }

  public class DefinitionGroups : IEnumerable<DefinitionGroup>
  {
    readonly DefinitionFile fichier;
    internal readonly List<DefinitionGroup> groupes = new List<DefinitionGroup>();
    internal DefinitionGroups(DefinitionFile fichier) { this.fichier = fichier; }
    public DefinitionGroup Create(string nom)
    {
      var groupe = new DefinitionGroup(fichier, groupes.Select(g => g.id).DefaultIfEmpty(0).Max() + 1, nom);
      groupes.Add(groupe);
      fichier.Ecrit("GROUPE", groupe.id.ToString(), nom);
      return groupe;
    }
    public IEnumerator<DefinitionGroup> GetEnumerator() { return groupes.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class DefinitionGroup
  {
    internal readonly int id;
    internal DefinitionGroup(DefinitionFile fichier, int id, string nom) { this.id = id; Name = nom; Definitions = new Definitions(fichier, this); }
    public string Name { get; private set; }
    public Definitions Definitions { get; private set; }
  }

  public class Definitions : IEnumerable<Definition>
  {
    readonly DefinitionFile fichier;
    readonly DefinitionGroup groupe;
    internal readonly List<Definition> definitions = new List<Definition>();
    internal Definitions(DefinitionFile fichier, DefinitionGroup groupe) { this.fichier = fichier; this.groupe = groupe; }
    public Definition Create(ExternalDefinitionCreationOptions options)
    {
      var d = new ExternalDefinition(options.Name, options.Type, options.GUID);
      definitions.Add(d);
      fichier.Ecrit("PARAM", d.GUID.ToString(), d.Name, options.Type.ToString(), groupe.id.ToString());
      return d;
    }
    public IEnumerator<Definition> GetEnumerator() { return definitions.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class CategorySet : IEnumerable<Category>
  {
    internal readonly List<Category> categories = new List<Category>();
    public bool Insert(Category c) { if (categories.Contains(c)) return false; categories.Add(c); return true; }
    public IEnumerator<Category> GetEnumerator() { return categories.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public abstract class Binding
  {
    internal Binding(CategorySet categories) { Categories = categories; }
    public CategorySet Categories { get; private set; }
  }
  public class InstanceBinding : Binding { internal InstanceBinding(CategorySet c) : base(c) { } }

  /// <summary>Paramètre partagé du document : sa définition, et les catégories auxquelles il est lié.</summary>
  public class SharedParameterElement : Element
  {
    internal Definition definition;
    internal List<ElementId> categoriesLiees = new List<ElementId>();
    public Guid GuidValue { get { return ((ExternalDefinition)definition).GUID; } }
    public override string Name { get { return definition.Name; } set { } }
    public Definition GetDefinition() { return definition; }
    public static SharedParameterElement Lookup(Document doc, Guid guid) { return doc.elements.Values.OfType<SharedParameterElement>().FirstOrDefault(s => s.GuidValue == guid); }
    internal override void Lit(Newtonsoft.Json.Linq.JObject o)
    {
      definition = new ExternalDefinition(nom, (ParameterType)Enum.Parse(typeof(ParameterType), (string)o["typeParametre"] ?? "Text"), Guid.Parse((string)o["guid"]));
      foreach (var c in o["categories"] ?? new Newtonsoft.Json.Linq.JArray())
        categoriesLiees.Add(new ElementId((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)c)));
    }
    internal override string Decrit() { return base.Decrit() + " " + GuidValue + " lié à " + string.Join(",", categoriesLiees); }
  }

  public class BindingMap
  {
    readonly Document doc;
    internal BindingMap(Document doc) { this.doc = doc; }
    /// <summary>Lie la définition aux catégories ; faux si elle l'est déjà.</summary>
    public bool Insert(Definition definition, Binding liaison, BuiltInParameterGroup groupe)
    {
      // The parameter group argument is ignored, so nothing records it on the shared parameter
      // element, unlike Revit, which files the bound parameter under that group in the element
      // properties.
      var externe = definition as ExternalDefinition;
      if (externe == null || SharedParameterElement.Lookup(doc, externe.GUID) != null) return false;
      var spe = doc.Cree(new SharedParameterElement { definition = definition, nom = definition.Name });
      spe.categoriesLiees.AddRange(liaison.Categories.Select(c => c.Id));
      return true;
    }
    /// <summary>Remplace les catégories d'une définition déjà liée ; la lie sinon.</summary>
    public bool ReInsert(Definition definition, Binding liaison, BuiltInParameterGroup groupe)
    {
      var spe = doc.elements.Values.OfType<SharedParameterElement>().FirstOrDefault(s => s.definition == definition);
      if (spe == null) return Insert(definition, liaison, groupe);
      doc.VerifieModifiable();
      spe.categoriesLiees = liaison.Categories.Select(c => c.Id).ToList();
      return true;
    }
  }

  public enum TagMode { TM_ADDBY_CATEGORY, TM_ADDBY_MULTICATEGORY, TM_ADDBY_MATERIAL }
  public enum TagOrientation { Horizontal, Vertical }

  /// <summary>Référence à un élément, ou à la courbe géométrique qu'il porte (Curve.Reference).</summary>
  public class Reference
  {
    public Reference(Element element) { Element = element; }
    internal Reference(Element element, Curve courbe) { Element = element; Courbe = courbe; }
    internal Element Element { get; private set; }
    internal Curve Courbe { get; private set; }
    /// <summary>Le point que mesure une cote : le milieu de la courbe, sinon l'emplacement de l'élément, sinon le centre de sa boîte.</summary>
    internal XYZ Position
    {
      get
      {
        var courbeLigne = Courbe ?? (Element is CurveElement ? ((CurveElement)Element).courbe : null);
        if (courbeLigne != null) return courbeLigne.Evaluate(0.5, true);
        var point = Element.Location as LocationPoint;
        if (point != null) return point.Point;
        var courbe = Element.Location as LocationCurve;
        if (courbe != null) return courbe.Curve.Evaluate(0.5, true);
        var boite = Element.get_BoundingBox(null);
        return boite == null ? XYZ.Zero : (boite.Min + boite.Max) / 2;
      }
    }
  }

  public class ReferenceArray : IEnumerable<Reference>
  {
    readonly List<Reference> references = new List<Reference>();
    public ReferenceArray() { }
    public int Size { get { return references.Count; } }
    public void Append(Reference reference) { references.Add(reference); }
    public IEnumerator<Reference> GetEnumerator() { return references.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class IndependentTag : Element
  {
    internal ElementId etiquete;
    internal XYZ position;
    /// <summary>Étiquette par catégorie d'un élément du document, avec le premier type d'étiquette de sa catégorie.</summary>
    public static IndependentTag Create(Document doc, ElementId vueId, Reference reference, bool ligneDeRappel, TagMode mode, TagOrientation orientation, XYZ position)
    {
      // The leader flag, tag mode and orientation are ignored, and only doors get a tag category
      // (door tags); a tag on any other element gets an invalid category and the first symbol
      // carrying that invalid category, if any, whereas Revit tags any taggable category with a
      // tag of its own category.
      if (reference.Element.Document != doc) throw new Exceptions.ArgumentException("La référence n'appartient pas à ce document.");
      var categorie = reference.Element.categorieId == new ElementId(BuiltInCategory.OST_Doors) ? new ElementId(BuiltInCategory.OST_DoorTags) : ElementId.InvalidElementId;
      var type = doc.elements.Values.OfType<FamilySymbol>().FirstOrDefault(s => s.categorieId == categorie);
      return doc.Cree(new IndependentTag { categorieId = categorie, vueProprietaireId = vueId, etiquete = reference.Element.Id, position = position, typeId = type == null ? ElementId.InvalidElementId : type.Id });
    }
    internal override string Decrit() { return base.Decrit() + " porte=" + etiquete + " vue=" + vueProprietaireId + " type=" + typeId + " position=" + position; }
  }
}
