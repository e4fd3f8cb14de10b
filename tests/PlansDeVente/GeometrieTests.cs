// Règles de géométrie des plans de vente : boucles de sommets, cotation d'une pièce, tracés de contrôle.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using PDV;
using Xunit;
using View = Autodesk.Revit.DB.View;

public class GeometrieTests : EssaiPlansDeVente
{
  static Boucle BoucleDe(params double[] xy)
  {
    // Values are read as x, y pairs in order, so BoucleDe(0, 0, 2, 0) gives the vertices (0,0) and
    // (2,0); an odd trailing value is dropped by the integer division.
    return new Boucle(Enumerable.Range(0, xy.Length / 2).Select(i => new Coordonnee(xy[2 * i], xy[2 * i + 1])).ToList());
  }

  /// <summary>
  /// Rounding to nine decimals keeps floating-point noise out of the string comparisons.
  /// </summary>
  static string Texte(Coordonnee c) { return c == null ? "null" : Math.Round(c.X, 9) + "," + Math.Round(c.Y, 9); }

  [Fact]
  public void Le_point_d_une_boucle_a_un_parametre_se_lit_modulo_son_perimetre()
  {
    // The perimeter is 8: -1 lands at 7, halfway along the last side from (0,2) to (0,0), giving
    // (0,1); 9 wraps to 1, giving (1,0); 8 wraps to 0, the first vertex.
    var carre = BoucleDe(0, 0, 2, 0, 2, 2, 0, 2);

    // un paramètre négatif compte à rebours depuis le premier sommet, un au-delà du périmètre repart du début
    Assert.Equal(new[] { "0,1", "1,0", "0,0" }, new[] { -1.0, 9, 8 }.Select(p => Texte(carre.PointParParametre(p))));
  }

  [Fact]
  public void Le_centre_d_une_boucle_ne_depend_pas_de_son_sens()
  {
    // The same square listed counter-clockwise, then clockwise.
    Assert.Equal("2,2", Texte(BoucleDe(1, 1, 3, 1, 3, 3, 1, 3).Centre));
    Assert.Equal("2,2", Texte(BoucleDe(1, 3, 3, 3, 3, 1, 1, 1).Centre));
  }

  [Fact]
  public void La_simplification_d_une_boucle_plus_petite_que_le_seuil_en_garde_un_triangle()
  {
    var boucle = BoucleDe(0, 0, 0.1, 0, 0.1, 0.1, 0, 0.1);

    boucle.SimplificationVisvalingam(1);

    // The 0.1 by 0.1 square lies far below the threshold of 1, yet three vertices remain.
    Assert.Equal(3, boucle.Count());
  }

  [Fact]
  public void La_cotation_d_une_piece_non_placee_ne_trace_rien()
  {
    Ouvre();
    var vue = (View)doc.GetElement(new ElementId(300));
    ElementId piece;
    using (var t = new Transaction(doc, "Pièce non placée"))
    {
      t.Start();
      // A room created from a phase alone has no location, so there is nothing to dimension inside
      // the 10 by 10 frame.
      piece = doc.Create.NewRoom(doc.Phases.get_Item(1)).Id;
      t.Commit();
    }
    var cadre = new List<Line> { Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0)), Line.CreateBound(new XYZ(10, 0, 0), new XYZ(10, 10, 0)),
      Line.CreateBound(new XYZ(10, 10, 0), new XYZ(0, 10, 0)), Line.CreateBound(new XYZ(0, 10, 0), new XYZ(0, 0, 0)) };

    CotationPieces.TraceCotationsPiece(vue, doc, piece, cadre);

    Assert.Empty(new FilteredElementCollector(doc, vue.Id).OfClass(typeof(Dimension)));
  }

  [Fact]
  public void Les_traces_de_controle_dessinent_boucles_segments_et_points_sans_le_style_de_ligne_attendu()
  {
    Ouvre();
    var vue = (View)doc.GetElement(new ElementId(300));

    Affichage.AfficheBoucle(doc, vue, BoucleDe(0, 0, 10, 0, 10, 10, 0, 10));
    Affichage.AfficheBoucle(doc, vue, new List<Segment2D> { new Segment2D(new Coordonnee(0, 0), new Coordonnee(5, 0)), new Segment2D(new Coordonnee(5, 0), new Coordonnee(5, 5)) });
    Affichage.AffichePoints(doc, vue, new List<Coordonnee> { new Coordonnee(3, 3) });

    // quatre côtés, deux segments et les deux branches d'une croix
    Assert.Equal(8, new FilteredElementCollector(doc, vue.Id).OfClass(typeof(DetailCurve)).Count());
  }
}
