using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace RalmeRen
{
    /// <summary>
    /// Finds the sketch lines that bound filled regions, so their line style can be changed.
    /// </summary>
    class sketchBoundaryUtil
    {
        private Document doc;

        public sketchBoundaryUtil(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// A region's boundary lines are deleted along with it, so deleting the regions in a
        /// transaction that is rolled back at once names them without changing the model. It must
        /// run while no other transaction is open.
        /// </summary>
        internal List<CurveElement> ListBoundaryCorners(List<FilledRegion> regions)
        {
            List<ElementId> supprimes = new List<ElementId>();
            using (Transaction t = new Transaction(doc, "Recherche des contours"))
            {
                t.Start();
                foreach (FilledRegion fr in regions) supprimes.AddRange(doc.Delete(fr.Id));
                t.RollBack();
            }
            return supprimes.Select(id => doc.GetElement(id)).OfType<CurveElement>().ToList();
        }
    }
}
