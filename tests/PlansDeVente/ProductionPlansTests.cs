using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json.Linq;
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

  static bool DansLeCadrage(View v, BoundingBoxXYZ b)
  {
    var p = v.GetCropRegionShapeManager().GetCropShape().Single().Select(c => c.GetEndPoint(0)).ToList();
    return b.Min.X >= p.Min(q => q.X) && b.Min.Y >= p.Min(q => q.Y) && b.Max.X <= p.Max(q => q.X) && b.Max.Y <= p.Max(q => q.Y);
  }

  /// <summary>Ouvre pdv.json et son lien, complétés par l'essai d'éléments ajoutés à l'un ou à l'autre.</summary>
  void OuvreAvec(Action<JArray> hote, Action<JArray> lien = null)
  {
    var dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pdv-" + Guid.NewGuid())).FullName;
    foreach (var f in new[] { Tuple.Create("pdv.json", hote), Tuple.Create("pdv-lien.json", lien) })
    {
      var modele = JObject.Parse(File.ReadAllText(Path.Combine(Fenetres.Depot, "stubs", "Revit", "samples", f.Item1)));
      if (f.Item2 != null) f.Item2((JArray)modele["elements"]);
      File.WriteAllText(Path.Combine(dossier, f.Item1), modele.ToString());
    }
    Ouvre(Path.Combine(dossier, "pdv.json"));
  }

  static JObject Piece(int id, int niveau, string logement, params double[][] contour)
  {
    return JObject.FromObject(new { id, classe = "Room", nom = "Pièce " + id, niveau, parametres = new Dictionary<string, object> { { "Numéro", id.ToString() }, { "Logement", logement } }, contour = new[] { contour } });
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
  public void Les_cotes_mesurent_chaque_piece_entre_ses_cotes_opposes_quelle_que_soit_son_orientation()
  {
    OuvreAvec(hote =>
    {
      // F01 : un rectangle de 20 sur 10 tourné de 30° ; G01 : un L de 20 sur 20 dont le premier côté, en haut, va vers la gauche
      hote.Add(Piece(252, 2, "F01", new[] { 0.0, -60 }, new[] { 17.320508, -50 }, new[] { 12.320508, -41.339746 }, new[] { -5.0, -51.339746 }));
      hote.Add(Piece(253, 2, "G01", new[] { 130.0, -30 }, new[] { 110.0, -30 }, new[] { 110.0, -50 }, new[] { 120.0, -50 }, new[] { 120.0, -40 }, new[] { 130.0, -40 }));
    });
    DemandePlans(f => { f.cb_cotes.Checked = true; }, "F01", "G01");
    Assert.True(Produit());

    var plans = PlansCrees();
    var cotes = plans.Select(v => new FilteredElementCollector(doc, v.Id).OfClass(typeof(Dimension)).Cast<Dimension>().ToList()).ToList();
    // chaque cote va d'un côté à l'autre sur leur partie commune, le plus loin possible l'un de l'autre
    Assert.Equal(new[] { 10.0, 20.0 }, cotes[0].Select(c => Math.Round(c.Value.Value, 6)).OrderBy(x => x));
    Assert.All(cotes[0], c => Assert.True(DansLeCadrage(plans[0], c.get_BoundingBox(plans[0]))));
    Assert.Equal(new[] { 20.0, 20.0 }, cotes[1].Select(c => Math.Round(c.Value.Value, 6)));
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
