// Remplaçant de l'API Revit (hôte absent de ces machines) : paramètres et définitions.
// Un paramètre stocké lit et écrit sa valeur dans l'élément ; un paramètre intégré calculé passe par
// l'état de l'élément (son nom, son niveau...).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
  public enum StorageType { None, Integer, Double, String, ElementId }
  public enum ParameterType { Invalid, Text, Integer, Number, Length, Area, Volume, Angle, YesNo, Material, FamilyType }

  public abstract class Definition
  {
    protected Definition(string nom, StorageType stockage, ParameterType type) { Name = nom; Stockage = stockage; ParameterType = type; }
    public string Name { get; private set; }
    public ParameterType ParameterType { get; private set; }
    internal StorageType Stockage { get; private set; }
  }

  public class InternalDefinition : Definition
  {
    internal InternalDefinition(string nom, BuiltInParameter bip, StorageType stockage, ParameterType type = ParameterType.Invalid)
      : base(nom, stockage, type == ParameterType.Invalid ? TypeParDefaut(stockage) : type) { BuiltInParameter = bip; }
    public BuiltInParameter BuiltInParameter { get; private set; }
    internal static ParameterType TypeParDefaut(StorageType s)
    {
      switch (s)
      {
        case StorageType.Integer: return ParameterType.Integer;
        case StorageType.Double: return ParameterType.Number;
        case StorageType.String: return ParameterType.Text;
        default: return ParameterType.Invalid;
      }
    }
  }

  public class Parameter
  {
    readonly Func<object> lire;
    readonly Action<object> ecrire;
    internal Parameter(Element element, Definition definition, Func<object> lire = null, Action<object> ecrire = null)
    {
      Element = element; Definition = definition; this.lire = lire; this.ecrire = ecrire;
    }
    public Element Element { get; private set; }
    public Definition Definition { get; private set; }
    public StorageType StorageType { get { return Definition.Stockage; } }
    public bool IsReadOnly { get { return lire != null && ecrire == null; } }
    /// <summary>
    /// Here this only mirrors IsReadOnly; in Revit it reflects whether a shared parameter was
    /// created as user-modifiable, which this stub never records.
    /// </summary>
    public bool UserModifiable { get { return !IsReadOnly; } }
    /// <summary>L'identifiant d'un paramètre non intégré, tiré de son nom (le même partout où il est porté).</summary>
    internal static ElementId IdDuNom(string nom) { return new ElementId(Math.Abs(nom.GetHashCode() % 1000000) + 1000000); }

    internal object Valeur
    {
      get
      {
        if (lire != null) return lire();
        object v;
        return Element.valeurs.TryGetValue(Definition, out v) ? v : null;
      }
    }
    internal bool Ecrit(object valeur)
    {
      if (IsReadOnly) return false;
      Element.Modifie();
      if (ecrire != null) ecrire(valeur); else Element.valeurs[Definition] = valeur;
      return true;
    }

    public string AsString() { return StorageType == StorageType.String ? (string)Valeur : null; }
    public double AsDouble() { return StorageType == StorageType.Double && Valeur != null ? Convert.ToDouble(Valeur, CultureInfo.InvariantCulture) : 0; }
    public int AsInteger() { return StorageType == StorageType.Integer && Valeur != null ? Convert.ToInt32(Valeur, CultureInfo.InvariantCulture) : 0; }
    public ElementId AsElementId() { return StorageType == StorageType.ElementId ? (Valeur as ElementId ?? ElementId.InvalidElementId) : ElementId.InvalidElementId; }

    static readonly Dictionary<ParameterType, UnitType> UnitesParType = new Dictionary<ParameterType, UnitType>
    {
      { ParameterType.Length, UnitType.UT_Length }, { ParameterType.Area, UnitType.UT_Area }, { ParameterType.Volume, UnitType.UT_Volume }, { ParameterType.Angle, UnitType.UT_Angle },
    };

    /// <summary>La valeur comme l'interface la montre : longueurs en cm, surfaces en m², éléments par leur nom (« Aucun(e) » sans élément).</summary>
    public string AsValueString()
    {
      switch (StorageType)
      {
        case StorageType.Double:
          // dans l'unité d'affichage du document pour une longueur, une surface, un volume ou un angle
          UnitType type;
          DisplayUnitType unite;
          double valeur = AsDouble();
          if (UnitesParType.TryGetValue(Definition.ParameterType, out type) && Element.Document != null && Element.Document.unitesAffichage.TryGetValue(type, out unite))
            valeur = UnitUtils.ConvertFromInternalUnits(valeur, unite);
          return Math.Round(valeur, 2).ToString(CultureInfo.CurrentCulture);
        case StorageType.Integer:
          if (Definition.ParameterType == ParameterType.YesNo) return AsInteger() != 0 ? "Oui" : "Non";
          return AsInteger().ToString(CultureInfo.CurrentCulture);
        case StorageType.ElementId:
          if (AsElementId() == ElementId.InvalidElementId) return "Aucun(e)";
          var e = Element.Document == null ? null : Element.Document.GetElement(AsElementId());
          return e == null ? null : e.Name;
        default:
          return AsString();
      }
    }

    public bool Set(string valeur) { return StorageType == StorageType.String && Ecrit(valeur); }
    public bool Set(double valeur) { return StorageType == StorageType.Double && Ecrit(valeur); }
    public bool Set(int valeur) { return (StorageType == StorageType.Integer || StorageType == StorageType.Double) && Ecrit(StorageType == StorageType.Double ? (object)(double)valeur : valeur); }
    public bool Set(ElementId valeur) { return StorageType == StorageType.ElementId && Ecrit(valeur); }
  }

  public class ParameterSet : IEnumerable<Parameter>
  {
    readonly List<Parameter> liste = new List<Parameter>();
    public int Size { get { return liste.Count; } }
    /// <summary>
    /// Insert always appends and returns true, even for a parameter already in the set, whereas
    /// Revit's ParameterSet.Insert returns false for an item it already holds.
    /// </summary>
    public bool Insert(Parameter p) { liste.Add(p); return true; }
    public IEnumerator<Parameter> GetEnumerator() { return liste.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }
}
