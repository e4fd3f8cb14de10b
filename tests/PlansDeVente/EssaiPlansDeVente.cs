// Aide des essais des plans de vente, compilée dans PDV.Tests et dans UTILS.Tests : les deux rendus
// (003_PDV et 004_UTILS) tiennent les mêmes classes sous les mêmes noms.
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PDV;
using UTILS;
using UTILS_layout;

public abstract class EssaiPlansDeVente
{
  protected Document doc;
  protected UIApplication uiapp;

  protected void Ouvre(string fichier = "pdv.json")
  {
    doc = Revit.Ouvre(fichier);
    uiapp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
    Revit.Messages.Clear();
  }

  /// <summary>Ce que ElreRex_PDV.Execute fait avant son contrôle de connexion, puis juste après.</summary>
  protected bool Init()
  {
    INIT_Master.flushStatic();
    dataStorer.release();
    GLOBAL.chargeLangue(doc);
    return INIT_Master.Init(doc, uiapp.ActiveUIDocument, uiapp);
  }

  /// <summary>Montre le dialogue ; 'actions' le mène une fois ouvert.</summary>
  protected IHM_PDV Dialogue(Action<IHM_PDV> actions)
  {
    var fenetre = new IHM_PDV(uiapp, uiapp.ActiveUIDocument, doc);
    fenetre.Text = GLOBAL.Langue["I_title"][GLOBAL.Language];
    Fenetres.Pendant(() => fenetre.ShowDialog(), f => actions((IHM_PDV)f));
    return fenetre;
  }

  protected static void Choisit(IHM_PDV f, string numeroFeuille)
  {
    f.cb_config.SelectedItem = f.cb_config.Items.Cast<IHM_PDV.ItemFeuille>().First(i => i.vs.SheetNumber == numeroFeuille);
  }

  protected static void Coche(CheckedListBox liste, params string[] valeurs)
  {
    for (int i = 0; i < liste.Items.Count; i++) liste.SetItemChecked(i, valeurs.Contains((string)liste.Items[i]));
  }

  protected FamilyInstance Sauvegarde(string numeroFeuille)
  {
    return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
      .SingleOrDefault(fi => fi.Symbol.Family.Name == DATA_savers.saverFName && ((ViewSheet)doc.GetElement(fi.OwnerViewId)).SheetNumber == numeroFeuille);
  }
}
