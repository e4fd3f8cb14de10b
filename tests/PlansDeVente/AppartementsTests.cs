using System;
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
}
