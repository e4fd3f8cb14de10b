// Aide des essais : ouvre un modèle dans le remplaçant de Revit et lance une commande comme l'hôte.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

static class Revit
{
  /// <summary>Ouvre un modèle d'exemple (stubs/Revit/samples) ou un modèle écrit par l'essai.</summary>
  public static Document Ouvre(string fichier)
  {
    var chemin = Path.IsPathRooted(fichier) ? fichier : Path.Combine(Fenetres.Depot, "stubs", "Revit", "samples", fichier);
    return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(chemin);
  }

  /// <summary>Les messages des boîtes Revit montrées depuis le dernier appel (titre : instruction).</summary>
  public static readonly List<string> Messages = new List<string>();
  /// <summary>La réponse donnée aux boîtes Revit qui posent une question.</summary>
  public static TaskDialogResult Reponse = TaskDialogResult.Yes;

  static Revit()
  {
    TaskDialog.Affichage = td =>
    {
      Messages.Add(td.Title + " : " + string.Join("\n", new[] { td.MainInstruction, td.MainContent }.Where(t => !string.IsNullOrEmpty(t))));
      // la réponse choisie si la boîte offre ce bouton, sinon Annuler ou OK
      TaskDialogCommonButtons bouton;
      if (Enum.TryParse(Reponse.ToString(), out bouton) && td.CommonButtons.HasFlag(bouton)) return Reponse;
      return td.CommonButtons.HasFlag(TaskDialogCommonButtons.Cancel) ? TaskDialogResult.Cancel : TaskDialogResult.Ok;
    };
  }

  /// <summary>Exécute la commande sur le document ; chaque fenêtre ouverte passe par 'fenetre'.</summary>
  public static Result Lance(IExternalCommand commande, Document doc, Action<Form> fenetre, out string message, ICollection<ElementId> selection = null)
  {
    Messages.Clear();
    var uiapp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
    if (selection != null) uiapp.ActiveUIDocument.Selection.SetElementIds(selection);
    string m = "";
    var resultat = Fenetres.Pendant(() => commande.Execute(new ExternalCommandData(uiapp), ref m, new ElementSet()), fenetre);
    message = m;
    return resultat;
  }

  public static Result Lance(IExternalCommand commande, Document doc, Action<Form> fenetre = null, ICollection<ElementId> selection = null)
  {
    string message;
    return Lance(commande, doc, fenetre ?? (f => f.Close()), out message, selection);
  }
}
