/*
 * Tests how the ceiling dialog saves settings and how SauvegardeManager reads them back: an index
 * file, sauvegarde.txt, in the current folder maps the key FP to a settings file whose lines hold
 * a project name, three element unique ids and a prefix joined by backslashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalmeRen;
using SAUVEGARDE;
using Xunit;

public class SauvegardeManagerTests
{
  readonly string dossier;

  public SauvegardeManagerTests()
  {
    // sous Mono l'index sauvegarde.txt s'écrit dans le dossier courant (le chemin de l'assemblage n'a pas de '\')
    dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sauvegarde-" + Guid.NewGuid())).FullName;
    // Each test gets its own folder, so sauvegarde.txt starts absent.
    Environment.CurrentDirectory = dossier;
  }

  /// <summary>
  /// Expected settings lines hold unique ids, so they are built from the same document.
  /// </summary>
  static string Uid(Document doc, int id) { return doc.GetElement(new ElementId(id)).UniqueId; }

  [Fact]
  public void Les_boutons_du_dialogue_enregistrent_puis_rechargent_les_reglages_du_projet()
  {
    var doc = Revit.Ouvre("exemple.json");
    var fichier = Path.Combine(dossier, "reglages.txt");
    int etape = 0;
    // premier passage : choix, "Enregistrer sous...", puis Annuler
    Revit.Lance(new ElreRex_FP_create(), doc, f =>
    {
      var d = f as FilledRegionSelection;
      // Any form other than the selection dialog is a file picker, answered with the settings
      // path.
      if (d == null) { Fenetres.ChoisitFichier(f, fichier); return; }
      // After Save As the dialog reappears; that second showing is cancelled.
      if (etape++ == 0)
      {
        d.cb_lt.SelectedIndex = 2; d.cb_frt.SelectedIndex = 1; d.cb_txt.SelectedIndex = 1; d.tb_prefix.Text = "HSP ";
        Fenetres.Clique(d, "bt_saveAs");
      }
      else Fenetres.Clique(d, "bt_cancel");
    });
    Assert.Equal(new[] { "FP," + fichier }, File.ReadAllLines("sauvegarde.txt"));
    // Fields: project name, unique ids of line style, region type and text type, then the prefix.
    Assert.Equal(new[] { string.Join("\\", "Résidence Exemple", Uid(doc, 12), Uid(doc, 21), Uid(doc, 31), "HSP ") }, File.ReadAllLines(fichier));

    // second passage : le dialogue reprend les réglages ; "Enregistrer" réécrit le préfixe, "Charger depuis..." rétablit le reste
    var vus = new List<string>();
    etape = 0;
    Revit.Lance(new ElreRex_FP_create(), doc, f =>
    {
      var d = f as FilledRegionSelection;
      if (d == null) { Fenetres.ChoisitFichier(f, fichier); return; }
      // Step 0 records what the dialog restored, saves a new prefix, scrambles the choices and
      // reloads; the next showing records what the load brought back.
      switch (etape++)
      {
        case 0:
          vus.Add(d.cb_lt.Text + "|" + d.cb_frt.Text + "|" + d.cb_txt.Text + "|" + d.tb_prefix.Text);
          d.tb_prefix.Text = "HT ";
          Fenetres.Clique(d, "bt_save");
          d.cb_lt.SelectedIndex = 0; d.cb_frt.SelectedIndex = 0; d.tb_prefix.Text = "";
          Fenetres.Clique(d, "bt_load");
          break;
        default:
          vus.Add(d.cb_lt.Text + "|" + d.cb_frt.Text + "|" + d.cb_txt.Text + "|" + d.tb_prefix.Text);
          Fenetres.Clique(d, "bt_cancel");
          break;
      }
    });
    Assert.Equal(new[] { "Lignes cachées|Plein gris|Texte 3.5 mm|HSP ", "Lignes cachées|Plein gris|Texte 3.5 mm|HT " }, vus);
    Assert.EndsWith("\\HT ", File.ReadAllLines(fichier)[0]);
  }

  [Fact]
  public void La_lecture_prend_la_ligne_du_projet_sinon_la_premiere_et_sans_reglage_le_prefixe_par_defaut()
  {
    var doc = Revit.Ouvre("exemple.json");
    var fichier = Path.Combine(dossier, "FP_param.txt");
    File.WriteAllLines("sauvegarde.txt", new[] { "AUTRE,ailleurs.txt", "FP," + fichier });
    File.WriteAllLines(fichier, new[] {
      string.Join("\\", "Autre projet", Uid(doc, 10), Uid(doc, 20), Uid(doc, 30), "a: "),
      string.Join("\\", "Résidence Exemple", Uid(doc, 11), Uid(doc, 21), "inconnu", "b: ") });

    var sm = new SauvegardeManager(doc);
    // The second line matches the project and wins; its unresolvable text id gives a null
    // textStyle while the other fields still load.
    Assert.True(sm.addonSaveFileExists);
    Assert.Equal("Lignes larges", sm.lineType.Name);
    Assert.Equal(21, sm.FRT.IntegerValue);
    Assert.Null(sm.textStyle);
    Assert.Equal("b: ", sm.prefixeFP);

    File.WriteAllLines(fichier, new[] { string.Join("\\", "Autre projet", Uid(doc, 10), Uid(doc, 20), Uid(doc, 30), "a: ") });
    sm = new SauvegardeManager(doc);
    // With no line for this project the first line is used.
    Assert.Equal("Lignes fines", sm.lineType.Name);
    Assert.Equal("a: ", sm.prefixeFP);

    // une ligne sans préfixe : les styles sont lus, le préfixe reprend sa valeur par défaut
    File.WriteAllLines(fichier, new[] { string.Join("\\", "Résidence Exemple", Uid(doc, 11), Uid(doc, 21), Uid(doc, 31)) });
    sm = new SauvegardeManager(doc);
    Assert.Equal("Lignes larges", sm.lineType.Name);
    Assert.Equal(31, sm.textStyle.IntegerValue);
    Assert.Equal("hsp: ", sm.prefixeFP);

    File.WriteAllText(fichier, "");
    sm = new SauvegardeManager(doc);
    // An empty file leaves the default prefix and no region type.
    Assert.Equal("hsp: ", sm.prefixeFP);
    Assert.Null(sm.FRT);
  }
}
