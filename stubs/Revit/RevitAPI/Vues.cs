// Remplaçant de l'API Revit (hôte absent de ces machines) : les vues, leur cadrage et ce qu'elles montrent.
// Les axes d'une vue (droite, haut, direction) sont ceux de la transformation de sa zone de cadrage ; une vue en
// plan a sa zone de cadrage comme élément à part (même nom, même type que la vue), qu'on tourne pour tourner la vue.
// Clés du modèle JSON : "typeVue", "cadrage": { "min", "max" } (repère de la vue), "rotation" (degrés, autour du
// centre du cadrage), "cadrageActif", "cadrageVisible", "formeCadrage", "echelle", "gabarit" (id), "estGabarit",
// "principale" (id de la vue dont elle dépend) ; ViewFamilyType "familleVue".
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

  public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, Legend, Section, Detail, DraftingView, AreaPlan, EngineeringPlan }

  public class View : Element
  {
    internal ViewType typeVue = ViewType.Undefined;
    // sans zone de cadrage nommée dans le modèle, la vue en a une large autour de l'origine
    internal BoundingBoxXYZ cadrage = new BoundingBoxXYZ { Min = new XYZ(-1000, -1000, 0), Max = new XYZ(1000, 1000, 0) };
    internal bool cadrageActif, cadrageVisible;
    internal List<CurveLoop> formeCadrage;
    internal int echelle = 100;
    internal ElementId gabaritId = ElementId.InvalidElementId;
    internal bool estGabarit;
    internal ElementId principaleId = ElementId.InvalidElementId;
    internal List<ElementId> caches = new List<ElementId>();

    internal View() { categorieId = new ElementId(BuiltInCategory.OST_Views); }
    public ViewType ViewType { get { return typeVue; } }
    public string ViewName { get { return Name; } }
    /// <summary>Deux vues du même type ne portent pas le même nom : Revit refuse le second (les feuilles, elles, se distinguent par leur numéro).</summary>
    public override string Name
    {
      get { return nom; }
      set
      {
        if (typeVue != ViewType.DrawingSheet && Document.elements.Values.OfType<View>().Any(v => v != this && v.typeVue == typeVue && v.nom == value))
          throw new Exceptions.ArgumentException("Le nom \"" + value + "\" est déjà pris par une autre vue.");
        base.Name = value;
      }
    }
    public int Scale { get { return echelle; } set { Modifie(); echelle = value; } }
    /// <summary>Seule une vue gabarit peut servir de gabarit.</summary>
    public ElementId ViewTemplateId
    {
      get { return gabaritId; }
      set
      {
        var gabarit = Document.GetElement(value) as View;
        if (value != ElementId.InvalidElementId && (gabarit == null || !gabarit.estGabarit))
          throw new Exceptions.ArgumentException("L'élément " + value + " n'est pas un gabarit de vue.");
        Modifie();
        gabaritId = value;
      }
    }
    /// <summary>Une nouvelle zone de cadrage efface la forme posée : le cadrage redevient rectangulaire.</summary>
    public BoundingBoxXYZ CropBox { get { return cadrage.Copie(); } set { Modifie(); cadrage = value.Copie(); formeCadrage = null; } }
    public bool CropBoxActive { get { return cadrageActif; } set { Modifie(); cadrageActif = value; } }
    public bool CropBoxVisible { get { return cadrageVisible; } set { Modifie(); cadrageVisible = value; } }
    /// <summary>Les axes de la vue sont ceux de sa zone de cadrage : tourner le cadrage tourne la vue.</summary>
    public XYZ RightDirection { get { return cadrage.Transform.BasisX; } }
    public XYZ UpDirection { get { return cadrage.Transform.BasisY; } }
    public XYZ ViewDirection { get { return cadrage.Transform.BasisZ; } }
    public Level GenLevel { get { return Document.GetElement(niveauId) as Level; } }
    public ViewCropRegionShapeManager GetCropRegionShapeManager() { return new ViewCropRegionShapeManager(this); }
    /// <summary>La boîte d'une vue est sa zone de cadrage.</summary>
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return cadrage.Copie(); }

    /// <summary>Masque les éléments dans la vue : les collecteurs de la vue ne les rendent plus.</summary>
    public void HideElements(ICollection<ElementId> ids)
    {
      Modifie();
      caches = caches.Union(ids).ToList();
    }

    public bool CanViewBeDuplicated(ViewDuplicateOption option) { return typeVue != ViewType.DrawingSheet; }
    /// <summary>Copie la vue (sans ses annotations) sous un nom libre, « Copie de ... » ; une copie dépendante garde sa vue principale.</summary>
    public ElementId Duplicate(ViewDuplicateOption option)
    {
      if (!CanViewBeDuplicated(option)) throw new Exceptions.InvalidOperationException("La vue " + nom + " ne peut pas être dupliquée.");
      var copie = (View)Clone(false);
      copie.principaleId = option == ViewDuplicateOption.AsDependent ? Id : ElementId.InvalidElementId;
      var nomCopie = "Copie de " + nom;
      for (int i = 2; Document.elements.Values.OfType<View>().Any(v => v.typeVue == typeVue && v.nom == nomCopie); i++) nomCopie = "Copie de " + nom + " " + i;
      copie.nom = nomCopie;
      Document.Cree(copie).AjouteZoneCadrage();
      return copie.Id;
    }

    /// <summary>Les vues en plan ont leur zone de cadrage comme élément à part (les gabarits n'en ont pas).</summary>
    internal void AjouteZoneCadrage()
    {
      if (this is ViewPlan && !estGabarit) Document.Ajoute(new ZoneCadrage { vueId = Id });
    }

    /// <summary>Tourne ou déplace la zone de cadrage (et sa forme) dans le modèle.</summary>
    internal void TransformeCadrage(Transform t)
    {
      Modifie();
      var c = cadrage.Copie();
      c.Transform = t.Multiply(c.Transform);
      cadrage = c;
      if (formeCadrage != null) formeCadrage = formeCadrage.Select(b => CurveLoop.Create(b.Select(k => k.CreateTransformed(t)).ToList())).ToList();
    }

    /// <summary>Feuilles, légendes, nomenclatures et vues de dessin ne montrent que ce qu'elles possèdent.</summary>
    internal bool MontreLeModele
    {
      get { return typeVue != ViewType.DrawingSheet && typeVue != ViewType.Legend && typeVue != ViewType.Schedule && typeVue != ViewType.DraftingView; }
    }

    /// <summary>Ce que la vue montre : ce qu'elle possède, et les éléments du modèle de son niveau, dans son cadrage ; rien de ce qu'elle masque.</summary>
    internal virtual bool Montre(Element e)
    {
      if (caches.Contains(e.Id)) return false;
      if (e.vueProprietaireId == Id) return true;
      if (!MontreLeModele) return false;
      if (e.vueProprietaireId != ElementId.InvalidElementId || e is ElementType || e is GraphicsStyle || e.Category == null || e.Category.CategoryType != CategoryType.Model) return false;
      if (niveauId != ElementId.InvalidElementId && e.niveauId != ElementId.InvalidElementId && e.niveauId != niveauId) return false;
      if (!cadrageActif) return true;
      var boite = e.get_BoundingBox(null);
      var forme = BoundingBoxXYZ.De(GetCropRegionShapeManager().GetCropShape().SelectMany(b => b.Sommets()));
      return boite == null || (boite.Max.X >= forme.Min.X && boite.Min.X <= forme.Max.X && boite.Max.Y >= forme.Min.Y && boite.Min.Y <= forme.Max.Y);
    }

    /// <summary>
    /// Étendue de la vue dans son propre repère (axes du cadrage) : la forme de cadrage si le cadrage est actif,
    /// sinon ce que la vue montre, sinon la zone de cadrage. C'est elle qui donne la taille de la fenêtre sur la feuille.
    /// </summary>
    internal BoundingBoxXYZ EtendueLocale()
    {
      List<XYZ> points;
      if (cadrageActif) points = GetCropRegionShapeManager().GetCropShape().SelectMany(b => b.Sommets()).ToList();
      else
        points = Document.elements.Values.Where(e => !(e is View) && Montre(e)).Select(e => e.get_BoundingBox(this)).Where(b => b != null)
          .SelectMany(b => new[] { b.Min, b.Max }).ToList();
      var inverse = cadrage.Transform.Inverse;
      var local = points.Select(inverse.OfPoint).ToList();
      return local.Count > 0 ? BoundingBoxXYZ.De(local) : new BoundingBoxXYZ { Min = cadrage.Min, Max = cadrage.Max };
    }

    /// <summary>La fenêtre qui place la vue sur une feuille, s'il y en a une.</summary>
    internal Viewport Fenetre { get { return Document.elements.Values.OfType<Viewport>().FirstOrDefault(f => f.vueId == Id); } }

    /// <summary>Gabarit, dépendance, et ce que la fenêtre qui la place sur une feuille dit de la vue.</summary>
    internal override IEnumerable<Parameter> ParametresCalcules()
    {
      if (this is ViewSheet || this is ViewSchedule) yield break;
      yield return Calcule(BuiltInParameter.VIEW_TEMPLATE, "Gabarit de vue", StorageType.ElementId, () => gabaritId, v => ViewTemplateId = (ElementId)v);
      yield return Calcule(BuiltInParameter.VIEW_DEPENDENCY, "Dépendance", StorageType.String, () =>
      {
        var principale = Document.GetElement(principaleId);
        if (principale != null) return "Dépendant de " + principale.Name;
        return Document.elements.Values.OfType<View>().Any(v => v.principaleId == Id) ? "Principale" : "Indépendant";
      });
      // une vue en plan n'est pas une vue d'appel : elle ne renvoie à aucune vue
      yield return Calcule(BuiltInParameter.VIEW_REFERENCE_CALLOUT, "Vue de référence", StorageType.ElementId, () => ElementId.InvalidElementId);
      yield return Calcule(BuiltInParameter.VIEWPORT_ATTR_ORIENTATION_ON_SHEET, "Rotation sur la feuille", StorageType.Integer, () => Fenetre == null ? 0 : Fenetre.orientation);
      yield return Calcule(BuiltInParameter.VIEWPORT_DETAIL_NUMBER, "Numéro de détail", StorageType.String, () => Fenetre == null ? "" : Fenetre.numeroDetail);
    }

    internal override void Lit(JObject o)
    {
      if (o["typeVue"] != null) typeVue = (ViewType)System.Enum.Parse(typeof(ViewType), (string)o["typeVue"]);
      var c = o["cadrage"];
      if (c != null) cadrage = new BoundingBoxXYZ { Min = Modele.Point(c["min"]), Max = Modele.Point(c["max"]) };
      // "rotation" (degrés) : la zone de cadrage tournée autour de son centre, donc la vue aussi
      if (o["rotation"] != null)
      {
        var centre = (cadrage.Min + cadrage.Max) / 2;
        cadrage.Transform = Transform.CreateRotationAtPoint(XYZ.BasisZ, (double)o["rotation"] * Math.PI / 180, new XYZ(centre.X, centre.Y, 0));
      }
      cadrageActif = (bool?)o["cadrageActif"] ?? false;
      cadrageVisible = (bool?)o["cadrageVisible"] ?? false;
      if (o["formeCadrage"] != null) formeCadrage = new List<CurveLoop> { Modele.Boucle(o["formeCadrage"]) };
      echelle = (int?)o["echelle"] ?? echelle;
      if (o["gabarit"] != null) gabaritId = Modele.Id(o["gabarit"]);
      estGabarit = (bool?)o["estGabarit"] ?? false;
      if (o["principale"] != null) principaleId = Modele.Id(o["principale"]);
      AjouteZoneCadrage();
    }
    internal override string Decrit() { return base.Decrit() + " " + typeVue + " 1:" + echelle + (cadrageActif ? " cadrage " + cadrage.Min + "-" + cadrage.Max : ""); }
  }

  /// <summary>Vue 3D.</summary>
  public class View3D : View
  {
    public static View3D CreateIsometric(Document doc, ElementId typeId)
    {
      var type = doc.GetElement(typeId) as ViewFamilyType;
      if (type == null || type.famille != ViewFamily.ThreeDimensional) throw new Exceptions.ArgumentException("Le type " + typeId + " n'est pas un type de vue 3D.");
      return doc.Cree(new View3D { typeVue = ViewType.ThreeD, typeId = typeId, nom = Document.NomLibre(doc, ViewType.ThreeD, "Vue 3D") });
    }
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
    protected View Vue { get { return (View)Document.GetElement(vueId); } }
    public override string Name { get { return Vue.Name; } set { Vue.Name = value; } }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || vueId == id; }
    public override Location Location { get { return new Placement(this); } }

    class Placement : Location
    {
      readonly Observateur o;
      internal Placement(Observateur o) { this.o = o; }
      public override bool Move(XYZ translation) { o.Vue.TransformeCadrage(Transform.CreateTranslation(translation)); return true; }
      public override bool Rotate(Line axe, double angle) { o.Vue.TransformeCadrage(Transform.CreateRotationAtPoint(axe.Direction, angle, axe.Origin)); return true; }
    }
  }

  /// <summary>
  /// La zone de cadrage d'une vue en plan, élément à part qui porte le nom et le type de sa vue (c'est ainsi
  /// que le code la retrouve) ; la tourner tourne le cadrage, donc les axes de la vue.
  /// </summary>
  internal class ZoneCadrage : Observateur
  {
    internal ZoneCadrage() { categorieId = new ElementId(BuiltInCategory.OST_CropBoundary); }
    public override ElementId GetTypeId() { return Vue.GetTypeId(); }
    internal override string Decrit() { return "ZoneCadrage " + Id + " de la vue " + vueId; }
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
    /// <summary>Un nom de vue libre pour ce type de vue : le nom voulu, sinon suivi d'un numéro.</summary>
    internal static string NomLibre(Document doc, ViewType type, string voulu)
    {
      var nom = voulu;
      for (int i = 1; doc.elements.Values.OfType<View>().Any(v => v.typeVue == type && v.nom == nom); i++) nom = voulu + " (" + i + ")";
      return nom;
    }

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
    /// <summary>
    /// Vue en plan d'un niveau, du type donné : nommée comme le niveau (avec un numéro s'il est pris), cadrée sur
    /// les éléments du modèle de ce niveau, avec sa zone de cadrage.
    /// </summary>
    public static ViewPlan Create(Document doc, ElementId typeId, ElementId niveauId)
    {
      var type = doc.GetElement(typeId) as ViewFamilyType;
      var niveau = doc.GetElement(niveauId) as Level;
      if (type == null || (type.famille != ViewFamily.FloorPlan && type.famille != ViewFamily.CeilingPlan))
        throw new Exceptions.ArgumentException("Le type " + typeId + " n'est pas un type de vue en plan.");
      if (niveau == null) throw new Exceptions.ArgumentException("L'élément " + niveauId + " n'est pas un niveau.");
      var typeVue = type.famille == ViewFamily.FloorPlan ? ViewType.FloorPlan : ViewType.CeilingPlan;
      var vue = new ViewPlan { typeVue = typeVue, typeId = typeId, niveauId = niveauId, nom = Document.NomLibre(doc, typeVue, niveau.Name) };
      var etendue = BoundingBoxXYZ.De(doc.elements.Values.Where(e => e.niveauId == niveauId && e.vueProprietaireId == ElementId.InvalidElementId
        && !(e is ElementType) && !(e is View) && e.Category != null && e.Category.CategoryType == CategoryType.Model)
        .Select(e => e.get_BoundingBox(null)).Where(b => b != null).SelectMany(b => new[] { b.Min, b.Max }));
      if (etendue != null)
        vue.cadrage = new BoundingBoxXYZ { Min = new XYZ(etendue.Min.X - 5, etendue.Min.Y - 5, 0), Max = new XYZ(etendue.Max.X + 5, etendue.Max.Y + 5, 0) };
      doc.Cree(vue).AjouteZoneCadrage();
      return vue;
    }
  }

  public class ViewCropRegionShapeManager
  {
    readonly View vue;
    internal ViewCropRegionShapeManager(View vue) { this.vue = vue; }
    public bool CanHaveShape
    {
      get
      {
        switch (vue.typeVue)
        {
          case ViewType.FloorPlan: case ViewType.CeilingPlan: case ViewType.AreaPlan: case ViewType.EngineeringPlan:
          case ViewType.Section: case ViewType.Elevation: case ViewType.Detail: return true;
          default: return false;
        }
      }
    }
    /// <summary>Pose une forme de cadrage fermée ; la zone de cadrage devient la boîte de la forme, dans les axes de la vue.</summary>
    public void SetCropShape(CurveLoop boucle)
    {
      if (!CanHaveShape) throw new Exceptions.InvalidOperationException("La vue " + vue.Name + " ne peut pas avoir de forme de cadrage.");
      var courbes = boucle.ToList();
      if (courbes.Count < 3 || courbes.Last().GetEndPoint(1).DistanceTo(courbes.First().GetEndPoint(0)) > 1e-6)
        throw new Exceptions.ArgumentException("La forme de cadrage doit être une boucle fermée.");
      vue.Modifie();
      foreach (var c in courbes) vue.Document.AvertitSiHorsAxe(c, vue);
      vue.formeCadrage = new List<CurveLoop> { CurveLoop.Create(courbes) };
      var local = BoundingBoxXYZ.De(courbes.Select(c => vue.cadrage.Transform.Inverse.OfPoint(c.GetEndPoint(0))));
      var cadrage = vue.cadrage.Copie();
      cadrage.Min = new XYZ(local.Min.X, local.Min.Y, cadrage.Min.Z);
      cadrage.Max = new XYZ(local.Max.X, local.Max.Y, cadrage.Max.Z);
      vue.cadrage = cadrage;
    }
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
