// Remplaçant de l'API Revit (hôte absent de ces machines) : niveaux et informations du projet.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  public class Level : Element
  {
    internal double elevation;
    internal Level() { categorieId = new ElementId(BuiltInCategory.OST_Levels); }
    public double Elevation { get { return elevation; } set { Modifie(); elevation = value; } }
    public double ProjectElevation { get { return elevation; } }
    internal override void Lit(JObject o) { elevation = (double?)o["elevation"] ?? 0; }
    internal override string Decrit() { return base.Decrit() + " elevation=" + elevation; }
    /// <summary>Nouveau niveau à l'altitude donnée, nommé « Niveau n » au premier numéro libre.</summary>
    public static Level Create(Document doc, double elevation)
    {
      int n = 1;
      while (doc.elements.Values.OfType<Level>().Any(l => l.nom == "Niveau " + n)) n++;
      return doc.Cree(new Level { elevation = elevation, nom = "Niveau " + n });
    }
  }

  public class ProjectInfo : Element
  {
    internal ProjectInfo() { categorieId = new ElementId(BuiltInCategory.OST_ProjectInformation); }
  }
}
