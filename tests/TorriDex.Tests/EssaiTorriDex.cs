using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using View = Autodesk.Revit.DB.View;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ClosedXML.Excel;
using TorriDex;
using Xunit;

/// <summary>Dossier de travail, modèle des portes, et ce que les commandes de TorriDex font derrière leurs contrôles.</summary>
public abstract class EssaiTorriDex
{
  protected readonly string dossier;

  protected EssaiTorriDex()
  {
    // les ressources se lisent en "resources\" et, pour un projet sans dossier, les images s'écrivent dans le dossier courant
    dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "torridex-" + Guid.NewGuid())).FullName;
    Directory.CreateDirectory(Path.Combine(dossier, "resources"));
    foreach (var f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources")))
      File.Copy(f, Path.Combine(dossier, "resources", Path.GetFileName(f)));
    Environment.CurrentDirectory = dossier;
    MesDonnees.flushStatic();
    Revit.Messages.Clear();
  }

  /// <summary>Le modèle des portes (et son lien) copié ici, sous le chemin de projet donné.</summary>
  protected Document Modele(string chemin)
  {
    foreach (var nom in new[] { "portes.json", "portes-lien.json" })
      File.Copy(Path.Combine(Fenetres.Depot, "stubs", "Revit", "samples", nom), Path.Combine(dossier, nom), true);
    var modele = Path.Combine(dossier, "portes.json");
    File.WriteAllText(modele, File.ReadAllText(modele).Replace("C:\\\\Projets\\\\Portes\\\\Portes.rvt", chemin.Replace("\\", "\\\\")));
    return Revit.Ouvre(modele);
  }

  /// <summary>Ce que ExportExcel.Execute fait après ses contrôles de connexion et de licence, dialogue compris.</summary>
  protected static void ExportDerriereLeControle(Document doc, Action<Form> dialogue)
  {
    var uiapp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
    Fenetres.Pendant(() =>
    {
      Initialisation l = new Initialisation();
      l.InitialisationRevit(new ExternalCommandData(uiapp));
      l.ChargementEtiquettePiece("EA_EtiquettePiece");
      MesDonnees.pathFichierExcel = MesDonnees.pathRessources + "CALLANIA_TableauPorteModele.xlsx";
      string[] lettres = { "B", "C", "D", "J", "K", "L", "M", "N", "O", "P", "Q" };
      for (int i = 0; i < lettres.Length; i++) MesDonnees.dicoColonnesParametre.Add(i, lettres[i]);
      for (int i = 0; i < MesDonnees.nbParamPersonnalises; i++) { MesDonnees.dicoNumeroType.Add(i, 0); MesDonnees.dicoNumeroParametre.Add(i, ""); }
      MesDonnees.interf = new InterfaceExport();
      MesDonnees.interf.ShowDialog();
      MesDonnees.flushStatic();
      return 0;
    }, dialogue);
  }

  protected static List<List<string>> Lignes(string fichier)
  {
    using (var wb = new XLWorkbook(fichier))
      return wb.Worksheet(1).RowsUsed().Skip(1).Select(r => Enumerable.Range(1, 17).Select(c => r.Cell(c).GetString()).ToList()).ToList();
  }

  /// <summary>Un tableau sans images, créé depuis le modèle ouvert sous son chemin Windows.</summary>
  protected string TableauSansImages(Document doc)
  {
    var tableau = Path.Combine(dossier, "sans-images.xlsx");
    ExportDerriereLeControle(doc, f =>
    {
      var d = f as InterfaceExport;
      if (d == null) { Fenetres.ChoisitFichier(f, tableau); return; }
      d.cb_imagesPlan.Checked = false;
      d.cb_elevations.Checked = false;
      d.tb_fichierNouveau.Text = tableau;
      Fenetres.Clique(d, "bt_creer");
    });
    return tableau;
  }

  protected static Action<Form> Complete(string tableau, params string[] colonnes)
  {
    return f =>
    {
      var d = f as InterfaceExport;
      if (d == null) { Fenetres.ChoisitFichier(f, tableau); return; }
      d.tb_fichierExistant.Text = tableau;
      for (int i = 0; i < colonnes.Length; i++)
      {
        var c = colonnes[i].Split('|');
        d.cb_types[i].SelectedIndex = int.Parse(c[0]);
        d.tb_parametres[i].Text = c[1];
        d.tb_colonnes[i].Text = c[2];
      }
      Fenetres.Clique(d, "bt_completer");
    };
  }

}
