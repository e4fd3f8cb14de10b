// Remplaçant de l'API Revit (hôte absent de ces machines) : application, commandes, documents ouverts
// dans l'interface, sélection et boîtes de dialogue de Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
  public enum TransactionMode { Automatic, Manual, ReadOnly }
  public enum RegenerationOption { Automatic, Manual }
  /// <summary>
  /// The mode is dropped in this stub, whereas Revit reads it to decide whether it opens a
  /// transaction around the command.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { } }
  [AttributeUsage(AttributeTargets.Class)]
  public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption option) { } }
}

namespace Autodesk.Revit.UI
{
  public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

  public interface IExternalCommand { Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements); }
  public interface IExternalApplication { Result OnStartup(UIControlledApplication application); Result OnShutdown(UIControlledApplication application); }

  public class UIControlledApplication
  {
    internal UIControlledApplication(ApplicationServices.Application application) { }
  }

  public class ExternalCommandData
  {
    public ExternalCommandData(UIApplication application) { Application = application; }
    public UIApplication Application { get; private set; }
  }

  public class UIApplication
  {
    public UIApplication(ApplicationServices.Application application) { Application = application; }
    public ApplicationServices.Application Application { get; private set; }
    public UIDocument ActiveUIDocument { get; set; }
  }

  public class UIDocument
  {
    public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(); Selection.SetElementIds(document.selection); }
    public Document Document { get; private set; }
    public Selection.Selection Selection { get; private set; }
    /// <summary>La vue active ; l'hôte la prend dans le modèle lu.</summary>
    public View ActiveView { get { return Document.vueActive; } set { Document.vueActive = value; } }
  }

  public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }
  [Flags]
  public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

  public class TaskDialog
  {
    /// <summary>
    /// Ce qui montre la boîte et rend la réponse : l'hôte la montre en boîte de message ;
    /// un essai peut la remplacer pour lire le message et choisir la réponse.
    /// </summary>
    public static Func<TaskDialog, TaskDialogResult> Affichage = MontreEnBoiteDeMessage;

    public TaskDialog(string titre) { Title = titre; CommonButtons = TaskDialogCommonButtons.Ok; }
    public string Title { get; private set; }
    public string MainInstruction { get; set; }
    public string MainContent { get; set; }
    public string ExpandedContent { get; set; }
    public TaskDialogCommonButtons CommonButtons { get; set; }

    public TaskDialogResult Show() { return Affichage(this); }
    public static TaskDialogResult Show(string titre, string instruction) { return new TaskDialog(titre) { MainInstruction = instruction }.Show(); }

    internal string Texte { get { return string.Join("\n\n", new[] { MainInstruction, MainContent, ExpandedContent }.Where(s => !string.IsNullOrEmpty(s))); } }

    static TaskDialogResult MontreEnBoiteDeMessage(TaskDialog td)
    {
      var b = td.CommonButtons;
      // Only Yes, No, Cancel and Ok map to message-box buttons, so a Retry or Close flag shows no
      // such button in this stub, unlike Revit's task dialog; any answer other than Yes, No or
      // Cancel comes back as Ok.
      System.Windows.Forms.MessageBoxButtons boutons =
        b.HasFlag(TaskDialogCommonButtons.Yes) ? (b.HasFlag(TaskDialogCommonButtons.Cancel) ? System.Windows.Forms.MessageBoxButtons.YesNoCancel : System.Windows.Forms.MessageBoxButtons.YesNo)
        : b.HasFlag(TaskDialogCommonButtons.Cancel) ? System.Windows.Forms.MessageBoxButtons.OKCancel : System.Windows.Forms.MessageBoxButtons.OK;
      switch (System.Windows.Forms.MessageBox.Show(td.Texte, td.Title, boutons))
      {
        case System.Windows.Forms.DialogResult.Yes: return TaskDialogResult.Yes;
        case System.Windows.Forms.DialogResult.No: return TaskDialogResult.No;
        case System.Windows.Forms.DialogResult.Cancel: return TaskDialogResult.Cancel;
        default: return TaskDialogResult.Ok;
      }
    }
  }
}

namespace Autodesk.Revit.UI.Selection
{
  public class Selection
  {
    readonly List<ElementId> ids = new List<ElementId>();
    public ICollection<ElementId> GetElementIds() { return ids.ToList(); }
    public void SetElementIds(ICollection<ElementId> elementIds) { ids.Clear(); ids.AddRange(elementIds); }
  }
}
