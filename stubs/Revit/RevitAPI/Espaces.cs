// Remplaçant de l'API Revit (hôte absent de ces machines) : espaces de noms que le code importe sans en
// utiliser de type ; chacun tient une classe vide pour que ses lignes using se compilent.
namespace Autodesk.Revit.DB.Structure { internal static class EspaceImporte { } }
namespace Autodesk.Revit.DB.Plumbing { internal static class EspaceImporte { } }
namespace Autodesk.Revit.DB.Events { internal static class EspaceImporte { } }
namespace Autodesk.Revit.DB.Visual { internal static class EspaceImporte { } }
namespace Autodesk.Revit.UI.Events { internal static class EspaceImporte { } }
