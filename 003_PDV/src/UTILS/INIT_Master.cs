/*
 * Prepares the shared GLOBAL and PDV state for a run on the host document, and clears it
 * afterwards. Init stores the documents in GLOBAL, initialises the data storer and savers, and
 * gathers the host with all its nested links. It then counts the rooms and spaces that have an
 * area, picks the room category and collects the sheets to process, returning false at the first
 * check that fails. Init has to run before the methods here that read doc or the globals it sets,
 * and flushStatic resets them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UTILS
{

    /// <summary>
    /// Keeps private copies of the arguments given to Init; findDoneViews and
    /// listeNomViewsFloorPlans query the private doc, so they rely on Init having set it first.
    /// </summary>
    internal static class INIT_Master
    {
        // Variables internes
        //
        private static Document doc;
        private static UIDocument uidoc;
        private static UIApplication uiApp;

        // Initialise les variables internes
        //
        internal static bool Init(Document udoc, UIDocument uuidoc, UIApplication uuiapp)
        {
            //Recup la version du plugin
            GLOBAL.pluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            //Définit le document sources
            doc = udoc;

            //1ere initialisation des globals
            //
            // Define Source Document
            uidoc = uuidoc;
            uiApp = uuiapp;
            // Publishing the documents in GLOBAL lets the rest of the plugin work on the same host
            // without passing it along.
            GLOBAL.docSource = doc;
            GLOBAL.uidoc = uidoc;
            GLOBAL.uiApp = uiApp;

            GLOBAL.LType = "month";

            //Initialise le recupérateur de présentation
            GestionnaireStreamWriter.InitialiseStreamWriter(uidoc, "");

            //Init le DataStorer
            if (!PDV.dataStorer.init(doc))
            {
                // The storer has to be ready before findDoneViews, whose filter calls
                // PDV.dataStorer.retrieve on every plan.
                return false;
            }

            //Vues déjà créées par le plugin
            GLOBAL.createdPlans = findDoneViews();

            //recupère la liste des noms des vues plan
            GLOBAL.nomVuesPlan = listeNomViewsFloorPlans();

            //init du DocSet
            GLOBAL.docSet.Clear();
            // CreeSetDocument fills and returns the same list it receives, so docSet and
            // completeDocSet become one list object: the host added on the next line is in docSet
            // too, and clearing either clears both.
            GLOBAL.completeDocSet = GLOBAL.docSet = CreeSetDocument(doc, GLOBAL.docSet);
            GLOBAL.completeDocSet.Add(doc);


            //Init du DATA_saver
            if (!PDV.DATA_savers.init(doc))
            {
                return false;
            }

            //Init the DATA Interface for all processes
            PDV.DATA_Interface.init(doc);

            //Read display unit & length unit
            getDisplayUnits();

            //Recenssement des pièces et des espaces
            GLOBAL.roomAndSpaceCount = rmSpCount(GLOBAL.completeDocSet);
            // Each count array holds rooms at index 0 and spaces at index 1; the first spans the
            // host and all nested links and drives the checks below, the second covers the host
            // alone.
            GLOBAL.roomAndSpaceCountDocSource = rmSpCount(new List<Document> { GLOBAL.docSource });


            // S'assure que des pièces ou espaces existent et définit la pièce source
            if (GLOBAL.roomAndSpaceCount[0] == 0 && GLOBAL.roomAndSpaceCount[1] == 0)
            {
                // Une erreur est survenue
                string msg = GLOBAL.Langue["W_NoSe"][GLOBAL.Language];
                TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], msg);
                return false;
            }

            // Back up : Si une seul des 2 catégories est utilisée on bascule dessus
            if (GLOBAL.roomAndSpaceCount[0] == 0)
            {
                // Example: counts {0, 12} mean only spaces have an area, so spaces become the
                // category and roomCatAccessible is cleared; {5, 0} does the same for rooms, and
                // when both are non-zero the category already in DATA_Interface stays.
                PDV.DATA_Interface.roomCat = BuiltInCategory.OST_MEPSpaces;
                PDV.DATA_Interface.roomCatAccessible = false;
            }
            else if (GLOBAL.roomAndSpaceCount[1] == 0)
            {
                PDV.DATA_Interface.roomCat = BuiltInCategory.OST_Rooms;
                PDV.DATA_Interface.roomCatAccessible = false;
            }


            // Initialisation RecuperateursPrésentation
            RecuperateurPresentation.init(uiApp, uidoc, doc);

            //liste des liens revit
            GLOBAL.rLinksList = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>().ToList();

            //Cherche les VS à traiter
            if (!chercheEligibleVs(doc))
            {
                // Stop le process
                string msg = GLOBAL.Langue["W_NoPres"][GLOBAL.Language];
                TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], msg);
                return false;
            }

            // Init ok return true
            return true;
        }

        /// <summary>
        /// Rebuilds GLOBAL.eligibleVsList from the sheets of doc and returns false when it ends
        /// empty, which makes Init stop with a dialog.
        /// </summary>
        internal static bool chercheEligibleVs(Document doc)
        {
            GLOBAL.eligibleVsList.Clear();

            // Tri des vues de la VS (Seulement les vues plan pas plus petites que le format A3) et des VS Compteurs
            foreach (ViewSheet vs in new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList())
            {
                foreach (ElementId id in vs.GetAllPlacedViews())
                {
                    View v = (View)doc.GetElement(id);
                    // A placed view qualifies when its runtime type is exactly ViewPlan and its
                    // scale number is under 350: 1:200 counts, 1:500 does not, and the Contains
                    // check lists a sheet once however many plans qualify.
                    if (v.GetType() == typeof(ViewPlan) && v.Scale < 350)
                    {
                        if (!GLOBAL.eligibleVsList.Contains(vs))
                        {
                            GLOBAL.eligibleVsList.Add(vs);
                        }
                    }
                }
            }

            if(GLOBAL.eligibleVsList.Count < 1 ) { return false; }
            return true;
        }

        /// <summary>
        /// Returns the retrievedApt value of each plan view that the data storer recognises with
        /// view type "plan"; if anything throws, the names gathered before the failure are
        /// returned.
        /// </summary>
        private static List<string> findDoneViews()
        {
            List<string> views = new List<string>();
            try
            {
                List<View> plans = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<View>().Where(v => PDV.dataStorer.retrieve(v) && PDV.dataStorer.retrievedViewType == "plan").ToList();
                if (plans.Count() > 0)
                {
                    foreach (View plan in plans)
                    {
                        // Because ToList ran retrieve over every plan before this loop, retrieve
                        // is called again so that retrievedApt is read for this plan and not for
                        // the last one filtered.
                        if (PDV.dataStorer.retrieve(plan))
                        {
                            views.Add(PDV.dataStorer.retrievedApt);
                        }
                    }
                }
            }
            catch (Exception)
            {

                return views;
            }
            return views;
        }

        /// <summary>
        /// Collects the names of views whose ViewType is FloorPlan, so ceiling and other plan kinds
        /// are left out; an exception yields what was gathered so far.
        /// </summary>
        private static List<string> listeNomViewsFloorPlans()
        {
            List<string> nomViews = new List<string>();
            try
            {
                List<View> viewPlans = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<View>().Where(v => v.ViewType == ViewType.FloorPlan).ToList();
                if (viewPlans.Count() > 0)
                {
                    foreach (View view in viewPlans)
                    {
                        nomViews.Add(view.Name);
                    }
                }
            }
            catch (Exception)
            {

                return nomViews;
            }
            return nomViews;
        }

        /// <summary>
        /// Adds to docSet, depth first, every loaded document reachable through links from
        /// documentHote, without adding documentHote itself. Example: host links A and B, A links
        /// C, giving A, C, B; a document met again, even through a link cycle, fails the Contains
        /// check, which also ends the recursion.
        /// </summary>
        internal static List<Document> CreeSetDocument(Document documentHote, List<Document> docSet)
        {
            // Fetch all revit elem instances (links) in host doc
            foreach (Element e in new FilteredElementCollector(documentHote).OfClass(typeof(RevitLinkInstance)))
            {
                Autodesk.Revit.DB.RevitLinkInstance instance
                  = e as Autodesk.Revit.DB.RevitLinkInstance;

                // Référence du lien
                Document d = instance.GetLinkDocument();

                if (d != null)
                {
                    // Ajoute le lien au docset si il n'exise pas déja
                    if (!docSet.Contains(d))
                    {
                        docSet.Add(d);
                        // Définit le doc set des doc liés
                        docSet = CreeSetDocument(d, docSet);
                    }
                }
            }
            return docSet;
        }

        /// <summary>
        /// Returns {rooms, spaces} summed over docset, counting only elements with an area above
        /// zero, so unplaced or unbounded ones are left out; example: 3 placed rooms, 1 unplaced
        /// room and no spaces give {3, 0}.
        /// </summary>
        internal static int[] rmSpCount(List<Document> docset)
        {
            int count_rm = 0;
            int count_sp = 0;

            foreach (Document doc in docset)
            {
                count_rm += new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).Cast<SpatialElement>().Where(se => se.Area > 0).Count();
                count_sp += new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MEPSpaces).Cast<SpatialElement>().Where(se => se.Area > 0).Count();
            }

            GestionnaireStreamWriter.EcritStreamWriter("*** Recensement pieces & espaces *** Rooms: " + count_rm + " - Spaces: " + count_sp);

            int[] result = { count_rm, count_sp };
            return result;
        }

        /// <summary>
        /// Sets GLOBAL.lengthUnitType to the host's length display unit, starting from centimetres;
        /// every valid unit type is visited but only the length one is kept, and the method always
        /// returns true.
        /// </summary>
        internal static bool getDisplayUnits()
        {
            // Get the length display unit settings
            FormatOptions formatOptions;
            GLOBAL.lengthUnitType = DisplayUnitType.DUT_CENTIMETERS;
            Units currentUnits = GLOBAL.docSource.GetUnits();
            IList<UnitType> unitTypes = UnitUtils.GetValidUnitTypes();
            foreach (UnitType ut in unitTypes)
            {
                formatOptions = currentUnits.GetFormatOptions(ut);
                if (ut == UnitType.UT_Length)
                {
                    GLOBAL.lengthUnitType = formatOptions.DisplayUnits;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the shared GLOBAL and PDV state to empty values so the next Init starts clean;
        /// each list is emptied with Clear, so each must already exist, and the room category goes
        /// back to rooms with roomCatAccessible true, undoing any switch made in Init.
        /// </summary>
        internal static void flushStatic()
        {
            GLOBAL.docSource = null;
            GLOBAL.rLinksList.Clear();
            GLOBAL.docSet.Clear();
            GLOBAL.completeDocSet.Clear();
            GLOBAL.createdPlans.Clear();
            GLOBAL.roomAndSpaceCount = null;
            GLOBAL.eligibleVsList.Clear();
            GLOBAL.listeAppartementsDocsNiveaux.Clear();
            GLOBAL.vue3D = null;

            PDV.DATA_savers.saversList.Clear();
            PDV.DATA_savers.saverSymbol = null;
            PDV.DATA_savers.saverEnCours = null;

            PDV.DATA_Interface.doc = null;
            PDV.DATA_Interface.vsTpl = null;
            PDV.DATA_Interface.rdvActive = false;
            PDV.DATA_Interface.roomCatAccessible = true;
            PDV.DATA_Interface.roomCat = BuiltInCategory.OST_Rooms;
            PDV.DATA_Interface.rdvPlanFs = null;
            PDV.DATA_Interface.saverSymbol = null;
            PDV.DATA_Interface.prefixe_feuille = "";
            PDV.DATA_Interface.prefixe_titre_feuille = "";
            PDV.DATA_Interface.suffixe_titre_feuille = "";
            PDV.DATA_Interface.saver = null;
            PDV.DATA_Interface.paramIdLgt = null;
            PDV.DATA_Interface.selectedAppts.Clear();
            PDV.DATA_Interface.paramsFeuille.Clear();
            PDV.DATA_Interface.paramsVue.Clear();
            PDV.DATA_Interface.prefixe_plans = "";
            PDV.DATA_Interface.suffixe_reperage = "";
            PDV.DATA_Interface.selectedLayouts.Clear();
            PDV.DATA_Interface.IA_niveaux = false ;
            PDV.DATA_Interface.IA_typo = false ;
            PDV.DATA_Interface.prefixe_typo = "";
            PDV.DATA_Interface.suffixe_typo = "";
            PDV.DATA_Interface.param_typo = "";
            PDV.DATA_Interface.param_niveau = "";
            PDV.DATA_Interface.IA_nom_lgt = false ;
            PDV.DATA_Interface.param_nom_lgt = "";
            PDV.DATA_Interface.reperage_Active = false ;
            PDV.DATA_Interface.nameReperage = "";
            PDV.DATA_Interface.etiquette_vues_active = false ;

            PDV.dataStorer.release();
            RecuperateurPresentation.reset();
        }
    }
}
