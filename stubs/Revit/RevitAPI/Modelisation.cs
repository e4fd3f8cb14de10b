// Remplaçant de l'API Revit (hôte absent de ces machines) : éléments du modèle (plafonds, liens).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Plafond : contour horizontal posé à sa hauteur au-dessus de son niveau, avec son épaisseur.</summary>
  public class Ceiling : Element
  {
    internal List<CurveLoop> contour = new List<CurveLoop>();
    internal double hauteur, epaisseur = 0.1;
    internal Ceiling() { categorieId = new ElementId(BuiltInCategory.OST_Ceilings); }
    double Bas { get { var n = Document.GetElement(niveauId) as Level; return (n == null ? 0 : n.Elevation) + hauteur; } }
    internal override GeometryElement Geometrie(Options options) { return new GeometryElement(new[] { new Solid(contour, Bas, Bas + epaisseur) }); }
    public override BoundingBoxXYZ get_BoundingBox(View vue)
    {
      var b = BoundingBoxXYZ.De(contour.SelectMany(c => c.Sommets()));
      return new BoundingBoxXYZ { Min = new XYZ(b.Min.X, b.Min.Y, Bas), Max = new XYZ(b.Max.X, b.Max.Y, Bas + epaisseur) };
    }
    internal override IEnumerable<Parameter> ParametresCalcules()
    {
      yield return Calcule(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM, "Hauteur par rapport au niveau", StorageType.Double, () => hauteur, v => hauteur = (double)v);
    }
    internal override void Lit(JObject o)
    {
      contour = Modele.Boucles(o["contour"]);
      hauteur = (double?)o["hauteur"] ?? 0;
      epaisseur = (double?)o["epaisseur"] ?? epaisseur;
    }
  }

  /// <summary>Occurrence d'un modèle lié, lu depuis son propre fichier et placé par sa transformation.</summary>
  public class RevitLinkInstance : Element
  {
    internal Document lien;
    internal Transform transformation = Transform.Identity;
    internal RevitLinkInstance() { categorieId = new ElementId(BuiltInCategory.OST_RvtLinks); }
    public Document GetLinkDocument() { return lien; }
    public Transform GetTotalTransform() { return transformation; }
    public Transform GetTransform() { return transformation; }
    internal override void Lit(JObject o)
    {
      var angle = ((double?)o["rotation"] ?? 0) * Math.PI / 180;
      transformation = Transform.CreateRotation(XYZ.BasisZ, angle);
      transformation.Origin = o["origine"] != null ? Modele.Point(o["origine"]) : XYZ.Zero;
      if (o["fichier"] != null)
      {
        lien = Modele.Lit(Document.Application, Path.Combine(Document.dossierModele, (string)o["fichier"]));
        lien.IsLinked = true;
      }
    }
  }
}
