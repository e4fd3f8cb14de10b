// Remplaçant de l'API Revit (hôte absent de ces machines) : éléments du modèle (plafonds, liens et leurs types,
// toits, escaliers, emplacement du projet).
// Clés du modèle JSON : RevitLinkType "delimitePieces" ; FootPrintRoof "contour", "hauteur", "epaisseur" ;
// Stairs "niveau" (bas), "niveauHaut" ; StairsRun "escalier", "chemin": [[x, y, z], ...] (la ligne de foulée, du
// bas vers le haut), "largeur" ; ProjectLocation "angle" (nord réel, degrés).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Hôte horizontal (plafond, toit) : contour posé à sa hauteur au-dessus de son niveau, avec son épaisseur.</summary>
  public abstract class HostObject : Element
  {
    internal List<CurveLoop> contour = new List<CurveLoop>();
    internal double hauteur, epaisseur;
    internal HostObject(BuiltInCategory categorie, double epaisseur) { categorieId = new ElementId(categorie); this.epaisseur = epaisseur; }
    double Bas { get { var n = Document.GetElement(niveauId) as Level; return (n == null ? 0 : n.Elevation) + hauteur; } }
    internal override GeometryElement Geometrie(Options options) { return new GeometryElement(new[] { new Solid(contour, Bas, Bas + epaisseur) }); }
    public override BoundingBoxXYZ get_BoundingBox(View vue)
    {
      var b = BoundingBoxXYZ.De(contour.SelectMany(c => c.Sommets()));
      return new BoundingBoxXYZ { Min = new XYZ(b.Min.X, b.Min.Y, Bas), Max = new XYZ(b.Max.X, b.Max.Y, Bas + epaisseur) };
    }
    internal override void Lit(JObject o)
    {
      contour = Modele.Boucles(o["contour"]);
      hauteur = (double?)o["hauteur"] ?? 0;
      epaisseur = (double?)o["epaisseur"] ?? epaisseur;
    }
  }

  public class Ceiling : HostObject
  {
    internal Ceiling() : base(BuiltInCategory.OST_Ceilings, 0.1) { }
    internal override IEnumerable<Parameter> ParametresCalcules()
    {
      yield return Calcule(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM, "Hauteur par rapport au niveau", StorageType.Double, () => hauteur, v => hauteur = (double)v);
    }
  }

  /// <summary>Type d'un lien : ses murs délimitent-ils les pièces de l'hôte ?</summary>
  public class RevitLinkType : ElementType
  {
    internal bool delimitePieces;
    internal RevitLinkType() { categorieId = new ElementId(BuiltInCategory.OST_RvtLinks); }
    internal override IEnumerable<Parameter> ParametresCalcules()
    {
      yield return Calcule(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING, "Délimitation de pièce", StorageType.Integer, () => delimitePieces ? 1 : 0, v => delimitePieces = (int)v != 0);
    }
    internal override void Lit(JObject o) { base.Lit(o); delimitePieces = (bool?)o["delimitePieces"] ?? false; }
  }

  /// <summary>Occurrence d'un modèle lié, lu depuis son propre fichier et placé par sa transformation.</summary>
  public class RevitLinkInstance : Element
  {
    internal Document lien;
    internal Transform transformation = Transform.Identity;
    internal RevitLinkInstance() { categorieId = new ElementId(BuiltInCategory.OST_RvtLinks); }
    /// <summary>Les murs du lien délimitent les pièces de l'hôte si son type le dit.</summary>
    internal bool Delimitant { get { var t = Document.GetElement(typeId) as RevitLinkType; return t != null && t.delimitePieces; } }
    public Document GetLinkDocument() { return lien; }
    public Transform GetTotalTransform() { return transformation; }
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

  public abstract class RoofBase : HostObject
  {
    internal RoofBase() : base(BuiltInCategory.OST_Roofs, 1) { }
  }

  /// <summary>Toit par tracé.</summary>
  public class FootPrintRoof : RoofBase { }

  /// <summary>Emplacement du projet : l'angle du nord du projet vers le nord réel.</summary>
  public class ProjectLocation : Element
  {
    internal double angle;
    public ProjectPosition GetProjectPosition(XYZ point) { return new ProjectPosition(angle); }
    public ProjectPosition get_ProjectPosition(XYZ point) { return GetProjectPosition(point); }
    internal override void Lit(JObject o) { angle = ((double?)o["angle"] ?? 0) * Math.PI / 180; }
  }

  public class ProjectPosition
  {
    internal ProjectPosition(double angle) { Angle = angle; }
    public double Angle { get; private set; }
  }

  public partial class Document
  {
    /// <summary>L'emplacement rangé dans le modèle ; sans lui, celui d'un projet ni tourné ni déplacé.</summary>
    public ProjectLocation ActiveProjectLocation { get { return elements.Values.OfType<ProjectLocation>().FirstOrDefault() ?? new ProjectLocation(); } }
  }
}

namespace Autodesk.Revit.DB.Architecture
{
  /// <summary>Escalier entre son niveau de base et son niveau haut ; ses volées sont des éléments à part.</summary>
  public class Stairs : Element
  {
    internal ElementId niveauHautId = ElementId.InvalidElementId;
    internal Stairs() { categorieId = new ElementId(BuiltInCategory.OST_Stairs); }
    public ICollection<ElementId> GetStairsRuns() { return Document.elements.Values.OfType<StairsRun>().Where(v => v.escalierId == Id).Select(v => v.Id).ToList(); }
    internal override IEnumerable<Parameter> ParametresCalcules()
    {
      yield return Calcule(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM, "Contrainte inférieure", StorageType.ElementId, () => niveauId, v => niveauId = (ElementId)v);
      yield return Calcule(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM, "Contrainte supérieure", StorageType.ElementId, () => niveauHautId, v => niveauHautId = (ElementId)v);
    }
    public override BoundingBoxXYZ get_BoundingBox(View vue)
    {
      return BoundingBoxXYZ.De(Document.elements.Values.OfType<StairsRun>().Where(v => v.escalierId == Id).SelectMany(v => v.get_BoundingBox(vue) == null ? new XYZ[0] : new[] { v.get_BoundingBox(vue).Min, v.get_BoundingBox(vue).Max }));
    }
    internal override void Lit(JObject o) { niveauHautId = Modele.Id(o["niveauHaut"]); }
  }

  /// <summary>Volée d'escalier : sa ligne de foulée, du départ à l'arrivée, et sa largeur.</summary>
  public class StairsRun : Element
  {
    internal ElementId escalierId = ElementId.InvalidElementId;
    internal List<XYZ> chemin = new List<XYZ>();
    internal double largeur = 3;
    internal StairsRun() { categorieId = new ElementId(BuiltInCategory.OST_StairsRuns); }
    /// <summary>La ligne de foulée : une boucle ouverte de segments, qui monte du départ à l'arrivée.</summary>
    public CurveLoop GetStairsPath()
    {
      var boucle = new CurveLoop();
      for (int i = 0; i + 1 < chemin.Count; i++) boucle.Append(Line.CreateBound(chemin[i], chemin[i + 1]));
      return boucle;
    }
    public override BoundingBoxXYZ get_BoundingBox(View vue)
    {
      if (chemin.Count == 0) return null;
      var b = BoundingBoxXYZ.De(chemin);
      var demi = new XYZ(largeur / 2, largeur / 2, 0);
      return new BoundingBoxXYZ { Min = b.Min - demi, Max = b.Max + demi };
    }
    internal override bool DependDe(ElementId id) { return base.DependDe(id) || escalierId == id; }
    internal override void Lit(JObject o)
    {
      escalierId = Modele.Id(o["escalier"]);
      chemin = (o["chemin"] ?? new JArray()).Select(Modele.Point).ToList();
      largeur = (double?)o["largeur"] ?? largeur;
    }
  }
}
