/*
 * Gives the angle in radians, from 0 to 2π, that turns a family instance's local Y axis onto its
 * owner view's up direction, measured around the view direction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PDV
{
    static class UTILS_Symbols
    {




        static internal double getSymbolRotationOnView(FamilyInstance fi)
        {
            View ParentView = (View)fi.Document.GetElement(fi.OwnerViewId);

            Transform trf = fi.GetTransform();
            XYZ rotationV = trf.BasisY;
            double rotationAngle = rotationV.AngleOnPlaneTo(ParentView.UpDirection, ParentView.ViewDirection);

            return rotationAngle;
        }


    }




}
