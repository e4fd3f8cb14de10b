using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PDV;
using UTILS;
using UTILS_layout;
using Xunit;
using View = Autodesk.Revit.DB.View;

public class ProductionPresentationsTests : EssaiPlansDeVente
{
  /// <summary>Les plans de ces logements (mode 1), puis les présentations demandées (mode 3) avec ces options.</summary>
  bool Presentations(string[] plans, string[] presentations, Action<IHM_PDV> options)
  {
    if (plans.Length > 0)
    {
      Demande("bt_plans", f => { }, plans);
      Assert.True(ProduitPlans());
    }
    Assert.Equal(3, Demande("bt_presentations", f =>
    {
      f.tb_prefixeFeuille.Text = "V-";
      f.tb_prefixeTitre.Text = "Plan de vente ";
      f.tb_suffixeTitre.Text = " final";
      options(f);
    }, new string[0], presentations).modeProduction);
    return ProduitPresentations();
  }

  List<ViewSheet> Feuilles()
  {
    return new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Where(f => f.SheetNumber.StartsWith("V-")).OrderBy(f => f.SheetNumber).ToList();
  }

  List<T> Sur<T>(View vue) where T : Element { return new FilteredElementCollector(doc, vue.Id).OfClass(typeof(T)).Cast<T>().ToList(); }

  static string Boite(IEnumerable<CurveLoop> boucles)
  {
    var p = boucles.SelectMany(b => b.Select(c => c.GetEndPoint(0))).ToList();
    return string.Join(" ", new[] { p.Min(q => q.X), p.Min(q => q.Y), p.Max(q => q.X), p.Max(q => q.Y) }.Select(x => Math.Round(x, 6)));
  }

  [Fact]
  public void Le_mode_3_fait_le_plan_de_reperage_et_la_feuille_de_chaque_logement_a_partir_du_gabarit()
  {
    Ouvre();
    Assert.True(Presentations(new[] { "A01", "A02" }, new[] { "A01", "A02" }, f => { f.cb_reperage.Checked = true; f.cb_rdv.Checked = true; f.cb_rdvPlan.SelectedIndex = 0; }));

    // repérage : 1:1000, annotations de la vue de repérage du gabarit, région remplie sur le contour du plan du logement
    var reperages = VuesMarquees("reperage");
    Assert.Equal(new[] { "PDV_A01_reperage", "PDV_A02_reperage" }, reperages.Select(v => v.Name));
    var plans = VuesMarquees("plan").ToDictionary(v => v.Name);
    foreach (var pair in new[] { Tuple.Create(reperages[0], plans["PDV_A01"]), Tuple.Create(reperages[1], plans["PDV_A02_N0"]) })
    {
      Assert.Equal(1000, pair.Item1.Scale);
      Assert.Equal(new[] { "Repère" }, Sur<FamilyInstance>(pair.Item1).Select(i => i.Name));
      Assert.Equal(Boite(pair.Item2.GetCropRegionShapeManager().GetCropShape()), Boite(Sur<FilledRegion>(pair.Item1).Single().GetBoundaries()));
    }

    // feuilles : numéro et nom tirés des préfixes, cartouche, plans (deux niveaux pour le duplex), repérage, légende,
    // nomenclature filtrée sur le logement, image, texte, ligne et rose des vents du gabarit
    var feuilles = Feuilles();
    Assert.Equal(new[] { "V-A01|Plan de vente A01 final", "V-A02|Plan de vente A02 final" }, feuilles.Select(f => f.SheetNumber + "|" + f.Name));
    var vuesPlacees = feuilles.Select(f => string.Join(",", f.GetAllPlacedViews().Select(id => doc.GetElement(id).Name).OrderBy(n => n))).ToList();
    Assert.Equal(new[] { "Légende PDV,PDV_A01,PDV_A01_reperage", "Légende PDV,PDV_A02_N0,PDV_A02_N1,PDV_A02_reperage" }, vuesPlacees);
    for (int i = 0; i < 2; i++)
    {
      var appartement = new[] { "A01", "A02" }[i];
      Assert.Single(Sur<FamilyInstance>(feuilles[i]).Where(fi => fi.Category.Id == new ElementId(BuiltInCategory.OST_TitleBlocks)));
      var instance = Sur<ScheduleSheetInstance>(feuilles[i]).Single();
      Assert.Equal("PDV_" + appartement, doc.GetElement(instance.ScheduleId).Name);
      // filtrée sur le logement : une ligne par pièce (3 pour A01, 6 pour le duplex), sous deux lignes d'en-tête de 6 mm
      var boite = instance.get_BoundingBox(feuilles[i]);
      Assert.Equal(UnitUtils.ConvertToInternalUnits(6 * (2 + 3 * (i + 1)), DisplayUnitType.DUT_MILLIMETERS), boite.Max.Y - boite.Min.Y, 6);
      Assert.Single(Sur<TextNote>(feuilles[i]));
      Assert.Single(Sur<DetailCurve>(feuilles[i]));
      // la rose des vents du gabarit, tournée vers le nord vrai du projet (20° à l'est du nord du projet)
      var rose = Sur<FamilyInstance>(feuilles[i]).Single(fi => fi.Symbol.FamilyName == "Rose des vents").GetTransform().BasisY;
      Assert.Equal(70, Math.Round(Math.Atan2(rose.Y, rose.X) * 180 / Math.PI, 6));
    }
  }

  [Fact]
  public void Un_logement_sans_plan_n_a_pas_de_feuille()
  {
    Ouvre();
    Demande("bt_plans", f => { }, new[] { "A01" });
    Assert.True(ProduitPlans());
    // B01 n'a pas de plan : une configuration enregistrée peut le nommer, la production le passe
    Demande("bt_presentations", f => { f.tb_prefixeFeuille.Text = "V-"; }, new string[0], new[] { "A01" });
    DATA_Interface.selectedLayouts.Add("B01");
    Assert.True(ProduitPresentations());
    Assert.Equal(new[] { "V-A01" }, Feuilles().Select(f => f.SheetNumber));
  }

  [Fact]
  public void Une_feuille_existante_est_remplacee_si_l_utilisateur_le_veut_et_le_numero_pris_prend_un_suffixe()
  {
    Ouvre();
    // une feuille de l'utilisateur porte déjà le numéro que prendrait A02
    using (var t = new Transaction(doc, "feuille de l'utilisateur"))
    {
      t.Start();
      ViewSheet.Create(doc, new ElementId(51)).SheetNumber = "V-A02";
      t.Commit();
    }
    Assert.True(Presentations(new[] { "A01", "A02" }, new[] { "A01", "A02" }, f => { }));
    Assert.Equal(new[] { "V-A01", "V-A02", "V-A02_1" }, Feuilles().Select(f => f.SheetNumber));
    var premiere = Feuilles()[0].Id;

    Revit.Reponse = TaskDialogResult.No;
    Assert.True(Presentations(new string[0], new[] { "A01" }, f => { }));
    Assert.Equal(premiere, Feuilles()[0].Id);
    Assert.Contains(Revit.Messages, m => m.Contains(GLOBAL.Langue["W_replace_pres_1"][GLOBAL.Language] + "A01"));

    Revit.Reponse = TaskDialogResult.Yes;
    Assert.True(Presentations(new string[0], new[] { "A01" }, f => { }));
    Assert.Null(doc.GetElement(premiere));
    Assert.Equal(new[] { "V-A01", "V-A02", "V-A02_1" }, Feuilles().Select(f => f.SheetNumber));
    // l'ancienne nomenclature part avec l'ancienne feuille
    Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Where(s => s.Name.StartsWith("PDV_A01")));

    // la nomenclature de A01 coupée en deux morceaux sur sa feuille : la suppression échoue, la feuille est gardée
    // entière et aucune transaction ne reste ouverte ; A02 a toujours la sienne refaite
    var a01 = Feuilles()[0];
    var a02 = Feuilles()[2].Id;
    using (var t = new Transaction(doc, "nomenclature coupée"))
    {
      t.Start();
      ScheduleSheetInstance.Create(doc, a01.Id, Sur<ScheduleSheetInstance>(a01).Single().ScheduleId, new XYZ(0.2, 0.3, 0));
      t.Commit();
    }
    Revit.Messages.Clear();
    Assert.True(Presentations(new string[0], new[] { "A01", "A02" }, f => { }));
    Assert.Contains(Revit.Messages, m => m.Contains(GLOBAL.Langue["W_recrer_F_1"][GLOBAL.Language] + "V-A01"));
    Assert.False(doc.IsModifiable);
    Assert.Equal(a01.Id, Feuilles()[0].Id);
    Assert.Equal(2, Sur<ScheduleSheetInstance>(a01).Count);
    Assert.Null(doc.GetElement(a02));
    Assert.Equal(new[] { "V-A01", "V-A02", "V-A02_1" }, Feuilles().Select(f => f.SheetNumber));
  }

  [Fact]
  public void La_nomenclature_se_place_par_son_haut_son_centre_ou_son_bas_comme_celle_du_gabarit()
  {
    Ouvre();
    var gabarit = (ScheduleSheetInstance)doc.GetElement(new ElementId(404));
    var feuilleGabarit = (ViewSheet)doc.GetElement(new ElementId(310));
    var g = gabarit.get_BoundingBox(feuilleGabarit);
    Demande("bt_plans", f => { }, new[] { "A02" });
    Assert.True(ProduitPlans());

    // A02 (deux niveaux) a plus de lignes que le gabarit filtré sur A01 : haut, centre ou bas alignés sur lui
    var attendus = new[] { g.Max.Y, (g.Min.Y + g.Max.Y) / 2, g.Min.Y };
    for (int placement = 0; placement < 3; placement++)
    {
      Assert.True(Presentations(new string[0], new[] { "A02" }, f => { f.rb_haut.Checked = placement == 0; f.rb_centre.Checked = placement == 1; f.rb_bas.Checked = placement == 2; }));
      var feuille = Feuilles().Single();
      var b = Sur<ScheduleSheetInstance>(feuille).Single().get_BoundingBox(feuille);
      Assert.True(b.Max.Y - b.Min.Y > g.Max.Y - g.Min.Y);
      Assert.Equal(attendus[placement], new[] { b.Max.Y, (b.Min.Y + b.Max.Y) / 2, b.Min.Y }[placement], 6);
    }
  }
}
