// Remplaçant de l'API Revit (hôte absent de ces machines) : les vues, leur cadrage et ce qu'elles montrent.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  public enum ViewFamily { Invalid, FloorPlan, CeilingPlan, Section, Elevation, ThreeDimensional, Legend, Schedule, Sheet }
  public enum ViewDuplicateOption { Duplicate, WithDetailing, AsDependent }

  public class ViewFamilyType : ElementType
  {
    internal ViewFamily famille = ViewFamily.Invalid;
    public ViewFamily ViewFamily { get { return famille; } }
    internal override void Lit(JObject o) { base.Lit(o); if (o["familleVue"] != null) famille = (ViewFamily)Enum.Parse(typeof(ViewFamily), (string)o["familleVue"]); }
  }

  public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, Legend, Section, Detail, DraftingView, AreaPlan }

  public class View : Element
  {
    internal ViewType typeVue = ViewType.Undefined;
    // sans zone de cadrage nommée dans le modèle, la vue en a une large autour de l'origine
    internal BoundingBoxXYZ cadrage = new BoundingBoxXYZ { Min = new XYZ(-1000, -1000, 0), Max = new XYZ(1000, 1000, 0) };
    internal bool cadrageActif;
    internal List<CurveLoop> formeCadrage;
    internal int echelle = 100;
    internal ElementId gabaritId = ElementId.InvalidElementId;

    internal View() { categorieId = new ElementId(BuiltInCategory.OST_Views); }
    public ViewType ViewType { get { return typeVue; } }
    public string ViewName { get { return Name; } }
    /// <summary>Deux vues du même type ne portent pas le même nom : Revit refuse le second.</summary>
    public override string Name
    {
      get { return nom; }
      set
      {
        if (Document.elements.Values.OfType<View>().Any(v => v != this && v.typeVue == typeVue && v.nom == value))
          throw new Exceptions.ArgumentException("Le nom \"" + value + "\" est déjà pris par une autre vue.");
        base.Name = value;
      }
    }
    public int Scale { get { return echelle; } set { Modifie(); echelle = value; } }
    public ElementId ViewTemplateId { get { return gabaritId; } set { Modifie(); gabaritId = value; } }
    public BoundingBoxXYZ CropBox { get { return cadrage.Copie(); } set { Modifie(); cadrage = value.Copie(); } }
    public bool CropBoxActive { get { return cadrageActif; } set { Modifie(); cadrageActif = value; } }
    public ViewCropRegionShapeManager GetCropRegionShapeManager() { return new ViewCropRegionShapeManager(this); }
    /// <summary>La boîte d'une vue est sa zone de cadrage.</summary>
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return cadrage.Copie(); }

    public bool CanViewBeDuplicated(ViewDuplicateOption option) { return typeVue != ViewType.DrawingSheet; }
    /// <summary>Copie la vue (sans ses annotations) sous un nom libre, « Copie de ... ».</summary>
    public ElementId Duplicate(ViewDuplicateOption option)
    {
      var copie = (View)MemberwiseClone();
      copie.uniqueId = null;
      copie.definitions = new List<Definition>(definitions);
      copie.valeurs = new Dictionary<Definition, object>(valeurs);
      copie.entites = new Dictionary<Guid, ExtensibleStorage.Entity>();
      var nomCopie = "Copie de " + nom;
      for (int i = 2; Document.elements.Values.OfType<View>().Any(v => v.typeVue == typeVue && v.nom == nomCopie); i++) nomCopie = "Copie de " + nom + " " + i;
      copie.nom = nomCopie;
      return Document.Cree(copie).Id;
    }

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
      echelle = (int?)o["echelle"] ?? echelle;
      if (o["gabarit"] != null) gabaritId = Modele.Id(o["gabarit"]);
    }
    internal override string Decrit() { return base.Decrit() + " " + typeVue + " 1:" + echelle + (cadrageActif ? " cadrage " + cadrage.Min + "-" + cadrage.Max : ""); }
  }

  /// <summary>Coupe : sa zone de cadrage est placée par sa transformation, que déplace l'observateur qui la représente en plan.</summary>
  public class ViewSection : View
  {
    public static ViewSection CreateSection(Document doc, ElementId typeId, BoundingBoxXYZ boite)
    {
      var coupe = doc.Cree(new ViewSection { typeVue = ViewType.Section, typeId = typeId, cadrage = boite.Copie(), cadrageActif = true });
      var nom = "Coupe 1";
      for (int i = 2; doc.elements.Values.OfType<View>().Any(v => v.typeVue == ViewType.Section && v.nom == nom); i++) nom = "Coupe " + i;
      coupe.nom = nom;
      doc.Cree(new Observateur { vueId = coupe.Id, categorieId = new ElementId(BuiltInCategory.OST_Viewers) });
      return coupe;
    }
  }

  /// <summary>L'élément qui représente une coupe dans les plans : il porte le nom de la coupe et la déplace.</summary>
  internal class Observateur : Element
  {
    internal ElementId vueId;
    View Vue { get { return (View)Document.GetElement(vueId); } }
    public override string Name { get { return Vue.Name; } set { Vue.Name = value; } }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || vueId == id; }
    public override Location Location { get { return new Placement(this); } }

    class Placement : Location
    {
      readonly Observateur o;
      internal Placement(Observateur o) { this.o = o; }
      void Applique(Transform t)
      {
        var vue = o.Vue;
        vue.Modifie();
        var c = vue.cadrage.Copie();
        c.Transform = t.Multiply(c.Transform);
        vue.cadrage = c;
      }
      public override bool Move(XYZ translation) { Applique(Transform.CreateTranslation(translation)); return true; }
      public override bool Rotate(Line axe, double angle) { Applique(Transform.CreateRotationAtPoint(axe.Direction, angle, axe.Origin)); return true; }
    }
  }

  public enum ImageFileType { BMP, JPEGLossless, JPEGMedium, PNG }
  public enum ExportRange { CurrentView, VisibleRegionOfCurrentWindow, SetOfViews }

  public class ImageExportOptions
  {
    public string FilePath { get; set; }
    public ImageFileType HLRandWFViewsFileType { get; set; }
    public ExportRange ExportRange { get; set; }
    public int PixelSize { get; set; }
  }

  public partial class Document
  {
    /// <summary>Exporte la vue active en image vierge de la taille demandée : FilePath + ".jpg".</summary>
    public void ExportImage(ImageExportOptions options)
    {
      var vue = vueActive;
      var c = vue == null ? null : vue.cadrage;
      double l = c == null ? 1 : Math.Max(c.Max.X - c.Min.X, 1e-6), h = c == null ? 1 : Math.Max(c.Max.Y - c.Min.Y, 1e-6);
      int largeur = options.PixelSize, hauteur = Math.Max(1, (int)Math.Round(options.PixelSize * h / l));
      using (var image = new System.Drawing.Bitmap(largeur, hauteur))
      {
        using (var g = System.Drawing.Graphics.FromImage(image)) g.Clear(System.Drawing.Color.White);
        using (var fichier = System.IO.File.Create(options.FilePath + ".jpg")) image.Save(fichier, System.Drawing.Imaging.ImageFormat.Jpeg);
      }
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
