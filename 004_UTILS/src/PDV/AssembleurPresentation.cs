/*
 * Builds sales-plan sheets in Revit, one for each apartment, by copying a template sheet read
 * through UTILS.RecuperateurPresentation. The hub checks that template and then runs the
 * per-document assembly on the host document. It then runs it on each link in GLOBAL.rLinksList
 * and writes a summary of counters to the log. For each apartment, assemblePresentation looks for
 * an earlier sheet tagged for it and may delete it. It then finds the tagged plan and location
 * views, and inside one transaction group creates a sheet, copies parameters, and places
 * viewports, schedules, legends, images and annotations. Views and sheets are recognised through
 * the static dataStorer, whose retrieve call fills the retrieved fields that are read right after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace PDV
{
    /// <summary>
    /// Holds the host document, the UI handles and the four content creators for one assembly run.
    /// The counters are set only here at construction, so they keep adding across every document
    /// the hub processes.
    /// </summary>
    class AssembleurPresentation
    {
        /// <summary>
        /// Sheets are created, searched and deleted in this document, even when the apartments come
        /// from a linked document.
        /// </summary>
        private Document documentHote;
        private UIDocument uidoc;
        private UIApplication uiApp;
        /// <summary>
        /// Written to the log just before the summary counts in the hub.
        /// </summary>
        private string monMessage = "";
        /// <summary>
        /// Incremented once per apartment whose transaction group was assimilated. It is internal
        /// so callers can read it after the run.
        /// </summary>
        internal int compteurReussites = 0;
        /// <summary>
        /// Reported in the summary next to the success count.
        /// </summary>
        private int compteurPlacementDejaEffectues = 0;
        private int compteurEchecs = 0;
        private string nomFeuille = "";
        /// <summary>
        /// The creators are built once in the constructor over the host document and reused for
        /// every apartment and every document. scheduleCreator and legendCreator also clear their
        /// content from an old sheet before it is deleted.
        /// </summary>
        private UTILS.ScheduleCreator scheduleCreator = null;
        private UTILS.LegendCreator legendCreator = null;
        private UTILS.AnnotationCreator annotationCreator = null;
        private UTILS.ImagesCreator imageCreator = null;


        //Constructeur
        internal AssembleurPresentation(Document doc, UIDocument udoc, UIApplication uapp)
        {
            documentHote = doc;
            uidoc = udoc;
            uiApp = uapp;

            // Runs before the creators exist. It only writes to the log what dataStorer holds for
            // each tagged plan view of the host document.
            RecenceDatastorers();

            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n /*******************************************************/");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n Lancement de l'assemblage des plans de vente");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n /*******************************************************/");

            // All four creators work over the host document, so everything they place lands on
            // host sheets.
            scheduleCreator = new UTILS.ScheduleCreator(documentHote, uidoc, uiApp);
            legendCreator = new UTILS.LegendCreator(documentHote, uidoc, uiApp);
            annotationCreator = new UTILS.AnnotationCreator(documentHote, uidoc, uiApp);
            imageCreator = new UTILS.ImagesCreator(documentHote, uidoc, uiApp);
        }

        //------------------------METHODES UNIVERSELLES D'ASSEMBLAGE DE PRESENTATION---------------//
        internal bool assemblePresentationHub()
        {
            // checkModele fills warningsModele from the template. If showWarnings returns false,
            // the run stops before any document is processed.
            UTILS.RecuperateurPresentation.checkModele();
            if (!UTILS.WARNINGS.showWarnings(UTILS.RecuperateurPresentation.warningsModele, false)) return false;
            // The host document goes first, then every link. A link whose document is not loaded
            // makes its call return false, and the loop moves on.
            assemblePresentation();
            foreach (RevitLinkInstance rli in UTILS.GLOBAL.rLinksList)
            {
                assemblePresentation(rli);
            }
            //Afficher le résumé
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(monMessage);
            // Each count sums over the host and all links together.
            string message = "\r\n Créations de feuilles réussies : " + compteurReussites.ToString() +
                "\r\n Feuille déjà positionnées, mise en page modifiée " + compteurPlacementDejaEffectues.ToString() +
                "\r\n Créations de feuilles avortées : " + compteurEchecs.ToString();
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(message);
            return true;
        }
        /// <summary>
        /// Processes every apartment listed for one document: the host when rli is null, otherwise
        /// the link's document. It returns false only when that link document is not loaded. The
        /// apartment list is read from GLOBAL.listeAppartementsDocsNiveaux keyed by the document's
        /// PathName, so that entry must exist before the call or the indexer throws. An apartment
        /// that cannot be built is skipped with continue, and the loop goes on with the next one.
        /// </summary>
        internal bool assemblePresentation(RevitLinkInstance rli = null)
        {
            if (DATA_Interface.vsTpl != null) uidoc.ActiveView = DATA_Interface.vsTpl;
            //---------Déclaration par instanciation des méthodes de recensement de données---//
            Document selectedDoc = null;
            if (rli == null) selectedDoc = documentHote;
            else
            {
                // GetLinkDocument gives null for a link that is not loaded, and such a link is
                // skipped.
                selectedDoc = rli.GetLinkDocument();
                if (selectedDoc == null) return false;
            }

            //---------------AFFICHAGE DES INFORMATIONS GENERALES
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("---------------- ASSEMBLAGE DE PRESENTATION -----------------");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n Document en cours : " + selectedDoc.PathName);
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n-------------------------------------------------------------");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\n Appartements à traiter: ");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n Nombre d'appt spécifiés: " + DATA_Interface.selectedLayouts.Count.ToString() + "--- Nombre d'appartements recensés: " + UTILS.GLOBAL.listeAppartementsDocsNiveaux[selectedDoc.PathName].Count.ToString());
            //ON MET A JOUR LA LISTE D'APPARTEMENTS
            if (DATA_Interface.selectedLayouts != null && DATA_Interface.selectedLayouts.Count > 0)
            {
                // Rebuilds the list with only the selected apartments that exist in this document,
                // in selection order. Names missing from the document or repeated in the selection
                // are dropped. Example: selection [A, B, A] over a document holding A and C gives
                // just {A}.
                Dictionary<string, Dictionary<ElementId, List<ElementId>>> newDico = new Dictionary<string, Dictionary<ElementId, List<ElementId>>>();
                foreach (string appt in DATA_Interface.selectedLayouts)
                {
                    if (UTILS.GLOBAL.listeAppartementsDocsNiveaux[selectedDoc.PathName].Keys.Contains(appt)
                        && !newDico.Keys.Contains(appt))
                        newDico.Add(appt, UTILS.GLOBAL.listeAppartementsDocsNiveaux[selectedDoc.PathName][appt]);
                }
                // The global entry is overwritten, so every later read of this document's list
                // sees only the selection.
                UTILS.GLOBAL.listeAppartementsDocsNiveaux[selectedDoc.PathName] = newDico;
            }
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n: Nombre d'appt à traiter: " + UTILS.GLOBAL.listeAppartementsDocsNiveaux[selectedDoc.PathName].Count.ToString());
            //---------DEBUT DES TRAITEMENTS ---- GENERATION DES DIFFERENTS TRAITEMENTS

            foreach (string appartement in UTILS.GLOBAL.listeAppartementsDocsNiveaux[selectedDoc.PathName].Keys)
            {
                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t- Traitement de l'appartement: " + appartement);

                //********************* Déclaration des variables nécessaires aux traitements
                IEnumerable<Element> eleAll;
                ViewSheet vs = null;

                //********************* recensement des présentations existantes
                eleAll = new FilteredElementCollector(documentHote).OfClass(typeof(ViewSheet)).Cast<View>()
                        .Where(v => dataStorer.retrieve(v) && dataStorer.retrievedApt == appartement && dataStorer.retrievedTpl != "");
                bool replace = true;
                if (eleAll.Count() > 0)
                {
                    // If the first match is the template sheet itself, the apartment is skipped
                    // after a warning, so the template is not deleted.
                    if (DATA_Interface.vsTpl != null && ((ViewSheet)eleAll.First()).SheetNumber == DATA_Interface.vsTpl.SheetNumber)
                    {
                        TaskDialog.Show(UTILS.GLOBAL.Langue["W_Title"][UTILS.GLOBAL.Language], UTILS.GLOBAL.Langue["W_p_modele"][UTILS.GLOBAL.Language]);
                        continue;
                    }
                    TaskDialog dialog = new TaskDialog(UTILS.GLOBAL.Langue["W_Title"][UTILS.GLOBAL.Language]);
                    dialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                    dialog.MainContent = UTILS.GLOBAL.Langue["W_replace_pres_1"][UTILS.GLOBAL.Language]
                        + appartement 
                        + UTILS.GLOBAL.Langue["W_replace_pres_2"][UTILS.GLOBAL.Language];
                    // Only No keeps the old sheet. Yes or any other result leaves replace true.
                    TaskDialogResult rs = dialog.Show();
                    switch (rs)
                    {
                        case TaskDialogResult.Yes:
                            break;
                        case TaskDialogResult.No:
                            replace = false;
                            break;
                    }
                    //Supprimer la feuille de présentation
                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t- Une présentation est déjà créée " + appartement);
                    // Only the first matching sheet is handled, even when several match.
                    vs = eleAll.First() as ViewSheet;
                }

                if (replace && vs != null)
                {
                    Transaction tr = new Transaction(documentHote, UTILS.GLOBAL.Langue["T_DEL_sheet"][UTILS.GLOBAL.Language]);
                    try
                    {
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Suppression de la présentations existante: " + nomFeuille);
                        tr.Start();

                        // Stays invalid when the sheet has no title block, because First() then
                        // throws inside the empty catch. The filter below then excludes nothing
                        // from deletion.
                        ElementId cartoucheiD = ElementId.InvalidElementId;
                        try
                        {
                            // The title block found here is kept out of the explicit delete list.
                            cartoucheiD = new FilteredElementCollector(UTILS.GLOBAL.docSource, vs.Id).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_TitleBlocks).OwnedByView(vs.Id).ToElementIds().First();
                        }
                        catch { }
                        // Schedules and legends are cleared through their creators first. Then the
                        // remaining view-owned elements are deleted in bulk, and the sheet itself
                        // is deleted last.
                        scheduleCreator.cleanSchedules(vs);
                        legendCreator.cleanLegends(vs);
                        List<ElementId> listDEAuxEffacer = new FilteredElementCollector(UTILS.GLOBAL.docSource, vs.Id).ToElementIds().Where(e => e != cartoucheiD).ToList();
                        documentHote.Delete(listDEAuxEffacer);
                        documentHote.Delete(vs.Id);
                        tr.Commit();
                        // Clearing vs lets the code below create a fresh sheet for this apartment.
                        vs = null;
                    }
                    catch
                    {
                        // Any failure during deletion rolls the transaction back by disposing it,
                        // shows the sheet number and skips this apartment, leaving the old sheet
                        // to be handled by hand.
                        tr.Dispose();
                        TaskDialog.Show(UTILS.GLOBAL.Langue["W_Title"][UTILS.GLOBAL.Language], UTILS.GLOBAL.Langue["W_recrer_F_1"][UTILS.GLOBAL.Language] + vs.SheetNumber + UTILS.GLOBAL.Langue["W_recrer_F_2"][UTILS.GLOBAL.Language]);
                        continue;
                    }
                }
                else if (!replace && vs != null)
                {
                    // The user chose to keep the existing sheet, so the apartment is left as it is
                    // and is not counted.
                    continue;
                }

                //***************  Ici on a récupéré toutes les données nécessaires au traitement ******************
                //RECUPERATON DE LA BOITE DE VUE
                //Recuperation d'un matchview à partir de la vue principale
                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t- Traitement de la vue en plan ");
                // Plan views are matched by stored apartment and the view type "plan". Like the
                // sheet search, this looks only in the host document.
                eleAll = new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)).Cast<View>()
                    .Where(v => dataStorer.retrieve(v) && dataStorer.retrievedApt == appartement && dataStorer.retrievedViewType == "plan");
                if (eleAll.Count() < 1)
                {
                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Impossible de trouver la vue en plan ");
                    continue;
                }
                else
                {
                    //Normalement je vais fouttre que cette vue traitée donc il faut la filtrer
                    Dictionary<string, ElementId> dicoPlans = new Dictionary<string, ElementId>();
                    bool duplicateExists = false;
                    foreach (Element e in eleAll)
                    {
                        dataStorer.retrieve((View)e);
                        if (dicoPlans.Keys.Contains(dataStorer.retrievedAptLvl))
                        {
                            duplicateExists = true;
                            //On prend la plus ancienne
                            if (e.Id.IntegerValue < dicoPlans[dataStorer.retrievedAptLvl].IntegerValue) dicoPlans[dataStorer.retrievedAptLvl] = e.Id;
                        }
                        else dicoPlans.Add(dataStorer.retrievedAptLvl, e.Id);
                    }
                    // Lists the view kept for each level. If showWarnings returns false, the
                    // apartment is skipped.
                    if (duplicateExists)
                    {
                        string message = UTILS.GLOBAL.Langue["W_DuplicateView"][UTILS.GLOBAL.Language];
                        foreach (ElementId eid in dicoPlans.Values)
                        {
                            message = message + "\n\t-" + ((View)UTILS.GLOBAL.docSource.GetElement(eid)).Name;
                        }
                        List<string> warnings = new List<string> ();
                        warnings.Add(message);
                        if (!UTILS.WARNINGS.showWarnings(warnings, false)) continue;
                    }

                    dicoPlans.OrderBy(e => e.Key);

                    // This counts all matching plan views, duplicates included, not the entries of
                    // dicoPlans.
                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Vue en plan trouvée: NB: " + eleAll.Count().ToString());

                    //RECUPERATION DE LA VUE DE REPERAGE
                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t -Traitement de la vue de repérage ");
                    // Only the first matching location view is used.
                    eleAll = new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)).Cast<View>()
                        .Where(v => dataStorer.retrieve(v) && dataStorer.retrievedApt == appartement && dataStorer.retrievedViewType == "reperage");
                    ElementId vIdRep = null;
                    // A missing location view is only logged here. It stops the apartment below
                    // only when reperage_Active is set. The insertion further down also requires
                    // that flag, so vIdRep is not null there.
                    if (eleAll.Count() < 1)
                    {
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Impossible de trouver la vue de repérage");
                    }
                    else { 
                        vIdRep = eleAll.First().Id;
                    }

                    //VERIFICATION PREALABLE DE GENERATION DE LA PRESENTATION
                    if (dicoPlans.Count < 1)
                    {
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t - LA VUE EN PLAN NA PAS PU ETRE TROUVEE, LA PRESENTATION NA PAS PU ETRE CREEE");
                        continue;
                    }
                    else if (vIdRep == null && DATA_Interface.reperage_Active == true)
                    {
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t - LA VUE DE REPERAGE NA PAS PU ETRE TROUVEE, LA PRESENTATION NA PAS PU ETRE CREEE");
                        continue;
                    }

                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t -Traitement du cartouche et création de la feuille ");

                    //VERIFICATION PREALABLE DU CARTOUCHE ET CREATION DE LA FEUILLE
                    ElementId cartID = UTILS.RecuperateurPresentation.cartouche.Symbol.Id;
                    // A null id is only reported, and processing goes on to create the sheet with
                    // cartID as it is.
                    if (cartID == null)
                    {
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Pas de cartouche sur la présentation modèle ");
                        TaskDialog.Show(UTILS.GLOBAL.Langue["W_Title"][UTILS.GLOBAL.Language], UTILS.GLOBAL.Langue["W_Cartouche"][UTILS.GLOBAL.Language]);
                    }

                    // Groups the sheet creation and both transactions below, so tg.Assimilate
                    // merges them into one undo entry. The sheet is created, tagged through
                    // dataStorer.store with the apartment and the template's sheet number, and
                    // made the active view before any content is copied onto it.
                    using(TransactionGroup tg = new TransactionGroup(documentHote))
                    {
                        tg.Start();
                        String numFeuille = UTILS.UTILS_presentation.numeroteFeuille(documentHote, appartement);
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Création de la feuille de l'appartement: " + appartement);
                        // The sheet takes its number from numeroteFeuille and its title block type
                        // from cartID.
                        vs = UTILS.UTILS_presentation.CreateurFeuille(documentHote, numFeuille, appartement, cartID);
                        //SAUVEGARDE DES VARIABLES DE FEUILLE
                        dataStorer.store(vs, appartement, "", "", UTILS.RecuperateurPresentation.vs.SheetNumber);
                        uidoc.ActiveView = vs;
                        
                        //Management des erreurs
                        Transaction tgp = new Transaction(documentHote, "copie des parametres");
                        tgp.Start();
                        FailureHandlingOptions fho = tgp.GetFailureHandlingOptions();
                        fho.SetFailuresPreprocessor(new OffAxisWarningSwallower());
                        tgp.SetFailureHandlingOptions(fho);
                        //COPIE DES PARAMETRES INTELLIGENTS  DU CARTOUCHE
                        UTILS.UTILS_presentation.replaceCartouche(vs);

                        //COPIE DES PARAMETRES DE LA VUE DE PRESENTATION
                        //Copie des paramètres chantiers de l'en tête de la feuille
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Copie de l'ensemble des valeurs des paramètres: ");
                        // Every writable sheet parameter whose name is listed in paramsFeuille
                        // takes the template sheet's value for the same definition, read with
                        // AsString. A name listed twice is written twice.
                        foreach (Parameter p in vs.Parameters)
                        {
                            foreach (string str in DATA_Interface.paramsFeuille)
                            {
                                if (str == p.Definition.Name && !p.IsReadOnly)
                                {
                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -" + str);
                                    p.Set(UTILS.RecuperateurPresentation.vs.get_Parameter(p.Definition).AsString());
                                }
                            }
                        }

                        //PARAMETRES INTELLIGENTS
                        //Remplissage des paramètres intelligents NIVEAUX, TYPOLOGIE
                        if (DATA_Interface.IA_niveaux || DATA_Interface.IA_typo || DATA_Interface.IA_nom_lgt)
                        {
                            // RecuperateurAppartement is built only when the level or the typology
                            // is needed. The dwelling name needs only the apartment key.
                            if (DATA_Interface.IA_niveaux || DATA_Interface.IA_typo)
                            {
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Remplissage des parametres intelligents: ");
                                UTILS.RecuperateurAppartement recap = new UTILS.RecuperateurAppartement(documentHote);
                                recap.RecupereAppartement(appartement, DATA_Interface.roomCat);
                                //TYPOLOGIE
                                if (DATA_Interface.IA_typo)
                                {
                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Typologie ");
                                    // TrouveParametre locates the parameter on Project
                                    // Information, and its definition then selects the matching
                                    // parameter on the new sheet. If either is missing, the empty
                                    // catch leaves the sheet unchanged. Example: prefix "T",
                                    // typology 3 and an empty suffix write "T3".
                                    Parameter p = UTILS.UTILS_Parametres.TrouveParametre(documentHote, BuiltInCategory.OST_ProjectInformation, DATA_Interface.param_typo, true, true, false);
                                    try
                                    {
                                        vs.get_Parameter(p.Definition).Set(DATA_Interface.prefixe_typo + recap.typologie.ToString() + DATA_Interface.suffixe_typo);
                                    }
                                    catch { }
                                }
                                //NIVEAU
                                if (DATA_Interface.IA_niveaux)
                                {
                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Niveau ");
                                    // Written from the level name RecupereAppartement found for
                                    // this apartment. A failure is ignored in the same way.
                                    Parameter p = UTILS.UTILS_Parametres.TrouveParametre(documentHote, BuiltInCategory.OST_ProjectInformation, DATA_Interface.param_niveau, true, true, false);
                                    try
                                    {
                                        vs.get_Parameter(p.Definition).Set(recap.levelName);
                                    }
                                    catch { }
                                }
                            }
                            //NOM LOGEMENT
                            if (DATA_Interface.IA_nom_lgt)
                            {
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Nom du logement ");
                                // The apartment key itself is written as the dwelling name.
                                Parameter p = UTILS.UTILS_Parametres.TrouveParametre(documentHote, BuiltInCategory.OST_ProjectInformation, DATA_Interface.param_nom_lgt, true, true, false);
                                try
                                {
                                    vs.get_Parameter(p.Definition).Set(appartement);
                                }
                                catch { }
                            }
                        }

                        //TRAITEMENTS DES VUES INDIVIDUELES
                        ElementId vIdPlan = ElementId.InvalidElementId;
                        // Declared outside the views block because the second transaction
                        // re-centres this viewport after tgp commits. It stays null when views or
                        // the location view are not placed.
                        Viewport vRepport = null;
                        // Views are placed only when MEP_vues is set. vIdPlan then ends as the
                        // last plan in dicoPlans, and the wind rose rotation below reads it.
                        if (UTILS.MesDonnees.MEP_vues) {
                            //********************* RECUPERATION DES VUES
                            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t -Traitement des vues");

                            Viewport vPport = null;
                            foreach (KeyValuePair<string, ElementId> kvp in dicoPlans)
                            {
                                // Without a plan viewport on the template sheet there is no place nor
                                // type for the plans, which are then not placed.
                                if (UTILS.RecuperateurPresentation.ListPlans.Count < 1) break;
                                ElementId vlist = kvp.Value;
                                // The default centre is the middle of the template's first plan
                                // viewport box on the template sheet. A single plan is placed
                                // there.
                                XYZ center = (UTILS.RecuperateurPresentation.ListPlans[0].get_BoundingBox(UTILS.RecuperateurPresentation.vs).Min +
                                UTILS.RecuperateurPresentation.ListPlans[0].get_BoundingBox(UTILS.RecuperateurPresentation.vs).Max) / 2;

                                ////CONSTUITION DU POINT D'ORIENTATION
                                //Encombrement total des viewports
                                int index = 0;
                                if (dicoPlans.Count > 1)
                                {
                                    // With several levels, a 30 cm strip converted to internal
                                    // feet is split into equal slots. Each plan is centred in the
                                    // slot given by its level key, measured from the template
                                    // box's Min.X, while Y and Z stay at the box middle. Example:
                                    // two levels give slots of about 0.492 ft, so key "0" lands
                                    // 0.246 ft and key "1" lands 0.738 ft to the right. A key that
                                    // does not parse as an integer leaves index at 0 and shares
                                    // the first slot.
                                    double totalWidth = UnitUtils.ConvertToInternalUnits(30.0, DisplayUnitType.DUT_CENTIMETERS) / dicoPlans.Count;
                                    Int32.TryParse(kvp.Key, out index);
                                    double offset = totalWidth / 2 + (index * totalWidth);
                                    center = new XYZ(UTILS.RecuperateurPresentation.ListPlans[0].get_BoundingBox
                                        (UTILS.RecuperateurPresentation.vs).Min.X + offset,
                                         (UTILS.RecuperateurPresentation.ListPlans[0].get_BoundingBox(UTILS.RecuperateurPresentation.vs).Min.Y
                                     + UTILS.RecuperateurPresentation.ListPlans[0].get_BoundingBox(UTILS.RecuperateurPresentation.vs).Max.Y) / 2,
                                   (UTILS.RecuperateurPresentation.ListPlans[0].get_BoundingBox(UTILS.RecuperateurPresentation.vs).Min.Z
                                     + UTILS.RecuperateurPresentation.ListPlans[0].get_BoundingBox(UTILS.RecuperateurPresentation.vs).Max.Z) / 2);
                                }
                                //MEMORISATION DU VIEWPORT PLAN
                                vIdPlan = vlist;
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Ajout de la vue principale");
                                vPport = null;
                                // The viewport takes the template plan's viewport type, read from
                                // the template viewport's family-and-type parameter.
                                int isvpOk = UTILS.UTILS_presentation.AjouteSurFeuille(documentHote, vs, vlist, center, 1, out vPport,
                                    UTILS.RecuperateurPresentation.ListPlans.First().GetTypeId());
                                // Skipped when AjouteSurFeuille gives back no viewport.
                                if (vPport != null) vPport.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).Set(UTILS.RecuperateurPresentation.vpTemplate);

                            }

                            //INSERTION VUE DE REPERAGE
                            if (UTILS.RecuperateurPresentation.viewportReperage != null && DATA_Interface.reperage_Active)
                            {
                                // vIdRep is not null here, because a missing location view with
                                // reperage_Active already skipped the apartment. The centre is the
                                // middle of the template location viewport's box.
                                XYZ vCenRep = (UTILS.RecuperateurPresentation.viewportReperage.get_BoundingBox(UTILS.RecuperateurPresentation.vs).Min +
                                    UTILS.RecuperateurPresentation.viewportReperage.get_BoundingBox(UTILS.RecuperateurPresentation.vs).Max) / 2;
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Ajout de la vue repérage");
                                //Copier le view template
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Application du template");
                                ((View)documentHote.GetElement(vIdRep)).ViewTemplateId =
                                    ((View)documentHote.GetElement(UTILS.RecuperateurPresentation.viewportReperage.ViewId)).ViewTemplateId;

                                // Before this, the location view takes the view template of the
                                // template's location view, so it is placed with the same
                                // settings.
                                UTILS.UTILS_presentation.AjouteSurFeuille(documentHote, vs, vIdRep, vCenRep, 2,
                                    out vRepport, UTILS.RecuperateurPresentation.viewportReperage.GetTypeId());

                                if (vRepport != null)
                                {

                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Placement de la vue");
                                    // The crop is applied from docSource before the viewport is
                                    // centred on vpReperagecenter.
                                    UTILS.UTILS_modele_PDV.applyCropFromView(UTILS.GLOBAL.docSource, vRepport, vs);
                                    vRepport.get_BoundingBox(vs).Min = UTILS.RecuperateurPresentation.viewportReperage.get_BoundingBox(UTILS.RecuperateurPresentation.vs).Min;
                                    vRepport.get_BoundingBox(vs).Max = UTILS.RecuperateurPresentation.viewportReperage.get_BoundingBox(UTILS.RecuperateurPresentation.vs).Max;

                                    vRepport.SetBoxCenter(UTILS.RecuperateurPresentation.vpReperagecenter);
                                }
                            }                          
                        }

                        //PLACEMENT DES SCHEDULES
                        if (UTILS.MesDonnees.MEP_schedules)
                        {
                            // Schedules are copied only when the template sheet had schedule
                            // instances. selectedDoc, which is the link's document for a link, is
                            // passed along with the apartment key.
                            if (UTILS.RecuperateurPresentation.scheduleSIList.Count > 0)
                            {
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t -Traitement des schedules");
                                scheduleCreator.createSchedules(UTILS.RecuperateurPresentation.scheduleSIList, UTILS.RecuperateurPresentation.vs, vs, appartement, true, selectedDoc);
                            }
                        }

                        //PLACEMENT DES LEGENDES
                        if (UTILS.MesDonnees.MEP_legendes)
                        {
                            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t -Ajout des légendes");
                            // Legends from the template sheet are placed on the new one whenever
                            // MEP_legendes is set.
                            legendCreator.createLegends(UTILS.RecuperateurPresentation.ListLegendes, UTILS.RecuperateurPresentation.vs, vs, true);
                        }

                        //PLACEMENT DES IMAGES
                        try {
                            imageCreator.createImages(UTILS.RecuperateurPresentation.imagesElemIdList, UTILS.RecuperateurPresentation.vs, vs);
                        } catch { UTILS.GestionnaireStreamWriter.EcritStreamWriter("Impossible de copier les images"); }

                        //PLACEMENT DES ANNOTATIONS SUR LE MODELE
                        if (UTILS.MesDonnees.MEP_annotations)
                        {
                            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t -Ajout des roses des vents");
                            UTILS.recuperateurMEPEnCours recip = new UTILS.recuperateurMEPEnCours(documentHote, vs);
                            //PLACEMENT DE ROSE DE VENTS

                            if(DATA_Interface.rdvActive && UTILS.RecuperateurPresentation.ListPlans.Count > 0 && UTILS.RecuperateurPresentation.roseDesVentsPlans != null)
                            {
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Placement de la rose des vents plan: " + UTILS.RecuperateurPresentation.roseDesVentsPlans.Symbol.FamilyName);
                                // The copy is created on the new sheet at the template rose's
                                // origin and turned twice about the vertical axis. The first turn
                                // is the symbol's own rotation on the view. The second is the
                                // angle getRotationfromView returns for the last placed plan
                                // against the sheet's up direction. Its location point is then set
                                // back to the template rose's point.
                                FamilyInstance famNew = documentHote.Create.NewFamilyInstance(UTILS.RecuperateurPresentation.roseDesVentsPlans.GetTransform().Origin,
                                    UTILS.RecuperateurPresentation.roseDesVentsPlans.Symbol, vs);
                                double angle = 0;
                                UTILS.UTILS_modele_PDV.getRotationfromView(UTILS.GLOBAL.docSource, (View)UTILS.GLOBAL.docSource.GetElement(vIdPlan), vs.UpDirection, out angle, false);
                                ElementTransformUtils.RotateElement(documentHote, famNew.Id, Line.CreateUnbound(famNew.GetTotalTransform().Origin, XYZ.BasisZ), UTILS_Symbols.getSymbolRotationOnView(famNew));
                                ElementTransformUtils.RotateElement(documentHote, famNew.Id, Line.CreateUnbound(((LocationPoint)famNew.Location).Point, XYZ.BasisZ), angle);
                                ((LocationPoint)famNew.Location).Point = ((LocationPoint)UTILS.RecuperateurPresentation.roseDesVentsPlans.Location).Point;
                            } 

                            // Annotations are copied after the wind rose, still inside the
                            // MEP_annotations block.
                            annotationCreator.createAnnotations(UTILS.RecuperateurPresentation.annotationElemIdList, UTILS.RecuperateurPresentation.vs, vs);
                        }
                        // Committing here runs the failure preprocessor over everything done
                        // above.
                        tgp.Commit();
                        // A second transaction re-applies the location viewport centre once tgp
                        // has committed, this time against the viewport as it stands after that
                        // commit. This transaction has no failure preprocessor.
                        Transaction tgpBis = new Transaction(documentHote, "Place tous les elements");
                        tgpBis.Start();
                        if (vRepport != null)
                        {
                            vRepport.get_BoundingBox(vs).Min = UTILS.RecuperateurPresentation.viewportReperage.get_BoundingBox(UTILS.RecuperateurPresentation.vs).Min;
                            vRepport.get_BoundingBox(vs).Max = UTILS.RecuperateurPresentation.viewportReperage.get_BoundingBox(UTILS.RecuperateurPresentation.vs).Max;
                            vRepport.SetBoxCenter(UTILS.RecuperateurPresentation.vpReperagecenter);
                        }
                        tgpBis.Commit();
                        // Assimilate merges the group into one undo step, and the success count
                        // rises only after this returns.
                        tg.Assimilate();
                    }                  
                    compteurReussites++;
                }
            }
            return true;
        }

        //****************Fonctions de la classe Assemblage de Présentation
        internal void RecenceDatastorers()
        {
            // Only writes to the log what dataStorer holds for each host plan view on which
            // retrieve returns true. It changes nothing in the model.
            List<ViewPlan> ListPlans = new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .Where(v => dataStorer.retrieve(v)).ToList();
            if (ListPlans.Count() > 0)
            {
                foreach (ViewPlan vpl in ListPlans) {
                    dataStorer.retrieve(vpl);
                    UTILS.GestionnaireStreamWriter.EcritStreamWriter("VIEW: " + vpl.Name + " --- APT: " + dataStorer.retrievedApt + " --- TPL: "
                        + dataStorer.retrievedTpl + " --- Vtype: " + dataStorer.retrievedViewType);
                }
            }
        }

    }
}
