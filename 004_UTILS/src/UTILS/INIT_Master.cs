/*
 * Init copies the Revit handles into GLOBAL and builds the shared state the plug-in reads. It
 * records the plans already made and the floor plan names, and collects the host and its linked
 * documents. It then counts rooms and spaces, picks the spatial category when only one kind
 * exists, and finds the sheets that qualify. Init returns false, showing a localized warning where
 * one applies, as soon as a required step fails; callers should go on only on true. flushStatic
 * puts that shared state, and the PDV and presentation helpers, back to their defaults so a later
 * Init starts from scratch.
 */
namespace UTILS { 
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Events;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.DB.Architecture;

    /// <summary>
    /// Classe principale de l'application, toutes les variables importantes sont définies ici
    /// afin d'etre globales
    /// On ne cree plus une nouvelle instance de cette classe pour chaque appel de la ribbon
    /// </summary>
    static class INIT_Master
    {
        /// <summary>
        /// Set by Init; findDoneViews and listeNomViewsFloorPlans read this field rather than a
        /// parameter, so they give valid results only after Init has assigned it.
        /// </summary>
        private static Document doc;
        private static UIDocument uidoc;
        private static UIApplication uiApp;

        
        /// <summary>
        /// Initialise toutes les variables. Appelée avant 
        /// l'affichage de la fenetre principale
        /// </summary>
        /// <param name="udoc"></param>
        /// <param name="uuidoc"></param>
        /// <param name="uuiapp"></param>
        /// <returns></returns>
        internal static Boolean Init(Document udoc, UIDocument uuidoc, UIApplication uuiapp)
        {
			
			
            // Stores the executing assembly's four-part version number as a string.
            GLOBAL.pluginVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); 
			
            // These private copies must be assigned before findDoneViews and
            // listeNomViewsFloorPlans run further down, since both query doc.
            doc = udoc;
            uidoc = uuidoc;
            uiApp = uuiapp;

            GLOBAL.docSource = doc;
            GLOBAL.uidoc = uidoc;
            GLOBAL.uiApp = uiApp;
            GLOBAL.LType = "month";


            //Gestionnaire d'erreur
            //============================================================

            GestionnaireStreamWriter.InitialiseStreamWriter(uidoc);


            // Met à jour la liste des plans deja créés
            if (!PDV.dataStorer.init(doc))
                return false;

            // findDoneViews calls PDV.dataStorer.retrieve, so it must come after the
            // dataStorer.init check just above.
            GLOBAL.createdPlans = findDoneViews();
            GLOBAL.nomVuesPlan = listeNomViewsFloorPlans();

            // Le jeu des documents existant
            
            GLOBAL.docSet.Clear();
            // Both GLOBAL names end up pointing at one list object, because CreeSetDocument fills
            // and returns the list it was given. Adding the host on the next line therefore adds
            // it to docSet as well. For a host linking A, which links B, the list becomes [A, B,
            // host].
            GLOBAL.completeDocSet = GLOBAL.docSet = CreeSetDocument(doc, GLOBAL.docSet);
            GLOBAL.completeDocSet.Add(doc);

            //------------------------------------------------------------
            if (!PDV.DATA_savers.init(doc))
                return false;
            PDV.DATA_Interface.init(doc);
            // getDisplayUnits reads GLOBAL.docSource, which was assigned earlier in Init.
            getDisplayUnits();
            // Index 0 is the count of rooms with positive area and index 1 the count of spaces,
            // summed over the host and every loaded link.
            GLOBAL.roomAndSpaceCount = rmSpCount(GLOBAL.completeDocSet);

            // COMPTE LES PIECES DU DOCUMENT SOURCE sans la liaison
            List<Autodesk.Revit.DB.Document> doclistOrienteur = new List<Autodesk.Revit.DB.Document>();
            // A list holding only the host, so the second count ignores linked files.
            doclistOrienteur.Add(GLOBAL.docSource);

            GLOBAL.roomAndSpaceCountDocSource = rmSpCount(doclistOrienteur);


            // EST-CE Qu'IL Y A PAS DEJA DES PIECES?
            if(GLOBAL.roomAndSpaceCount[0] ==0 && GLOBAL.roomAndSpaceCount[1] == 0)
				{	
				// No room or space with area exists in the host or any link, so Init shows the
				// localized warning and aborts. GLOBAL.Langue is indexed by message key, then by
				// language index.
				string tache = GLOBAL.Langue["W_NoSe"][GLOBAL.Language];
                string titreTache = GLOBAL.Langue["W_Title"][GLOBAL.Language];
                TaskDialog.Show(titreTache, tache);
                return false;
				}
            else
            {
				// When only one kind exists, the category is fixed to that kind and no longer
				// offered as a choice. For example, counts [0, 12] select MEP spaces. When both
				// counts are nonzero, the DATA_Interface settings are left as they were.
				if(GLOBAL.roomAndSpaceCount[0] ==0)
				{
					PDV.DATA_Interface.roomCat =BuiltInCategory.OST_MEPSpaces;
					PDV.DATA_Interface.roomCatAccessible = false;
				}
				else if (GLOBAL.roomAndSpaceCount[1] ==0)
				{
					PDV.DATA_Interface.roomCat =BuiltInCategory.OST_Rooms;
					PDV.DATA_Interface.roomCatAccessible = false;
				}
            }
            // RECUPERE LES PARAMETRES DE CALCUL DE SURFACES
            RecuperateurPresentation.init(uiApp,uidoc,doc);

            // DEBUT DE LA PRISE EN COMPTE DE LA PRESENTATION
            //============================================================

            // Recupere les liens présents
            GLOBAL.rLinksList = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.RevitLinkInstance)).Cast<RevitLinkInstance>().ToList<RevitLinkInstance>();

            // Cherche les feuilles autorisées
            if (!chercheEligibleVs(doc))
            {
				// No sheet carries a qualifying plan view, so the same warning pattern is used to
				// abort.
				string tache = GLOBAL.Langue["W_NoPres"][GLOBAL.Language];
                string titreTache = GLOBAL.Langue["W_Title"][GLOBAL.Language];
                TaskDialog.Show(titreTache, tache);
                return false;
            }


            // Reached only after every check above has passed.
            return true;
        }

        /// <summary>
        /// Cherche les feuilles eligibles dans le projet
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        internal static Boolean chercheEligibleVs(Document doc)
        {

            // Cleared first so that repeated calls do not pile up sheets from an earlier run.
            GLOBAL.eligibleVsList.Clear();
            List<ViewSheet> allVs = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList<ViewSheet>();
            foreach (ViewSheet va in allVs)
            {
                foreach (ElementId viewId in va.GetAllPlacedViews())
                {
                    Autodesk.Revit.DB.View vu = (Autodesk.Revit.DB.View)doc.GetElement(viewId);
                    // An exact type comparison, so only elements whose runtime type is ViewPlan
                    // itself pass; instances of any derived type are skipped.
                    if (vu.GetType() == typeof(ViewPlan))
                    {
                        // The Scale value is the denominator, so a 1:100 plan (100) qualifies and
                        // a 1:500 plan does not. The Contains test keeps a sheet listed once even
                        // when it holds several qualifying plans.
                        if ((vu.Scale < 350) && (!GLOBAL.eligibleVsList.Contains(va)))
                            GLOBAL.eligibleVsList.Add(va);
                    }
                    else { }

                }
            }

            // False means no sheet in the project holds a qualifying plan.
            if (GLOBAL.eligibleVsList.Count < 1)
                return false;
            return true;
        }

        /// <summary>
        /// Trouve les vues existantes
        /// </summary>
        /// <returns></returns>
        private static List<String> findDoneViews()
        {
            List<string> planVs = new List<string>();

            try
            {
                // The Where clause reads dataStorer.retrievedViewType right after calling
                // retrieve, so the retrieved fields hold the values of the last view evaluated.
                // Only views for which retrieve succeeds and the type is "plan" are kept.
                List<Autodesk.Revit.DB.View> allPlanViews = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<Autodesk.Revit.DB.View>().Where(v => PDV.dataStorer.retrieve(v) && PDV.dataStorer.retrievedViewType == "plan").ToList<Autodesk.Revit.DB.View>();
                if (allPlanViews.Count() > 0)
                {
                    foreach (Autodesk.Revit.DB.View myview in allPlanViews)
                    {
                        // retrieve is called again because, after ToList, the retrieved fields
                        // belong to the last view filtered, not to myview. Re-retrieving makes
                        // retrievedApt match this view.
                        if (PDV.dataStorer.retrieve(myview))
                            planVs.Add(PDV.dataStorer.retrievedApt);

                    }
                }
            }
            catch (Exception e) { }

            // Any exception above is swallowed, so the list holds only the entries gathered before
            // the failure, possibly none.
            return planVs;
        }

        /// <summary>
        /// Trouve les noms des vues de plan existantes
        /// </summary>
        /// <returns></returns>
        private static List<String> listeNomViewsFloorPlans()
        {
			// Collects names of ViewPlan elements whose ViewType is FloorPlan; other plan kinds
			// are left out. A failure returns the names gathered so far.
			List<string> planVsNames = new List<string>();

            try
            {
                List<Autodesk.Revit.DB.View> allPlanViews = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<Autodesk.Revit.DB.View>().Where(v => v.ViewType == ViewType.FloorPlan).ToList<Autodesk.Revit.DB.View>();
                if (allPlanViews.Count() > 0)
                {
                    foreach (Autodesk.Revit.DB.View myview in allPlanViews)
                    {
                        planVsNames.Add(myview.Name);
                    }
                }
            }
            catch (Exception e) { }

            return planVsNames;
        }

        /// <summary>
        /// Crée la liste de tous les documents liés.
        /// </summary>
        /// <param name="documentHote"></param>
        /// <param name="docSet"></param>
        /// <returns></returns>
        internal static List<Autodesk.Revit.DB.Document> CreeSetDocument(Autodesk.Revit.DB.Document documentHote, List<Autodesk.Revit.DB.Document> docSet)
        {
            // Walks links depth first. The host passed in is not added; only documents reached
            // through its links are.
            FilteredElementCollector rvtFECollector = new FilteredElementCollector(documentHote).OfClass(typeof(RevitLinkInstance));
            foreach (Element e in rvtFECollector)
            {
                RevitLinkInstance ri = e as RevitLinkInstance;
                Autodesk.Revit.DB.Document linkDoc = ri.GetLinkDocument();
                // A link that is not loaded returns no document and is skipped, along with
                // anything it would link.
                if (linkDoc != null)
                {
                    // The Contains test stops a document reached through several links, or through
                    // a link loop, from being added twice or recursed into again.
                    if (!docSet.Contains(linkDoc))
                    {
                        docSet.Add(linkDoc);
                        docSet = CreeSetDocument(linkDoc, docSet);
                    }
                }
            }
            // Returns the same list object the caller passed in, now filled.
            return docSet;
        }

        /// <summary>
        /// Compte les espaces et pièces des documents liés.
        /// </summary>
        /// <param name="docset"></param>
        internal static int[] rmSpCount(List<Autodesk.Revit.DB.Document> docset)
        {
            int RoomCount = 0;
            int SpaceCount = 0;
            foreach (Autodesk.Revit.DB.Document doc in docset)
            {
                // Only elements with positive area count, so unplaced or unenclosed rooms and
                // spaces are excluded. For example, a host with 10 rooms and a link with 5 rooms
                // and 3 spaces give [15, 3].
                RoomCount = RoomCount + new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).Cast<SpatialElement>().Where(se => se.Area > 0).Count();
                SpaceCount = SpaceCount + new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MEPSpaces).Cast<SpatialElement>().Where(se => se.Area > 0).Count();
            }
            GestionnaireStreamWriter.EcritStreamWriter("*** Recensement pieces & espaces *** Rooms: " + RoomCount.ToString() + " - Spaces: " + SpaceCount.ToString());
            // Order matters to callers: index 0 is rooms, index 1 is spaces.
            int[] counts = new int[] { RoomCount, SpaceCount };
            return counts;
        }

        /// <summary>
        /// Trouve la valeur réelle de l'unité de longueur du projet
        /// </summary>
        /// <returns></returns>
        internal static Boolean getDisplayUnits()
        {
            // Centimeters is kept if the loop below never meets the length unit type.
            GLOBAL.lengthUnitType = DisplayUnitType.DUT_CENTIMETERS; 

            Units u = GLOBAL.docSource.GetUnits();
            IList<UnitType> l = UnitUtils.GetValidUnitTypes();
            foreach (UnitType ut in l)
            {
                // Format options are fetched for every valid unit type, but only the length entry
                // is stored.
                FormatOptions fo = u.GetFormatOptions(ut);
                if(ut == UnitType.UT_Length)
                {
                    GLOBAL.lengthUnitType = fo.DisplayUnits;   
                }
            }
            // Always returns true.
            return true;
        }


        /// <summary>
        /// Statiques à effacer
        /// </summary>
        internal static void flushStatic()
        {
           
            // Undoes what Init and later steps stored, so the next run does not see documents,
            // lists or selections from a closed session.
            GLOBAL.docSource = null;
            GLOBAL.rLinksList.Clear();
            GLOBAL.docSet.Clear();
            // docSet and completeDocSet are the same list object after Init, so this second Clear
            // acts on an already empty list.
            GLOBAL.completeDocSet.Clear();
            GLOBAL.createdPlans.Clear();
            // Set to null rather than cleared; Init assigns a fresh array from rmSpCount on the
            // next run.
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
            // These two restore the defaults that Init's category branch may have overridden when
            // only rooms or only spaces existed.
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
			
			PDV.DATA_Interface.IA_niveaux = false;
            PDV.DATA_Interface.IA_typo = false;
            PDV.DATA_Interface.prefixe_typo = "";
            PDV.DATA_Interface.suffixe_typo = "";
            PDV.DATA_Interface.param_typo = "";
            PDV.DATA_Interface.param_niveau = "";
            PDV.DATA_Interface.IA_nom_lgt = false;
            PDV.DATA_Interface.param_nom_lgt = "";
            PDV.DATA_Interface.reperage_Active = false;
            PDV.DATA_Interface.nameReperage = "";
            PDV.DATA_Interface.etiquette_vues_active = false; ;
            // Releases the data storer that Init opened with dataStorer.init.
            PDV.dataStorer.release();
            RecuperateurPresentation.reset();
        }
        
    }
}
