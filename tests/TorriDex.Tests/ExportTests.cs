/*
 * Tests the door-schedule export of a Revit add-in against a door model that the inherited helpers
 * load from JSON samples into a fresh temporary folder. Most tests call ExportDerriereLeControle
 * with a callback that sets InterfaceExport controls and clicks a button, and answers any other
 * window by choosing the target workbook. The workbook is then read back through Lignes (data
 * rows, 17 columns) or ClosedXML to check values, pictures, borders, row order and conditional
 * formats. The model is also checked to confirm that the temporary views and tags were removed.
 * One test runs the command itself with a licence client that has no login, and the last one tests
 * label placement geometry directly.
 */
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

public class ExportTests : EssaiTorriDex
{
  [Fact]
  public void Un_nouveau_tableau_a_une_ligne_par_porte_avec_ses_images()
  {
    // A relative project path, so host rows are keyed "Portes.rvt" while the linked model keeps
    // its full Windows path.
    var doc = Modele("Portes.rvt");
    var tableau = Path.Combine(dossier, "portes.xlsx");
    ExportDerriereLeControle(doc, f =>
    {
      var d = f as InterfaceExport;
      if (d == null) { Fenetres.ChoisitFichier(f, tableau); return; }
      // Checking every view makes plan and elevation images for each door, including the door from
      // the link.
      for (int i = 0; i < d.clb_vues.Items.Count; i++) d.clb_vues.SetItemChecked(i, true);
      d.tb_fichierNouveau.Text = tableau;
      Fenetres.Clique(d, "bt_creer");
    });

    var lignes = Lignes(tableau);
    // Column B holds the project path of each row; the three host doors are read from it, in their
    // schedule order.
    var hote = lignes.Where(l => l[1] == "Portes.rvt").ToList();
    // finition : la couche de béton, sinon la plus épaisse ; épaisseur du mur en cm ; sens par l'orientation de la porte
    Assert.Equal(new[] { "RDC|Laine minérale|10|P01|Porte intérieure battante|EI30|DP", "RDC|Béton armé|20|P02|Porte palière|EI60|DP", "R+1|Laine minérale|10|P01|Porte intérieure battante|EI30|GP" },
      hote.Select(l => string.Join("|", l[3], l[9], Math.Round(double.Parse(l[10], System.Globalization.CultureInfo.CurrentCulture), 1), l[11], l[12], l[13], l[14])));
    // Column C holds each door's UniqueId; the first host row belongs to element 70.
    Assert.Equal(doc.GetElement(new ElementId(70)).UniqueId, hote[0][2]);
    // Single fails unless exactly one row comes from the linked model.
    var lien = lignes.Single(l => l[1] == "C:\\Projets\\Portes\\Annexe.rvt");
    Assert.Equal("P10", lien[11]);

    using (var wb = new XLWorkbook(tableau))
    {
      var ws = wb.Worksheet(1);
      // un extrait de plan (colonne P) et une élévation (colonne Q) par porte, du lien compris
      Assert.Equal(4, ws.Pictures.Count(p => p.TopLeftCell.Address.ColumnLetter == "P"));
      Assert.Equal(4, ws.Pictures.Count(p => p.TopLeftCell.Address.ColumnLetter == "Q"));
      // The first data row gets a medium top border.
      Assert.Equal(XLBorderStyleValues.Medium, ws.Cell("A2").Style.Border.TopBorder);
      // le lien suit l'hôte dès la première ligne libre
      Assert.Equal(new[] { "2", "3", "4" }, hote.Select(l => ws.Column("C").CellsUsed().First(c => c.GetString() == l[2]).Address.RowNumber.ToString()));
      // Row 5 is the link's door, written right after the three host rows in rows 2 to 4.
      Assert.Equal(lien[2], ws.Cell("C5").GetString());
      // Rows 2 and 4 both carry images and end up with the same height.
      Assert.Equal(ws.Row(2).Height, ws.Row(4).Height);
      // les mises en forme conditionnelles du sens (colonne O) gagnent chaque ligne de porte, pas l'en-tête
      Assert.Equal(new[] { 0, 2, 2, 2, 2 }, Enumerable.Range(1, 5).Select(l => ws.ConditionalFormats.Count(cf => cf.Ranges.Any(r => r.RangeAddress.Contains(ws.Cell("O" + l).Address)))));
    }
    // les vues dupliquées, la coupe et les étiquettes de pièce posées pour les images sont supprimées
    Assert.DoesNotContain(new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>(), v => v.Name.StartsWith("VueReperage") || v is ViewSection);
    // No RoomTag is left in the model after the export.
    Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Architecture.RoomTag)));
    // l'étiquette de pièce manquante a été chargée depuis resources\EA_EtiquettePiece.rfa
    Assert.Contains(new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)), s => s.Name == "EA_EtiquettePiece");
  }

  [Fact]
  public void Completer_un_tableau_lit_chaque_colonne_dans_l_element_choisi()
  {
    // An absolute Windows path, the form in which the rows are keyed in this test.
    var doc = Modele("C:\\Projets\\Portes\\Portes.rvt");
    var tableau = TableauSansImages(doc);
    MesDonnees.flushStatic();
    // pièce de départ, pièce d'arrivée, type de porte, id de la porte, et un paramètre que la porte n'a pas
    ExportDerriereLeControle(doc, Complete(tableau, "3|Numéro|e", "4|Occupation|F", "2|Fabricant|G", "6||H", "1|Absent|I"));

    var lignes = Lignes(tableau).Where(l => l[1] == "C:\\Projets\\Portes\\Portes.rvt").ToList();
    Assert.Equal(new[] { "002|Logement|Menuiserie Exemple|70|", "001|||71|", "102|Bureaux|Menuiserie Exemple|72|" },
      lignes.Select(l => string.Join("|", l[4], l[5], l[6], l[7], l[8])));
    // A missing parameter leaves its cells empty and raises no message.
    Assert.Empty(Revit.Messages);
  }

  [Fact]
  public void Un_tableau_sans_colonne_d_identifiants_de_portes_est_refuse()
  {
    var doc = Modele("C:\\Projets\\Portes\\Portes.rvt");
    var tableau = Path.Combine(dossier, "vide.xlsx");
    File.Copy(Path.Combine(dossier, "resources", "CALLANIA_TableauPorteModele.xlsx"), tableau);
    // The bytes are kept so the test can show that a refused workbook is never rewritten.
    var avant = File.ReadAllBytes(tableau);
    Revit.Messages.Clear();

    ExportDerriereLeControle(doc, Complete(tableau, "1|Repère|E"));

    // The template has no column of project paths and door ids, so the completion is refused with
    // a single message.
    Assert.Equal(new[] { "CALLANIA : Impossible de lire votre fichier Excel : nous ne trouvons pas de colonne référençant l'adresse du fichier utilisé et l'Id Revit de la porte utilisée. Veuillez vérifier votre fichier excel." }, Revit.Messages);
    Assert.Equal(avant, File.ReadAllBytes(tableau));
  }

  [Fact]
  public void Le_tableau_cree_va_au_nom_choisi_et_sa_finition_suit_la_couche_la_plus_epaisse()
  {
    Modele("Portes.rvt");
    var modele = Path.Combine(dossier, "portes.json");
    // Every "materiau": 12 in the JSON becomes -1, so the layer that used it has no material when
    // the model is reopened.
    File.WriteAllText(modele, File.ReadAllText(modele).Replace("\"materiau\": 12,", "\"materiau\": -1,"));
    var choisi = Path.Combine(dossier, "choisi.xlsx");
    ExportDerriereLeControle(Revit.Ouvre(modele), f =>
    {
      var d = f as InterfaceExport;
      // The file chosen in the file window wins over the name typed in tb_fichierNouveau.
      if (d == null) { Fenetres.ChoisitFichier(f, choisi); return; }
      d.cb_imagesPlan.Checked = false;
      d.cb_elevations.Checked = false;
      d.tb_fichierNouveau.Text = Path.Combine(dossier, "propose.xlsx");
      Fenetres.Clique(d, "bt_creer");
    });

    // No workbook is written under the typed name.
    Assert.False(File.Exists(Path.Combine(dossier, "propose.xlsx")));
    // la cloison n'a ni béton ni matériau à sa couche la plus épaisse
    Assert.Equal(new[] { "", "Béton armé", "" }, Lignes(choisi).Where(l => l[1] == "Portes.rvt").Select(l => l[9]));
  }

  [Fact]
  public void Sans_connexion_l_export_s_arrete_a_son_controle()
  {
    // The global client points at loopback port 9 with no login, so ExportExcel stops at its
    // connection check.
    RalneFen_Environnement.GLOBALDATA.SI = new Security.SecuredInterface("http://127.0.0.1:9/", "licence");
    var doc = Modele("Portes.rvt");
    // The export reports Failed and shows a single message.
    Assert.Equal(Result.Failed, Revit.Lance(new ExportExcel(), doc));
    Assert.Equal(new[] { "LanbeVan : Veuillez vous connecter pour pouvoir utiliser le plugin" }, Revit.Messages);
  }

  [Fact]
  public void L_etiquette_de_chaque_piece_se_pose_dans_sa_piece_du_cote_de_la_porte()
  {
    var doc = Modele("Portes.rvt");
    MesDonnees.docHote = doc;
    var porte = (FamilyInstance)doc.GetElement(new ElementId(70));
    var boite = porte.get_BoundingBox(null);
    // The label is placed around the centre of the door's bounding box, using the box's X and Y
    // extents as the door size.
    var centre = (boite.Min + boite.Max) / 2;
    foreach (var piece in new[] { porte.FromRoom, porte.ToRoom })
    {
      var p = XX_Utilitaires.CalculePositionEtiquette(centre, boite.Max.X - boite.Min.X, boite.Max.Y - boite.Min.Y, piece, porte, false);
      var contour = new SortedDictionary<int, Curve>();
      var segments = piece.GetBoundarySegments(new SpatialElementBoundaryOptions())[0];
      // Curve keys are spaced by MesDonnees.nbDic: with a spacing of 10, three segments get keys
      // 0, 10 and 20.
      for (int i = 0; i < segments.Count; i++) contour.Add(i * MesDonnees.nbDic, segments[i].GetCurve());
      // The point must lie inside the first boundary loop of its own room.
      Assert.True(XX_Utilitaires.PointInterieurPolygone(p, contour, false), piece.Name + " " + p);
      // The point must also lie within twice offsetContourPorte of the door centre, which keeps
      // each label next to its door.
      Assert.True(p.DistanceTo(centre) < 2 * MesDonnees.offsetContourPorte);
    }
    // FromRoom and ToRoom are distinct rooms, so the loop checks one label on each side of the
    // door.
    Assert.Equal(new[] { "Chambre", "Séjour" }, new[] { porte.FromRoom.Name, porte.ToRoom.Name });
  }
}
