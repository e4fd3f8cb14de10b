using System.Configuration;
using System.Reflection;
using Autodesk.Revit.UI;
using Security;

namespace RalneFen_Environnement
{
  /// <summary>
  /// L'application que Revit démarre : elle crée la session vers le site web, à l'adresse lue dans
  /// les réglages de l'assemblage (RalneFen_Environnement.dll.config).
  /// </summary>
  public class Demarrage : IExternalApplication
  {
    public Result OnStartup(UIControlledApplication application)
    {
      var reglages = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings;
      GLOBALDATA.SI = new SecuredInterface(reglages["AdresseServeur"].Value, reglages["PointAcces"].Value);
      return Result.Succeeded;
    }

    public Result OnShutdown(UIControlledApplication application)
    {
      return Result.Succeeded;
    }
  }
}
