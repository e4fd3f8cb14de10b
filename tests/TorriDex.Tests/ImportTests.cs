/*
 * Tests the import that writes spreadsheet columns back into door parameters, and its locating
 * mode, which fills a shared parameter and tags doors in duplicated plan views. Each test builds
 * the model in the test folder, where its JSON may be edited, makes a workbook with the export
 * through TableauRempli, and writes values keyed by door element id. It then drives
 * InterfaceImport through ImportDerriereLeControle and checks parameter values,
 * SharedParameterElements, lines of the shared-parameter file, views and tags. Static data is
 * cleared at the end of each run, so one test can import twice. The last test runs the command
 * itself and checks its connection check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using TorriDex;
using Xunit;

public class ImportTests : EssaiTorriDex
{
  /// <summary>
  /// The GUID that the locating parameter EA_ReperageUtilisateurPorte must carry, both in the model
  /// and in the shared-parameter file.
  /// </summary>
  const string guidReperage = "ca6569ea-c858-429c-b77a-a60bea9acee0";

  /// <summary>Le projet des portes, rangé dans le dossier de l'essai sous un chemin à '\' (Mono les lit quand il est absolu).</summary>
  Document ModeleDansLeDossier(Action<JObject> modifie = null)
  {
    // The separators become '\', so the project path is written into the JSON with backslashes.
    var doc = Modele(dossier.Replace('/', '\\') + "\\Portes.rvt");
    // With no edit, the model opened by Modele is returned as it is.
    if (modifie == null) return doc;
    var modele = JObject.Parse(File.ReadAllText(Path.Combine(dossier, "portes.json")));
    modifie(modele);
    // The edited JSON replaces the copied sample and is opened again as a new document.
    File.WriteAllText(Path.Combine(dossier, "portes.json"), modele.ToString());
    return Revit.Ouvre(Path.Combine(dossier, "portes.json"));
  }

  /// <summary>Un tableau écrit par l'export, complété ici à la main : valeurs par identifiant de porte.</summary>
  string TableauRempli(Document doc, Dictionary<string, Dictionary<int, string>> colonnes)
  {
    // The export writes one row per door, and column C of each row holds that door's UniqueId.
    var tableau = TableauSansImages(doc);
    MesDonnees.flushStatic();
    using (var wb = new XLWorkbook(tableau))
    {
      var ws = wb.Worksheet(1);
      foreach (var col in colonnes)
        foreach (var ligne in ws.Column("C").CellsUsed().Skip(1))
        {
          // GetElement with a UniqueId string finds host doors; the link's row finds nothing and
          // is left as it is.
          var porte = doc.GetElement(ligne.GetString());
          string valeur;
          // The value goes on the door's own row; doors missing from the dictionary keep an empty
          // cell.
          if (porte != null && col.Value.TryGetValue(porte.Id.IntegerValue, out valeur)) ws.Cell(col.Key + ligne.Address.RowNumber).Value = "'" + valeur;
        }
      wb.Save();
    }
    return tableau;
  }

  /// <summary>Ce que ImportRevit.Execute fait après ses contrôles de connexion et de licence, dialogue compris.</summary>
  static void ImportDerriereLeControle(Document doc, Action<InterfaceImport> dialogue)
  {
    var uiapp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
    Fenetres.Pendant(() =>
    {
      Initialisation initial = new Initialisation();
      initial.InitialisationRevit(new ExternalCommandData(uiapp));
      // Loads the door tag type that the locating mode places on each door.
      initial.ChargementEtiquettePorte("QuavoTix");
      new InterfaceImport().ShowDialog();
      MesDonnees.flushStatic();
      return 0;
    }, f => dialogue((InterfaceImport)f));
  }

  /// <summary>
  /// LookupParameter returns null when the door lacks the name, so a caller's AsString would then
  /// throw.
  /// </summary>
  static Parameter P(Document doc, int porte, string nom) { return doc.GetElement(new ElementId(porte)).LookupParameter(nom); }

  static void Associe(InterfaceImport d, int i, string colonne, string parametre)
  {
    d.tb_colonnes[i].Text = colonne;
    // First throws when no Definition in the combo has that name, which fails the test early.
    d.cb_parametres[i].SelectedItem = d.cb_parametres[i].Items.Cast<Definition>().First(x => x.Name == parametre);
  }

  [Fact]
  public void L_import_ecrit_chaque_colonne_dans_le_parametre_des_portes_selon_son_type()
  {
    var doc = ModeleDansLeDossier();
    var tableau = TableauRempli(doc, new Dictionary<string, Dictionary<int, string>>
    {
      { "E", new Dictionary<int, string> { { 70, "P-001" }, { 71, "P-002" }, { 72, "P-101" } } },
      { "F", new Dictionary<int, string> { { 70, "3" }, { 71, "trois" }, { 72, "5" } } },
      { "G", new Dictionary<int, string> { { 70, "0.25" }, { 71, "0.5" }, { 72, "0.75" } } },
      { "H", new Dictionary<int, string> { { 70, "10" }, { 71, "12" }, { 72, "12" } } },
    });

    ImportDerriereLeControle(doc, d =>
    {
      d.tb_fichier.Text = tableau;
      // A lower-case column letter is accepted, as it is in the export.
      Associe(d, 0, "e", "Repère");
      Associe(d, 1, "F", "Indice");
      Associe(d, 2, "G", "Epaisseur d'huisserie");
      Associe(d, 3, "H", "Matériau de la porte");
      Fenetres.Clique(d, "bt_importer");
    });

    Assert.Equal(new[] { "P-001", "P-002", "P-101" }, new[] { 70, 71, 72 }.Select(p => P(doc, p, "Repère").AsString()));
    // une cellule qui ne se lit pas comme un entier laisse la valeur en place
    Assert.Equal(new[] { 3, 0, 5 }, new[] { 70, 71, 72 }.Select(p => P(doc, p, "Indice").AsInteger()));
    // Numbers written as text are read as doubles into the frame-thickness parameter.
    Assert.Equal(new[] { 0.25, 0.5, 0.75 }, new[] { 70, 71, 72 }.Select(p => P(doc, p, "Epaisseur d'huisserie").AsDouble()));
    // This parameter holds element ids: cells holding 10 show as Béton armé and cells holding 12
    // as Laine minérale.
    Assert.Equal(new[] { "Béton armé", "Laine minérale", "Laine minérale" }, new[] { 70, 71, 72 }.Select(p => P(doc, p, "Matériau de la porte").AsValueString()));
  }

  [Fact]
  public void Une_porte_en_double_dans_le_tableau_n_empeche_pas_l_import()
  {
    var doc = ModeleDansLeDossier();
    var tableau = TableauRempli(doc, new Dictionary<string, Dictionary<int, string>> { { "E", new Dictionary<int, string> { { 70, "A" }, { 71, "B" }, { 72, "C" } } } });
    using (var wb = new XLWorkbook(tableau))
    {
      var ws = wb.Worksheet(1);
      // Door 70's row, A to Q, is copied under the last used row, so its id appears twice with the
      // same value.
      ws.Range("A2:Q2").CopyTo(ws.Cell("A" + (ws.LastRowUsed().RowNumber() + 1)));
      wb.Save();
    }

    ImportDerriereLeControle(doc, d =>
    {
      d.tb_fichier.Text = tableau;
      Associe(d, 0, "E", "Repère");
      Fenetres.Clique(d, "bt_importer");
    });

    // The duplicate row does not stop any door from getting its value.
    Assert.Equal(new[] { "A", "B", "C" }, new[] { 70, 71, 72 }.Select(p => P(doc, p, "Repère").AsString()));
  }

  [Fact]
  public void Une_porte_sans_le_parametre_annule_toute_la_colonne()
  {
    var doc = ModeleDansLeDossier();
    var tableau = TableauRempli(doc, new Dictionary<string, Dictionary<int, string>>
    {
      { "E", new Dictionary<int, string> { { 70, "P-001" }, { 71, "P-002" }, { 72, "P-101" } } },
      { "F", new Dictionary<int, string> { { 70, "EI90" }, { 71, "EI90" }, { 72, "EI90" } } },
    });
    // Clears the messages left by the export, so only the import's message is checked.
    Revit.Messages.Clear();

    ImportDerriereLeControle(doc, d =>
    {
      d.tb_fichier.Text = tableau;
      Associe(d, 0, "E", "Repère");
      Associe(d, 1, "F", "Coupe-feu");
      Fenetres.Clique(d, "bt_importer");
    });

    // The column bound to Coupe-feu is refused with a single message because one door does not
    // have that parameter.
    Assert.Equal(new[] { "CALLANIA : Impossible de trouver le bon Binding avec le paramètre sélectionné." }, Revit.Messages);
    // Doors 70 and 71 keep their values, because none of the column's EI90 cells is written.
    Assert.Equal(new[] { "EI30", "EI60" }, new[] { 70, 71 }.Select(p => P(doc, p, "Coupe-feu").AsString()));
    // The Repère column is still imported, so only the column whose parameter is missing is
    // dropped.
    Assert.Equal("P-002", P(doc, 71, "Repère").AsString());
  }

  [Fact]
  public void Les_plans_de_reperage_remplissent_le_parametre_partage_et_etiquettent_chaque_porte()
  {
    var doc = ModeleDansLeDossier();
    var tableau = TableauRempli(doc, new Dictionary<string, Dictionary<int, string>> { { "E", new Dictionary<int, string> { { 70, "A" }, { 71, "B" }, { 72, "C" } } } });

    ImportDerriereLeControle(doc, d =>
    {
      d.tb_fichier.Text = tableau;
      // The locating mode reads only the column given in tb_colonneRepere and uses the views that
      // are checked.
      d.rb_reperage.Checked = true;
      d.tb_colonneRepere.Text = "E";
      for (int i = 0; i < d.clb_vues.Items.Count; i++) d.clb_vues.SetItemChecked(i, true);
      Fenetres.Clique(d, "bt_importer");
    });

    // sans fichier de paramètres partagés, temp_param.txt est créé dans le dossier du projet
    var partages = File.ReadAllLines(Path.Combine(dossier, "temp_param.txt"));
    Assert.Contains(partages, l => l.Contains(guidReperage) && l.Contains("EA_ReperageUtilisateurPorte"));
    // The parameter is created from the shared-parameter definition and filled on each host door.
    Assert.Equal(new[] { "A", "B", "C" }, new[] { 70, 71, 72 }.Select(p => P(doc, p, "EA_ReperageUtilisateurPorte").AsString()));
    // une vue dupliquée par niveau, et l'étiquette QuavoTix sur chaque porte de l'hôte dans la vue de son niveau
    var vues = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>().Where(v => v.Name.StartsWith("VueReperage_")).ToList();
    // One plan is duplicated per level, named VueReperage_ followed by the level name.
    Assert.Equal(new[] { "VueReperage_RDC", "VueReperage_R+1" }, vues.Select(v => v.Name));
    // Each duplicated plan is set to scale 25.
    Assert.All(vues, v => Assert.Equal(25, v.Scale));
    var tags = new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>().ToList();
    // There are three tags, one per host door; the link's door gets none.
    Assert.Equal(3, tags.Count);
    Assert.All(tags, t => Assert.Equal("QuavoTix", doc.GetElement(t.GetTypeId()).Name));
    // Doors 70 and 71 are on RDC and door 72 on R+1, which matches the levels exported in
    // ExportTests.
    Assert.Equal(new[] { vues[0].Id, vues[0].Id, vues[1].Id }, tags.Select(t => t.OwnerViewId));
  }

  [Fact]
  public void Un_parametre_partage_en_double_est_repris_par_son_guid()
  {
    var autre = Guid.NewGuid().ToString();
    var doc = ModeleDansLeDossier(m =>
    {
      foreach (var g in new[] { guidReperage, autre })
        ((JArray)m["elements"]).Add(JObject.FromObject(new { id = g == autre ? 200 : 201, classe = "SharedParameterElement", nom = "EA_ReperageUtilisateurPorte", guid = g, categories = new[] { "OST_Doors" } }));
    });
    doc.Application.SharedParametersFilename = Path.Combine(dossier, "partages.txt");
    // An empty shared-parameter file shows that the reused parameter needs no new definition line.
    File.WriteAllText(doc.Application.SharedParametersFilename, "");
    var tableau = TableauRempli(doc, new Dictionary<string, Dictionary<int, string>> { { "E", new Dictionary<int, string> { { 70, "A" }, { 71, "B" }, { 72, "C" } } } });

    ImportDerriereLeControle(doc, d =>
    {
      d.tb_fichier.Text = tableau;
      d.rb_reperage.Checked = true;
      d.tb_colonneRepere.Text = "E";
      Fenetres.Clique(d, "bt_importer");
    });

    var spe = new FilteredElementCollector(doc).OfClass(typeof(SharedParameterElement)).Cast<SharedParameterElement>().ToList();
    // Only the element with the expected GUID is left, and it is the original id 201.
    Assert.Equal(new[] { guidReperage }, spe.Select(s => s.GuidValue.ToString()));
    Assert.Equal(201, spe[0].Id.IntegerValue);
    Assert.DoesNotContain(File.ReadAllLines(doc.Application.SharedParametersFilename), l => l.Contains("EA_ReperageUtilisateurPorte"));
    Assert.Equal("A", P(doc, 70, "EA_ReperageUtilisateurPorte").AsString());
  }

  [Fact]
  public void Le_seul_parametre_partage_du_modele_a_ce_nom_est_repris_et_le_fichier_garde_les_noms_voisins()
  {
    var autre = Guid.NewGuid().ToString();
    var doc = ModeleDansLeDossier(m => ((JArray)m["elements"]).Add(JObject.FromObject(new { id = 200, classe = "SharedParameterElement", nom = "EA_ReperageUtilisateurPorte", guid = autre, categories = new[] { "OST_Doors" } })));
    var voisin = "PARAM\t" + Guid.NewGuid() + "\tEA_ReperageUtilisateurPorte_Ancien\tText\t1";
    doc.Application.SharedParametersFilename = Path.Combine(dossier, "partages.txt");
    // Tab-separated GROUP and PARAM lines: the name under test with another GUID, plus a neighbour
    // whose longer name starts the same way.
    File.WriteAllLines(doc.Application.SharedParametersFilename, new[] { "GROUPE\t1\tPortes", "PARAM\t" + autre + "\tEA_ReperageUtilisateurPorte\tText\t1", voisin });
    var tableau = TableauRempli(doc, new Dictionary<string, Dictionary<int, string>> { { "E", new Dictionary<int, string> { { 70, "A" }, { 71, "B" }, { 72, "C" } } } });
    Action<InterfaceImport> reperage = d =>
    {
      d.tb_fichier.Text = tableau;
      d.rb_reperage.Checked = true;
      d.tb_colonneRepere.Text = "E";
      Fenetres.Clique(d, "bt_importer");
    };

    ImportDerriereLeControle(doc, reperage);
    var spe = new FilteredElementCollector(doc).OfClass(typeof(SharedParameterElement)).Cast<SharedParameterElement>().ToList();
    // The model's only parameter of that name is reused as it is, even though its GUID is not the
    // expected one.
    Assert.Equal(new[] { autre }, spe.Select(s => s.GuidValue.ToString()));
    Assert.Equal("A", P(doc, 70, "EA_ReperageUtilisateurPorte").AsString());

    // sans paramètre interne, seule la définition de ce nom quitte le fichier
    using (var t = new Transaction(doc, "essai")) { t.Start(); doc.Delete(spe[0].Id); t.Commit(); }
    ImportDerriereLeControle(doc, reperage);
    var lignes = File.ReadAllLines(doc.Application.SharedParametersFilename);
    // The neighbouring definition survives because only the exact name is replaced.
    Assert.Contains(voisin, lignes);
    // The tabs around the name keep the _Ancien neighbour from matching, so exactly one line, now
    // carrying the expected GUID, holds that name.
    Assert.Single(lignes, l => l.Contains("\tEA_ReperageUtilisateurPorte\t") && l.Contains(guidReperage));
  }

  [Fact]
  public void Sans_connexion_l_import_s_arrete_a_son_controle()
  {
    RalneFen_Environnement.GLOBALDATA.SI = new Security.SecuredInterface("http://127.0.0.1:9/", "licence");
    // The import reports Cancelled at its connection check, whereas the export reports Failed.
    Assert.Equal(Result.Cancelled, Revit.Lance(new ImportRevit(), ModeleDansLeDossier()));
    Assert.Equal(new[] { "Fabrikam Outils : Veuillez vous connecter pour pouvoir utiliser le plugin" }, Revit.Messages);
  }
}
