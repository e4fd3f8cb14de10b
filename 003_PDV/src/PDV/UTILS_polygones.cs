using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UTILS;
using System.Windows.Forms;
using System.Security.Cryptography;
using NetTopologySuite.IO;
using NetTopologySuite.Geometries;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Operation.Union;
using Autodesk.Revit.UI.Selection;

namespace PDV
{
    static class UTILS_polygones
    {




        /// <summary>
        /// Méthode alternative de calcul du barycentre, avec l'algorithme du lacet détourné.
        /// </summary>
        /// <param name="listePoints"></param>
        /// <returns></returns>
        internal static XYZ CalculeBarycentrePolygone(List<XYZ> listePoints)
        {
            double xProv = 0, yProv = 0, airesigne = 0;
            XYZ P0 = new XYZ();
            XYZ P1 = new XYZ();
            bool fini = false;
            int i = 0;


            while (!fini)
            {
                P0 = listePoints[i];
                if (i == listePoints.Count - 1)
                {
                    i = 0;
                    fini = true;
                }
                else { i++; }
                P1 = listePoints[i];

                xProv += (P0.X + P1.X) * (P1.X * P0.Y - P0.X * P1.Y);
                yProv += (P0.Y + P1.Y) * (P1.X * P0.Y - P0.X * P1.Y);
                airesigne += (P1.X * P0.Y - P0.X * P1.Y);
            }

            airesigne = airesigne / 2;


            xProv = xProv / (airesigne * 6);
            yProv = yProv / (airesigne * 6);

            // Z is taken from the first vertex, because the centroid is only computed in plan.
            return new XYZ(xProv, yProv, listePoints[0].Z);
        }





        /// <summary>
        /// Fonction qui tourne une vue autour d'un point, avec vérification de la position des cropBox. Elle ne fonctionne pas avec les vues 3D pour éviter les erreurs.
        /// </summary>
        /// <param name="uidoc"></param>
        /// <param name="idViewPlan"></param>
        /// <param name="angleChoisi"></param>
        /// <param name="afficheMessage"></param>
        /// <returns></returns>
        internal static bool TourneVue(Autodesk.Revit.UI.UIDocument uidoc, ElementId idViewPlan, double angleChoisi, bool afficheMessage)
        {
            string maVerif = "Vérification TourneVue";

            ViewPlan activeView = UTILS.GLOBAL.docSource.GetElement(idViewPlan) as ViewPlan;


            /*Récupère le contour du plan ou de la vue*/
            CurveLoop cl = new CurveLoop();
            IList<CurveLoop> clList = (UTILS.GLOBAL.docSource.GetElement(idViewPlan) as ViewPlan).GetCropRegionShapeManager().GetCropShape();
            if (clList != null)
            {
                cl = (clList)[0];
            }
            else
            {
                return false;
            }




            /*Récupère les cropbox*/
            ElementId id0 = activeView.GetTypeId();
            // The crop box is found as the non-type element sharing the view's type id and name
            // but with a different id. When none is found, the view cannot be turned and false is
            // returned.
            var CropBoxes = new FilteredElementCollector(UTILS.GLOBAL.docSource)
            .WherePasses(new ElementIsElementTypeFilter(true))
            .Where(x => x.GetTypeId() == id0 && x.Name == activeView.Name && x.Id != activeView.Id);




            Element elemCropBox = null;

            if (CropBoxes.Count() > 0)
            {
                elemCropBox = CropBoxes.First();
            }
            else
            {
                return false;
            }
            maVerif += "\r\n id de la cropBox de la vue " + elemCropBox.Id?.ToString();




            /*Calcule le barycentre de la vue*/
            List<XYZ> contourPlan = new List<XYZ>();
            foreach (var item in cl)
            {
                contourPlan.Add(item.GetEndPoint(0));
                maVerif += "\r\n\t Un côté de sommet de départ " + item.GetEndPoint(0)?.ToString();
            }

            XYZ moyenne = CalculeBarycentrePolygone(contourPlan);

            /*Tourne la vue*/
            using (Transaction t = new Transaction(uidoc.Document, "Tourner la vue"))
            {
                t.Start();

                /*Empêche l'envoi d'un avertissement ennuyeux*/
                FailureHandlingOptions failOptions = t.GetFailureHandlingOptions();
                // Off-axis warnings raised by the rotation are dropped so that no dialog
                // interrupts the command.
                failOptions.SetFailuresPreprocessor(new OffAxisWarningSwallower());
                t.SetFailureHandlingOptions(failOptions);

                /*Prend en compte le Cropbox*/
                ViewPlan vueACrop = (UTILS.GLOBAL.docSource.GetElement(idViewPlan) as ViewPlan);
                using (SubTransaction st = new SubTransaction(uidoc.Document))
                {
                    st.Start();
                    // The crop has to be active and visible before the crop box element can be
                    // rotated.
                    vueACrop.CropBoxVisible = true;
                    vueACrop.CropBoxActive = true;
                    st.Commit();
                }


                /*Tourne la cropBox*/
                ElementTransformUtils.RotateElement(UTILS.GLOBAL.docSource, elemCropBox.Id, Line.CreateUnbound(moyenne, XYZ.BasisZ), angleChoisi);

                ViewCropRegionShapeManager manager = activeView.GetCropRegionShapeManager();
                if (manager.CanHaveShape)
                {
                    // The crop shape captured before the rotation is written back to the view
                    // afterwards.
                    manager.SetCropShape(cl);

                }
                else
                {
                    TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], GLOBAL.Langue["W_NoCrop"][GLOBAL.Language]);
                }

                t.Commit();
            }


            if (afficheMessage)
            {
                GestionnaireStreamWriter.EcritStreamWriter(ref maVerif);
            }

            return true;
        }



    }



}
