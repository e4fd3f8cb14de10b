// Remplaçant de l'API Revit (hôte absent de ces machines) : les vues, leur cadrage et ce qu'elles montrent.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, Legend, Section, Detail, DraftingView, AreaPlan }

  public class View : Element
  {
    internal ViewType typeVue = ViewType.Undefined;
    // sans zone de cadrage nommée dans le modèle, la vue en a une large autour de l'origine
    internal BoundingBoxXYZ cadrage = new BoundingBoxXYZ { Min = new XYZ(-1000, -1000, 0), Max = new XYZ(1000, 1000, 0) };
    internal bool cadrageActif;
    internal List<CurveLoop> formeCadrage;

    internal View() { categorieId = new ElementId(BuiltInCategory.OST_Views); }
    public ViewType ViewType { get { return typeVue; } }
    public string ViewName { get { return Name; } }
    public BoundingBoxXYZ CropBox { get { return cadrage; } set { Modifie(); cadrage = value; } }
    public bool CropBoxActive { get { return cadrageActif; } set { Modifie(); cadrageActif = value; } }
    public ViewCropRegionShapeManager GetCropRegionShapeManager() { return new ViewCropRegionShapeManager(this); }

    /// <summary>Ce que la vue montre : ce qu'elle possède, et les éléments du modèle de son niveau, dans son cadrage.</summary>
    internal virtual bool Montre(Element e)
    {
      if (e.vueProprietaireId == Id) return true;
      if (e.vueProprietaireId != ElementId.InvalidElementId || e is ElementType || e.Category == null || e.Category.CategoryType != CategoryType.Model) return false;
      if (niveauId != ElementId.InvalidElementId && e.niveauId != ElementId.InvalidElementId && e.niveauId != niveauId) return false;
      if (!cadrageActif) return true;
      var boite = e.get_BoundingBox(null);
      var forme = BoundingBoxXYZ.De(GetCropRegionShapeManager().GetCropShape().SelectMany(b => b.Sommets()));
      return boite == null || (boite.Max.X >= forme.Min.X && boite.Min.X <= forme.Max.X && boite.Max.Y >= forme.Min.Y && boite.Min.Y <= forme.Max.Y);
    }

    internal override void Lit(JObject o)
    {
      if (o["typeVue"] != null) typeVue = (ViewType)System.Enum.Parse(typeof(ViewType), (string)o["typeVue"]);
      var c = o["cadrage"];
      if (c != null) cadrage = new BoundingBoxXYZ { Min = Modele.Point(c["min"]), Max = Modele.Point(c["max"]) };
      cadrageActif = (bool?)o["cadrageActif"] ?? false;
      if (o["formeCadrage"] != null) formeCadrage = new List<CurveLoop> { Modele.Boucle(o["formeCadrage"]) };
    }
  }

  public class ViewPlan : View
  {
    public Level GenLevel { get { return Document.GetElement(niveauId) as Level; } }
  }

  public class ViewCropRegionShapeManager
  {
    readonly View vue;
    internal ViewCropRegionShapeManager(View vue) { this.vue = vue; }
    public bool ShapeSet { get { return vue.formeCadrage != null; } }
    /// <summary>La forme de cadrage posée, sinon le rectangle de la zone de cadrage.</summary>
    public IList<CurveLoop> GetCropShape()
    {
      if (vue.formeCadrage != null) return vue.formeCadrage.Select(b => CurveLoop.Create(b.ToList())).ToList();
      var c = vue.cadrage;
      var coins = new[] { new XYZ(c.Min.X, c.Min.Y, c.Min.Z), new XYZ(c.Max.X, c.Min.Y, c.Min.Z), new XYZ(c.Max.X, c.Max.Y, c.Min.Z), new XYZ(c.Min.X, c.Max.Y, c.Min.Z) };
      return new List<CurveLoop> { CurveLoop.DePoints(coins.Select(c.Transform.OfPoint).ToList()) };
    }
  }
}
