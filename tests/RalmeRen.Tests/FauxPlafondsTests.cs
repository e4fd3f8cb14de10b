/*
 * Tests the ceiling commands on the sample document opened by Revit.Ouvre: the create command
 * draws, in each chosen plan view, a marked filled region per ceiling at that view's level, with a
 * text note and boundary lines, and a later run replaces the marked regions of the views it
 * processes; the update command redraws the plans that already carry marked regions. Other tests
 * cover the checks that cancel a run before any change, the rollback when no region is produced,
 * and the XX_UTILS_GEO.fpInVp clipping of a ceiling outline by a crop shape. The helpers collect
 * elements, read the storage mark, sum outline areas and script the selection dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using RalmeRen;
using Xunit;

public class FauxPlafondsTests
{
  /// <summary>
  /// xUnit builds a new instance for each test, so every test gets its own empty temporary folder
  /// as current directory and settings written by one dialog run cannot leak into another test.
  /// </summary>
  public FauxPlafondsTests()
  {
    // les réglages du dialogue s'écrivent à côté de l'assemblage, ou dans le dossier courant sous Mono
    Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralmeren-" + Guid.NewGuid())).FullName;
  }

  /// <summary>
  /// With a view id the collector keeps only elements visible in that view; without one it scans
  /// the whole document.
  /// </summary>
  static List<T> Tous<T>(Document doc, ElementId vue = null) where T : Element
  {
    var c = vue == null ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, vue);
    return c.OfClass(typeof(T)).Cast<T>().ToList();
  }

  static bool Marque(Element e)
  {
    // First throws if the schema is not registered, so this helper only works once the command has
    // created at least one marked element.
    var schema = Schema.ListSchemas().First(s => s.SchemaName == "RalneFen_FP");
    var entite = e.GetEntity(schema);
    // An element without an entity of this schema returns an invalid entity, which counts as
    // unmarked rather than throwing.
    return entite.IsValid() && entite.Get<bool>(schema.GetField("FP"));
  }

  /// <summary>
  /// Shoelace formula on each loop's curve start points, so arcs count as chords; signed areas are
  /// summed before the absolute value, so only loops wound the opposite way subtract. Example:
  /// (0,0),(10,0),(10,10),(0,10) gives terms 0, 100, 100, 0, so 200 / 2 = 100.
  /// </summary>
  static double Aire(IEnumerable<CurveLoop> boucles)
  {
    double aire = 0;
    foreach (var b in boucles)
    {
      var p = b.Select(c => c.GetEndPoint(0)).ToList();
      double a = 0;
      for (int i = 0; i < p.Count; i++) a += p[i].X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * p[i].Y;
      aire += a / 2;
    }
    return Math.Abs(aire);
  }

  /// <summary>Choisit dans le dialogue les deuxièmes styles et ce préfixe, puis valide.</summary>
  static Action<System.Windows.Forms.Form> Valide(string prefixe)
  {
    // The harness calls this back with the shown form; the cast throws if any other form appears,
    // and index 1 picks the second entry of each list.
    return f =>
    {
      var d = (FilledRegionSelection)f;
      d.cb_lt.SelectedIndex = 1;
      d.cb_frt.SelectedIndex = 1;
      d.cb_txt.SelectedIndex = 1;
      d.tb_prefix.Text = prefixe;
      Fenetres.Clique(d, "bt_ok");
    };
  }

  [Fact]
  public void La_creation_trace_une_region_par_plafond_du_niveau_dans_chaque_plan_choisi()
  {
    var doc = Revit.Ouvre("exemple.json");
    var resultat = Revit.Lance(new ElreRex_FP_create(), doc, Valide("HSP "));

    Assert.Equal(Result.Succeeded, resultat);
    // RDC (cadrée) : séjour entier, cuisine coupée au cadrage x = 25 avec son trou entaillé
    var rdc = Tous<FilledRegion>(doc, new ElementId(40));
    Assert.Equal(2, rdc.Count);
    // The second expected area is the clipped kitchen's 75 less the 2 taken by its notched hole;
    // areas are rounded to 6 decimals so float noise does not fail the comparison.
    Assert.Equal(new[] { 300.0, 75.0 - 2 }, rdc.Select(r => Math.Round(Aire(r.GetBoundaries()), 6)));
    // R+1 : le plafond de l'étage et celui du lien dont le niveau est à 1 cm du sien ; le plan de plafond n'est pas traité
    Assert.Equal(2, Tous<FilledRegion>(doc, new ElementId(41)).Count);
    Assert.Empty(Tous<FilledRegion>(doc, new ElementId(42)));
    Assert.Null(doc.GetElement(new ElementId(70)));
    Assert.Null(doc.GetElement(new ElementId(71)));
    Assert.NotNull(doc.GetElement(new ElementId(72)));

    var regions = Tous<FilledRegion>(doc);
    Assert.All(regions, r => Assert.True(Marque(r)));
    // The type check covers every filled region in the document, in all views.
    Assert.All(regions, r => Assert.Equal(21, r.GetTypeId().IntegerValue));
    // Sorting by id gives creation order; each text reads prefix, height in metres and the id of
    // the view that owns it.
    var textes = Tous<TextNote>(doc).Where(Marque).OrderBy(t => t.Id.IntegerValue).Select(t => t.Text + " @" + t.OwnerViewId).ToList();
    Assert.Equal(new[] { "HSP 2.5 m @40", "HSP 2.4 m @40", "HSP 2.6 m @41", "HSP 2.2 m @41" }, textes);
    Assert.All(Tous<TextNote>(doc).Where(Marque), t => Assert.Equal(31, t.GetTypeId().IntegerValue));
    var lignes = Tous<CurveElement>(doc);
    // This counts every curve element in the document, not only those in processed views, and all
    // of them must use the chosen line style.
    Assert.Equal(4 + 8 + 6 + 4, lignes.Count);
    Assert.All(lignes, l => Assert.Equal("Lignes larges", l.LineStyle.Name));
  }

  [Fact]
  public void Une_nouvelle_creation_remplace_les_regions_marquees_des_vues_traitees()
  {
    var doc = Revit.Ouvre("exemple.json");
    Revit.Lance(new ElreRex_FP_create(), doc, Valide(""));
    var premieres = Tous<FilledRegion>(doc).Select(r => r.Id).ToList();

    Revit.Lance(new ElreRex_FP_create(), doc, Valide(""));

    // After a second run only the four new regions exist and none of the first run's ids survive.
    Assert.Equal(4, Tous<FilledRegion>(doc).Count);
    Assert.All(premieres, id => Assert.Null(doc.GetElement(id)));
    // Five text notes in all means the first run's texts are not left beside the new ones.
    Assert.Equal(4 + 1, Tous<TextNote>(doc).Count);
  }

  [Fact]
  public void La_mise_a_jour_redessine_les_plans_qui_portent_des_regions_marquees()
  {
    var doc = Revit.Ouvre("exemple.json");
    // une copie de la région marquée posée sur une feuille, vue qui n'est pas un plan : elle reste telle quelle
    FilledRegion copie;
    using (var t = new Transaction(doc, "copie sur une feuille"))
    {
      t.Start();
      var marquee = (FilledRegion)doc.GetElement(new ElementId(70));
      // The copy goes on a new sheet created with an invalid title block id, and copying the
      // entity makes it look marked to the update command.
      copie = FilledRegion.Create(doc, marquee.GetTypeId(), ViewSheet.Create(doc, ElementId.InvalidElementId).Id, marquee.GetBoundaries());
      copie.SetEntity(marquee.GetEntity(Schema.ListSchemas().First(s => s.SchemaName == "RalneFen_FP")));
      t.Commit();
    }
    // An empty selection list shows the update finds its views from marked regions, not from the
    // selection.
    var resultat = Revit.Lance(new ElreRex_FP_update(), doc, Valide("h = "), new List<ElementId>());

    Assert.Equal(Result.Succeeded, resultat);
    Assert.NotNull(doc.GetElement(copie.Id));
    Assert.Empty(Tous<FilledRegion>(doc, new ElementId(40)));
    Assert.Equal(2, Tous<FilledRegion>(doc, new ElementId(41)).Count);
    Assert.Null(doc.GetElement(new ElementId(70)));
    // The redrawn texts take the prefix typed in this run's dialog.
    Assert.Equal(new[] { "h = 2.6 m", "h = 2.2 m" }, Tous<TextNote>(doc).Where(Marque).Select(t => t.Text));
  }

  [Fact]
  public void Sans_region_creee_la_commande_echoue_et_le_groupe_annule_les_suppressions()
  {
    var doc = Revit.Ouvre("exemple.json");
    using (var t = new Transaction(doc, "cadrage loin des plafonds"))
    {
      t.Start();
      var vue = (View)doc.GetElement(new ElementId(41));
      // A crop box far from every ceiling makes the clipping return nothing, so no region can be
      // drawn.
      vue.CropBox = new BoundingBoxXYZ { Min = new XYZ(100, 100, 0), Max = new XYZ(120, 120, 0) };
      vue.CropBoxActive = true;
      t.Commit();
    }

    Assert.Equal(Result.Failed, Revit.Lance(new ElreRex_FP_update(), doc, Valide("")));
    // Failed rolls the whole group back, so the elements deleted earlier in the run come back.
    Assert.NotNull(doc.GetElement(new ElementId(70)));
    Assert.NotNull(doc.GetElement(new ElementId(71)));
    Assert.Single(Tous<FilledRegion>(doc));
  }

  [Fact]
  public void Les_controles_arretent_la_commande_avant_toute_modification()
  {
    var doc = Revit.Ouvre("exemple.json");
    var avant = new FilteredElementCollector(doc).GetElementCount();

    // An empty selection and a selection holding no floor plan each cancel with their own message.
    Assert.Equal(Result.Cancelled, Revit.Lance(new ElreRex_FP_create(), doc, null, new List<ElementId>()));
    Assert.Equal(new[] { "Revit : Aucun élément n'a été sélectionné, veuillez sélectionner au moins une vue" }, Revit.Messages);

    Assert.Equal(Result.Cancelled, Revit.Lance(new ElreRex_FP_create(), doc, null, new List<ElementId> { new ElementId(42), new ElementId(50) }));
    Assert.Equal(new[] { "Revit : Aucune vue en plan de sélectionnée" }, Revit.Messages);

    Assert.Equal(Result.Cancelled, Revit.Lance(new ElreRex_FP_create(), doc, f => Fenetres.Clique(f, "bt_cancel")));
    Assert.Empty(Revit.Messages);
    // Cancelling the dialog adds no message and leaves the element count unchanged.
    Assert.Equal(avant, new FilteredElementCollector(doc).GetElementCount());

    using (var t = new Transaction(doc, "sans plafond"))
    {
      t.Start();
      doc.Delete(new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Ceilings).ToElementIds());
      doc.Delete(new ElementId(60));
      t.Commit();
    }
    // With every ceiling and element 60 deleted, the command cancels before showing any dialog.
    Assert.Equal(Result.Cancelled, Revit.Lance(new ElreRex_FP_create(), doc));
    Assert.Equal(new[] { "DEBUG : Aucun plafond dans le modèle ou les fichiers liés" }, Revit.Messages);
  }

  [Fact]
  public void Le_plafond_est_coupe_a_la_forme_de_cadrage()
  {
    // Rectangles sit at z = 3 so the result can show the ceiling height is kept.
    Func<double, double, double, double, CurveLoop> rectangle = (x0, y0, x1, y1) =>
    {
      var p = new[] { new XYZ(x0, y0, 3), new XYZ(x1, y0, 3), new XYZ(x1, y1, 3), new XYZ(x0, y1, 3) };
      var b = new CurveLoop();
      for (int i = 0; i < 4; i++) b.Append(Line.CreateBound(p[i], p[(i + 1) % 4]));
      return b;
    };
    var plafond = new List<CurveLoop> { rectangle(0, 0, 10, 10), rectangle(4, 4, 6, 6) };

    var dedans = XX_UTILS_GEO.fpInVp(plafond, new List<CurveLoop> { rectangle(-1, -1, 11, 11) });
    Assert.Equal(2, dedans.Count);
    // With the crop enclosing everything both loops come back, outer first: 100 − 4 = 96.
    Assert.Equal(96, Aire(dedans.Take(1)) - Aire(dedans.Skip(1)), 6);

    var coupe = XX_UTILS_GEO.fpInVp(plafond, new List<CurveLoop> { rectangle(5, -1, 20, 20) });
    Assert.Single(coupe);
    // Cropping from x = 5 leaves the 5×10 half (50) with the hole cut to 1×2 and notched into the
    // edge, one loop of 48.
    Assert.Equal(48, Aire(coupe), 6);
    Assert.All(coupe.SelectMany(b => b), c => Assert.Equal(3, c.GetEndPoint(0).Z));

    // A crop that misses the ceiling yields no loop at all.
    Assert.Empty(XX_UTILS_GEO.fpInVp(plafond, new List<CurveLoop> { rectangle(20, 20, 30, 30) }));
  }
}
