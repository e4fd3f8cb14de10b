// Remplaçant de l'API Revit (hôte absent de ces machines) : le document, qui range les éléments et sait
// revenir à l'état pris à l'ouverture d'une transaction (annulation réelle).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.Revit.DB
{
  public partial class Document : IDisposable
  {
    internal readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
    internal int prochainId = 1;
    internal string baseUniqueId;
    internal int transactionsOuvertes;
    // Compte les ajouts et suppressions d'éléments : un collecteur parcouru pendant l'un d'eux s'arrête.
    internal int versionTable;
    internal string dossierModele = "";
    internal View vueActive;
    internal List<ElementId> selection = new List<ElementId>();

    internal static readonly List<Document> ouverts = new List<Document>();

    internal Document(ApplicationServices.Application application, string titre, string chemin)
    {
      ouverts.Add(this);
      Application = application;
      Title = titre;
      PathName = chemin ?? "";
      Settings = new Settings();
      var hache = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Title));
      baseUniqueId = new Guid(hache).ToString();
    }

    public ApplicationServices.Application Application { get; private set; }
    public string Title { get; internal set; }
    public string PathName { get; internal set; }
    public bool IsLinked { get; internal set; }
    public Settings Settings { get; private set; }
    public ProjectInfo ProjectInformation { get { return elements.Values.OfType<ProjectInfo>().FirstOrDefault(); } }
    public View ActiveView { get { return vueActive; } }
    public Creation.Document Create { get { return new Creation.Document(this); } }
    public BindingMap ParameterBindings { get { return new BindingMap(this); } }
    public bool IsModifiable { get { return transactionsOuvertes > 0; } }
    public void Dispose() { }

    internal void VerifieModifiable()
    {
      if (!IsModifiable)
        throw new Exceptions.ModificationOutsideTransactionException("Le document ne peut être modifié qu'à l'intérieur d'une transaction.");
    }

    // ---- Éléments ----
    public Element GetElement(ElementId id)
    {
      Element e;
      return id != null && elements.TryGetValue(id.IntegerValue, out e) ? e : null;
    }
    public Element GetElement(string uniqueId) { return elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId); }

    /// <summary>Range un élément créé (par le modèle lu ou par une commande) sous un nouvel identifiant.</summary>
    internal T Ajoute<T>(T element, int id = 0) where T : Element
    {
      if (id <= 0) id = prochainId;
      prochainId = Math.Max(prochainId, id + 1);
      versionTable++;
      element.Document = this;
      element.Id = new ElementId(id);
      if (element.uniqueId == null) element.uniqueId = baseUniqueId + "-" + id.ToString("x8");
      elements[id] = element;
      return element;
    }
    internal T Cree<T>(T element) where T : Element { VerifieModifiable(); return Ajoute(element); }

    public ICollection<ElementId> Delete(ElementId id)
    {
      VerifieModifiable();
      var supprimes = new List<ElementId>();
      Supprime(GetElement(id), supprimes);
      if (supprimes.Count == 0) throw new Exceptions.ArgumentException("L'élément " + id + " n'existe pas dans le document.");
      return supprimes;
    }
    /// <summary>
    /// Missing ids are skipped without an error here, unlike Revit, which throws an
    /// ArgumentException when an id in the collection does not exist in the document.
    /// </summary>
    public ICollection<ElementId> Delete(ICollection<ElementId> ids)
    {
      VerifieModifiable();
      var supprimes = new List<ElementId>();
      foreach (var id in ids.ToList()) Supprime(GetElement(id), supprimes);
      return supprimes;
    }
    void Supprime(Element e, List<ElementId> supprimes)
    {
      if (e == null || !elements.ContainsKey(e.Id.IntegerValue)) return;
      elements.Remove(e.Id.IntegerValue);
      versionTable++;
      supprimes.Add(e.Id);
      // ce qui dépend de l'élément (vue propriétaire, hôte, type) part avec lui
      foreach (var dependant in elements.Values.Where(d => d.DependDe(e.Id)).ToList()) Supprime(dependant, supprimes);
    }

    /// <summary>
    /// Nothing happens here, because changes already take effect as they are made, whereas Revit's
    /// Regenerate recomputes geometry and derived values after changes.
    /// </summary>
    public void Regenerate() { }

    // ---- États pour l'annulation ----
    internal class Etat
    {
      internal Dictionary<int, Element> elements;
      internal Dictionary<Element, object[]> champs;
    }
    static readonly Dictionary<Type, FieldInfo[]> champsParType = new Dictionary<Type, FieldInfo[]>();
    static FieldInfo[] Champs(Type t)
    {
      FieldInfo[] champs;
      if (!champsParType.TryGetValue(t, out champs))
      {
        var liste = new List<FieldInfo>();
        for (var u = t; u != null && u != typeof(object); u = u.BaseType)
          liste.AddRange(u.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        champsParType[t] = champs = liste.ToArray();
      }
      return champs;
    }
    static object Copie(object valeur)
    {
      if (valeur == null || valeur is string || valeur is Array) return valeur;
      var t = valeur.GetType();
      if (t.IsGenericType && (valeur is IList || valeur is IDictionary || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
        return Activator.CreateInstance(t, valeur);
      return valeur;
    }
    internal Etat Capture()
    {
      var etat = new Etat { elements = new Dictionary<int, Element>(elements), champs = new Dictionary<Element, object[]>() };
      foreach (var e in elements.Values)
        etat.champs[e] = Champs(e.GetType()).Select(f => Copie(f.GetValue(e))).ToArray();
      return etat;
    }
    internal void Restaure(Etat etat)
    {
      versionTable++;
      elements.Clear();
      foreach (var kv in etat.elements)
      {
        elements[kv.Key] = kv.Value;
        var champs = Champs(kv.Value.GetType());
        var valeurs = etat.champs[kv.Value];
        for (int i = 0; i < champs.Length; i++) champs[i].SetValue(kv.Value, Copie(valeurs[i]));
      }
    }
  }
}
