/*
 * Drives the sale-plans dialogue and its initialisation against the sample model. Each test opens
 * a fresh model with Ouvre, runs Init to reset static state and load the language tables, then
 * steers the IHM_PDV form through Dialogue and checks parameters, static fields or Revit.Messages.
 * Several tests save a configuration with EnregistreUneConfiguration and call Init again before
 * reopening the dialogue, so the second run starts from flushed statics and must find the saver
 * instance on the template sheet again. The storage tests build extra schemas named RalneFen_data
 * inside transactions to check how Init keeps, rebuilds or ignores them when reading view marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using PDV;
using UTILS;
using Xunit;
using View = Autodesk.Revit.DB.View;

public class ConfigurationTests : EssaiPlansDeVente
{
  /// <summary>Une configuration neuve du gabarit PDV-00, enregistrée par "Sauvegarder et quitter".</summary>
  void EnregistreUneConfiguration()
  {
    var d = Dialogue(f =>
    {
      Choisit(f, "PDV-00");
      Fenetres.Clique(f, "bt_nouveau");
      f.cb_paramIdLgt.SelectedItem = "Logement";
      // Coche unchecks every item it is not given, so only A01 and B01 stay checked here, and only
      // Dessinateur in the sheet parameters below.
      Coche(f.clb_appts, "A01", "B01");
      f.cb_reperage.Checked = true;
      f.tb_prefixePlans.Text = "Plan vente ";
      f.cb_etiquettes.Checked = true;
      f.rb_centre.Checked = true;
      f.tb_prefixeFeuille.Text = "V-";
      Coche(f.clb_paramsFeuille, "Dessinateur");
      f.cb_rdv.Checked = true;
      f.cb_rdvPlan.SelectedIndex = 0;
      f.cb_IAtypo.Checked = true;
      f.cb_paramTypo.SelectedItem = "Typologie";
      f.tb_prefixeTypo.Text = "T";
      // bt_quitter saves and closes the form, which must then report DialogResult.OK.
      Fenetres.Clique(f, "bt_quitter");
    });
    Assert.Equal(DialogResult.OK, d.DialogResult);
  }

  [Fact]
  public void La_configuration_enregistree_sur_le_gabarit_se_relit_champ_par_champ()
  {
    Ouvre();
    Assert.True(Init());
    EnregistreUneConfiguration();

    // la sauvegarde est posée, épinglée et masquée sur la feuille gabarit, et porte chaque choix
    var saver = Sauvegarde("PDV-00");
    Assert.NotNull(saver);
    Assert.True(saver.Pinned);
    // Integer parameters, such as those behind check boxes, come back as their number in text, so
    // a checked box reads "1"; any other storage type is read as a string.
    Func<string, string> valeur = nom => { var p = saver.LookupParameter(nom); return p.StorageType == StorageType.Integer ? p.AsInteger().ToString() : p.AsString(); };
    // Expected values pair by position with the parameter names on the next line; the plan prefix
    // "Plan vente " is expected with each space written as "%20%", and the compass choice as "Rose
    // des vents,Nord".
    Assert.Equal(new[] { "PDV-00", "1", "Logement", "A01,B01", "1", "Plan%20%vente%20%", "1", "1", "V-", "Dessinateur", "1", "Typologie", "T", "Rose des vents,Nord" },
      new[] { "VStemplate", "isRoom", "paramIdLgt", "selectedAppts", "RepActive", "prefixe_plans", "etq_views", "sched_placement", "prefixe_nr_feuille", "params_feuille", "IA_typo", "param_typo", "prefixe_typo", "rdvPlanFs" }.Select(valeur));

    // une nouvelle exécution relit la configuration à son ouverture ; la fenêtre fermée abandonne
    Assert.True(Init());
    // bt_ouvrir loads the saved configuration into the controls; values are gathered in the order
    // of the expected array below, with booleans as "True" or "False".
    var lu = new List<string>();
    var d = Dialogue(f =>
    {
      Choisit(f, "PDV-00");
      Fenetres.Clique(f, "bt_ouvrir");
      lu.AddRange(new[] { (string)f.cb_paramIdLgt.SelectedItem, string.Join(",", f.clb_appts.CheckedItems.Cast<string>()), f.cb_reperage.Checked.ToString(),
        f.tb_prefixePlans.Text, f.cb_etiquettes.Checked.ToString(), f.rb_centre.Checked.ToString(), f.tb_prefixeFeuille.Text,
        string.Join(",", f.clb_paramsFeuille.CheckedItems.Cast<string>()), f.cb_rdvPlan.Text, (string)f.cb_paramTypo.SelectedItem, f.tb_prefixeTypo.Text });
      // Closing the form without a production or save button gives DialogResult.Abort.
      f.Close();
    });
    Assert.Equal(new[] { "Logement", "A01,B01", "True", "Plan vente ", "True", "True", "V-", "Dessinateur", "Rose des vents : Nord", "Typologie", "T" }, lu);
    Assert.Equal(DialogResult.Abort, d.DialogResult);
    Assert.Same(DATA_Interface.vsTpl, doc.GetElement(new ElementId(310)));
  }

  [Fact]
  public void Une_feuille_sans_configuration_ouverte_apres_le_gabarit_part_des_valeurs_par_defaut()
  {
    Ouvre();
    Assert.True(Init());
    EnregistreUneConfiguration();
    Assert.True(Init());

    // la configuration du gabarit se relit avec sa feuille modèle, puis s'enregistre de nouveau
    var gabarit = (ViewSheet)doc.GetElement(new ElementId(310));
    // load and save also accept the sheet itself, and loading it records that sheet as vsTpl.
    Assert.True(DATA_Interface.load(gabarit));
    Assert.Same(gabarit, DATA_Interface.vsTpl);
    Assert.True(DATA_Interface.save(gabarit));

    // la feuille A101 n'a pas de configuration : ouverte après le gabarit, elle ne prend pas la sienne
    var lu = new List<string>();
    // Choosing A101 after PDV-00 and pressing bt_nouveau must not carry PDV-00's fields over: the
    // plan prefix falls back to "PDV_" and the other two prefixes to empty.
    Dialogue(f =>
    {
      Choisit(f, "PDV-00");
      Fenetres.Clique(f, "bt_ouvrir");
      Choisit(f, "A101");
      Fenetres.Clique(f, "bt_nouveau");
      lu.AddRange(new[] { f.tb_prefixePlans.Text, f.tb_prefixeFeuille.Text, f.tb_prefixeTypo.Text });
      f.Close();
    });
    Assert.Equal(new[] { "PDV_", "", "" }, lu);
    Assert.True(DATA_Interface.load("PDV-00"));
    // A101 has no saver, so its load fails, and the next assertion expects that failure to leave
    // the default plan prefix rather than the one just loaded from PDV-00.
    Assert.False(DATA_Interface.load("A101"));
    Assert.Equal("PDV_", DATA_Interface.prefixe_plans);
  }

  [Fact]
  public void Les_boutons_de_production_rendent_le_mode_et_les_logements_choisis()
  {
    Ouvre();
    Assert.True(Init());
    var logements = new List<string>();
    bool presentationsPossibles = true;
    var d = Dialogue(f =>
    {
      Choisit(f, "PDV-00");
      Fenetres.Clique(f, "bt_nouveau");
      f.cb_paramIdLgt.SelectedItem = "Logement";
      logements.AddRange(f.clb_appts.Items.Cast<string>());
      Coche(f.clb_appts, "A02");
      // Read before the click, while the form is still open.
      presentationsPossibles = f.bt_presentations.Enabled;
      Fenetres.Clique(f, "bt_plans");
    });
    // les logements de l'hôte et du lien ; sans plan déjà créé, rien à mettre en page
    Assert.Equal(new[] { "A01", "A02", "B01", "C01" }, logements);
    Assert.False(presentationsPossibles);
    Assert.Equal(DialogResult.Yes, d.DialogResult);
    Assert.Equal(1, d.modeProduction);
    Assert.Equal(new[] { "A02" }, MesDonnees.apptATraiter);
    Assert.Equal("Logement", MesDonnees.nomParamNomLogement);
    Assert.Equal("Gabarit PDV - Plan", MesDonnees.nomGabaritPLV);
    // Producing plans does not save the configuration, so no saver instance exists on PDV-00.
    Assert.Null(Sauvegarde("PDV-00"));
  }

  [Fact]
  public void Supprimer_une_configuration_rend_le_mode_0_et_la_sauvegarde_part_sans_la_feuille()
  {
    Ouvre();
    Assert.True(Init());
    EnregistreUneConfiguration();
    Assert.True(Init());
    // bt_supprimer closes with Yes and mode 0; the transaction below then does what the command
    // does for that mode.
    var d = Dialogue(f => { Choisit(f, "PDV-00"); Fenetres.Clique(f, "bt_supprimer"); });
    Assert.Equal(DialogResult.Yes, d.DialogResult);
    Assert.Equal(0, d.modeProduction);

    // ce que la commande fait du mode 0, la confirmation acceptée
    using (var t = new Transaction(doc, "T_DEL_conf"))
    {
      t.Start();
      // DATA_savers.saversList is keyed by sheet number, so the sheet selected in the dialogue
      // finds the saver to delete.
      doc.Delete(DATA_savers.saversList[d.selectedVS.SheetNumber].Id);
      t.Commit();
    }
    Assert.Null(Sauvegarde("PDV-00"));
    Assert.NotNull(doc.GetElement(new ElementId(310)));
  }

  [Fact]
  public void Init_refuse_un_modele_sans_piece_ou_sans_feuille_gabarit()
  {
    Ouvre();
    using (var t = new Transaction(doc, "sans feuille gabarit"))
    {
      t.Start();
      // With every sheet gone there is no template sheet, so Init fails with the W_NoPres warning.
      doc.Delete(new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).ToElementIds());
      t.Commit();
    }
    Assert.False(Init());
    // Ouvre cleared Revit.Messages, so the list holds only Init's dialog, written as its title, "
    // : ", then its instruction.
    Assert.Equal(new[] { GLOBAL.Langue["W_Title"][GLOBAL.Language] + " : " + GLOBAL.Langue["W_NoPres"][GLOBAL.Language] }, Revit.Messages);

    Ouvre();
    using (var t = new Transaction(doc, "sans pièce"))
    {
      t.Start();
      doc.Delete(new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)).ToElementIds());
      // Link instances go along with the rooms, so the model is left with no room at all and Init
      // fails with W_NoSe.
      doc.Delete(new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).ToElementIds());
      t.Commit();
    }
    Assert.False(Init());
    Assert.Equal(new[] { GLOBAL.Langue["W_Title"][GLOBAL.Language] + " : " + GLOBAL.Langue["W_NoSe"][GLOBAL.Language] }, Revit.Messages);
  }

  [Fact]
  public void Le_schema_de_stockage_est_repris_s_il_est_complet_et_refait_sinon()
  {
    Ouvre();
    // un schéma de même nom auquel il manque des champs, et une vue qu'il marque
    Schema incomplet;
    var vue = doc.GetElement(new ElementId(300));
    using (var t = new Transaction(doc, "ancien stockage"))
    {
      t.Start();
      // A schema under the same name with a single field, whose entity marks view 300.
      var sb = new SchemaBuilder(Guid.NewGuid());
      sb.SetSchemaName("RalneFen_data");
      sb.AddSimpleField("view_generating_value", typeof(string));
      incomplet = sb.Finish();
      var e = new Entity(incomplet);
      e.Set(incomplet.GetField("view_generating_value"), "A01");
      vue.SetEntity(e);
      t.Commit();
    }

    Assert.True(Init());
    // Init erases the incomplete schema, which leaves the view's entity invalid, and each
    // remaining RalneFen_data schema has four fields.
    Assert.DoesNotContain(incomplet, Schema.ListSchemas());
    Assert.False(vue.GetEntity(incomplet).IsValid());
    var complets = Schema.ListSchemas().Where(s => s.SchemaName == "RalneFen_data").ToList();
    Assert.NotEmpty(complets);
    Assert.All(complets, s => Assert.Equal(4, s.ListFields().Count));

    // une exécution suivante reprend un schéma complet sans en bâtir d'autre
    Assert.True(Init());
    Assert.Equal(complets, Schema.ListSchemas().Where(s => s.SchemaName == "RalneFen_data"));
  }

  [Fact]
  public void Les_vues_marquees_d_un_modele_se_relisent_malgre_les_autres_schemas_du_meme_nom()
  {
    Ouvre();
    Assert.True(Init());
    var modele = doc;
    var vue = (View)doc.GetElement(new ElementId(300));
    // Marks view 300 of the first model as type "plan", the type VuesMarquees filters on.
    dataStorer.store(vue, "A01", "0", "plan", "");

    // un modèle marqué lors d'une autre session apporte en mémoire un autre schéma complet de même nom
    Ouvre();
    var autre = (View)doc.GetElement(new ElementId(300));
    using (var t = new Transaction(doc, "marque d'une autre session"))
    {
      t.Start();
      // A complete four-field schema under a new GUID marks view 300 of the second model.
      var sb = new SchemaBuilder(Guid.NewGuid());
      sb.SetSchemaName("RalneFen_data");
      foreach (var champ in new[] { "view_generating_value", "view_lvl_value", "vs_template_value", "view_type" }) sb.AddSimpleField(champ, typeof(string));
      var ancien = sb.Finish();
      var e = new Entity(ancien);
      e.Set(ancien.GetField("view_type"), "plan");
      autre.SetEntity(e);
      t.Commit();
    }
    Assert.True(Init());
    Assert.Equal(new[] { autre }, VuesMarquees("plan"));

    // chaque modèle relit ses propres marques, même quand un schéma incomplet vient après le sien
    doc = modele;
    // Init works through uiapp.ActiveUIDocument, so uiapp is rebuilt when doc switches back to the
    // first model.
    uiapp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
    Assert.True(Init());
    Assert.Equal(new[] { vue }, VuesMarquees("plan"));
    using (var t = new Transaction(doc, "ancien stockage"))
    {
      t.Start();
      var sb = new SchemaBuilder(Guid.NewGuid());
      sb.SetSchemaName("RalneFen_data");
      sb.AddSimpleField("view_generating_value", typeof(string));
      // An incomplete schema built after the complete ones must not hide the first model's mark on
      // the next Init.
      sb.Finish();
      t.Commit();
    }
    Assert.True(Init());
    Assert.Equal(new[] { vue }, VuesMarquees("plan"));
  }

  [Fact]
  public void Sans_connexion_la_commande_s_arrete_a_son_controle()
  {
    Ouvre();
    // The base constructor points the licence interface at port 9 on the loopback address, so the
    // connection check fails and the command ends Cancelled with a single message.
    Assert.Equal(Result.Cancelled, Revit.Lance(new ElreRex_PDV(), doc));
    Assert.Equal(new[] { "LanbeVan : Veuillez vous connectez pour pouvoir utiliser le plugin" }, Revit.Messages);
  }
}
