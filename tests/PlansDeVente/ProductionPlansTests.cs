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

  static JObject Mur(int id, int niveau, int type, double[] debut, double[] fin)
  {
    return JObject.FromObject(new { id, classe = "Wall", niveau, type, debut, fin });
  }

  static Boucle Rectangle(double x0, double y0, double x1, double y1)
  {
    return new Boucle(new List<Coordonnee> { new Coordonnee(x0, y0), new Coordonnee(x1, y0), new Coordonnee(x1, y1), new Coordonnee(x0, y1) });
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
  public void Le_contour_des_pieces_tient_compte_des_murs_des_liens_des_marches_des_gaines_et_des_escaliers_de_duplex()
  {
    OuvreAvec(hote =>
    {
      // E01 : une marche de 15 cm au bout du mur du bas, que le décalage réduit à rien en fin de contour
      hote.Add(Mur(150, 2, 21, new[] { 2.0, -30.25 }, new[] { 10.0, -30.25 }));
      hote.Add(Piece(250, 2, "E01", new[] { 2.0, -30 }, new[] { 10.0, -30 }, new[] { 10.0, -20 }, new[] { 0.0, -20 }, new[] { 0.0, -30.5 }, new[] { 2.0, -30.5 }));
      // D01 : une pièce de l'hôte bordée à l'est par le mur ouest du lien
      hote.Add(Piece(251, 2, "D01", new[] { 60.5, 0.5 }, new[] { 69.5, 0.5 }, new[] { 69.5, 19.5 }, new[] { 60.5, 19.5 }));
      // I01 : deux pièces entre quatre façades, une gaine au coin sud-est, que le contour parcourt en dernier
      hote.Add(Mur(160, 2, 20, new[] { 0.0, -90 }, new[] { 20.0, -90 }));
      hote.Add(Mur(161, 2, 20, new[] { 20.0, -90 }, new[] { 20.0, -70 }));
      hote.Add(Mur(162, 2, 20, new[] { 20.0, -70 }, new[] { 0.0, -70 }));
      hote.Add(Mur(163, 2, 20, new[] { 0.0, -70 }, new[] { 0.0, -90 }));
      hote.Add(Mur(164, 2, 22, new[] { 16.0, -90 }, new[] { 16.0, -70 }));
      hote.Add(Mur(165, 2, 22, new[] { 16.0, -86 }, new[] { 20.0, -86 }));
      hote.Add(Piece(270, 2, "I01", new[] { 0.5, -89.5 }, new[] { 15.875, -89.5 }, new[] { 15.875, -70.5 }, new[] { 0.5, -70.5 }));
      hote.Add(Piece(271, 2, "I01", new[] { 16.125, -85.875 }, new[] { 19.5, -85.875 }, new[] { 19.5, -70.5 }, new[] { 16.125, -70.5 }));
    }, lien =>
    {
      // C01 devient un duplex : à l'étage, pas de pièce sur la trémie de l'escalier (la salle d'eau du dessous)
      lien.Add(JObject.FromObject(new { id = 2, classe = "Level", nom = "R+1 C", elevation = 10 }));
      foreach (var mur in lien.Where(e => (string)e["classe"] == "Wall").ToList())
        lien.Add(Mur((int)mur["id"] + 10, 2, (int)mur["type"], mur["debut"].ToObject<double[]>(), mur["fin"].ToObject<double[]>()));
      foreach (var piece in lien.Where(e => (string)e["classe"] == "Room" && (int)e["id"] < 202).ToList())
        lien.Add(Piece((int)piece["id"] + 10, 2, "C01", piece["contour"][0].ToObject<double[][]>()));
      lien.Add(JObject.FromObject(new { id = 230, classe = "Stairs", niveau = 1, niveauHaut = 2 }));
      lien.Add(JObject.FromObject(new { id = 231, classe = "StairsRun", escalier = 230, chemin = new[] { new[] { 19.5, 11, 0 }, new[] { 19.5, 19, 10 } }, largeur = 3 }));
    });
    DemandePlans(f => { }, "C01", "D01", "E01", "I01");
    Assert.True(Produit());

    var plans = PlansCrees();
    Assert.Equal(new[] { "PDV_C01_N0", "PDV_C01_N1", "PDV_D01", "PDV_E01", "PDV_I01" }, plans.Select(v => v.Name));
    // des rectangles. C01 : l'étage garde le contour du bâtiment, la trémie comblée dans le repère du lien ;
    // D01 : repoussée à travers la façade de l'hôte et le mur du lien ; E01 : la marche ne fait pas perdre la pièce ;
    // I01 : la gaine est comblée
    Assert.Equal(new[] { "69.5 -0.5 100.5 20.5", "69.5 -0.5 100.5 20.5", "59.5 0.5 70.5 19.5", "0 -30.5 10 -20", "-0.5 -90.5 20.5 -69.5" }, plans.Select(Cadrage));
    Assert.All(plans, v => Assert.Equal(4, v.GetCropRegionShapeManager().GetCropShape().Single().Count()));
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

    // le nettoyage d'une vue en retire toutes les cotes
    GLOBAL.docSource = doc;
    CotationPieces.CleanCotationPiece(plans[1]);
    Assert.Empty(new FilteredElementCollector(doc, plans[1].Id).OfClass(typeof(Dimension)));
  }

  [Fact]
  public void Un_logement_de_seize_pieces_se_produit_en_quelques_secondes()
  {
    OuvreAvec(hote =>
    {
      for (int i = 0; i < 4; i++)
        for (int j = 0; j < 4; j++)
          hote.Add(Piece(280 + 4 * i + j, 2, "H01", new[] { 10.0 * i, -140 + 10.0 * j }, new[] { 10.0 * i + 10, -140 + 10.0 * j }, new[] { 10.0 * i + 10, -130 + 10.0 * j }, new[] { 10.0 * i, -130 + 10.0 * j }));
    });
    DemandePlans(f => { }, "H01");
    var chrono = System.Diagnostics.Stopwatch.StartNew();
    Assert.True(Produit());

    Assert.Equal("0 -140 40 -100", Cadrage(PlansCrees().Single()));
    // chaque côté du contour classe les pièces une fois chacune, de la plus proche à la plus lointaine
    // (une liste qui doublait à chaque pièce prenait ici plusieurs minutes)
    Assert.True(chrono.Elapsed < TimeSpan.FromSeconds(30), chrono.Elapsed.ToString());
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
    var contours = new Dictionary<ElementId, Boucle> { { new ElementId(1), Rectangle(0, 0, 10, 5) }, { new ElementId(2), null }, { new ElementId(3), Rectangle(10, 0, 20, 5) } };

    var union = new Createur_Plan_Detoure2(uiapp, uiapp.ActiveUIDocument, doc).SommeContours(contours);

    Assert.Equal(100, union.aire, 6);
  }

  [Fact]
  public void L_union_de_pieces_autour_d_un_vide_n_en_garde_que_le_contour_exterieur()
  {
    Ouvre();
    // quatre pièces en cadre de 30 sur 30 autour d'un vide de 10 sur 10
    var contours = new Dictionary<ElementId, Boucle> { { new ElementId(1), Rectangle(0, 0, 30, 10) }, { new ElementId(2), Rectangle(20, 10, 30, 30) },
      { new ElementId(3), Rectangle(0, 20, 20, 30) }, { new ElementId(4), Rectangle(0, 10, 10, 20) } };

    var union = new Createur_Plan_Detoure2(uiapp, uiapp.ActiveUIDocument, doc).SommeContours(contours);

    Assert.Equal(4, union.Count());
    Assert.Equal(900, union.aire, 6);
  }
}
