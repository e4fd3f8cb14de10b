// Remplaçant de l'API Revit (hôte absent de ces machines) : unités ; l'unité interne est le pied.
using System;

namespace Autodesk.Revit.DB
{
  public enum DisplayUnitType { DUT_UNDEFINED = -2, DUT_METERS = 0, DUT_CENTIMETERS = 1, DUT_MILLIMETERS = 2, DUT_DECIMAL_FEET = 3, DUT_SQUARE_METERS = 12, DUT_DECIMAL_DEGREES = 15 }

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
        case DisplayUnitType.DUT_DECIMAL_DEGREES: return 180 / Math.PI;
        default: return 1;
      }
    }
    public static double ConvertFromInternalUnits(double valeur, DisplayUnitType unite) { return valeur * Facteur(unite); }
    public static double ConvertToInternalUnits(double valeur, DisplayUnitType unite) { return valeur / Facteur(unite); }
  }
}
