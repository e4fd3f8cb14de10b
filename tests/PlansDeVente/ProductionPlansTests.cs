using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using PDV;
using UTILS;
using UTILS_layout;
using Xunit;

public class ProductionPlansTests : EssaiPlansDeVente, IDisposable
{
  readonly System.Net.HttpListener serveur;

  public ProductionPlansTests()
  {
    // decomptePlan compte chaque plan au serveur de licences, qui refuse : la réponse n'est pas lue
    var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
    l.Start();
    var adresse = "http://127.0.0.1:" + ((System.Net.IPEndPoint)l.LocalEndpoint).Port + "/";
    l.Stop();
    serveur = LicenceServer.ServeurLicence.Demarre(adresse);
    RalneFen_Environnement.GLOBALDATA.SI = new Security.SecuredInterface(adresse, "licence");
  }

  public void Dispose() { serveur.Close(); }

  void DemandePlans(Action<IHM_PDV> options, params string[] logements) { Assert.Equal(1, Demande("bt_plans", options, logements).modeProduction); }

  bool Produit() { return ProduitPlans(); }

  List<ViewPlan> PlansCrees()
  {
    return new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
      .Where(v => dataStorer.retrieve(v) && dataStorer.retrievedViewType == "plan").OrderBy(v => v.Name).ToList();
  }

  static string Cadrage(View v)
  {
    var p = v.GetCropRegionShapeManager().GetCropShape().Single().Select(c => c.GetEndPoint(0)).ToList();
    return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2} {3}", p.Min(q => q.X), p.Min(q => q.Y), p.Max(q => q.X), p.Max(q => q.Y));
  }

  [Fact]
  public void Le_mode_1_fait_un_plan_cadre_et_annote_par_niveau_de_chaque_logement_choisi()
  {
    Ouvre();
    DemandePlans(f => { f.cb_etiquettes.Checked = true; f.cb_cotes.Checked = true; }, "A01", "A02", "C01");
    Assert.True(Produit());

    var plans = PlansCrees();
    Assert.Equal(new[] { "PDV_A01", "PDV_A02_N0", "PDV_A02_N1", "PDV_C01" }, plans.Select(v => v.Name));
    Assert.All(plans, v => Assert.Equal(50, v.Scale));
    Assert.All(plans, v => Assert.True(v.CropBoxActive));
    // le cadrage suit l'union des pièces repoussée jusqu'à la face extérieure des murs ; C01 est dans le lien, décalé de 70 pieds
    Assert.Equal(new[] { "-0.5 -0.5 30.25 30.5", "29.75 -0.5 60.5 30.5", "29.75 -0.5 60.5 30.5", "69.5 -0.5 100.5 20.5" }, plans.Select(Cadrage));
    // une étiquette par pièce du logement au niveau du plan, et deux cotes par pièce
    Assert.All(plans, v => Assert.Equal(3, new FilteredElementCollector(doc, v.Id).OfClass(typeof(SpatialElementTag)).Count()));
    // du type d'étiquette le plus employé dans le plan du gabarit
    Assert.All(plans, v => Assert.All(new FilteredElementCollector(doc, v.Id).OfClass(typeof(RoomTag)).Cast<RoomTag>(), t => Assert.Equal("Nom et numéro", t.RoomTagType.Name)));
    Assert.All(plans, v => Assert.Equal(6, new FilteredElementCollector(doc, v.Id).OfClass(typeof(Dimension)).Count()));
    // le nettoyage des cotes laisse les styles de ligne du projet
    Assert.Equal(new[] { "Lignes fines", "Lignes larges" }, new FilteredElementCollector(doc).OfClass(typeof(GraphicsStyle)).Select(g => g.Name).OrderBy(n => n));
    // chaque plan a été compté au serveur
    Assert.Equal("Jeton invalide ou expiré, veuillez vous reconnecter.", RalneFen_Environnement.GLOBALDATA.SI.Response);
  }

  [Fact]
  public void Un_plan_deja_cree_est_repris_et_non_refait_apres_avertissement()
  {
    Ouvre();
    DemandePlans(f => { }, "A01");
    Assert.True(Produit());
    var premier = PlansCrees().Single();

    Revit.Messages.Clear();
    DemandePlans(f => { }, "A01");
    Assert.True(Produit());

    Assert.Equal(new[] { premier.Id }, PlansCrees().Select(v => v.Id));
    Assert.Contains(Revit.Messages, m => m.Contains(GLOBAL.Langue["W_replace_plan_1"][GLOBAL.Language] + "A01"));
  }

  [Fact]
  public void Deux_dimensions_principales_sur_le_meme_parametre_arretent_la_production()
  {
    Ouvre();
    DemandePlans(f => { f.cb_cotes.Checked = true; f.cb_pgd.Checked = true; f.cb_pgdX.SelectedItem = "Longueur"; f.cb_pgdY.SelectedItem = "Longueur"; }, "A01");

    Assert.False(Produit());
    Assert.Contains(Revit.Messages, m => m.Contains(GLOBAL.Langue["ERR_PGD"][GLOBAL.Language]));
    Assert.Empty(PlansCrees());
  }

  [Fact]
  public void Les_deux_plus_grandes_dimensions_des_pieces_vont_dans_leurs_parametres()
  {
    Ouvre();
    DemandePlans(f => { f.cb_cotes.Checked = true; f.cb_pgd.Checked = true; f.cb_pgdX.SelectedItem = "Longueur"; f.cb_pgdY.SelectedItem = "Largeur"; }, "A01");
    Assert.True(Produit());

    var sejour = doc.GetElement(new ElementId(200));
    var dims = new[] { sejour.LookupParameter("Longueur").AsDouble(), sejour.LookupParameter("Largeur").AsDouble() };
    Assert.Equal(new[] { 29.25, 14.375 }, dims.Select(x => Math.Round(x, 3)));
  }

  [Fact]
  public void L_union_des_contours_ecarte_une_piece_sans_contour()
  {
    Ouvre();
    Func<double, double, double, double, Boucle> rectangle = (x0, y0, x1, y1) =>
      new Boucle(new List<Coordonnee> { new Coordonnee(x0, y0), new Coordonnee(x1, y0), new Coordonnee(x1, y1), new Coordonnee(x0, y1) });
    var contours = new Dictionary<ElementId, Boucle> { { new ElementId(1), rectangle(0, 0, 10, 5) }, { new ElementId(2), null }, { new ElementId(3), rectangle(10, 0, 20, 5) } };

    var union = new Createur_Plan_Detoure2(uiapp, uiapp.ActiveUIDocument, doc).SommeContours(contours);

    Assert.Equal(100, union.aire, 6);
  }
}
