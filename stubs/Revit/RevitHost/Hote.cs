// Remplaçant de Revit (hôte absent de ces machines) : un programme console qui joue Revit.
// Il lit le manifeste des compléments, lance le démarrage de chaque application, ouvre le modèle,
// reprend la sélection et la vue active qu'il nomme, exécute la commande demandée et montre ce
// qu'elle a laissé dans le modèle.
//   mono RevitHost.exe <manifeste.addin> <modele.json> <[Assemblage:]Espace.Commande>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
  public static class Hote
  {
    /// <summary>Une entrée du manifeste : l'assemblage et la classe d'une application ou d'une commande.</summary>
    public class Entree
    {
      public string Type, Assemblage, Classe;
      public object Cree() { return Assembly.LoadFrom(Assemblage).CreateInstance(Classe, false); }
    }

    public static List<Entree> LitManifeste(string chemin)
    {
      var dossier = Path.GetDirectoryName(Path.GetFullPath(chemin));
      return XDocument.Load(chemin).Root.Elements("AddIn").Select(a => new Entree
      {
        Type = (string)a.Attribute("Type"),
        Assemblage = Path.Combine(dossier, ((string)a.Element("Assembly")).Replace('\\', '/')),
        Classe = (string)a.Element("FullClassName"),
      }).ToList();
    }

    /// <summary>Lance le démarrage des applications du manifeste, comme Revit à son ouverture.</summary>
    public static UIApplication Demarre(List<Entree> manifeste)
    {
      var application = new Autodesk.Revit.ApplicationServices.Application();
      foreach (var e in manifeste.Where(e => e.Type == "Application"))
      {
        var resultat = ((IExternalApplication)e.Cree()).OnStartup(new UIControlledApplication(application));
        Console.WriteLine("Démarrage de " + e.Classe + " : " + resultat);
      }
      return new UIApplication(application);
    }

    /// <summary>
    /// Exécute une commande du manifeste sur le document actif : "Espace.Classe", ou
    /// "Assemblage:Espace.Classe" quand deux assemblages tiennent la même classe.
    /// </summary>
    public static Result Execute(List<Entree> manifeste, UIApplication uiapp, string classe, out string message)
    {
      var morceaux = classe.Split(':');
      var entree = manifeste.FirstOrDefault(e => e.Type == "Command" && e.Classe == morceaux.Last()
        && (morceaux.Length == 1 || Path.GetFileNameWithoutExtension(e.Assemblage) == morceaux[0]));
      if (entree == null) throw new ArgumentException("Le manifeste ne nomme pas la commande " + classe);
      message = "";
      return ((IExternalCommand)entree.Cree()).Execute(new ExternalCommandData(uiapp), ref message, new ElementSet());
    }

    [STAThread]
    public static int Main(string[] args)
    {
      if (args.Length < 3)
      {
        Console.Error.WriteLine("usage : RevitHost.exe <manifeste.addin> <modele.json> <Espace.Commande>");
        return 2;
      }
      var manifeste = LitManifeste(args[0]);
      var uiapp = Demarre(manifeste);
      var doc = uiapp.Application.OpenDocumentFile(args[1]);
      uiapp.ActiveUIDocument = new UIDocument(doc);
      Console.WriteLine("Modèle ouvert : " + doc.Title + " (" + doc.elements.Count + " éléments)");
      var avant = doc.elements.ToDictionary(kv => kv.Key, kv => kv.Value.Decrit());

      string message;
      var resultat = Execute(manifeste, uiapp, args[2], out message);
      Console.WriteLine("Commande " + args[2] + " : " + resultat + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));

      foreach (var kv in doc.elements)
      {
        string ancien;
        var nouveau = kv.Value.Decrit();
        if (!avant.TryGetValue(kv.Key, out ancien)) Console.WriteLine("  + " + nouveau);
        else if (ancien != nouveau) Console.WriteLine("  ~ " + nouveau);
      }
      foreach (var kv in avant.Where(kv => !doc.elements.ContainsKey(kv.Key))) Console.WriteLine("  - " + kv.Value);
      return resultat == Result.Failed ? 1 : 0;
    }
  }
}
