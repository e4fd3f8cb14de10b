// Remplaçant de l'API Revit (hôte absent de ces machines) : les vues.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, Legend, Section, Detail, DraftingView, AreaPlan }

  public class View : Element
  {
    internal ViewType typeVue = ViewType.Undefined;
    internal View() { categorieId = new ElementId(BuiltInCategory.OST_Views); }
    public ViewType ViewType { get { return typeVue; } }
    internal override void Lit(JObject o)
    {
      if (o["typeVue"] != null) typeVue = (ViewType)System.Enum.Parse(typeof(ViewType), (string)o["typeVue"]);
    }
  }
}
