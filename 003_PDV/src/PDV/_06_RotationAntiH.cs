/*
 * Revit command that turns plan views counter-clockwise: either the active plan view, or every
 * plan viewport placed on the active sheet. Execute checks the connection state, resets and
 * initialises the shared static data, then calls Rotateur.rotateView with senshoraire false.
 * rotateView gathers the views, derives one angle from the first view's crop contour through
 * DetermineAngleRotationVue and CalculeDirectionsContour, and applies it to each view with
 * UTILS_polygones.TourneVue. On a sheet, during the first view's pass, it also re-orients a family
 * instance on the sheet matching DATA_Interface.rdvPlanFs. The angle search groups contour edges
 * by direction, folds them into 0..π, drops short directions and picks from what remains in
 * ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

using RalneFen_Environnement;
using UTILS;


namespace PDV
{
    /// <summary>
    /// Manual mode: the command opens its own transactions, in rotateView and in TourneVue.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class _06_RotationAntiH : IExternalCommand
    {
        /*Outil simple permettant de tourner une vue en appliquant le processus inverse utilisé pour la tourner dans le sens horaire*/
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            UIApplication uiapp = commandData.Application;
            Document doc = commandData.Application.ActiveUIDocument.Document;

            // Without a connection the command stops as Cancelled before any static data is
            // touched.
            if (!GLOBALDATA.SI.Connected)
            {
                TaskDialog.Show("Atelier Nordique", "Veuillez vous connectez pour pouvoir utiliser le plugin");
                return Result.Cancelled;
            }

            // Static data is flushed first so that the language load, Init and
            // RecuperateurPresentation.init below start from reset state. Init returning false
            // ends the command as Failed.
            UTILS.INIT_Master.flushStatic();
            UTILS.GLOBAL.chargeLangue(doc);
            if (!UTILS.INIT_Master.Init(doc, uidoc, uiapp))
            {
                return Result.Failed;
            }

            UTILS.RecuperateurPresentation.init(uiapp, uidoc, doc);
            Rotateur COAH = new Rotateur(uidoc, uiapp, doc);


            // An exception thrown during the rotation ends the command as Failed with its message,
            // which Revit shows; an explicit false return from rotateView also gives Failed.
            try
            {
                if (!COAH.rotateView(false))
                {
                    return Result.Failed;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }

            return Result.Succeeded;

        }
    }

    /// <summary>
    /// Holds the Revit handles for one run. angleEnCours is set while processing the first view and
    /// reused for every later one, and monMessage accumulates log text.
    /// </summary>
    class Rotateur
    {
        Autodesk.Revit.UI.UIDocument uidoc;
        Autodesk.Revit.DB.Document doc;
        Autodesk.Revit.UI.UIApplication uiapp;

        private string monMessage = "Vérification de TourneVueDansFeuille.";
        private double angleEnCours = 0;

        internal Rotateur(Autodesk.Revit.UI.UIDocument uDoc, Autodesk.Revit.UI.UIApplication uapp, Autodesk.Revit.DB.Document pdoc)
        {
            uidoc = uDoc;
            uiapp = uapp;
            doc = pdoc;
        }


        ///<summary>Méthode renvoyant vrai ou faux selon si la rotation de la feuille réussie</summary>
        internal bool rotateView(bool senshoraire)
        {
            // The log writer, data savers and presentation data are reset on each call, before any
            // view is read.
            GestionnaireStreamWriter.InitialiseStreamWriter(uidoc, "");
            DATA_savers.init(doc);
            RecuperateurPresentation.reset();

            bool isAPlan = false;
            // A sheet sets isAPlan false and a floor, ceiling, area or engineering plan sets it
            // true; any other active view returns false without a message.
            if (uidoc.ActiveView.ViewType == ViewType.DrawingSheet)
            {
                isAPlan = false;
            }
            else if (uidoc.ActiveView.ViewType == ViewType.AreaPlan || uidoc.ActiveView.ViewType == ViewType.CeilingPlan || uidoc.ActiveView.ViewType == ViewType.EngineeringPlan ||  uidoc.ActiveView.ViewType == ViewType.FloorPlan)
            {
                isAPlan = true;
            }
            else
            {
                return false;
            }

            /*Récupère les vues plan de chambre qui sont sur la feuille active*/
            List<Autodesk.Revit.DB.View> listeViews = new List<Autodesk.Revit.DB.View>();
            List<Autodesk.Revit.DB.Viewport> listeVP = new List<Autodesk.Revit.DB.Viewport>();

            if (!isAPlan)
            {
                // RecupereModele fills ListPlans with the sheet's plan viewports. listeViews and
                // listeVP are filled in the same order, so index countListeViewPorts matches a
                // view with its viewport.
                RecuperateurPresentation.RecupereModele((Autodesk.Revit.DB.ViewSheet)uidoc.ActiveView);
                if (RecuperateurPresentation.ListPlans.Count() > 0)
                {
                    foreach (Viewport vp in RecuperateurPresentation.ListPlans)
                    {
                        listeViews.Add((Autodesk.Revit.DB.View)doc.GetElement(vp.ViewId));
                        listeVP.Add(vp);
                    }
                }
            }
            else
            {
                listeViews.Add(uidoc.ActiveView);
            }

            string nomsViewsSelectionnees = uidoc.ActiveView.Name;

            // A sheet without plan viewports shows a warning and returns false.
            if (listeViews.Count < 1)
            {
                TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], GLOBAL.Langue["W_NoViewRot"][GLOBAL.Language]);
                return false;
            }
            ElementId idSheet = uidoc.ActiveView.Id;
            monMessage += "\r\n Feuille active : " + nomsViewsSelectionnees + " de type " + uidoc.ActiveView.GetType().ToString() + " et dont l'id est " + idSheet.IntegerValue.ToString();


            /*Récupère les informations de la première vue*/
            ElementId planId = new ElementId(-1);
            XYZ ptRotation = new XYZ();
            Autodesk.Revit.DB.View firstView = listeViews.First();
            planId = (firstView).Id;

            if (!isAPlan)
            {
                // On a sheet the point is the centre of the first view's crop box; for a plan it
                // is replaced below by the crop contour's barycentre.
                ptRotation = (firstView.CropBox.Min + firstView.CropBox.Max) / 2;
                monMessage += string.Format("\r\n Point d'insertion déterminé {0}", ptRotation);
            }
            // Only the first loop of the first view's crop shape is used, and the view must be a
            // ViewPlan. This contour drives the angle for all views.
            CurveLoop contour = (uidoc.Document.GetElement(planId) as Autodesk.Revit.DB.ViewPlan).GetCropRegionShapeManager().GetCropShape()[0];
            monMessage += string.Format("\r\n Contour de la vue récupéré. Premier élément : [{0} ; {1}]", contour.First().GetEndPoint(0), contour.First().GetEndPoint(1));

            if (isAPlan)
            {
                List<XYZ> pts = new List<XYZ>();
                foreach (Autodesk.Revit.DB.Curve cu in contour)
                {
                    pts.Add(cu.GetEndPoint(0));
                }
                // The barycentre uses the start point of each contour curve; for example, a 4 by 2
                // rectangle from the origin gives (2, 1).
                ptRotation = UTILS_polygones.CalculeBarycentrePolygone(pts);
            }

            monMessage += "\r\n Angle de rotation déterminé : " + angleEnCours.ToString();


            /*Tourne les vues*/
            bool premiereVue = true;
            int countListeViewPorts = 0;
            foreach (Autodesk.Revit.DB.View myView in listeViews)
            {
                XYZ ptRotationViewport = new XYZ();


                if (!isAPlan)
                {
                    ptRotationViewport = (listeVP[countListeViewPorts].get_BoundingBox(uidoc.ActiveView).Min + listeVP[countListeViewPorts].get_BoundingBox(uidoc.ActiveView).Max) / 2;
                }

                if (premiereVue)
                {
                    // The angle is computed once, from the first view and its contour, so each
                    // viewport on a sheet turns by the same amount.
                    angleEnCours = DetermineAngleRotationVue(myView, contour, senshoraire);
                }


                planId = myView.Id;

                // Each view is rotated in its own transaction inside TourneVue, before the marker
                // transaction below is opened; a view that cannot be turned stops the rotation.
                if (!UTILS_polygones.TourneVue(GLOBAL.uidoc, planId, angleEnCours, true)) return false;


                double rotationFam = 0;

                // Only during the first view's pass, and only on a sheet, is the rdv instance
                // re-oriented, in a transaction opened on GLOBAL.docSource.
                if (premiereVue && !isAPlan)
                {
                    using (Transaction transac = new Transaction(GLOBAL.docSource, "Rotation RDV"))
                    {

                        transac.Start();
                        /*récupère le rdv du plan*/
                        FamilyInstance aptRDV = null;

                        dataStorer.init(doc);
                        // retrieve reads the data stored on the active sheet. Its retrievedTpl
                        // selects the saver and loads DATA_Interface, whose rdvPlanFs gives the
                        // family and type names to look for.
                        if (dataStorer.retrieve(uidoc.ActiveView))
                        {
                            try
                            {
                                DATA_savers.saverEnCours = DATA_savers.saversList[dataStorer.retrievedTpl];
                                DATA_Interface.init(doc);
                                DATA_Interface.load(dataStorer.retrievedTpl);
                                FamilySymbol temprdvInstance = DATA_Interface.rdvPlanFs;



                                // The first instance in the sheet whose type and family names both
                                // match is taken. When none matches or any step above throws, the
                                // exception is swallowed, aptRDV stays null and no rotation is
                                // applied.
                                aptRDV = new FilteredElementCollector(doc, uidoc.ActiveView.Id)
                            .OfClass(typeof(FamilyInstance))
                            .Cast<FamilyInstance>().Where(fi => fi.Symbol.Name == temprdvInstance.Name && fi.Symbol.FamilyName == temprdvInstance.FamilyName).ToList().First();


                                string coordTourneVue = "";
                                coordTourneVue += "\n\r- " + aptRDV.Symbol.Name;


                            }
                            catch (Exception)
                            {
                            }
                        }
                        //tourne le RDV
                        if (aptRDV != null)
                        {
                            // The point is saved before the two rotations and written back after
                            // them, so the instance ends at its original location with only its
                            // orientation changed.
                            XYZ location = ((aptRDV.Location) as LocationPoint).Point;

                            // rotationFam comes from the view of the first sheet viewport and the
                            // sheet's UpDirection.
                            UTILS.UTILS_modele_PDV.getRotationfromView(doc, doc.GetElement(RecuperateurPresentation.ListPlans.First().ViewId) as View, uidoc.ActiveView.UpDirection, out rotationFam);


                            // Both rotations are about a vertical axis: first by
                            // getSymbolRotationOnView around the instance's transform origin, then
                            // by rotationFam around its location point.
                            ElementTransformUtils.RotateElement(doc, aptRDV.Id, Line.CreateUnbound(aptRDV.GetTotalTransform().Origin, XYZ.BasisZ), UTILS_Symbols.getSymbolRotationOnView(aptRDV));
                            ElementTransformUtils.RotateElement(doc, aptRDV.Id, Line.CreateUnbound((aptRDV.Location as LocationPoint).Point, XYZ.BasisZ), rotationFam);


                            (aptRDV.Location as LocationPoint).Point = location;
                        }

                        transac.Commit();

                    }
                }

                // The index advances for every view so listeVP stays aligned with listeViews;
                // premiereVue is cleared after the first pass.
                countListeViewPorts++;
                premiereVue = false;
            }


            // True means each collected view was turned. A failing TourneVue returns false
            // earlier, after any previous views were already turned and committed.
            return true;
        }

        /// <summary>
        /// Méthode déterminant l'angle de rotation supérieur au angleAdvRotMin, sinon l'angle le plus grand
        /// </summary>
        /// <param name="vue"></param>
        /// <param name="clRef"></param>
        /// <returns></returns>
        internal static double DetermineAngleRotationVue(Autodesk.Revit.DB.View vue, CurveLoop clRef, bool sensHoraire = true)
        {
            // Clockwise takes the smallest direction, unless it is below
            // DATA_Interface.adv_angle_rot converted from degrees to radians; then it takes the
            // second. Counter-clockwise takes the largest plus π, unless that exceeds 2π minus the
            // same minimum; then it takes the second largest plus π. For example, with a 5°
            // minimum (0.087 rad) and directions {0.02, 1.59}, clockwise gives 1.59. With {0.02,
            // 3.13}, counter-clockwise gives 3.13+π = 6.27 > 6.196, so 0.02+π = 3.16. At least one
            // direction is needed, and two whenever the first choice is rejected.
            double angleRot = 0;

            /*Calcule les directions du contour*/
            SortedDictionary<double, double> directions = CalculeDirectionsContour(vue, clRef);


            if (sensHoraire)
            {
                angleRot = directions.Keys.First();
                if (directions.Keys.First() < UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_angle_rot, DisplayUnitType.DUT_DECIMAL_DEGREES))
                {
                    angleRot = directions.Keys.ElementAt(1);
                }
            }
            else
            {
                angleRot = directions.Keys.Last() + (Math.PI);

                if (angleRot > (2 * Math.PI) - UnitUtils.ConvertToInternalUnits(DATA_Interface.adv_angle_rot, DisplayUnitType.DUT_DECIMAL_DEGREES))
                {
                    angleRot = directions.Keys.ElementAt(directions.Count - 2) + (Math.PI);
                }
            }
            return angleRot;
        }


        /// <summary>
        /// Calcule une liste avec les différents angles du contour de la vue plan.
        /// </summary>
        /// <param name="vue"></param>
        /// <param name="cl"></param>
        /// <returns></returns>
        internal static SortedDictionary<double, double> CalculeDirectionsContour(Autodesk.Revit.DB.View vue, CurveLoop cl)
        {

            /*Historique : la propriété x.Direction n'était pas suffisante car renvoyait toujours des résultats aléatoires*/

            string monMessage = "Vérification de CalculeDirectionsContour";

            // Keys are edge directions in radians relative to the view's RightDirection; values
            // are the summed length of the edges having that direction.
            SortedDictionary<double, double> listeAngles = new SortedDictionary<double, double>();


            foreach (Autodesk.Revit.DB.Curve cur in cl)
            {
                XYZ vecteur = cur.GetEndPoint(1) - cur.GetEndPoint(0);

                // Acos gives 0..π, and an edge pointing against UpDirection is mapped to 2π minus
                // that value, giving 0..2π. A cosine within 1E-06 of ±1 is snapped to 0 or π. For
                // example, with Right=X and Up=Y, an edge (0,-2) gives acos 0 = π/2, then 3π/2.
                double mycos = vecteur.DotProduct(vue.RightDirection) / vecteur.GetLength();
                double maVal = 0;
                if (1 - Math.Abs(mycos) > 1E-06)
                {
                    maVal = Math.Acos(mycos);
                    if (vecteur.DotProduct(vue.UpDirection) < 0)
                    {
                        maVal = 2 * Math.PI - maVal;
                    }
                }
                else if (mycos > 0)
                {
                    maVal = 0;
                }
                else
                {
                    maVal = Math.PI;
                }

                bool ajoutMemeAngle = false;

                /*s'il y a un angle avec tolérance, on combine les longueurs*/
                foreach (var item in listeAngles.Keys)
                {
                    // A direction within MesDonnees.angleTolerance of an existing key merges with
                    // it. A longer new edge moves the key to its own angle; otherwise the length
                    // is added to the old key. For example, key 0.00 with 3 and a new 0.01 edge of
                    // 5 become key 0.01 with 8. The break right after is required because the keys
                    // are being enumerated while Remove and Add change them.
                    if (Math.Abs(item - maVal) < MesDonnees.angleTolerance)
                    {
                        if (cur.Length > listeAngles[item])
                        {
                            double maLong = listeAngles[item];
                            listeAngles.Remove(item);
                            listeAngles.Add(maVal, maLong + cur.Length);
                        }
                        else
                        {
                            listeAngles[item] += cur.Length;
                        }

                        ajoutMemeAngle = true;
                        break;
                    }

                }

                /*Sinon on ajoute la longueur avec l'angle*/
                if (!ajoutMemeAngle)
                {
                    listeAngles.Add(maVal, cur.Length);
                }
            }



            foreach (var item in listeAngles)
            {
                monMessage += "\r\n Un angle calculé : " + (item.Key * 180 / Math.PI).ToString() + " longueur des côtés correspondants : " + item.Value.ToString();
            }


            /*Supprime les angles supérieur à 180*/
            SortedDictionary<double, double> listeAngles2 = new SortedDictionary<double, double>();
            // Keys are visited in ascending order, so all directions up to π are in listeAngles2
            // before any larger one is folded by subtracting π. This lets a reversed edge merge
            // with its opposite; for example, 3π/2 adds its length to an existing π/2.
            foreach (var item in listeAngles)
            {
                if (item.Key <= Math.PI)
                {
                    listeAngles2.Add(item.Key, item.Value);
                }
                else
                {
                    /*S'il existe un angle équivalent à un à moins 180 tolérance près, on combine les deux angles*/
                    bool combineAngle = false;
                    foreach (double autreAngle in listeAngles2.Keys)
                    {
                        if (Math.Abs(item.Key - Math.PI - autreAngle) < MesDonnees.angleTolerance)
                        {
                            listeAngles2[autreAngle] += item.Value;
                            combineAngle = true;
                            break;
                        }
                    }
                    if (!combineAngle)
                    {
                        listeAngles2.Add(item.Key - Math.PI, item.Value);
                    }
                }

            }
            foreach (var item in listeAngles2)
            {
                monMessage += "\r\n Angles après suppression des angles sup 180° : " + (item.Key * 180 / Math.PI).ToString() + " longueur des côtés correspondants : " + item.Value.ToString();
            }



            // This sets the shared MesDonnees value to 1 on every call. The threshold below is 1 ×
            // 100 / 30.48 ≈ 3.28 feet, one metre in Revit's internal feet.
            MesDonnees.distanceMinSuppressionDirections = 1;
            /*Création d'une nouvelle liste pour édition*/
            SortedDictionary<double, double> listeAngleRetour = new SortedDictionary<double, double>();
            // The copy is what gets pruned, so listeAngles2 can be enumerated while entries are
            // removed.
            foreach (var item in listeAngles2)
            {
                listeAngleRetour.Add(item.Key, item.Value);
            }
            /*supprime les angles qui correspondent à des longueurs de moins d'un mètre*/
            foreach (var item in listeAngles2)
            {
                // For example, a direction whose edges total 2 feet (about 0.61 m) is dropped.
                if (item.Value < MesDonnees.distanceMinSuppressionDirections * (10 * 10) / (30.48))
                {
                    listeAngleRetour.Remove(item.Key);
                }
            }


            monMessage += "\r\n ListeAngles après suppression des petits bouts :";
            foreach (var item in listeAngles2)
            {
                monMessage += "\r\n Angles : " + (item.Key * 180 / Math.PI).ToString() + " longueur des côtés correspondants : " + item.Value.ToString();
            }



            // Returned keys lie in 0..π in ascending order, each with at least about 3.28 feet of
            // edges; the result can be empty.
            return listeAngleRetour;
        }
   }
}
