// Remplaçant de l'API Revit (hôte absent de ces machines) : l'élément, ses paramètres et son état.
// Tout ce qu'un élément porte est rangé dans ses champs ; le document en prend une copie à chaque
// transaction ouverte, et l'annulation remet ces champs en place dans les mêmes objets.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
  public class Element : IDisposable
  {
    internal string nom = "";
    internal ElementId categorieId = ElementId.InvalidElementId;
    internal ElementId niveauId = ElementId.InvalidElementId;
    internal ElementId typeId = ElementId.InvalidElementId;
    internal ElementId vueProprietaireId = ElementId.InvalidElementId;
    internal string uniqueId;
    internal bool epingle;
    internal List<Definition> definitions = new List<Definition>();
    internal Dictionary<Definition, object> valeurs = new Dictionary<Definition, object>();
    internal Dictionary<Guid, Entity> entites = new Dictionary<Guid, Entity>();

    public Document Document { get; internal set; }
    public ElementId Id { get; internal set; }
    public string UniqueId { get { return uniqueId; } }
    public virtual string Name { get { return nom; } set { Modifie(); nom = value; } }
    public Category Category { get { return Document == null ? null : Document.Settings.Categories.Trouve(categorieId); } }
    public ElementId LevelId { get { return niveauId; } }
    public ElementId OwnerViewId { get { return vueProprietaireId; } }
    public virtual ElementId GetTypeId() { return typeId; }
    public virtual void ChangeTypeId(ElementId id) { Modifie(); typeId = id; }
    public bool Pinned { get { return epingle; } set { Modifie(); epingle = value; } }
    public bool IsValidObject { get { return Document != null && Document.GetElement(Id) == this; } }
    public virtual Location Location { get { return null; } }
    public void Dispose() { }

    /// <summary>Ce qui part avec l'élément supprimé : ce que possède sa vue, les occurrences de son type.</summary>
    internal virtual bool DependDe(ElementId id) { return vueProprietaireId == id || typeId == id; }

    /// <summary>Refuse toute modification hors transaction, comme Revit.</summary>
    internal void Modifie() { if (Document != null) Document.VerifieModifiable(); }

    /// <summary>Copie non rangée de l'élément : mêmes champs, listes de paramètres et d'entités à elle.</summary>
    internal Element Clone(bool avecEntites = true)
    {
      var copie = (Element)MemberwiseClone();
      copie.Document = null;
      copie.Id = null;
      copie.uniqueId = null;
      copie.definitions = new List<Definition>(definitions);
      copie.valeurs = new Dictionary<Definition, object>(valeurs);
      copie.entites = avecEntites ? entites.ToDictionary(kv => kv.Key, kv => kv.Value.Copie()) : new Dictionary<Guid, Entity>();
      return copie;
    }

    /// <summary>Déplace ce que l'élément dessine (copie entre vues, rotation d'un élément sans emplacement).</summary>
    internal virtual void Transforme(Transform t) { throw new Exceptions.ArgumentException("L'élément " + Id + " ne peut pas être déplacé ainsi."); }

    // ---- Paramètres ----
    public ParameterSet Parameters
    {
      get
      {
        var set = new ParameterSet();
        foreach (var d in definitions) set.Insert(new Parameter(this, d));
        // les paramètres partagés liés à la catégorie de l'élément (liaison d'occurrence)
        if (Document != null && !(this is ElementType))
          foreach (var spe in Document.elements.Values.OfType<SharedParameterElement>().Where(s => s.categoriesLiees.Contains(categorieId)))
            set.Insert(new Parameter(this, spe.definition));
        foreach (var p in ParametresCalcules()) set.Insert(p);
        return set;
      }
    }
    public Parameter LookupParameter(string nomParametre) { return Parameters.Cast<Parameter>().FirstOrDefault(p => p.Definition.Name == nomParametre); }
    public Parameter get_Parameter(BuiltInParameter bip)
    {
      return Parameters.Cast<Parameter>().FirstOrDefault(p => p.Definition is InternalDefinition && ((InternalDefinition)p.Definition).BuiltInParameter == bip);
    }
    public Parameter get_Parameter(Definition definition) { return Parameters.Cast<Parameter>().FirstOrDefault(p => p.Definition.Name == definition.Name); }

    /// <summary>Paramètres intégrés que l'élément tire de son propre état (nom, niveau, échelle...).</summary>
    internal virtual IEnumerable<Parameter> ParametresCalcules() { yield break; }
    internal Parameter Calcule(BuiltInParameter bip, string nomDef, StorageType type, Func<object> lire, Action<object> ecrire = null)
    {
      return new Parameter(this, new InternalDefinition(nomDef, bip, type), lire, ecrire);
    }

    /// <summary>Ajoute (ou remplace) un paramètre stocké.</summary>
    internal Parameter AjouteParametre(Definition definition, object valeur)
    {
      var existant = definitions.FirstOrDefault(d => d.Name == definition.Name);
      if (existant != null) definition = existant; else definitions.Add(definition);
      valeurs[definition] = valeur;
      return new Parameter(this, definition);
    }

    // ---- Stockage étendu ----
    public Entity GetEntity(Schema schema)
    {
      Entity e;
      return schema != null && entites.TryGetValue(schema.GUID, out e) ? e.Copie() : new Entity();
    }
    public void SetEntity(Entity entite) { Modifie(); entites[entite.Schema.GUID] = entite.Copie(); }

    // ---- Géométrie, construite par chaque classe depuis son contour ----
    public virtual BoundingBoxXYZ get_BoundingBox(View vue) { return null; }
    public GeometryElement get_Geometry(Options options) { return Geometrie(options); }
    internal virtual GeometryElement Geometrie(Options options) { return null; }

    /// <summary>Lit dans le modèle JSON ce qui est propre à la classe (voir Modele.cs).</summary>
    internal virtual void Lit(Newtonsoft.Json.Linq.JObject o) { }

    /// <summary>Ligne lisible de ce que l'élément porte, pour l'hôte qui montre ce que la commande a laissé.</summary>
    internal virtual string Decrit()
    {
      var morceaux = new List<string> { GetType().Name + " " + Id + " \"" + Name + "\"" };
      foreach (var d in definitions)
      {
        object v;
        valeurs.TryGetValue(d, out v);
        morceaux.Add(d.Name + "=" + Convert.ToString(v is ElementId ? v.ToString() : v, System.Globalization.CultureInfo.InvariantCulture));
      }
      foreach (var e in entites.Values) morceaux.Add(e.Schema.SchemaName + "{" + e.Decrit() + "}");
      return string.Join(" ", morceaux);
    }
  }

  public class ElementType : Element
  {
    internal string nomFamille = "";
    public virtual string FamilyName { get { return nomFamille; } }
    /// <summary>Tout type porte son code d'assemblage, sa description et ses commentaires, vides par défaut.</summary>
    internal ElementType()
    {
      AjouteParametre(new InternalDefinition("Code d'assemblage", BuiltInParameter.ALL_MODEL_CODE, StorageType.String), "");
      AjouteParametre(new InternalDefinition("Description", BuiltInParameter.ALL_MODEL_DESCRIPTION, StorageType.String), "");
      AjouteParametre(new InternalDefinition("Commentaires du type", BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, StorageType.String), "");
    }
    internal override void Lit(Newtonsoft.Json.Linq.JObject o)
    {
      if (o["famille"] != null && o["famille"].Type == Newtonsoft.Json.Linq.JTokenType.String) nomFamille = (string)o["famille"];
    }
  }

  public class Category
  {
    internal Category(ElementId id, string nom, CategoryType type) { Id = id; Name = nom; CategoryType = type; }
    public ElementId Id { get; private set; }
    public string Name { get; internal set; }
    public CategoryType CategoryType { get; private set; }
    public Color LineColor { get; set; }
  }

  public class Categories : IEnumerable<Category>
  {
    readonly Dictionary<int, Category> parId = new Dictionary<int, Category>();
    internal Categories()
    {
      foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
        if (bic != BuiltInCategory.INVALID)
          parId[(int)bic] = new Category(new ElementId(bic), NomsCategories.Nom(bic), NomsCategories.Type(bic));
    }
    public Category get_Item(BuiltInCategory bic) { return Trouve(new ElementId(bic)); }
    [System.Runtime.CompilerServices.IndexerName("Element")]
    public Category this[BuiltInCategory bic] { get { return get_Item(bic); } }
    internal Category Trouve(ElementId id) { Category c; return id != null && parId.TryGetValue(id.IntegerValue, out c) ? c : null; }
    public IEnumerator<Category> GetEnumerator() { return parId.Values.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class Settings
  {
    internal Settings() { Categories = new Categories(); }
    public Categories Categories { get; private set; }
  }

  public class ElementSet : IEnumerable<Element>
  {
    readonly List<Element> liste = new List<Element>();
    public IEnumerator<Element> GetEnumerator() { return liste.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }
}
