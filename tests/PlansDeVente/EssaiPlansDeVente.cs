// Aide des essais des plans de vente, compilée dans PDV.Tests et dans UTILS.Tests : les deux rendus
// (003_PDV et 004_UTILS) tiennent les mêmes classes sous les mêmes noms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PDV;
using UTILS;
using UTILS_layout;
using Xunit;
using View = Autodesk.Revit.DB.View;

public abstract class EssaiPlansDeVente
{
  protected Document doc;
  protected UIApplication uiapp;

  /// <summary>Un utilisateur déconnecté (aucun serveur n'écoute) qui répond oui aux questions.</summary>
  protected EssaiPlansDeVente()
  {
    RalneFen_Environnement.GLOBALDATA.SI = new Security.SecuredInterface("http://127.0.0.1:9/", "licence");
    Revit.Reponse = TaskDialogResult.Yes;
  }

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

  /// <summary>Le dialogue ouvre une configuration du gabarit, choisit les logements et les options, puis 'bouton'.</summary>
  protected IHM_PDV Demande(string bouton, Action<IHM_PDV> options, string[] logements, string[] presentations = null)
  {
    Assert.True(Init());
    var d = Dialogue(f =>
    {
      Choisit(f, "PDV-00");
      Fenetres.Clique(f, "bt_nouveau");
      f.cb_paramIdLgt.SelectedItem = "Logement";
      Coche(f.clb_appts, logements);
      Coche(f.clb_layouts, presentations ?? new string[0]);
      options(f);
      Fenetres.Clique(f, bouton);
    });
    Assert.Equal(DialogResult.Yes, d.DialogResult);
    return d;
  }

  /// <summary>Ce que la commande fait du mode 1 après la confirmation des crédits ; faux si un contrôle l'arrête.</summary>
  protected bool ProduitPlans()
  {
    var createur = new Createur_Plan_Detoure2(uiapp, uiapp.ActiveUIDocument, doc);
    createur.checkBeforeProduction();
    if (!WARNINGS.showWarnings(createur._msgWarnings, false) || !WARNINGS.showWarnings(createur._msgErrors, true)) return false;
    return createur.CreerContours();
  }

  /// <summary>Ce que la commande fait du mode 3 : repérage si demandé, puis les feuilles, dans un groupe assimilé.</summary>
  protected bool ProduitPresentations()
  {
    bool reussi;
    using (var groupe = new TransactionGroup(doc))
    {
      groupe.Start(GLOBAL.Langue["T_NEW_conf"][GLOBAL.Language]);
      if (DATA_Interface.reperage_Active)
      {
        var reperage = new CreateurReperage(uiapp, uiapp.ActiveUIDocument, doc);
        if (reperage.CreerReperageHub()) reperage.creerContourHub();
      }
      reussi = new AssembleurPresentation(doc, uiapp.ActiveUIDocument, uiapp).assemblePresentationHub();
      groupe.Assimilate();
    }
    return reussi;
  }

  protected List<View> VuesMarquees(string type)
  {
    return new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>()
      .Where(v => dataStorer.retrieve(v) && dataStorer.retrievedViewType == type).OrderBy(v => v.Name).ToList();
  }

  protected FamilyInstance Sauvegarde(string numeroFeuille)
  {
    return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
      .SingleOrDefault(fi => fi.Symbol.Family.Name == DATA_savers.saverFName && ((ViewSheet)doc.GetElement(fi.OwnerViewId)).SheetNumber == numeroFeuille);
  }
}
