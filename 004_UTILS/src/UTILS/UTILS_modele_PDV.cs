/*
 * Helpers for building sheets from a template. One finds the template sheet by its configured
 * number, one aligns a view's crop with the reference view of
 * RecuperateurPresentation.viewportReperage, and one measures a view's rotation against a
 * direction. The crop method calls the rotation method for the reference view and for the target,
 * then rotates the target's crop element by the difference. Edits happen directly on the document,
 * so a transaction must already be open.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.CodeDom;
using System.Linq;


namespace UTILS
{
    static class UTILS_modele_PDV
    {

        /// <summary>
        /// Scans every sheet and returns the first whose number equals
        /// MesDonnees.numberFeuilleType. It returns null when none matches, so callers must check
        /// for null.
        /// </summary>
        internal static ViewSheet getViewSheetToCopy(Document documenthote)
        {

            FilteredElementCollector sheetCollector = new FilteredElementCollector(documenthote).OfClass(typeof(ViewSheet));
            if (sheetCollector.Count() > 0)
            {
                foreach (Element e in sheetCollector)
                {

                    if ( (e as ViewSheet).SheetNumber == MesDonnees.numberFeuilleType)
                    {
                        return e as ViewSheet;
                    }
                }
    

            }
            return null;
        }


        internal static bool applyCropFromView(
        Document doc,
        Viewport viewPortToCrop,
        ViewSheet vs
    )
        {
            View viewtoCrop = doc.GetElement(viewPortToCrop.ViewId) as View;
            Transaction t = new Transaction(doc);
            Viewport viewport = RecuperateurPresentation.viewportReperage;


            // The reference view's callout parameter text "-1", "None" or "Aucun(e)" counts as no
            // reference. Any other value means the reference view points to another view, so that
            // reference and the reference viewport's detail number are copied onto the target
            // instead of reshaping its crop.
            if (
    (doc.GetElement(viewport.ViewId) as View).get_Parameter(BuiltInParameter.VIEW_REFERENCE_CALLOUT).AsValueString() != "-1" &&
    (doc.GetElement(viewport.ViewId) as View).get_Parameter(BuiltInParameter.VIEW_REFERENCE_CALLOUT).AsValueString() != "None" &&
    (doc.GetElement(viewport.ViewId) as View).get_Parameter(BuiltInParameter.VIEW_REFERENCE_CALLOUT).AsValueString() != "Aucun(e)"
)
            {
                viewtoCrop.get_Parameter(BuiltInParameter.VIEW_REFERENCE_CALLOUT)
                    .Set((doc.GetElement(viewport.ViewId) as View)
                    .get_Parameter(BuiltInParameter.VIEW_REFERENCE_CALLOUT).AsElementId());

                viewPortToCrop.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER)
                    .Set((doc.GetElement(viewport.Id) as Viewport)
                    .get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsInteger());

                GestionnaireStreamWriter.EcritStreamWriter("Application de cropbox, ID: " + (doc.GetElement(viewport.ViewId) as View).get_Parameter(BuiltInParameter.VIEW_REFERENCE_CALLOUT).AsValueString());
            }
            else
            {
                ElementId typeId = viewtoCrop.GetTypeId();
                // Picks the non-type element that shares the view's type and name but has a
                // different id; this element is the one rotated below. First throws if no such
                // element exists.
                Element crop = new FilteredElementCollector(doc)
                    .WherePasses(new ElementIsElementTypeFilter(true))
                    .Where(x => x.GetTypeId() == typeId && x.Name == viewtoCrop.Name && x.Id != viewtoCrop.Id)
                    .First();

                View viewtoUseRegion = doc.GetElement(RecuperateurPresentation.viewportReperage.ViewId) as View;
                // Turns the crop on and copies the box and scale from the reference view, so the
                // target covers the same extent at the same scale before its shape is replaced.
                viewtoCrop.CropBoxActive = true;
                viewtoCrop.CropBoxVisible = true;
                viewtoCrop.CropBox = viewtoUseRegion.CropBox;
                viewtoCrop.Scale = viewtoUseRegion.Scale;

                ViewCropRegionShapeManager viewRegionToCrop = viewtoCrop.GetCropRegionShapeManager();

                // Only the first loop of the reference crop shape is used.
                CurveLoop regionToApply = ((doc.GetElement(viewport.ViewId) as View)
                    .GetCropRegionShapeManager().GetCropShape().First());

                double rotationSource = 0;
                double rotationTarget = 0;

                getRotationfromView(doc, viewtoUseRegion, vs.UpDirection, out rotationSource);
                getRotationfromView(doc, viewtoCrop, vs.UpDirection, out rotationTarget);

                // Example: a reference rotation of π/2 and a target rotation of 0 leave π/2, so
                // the crop element turns by -π/2 about a vertical axis through the target crop box
                // origin.
                rotationSource -= rotationTarget;

                ElementTransformUtils.RotateElement(doc, crop.Id, Line.CreateUnbound(viewtoCrop.CropBox.Transform.Origin, XYZ.BasisZ), -rotationSource);

                // The shape is set last, after the box, scale and rotation are in place.
                viewRegionToCrop.SetCropShape(regionToApply);

                GestionnaireStreamWriter.EcritStreamWriter("Application de contour");
            }

            return true;

        }


        /// <summary>
        /// Adds three angles in radians: the turn from the view's up direction to the given
        /// direction around Z, the negated project-to-true-north angle of the active project
        /// location, and the viewport's orientation on its sheet. With projectNorth set, the north
        /// term is dropped. Example: a view term of π/2, a north angle of 0.5 (term -0.5) and
        /// orientation 2 (π/2) give π - 0.5, about 2.64, or π with projectNorth. The method always
        /// returns true; the answer comes back through rotation.
        /// </summary>
        internal static bool getRotationfromView(Document doc, View viewtoAnalyse, XYZ referencePoint, out double rotation, bool projectNorth = false)
        {
            string msg = "";
            XYZ upView = (doc.GetElement(viewtoAnalyse.Id) as View).UpDirection;
            double rotationView = upView.AngleOnPlaneTo(referencePoint, XYZ.BasisZ);
            double projectNorthtoTrueNorth = (doc.ActiveProjectLocation.get_ProjectPosition(
                (doc.GetElement(viewtoAnalyse.Id) as View).UpDirection).Angle) * -1;
            double rotationOnSheet = 0.0;
            // The orientation is read on the viewport that places the view on a sheet; a view on
            // no sheet has none.
            Viewport viewportAnalyse = new FilteredElementCollector(doc).OfClass(typeof(Viewport)).Cast<Viewport>().FirstOrDefault(vp => vp.ViewId == viewtoAnalyse.Id);

            // Orientation value 2 gives +π/2 and 1 gives -π/2; 0, any other value or a missing
            // viewport leave 0.
            switch (viewportAnalyse == null ? 0 : viewportAnalyse.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_ORIENTATION_ON_SHEET).AsInteger())
            {
                case 0:
                    rotationOnSheet = 0.0;
                    break;

                case 2:
                    rotationOnSheet =  (Math.PI / 2); // RD              
                    break;

                case 1:
                    rotationOnSheet = -(Math.PI / 2);  // LD
                    break;
            }

            rotation = 0;
            msg += "Vue en cours: : " + viewtoAnalyse.Name;
            msg += "\r\n -UpView to Basis Y : " + UnitUtils.ConvertFromInternalUnits(upView.AngleOnPlaneTo(XYZ.BasisY, XYZ.BasisZ), DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -UpView to zero : " + UnitUtils.ConvertFromInternalUnits(upView.AngleOnPlaneTo(XYZ.Zero, XYZ.BasisZ), DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -UpView to referencepoint : " + UnitUtils.ConvertFromInternalUnits(upView.AngleOnPlaneTo(referencePoint, XYZ.BasisZ), DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -UpView to Basis Y : " + UnitUtils.ConvertFromInternalUnits(upView.AngleOnPlaneTo(XYZ.BasisY, XYZ.BasisZ), DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -ProjectNorthtoTrueNorth : " + UnitUtils.ConvertFromInternalUnits(projectNorthtoTrueNorth, DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -Rotation on sheet:" + UnitUtils.ConvertFromInternalUnits(rotationOnSheet, DisplayUnitType.DUT_DECIMAL_DEGREES);
            rotation += (projectNorthtoTrueNorth+rotationView+rotationOnSheet);
            if (projectNorth)
            {
                rotation = rotationView+rotationOnSheet;
            }
            GestionnaireStreamWriter.EcritStreamWriter(msg);
            return true;
        }


    }
}
