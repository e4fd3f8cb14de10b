/*
 * Builds one sales-plan sheet per apartment in the host Revit document by reproducing the layout
 * of a template sheet whose viewports, schedules, legends, images and annotations are held in
 * RecuperateurPresentation. assemblePresentationHub validates the model, runs assemblePresentation
 * for the host and then for each linked document, and logs the counters. For each apartment,
 * assemblePresentation finds a previously generated sheet, optionally deletes it, gathers the
 * apartment's tagged plan and repérage views, and creates and fills the new sheet inside one
 * transaction group. Views and sheets are recognised through dataStorer, whose retrieve call fills
 * shared static fields that must be read right after it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using UTILS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PDV
{
    /// <summary>
    /// Holds the host document and UI handles shared by the four creator helpers, and the per-run
    /// counters reported at the end of assemblePresentationHub.
    /// </summary>
    internal class AssembleurPresentation
    {

        /// <summary>
        /// Counts sheets fully created, whether new or replacing a deleted one; incremented once
        /// per apartment after its transaction group is assimilated, and readable by the caller
        /// after the run.
        /// </summary>
        internal int compteurReussites;


        /// <summary>
        /// Document where sheets are searched, deleted and created, even when the apartments being
        /// processed come from a linked document.
        /// </summary>
        private Document documentHote;
        private UIDocument uidoc;
        private UIApplication uiApp;
        private int compteurPlacementDejaEffectues;
        private int compteurEchecs;

        private string monMessage = "";
        string nomFeuille = "";

        /// <summary>
        /// Helpers built once in the constructor on the same document and UI objects and reused for
        /// every apartment; scheduleCreator and legendCreator are also handed a sheet before it is
        /// deleted.
        /// </summary>
        ScheduleCreator scheduleCreator;
        LegendCreator legendCreator;
        AnnotationCreator annotationCreator;
        ImagesCreator imageCreator;
        /// <summary>
        /// RecenceDatastorers runs first, so the list of tagged views appears in the log before the
        /// launch banner.
        /// </summary>
        internal AssembleurPresentation(Document doc, UIDocument udoc, UIApplication uapp)
        {
            documentHote = doc;
            uidoc = udoc;
            uiApp = uapp;
            RecenceDatastorers();

            GestionnaireStreamWriter.EcritStreamWriter("\r\n /*******************************************************/");
            GestionnaireStreamWriter.EcritStreamWriter("\r\n Lancement de l'assemblage des plans de vente");
            GestionnaireStreamWriter.EcritStreamWriter("\r\n /*******************************************************/");

            scheduleCreator = new ScheduleCreator(documentHote, uidoc, uiApp);
            legendCreator = new LegendCreator(documentHote, uidoc, uiApp);
            annotationCreator = new AnnotationCreator(documentHote, uidoc, uiApp);
            imageCreator = new ImagesCreator(documentHote, uidoc, uiApp);
        }
        /// <summary>
        /// Returns false only when the user declines the model warnings, before any sheet is
        /// touched; otherwise the host document is processed first (null link), then each
        /// RevitLinkInstance in GLOBAL.rLinksList in list order, and the return values of these
        /// calls are not checked.
        /// </summary>
        internal bool assemblePresentationHub()
        {
            RecuperateurPresentation.checkModele();
            // checkModele fills RecuperateurPresentation.warningsModele, which is what the user is
            // asked to accept here.
            if (!WARNINGS.showWarnings( RecuperateurPresentation.warningsModele)) return false;
            assemblePresentation(null);
            foreach (RevitLinkInstance rli in GLOBAL.rLinksList)
            {
                assemblePresentation(rli);
            }
            GestionnaireStreamWriter.EcritStreamWriter(monMessage);
            GestionnaireStreamWriter.EcritStreamWriter("\r\n Créations de feuilles réussies : " + compteurReussites.ToString()
                + "\r\n Feuille déjà positionnées, mise en page modifiée " + compteurPlacementDejaEffectues.ToString()
                + "\r\n Créations de feuilles avortées : " + compteurEchecs.ToString());
            return true;
        }

        /// <summary>
        /// Processes the apartments of one document: the host when rli is null, otherwise the
        /// linked model. Apartment lists are looked up by the document's PathName in
        /// GLOBAL.listeAppartementsDocsNiveaux, yet sheets and views are always searched and
        /// created in documentHote. Returns false only when the link's document is not available;
        /// each per-apartment problem is logged or shown and skipped, so otherwise the method
        /// returns true.
        /// </summary>
        internal bool assemblePresentation(RevitLinkInstance rli = null)
        {
            //On se met sur la vue modèle passée dans l'interface pour éviter bcp de pb avec des view templates
            if(DATA_Interface.vsTpl != null)
                uidoc.ActiveView = DATA_Interface.vsTpl;
            Document docVoulu = null;

            //On récuere le document a traiter, soit le doc hote soit le doc de la rli
            if (rli == null)
                docVoulu = documentHote;
            else
            {
                // GetLinkDocument yields null when the link is not loaded; the method then stops
                // before writing anything to the log.
                docVoulu = rli.GetLinkDocument();
                if (docVoulu == null) { return false; }
            }
            GestionnaireStreamWriter.EcritStreamWriter("---------------- ASSEMBLAGE DE PRESENTATION -----------------");
            GestionnaireStreamWriter.EcritStreamWriter("\r\n Document en cours : " + docVoulu.PathName);
            GestionnaireStreamWriter.EcritStreamWriter("\n-------------------------------------------------------------");

            GestionnaireStreamWriter.EcritStreamWriter("\n\n Appartements à traiter: ");
            GestionnaireStreamWriter.EcritStreamWriter("\n Nombre d'appt spécifiés: " + DATA_Interface.selectedLayouts.Count.ToString() +
                "--- Nombre d'appartements recensés: " + GLOBAL.listeAppartementsDocsNiveaux[docVoulu.PathName].Count.ToString());

            //Si l'utilisateur a affiné la selection d'appartements, on prend l'intersection de la liste listeAppartementsDocsNiveaux et des appartements selectionné dans DATA_Interface.LB_presentations_onSelectedIndexChanged

            if (DATA_Interface.selectedLayouts != null && DATA_Interface.selectedLayouts.Count > 0)
            {
                // Rebuilds the apartment map keeping only selected names that exist in this
                // document, each once; e.g. selection {A01, A01, B99} against apartments {A01,
                // A02} gives {A01}. Writing it back into the global map makes the narrowing
                // persist for later readers.
                Dictionary<string, Dictionary<ElementId, List<ElementId>>> subDict = new Dictionary<string, Dictionary<ElementId, List<ElementId>>>();
                foreach (string appartementChoisi in DATA_Interface.selectedLayouts)
                {
                    if (GLOBAL.listeAppartementsDocsNiveaux[docVoulu.PathName].Keys.Contains(appartementChoisi) && !subDict.Keys.Contains(appartementChoisi))
                    {
                        subDict.Add(appartementChoisi, GLOBAL.listeAppartementsDocsNiveaux[docVoulu.PathName][appartementChoisi]);
                    }
                }
                GLOBAL.listeAppartementsDocsNiveaux[docVoulu.PathName] = subDict;
            }

            GestionnaireStreamWriter.EcritStreamWriter("\n: Nombre d'appt à traiter: " + GLOBAL.listeAppartementsDocsNiveaux[docVoulu.PathName].Count.ToString());

            foreach (string appartement in GLOBAL.listeAppartementsDocsNiveaux[docVoulu.PathName].Keys)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t- Traitement de l'appartement: " + appartement);
                // This loop body runs exactly once (j = 0), so each continue inside it ends work
                // on the current apartment and moves on to the next one.
                for (int j = 0; j <= 0; ++j)
                {
                    // Variable reused for three deferred LINQ queries (existing sheets, plan
                    // views, repérage views); each Count(), First() or foreach re-runs the
                    // collector and the dataStorer calls.
                    IEnumerable<Element> recenseFeuilles;
                    ViewSheet feuilleCorrespondante = null;

                    //on récupère les feuilles existantes avec appartement (doc hote seulement)
                    recenseFeuilles = from v in (from v2 in new FilteredElementCollector(documentHote).OfClass(typeof(ViewSheet))
                                                 .Cast<View>()
                                                 select v2)
                                      where (dataStorer.retrieve(v) && dataStorer.retrievedApt == appartement && dataStorer.retrievedTpl != "")
                                      select v;
                    //si des feuilles existent déja, on demande et ont les supprime. Si la sélection d'appt n'est pas nulle, alors on supprime sans demander
                    bool remplaceFeuille = true;
                    // The query's where clause relies on && short-circuiting: retrieve must
                    // succeed and set dataStorer's static fields before retrievedApt and
                    // retrievedTpl are compared, and only sheets tagged with this apartment and a
                    // non-empty template value count as existing presentations.
                    if (recenseFeuilles.Count() > 0)
                    {
                        // The template sheet itself is never replaced: if the first match shares
                        // its sheet number with DATA_Interface.vsTpl, the user is warned and the
                        // apartment is skipped.
                        if (DATA_Interface.vsTpl != null && ((ViewSheet)recenseFeuilles.First()).SheetNumber == DATA_Interface.vsTpl.SheetNumber)
                        {
                            TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], GLOBAL.Langue["W_p_modele"][GLOBAL.Language]);
                            continue;
                        }
                        // Answering No leaves remplaceFeuille false while feuilleCorrespondante
                        // points to the existing sheet, so neither the deletion nor the creation
                        // block runs and the success counter is not incremented.
                        TaskDialogResult tResult = new TaskDialog(GLOBAL.Langue["W_Title"][GLOBAL.Language])
                        {
                            CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes,
                            MainContent = GLOBAL.Langue["W_replace_pres_1"][GLOBAL.Language]+ appartement + GLOBAL.Langue["W_replace_pres_2"][GLOBAL.Language]
                        }
                        .Show();

                        if (tResult == TaskDialogResult.No)
                        {
                            remplaceFeuille = false;
                        }
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t- Une présentation est déjà créée " + appartement);

                        // Only the first matching sheet is taken; any other match stays untouched.
                        feuilleCorrespondante = recenseFeuilles.First() as ViewSheet;
                    }
                    if (remplaceFeuille && feuilleCorrespondante != null)
                    {
                        //Suppression de la feuille
                        // Sheets are only searched in the host document, so deletion also
                        // happens there, whichever document is being processed.
                        Transaction t2 = new Transaction(documentHote, GLOBAL.Langue["T_DEL_sheet"][GLOBAL.Language]);
                        try
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Suppression de la présentations existante: " + nomFeuille);
                            t2.Start();
                            // Stays InvalidElementId when the sheet has no title block, because
                            // First() then throws and the empty catch keeps the default; the
                            // filter below then excludes nothing.
                            ElementId cartoucheiD = ElementId.InvalidElementId;
                            try
                            {
                                // Collects title-block instances owned by the sheet from
                                // GLOBAL.docSource; the first one is kept out of the explicit
                                // delete list.
                                cartoucheiD = new FilteredElementCollector(GLOBAL.docSource, feuilleCorrespondante.Id)
                            .OfClass(typeof(FamilyInstance))
                            .OfCategory(BuiltInCategory.OST_TitleBlocks)
                            .OwnedByView(feuilleCorrespondante.Id)
                            .ToElementIds()
                            .First();
                            }
                            catch { }


                            // The helpers get the sheet before its elements are deleted and within
                            // the same transaction, so their clean-up is undone together with the
                            // deletion if anything fails.
                            scheduleCreator.cleanSchedules(feuilleCorrespondante);
                            legendCreator.cleanLegends(feuilleCorrespondante);
                            // Every element in the sheet view except the title block found above
                            // is deleted, then the sheet itself.
                            List<ElementId> listIDs = (new FilteredElementCollector(GLOBAL.docSource, feuilleCorrespondante.Id)
                            .ToElementIds().Where(e => e != cartoucheiD)).ToList();
                            
                            documentHote.Delete(listIDs);
                            documentHote.Delete(feuilleCorrespondante.Id);
                            t2.Commit();
                            // Clearing the reference after a committed deletion is what lets the
                            // creation block below run for this apartment.
                            feuilleCorrespondante = null;
                        }
                        catch
                        {
                            // Disposing the unfinished transaction rolls it back, so the old sheet
                            // stays whole and the next transactions can start.
                            t2.Dispose();
                            TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], GLOBAL.Langue["W_recrer_F_1"][GLOBAL.Language]
                                + feuilleCorrespondante.SheetNumber + GLOBAL.Langue["W_recrer_F_2"][GLOBAL.Language]);
                            // The apartment is skipped, so no new sheet is created next to the one
                            // that could not be removed.
                            continue;
                        }


                    }
                    // Reached with a null sheet either when none existed or after a successful
                    // deletion.
                    if (remplaceFeuille || feuilleCorrespondante == null)
                    {
                        //On trie les vues de plan pour n'avoir qu'une collection appartement => vuePlan
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t- Traitement de la vue en plan ");
                        // Plan views of this apartment carry the view type "plan" in their
                        // dataStorer tag; several may exist, one per apartment level.
                        recenseFeuilles = from v in (from v2 in new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)).Cast<Autodesk.Revit.DB.View>() select v2)
                                          where (dataStorer.retrieve(v) && dataStorer.retrievedApt == appartement && dataStorer.retrievedViewType == "plan")
                                          select v;
                        if (recenseFeuilles.Count() < 1)
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Impossible de trouver la vue en plan ");
                            continue;
                        }

                        // Maps each apartment level (retrievedAptLvl) to one plan view id.
                        Dictionary<string, ElementId> dViewPlans = new Dictionary<string, ElementId>(); ;
                        bool warningDuplicates = false;
                        foreach (Element viewplan in recenseFeuilles)
                        {
                            // Called again so the static fields surely describe this view before
                            // retrievedAptLvl is read as the key.
                            dataStorer.retrieve((View)viewplan);

                            //verifie s'il n'y a pas plusieurs vues en plan pour le même niveau
                            if (dViewPlans.Keys.Contains(dataStorer.retrievedAptLvl))
                            {
                                // With two plan views on one level the smaller element id is kept:
                                // ids 1200 then 1150 on level "0" leave 1150 in the map.
                                warningDuplicates = true;
                                //si la vue en plan existe déjà, alors compare leur ID, celui qui est le plus petit gagne la place
                                if (viewplan.Id.IntegerValue < dViewPlans[dataStorer.retrievedAptLvl].IntegerValue)
                                    dViewPlans[dataStorer.retrievedAptLvl] = viewplan.Id;
                            }
                            else
                            {
                                dViewPlans.Add(dataStorer.retrievedAptLvl, viewplan.Id);
                            }
                        }
                        // The warning lists the kept views; if the user declines it, the apartment
                        // is skipped.
                        if (warningDuplicates)
                        {
                            string message = GLOBAL.Langue["W_DuplicateView"][GLOBAL.Language];
                            foreach (ElementId eId in dViewPlans.Values) message = message + "\n\t-" + GLOBAL.docSource.GetElement(eId).Name;
                            if (!WARNINGS.showWarnings(new List<string> { message })) continue;
                        }
                        //trie la collection par ordre alphabétique
                        dViewPlans.OrderBy(e => e.Key);
                        // The count logged is of all tagged plan views found, duplicates included,
                        // not of the retained levels.
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Vue en plan trouvée: NB: " + recenseFeuilles.Count().ToString());

                        //on vérifie si on place aussi la vue de repérage
                        ElementId viewportReperage = null;
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t -Traitement de la vue de repérage ");
                        //On cherche les view port de repérage
                        recenseFeuilles = from v in (from v2 in new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)).Cast<Autodesk.Revit.DB.View>() select v2)
                                          where (dataStorer.retrieve(v) && dataStorer.retrievedApt == appartement && dataStorer.retrievedViewType == "reperage")
                                          select v;
                        // Repérage views are tagged with view type "reperage"; when several exist,
                        // the first returned by the collector is used.
                        if (recenseFeuilles.Count() < 1)
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Impossible de trouver la vue de repérage");
                        }
                        else
                        {
                            viewportReperage = recenseFeuilles.First().Id;
                        }

                        // Missing plans abort the apartment; a missing repérage view aborts it
                        // only when DATA_Interface.reperage_Active is set.
                        if (dViewPlans.Count < 1)
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t - LA VUE EN PLAN NA PAS PU ETRE TROUVEE, LA PRESENTATION NA PAS PU ETRE CREEE");
                            continue;
                        }
                        else if (viewportReperage == null && DATA_Interface.reperage_Active)
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t - LA VUE DE REPERAGE NA PAS PU ETRE TROUVEE, LA PRESENTATION NA PAS PU ETRE CREEE");
                            continue;
                        }
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t -Traitement du cartouche et création de la feuille ");
                        // The new sheet uses the type of the template sheet's title block instance
                        // held in RecuperateurPresentation.cartouche.
                        ElementId plId = RecuperateurPresentation.cartouche.Symbol.Id;
                        if (plId == null)
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Pas de cartouche sur la présentation modèle ");
                            TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], GLOBAL.Langue["W_Cartouche"][GLOBAL.Language]);
                        }
                        // All transactions for one sheet run inside this group, and Assimilate at
                        // the end merges them into a single undo step.
                        using (TransactionGroup tg = new TransactionGroup(documentHote))
                        {
                            tg.Start();

                            //Calcul du numéro de la feuille
                            string numeroFeuille = UTILS_presentation.numeroteFeuille(documentHote, appartement);
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Création de la feuille de l'appartement: " + appartement);
                            // The sheet number comes from UTILS_presentation.numeroteFeuille for
                            // this apartment before the sheet is created with the chosen title
                            // block type.
                            feuilleCorrespondante = UTILS_presentation.CreateurFeuille(documentHote, numeroFeuille, appartement, plId);


                            // Tags the new sheet through dataStorer with the apartment and the
                            // template sheet's number.
                            dataStorer.store(feuilleCorrespondante, appartement, "", "", RecuperateurPresentation.vs.SheetNumber);
                            //parametres de feuille... 

                            uidoc.ActiveView = feuilleCorrespondante;

                            //remplissage de vues existantes
                            Transaction t = new Transaction(documentHote, "copie des parametres");
                            // The failure preprocessor is set on this transaction only, so
                            // warnings raised while filling the sheet go to
                            // OffAxisWarningSwallower, while the final transaction keeps default
                            // handling.
                            t.Start();
                            FailureHandlingOptions failOpt = t.GetFailureHandlingOptions();
                            failOpt.SetFailuresPreprocessor(new OffAxisWarningSwallower());
                            t.SetFailureHandlingOptions(failOpt);
                            //remplace cartouche
                            UTILS_presentation.replaceCartouche(feuilleCorrespondante);

                            //copie des parametres
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Copie de l'ensemble des valeurs des paramètres: ");
                            // A parameter is copied only when its name appears in
                            // DATA_Interface.paramsFeuille and it is writable; the value is read
                            // as a string from the template sheet's parameter with the same
                            // definition.
                            foreach (Parameter dParam in feuilleCorrespondante.Parameters)
                            {
                                foreach (string dName in DATA_Interface.paramsFeuille)
                                {
                                    if (dName == dParam.Definition.Name && !dParam.IsReadOnly)
                                    {
                                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -" + dName);
                                        dParam.Set(RecuperateurPresentation.vs.get_Parameter(dParam.Definition).AsString());
                                    }
                                }
                            }
                            // Level and typology need the apartment's rooms, read once through
                            // RecuperateurAppartement with DATA_Interface.roomCat; the dwelling
                            // name is the apartment key itself.
                            if (DATA_Interface.IA_niveaux || DATA_Interface.IA_typo || DATA_Interface.IA_nom_lgt)
                            {
                                if (DATA_Interface.IA_niveaux || DATA_Interface.IA_typo)
                                {
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Remplissage des parametres intelligents: ");
                                    RecuperateurAppartement recuperateur = new RecuperateurAppartement(documentHote);
                                    recuperateur.RecupereAppartement(appartement, DATA_Interface.roomCat);

                                    if (DATA_Interface.IA_typo)
                                    {
                                        //recupère et stoke la typologie
                                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Typologie ");
                                        Parameter paramQuiVeut = UTILS_Parametres.TrouveParametre(documentHote, BuiltInCategory.OST_Sheets,
                                            DATA_Interface.param_typo, true, true);
                                        // The sheet parameter is looked up with
                                        // DATA_Interface.param_typo for the sheet category; if
                                        // looking up or setting fails, the empty catch leaves the
                                        // value unset and filling continues. The value is prefix +
                                        // typology + suffix, e.g. "T" + 3 + "" gives "T3".
                                        try
                                        {
                                            feuilleCorrespondante.get_Parameter(paramQuiVeut.Definition).Set(DATA_Interface.prefixe_typo + recuperateur.typologie.ToString()
                                            + DATA_Interface.suffixe_typo);
                                        }
                                        catch { }
                                    }
                                    if (DATA_Interface.IA_niveaux)
                                    {
                                        //recupère et stoke le niveau de l'appartement
                                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Niveau ");
                                        Parameter paramQuiVeut = UTILS_Parametres.TrouveParametre(documentHote, BuiltInCategory.OST_Sheets,
                                            DATA_Interface.param_niveau, true, true);
                                        try
                                        {
                                            feuilleCorrespondante.get_Parameter(paramQuiVeut.Definition).Set(recuperateur.levelName);
                                        }
                                        catch { }
                                    }
                                }
                                //recupère et stoke le Nom du logement
                                if (DATA_Interface.IA_nom_lgt)
                                {
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Nom du logement ");
                                    Parameter paramQuiVeut = UTILS_Parametres.TrouveParametre(documentHote, BuiltInCategory.OST_Sheets,
                                            DATA_Interface.param_nom_lgt, true, true);
                                    try
                                    {
                                        feuilleCorrespondante.get_Parameter(paramQuiVeut.Definition).Set(appartement);
                                    }
                                    catch { }
                                }

                            }

                            // Stays InvalidElementId unless plans are placed; after the loop it
                            // holds the id of the last plan placed, whose rotation later orients
                            // the compass.
                            ElementId viewpLanId = ElementId.InvalidElementId;
                            Viewport vpRepere = null;
                            if (MesDonnees.MEP_vues)
                            {

                                //déplacement de la vue ds la vue de feuille
                                GestionnaireStreamWriter.EcritStreamWriter("\n\t -Traitement des vues");
                                Viewport vpResultant = null;
                                //on tente d'abord de calquer le niveau de la vue en plan sur le cadre de rognage des plans de la presentation (si un plan)
                                foreach (KeyValuePair<string, ElementId> kvp in dViewPlans)
                                {
                                    // Without a plan viewport on the template sheet there is no place
                                    // nor type for the plans, which are then not placed.
                                    if (RecuperateurPresentation.ListPlans.Count < 1) break;
                                    string viewLevel = kvp.Key;
                                    ElementId id = kvp.Value;
                                    // With a single plan, the viewport is centred on the middle of
                                    // the template's first plan viewport box on the template
                                    // sheet.
                                    XYZ centre = (RecuperateurPresentation.ListPlans[0].get_BoundingBox(RecuperateurPresentation.vs).Min
                                        + RecuperateurPresentation.ListPlans[0].get_BoundingBox(RecuperateurPresentation.vs).Max) / 2;
                                    int numAdjust = 0;
                                    // With several plans they share a 30 cm wide strip from the
                                    // box's left edge, and the level key, read as an integer,
                                    // picks the slot. For 3 plans each slot is 10 cm, so level "1"
                                    // is centred at Min.X + 5 + 1 × 10 = 15 cm; a key that is not
                                    // an integer parses to 0 and takes the first slot. Y and Z
                                    // stay at the box middle.
                                    if (dViewPlans.Count > 1)
                                    {
                                        double widthPlan = UnitUtils.ConvertToInternalUnits(30, DisplayUnitType.DUT_CENTIMETERS) / dViewPlans.Count;
                                        int.TryParse(viewLevel, out numAdjust);
                                        double adjustment = widthPlan / 2 + numAdjust * widthPlan;
                                        centre = new XYZ(RecuperateurPresentation.ListPlans[0].get_BoundingBox(RecuperateurPresentation.vs).Min.X + adjustment,
                                            (RecuperateurPresentation.ListPlans[0].get_BoundingBox(RecuperateurPresentation.vs).Min.Y
                                        + RecuperateurPresentation.ListPlans[0].get_BoundingBox(RecuperateurPresentation.vs).Max.Y) / 2,
                                            (RecuperateurPresentation.ListPlans[0].get_BoundingBox(RecuperateurPresentation.vs).Min.Z
                                        + RecuperateurPresentation.ListPlans[0].get_BoundingBox(RecuperateurPresentation.vs).Max.Z) / 2);
                                    }
                                    viewpLanId = id;
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Ajout de la vue principale");
                                    vpResultant = null;
                                    // Placed with the viewport type of the template's first plan;
                                    // when a viewport is produced, its type is then set through
                                    // ELEM_FAMILY_AND_TYPE_PARAM to
                                    // RecuperateurPresentation.vpTemplate.
                                    UTILS_presentation.AjouteSurFeuille(documentHote, feuilleCorrespondante, id, centre,
                                        1, out vpResultant, RecuperateurPresentation.ListPlans.First().GetTypeId());
                                    if (vpResultant != null)
                                        vpResultant.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).Set(RecuperateurPresentation.vpTemplate);
                                }
                                //puis le viewport de repérage, si diff de null
                                if (RecuperateurPresentation.viewportReperage != null && DATA_Interface.reperage_Active)
                                {
                                    // The repérage viewport is centred where the template's one
                                    // is, and its view first receives the template repérage view's
                                    // view template so both use the same view settings.
                                    XYZ centreReperage = (RecuperateurPresentation.viewportReperage.get_BoundingBox(RecuperateurPresentation.vs).Min
                                        + RecuperateurPresentation.viewportReperage.get_BoundingBox(RecuperateurPresentation.vs).Max) / 2;
                                    
                                    
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Ajout de la vue repérage");
                                    //copie du template
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Application du template");
                                    ((View)documentHote.GetElement(viewportReperage)).ViewTemplateId =
                                        ((View)documentHote.GetElement(RecuperateurPresentation.viewportReperage.ViewId)).ViewTemplateId;
                                    
                                    UTILS_presentation.AjouteSurFeuille(documentHote, feuilleCorrespondante, viewportReperage, centreReperage,
                                        2, out vpRepere,
                                        RecuperateurPresentation.viewportReperage.GetTypeId());
                                    if (vpRepere != null)
                                    {
                                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Placement de la vue");
                                        // The crop is copied through applyCropFromView and the box
                                        // center is set to
                                        // RecuperateurPresentation.vpReperagecenter; the same
                                        // centering is repeated in the final transaction after t
                                        // commits.
                                        UTILS_modele_PDV.applyCropFromView(GLOBAL.docSource, vpRepere, feuilleCorrespondante);
                                        vpRepere.get_BoundingBox(feuilleCorrespondante).Min = RecuperateurPresentation.viewportReperage.get_BoundingBox(RecuperateurPresentation.vs).Min;
                                        vpRepere.get_BoundingBox(feuilleCorrespondante).Max = RecuperateurPresentation.viewportReperage.get_BoundingBox(RecuperateurPresentation.vs).Max;
                                        vpRepere.SetBoxCenter(RecuperateurPresentation.vpReperagecenter);
                                    }
                                }
                            }
                            // Schedules also receive docVoulu, the host or linked document being
                            // processed, while being placed on the host sheet.
                            if (MesDonnees.MEP_schedules && RecuperateurPresentation.scheduleSIList.Count > 0)
                            {
                                GestionnaireStreamWriter.EcritStreamWriter("\n\t -Traitement des schedules");
                                scheduleCreator.createSchedules(RecuperateurPresentation.scheduleSIList, RecuperateurPresentation.vs, feuilleCorrespondante, appartement, true, docVoulu);
                            }
                            if (MesDonnees.MEP_legendes)
                            {
                                GestionnaireStreamWriter.EcritStreamWriter("\n\t -Ajout des légendes");
                                legendCreator.createLegends(RecuperateurPresentation.ListLegendes, RecuperateurPresentation.vs, feuilleCorrespondante, true);
                            }
                            // Images are copied whatever the MesDonnees flags; any exception is
                            // logged and the sheet is still completed.
                            try { imageCreator.createImages(RecuperateurPresentation.imagesElemIdList, RecuperateurPresentation.vs, feuilleCorrespondante); }
                            catch { GestionnaireStreamWriter.EcritStreamWriter("Impossible de copier les images"); }
                            if (MesDonnees.MEP_annotations)
                            {
                                GestionnaireStreamWriter.EcritStreamWriter("\n\t -Ajout des roses des vents");
                                recuperateurMEPEnCours rmep = new recuperateurMEPEnCours(documentHote, feuilleCorrespondante);
                                // The compass is placed only when enabled and when the template
                                // has both a plan viewport and a compass instance.
                                if (DATA_Interface.rdvActive && RecuperateurPresentation.ListPlans.Count > 0 && RecuperateurPresentation.roseDesVentsPlans != null)
                                {
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Placement de la rose des vents plan: " + RecuperateurPresentation.roseDesVentsPlans.Symbol.FamilyName);
                                    // Created on the new sheet at the template compass's origin
                                    // with the same symbol.
                                    FamilyInstance instanceRDV = documentHote.Create.NewFamilyInstance(RecuperateurPresentation.roseDesVentsPlans.GetTransform().Origin, RecuperateurPresentation.roseDesVentsPlans.Symbol, feuilleCorrespondante);
                                    double angle = 0;

                                    UTILS_modele_PDV.getRotationfromView(GLOBAL.docSource, (View)GLOBAL.docSource.GetElement(viewpLanId), feuilleCorrespondante.UpDirection, out angle);

                                    // The first rotation applies the angle getSymbolRotationOnView
                                    // gives for the new instance, the second the angle
                                    // getRotationfromView gives for the last placed plan view
                                    // against the sheet's up direction; both turn about a vertical
                                    // axis through the instance's own point, and the location is
                                    // then set to the template compass's point.
                                    ElementTransformUtils.RotateElement(documentHote, instanceRDV.Id, Line.CreateUnbound(instanceRDV.GetTotalTransform().Origin, XYZ.BasisZ), UTILS_Symbols.getSymbolRotationOnView(instanceRDV));
                                    ElementTransformUtils.RotateElement(documentHote, instanceRDV.Id, Line.CreateUnbound(((LocationPoint)instanceRDV.Location).Point, XYZ.BasisZ), angle);
                                    ((LocationPoint)instanceRDV.Location).Point = ((LocationPoint)RecuperateurPresentation.roseDesVentsPlans.Location).Point;
                                }
                                annotationCreator.createAnnotations(RecuperateurPresentation.annotationElemIdList, RecuperateurPresentation.vs, feuilleCorrespondante);
                            }

                            // Committing t before the final transaction lets the repérage
                            // centering run once everything added above is in the document.
                            t.Commit();
                            Transaction final = new Transaction(documentHote, "Place tous les elements");

                            final.Start();
                            //On doit déplacer la vue de repère
                            if (vpRepere != null)
                            {
                                vpRepere.get_BoundingBox(feuilleCorrespondante).Min = RecuperateurPresentation.viewportReperage.get_BoundingBox(RecuperateurPresentation.vs).Min;
                                vpRepere.get_BoundingBox(feuilleCorrespondante).Max = RecuperateurPresentation.viewportReperage.get_BoundingBox(RecuperateurPresentation.vs).Max;
                                vpRepere.SetBoxCenter(RecuperateurPresentation.vpReperagecenter);
                            }
                            final.Commit();
                            // Merges the sheet creation, filling and placement transactions into
                            // one undo step; the success counter is incremented only after it.
                            tg.Assimilate();

                        }
                        compteurReussites++;
                    }
                    
                }
            }

            return true;

        }



        /// <summary>
        /// Logs each plan view of the host document that carries a dataStorer tag, with its
        /// apartment, template and view type.
        /// </summary>
        internal void RecenceDatastorers()
        {
            List<ViewPlan> listeVPs = (from v2 in new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan))
                                                                         .Cast<View>()
                                                                         where dataStorer.retrieve(v2)
                                                                         select v2).Cast<ViewPlan>().ToList();

            if(listeVPs.Count() > 0)
            {
                foreach(ViewPlan vp in listeVPs)
                {
                    // Called again so the static fields describe this view, not whichever view the
                    // query last tested.
                    dataStorer.retrieve(vp);
                    GestionnaireStreamWriter.EcritStreamWriter("VIEW: " + vp.Name + " --- APT: " + dataStorer.retrievedApt + " --- TPL: " + dataStorer.retrievedTpl + " --- Vtype: " + dataStorer.retrievedViewType);
                }
            }
        }
    }
}
