// Remplaçant de l'API Revit (hôte absent de ces machines) : feuilles, fenêtres de vue, nomenclatures placées
// et images raster.
// Sur une feuille (coordonnées en pieds de papier), une fenêtre a pour centre le point où elle est posée et
// pour taille l'étendue de sa vue (forme de cadrage, en axes de la vue) divisée par l'échelle. Une nomenclature
// posée a son coin haut gauche au point donné, une colonne par champ et une ligne par élément retenu par ses filtres.
// Clés du modèle JSON :
//   ViewSheet             "numero": "PDV-00"            (son cartouche est une FamilyInstance "vue": <feuille>)
//   Viewport              "vue": <feuille>, "vuePlacee": <vue>, "centre": [x, y], "orientation": 0|1|2, "numeroDetail": "1"
//   ViewSchedule          "categorieNomenclature": "OST_Rooms", "champs": ["Numéro", { "parametre": "Logement", "entete": "Lgt" }],
//                         "filtres": [ { "champ": "Logement", "valeur": "A01" } ]   (valeur texte ou entière)
//   ScheduleSheetInstance "vue": <feuille>, "nomenclature": <vue nomenclature>, "point": [x, y], "revisionCartouche": false
//   ImageInstance         "vue": <feuille>, "centre": [x, y], "largeur": 0.3, "hauteur": 0.2
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  public class ViewSheet : View
  {
    internal string numero = "";
    internal ViewSheet() { typeVue = ViewType.DrawingSheet; categorieId = new ElementId(BuiltInCategory.OST_Sheets); nom = "Sans nom"; }

    /// <summary>Le numéro d'une feuille est unique dans le document.</summary>
    public string SheetNumber
    {
      get { return numero; }
      set
      {
        if (Document.elements.Values.OfType<ViewSheet>().Any(f => f != this && f.numero == value))
          throw new Exceptions.ArgumentException("Le numéro de feuille \"" + value + "\" est déjà pris.");
        Modifie();
        numero = value;
      }
    }

    IEnumerable<Viewport> Fenetres { get { return Document.elements.Values.OfType<Viewport>().Where(f => f.vueProprietaireId == Id); } }
    public ISet<ElementId> GetAllPlacedViews() { return new HashSet<ElementId>(Fenetres.Select(f => f.vueId)); }
    public ICollection<ElementId> GetAllViewports() { return Fenetres.Select(f => f.Id).ToList(); }

    /// <summary>
    /// Nouvelle feuille, numérotée après la dernière créée (le nombre final augmenté), avec une occurrence du
    /// cartouche donné posée à l'origine de la feuille.
    /// </summary>
    public static ViewSheet Create(Document doc, ElementId cartoucheTypeId)
    {
      var symbole = doc.GetElement(cartoucheTypeId) as FamilySymbol;
      if (cartoucheTypeId != ElementId.InvalidElementId && (symbole == null || symbole.categorieId != new ElementId(BuiltInCategory.OST_TitleBlocks)))
        throw new Exceptions.ArgumentException("L'élément " + cartoucheTypeId + " n'est pas un type de cartouche.");
      var derniere = doc.elements.Values.OfType<ViewSheet>().LastOrDefault();
      var numero = derniere == null ? "A100" : derniere.numero;
      do numero = Suivant(numero); while (doc.elements.Values.OfType<ViewSheet>().Any(f => f.numero == numero));
      var feuille = doc.Cree(new ViewSheet { numero = numero });
      if (symbole != null) doc.Cree(FamilyInstance.Nouvelle(symbole, XYZ.Zero, feuille.Id));
      return feuille;
    }
    static string Suivant(string numero)
    {
      int i = numero.Length;
      while (i > 0 && char.IsDigit(numero[i - 1])) i--;
      if (i == numero.Length) return numero + "1";
      var n = (long.Parse(numero.Substring(i)) + 1).ToString();
      return numero.Substring(0, i) + n.PadLeft(numero.Length - i, '0');
    }

    internal override void Lit(JObject o) { base.Lit(o); numero = (string)o["numero"] ?? ""; }
    internal override string Decrit() { return GetType().Name + " " + Id + " \"" + numero + " - " + Name + "\""; }
  }

  /// <summary>Fenêtre qui place une vue sur une feuille ; une vue n'est que sur une feuille, sauf les légendes.</summary>
  public class Viewport : Element
  {
    internal ElementId vueId = ElementId.InvalidElementId;
    internal XYZ centre = XYZ.Zero;
    internal int orientation;
    internal string numeroDetail = "";
    internal Viewport() { categorieId = new ElementId(BuiltInCategory.OST_Viewports); }

    public ElementId ViewId { get { return vueId; } }
    public XYZ GetBoxCenter() { return centre; }
    public void SetBoxCenter(XYZ point) { Modifie(); centre = point; }
    public override BoundingBoxXYZ get_BoundingBox(View vue) { return Boite(); }

    /// <summary>L'étendue de la vue à l'échelle, centrée sur la fenêtre ; tournée d'un quart de tour si la vue l'est sur la feuille.</summary>
    BoundingBoxXYZ Boite()
    {
      var vue = (View)Document.GetElement(vueId);
      var e = vue.EtendueLocale();
      double l = (e.Max.X - e.Min.X) / vue.Scale / 2, h = (e.Max.Y - e.Min.Y) / vue.Scale / 2;
      if (orientation != 0) { var x = l; l = h; h = x; }
      return new BoundingBoxXYZ { Min = new XYZ(centre.X - l, centre.Y - h, 0), Max = new XYZ(centre.X + l, centre.Y + h, 0) };
    }

    public static Viewport Create(Document doc, ElementId feuilleId, ElementId vueId, XYZ point)
    {
      var feuille = doc.GetElement(feuilleId) as ViewSheet;
      var vue = doc.GetElement(vueId) as View;
      if (feuille == null) throw new Exceptions.ArgumentException("L'élément " + feuilleId + " n'est pas une feuille.");
      if (vue == null || vue is ViewSheet || vue is ViewSchedule || vue.estGabarit) throw new Exceptions.ArgumentException("La vue " + vueId + " ne peut pas être placée sur une feuille.");
      if (vue.typeVue != ViewType.Legend && vue.Fenetre != null) throw new Exceptions.ArgumentException("La vue " + vue.Name + " est déjà placée sur une feuille.");
      var type = doc.elements.Values.OfType<ElementType>().FirstOrDefault(t => t.categorieId == new ElementId(BuiltInCategory.OST_Viewports));
      return doc.Cree(new Viewport
      {
        vueProprietaireId = feuilleId, vueId = vueId, centre = point, numeroDetail = NumeroLibre(doc, feuilleId),
        typeId = type == null ? ElementId.InvalidElementId : type.Id,
      });
    }
    static string NumeroLibre(Document doc, ElementId feuilleId)
    {
      int n;
      var pris = doc.elements.Values.OfType<Viewport>().Where(f => f.vueProprietaireId == feuilleId).Select(f => int.TryParse(f.numeroDetail, out n) ? n : 0);
      return (pris.DefaultIfEmpty(0).Max() + 1).ToString();
    }

    void ChangeType(ElementId id)
    {
      var type = Document.GetElement(id) as ElementType;
      if (type == null || type.categorieId != categorieId) throw new Exceptions.ArgumentException("L'élément " + id + " n'est pas un type de fenêtre.");
      typeId = id;
    }
    internal override IEnumerable<Parameter> ParametresCalcules()
    {
      yield return Calcule(BuiltInParameter.ELEM_TYPE_PARAM, "Type", StorageType.ElementId, () => typeId, v => ChangeType((ElementId)v));
      yield return Calcule(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, "Famille et type", StorageType.ElementId, () => typeId, v => ChangeType((ElementId)v));
      yield return Calcule(BuiltInParameter.VIEWPORT_VIEW_NAME, "Nom de la vue", StorageType.String, () => Document.GetElement(vueId).Name, v => Document.GetElement(vueId).Name = (string)v);
      yield return Calcule(BuiltInParameter.VIEWPORT_ATTR_ORIENTATION_ON_SHEET, "Rotation sur la feuille", StorageType.Integer, () => orientation, v => orientation = (int)v);
      yield return Calcule(BuiltInParameter.VIEWPORT_DETAIL_NUMBER, "Numéro de détail", StorageType.String, () => numeroDetail, v => numeroDetail = (string)v);
      // comme dans la palette de Revit, la fenêtre montre aussi les paramètres de sa vue (lus et écrits sur la vue)
      var propres = new[] { "Type", "Famille et type", "Nom de la vue", "Rotation sur la feuille", "Numéro de détail" };
      var vue = Document.GetElement(vueId);
      if (vue == null) yield break;
      foreach (var p in vue.Parameters.Where(p => !propres.Contains(p.Definition.Name)))
      {
        var duVue = p;
        yield return new Parameter(this, duVue.Definition, () => duVue.Valeur, duVue.IsReadOnly ? (Action<object>)null : v => duVue.Ecrit(v));
      }
    }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || vueId == id; }
    internal override void Lit(JObject o)
    {
      vueId = Modele.Id(o["vuePlacee"]);
      if (o["centre"] != null) centre = Modele.Point(o["centre"]);
      orientation = (int?)o["orientation"] ?? 0;
      numeroDetail = (string)o["numeroDetail"] ?? NumeroLibre(Document, vueProprietaireId);
    }
    internal override string Decrit() { return "Viewport " + Id + " vue=" + vueId + " feuille=" + vueProprietaireId + " type=" + typeId + " centre=" + centre + " n°" + numeroDetail; }
  }

  /// <summary>Nomenclature posée sur une feuille ; une nomenclature peut l'être sur plusieurs.</summary>
  public class ScheduleSheetInstance : Element
  {
    // une ligne de 6 mm, une colonne de 25 mm
    internal const double HauteurLigne = 6 / 304.8, LargeurColonne = 25 / 304.8;
    internal ElementId nomenclatureId = ElementId.InvalidElementId;
    internal XYZ point = XYZ.Zero;
    internal bool revisionCartouche;
    internal ScheduleSheetInstance() { categorieId = new ElementId(BuiltInCategory.OST_ScheduleGraphics); }

    public ElementId ScheduleId { get { return nomenclatureId; } }
    public bool IsTitleblockRevisionSchedule { get { return revisionCartouche; } }
    public XYZ Point { get { return point; } set { Modifie(); point = value; } }
    public override string Name { get { var n = Document.GetElement(nomenclatureId); return n == null ? nom : n.Name; } set { base.Name = value; } }

    public static ScheduleSheetInstance Create(Document doc, ElementId feuilleId, ElementId nomenclatureId, XYZ origine)
    {
      if (!(doc.GetElement(feuilleId) is ViewSheet)) throw new Exceptions.ArgumentException("L'élément " + feuilleId + " n'est pas une feuille.");
      if (!(doc.GetElement(nomenclatureId) is ViewSchedule)) throw new Exceptions.ArgumentException("L'élément " + nomenclatureId + " n'est pas une nomenclature.");
      return doc.Cree(new ScheduleSheetInstance { vueProprietaireId = feuilleId, nomenclatureId = nomenclatureId, point = origine });
    }

    /// <summary>Titre, en-têtes puis une ligne par élément retenu, sous le point posé.</summary>
    public override BoundingBoxXYZ get_BoundingBox(View vue)
    {
      var n = (ViewSchedule)Document.GetElement(nomenclatureId);
      double l = Math.Max(1, n.champs.Count) * LargeurColonne, h = (2 + n.Lignes().Count) * HauteurLigne;
      return new BoundingBoxXYZ { Min = new XYZ(point.X, point.Y - h, 0), Max = new XYZ(point.X + l, point.Y, 0) };
    }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || nomenclatureId == id; }
    internal override void Lit(JObject o)
    {
      nomenclatureId = Modele.Id(o["nomenclature"]);
      if (o["point"] != null) point = Modele.Point(o["point"]);
      revisionCartouche = (bool?)o["revisionCartouche"] ?? false;
    }
    internal override string Decrit() { return "ScheduleSheetInstance " + Id + " nomenclature=" + nomenclatureId + " feuille=" + vueProprietaireId + " point=" + point; }
  }

  internal class ChampNomenclature
  {
    internal readonly int id;
    internal readonly string parametre, entete;
    internal ChampNomenclature(int id, string parametre, string entete) { this.id = id; this.parametre = parametre; this.entete = entete ?? parametre; }
  }

  internal class FiltreNomenclature
  {
    internal readonly int champ;
    internal readonly object valeur;
    internal FiltreNomenclature(int champ, object valeur) { this.champ = champ; this.valeur = valeur; }
  }

  /// <summary>Nomenclature : les éléments d'une catégorie, une colonne par paramètre, filtrés par égalité de valeur.</summary>
  public class ViewSchedule : View
  {
    internal ElementId categorieNomenclature = ElementId.InvalidElementId;
    // listes remplacées à chaque modification (jamais changées sur place) : une copie peut les partager
    internal List<ChampNomenclature> champs = new List<ChampNomenclature>();
    internal List<FiltreNomenclature> filtres = new List<FiltreNomenclature>();
    internal ViewSchedule() { typeVue = ViewType.Schedule; categorieId = new ElementId(BuiltInCategory.OST_Schedules); }

    public ScheduleDefinition Definition { get { return new ScheduleDefinition(this); } }

    /// <summary>Le paramètre d'un élément que montre un champ : par son nom, ou par le nom d'un paramètre intégré.</summary>
    internal static Parameter ParametreDe(Element e, ChampNomenclature champ)
    {
      BuiltInParameter bip;
      return e.LookupParameter(champ.parametre) ?? (Enum.TryParse(champ.parametre, out bip) ? e.get_Parameter(bip) : null);
    }
    static bool Retenu(Parameter p, object valeur)
    {
      if (p == null) return false;
      if (valeur is int) return p.StorageType == StorageType.Integer && p.AsInteger() == (int)valeur;
      return (p.StorageType == StorageType.String ? p.AsString() : p.AsValueString()) == (string)valeur;
    }
    /// <summary>Les lignes : les éléments (non types) de la catégorie dont chaque champ filtré a la valeur du filtre.</summary>
    internal List<Element> Lignes()
    {
      return Document.elements.Values.Where(e => e.categorieId == categorieNomenclature && !(e is ElementType))
        .Where(e => filtres.All(f => Retenu(ParametreDe(e, champs.First(c => c.id == f.champ)), f.valeur))).ToList();
    }

    internal override void Lit(JObject o)
    {
      base.Lit(o);
      if (o["categorieNomenclature"] != null) categorieNomenclature = new ElementId((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)o["categorieNomenclature"]));
      foreach (var c in o["champs"] ?? new JArray())
        champs.Add(c is JObject ? new ChampNomenclature(champs.Count, (string)c["parametre"], (string)c["entete"]) : new ChampNomenclature(champs.Count, (string)c, null));
      foreach (JObject f in o["filtres"] ?? new JArray())
      {
        var champ = f["champ"].Type == JTokenType.Integer ? champs[(int)f["champ"]] : champs.First(c => c.parametre == (string)f["champ"]);
        filtres.Add(new FiltreNomenclature(champ.id, f["valeur"].Type == JTokenType.Integer ? (object)(int)f["valeur"] : (string)f["valeur"]));
      }
    }
    internal override string Decrit()
    {
      return "ViewSchedule " + Id + " \"" + Name + "\" " + categorieNomenclature + " champs=" + string.Join(",", champs.Select(c => c.parametre))
        + " filtres=" + string.Join(",", filtres.Select(f => champs.First(c => c.id == f.champ).parametre + "=" + f.valeur)) + " lignes=" + Lignes().Count;
    }
  }

  public class ScheduleDefinition
  {
    readonly ViewSchedule vue;
    internal ScheduleDefinition(ViewSchedule vue) { this.vue = vue; }
    public ElementId CategoryId { get { return vue.categorieNomenclature; } }
    public IList<ScheduleFieldId> GetFieldOrder() { return vue.champs.Select(c => new ScheduleFieldId(c.id)).ToList(); }
    public ScheduleField GetField(ScheduleFieldId id)
    {
      var champ = vue.champs.FirstOrDefault(c => c.id == id.IntegerValue);
      if (champ == null) throw new Exceptions.ArgumentException("La nomenclature n'a pas de champ " + id + ".");
      return new ScheduleField(champ);
    }
    /// <summary>Des copies : un filtre changé ne compte qu'une fois remis par SetFilter.</summary>
    public IList<ScheduleFilter> GetFilters() { return vue.filtres.Select(f => new ScheduleFilter(new ScheduleFieldId(f.champ), f.valeur)).ToList(); }
    public void SetFilter(int index, ScheduleFilter filtre)
    {
      if (index < 0 || index >= vue.filtres.Count) throw new Exceptions.ArgumentException("Pas de filtre d'indice " + index + ".");
      if (!vue.champs.Any(c => c.id == filtre.FieldId.IntegerValue)) throw new Exceptions.ArgumentException("Le filtre porte sur un champ absent.");
      vue.Modifie();
      var filtres = vue.filtres.ToList();
      filtres[index] = new FiltreNomenclature(filtre.FieldId.IntegerValue, filtre.valeur);
      vue.filtres = filtres;
    }
  }

  public class ScheduleFieldId : IEquatable<ScheduleFieldId>
  {
    internal ScheduleFieldId(int valeur) { IntegerValue = valeur; }
    public int IntegerValue { get; private set; }
    public bool Equals(ScheduleFieldId autre) { return !ReferenceEquals(autre, null) && autre.IntegerValue == IntegerValue; }
    public override bool Equals(object obj) { return Equals(obj as ScheduleFieldId); }
    public override int GetHashCode() { return IntegerValue; }
    public override string ToString() { return IntegerValue.ToString(); }
    public static bool operator ==(ScheduleFieldId a, ScheduleFieldId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
    public static bool operator !=(ScheduleFieldId a, ScheduleFieldId b) { return !(a == b); }
  }

  public class ScheduleField
  {
    readonly ChampNomenclature champ;
    internal ScheduleField(ChampNomenclature champ) { this.champ = champ; }
    public ScheduleFieldId FieldId { get { return new ScheduleFieldId(champ.id); } }
    public string ColumnHeading { get { return champ.entete; } }
    public string GetName() { return champ.parametre; }
    /// <summary>Le même identifiant que le paramètre porté par les éléments (intégré : son numéro).</summary>
    public ElementId ParameterId
    {
      get
      {
        BuiltInParameter bip;
        return Enum.TryParse(champ.parametre, out bip) ? new ElementId(bip) : Parameter.IdDuNom(champ.parametre);
      }
    }
  }

  public class ScheduleFilter
  {
    internal object valeur;
    internal ScheduleFilter(ScheduleFieldId champ, object valeur) { FieldId = champ; this.valeur = valeur; }
    public ScheduleFieldId FieldId { get; private set; }
    public bool IsStringValue { get { return valeur is string; } }
    public bool IsIntegerValue { get { return valeur is int; } }
    public void SetValue(string valeur) { this.valeur = valeur; }
  }

  /// <summary>Image raster posée dans une vue (une feuille, le plus souvent).</summary>
  internal class ImageInstance : Element
  {
    internal XYZ centre = XYZ.Zero;
    internal double largeur = 0.3, hauteur = 0.2;
    internal ImageInstance() { categorieId = new ElementId(BuiltInCategory.OST_RasterImages); }
    internal override void Transforme(Transform t) { centre = t.OfPoint(centre); }
    public override BoundingBoxXYZ get_BoundingBox(View vue)
    {
      return new BoundingBoxXYZ { Min = centre - new XYZ(largeur / 2, hauteur / 2, 0), Max = centre + new XYZ(largeur / 2, hauteur / 2, 0) };
    }
    internal override void Lit(JObject o)
    {
      if (o["centre"] != null) centre = Modele.Point(o["centre"]);
      largeur = (double?)o["largeur"] ?? largeur;
      hauteur = (double?)o["hauteur"] ?? hauteur;
    }
    internal override string Decrit() { return base.Decrit() + " vue=" + vueProprietaireId + " centre=" + centre; }
  }
}
