// Remplaçant de l'API Revit (hôte absent de ces machines) : l'application, qui ouvre les modèles
// (fichiers JSON simples, voir Modele.cs).
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
  public enum LanguageType { Unknown = -1, English_USA = 0, French = 2 }

  public class Application
  {
    internal readonly List<Document> documents = new List<Document>();
    public Application() { Language = LanguageType.French; }
    public LanguageType Language { get; set; }
    public double ShortCurveTolerance { get { return 1.0 / 256.0; } }
    public Creation.Application Create { get { return new Creation.Application(); } }
    public string SharedParametersFilename { get; set; }
    /// <summary>Le fichier de paramètres partagés réglé, ou null s'il n'y en a pas ou qu'il ne se lit pas.</summary>
    public DefinitionFile OpenSharedParameterFile()
    {
      if (string.IsNullOrEmpty(SharedParametersFilename)) return null;
      try { return new DefinitionFile(SharedParametersFilename); }
      catch (System.IO.IOException) { return null; }
    }

    /// <summary>Ouvre un modèle écrit en JSON (voir stubs/Revit/samples).</summary>
    public Document OpenDocumentFile(string chemin)
    {
      var doc = Modele.Lit(this, chemin);
      documents.Add(doc);
      return doc;
    }
  }
}

namespace Autodesk.Revit.Creation
{
  public class Application
  {
    internal Application() { }
    public Options NewGeometryOptions() { return new Options(); }
    public CategorySet NewCategorySet() { return new CategorySet(); }
    public InstanceBinding NewInstanceBinding(CategorySet categories) { return new InstanceBinding(categories); }
  }
}

namespace Autodesk.Revit
{
  namespace Exceptions
  {
    public class ArgumentException : System.ArgumentException { public ArgumentException(string m) : base(m) { } }
    public class InvalidOperationException : System.InvalidOperationException { public InvalidOperationException(string m) : base(m) { } }
    public class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string m) : base(m) { } }
  }
}
