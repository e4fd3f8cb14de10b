/*
 * Finds or creates a 3D view with a given name in the document and exposes it as vueCreated. An
 * existing View3D whose name matches exactly is reused. Otherwise an isometric view is created
 * from the 3D view family type cached in MesDonnees.idViewFamilyType3DView. That cache is filled
 * from the first three-dimensional ViewFamilyType only while it still holds -1. Both branches run
 * inside one transaction, and a reused view has its crop box turned off and its template removed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;
using UTILS;

namespace PDV
{
    /// <summary>
    /// Cette classe créée des vues 3D dans le modèle hôte.
    /// </summary>
    class CreateurVue3D
    {
        /*Attributs*/
        internal View vueCreated;

        internal CreateurVue3D(Document doc, String nomVue)
        {

            bool vueExiste = false;
            // The query is lazy, so Count and First below each rerun the name filter over the
            // collector.
            var v = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View>().Where(x => x.Name == nomVue);





            if (v.Count() > 0 && v.First().UniqueId != "-1")
            {
                vueExiste = true;
            }


            var vFT = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Where(x => (x as ViewFamilyType).ViewFamily == ViewFamily.ThreeDimensional);



            /*Récupère un viewfamiliy type firectement en vue 3D dans le modèle*/
            if (MesDonnees.idViewFamilyType3DView.IntegerValue == -1)
            {

                if (vFT.Count() > 0)
                {
                    MesDonnees.idViewFamilyType3DView = vFT.First().Id;
                }
            }




            using (Transaction t = new Transaction(doc, "Créé la vue 3D"))
            {
                t.Start();
                if (!vueExiste)
                {
                    vueCreated = View3D.CreateIsometric(doc, MesDonnees.idViewFamilyType3DView);
                    vueCreated.Name = nomVue;
                   
                }
                else
                {
                    vueCreated = v.First() as View3D;



                    using (SubTransaction st = new SubTransaction(doc))
                    {
                        st.Start();
                        vueCreated.CropBoxActive = false;
                        // An id of -1 detaches the reused view from any view template.
                        vueCreated.ViewTemplateId = new ElementId(-1);
                        st.Commit();
                    }





                }

                t.Commit();

            }


        }


    }
}
