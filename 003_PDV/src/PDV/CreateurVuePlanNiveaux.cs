/*
 * Creates or reuses a plan view for one apartment on one level of the host document, then sets its
 * template, name, crop and scale and records apartment data on it through dataStorer. typeVue 1
 * gives a main plan using the type of RecuperateurPresentation.vPrincipale and the label "plan"; 2
 * gives a locator view of vReperage's type labelled "reperage". An existing view is recognised by
 * the data stored on it (apartment, label and nomVue[1]), not by its name. Creation and settings
 * share one transaction, with the settings in a subtransaction. The log text is written when
 * afficheMessage is true or when no template exists.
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
    /// Cette classe créée des vues plans dans le modèle hôte. Elle appelle aussi des classes annexes.
    /// </summary>
    class CreateurVuePlanNiveaux
    {
        /*Attributs*/
        internal View vueCreated;

        private ElementId idNiveau = new ElementId(-1);
        private ElementId idVueCree = new ElementId(-1);
        /// <summary>
        /// Each instance starts at -1, so the template search below runs on every construction.
        /// </summary>
        private ElementId gabaritId = new ElementId(-1);


        /*                  Constructeurs                  */
        /// <summary>
        /// Constructeur appelé dans le cadre général, avec un ElementId déjà calculé.
        /// </summary>
        internal CreateurVuePlanNiveaux(Document documentHote, Document documentLie, string nomAppartement, ElementId lvlId, string nomGabarit, string[] nomVue, int typeVue, bool afficheMessage = false)
        {
            // For a typeVue other than 1 or 2 the type id stays invalid and the label stays empty.
            ElementId tpTypeVue = ElementId.InvalidElementId;

            string typeDeVue = "";
            if (typeVue == 1)
            {
                typeDeVue = "plan";
                tpTypeVue = RecuperateurPresentation.vPrincipale.GetTypeId();
            }
            if (typeVue == 2)
            {
                typeDeVue = "reperage";
                tpTypeVue = RecuperateurPresentation.vReperage.GetTypeId();
            }

            string monMessage = "\r\n Vérification CreateurVue";

            /*Enregistrement de l'id du niveau*/
            idNiveau = lvlId;

            if (gabaritId.IntegerValue == -1)
            {
                // The first plan view met becomes a fallback template, and a view named exactly
                // nomGabarit replaces it and ends the search. For example, plans "A", "B", "Gab"
                // with nomGabarit "Gab" give Gab's id, and no match gives A's.
                foreach (Element viewPlanTpl in new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)))
                {
                    ViewPlan vTpl = viewPlanTpl as ViewPlan;
                    if (gabaritId.IntegerValue == -1 && vTpl.Id.IntegerValue != -1)
                    {
                        gabaritId = vTpl.Id;
                    }
                    if (vTpl != null && vTpl.Name.ToString() == nomGabarit)
                    {
                        gabaritId = vTpl.Id;
                        break;
                    }
                }

                if (gabaritId.IntegerValue == -1)
                {
                    monMessage += "\r\n Impossible de trouver un gabarit, merci d'en créer dans le modèle !";
                    GestionnaireStreamWriter.EcritStreamWriter(monMessage);
                    // Only reached when the document holds no ViewPlan at all; the constructor
                    // then returns with vueCreated left null and nothing stored.
                    return;
                }
                monMessage += "\r\n Gabarit de vue récupéré : " + gabaritId.IntegerValue.ToString();
            }





            /*Creation de la vue*/
            foreach (Parameter p in (new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)).First() as ViewPlan).Parameters)
            {
                if (p.Definition.Name.ToUpper().Contains(MesDonnees.nomParametreRangementVues.ToUpper()))
                {
                    break; 
                }
            }



            bool vueExiste = false;
            var v = new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)).Cast<View>().Where(x =>
            {
                // retrieve fills static fields on dataStorer, so they are read right after it for
                // the same view x. The query is lazy and reruns on Count and First.
                bool retrieved = dataStorer.retrieve(x);

                string retrieveApt = dataStorer.retrievedApt;
                string retrieveViewType = dataStorer.retrievedViewType;
                string retrieveAptLvl = dataStorer.retrievedAptLvl;

                return retrieved && retrieveApt == nomAppartement && retrieveViewType == typeDeVue && retrieveAptLvl == nomVue[1];
            });






            if (v.Count() > 0 && v.First().UniqueId != "-1")
            {
                vueExiste = true;
            }



            using (Transaction t = new Transaction(documentHote, "Créé la vue"))
            {
                t.Start();
                if (!vueExiste)
                {
                    // The new plan uses the chosen view type on the level lvlId.
                    vueCreated = ViewPlan.Create(documentHote, tpTypeVue, idNiveau);
                    monMessage += "\r\n Vue créée : " + vueCreated.Id.IntegerValue.ToString();
                }
                else
                {
                    vueCreated = v.First() as ViewPlan;

                    monMessage += "\r\n Vue non créée car existante : " + vueCreated.Id.IntegerValue.ToString();
                }


                /*Paramètrage de la vue*/
                using (SubTransaction st = new SubTransaction(documentHote))
                {
                    st.Start();
                    /*Applique le gabarit*/
                    try
                    {
                        // A failure to apply the template is ignored and the remaining settings
                        // still run.
                        vueCreated.ViewTemplateId = gabaritId;
                    }
                    catch { }

                    /*Fixe le nom*/
                    if (nomVue[0] != "")
                    {
                        // An empty nomVue[0] leaves the created or existing name as is; a name
                        // that is set is also added to GLOBAL.nomVuesPlan.
                        vueCreated.Name = nomVue[0];

                        GLOBAL.nomVuesPlan.Add(nomVue[0]);

                    }


                    /*Divers*/
                    if (typeVue == 1)
                    {
                        // Only main plans get a visible, active crop box; both kinds take their
                        // scale from MesDonnees.
                        vueCreated.CropBoxVisible = true;
                        vueCreated.CropBoxActive = true;

                        vueCreated.Scale = MesDonnees.echelleVuePlan;
                    }
                    if (typeVue == 2)
                    {
                        vueCreated.Scale = MesDonnees.echelleVueReperage;
                    }

                    st.Commit();
                }
                t.Commit();
            }






            /*Enregistrement dans les données de vue*/

            dataStorer.store(vueCreated, nomAppartement, nomVue[1], typeDeVue, "");




            // The log is written only on request here, unlike the missing-template case above.
            if (afficheMessage == true)
            {
                GestionnaireStreamWriter.EcritStreamWriter(monMessage);
            }

        }

    }
}
