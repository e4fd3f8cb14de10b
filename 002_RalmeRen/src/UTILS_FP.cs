/*
 * Draws one filled region per ceiling in each selected plan view, traced from the ceiling's
 * largest face, and labels it with the ceiling height. For each view, makeFilledRegions first
 * deletes the filled regions and text notes that dataStorer recognises. It then reads the ceilings
 * listed for the view's level in the ceiling-per-level map and creates a region in the view. When
 * the view's crop box is active, the outline is first clipped against the crop shape. etiquetteFP
 * then places a text note at the region's bounding-box centre. Both new elements go to
 * dataStorer.store, and the caller gets every region created across all views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;


namespace RalmeRen
{
    class UTILS_FP
    {
        
        internal List<FilledRegion> makeFilledRegions(Document doc, List<ViewPlan> vuesATraiter, Dictionary<ElementId, List<Ceiling>> ceilingParNiveau, ElementId selectedFRT, ElementId selectedtxtStyle)
        {
            // Counts regions created per view name so a per-view tally and a grand total can be
            // summed at the end.
            Dictionary<string,int> fp_crees = new Dictionary<string, int>();
            // Fine detail with references is used for every ceiling's geometry below; if the
            // factory returns null, those settings are skipped.
            Options gopt = doc.Application.Create.NewGeometryOptions();
            if (gopt != null)
            {
                gopt.ComputeReferences = true;
                gopt.DetailLevel = ViewDetailLevel.Fine;

            }
            string msg = "";
            List<FilledRegion> allFRCreated = new List<FilledRegion>();
            foreach (ViewPlan v in vuesATraiter)
            {
                // Because of short-circuit evaluation, retrievedFP is only read when retrieve
                // returns true for that element, so the two calls act as one per-element test.
                List<ElementId> currentFRIds = new FilteredElementCollector(doc, v.Id).OfCategory(BuiltInCategory.OST_DetailComponents).OfClass(typeof(FilledRegion))
                                                                                        .Where(x => dataStorer.retrieve(x) && dataStorer.retrievedFP)
                                                                                        .Select(e => e.Id).ToList();
                List<ElementId> curTextIds = new FilteredElementCollector(doc, v.Id).OfCategory(BuiltInCategory.OST_TextNotes)
                                                                                        .Where(x => dataStorer.retrieve(x) && dataStorer.retrievedFP)
                                                                                        .Select(e => e.Id).ToList();

                currentFRIds.AddRange(curTextIds);
                Transaction t_del = new Transaction(doc, "Suppression des elements existants");
                t_del.Start();
                // Deletion runs in its own transaction before the level check, so a view's old
                // regions and notes are removed even when its level has no ceilings.
                doc.Delete(currentFRIds);
                t_del.Commit();

                msg += "\n-Vue: " + v.ViewName;
                // Views are matched to ceilings through the view's generating level id, which is
                // the key type built by UTILS_doc, including ceilings from links mapped onto host
                // levels.
                if (ceilingParNiveau.ContainsKey(v.GenLevel.Id))
                {
                    msg += "\n\t-Contient des plafonds ";

                    List<CurveLoop> cbLoops = v.GetCropRegionShapeManager().GetCropShape().ToList();
                    foreach (Ceiling c in ceilingParNiveau[v.GenLevel.Id])
                    {
                        msg += "\n\t\t-Traitement du plafond: " + c.Id;
                        Face face = null;
                        Options opt = new Options();
                        // Scans every face of every geometry object and keeps the one with the
                        // largest area; with the strict comparison, the first face found wins a
                        // tie.
                        foreach (GeometryObject geomObject in c.get_Geometry(gopt))
                        {
                            foreach (Face f in (geomObject as Solid).Faces)
                            {
                                if (face == null || f.Area > face.Area) face = f;
                            }
                        }
                        msg += "\n\t\t\t-Largest face found ";
                        List<CurveLoop> loops = face.GetEdgesAsCurveLoops().ToList();
                        msg += "\n\t\t\t-Sketch found, count: " + loops.Count();

                        List<CurveLoop> finalShape;
                        // Only an active crop box triggers clipping; otherwise the raw face loops
                        // are drawn whole.
                        if (v.CropBoxActive)
                        {
                            finalShape = XX_UTILS_GEO.fpInVp(loops, cbLoops);
                        }
                        else
                        {
                            finalShape = loops;
                        }
                        msg += "\n\t\t\t-Sketch epure, count: " + finalShape.Count();

                        // An empty outline, for example a ceiling lying wholly outside the crop,
                        // creates nothing and no label.
                        if (finalShape.Count > 0)
                        {
                            Transaction t_crea = new Transaction(doc, "Trace du FP");
                            t_crea.Start();
                            FilledRegion fr = FilledRegion.Create(doc, selectedFRT, v.Id, finalShape);
                            allFRCreated.Add(fr);
                            if (!fp_crees.ContainsKey(v.Name)) fp_crees.Add(v.Name, 0);
                            fp_crees[v.ViewName]++;
                            t_crea.Commit();

                            Transaction t_txt = new Transaction(doc, "Etiquetage");
                            t_txt.Start();
                            // The label is created in a separate transaction after the region's
                            // transaction commits, because etiquetteFP reads the region's owner
                            // view and bounding box.
                            TextNote tn = etiquetteFP(doc, fr, c.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM).AsDouble(), selectedtxtStyle);
                            t_txt.Commit();
                            // Storing both elements is what lets the collectors at the top of the
                            // loop find them on a later run.
                            dataStorer.store(fr);
                            dataStorer.store(tn);
                        }
                    }
                }
                
            }
            // The total is the sum of the per-view counts; for example, 3 regions in one view and
            // 2 in another give 5.
            int somme = 0;
            foreach (KeyValuePair<string, int> record in fp_crees)
            {
                msg += "\n- Vue: " + record.Key + " -FP crees: " + record.Value;
                somme += record.Value;
            }
            msg += "\n\n- Nb de FP crees total: " + somme;
            return allFRCreated;
        }
        /// <summary>
        /// Builds the ceiling-height label for a region and returns the created note; the caller
        /// must hold an open transaction.
        /// </summary>
        internal TextNote etiquetteFP(Document doc, FilledRegion fr, double ceillingHeight, ElementId textstyleID)
        {
            
            ViewPlan v = (ViewPlan)doc.GetElement(fr.OwnerViewId);
            
            // The anchor is the midpoint of the bounding-box corners in the owner view; for
            // example, Min (0,0,0) and Max (10,4,0) give (5,2,0).
            XYZ txtLoc = (fr.get_BoundingBox(v).Min + fr.get_BoundingBox(v).Max) / 2;


            // The height comes in internal units and is converted to metres and rounded to two
            // decimals; for example, 2.5 m gives the saved prefix followed by "2.5 m", since
            // rounding does not pad zeros.
            string txt = UTILS_doc.sma.prefixeFP + Math.Round(UnitUtils.ConvertFromInternalUnits(ceillingHeight, DisplayUnitType.DUT_METERS), 2) + " m";
            TextNoteOptions opt = new TextNoteOptions();
            opt.HorizontalAlignment = HorizontalTextAlignment.Center;
            opt.TypeId = textstyleID;


            return TextNote.Create(doc, fr.OwnerViewId, txtLoc, txt, opt);
        }


    }
}
