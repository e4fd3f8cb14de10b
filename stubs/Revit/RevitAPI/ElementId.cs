// Remplaçant de l'API Revit (hôte absent de ces machines) : identifiant d'élément, comparé par valeur.
using System;

namespace Autodesk.Revit.DB
{
  public class ElementId : IComparable<ElementId>, IEquatable<ElementId>
  {
    public ElementId(int id) { IntegerValue = id; }
    public ElementId(BuiltInCategory categorie) { IntegerValue = (int)categorie; }
    public ElementId(BuiltInParameter parametre) { IntegerValue = (int)parametre; }
    public int IntegerValue { get; private set; }
    public static ElementId InvalidElementId { get { return new ElementId(-1); } }

    public bool Equals(ElementId autre) { return !ReferenceEquals(autre, null) && autre.IntegerValue == IntegerValue; }
    public override bool Equals(object obj) { return Equals(obj as ElementId); }
    public override int GetHashCode() { return IntegerValue; }
    public int CompareTo(ElementId autre) { return IntegerValue.CompareTo(autre.IntegerValue); }
    public override string ToString() { return IntegerValue.ToString(); }
    public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
    public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
  }
}
