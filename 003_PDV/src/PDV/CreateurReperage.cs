/*
 * Builds one locating ("repérage") plan view per apartment in the host document, then outlines
 * each with a filled region. Building an instance runs gestionnaireNiveaux, whose guestsLevels
 * later maps levels of linked documents to host levels. CreerReperageHub calls creeVuesReperage
 * for the host and then each link in UTILS.GLOBAL.rLinksList: each view is created, receives the
 * generic annotations of the presentation's locating viewport and copies chosen parameters from
 * that viewport. creerContourHub then calls appliqueContours, which finds views by the tags
 * dataStorer reads back and turns the plan view's crop shape into a filled region in the locating
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SF = System.Windows.Forms;


namespace PDV
{
    class CreateurReperage
    {
        UIApplication uiApp;
        UIDocument uidoc;
        Document documentHote;
        /// <summary>
        /// Collects a trace of the apartments handled in one creeVuesReperage call; it is written
        /// to the log and emptied at the end of the call, then reused for the summary counts.
        /// </summary>
        string monMessage = "";
        /// <summary>
        /// Built once per instance; guestsLevels is indexed by a link instance id, then by a level
        /// id of that link, and yields the level id used for the view.
        /// </summary>
        UTILS.gestionnaireNiveaux geNiv;

        internal CreateurReperage(UIApplication uApp, UIDocument udoc, Document docHote)
        {
            uiApp = uApp;
            uidoc = udoc;
            documentHote = docHote;
            //Creation de niveaux associés
            geNiv = new UTILS.gestionnaireNiveaux(docHote);
            // Runs during construction, before any hub method, so the level mapping read in
            // creeVuesReperage already exists.
            geNiv.creerNiveaux();
        }


        // ---------------HUB-----------------------------------------
        internal bool CreerReperageHub()
        {
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                "\r\n /*******************************************************/");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                "\r\n Lancement de la création des plan de repérage");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                "\r\n /*******************************************************/");
            // null stands for the host document; links follow in list order. The per-document
            // results are ignored, so the hub reports true even when a link has no loaded
            // document.
            creeVuesReperage(null);
            foreach (RevitLinkInstance rLink in UTILS.GLOBAL.rLinksList)
            {
                creeVuesReperage(rLink);
            }
            return true;

        }


        internal bool creerContourHub()
        {
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                "\r\n /*******************************************************/");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                "\r\n Lancement de l'application des contours aus plans de repérage");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                "\r\n /*******************************************************/");
            // Same order as view creation: host first, then each link in UTILS.GLOBAL.rLinksList.
            // Per-document results are ignored here too.
            appliqueContours(null);
            foreach (RevitLinkInstance rLink in UTILS.GLOBAL.rLinksList)
            {
                appliqueContours(rLink);
            }
            return true;

        }


        //Creation des vues de repérage par appartement
        //Copie des annotations de repérage
        //Transfert des paramètres de la vue
        internal bool creeVuesReperage(RevitLinkInstance rli = null)
        {
            // Counters for the summary at the end. A view whose annotation copy fails is still
            // counted as created.
            int numeroVueCree = 0;
            int numeroVueNonCree = 0;

            bool isLinkDoc = false;
            Document documentSource;
            if (rli == null)
            {
                documentSource = documentHote;
            }
            else
            {

                // A link without a loaded document ends the call with false before anything is
                // logged.
                if (rli.GetLinkDocument() == null) { return false; }
                documentSource = rli.GetLinkDocument();
                isLinkDoc = true;
            }


            //Recuperation de la clef/nom dufichier  pour la repertorier dans les liens
            string docCheNam = documentSource.PathName;
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                "\n\r------------------- DOCUMENT EN COURS: " + documentSource.PathName + " --------------------");

            View monViewCree = null;
            // The document's PathName keys listeAppartementsDocsNiveaux. Each entry maps an
            // apartment name to a dictionary keyed by level ElementId. Every document processed
            // here needs an entry.
            foreach (string ak in UTILS.GLOBAL.listeAppartementsDocsNiveaux[docCheNam].Keys)
            {
                // A null selection means every apartment is processed; otherwise only the names
                // listed in selectedLayouts.
                if (DATA_Interface.selectedLayouts == null || DATA_Interface.selectedLayouts.Contains(ak))
                {
                    //Niv1 principal du dictionnaire des vues à creer
                    ElementId idNiv1Temp = UTILS.GLOBAL.listeAppartementsDocsNiveaux[docCheNam][ak].First().Key;

                    //Sur les Docs liés:
                    //Obtention de l'ID niveau ==> le niveau niv1temporaire n'a pas d'interet car on est sur un doc lié
                    //Amelioration possible ne prendre que les niveaux d'un layout, pour le moment simplification en prenant le premier
                    if (isLinkDoc == true)
                    {
                        // On a link, that first level id belongs to the linked document, so it is
                        // replaced by the host level id that guestsLevels maps it to for this link
                        // instance.
                        idNiv1Temp = geNiv.guestsLevels[rli.Id][idNiv1Temp];
                    }

                    monMessage += "\r\n Appartement en cours de traitement " + ak;
                    UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                        "\n\t- Traitement de l'appartement: " + ak);

                    try
                    {
                        //----------Création des vues de plan qui contiendront les repérage----------//
                        //-----Facilitera la génération de vues de niveaux ultérieures-----//
                        string[] viewName = UTILS.UTILS_presentation.nommeVue(ak, idNiv1Temp, true);
                        //(Document doc, Document docCheNam, string nameOfAppt, ElementId id, string gabaritsReperage, string[] viewName, int detailLevel=2,bool transparentDWG=true )
                        monViewCree = new CreateurVuePlanNiveaux(documentHote, documentSource, ak, idNiv1Temp, UTILS.MesDonnees.nomGabaritReperage, viewName, 2, false).vueCreated;
                        UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                        "\n\t\t- Vue de repérage créée: " + viewName[0]);
                        numeroVueCree += 1;


                        // The annotations come from the view behind the presentation's locating
                        // viewport in UTILS.GLOBAL.docSource, limited to family instances of the
                        // generic annotation category.
                        List<FamilyInstance> ZoneDeReperage = new FilteredElementCollector(UTILS.GLOBAL.docSource, UTILS.RecuperateurPresentation.viewportReperage.ViewId)
                                   .OfClass(typeof(FamilyInstance))
                                   .OfCategory(BuiltInCategory.OST_GenericAnnotation)
                                   .Cast<FamilyInstance>().ToList();

                        if (ZoneDeReperage != null && ZoneDeReperage.Count > 0)
                        {

                            List<ElementId> lstCopiedElementIds = new List<ElementId>();
                            foreach (FamilyInstance fi in ZoneDeReperage)
                            {
                                lstCopiedElementIds.Add(fi.Id);

                            }
                                //Copie des elements de la vue de presentation selectionnés dans la vue du plan
                                try
                                {
                                    // Copying view to view with a zero translation keeps each
                                    // annotation at the same view coordinates. A failure here is
                                    // only logged, and the view stays counted as created.
                                    using (Transaction newTransac = new Transaction(UTILS.GLOBAL.docSource))
                                    {
                                        newTransac.Start("Copie des annotations sur la vue de repérage");
                                        ElementTransformUtils.CopyElements(
                                            UTILS.GLOBAL.docSource.GetElement(UTILS.RecuperateurPresentation.viewportReperage.ViewId) as View,
                                            lstCopiedElementIds,
                                            monViewCree as View,
                                            Transform.CreateTranslation(new XYZ(0, 0, 0)),
                                            new CopyPasteOptions());
                                        newTransac.Commit();

                                    }
                                }
                                catch (Exception)
                                {
                                    
                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                 "-ECHEC de la copie des annotations sur la vue: " + monViewCree.Name);

                                }

                        }

                    }


                    catch (Exception e)
                    {
                        // Any exception raised by creation, collection or logging in the try block
                        // lands here. If it came after the view was built, monViewCree is still
                        // set and the parameter step below still runs.
                        numeroVueNonCree += 1;


                        UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                        "\n\t\t- IMPOSSIBLE DE CREER LA VUE DE REPERAGE");


                        UTILS.GestionnaireStreamWriter.EcritStreamWriter("*****" + e.ToString() + "******");

                    }

                    //-----5 - Mise en place du gabarit sur la vue-----//
                    if (monViewCree != null)
                    {
                        // Runs in its own host transaction and only when a view was obtained for
                        // this apartment.
                        using (Transaction t5 = new Transaction(documentHote, "copie des parametres"))
                        {

                            t5.Start();
                            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                "\n\t\t- Transfert des paramètres de la vue");
                            foreach (Parameter prm in monViewCree.Parameters)
                            {
                                // Condition ajoutée pour la compatibilité avec revit 2016
                                foreach (string s in DATA_Interface.paramsVue)
                                {

                                    // A parameter is copied only when its name is listed in
                                    // DATA_Interface.paramsVue and it is editable. The value is
                                    // read from the locating viewport through the same Definition
                                    // and written as a string.
                                    if (s == prm.Definition.Name && prm.UserModifiable && !prm.IsReadOnly)
                                    {
                                        UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                        "\n\t\t\t- " + prm.Definition.Name);
                                        prm.Set(UTILS.RecuperateurPresentation.viewportReperage.get_Parameter(prm.Definition).AsString());
                                    }

                                }
                            }
                            t5.Commit();


                        }
                    }//Fin copie paramètre VuePlanReperage vers le plan de présentation
                    // Reset after each apartment so that a failed creation never sends the
                    // previous apartment's view to the parameter step.
                    monViewCree = null;




                }
            }
            // The apartment trace is logged first. monMessage then holds only the two counts; for
            // example, three views created and one failure give two summary lines.
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(monMessage);
            monMessage = "";
            monMessage += "\r\n Nb de vues créées sans erreur : " + numeroVueCree.ToString();
            monMessage += "\r\n Nb d'erreurs lors de la création des vues " + numeroVueNonCree.ToString();
            //Verification fin du cycle des appartements a traiter

            UTILS.GestionnaireStreamWriter.EcritStreamWriter(monMessage);

            // Returns true whenever the document was reached, whatever the number of errors.
            return true;
        }

        internal bool appliqueContours(RevitLinkInstance rli=null)
        {
            // The host document is added to UTILS.GLOBAL.docSet on every call, once for the host
            // and once for each link.
            UTILS.GLOBAL.docSet.Add(documentHote);
            Document documentSource;
            if (rli == null)
            {
                documentSource = documentHote;
            }
            else
            {

                if (rli.GetLinkDocument() == null) { return false; }
                documentSource = rli.GetLinkDocument();
            }


            // documentSource only names this log line; views are always searched in the host
            // document.
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                "\n\r------------------- DOCUMENT EN COURS: " + documentSource.PathName + " --------------------");
                // The loop covers every document entry of listeAppartementsDocsNiveaux, not only
                // the one of documentSource, so each call goes over all selected apartments.
                foreach (string ak in UTILS.GLOBAL.listeAppartementsDocsNiveaux.Keys)
                {
                    foreach (string app in UTILS.GLOBAL.listeAppartementsDocsNiveaux[ak].Keys)
                    {
                        if (DATA_Interface.selectedLayouts == null || DATA_Interface.selectedLayouts.Contains(app))
                        {
                            UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                        "\n\t- Traitement de l'appartement: " + app);
                                //Recuperation de la vue de repérage de l'appartement

                                var viewCible = from v in new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)).Cast<View>()
                                                where dataStorer.retrieve(v) == true && dataStorer.retrievedApt == app && dataStorer.retrievedViewType == "reperage"
                                                select v;

                                // The where clause calls dataStorer.retrieve before it reads that
                                // class's static fields, and && skips views that have no readable
                                // data. Count() and First() each run the query again.
                                if (viewCible.Count() < 1)
                                {
                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                       "\n\t\t- Vue de repérage non trouvée on saute cet élément pour le repérage.");
                                    continue;
                                }
                                // If several views carry the same apartment and "reperage" tags,
                                // the first one found is used.
                                View tempViewRepetition = viewCible.First();

                                UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                        "\n\t\t- Vue de repérage trouvée.");

                                var viewSource = from v in new FilteredElementCollector(documentHote).OfClass(typeof(ViewPlan)).Cast<View>()
                                                 where dataStorer.retrieve(v) == true && dataStorer.retrievedApt == app && dataStorer.retrievedViewType == "plan"
                                                 select v;

                                if (viewSource.Count() < 1)
                                {
                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                   "\n\t\t- Vue en plan détourée non trouvée.");
                                    continue;
                                }
                                // The outline is the crop shape of the view tagged "plan" for the
                                // same apartment, and its curve loops become the boundary of the
                                // filled region.
                                UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                        "\n\t\t- Vue en plan détourée trouvée, copie du detourage.");

                                //Copie du detourage de la vue coeur
                                IList<CurveLoop> curve = (viewSource.First() as ViewPlan).GetCropRegionShapeManager().GetCropShape();
                                //Recuperation de l'id de filled pour determiner quel FilledRegionType utilsier
                                ElementId filledRegionId = new ElementId(-1);

                                //initiers le temporaire
                                FilteredElementCollector type = new FilteredElementCollector(uidoc.Document).OfClass(typeof(FilledRegionType));
                                // Types are searched in uidoc.Document. The first type whose name
                                // contains nomHachurePlanReperage, ignoring case, wins; otherwise
                                // the first type found is used. For example, with "Solid" and
                                // "Repérage gris" and a setting of "repérage", the second is
                                // chosen. An id of -1 means no match yet.
                                if (type != null)
                                {
                                    foreach (Element e in type)
                                    {
                                        if (e.Name.ToUpper().Contains(UTILS.MesDonnees.nomHachurePlanReperage.ToUpper()))
                                        {
                                            filledRegionId = e.Id;
                                            break;
                                        }

                                        if (filledRegionId.IntegerValue != -1) { break; }
                                    }

                                    if (filledRegionId.IntegerValue == -1 && type.Count() > 0)
                                    {
                                        filledRegionId = type.First().Id;
                                    }
                                }
                                else
                                {
                                    // Shows a translated warning and ends the whole call with
                                    // false.
                                    TaskDialog.Show(UTILS.GLOBAL.Langue["W_Title"][UTILS.GLOBAL.Language], UTILS.GLOBAL.Langue["W_ZoneMarquage"][UTILS.GLOBAL.Language]);
                                    return false;
                                }
                                //Collection des zones de marquages existantes
                                FilteredElementCollector filledRegionsIst = new FilteredElementCollector(documentHote, tempViewRepetition.Id).OfClass(typeof(FilledRegion));

                                // Filled regions already in the locating view are deleted in the
                                // same transaction, just before the new one is created, so running
                                // again replaces the outline instead of adding a second one.
                                using (Transaction t5 = new Transaction(documentHote, UTILS.GLOBAL.Langue["T_NEW_filledRegion"][UTILS.GLOBAL.Language]))
                                {
                                    t5.Start();

                                    FailureHandlingOptions fho = t5.GetFailureHandlingOptions();
                                    // The OffAxisWarningSwallower preprocessor is attached to this
                                    // transaction only, so it handles failures raised while
                                    // deleting and creating the regions.
                                    fho.SetFailuresPreprocessor(new OffAxisWarningSwallower());
                                    t5.SetFailureHandlingOptions(fho);

                                    UTILS.GestionnaireStreamWriter.EcritStreamWriter(
                                        "\n\t\t- Création de la zone remplie de repérage.");

                                    foreach (Element el in filledRegionsIst.ToElements())
                                    {
                                        documentHote.Delete(el.Id);
                                    }
                                    FilledRegion.Create(documentHote, filledRegionId, tempViewRepetition.Id, curve);
                                    t5.Commit();
                                }


                        }
                    }
                }
            
            // Returns true once all apartments are processed, even when some were skipped for lack
            // of a tagged view.
            return true;
        }



    }
}
