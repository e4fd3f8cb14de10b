using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PDV;
using UTILS;
using Xunit;
using View = Autodesk.Revit.DB.View;

public class RotationTests : EssaiPlansDeVente
{
  /// <summary>Ce que _07_RotationH et _06_RotationAntiH font après leur contrôle de connexion, sur la vue active.</summary>
  bool Tourne(View vue, bool sensHoraire)
  {
    uiapp.ActiveUIDocument.ActiveView = vue;
    INIT_Master.flushStatic();
    Assert.True(INIT_Master.Init(doc, uiapp.ActiveUIDocument, uiapp));
    RecuperateurPresentation.init(uiapp, uiapp.ActiveUIDocument, doc);
    return new Rotateur(uiapp.ActiveUIDocument, uiapp, doc).rotateView(sensHoraire);
  }

  static double Degres(XYZ v) { return (Math.Round(Math.Atan2(v.Y, v.X) * 180 / Math.PI, 6) + 360) % 360; }

  static string Forme(ViewPlan v)
  {
    return string.Join(" ", v.GetCropRegionShapeManager().GetCropShape()[0].Select(c => c.GetEndPoint(0)).Select(p => Math.Round(p.X, 6) + "," + Math.Round(p.Y, 6)));
  }

  static CurveLoop Contour(params double[] xy)
  {
    var points = Enumerable.Range(0, xy.Length / 2).Select(i => new XYZ(xy[2 * i], xy[2 * i + 1], 0)).ToList();
    return CurveLoop.Create(points.Select((p, i) => (Curve)Line.CreateBound(p, points[(i + 1) % points.Count])).ToList());
  }

  static CurveLoop Rectangle(double degres)
  {
    var contour = Contour(0, 0, 30, 0, 30, 20, 0, 20);
    contour.Transform(Transform.CreateRotation(XYZ.BasisZ, degres * Math.PI / 180));
    return contour;
  }

  [Fact]
  public void La_rotation_va_a_la_direction_principale_suivante_au_dela_du_seuil_d_un_degre()
  {
    Ouvre();
    var vue = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<View>().First();
    Func<double, bool, double> angle = (degres, horaire) => Math.Round(Rotateur.DetermineAngleRotationVue(vue, Rectangle(degres), horaire) * 180 / Math.PI, 6);
    // horaire : la plus petite direction, sauf si la vue y est déjà alignée à moins d'un degré près
    Assert.Equal(30, angle(30, true));
    Assert.Equal(90.5, angle(0.5, true));
    // anti-horaire : la plus grande direction plus un demi-tour, sauf si elle est à moins d'un degré d'un tour
    Assert.Equal(300, angle(30, false));
    Assert.Equal(269.5, angle(89.5, false));
  }

  [Fact]
  public void Les_directions_du_contour_additionnent_les_cotes_opposes_et_oublient_ceux_de_moins_d_un_metre()
  {
    Ouvre();
    var vue = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<View>().First();
    // un carré de 20 pieds aux coins coupés : un pan de 2,8 pieds (moins d'un mètre) et un de 5,7 pieds
    var directions = Rotateur.CalculeDirectionsContour(vue, Contour(0, 0, 18, 0, 20, 2, 20, 16, 16, 20, 0, 20));
    Assert.Equal(new[] { "0:18", "90:34", "135:5.66", "180:16" }, directions.Select(d => Math.Round(d.Key * 180 / Math.PI, 6) + ":" + Math.Round(d.Value, 2)));
  }

  [Fact]
  public void Un_plan_du_mode_1_tourne_d_un_quart_de_tour_dans_chaque_sens_en_gardant_son_cadrage()
  {
    Ouvre();
    Demande("bt_plans", f => { }, new[] { "A01" });
    Assert.True(ProduitPlans());
    var plan = (ViewPlan)VuesMarquees("plan").Single();
    var forme = Forme(plan);
    Assert.Equal(0, Degres(plan.RightDirection));

    Assert.True(Tourne(plan, true));
    Assert.Equal(90, Degres(plan.RightDirection));
    Assert.Equal(forme, Forme(plan));
    Assert.True(Tourne(plan, true));
    Assert.Equal(180, Degres(plan.RightDirection));
    Assert.True(Tourne(plan, false));
    Assert.True(Tourne(plan, false));
    Assert.Equal(0, Degres(plan.RightDirection));
    Assert.True(Tourne(plan, false));
    Assert.Equal(270, Degres(plan.RightDirection));
    Assert.Equal(forme, Forme(plan));
  }

  [Fact]
  public void Sur_une_feuille_du_mode_3_les_plans_et_la_rose_des_vents_tournent()
  {
    Ouvre();
    Demande("bt_plans", f => { }, new[] { "A02" });
    Assert.True(ProduitPlans());
    Demande("bt_presentations", f => { f.tb_prefixeFeuille.Text = "V-"; f.cb_rdv.Checked = true; f.cb_rdvPlan.SelectedIndex = 0; Fenetres.Clique(f, "bt_continuer"); }, new string[0], new[] { "A02" });
    Assert.True(ProduitPresentations());
    // la rotation relit la configuration enregistrée sur le gabarit, qui nomme la rose des vents
    var feuille = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Single(f => f.SheetNumber == "V-A02");
    Func<FamilyInstance> rose = () => new FilteredElementCollector(doc, feuille.Id).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(fi => fi.Symbol.FamilyName == "Rose des vents");
    var avant = rose().GetTransform().BasisY;

    Assert.True(Tourne(feuille, true));
    var plans = feuille.GetAllPlacedViews().Select(id => doc.GetElement(id)).OfType<ViewPlan>().Where(v => v.Name.StartsWith("PDV_A02_N")).ToList();
    Assert.Equal(2, plans.Count);
    Assert.All(plans, v => Assert.Equal(90, Degres(v.RightDirection)));
    // le plan paraît tourné d'un quart de tour horaire : le nord aussi (70° avec un nord vrai à 20°)
    Assert.Equal(70, Degres(avant));
    Assert.Equal(340, Degres(rose().GetTransform().BasisY));

    Assert.True(Tourne(feuille, false));
    Assert.All(plans, v => Assert.Equal(0, Degres(v.RightDirection)));
    Assert.Equal(70, Degres(rose().GetTransform().BasisY));

    // des plans tournés d'un quart de tour sur la feuille (orientation 2) y ajoutent un quart de tour au nord : 340° + 90°
    using (var t = new Transaction(doc, "orientation"))
    {
      t.Start();
      foreach (var id in feuille.GetAllViewports()) doc.GetElement(id).get_Parameter(BuiltInParameter.VIEWPORT_ATTR_ORIENTATION_ON_SHEET).Set(2);
      t.Commit();
    }
    Assert.True(Tourne(feuille, true));
    Assert.Equal(70, Degres(rose().GetTransform().BasisY));
  }

  [Fact]
  public void Une_autre_vue_active_arrete_la_rotation_sans_rien_changer()
  {
    Ouvre();
    Func<string> orientations = () => string.Join(" ", new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<View>().Select(v => Degres(v.RightDirection)));
    var avant = orientations();
    foreach (var classe in new[] { typeof(View3D), typeof(ViewSchedule) })
      Assert.False(Tourne(new FilteredElementCollector(doc).OfClass(classe).Cast<View>().First(), true));
    Assert.Equal(avant, orientations());
  }

  [Fact]
  public void Les_commandes_de_rotation_demandent_la_connexion()
  {
    Ouvre();
    Assert.Equal(Result.Cancelled, Revit.Lance(new _07_RotationH(), doc));
    Assert.Equal(Result.Cancelled, Revit.Lance(new _06_RotationAntiH(), doc));
    Assert.All(Revit.Messages, m => Assert.EndsWith(" : Veuillez vous connectez pour pouvoir utiliser le plugin", m));
  }
}
