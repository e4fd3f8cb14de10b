// Remplaçant de l'API Revit (hôte absent de ces machines) : unités ; l'unité interne est le pied.
// Les unités d'affichage du document viennent du modèle : "unites": { "UT_Length": "DUT_CENTIMETERS", ... }
// (à la racine) ; sans elles, celles d'un projet français (cm, m², degrés).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// Document keeps display units per unit type, by default centimetres, square metres, cubic
  /// metres and degrees. GetUnits gives Units a copy, whose GetFormatOptions throws for a missing
  /// type. UnitUtils multiplies by a factor from feet or radians (1 for other units) and divides
  /// for the reverse.
  /// </summary>
  public enum DisplayUnitType { DUT_UNDEFINED = -2, DUT_METERS = 0, DUT_CENTIMETERS = 1, DUT_MILLIMETERS = 2, DUT_DECIMAL_FEET = 3, DUT_SQUARE_METERS = 12, DUT_CUBIC_METERS = 13, DUT_DECIMAL_DEGREES = 15 }
  public enum UnitType { UT_Undefined = -2, UT_Length = 0, UT_Area = 1, UT_Volume = 2, UT_Angle = 3 }

  public class FormatOptions
  {
    public FormatOptions(DisplayUnitType unites) { DisplayUnits = unites; }
    public DisplayUnitType DisplayUnits { get; private set; }
  }

  public class Units
  {
    readonly Dictionary<UnitType, DisplayUnitType> unites;
    internal Units(Dictionary<UnitType, DisplayUnitType> unites) { this.unites = unites; }
    public FormatOptions GetFormatOptions(UnitType type)
    {
      DisplayUnitType u;
      if (!unites.TryGetValue(type, out u)) throw new Exceptions.ArgumentException("Type d'unité sans format : " + type);
      return new FormatOptions(u);
    }
  }

  public partial class Document
  {
    internal readonly Dictionary<UnitType, DisplayUnitType> unitesAffichage = new Dictionary<UnitType, DisplayUnitType>
    {
      { UnitType.UT_Length, DisplayUnitType.DUT_CENTIMETERS }, { UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_METERS },
      { UnitType.UT_Volume, DisplayUnitType.DUT_CUBIC_METERS }, { UnitType.UT_Angle, DisplayUnitType.DUT_DECIMAL_DEGREES },
    };
    public Units GetUnits() { return new Units(new Dictionary<UnitType, DisplayUnitType>(unitesAffichage)); }
  }

  public static class UnitUtils
  {
    static double Facteur(DisplayUnitType unite)
    {
      switch (unite)
      {
        case DisplayUnitType.DUT_METERS: return 0.3048;
        case DisplayUnitType.DUT_CENTIMETERS: return 30.48;
        case DisplayUnitType.DUT_MILLIMETERS: return 304.8;
        case DisplayUnitType.DUT_SQUARE_METERS: return 0.3048 * 0.3048;
        case DisplayUnitType.DUT_CUBIC_METERS: return 0.3048 * 0.3048 * 0.3048;
        case DisplayUnitType.DUT_DECIMAL_DEGREES: return 180 / Math.PI;
        default: return 1;
      }
    }
    public static double ConvertFromInternalUnits(double valeur, DisplayUnitType unite) { return valeur * Facteur(unite); }
    public static double ConvertToInternalUnits(double valeur, DisplayUnitType unite) { return valeur / Facteur(unite); }
    public static IList<UnitType> GetValidUnitTypes() { return Enum.GetValues(typeof(UnitType)).Cast<UnitType>().Where(u => u != UnitType.UT_Undefined).ToList(); }
  }
}
