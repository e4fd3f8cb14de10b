using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using PDV;
using UTILS;
using Xunit;

public class AppartementsTests : EssaiPlansDeVente
{
  /// <summary>Le modèle des plans de vente et son lien, copiés dans un dossier de l'essai ; 'pieces' change les pièces du lien.</summary>
  void OuvreAvecLien(Action<JObject[]> pieces)
  {
    var dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pdv-" + Guid.NewGuid())).FullName;
    var echantillons = Path.Combine(Fenetres.Depot, "stubs", "Revit", "samples");
    File.Copy(Path.Combine(echantillons, "pdv.json"), Path.Combine(dossier, "pdv.json"));
    var lien = JObject.Parse(File.ReadAllText(Path.Combine(echantillons, "pdv-lien.json")));
    pieces(lien["elements"].Cast<JObject>().Where(e => (string)e["classe"] == "Room").ToArray());
    File.WriteAllText(Path.Combine(dossier, "pdv-lien.json"), lien.ToString());
    Ouvre(Path.Combine(dossier, "pdv.json"));
  }

  /// <summary>Les plans de ces logements (mode 1), puis leurs feuilles (mode 3) avec la typologie et le niveau du logement.</summary>
  bool Feuilles(params string[] logements)
  {
    Demande("bt_plans", f => { }, logements);
    Assert.True(ProduitPlans());
    Demande("bt_presentations", f =>
    {
      f.tb_prefixeFeuille.Text = "V-";
      f.cb_IAtypo.Checked = true;
      f.cb_paramTypo.SelectedItem = "Typologie";
      f.cb_IAniveau.Checked = true;
      f.cb_paramNiveau.SelectedItem = "Niveau du logement";
    }, new string[0], logements);
    return ProduitPresentations();
  }

  ViewSheet Feuille(string numero)
  {
    return new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Single(f => f.SheetNumber == numero);
  }

  [Fact]
  public void Les_pieces_d_un_lien_sans_parametre_de_logement_sont_passees()
  {
    OuvreAvecLien(pieces => { foreach (var p in pieces) ((JObject)p["parametres"]).Remove("Logement"); });
    Assert.True(Feuilles("A01"));
    Assert.NotNull(Feuille("V-A01"));
  }

  [Fact]
  public void Un_logement_de_l_hote_et_du_lien_reunit_ses_pieces_et_sa_feuille_est_refaite_avec_sa_nomenclature()
  {
    // la chambre du lien appartient à A01 : A01 compte deux chambres, au plus bas sur le RDC de l'hôte
    OuvreAvecLien(pieces => pieces[1]["parametres"]["Logement"] = "A01");
    Assert.True(Feuilles("A01"));

    var recuperateur = new RecuperateurAppartement(doc);
    Assert.True(recuperateur.RecupereAppartement("A01", DATA_Interface.roomCat));
    Assert.Equal(new object[] { 2, 3, "RDC" }, new object[] { recuperateur.nbCh, recuperateur.typologie, recuperateur.levelName });
    // le lien refait la feuille de A01 faite pour l'hôte, nomenclature comprise
    var instance = new FilteredElementCollector(doc, Feuille("V-A01").Id).OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>().Single();
    Assert.Equal("PDV_A01", doc.GetElement(instance.ScheduleId).Name);
  }

  [Fact]
  public void Une_feuille_qui_porte_deja_le_titre_du_logement_est_reprise_et_non_doublee()
  {
    Ouvre();
    // une feuille de l'utilisateur porte déjà le titre que prendrait A01
    ElementId existante;
    using (var t = new Transaction(doc, "feuille de l'utilisateur"))
    {
      t.Start();
      var feuille = ViewSheet.Create(doc, new ElementId(51));
      feuille.Name = "Plan de vente A01";
      existante = feuille.Id;
      t.Commit();
    }
    Demande("bt_plans", f => { }, new[] { "A01" });
    Assert.True(ProduitPlans());
    Demande("bt_presentations", f => { f.tb_prefixeFeuille.Text = "V-"; f.tb_prefixeTitre.Text = "Plan de vente "; }, new string[0], new[] { "A01" });
    Assert.True(ProduitPresentations());

    var titrees = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Where(f => f.Name == "Plan de vente A01").ToList();
    Assert.Equal(new[] { existante }, titrees.Select(f => f.Id));
    Assert.Contains("PDV_A01", titrees[0].GetAllPlacedViews().Select(id => doc.GetElement(id).Name));
  }
}
