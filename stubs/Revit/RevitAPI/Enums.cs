// Remplaçant de l'API Revit (hôte absent de ces machines) : catégories et paramètres intégrés que le code nomme.
// Les pièces et les espaces gardent les numéros que le code compare (-2000160, -2003600), et les deux
// paramètres de zone ceux qu'il convertit depuis un entier (-1114300, -1114384) ; les autres valeurs ne
// servent qu'à distinguer les catégories et les paramètres entre eux.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
  public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }

  /// <summary>
  /// Only a handful of the members of Revit's much larger BuiltInCategory enum appear here, and
  /// apart from rooms and spaces their numbers differ from Revit's (walls, for instance, are
  /// -2000011 in Revit).
  /// </summary>
  public enum BuiltInCategory
  {
    INVALID = -1,
    OST_Rooms = -2000160,
    OST_MEPSpaces = -2003600,
    OST_Walls = -2900001,
    OST_Doors = -2900002,
    OST_Ceilings = -2900003,
    OST_Roofs = -2900004,
    OST_Stairs = -2900005,
    OST_Levels = -2900006,
    OST_Views = -2900007,
    OST_Viewers = -2900008,
    OST_Sheets = -2900009,
    OST_ProjectInformation = -2900010,
    OST_TitleBlocks = -2900011,
    OST_Viewports = -2900012,
    OST_Lines = -2900013,
    OST_RoomSeparationLines = -2900014,
    OST_MEPSpaceSeparationLines = -2900015,
    OST_DetailComponents = -2900016,
    OST_TextNotes = -2900017,
    OST_GenericAnnotation = -2900018,
    OST_RoomTags = -2900019,
    OST_MEPSpaceTags = -2900020,
    OST_DoorTags = -2900021,
    OST_RasterImages = -2900022,
    OST_RvtLinks = -2900023,
    OST_HVAC_Zones = -2900024,
    OST_Dimensions = -2900025,
    OST_Schedules = -2900026,
    OST_ScheduleGraphics = -2900027,
    OST_CropBoundary = -2900028,
    OST_StairsRuns = -2900029,
    OST_AreaSchemeLines = -2900030,
  }

  static class NomsCategories
  {
    static readonly Dictionary<BuiltInCategory, string> noms = new Dictionary<BuiltInCategory, string>
    {
      { BuiltInCategory.OST_Rooms, "Pièces" }, { BuiltInCategory.OST_MEPSpaces, "Espaces" }, { BuiltInCategory.OST_Walls, "Murs" },
      { BuiltInCategory.OST_Doors, "Portes" }, { BuiltInCategory.OST_Ceilings, "Plafonds" }, { BuiltInCategory.OST_Roofs, "Toits" },
      { BuiltInCategory.OST_Stairs, "Escaliers" }, { BuiltInCategory.OST_Levels, "Niveaux" }, { BuiltInCategory.OST_Views, "Vues" },
      { BuiltInCategory.OST_Viewers, "Observateurs" }, { BuiltInCategory.OST_Sheets, "Feuilles" },
      { BuiltInCategory.OST_ProjectInformation, "Informations sur le projet" }, { BuiltInCategory.OST_TitleBlocks, "Cartouches" },
      { BuiltInCategory.OST_Viewports, "Fenêtres" }, { BuiltInCategory.OST_Lines, "Lignes" },
      { BuiltInCategory.OST_RoomSeparationLines, "Lignes de séparation de pièce" }, { BuiltInCategory.OST_MEPSpaceSeparationLines, "Lignes de séparation d'espace" },
      { BuiltInCategory.OST_DetailComponents, "Composants de détail" }, { BuiltInCategory.OST_TextNotes, "Notes textuelles" },
      { BuiltInCategory.OST_GenericAnnotation, "Annotations génériques" }, { BuiltInCategory.OST_RoomTags, "Etiquettes de pièce" },
      { BuiltInCategory.OST_MEPSpaceTags, "Etiquettes d'espace" }, { BuiltInCategory.OST_DoorTags, "Etiquettes de porte" },
      { BuiltInCategory.OST_RasterImages, "Images raster" }, { BuiltInCategory.OST_RvtLinks, "Liens RVT" },
      { BuiltInCategory.OST_HVAC_Zones, "Zones CVC" }, { BuiltInCategory.OST_Dimensions, "Cotes" }, { BuiltInCategory.OST_Schedules, "Nomenclatures" },
      { BuiltInCategory.OST_ScheduleGraphics, "Graphiques de nomenclature" }, { BuiltInCategory.OST_CropBoundary, "Cadrage" },
      { BuiltInCategory.OST_StairsRuns, "Volées" }, { BuiltInCategory.OST_AreaSchemeLines, "Lignes de séparation de surface" },
    };
    internal static string Nom(BuiltInCategory bic) { string n; return noms.TryGetValue(bic, out n) ? n : bic.ToString(); }
    internal static CategoryType Type(BuiltInCategory bic)
    {
      switch (bic)
      {
        case BuiltInCategory.OST_TextNotes: case BuiltInCategory.OST_GenericAnnotation: case BuiltInCategory.OST_RoomTags:
        case BuiltInCategory.OST_MEPSpaceTags: case BuiltInCategory.OST_DoorTags: case BuiltInCategory.OST_Dimensions:
        case BuiltInCategory.OST_TitleBlocks: case BuiltInCategory.OST_Viewports: case BuiltInCategory.OST_RasterImages:
        case BuiltInCategory.OST_ScheduleGraphics:
          return CategoryType.Annotation;
        case BuiltInCategory.OST_Views: case BuiltInCategory.OST_Viewers: case BuiltInCategory.OST_Sheets:
        case BuiltInCategory.OST_ProjectInformation: case BuiltInCategory.OST_Schedules: case BuiltInCategory.OST_CropBoundary:
          return CategoryType.Internal;
        default:
          return CategoryType.Model;
      }
    }
  }

  /// <summary>
  /// Like the categories, only a handful of Revit's built-in parameters exist here. Enum.TryParse
  /// on a schedule field named after any other Revit parameter therefore fails in this stub, where
  /// Revit would find it.
  /// </summary>
  public enum BuiltInParameter
  {
    INVALID = -1,
    ELEM_TYPE_PARAM = -1900001,
    ELEM_FAMILY_AND_TYPE_PARAM = -1900002,
    ALL_MODEL_CODE = -1900003,
    ALL_MODEL_DESCRIPTION = -1900004,
    ALL_MODEL_TYPE_COMMENTS = -1900005,
    INSTANCE_HEAD_HEIGHT_PARAM = -1900006,
    TEXT_SIZE = -1900007,
    VIEW_TEMPLATE = -1900008,
    VIEW_REFERENCE_CALLOUT = -1900009,
    VIEW_DEPENDENCY = -1900010,
    VIEWPORT_ATTR_ORIENTATION_ON_SHEET = -1900011,
    VIEWPORT_DETAIL_NUMBER = -1900012,
    VIEWPORT_VIEW_NAME = -1900014,
    STAIRS_BASE_LEVEL_PARAM = -1900015,
    STAIRS_TOP_LEVEL_PARAM = -1900016,
    WALL_ATTR_ROOM_BOUNDING = -1900017,
    // les deux numéros que le code écrit en clair (UTILS_Schedule) : le nom de la zone CVC, et la zone d'un espace
    ZONE_NAME = -1114300,
    SPACE_ZONE_NAME = -1114384,
  }

  public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = -5000100, PG_TEXT = -5000101 }
}
