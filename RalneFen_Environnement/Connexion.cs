using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RalneFen_Environnement
{
  /// <summary>Connecte l'utilisateur au site web, ou le déconnecte s'il l'est déjà.</summary>
  [Transaction(TransactionMode.ReadOnly)]
  public class Connexion : IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      if (GLOBALDATA.SI.Connected)
        GLOBALDATA.SI.LogUserOut();
      else
        GLOBALDATA.SI.Connection();
      return Result.Succeeded;
    }
  }
}
