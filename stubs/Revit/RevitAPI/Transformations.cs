// Remplaçant de l'API Revit (hôte absent de ces machines) : copier des éléments d'une vue à une autre, tourner un élément.
// Une copie reprend l'élément (paramètres et stockage compris) dans la vue de destination, déplacé par la
// transformation ; une région remplie y retrouve ses lignes de contour. Les références d'une cote copiée restent
// celles de l'original.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class CopyPasteOptions
  {
    public CopyPasteOptions() { }
  }

  public static class ElementTransformUtils
  {
    /// <summary>Copie des éléments propres à la vue source dans la vue de destination ; rend les identifiants des copies.</summary>
    public static ICollection<ElementId> CopyElements(View source, ICollection<ElementId> ids, View destination, Transform transformation, CopyPasteOptions options)
    {
      var doc = destination.Document;
      doc.VerifieModifiable();
      var elements = ids.Select(id => source.Document.GetElement(id)).ToList();
      if (elements.Any(e => e == null || e.vueProprietaireId != source.Id))
        throw new Exceptions.ArgumentException("Seuls des éléments propres à la vue source se copient d'une vue à l'autre.");
      var copies = new List<ElementId>();
      foreach (var e in elements)
      {
        var copie = e.Clone();
        copie.vueProprietaireId = destination.Id;
        copie.Transforme(transformation ?? Transform.Identity);
        doc.Cree(copie);
        if (copie is FilledRegion) ((FilledRegion)copie).CreeContour();
        copies.Add(copie.Id);
      }
      return copies;
    }

    /// <summary>Tourne l'élément autour de l'axe : son emplacement (point, courbe, zone de cadrage), sinon ce qu'il dessine.</summary>
    public static void RotateElement(Document doc, ElementId id, Line axe, double angle)
    {
      doc.VerifieModifiable();
      var e = doc.GetElement(id);
      if (e == null) throw new Exceptions.ArgumentException("L'élément " + id + " n'existe pas dans le document.");
      var emplacement = e.Location;
      if (emplacement != null) { emplacement.Rotate(axe, angle); return; }
      e.Modifie();
      e.Transforme(Transform.CreateRotationAtPoint(axe.Direction, angle, axe.Origin));
    }
  }
}
