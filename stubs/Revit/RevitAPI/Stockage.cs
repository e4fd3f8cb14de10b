// Remplaçant de l'API Revit (hôte absent de ces machines) : stockage étendu (schémas, champs, entités).
// Les schémas connus de la session sont tenus en mémoire, avec ceux des modèles lus ; chaque élément
// garde ses entités par GUID de schéma.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  public enum AccessLevel { Public, Vendor, Application }

  public class Field
  {
    internal Field(Schema schema, string nom, Type type) { Schema = schema; FieldName = nom; ValueType = type; }
    public string FieldName { get; private set; }
    public Type ValueType { get; private set; }
    public Schema Schema { get; private set; }
  }

  public class FieldBuilder
  {
    internal readonly string nom;
    internal readonly Type type;
    internal FieldBuilder(string nom, Type type) { this.nom = nom; this.type = type; }
    /// <summary>
    /// The documentation text is ignored and never stored in this stub, whereas Revit records it on
    /// the field.
    /// </summary>
    public FieldBuilder SetDocumentation(string documentation) { return this; }
  }

  public class Schema
  {
    internal static readonly List<Schema> enMemoire = new List<Schema>();
    readonly List<Field> champs = new List<Field>();
    internal Schema(Guid guid, string nom, string vendeur, IEnumerable<KeyValuePair<string, Type>> champs)
    {
      GUID = guid; SchemaName = nom; VendorId = vendeur;
      foreach (var c in champs) this.champs.Add(new Field(this, c.Key, c.Value));
    }
    public Guid GUID { get; private set; }
    public string SchemaName { get; private set; }
    public string VendorId { get; private set; }
    public Field GetField(string nom) { return champs.FirstOrDefault(c => c.FieldName == nom); }
    public IList<Field> ListFields() { return champs.ToList(); }
    public static IList<Schema> ListSchemas() { return enMemoire.ToList(); }
    public static Schema Lookup(Guid guid) { return enMemoire.FirstOrDefault(s => s.GUID == guid); }
    internal static Schema Enregistre(Schema s) { var connu = Lookup(s.GUID); if (connu != null) return connu; enMemoire.Add(s); return s; }

    /// <summary>Efface le schéma et, dans chaque document ouvert, les entités qui en relèvent.</summary>
    public static void EraseSchemaAndAllEntities(Schema schema, bool seulementDansDocumentsOuverts)
    {
      foreach (var doc in Document.ouverts)
        foreach (var e in doc.elements.Values)
          e.entites.Remove(schema.GUID);
      enMemoire.Remove(schema);
    }
  }

  public class SchemaBuilder
  {
    readonly Guid guid;
    string nom = "", vendeur = "";
    readonly List<FieldBuilder> champs = new List<FieldBuilder>();
    public SchemaBuilder(Guid guid) { this.guid = guid; }
    /// <summary>
    /// Both access-level setters ignore their argument, so read and write access are never enforced
    /// in this stub, unlike Revit, which applies the levels to entities of the schema.
    /// </summary>
    public void SetReadAccessLevel(AccessLevel niveau) { }
    public void SetWriteAccessLevel(AccessLevel niveau) { }
    public void SetVendorId(string vendeur) { this.vendeur = vendeur; }
    public void SetSchemaName(string nom) { this.nom = nom; }
    public FieldBuilder AddSimpleField(string nom, Type type) { var f = new FieldBuilder(nom, type); champs.Add(f); return f; }
    public Schema Finish() { return Schema.Enregistre(new Schema(guid, nom, vendeur, champs.Select(c => new KeyValuePair<string, Type>(c.nom, c.type)))); }
  }

  public class Entity
  {
    internal readonly Dictionary<string, object> valeurs = new Dictionary<string, object>();
    public Entity() { }
    public Entity(Schema schema) { Schema = schema; }
    public Schema Schema { get; private set; }
    public bool IsValid() { return Schema != null; }
    /// <summary>
    /// Unlike Revit, which rejects a value whose type differs from the field's ValueType, this stub
    /// stores any T; a mismatch only surfaces as an invalid cast later in Get.
    /// </summary>
    public void Set<T>(Field champ, T valeur)
    {
      if (!IsValid() || champ == null || champ.Schema != Schema) throw new Exceptions.ArgumentException("Le champ n'appartient pas au schéma de l'entité.");
      valeurs[champ.FieldName] = valeur;
    }
    public T Get<T>(Field champ)
    {
      if (!IsValid() || champ == null || champ.Schema != Schema) throw new Exceptions.InvalidOperationException("L'entité n'est pas valide pour ce champ.");
      object v;
      return valeurs.TryGetValue(champ.FieldName, out v) ? (T)v : default(T);
    }
    internal Entity Copie()
    {
      var e = new Entity(Schema);
      foreach (var kv in valeurs) e.valeurs[kv.Key] = kv.Value;
      return e;
    }
    internal string Decrit() { return string.Join(",", valeurs.Select(kv => kv.Key + "=" + kv.Value)); }
  }
}
