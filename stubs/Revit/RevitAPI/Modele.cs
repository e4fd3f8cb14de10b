// Remplaçant de l'API Revit (hôte absent de ces machines) : lecture d'un modèle écrit en JSON simple.
//   { "titre": "...", "chemin": "C:\\...\\Projet.rvt", "vueActive": 10, "selection": [12, 13],
//     "elements": [ { "id": 1, "classe": "Level", "nom": "RDC", "elevation": 0 }, ... ] }
// Chaque élément nomme sa classe de l'API ; les clés communes sont lues ici (nom, categorie, niveau,
// type, vue, uniqueId, parametres), les autres par la classe elle-même (Element.Lit, et le haut de chaque
// fichier : Vues.cs, Feuilles.cs, Annotations.cs, Familles.cs, Pieces.cs, Modelisation.cs, Topologie.cs).
// La valeur d'un paramètre partagé (SharedParameterElement) lié à la catégorie de l'élément se range sous sa
// définition : tous les éléments de la catégorie, même créés ensuite, portent alors ce paramètre.
// À la racine, "unites" donne les unités d'affichage (Unites.cs).
// Longueurs et coordonnées en pieds, l'unité interne de Revit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  internal static class Modele
  {
    static readonly Dictionary<string, Type> classes = typeof(Element).Assembly.GetTypes()
      .Where(t => typeof(Element).IsAssignableFrom(t) && !t.IsAbstract).ToDictionary(t => t.Name);

    internal static Document Lit(ApplicationServices.Application application, string chemin)
    {
      var racine = JObject.Parse(File.ReadAllText(chemin));
      var doc = new Document(application, (string)racine["titre"] ?? Path.GetFileNameWithoutExtension(chemin), (string)racine["chemin"] ?? chemin);
      doc.dossierModele = Path.GetDirectoryName(Path.GetFullPath(chemin));
      foreach (var u in (racine["unites"] as JObject ?? new JObject()).Properties())
        doc.unitesAffichage[(UnitType)Enum.Parse(typeof(UnitType), u.Name)] = (DisplayUnitType)Enum.Parse(typeof(DisplayUnitType), (string)u.Value);
      // "schemas": [ { "guid": "...", "nom": "...", "vendeur": "...", "champs": { "FP": "Boolean" } } ]
      foreach (JObject sc in racine["schemas"] ?? new JArray())
        ExtensibleStorage.Schema.Enregistre(new ExtensibleStorage.Schema(Guid.Parse((string)sc["guid"]), (string)sc["nom"], (string)sc["vendeur"],
          ((JObject)sc["champs"]).Properties().Select(c => new KeyValuePair<string, Type>(c.Name, Type.GetType("System." + (string)c.Value)))));
      var lus = new List<KeyValuePair<Element, JObject>>();
      foreach (JObject o in racine["elements"] ?? new JArray())
      {
        Type t;
        if (!classes.TryGetValue((string)o["classe"], out t)) throw new InvalidDataException("Classe d'élément inconnue : " + o["classe"]);
        var e = (Element)Activator.CreateInstance(t, true);
        doc.Ajoute(e, (int?)o["id"] ?? 0);
        lus.Add(new KeyValuePair<Element, JObject>(e, o));
      }
      // les références entre éléments sont lues une fois tous les éléments rangés ; les paramètres partagés
      // d'abord, pour que la valeur d'un paramètre lié à la catégorie d'un élément se range sous leur définition
      foreach (var kv in lus.Where(k => k.Key is SharedParameterElement)) { LitCommun(kv.Key, kv.Value); kv.Key.Lit(kv.Value); }
      foreach (var kv in lus.Where(k => !(k.Key is SharedParameterElement))) LitCommun(kv.Key, kv.Value);
      foreach (var kv in lus.Where(k => !(k.Key is SharedParameterElement))) kv.Key.Lit(kv.Value);
      doc.vueActive = doc.GetElement(Id(racine["vueActive"])) as View;
      doc.selection = (racine["selection"] ?? new JArray()).Select(Id).ToList();
      return doc;
    }

    internal static XYZ Point(JToken t) { return new XYZ((double)t[0], (double)t[1], t.Count() > 2 ? (double)t[2] : 0); }
    /// <summary>Boucle fermée de segments : [[x, y], [x, y], ...] (z facultatif).</summary>
    internal static CurveLoop Boucle(JToken t) { return CurveLoop.DePoints(t.Select(Point).ToList()); }
    /// <summary>Contour de plusieurs boucles : la première extérieure, les autres des trous.</summary>
    internal static List<CurveLoop> Boucles(JToken t) { return t == null ? new List<CurveLoop>() : t.Select(Boucle).ToList(); }

    internal static ElementId Id(JToken t) { return t == null || t.Type == JTokenType.Null ? ElementId.InvalidElementId : new ElementId((int)t); }

    static void LitCommun(Element e, JObject o)
    {
      if (o["nom"] != null) e.nom = (string)o["nom"];
      if (o["uniqueId"] != null) e.uniqueId = (string)o["uniqueId"];
      if (o["categorie"] != null) e.categorieId = new ElementId((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)o["categorie"]));
      if (o["niveau"] != null) e.niveauId = Id(o["niveau"]);
      if (o["type"] != null) e.typeId = Id(o["type"]);
      if (o["vue"] != null) e.vueProprietaireId = Id(o["vue"]);
      // "stockage": { "<guid du schéma>": { "champ": valeur } }
      foreach (var st in (o["stockage"] as JObject ?? new JObject()).Properties())
      {
        var schema = ExtensibleStorage.Schema.Lookup(Guid.Parse(st.Name));
        var entite = new ExtensibleStorage.Entity(schema);
        foreach (var champ in ((JObject)st.Value).Properties()) entite.valeurs[champ.Name] = champ.Value.ToObject(schema.GetField(champ.Name).ValueType);
        e.entites[schema.GUID] = entite;
      }
      var parametres = o["parametres"] as JObject;
      if (parametres == null) return;
      foreach (var p in parametres.Properties())
      {
        // "Nom": valeur, ou "Nom": { "valeur": ..., "type": "Length" }
        var detail = p.Value as JObject;
        var valeur = detail != null && detail["id"] == null ? detail["valeur"] : p.Value;
        var typeParam = detail != null && detail["type"] != null ? (ParameterType)Enum.Parse(typeof(ParameterType), (string)detail["type"]) : ParameterType.Invalid;
        StorageType stockage;
        object v;
        if (valeur is JObject) { stockage = StorageType.ElementId; v = Id(valeur["id"]); }
        else if (valeur.Type == JTokenType.Integer && typeParam != ParameterType.Length) { stockage = StorageType.Integer; v = (int)valeur; }
        else if (valeur.Type == JTokenType.Float || valeur.Type == JTokenType.Integer) { stockage = StorageType.Double; v = (double)valeur; }
        else { stockage = StorageType.String; v = (string)valeur; }
        // un paramètre partagé lié à la catégorie de l'élément garde sa définition
        var partage = e.Document.elements.Values.OfType<SharedParameterElement>().FirstOrDefault(s => s.definition != null && s.definition.Name == p.Name && s.categoriesLiees.Contains(e.categorieId));
        if (partage != null)
        {
          var d = partage.definition;
          e.valeurs[d] = d.Stockage == StorageType.String ? (object)(string)valeur : d.Stockage == StorageType.Integer ? (object)(int)valeur
            : d.Stockage == StorageType.Double ? (object)(double)valeur : Id(valeur is JObject ? valeur["id"] : valeur);
          continue;
        }
        // un paramètre intégré nommé par sa clé (ALL_MODEL_CODE...) reprend la définition que l'élément porte déjà
        BuiltInParameter bip;
        if (!Enum.TryParse(p.Name, out bip)) bip = BuiltInParameter.INVALID;
        var existant = bip == BuiltInParameter.INVALID ? null : e.definitions.OfType<InternalDefinition>().FirstOrDefault(d => d.BuiltInParameter == bip);
        if (existant != null) e.valeurs[existant] = v;
        else e.AjouteParametre(new InternalDefinition(p.Name, bip, stockage, typeParam), v);
      }
    }
  }
}
