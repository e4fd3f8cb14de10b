// Remplaçant de l'API Revit (hôte absent de ces machines) : le collecteur d'éléments et ses filtres,
// qui répondent d'après ce que le document range.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public abstract class ElementFilter
  {
    internal abstract bool Passe(Element e);
  }

  public class FilteredElementCollector : IEnumerable<Element>
  {
    readonly Document document;
    readonly List<Func<Element, bool>> filtres = new List<Func<Element, bool>>();

    public FilteredElementCollector(Document document) { this.document = document; }
    /// <summary>Les éléments visibles dans la vue : ceux qu'elle possède, et les éléments du modèle qu'elle montre.</summary>
    public FilteredElementCollector(Document document, ElementId vueId) : this(document)
    {
      var vue = (View)document.GetElement(vueId);
      filtres.Add(vue.Montre);
    }

    FilteredElementCollector Ajoute(Func<Element, bool> f) { filtres.Add(f); return this; }
    public FilteredElementCollector OfClass(Type type) { return Ajoute(type.IsInstanceOfType); }
    public FilteredElementCollector OfCategory(BuiltInCategory categorie) { var id = new ElementId(categorie); return Ajoute(e => e.categorieId == id); }
    public FilteredElementCollector WhereElementIsNotElementType() { return Ajoute(e => !(e is ElementType)); }
    public FilteredElementCollector OwnedByView(ElementId vueId) { return Ajoute(e => e.vueProprietaireId == vueId); }
    public FilteredElementCollector WherePasses(ElementFilter filtre) { return Ajoute(filtre.Passe); }

    public IList<Element> ToElements() { return this.ToList(); }
    public ICollection<ElementId> ToElementIds() { return this.Select(e => e.Id).ToList(); }
    public int GetElementCount() { return this.Count(); }
    /// <summary>Comme dans Revit, un élément ajouté ou supprimé pendant le parcours l'arrête au suivant.</summary>
    public IEnumerator<Element> GetEnumerator()
    {
      int version = document.versionTable;
      foreach (var e in document.elements.Values.ToList().Where(e => filtres.All(f => f(e))))
      {
        if (document.versionTable != version)
          throw new InvalidOperationException("Le parcours ne peut continuer : des éléments du document ont été ajoutés ou supprimés.");
        yield return e;
      }
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }
}

namespace Autodesk.Revit.DB
{
  public class ElementIsElementTypeFilter : ElementFilter
  {
    readonly bool inverse;
    public ElementIsElementTypeFilter(bool inverse = false) { this.inverse = inverse; }
    internal override bool Passe(Element e) { return (e is ElementType) != inverse; }
  }

  public class LogicalOrFilter : ElementFilter
  {
    readonly ElementFilter a, b;
    public LogicalOrFilter(ElementFilter a, ElementFilter b) { this.a = a; this.b = b; }
    internal override bool Passe(Element e) { return a.Passe(e) || b.Passe(e); }
  }
}

namespace Autodesk.Revit.DB
{
  public enum CurveElementType { Invalid = -1, ModelCurve, DetailCurve, SymbolicCurve, ReferenceLine, AreaSeparation, RoomSeparation, SpaceSeparation }

  /// <summary>Les lignes (CurveElement) d'une sorte : séparations de pièces, d'espaces, de surfaces, lignes de détail ou de modèle.</summary>
  public class CurveElementFilter : ElementFilter
  {
    readonly CurveElementType type;
    public CurveElementFilter(CurveElementType type) { this.type = type; }
    internal override bool Passe(Element e) { var c = e as CurveElement; return c != null && c.TypeDeCourbe == type; }
  }
}
