/*
 * Finds the template sheet and aligns views placed on sheets with a reference view.
 * getViewSheetToCopy picks the sheet whose number matches the configured template number.
 * applyCropFromView copies the reference view's template and viewport orientation, or, when there
 * is no template, copies its crop box, scale and crop shape and rotates to match. It uses
 * getRotationfromView to measure each view's angle. All changes need a transaction already open,
 * and RecuperateurPresentation.viewportReperage must be set first.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;
namespace UTILS 
{
    internal static class UTILS_modele_PDV
    {

        /// <summary>
        /// Returns the first sheet whose number equals MesDonnees.numberFeuilleType exactly, or
        /// null when no sheet matches or the document has no sheets.
        /// </summary>
        internal static ViewSheet getViewSheetToCopy(Document documenthote)
        {
            var collector = new FilteredElementCollector(documenthote).OfClass(typeof(ViewSheet));

            if (collector.Count() > 0)
            {
                foreach (Element e in collector)
                {
                    if (((ViewSheet)(e)).SheetNumber == MesDonnees.numberFeuilleType)
                    {
                        return e as ViewSheet;
                    }
                }
            }
            return null;
        }

        internal static bool applyCropFromView(Document doc, Viewport viewPortToCrop, ViewSheet vs)
        {
            View viewtoCrop = ((View)doc.GetElement(viewPortToCrop.ViewId));
            //Recuperation des donnees de hauteur de coupe du la vue de reference
            Transaction t1 = new Transaction(doc);

            Viewport vpt1 = RecuperateurPresentation.viewportReperage;
            //Si la custom template est valide
            if (((View)doc.GetElement(vpt1.ViewId)).get_Parameter(BuiltInParameter.VIEW_TEMPLATE).AsValueString() != "-1" && ((View)doc.GetElement(vpt1.ViewId)).get_Parameter(BuiltInParameter.VIEW_TEMPLATE).AsValueString() != "None" && ((View)doc.GetElement(vpt1.ViewId)).get_Parameter(BuiltInParameter.VIEW_TEMPLATE).AsValueString() != "Aucun(e)")
            {
                // With a template, only the template id and the sheet orientation are copied, and
                // the crop-and-rotate branch is skipped.
                viewtoCrop.get_Parameter(BuiltInParameter.VIEW_TEMPLATE).Set(((View)doc.GetElement(vpt1.ViewId)).get_Parameter(BuiltInParameter.VIEW_TEMPLATE).AsElementId());
                viewPortToCrop.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_ORIENTATION_ON_SHEET).Set(((Viewport)doc.GetElement(vpt1.Id)).get_Parameter(BuiltInParameter.VIEWPORT_ATTR_ORIENTATION_ON_SHEET).AsInteger());
                GestionnaireStreamWriter.EcritStreamWriter("Application de cropbox, ID: " + ((View)doc.GetElement(vpt1.ViewId)).get_Parameter(BuiltInParameter.VIEW_TEMPLATE).AsValueString());
            }
            else
            {

                var vectorAlignTypes = ((Element)viewtoCrop).GetTypeId();

                // Picks the first non-type element that shares the view's type id and name but has
                // a different id. First throws when there is none, so this branch needs such an
                // element to exist.
                Element myType1 =
                               new FilteredElementCollector(doc)
                               .WherePasses(new ElementIsElementTypeFilter(true))
                               .Where(x => x.GetTypeId() == vectorAlignTypes && x.Name == viewtoCrop.Name && x.Id != viewtoCrop.Id)
                               .First();
                //Reglage de la box a l'identique de la viewport sur le calque de reperage
                View vRepere = ((View)doc.GetElement(RecuperateurPresentation.viewportReperage.ViewId));
                viewtoCrop.CropBoxActive = true;
                viewtoCrop.CropBoxVisible = true;
                viewtoCrop.CropBox = vRepere.CropBox;
                viewtoCrop.Scale = vRepere.Scale;
                //Décalage de la viewport
                ViewCropRegionShapeManager vcrm = viewtoCrop.GetCropRegionShapeManager();
                // Only the first loop of the reference crop shape is kept, and it is applied after
                // the rotation below.
                CurveLoop cloop = ((View)doc.GetElement(vpt1.ViewId)).GetCropRegionShapeManager().GetCropShape().First<CurveLoop>();

                double rotationAngle = 0;
                double rotationAngle2 = 0;
                getRotationfromView(doc, vRepere, vs.UpDirection, out rotationAngle);
                getRotationfromView(doc, viewtoCrop, vs.UpDirection, out rotationAngle2);

                // The correction is the reference angle minus the target's. For example, 1.2 rad
                // against 0.4 rad gives 0.8, and the element is then turned by −0.8 about a
                // vertical line through the crop box origin.
                rotationAngle = rotationAngle - rotationAngle2;

                ElementTransformUtils.RotateElement(doc,
                       myType1.Id,
                       Line.CreateUnbound(viewtoCrop.CropBox.Transform.Origin, XYZ.BasisZ),
                        rotationAngle * -1);

                vcrm.SetCropShape(cloop);

                GestionnaireStreamWriter.EcritStreamWriter("Application de contour");
            }



            return true;
        }

        /// <summary>
        /// Computes a view's angle as the sum of three parts. The first is the angle around Z from
        /// its UpDirection to referencePoint, used as a direction. The second is the negated
        /// project-to-true-north angle of the project position. The third is a quarter turn taken
        /// from the sheet orientation of the viewport showing the view. With projectNorth true, the
        /// north part is dropped. The breakdown is written to the log, and the method always
        /// returns true.
        /// </summary>
        internal static bool getRotationfromView(Document doc, View viewtoAnalyse, XYZ referencePoint, out double rotation, bool projectNorth = false)
        {
                        string msg = "";
            XYZ rightOrientation = ((View)doc.GetElement(viewtoAnalyse.Id)).UpDirection;
            double angle = rightOrientation.AngleOnPlaneTo(referencePoint, XYZ.BasisZ);
            double rotatedNorth = doc.ActiveProjectLocation.GetProjectPosition(((View)doc.GetElement(viewtoAnalyse.Id)).UpDirection).Angle * -1;



            double perspectiveAngle = 0.0;
            // The orientation belongs to the viewport that places the view on a sheet; a view on
            // no sheet has none.
            Viewport viewportAnalyse = new FilteredElementCollector(doc).OfClass(typeof(Viewport)).Cast<Viewport>().FirstOrDefault(vp => vp.ViewId == viewtoAnalyse.Id);

            // Orientation 0 keeps 0, 2 gives +π/2 and 1 gives −π/2; any other value, or no
            // viewport, leaves 0.
            switch (viewportAnalyse == null ? 0 : viewportAnalyse.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_ORIENTATION_ON_SHEET).AsInteger())
            {
                case 0:
                    perspectiveAngle = 0.0;

                    break;
                case 2:
                    perspectiveAngle = Math.PI / 2;

                    break;
                case 1:
                    perspectiveAngle = -(Math.PI / 2);

                    break;

            }



            rotation = 0.0;
            msg += "Vue en cours: : " + viewtoAnalyse.Name;
            msg += "\r\n -UpView to Basis Y : " + UnitUtils.ConvertFromInternalUnits(rightOrientation.AngleOnPlaneTo(XYZ.BasisY, XYZ.BasisZ), DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -UpView to zero : " + UnitUtils.ConvertFromInternalUnits(rightOrientation.AngleOnPlaneTo(XYZ.Zero, XYZ.BasisZ), DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -UpView to referencepoint : " + UnitUtils.ConvertFromInternalUnits(rightOrientation.AngleOnPlaneTo(referencePoint, XYZ.BasisZ), DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -UpView to Basis Y : " + UnitUtils.ConvertFromInternalUnits(rightOrientation.AngleOnPlaneTo(XYZ.BasisY, XYZ.BasisZ), DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -ProjectNorthtoTrueNorth : " + UnitUtils.ConvertFromInternalUnits(rotatedNorth, DisplayUnitType.DUT_DECIMAL_DEGREES);
            msg += "\r\n -Rotation on sheet:" + UnitUtils.ConvertFromInternalUnits(perspectiveAngle, DisplayUnitType.DUT_DECIMAL_DEGREES);

            // Example: an angle of π/2, a north term of 0 and orientation 1 (−π/2) give a rotation
            // of 0.
            rotation += rotatedNorth + angle + perspectiveAngle;
            if (projectNorth)
            {
                rotation = angle + perspectiveAngle;
            }

            GestionnaireStreamWriter.EcritStreamWriter(msg);
            return true;
        }
    }


}
