/*
 * Builds marking plans for each selected apartment, first in the host model and then in each
 * loaded link, and then draws each apartment's outline on them. CreerReperageHub creates an empty
 * plan from the marking template, copies the template's generic annotations onto it and transfers
 * chosen view parameters. creerContourHub then finds two plan views in the host document for each
 * apartment, using the tags dataStorer reads: the marking view and the cropped plan view. It turns
 * the plan's crop shape into a filled region on the marking view. The outline step relies on views
 * already carrying those tags and on dataStorer having a loaded schema, so it must come after the
 * views exist. Apartments and their levels come from GLOBAL.listeAppartementsDocsNiveaux, filtered
 * by DATA_Interface.selectedLayouts when that list is set.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using UTILS;
using System.Linq;
using System.Security.Principal;

using View = Autodesk.Revit.DB.View;





namespace PDV
{
    internal class CreateurReperage
    {
        UIApplication uiApp;
        UIDocument uidoc;
        Document documentHote;
        /// <summary>
        /// Level helper built on the host document; its guestsLevels table is read by link instance
        /// id and link level id to give the level id passed on when a view is made for a link
        /// apartment.
        /// </summary>
        gestionnaireNiveaux geNiv;
        /// <summary>
        /// Log text built up over an apartment loop and shared by calls. It is written out and
        /// reset after the loop, then refilled with the totals, which stay in it until the next
        /// call appends to them.
        /// </summary>
        String monMessage = "";




        /// <summary>
        /// Permet de générer des plans de repérage par inversion en fonction des contours de sélection des appartements.
        /// </summary>
        /// <param name="uApp"></param>
        /// <param name="udoc"></param>
        /// <param name="docHote"></param>
        internal CreateurReperage(UIApplication uApp, UIDocument udoc, Document docHote)
        
        {
            uiApp = uApp;
            uidoc = udoc;
            documentHote = docHote;
            geNiv = new gestionnaireNiveaux(docHote);
            // creerNiveaux runs once here, before any method of this class reads
            // geNiv.guestsLevels for a link.
            geNiv.creerNiveaux();

        }

        /// <summary>
        /// Processes the host document first (rli null), then each link in GLOBAL.rLinksList.
        /// Returns true whatever the per-document results, so the caller's outline step always
        /// follows.
        /// </summary>
        internal bool CreerReperageHub()
        {
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n /*******************************************************/");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n Lancement de la création des plan de repérage");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n /*******************************************************/");

            creeVuesReperage();
            foreach (RevitLinkInstance rli in UTILS.GLOBAL.rLinksList)
            {
                 creeVuesReperage(rli);
            }
            return true;
        }
        /// <summary>
        /// Same host-then-links order as CreerReperageHub, applied to the outlines; the result of
        /// each appliqueContours call is not checked and true is returned.
        /// </summary>
        internal bool creerContourHub()
        {
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n /*******************************************************/");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n Lancement de l'application des contours aus plans de repérage");
            UTILS.GestionnaireStreamWriter.EcritStreamWriter("\r\n /*******************************************************/");

            appliqueContours();
            foreach (RevitLinkInstance rli in UTILS.GLOBAL.rLinksList)
            {
                appliqueContours(rli);
            }
            return true;
        }


        /// <summary>
        /// Makes one marking view per apartment of the given document, null meaning the host.
        /// Returns false only when rli has no loaded link document; failures for single apartments
        /// are counted and logged, not returned.
        /// </summary>
        internal bool creeVuesReperage(RevitLinkInstance rli = null)
        {
            int nbVuesCreeesSansErreur = 0;
            int nbVuesErreur = 0;
            bool isLink = false;

            Document docSource;
            if (rli == null)
            {
                docSource = documentHote;
            }
            else
            {
                if (rli.GetLinkDocument() == null)
                    return false;

                docSource = rli.GetLinkDocument();
                isLink = true;
            }

            // PathName is the key looked up in GLOBAL.listeAppartementsDocsNiveaux for this
            // document's apartments.
            string docName = docSource.PathName;
            GestionnaireStreamWriter.EcritStreamWriter("\n\r------------------- DOCUMENT EN COURS: " + docSource.PathName + " --------------------");

            View tempView = null;
            foreach (string aptNr in GLOBAL.listeAppartementsDocsNiveaux[docName].Keys)
            {
                // A null selectedLayouts means no filter, so every apartment of the document is
                // processed.
                if(DATA_Interface.selectedLayouts != null)
                {
                    if (!DATA_Interface.selectedLayouts.Contains(aptNr))
                        continue;   
                }
                
                // The apartment's first level entry gives the level; for a link this is the link's
                // own level id, which geNiv.guestsLevels turns into the id used for the new view.
                ElementId LvlId = GLOBAL.listeAppartementsDocsNiveaux[docName][aptNr].First().Key;
                if (isLink)
                {
                    LvlId = geNiv.guestsLevels[rli.Id][LvlId];
                }

                GestionnaireStreamWriter.EcritStreamWriter("\n\t- Traitement de l'appartement: " + aptNr);
                monMessage += "\r\n Appartement en cours de traitement " + aptNr;



                try
                {
                    //on crée la vue vide

                    string[] aptPlanName = UTILS_presentation.nommeVue(aptNr, LvlId, true);
                    // nommeVue gives a name array whose first entry is logged as the view name;
                    // the view is built in documentHote from docSource's apartment data with the
                    // marking template name held in MesDonnees.
                    CreateurVuePlanNiveaux mycreateurvue = new CreateurVuePlanNiveaux(documentHote, docSource, aptNr, LvlId, MesDonnees.nomGabaritReperage, aptPlanName, 2, false);
                    


                    tempView = mycreateurvue.vueCreated;
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Vue de repérage créée: " + aptPlanName[0]);
                    // Counted as soon as the view exists, so a later failure of the annotation
                    // copy still counts it as created; an exception after this point but outside
                    // the inner catch increments both counters.
                    nbVuesCreeesSansErreur++;



                    //on récupère toutes les annotations qui se trouvent sur la vue du template en cour de traitement
                    FilteredElementCollector annotationsFC = new FilteredElementCollector(GLOBAL.docSource, RecuperateurPresentation.viewportReperage.ViewId)
                                                .OfClass(typeof(FamilyInstance))
                                                .OfCategory(BuiltInCategory.OST_GenericAnnotation);

                    // These are the generic annotation instances of the template view behind
                    // RecuperateurPresentation.viewportReperage in GLOBAL.docSource; the copy uses
                    // an identity translation, so they keep their positions from that view.
                    List<FamilyInstance> annotationsList = annotationsFC.Cast<FamilyInstance>().ToList();
                    if(annotationsList != null && annotationsList.Count > 0)
                    {
                        List<ElementId> annotationsElemIdList = new List<ElementId>();
                        foreach (FamilyInstance annotation in annotationsList)
                        {
                            annotationsElemIdList.Add(annotation.Id);
                        }
                        //puis on les copie dans la vue de repérage qui vient d'être créée
                        Transaction myT = new Transaction(GLOBAL.docSource);
                        try
                        {
                            myT.Start("Copie des annotations sur la vue de repérage");
                            ElementTransformUtils.CopyElements(GLOBAL.docSource.GetElement(RecuperateurPresentation.viewportReperage.ViewId) as View, annotationsElemIdList, tempView, Transform.CreateTranslation(new XYZ(0, 0, 0)), new CopyPasteOptions());
                            myT.Commit();
                        }
                        catch (Exception ex5)
                        {
                            // Disposing the unfinished transaction rolls it back, so the next
                            // transactions on the document can start.
                            myT.Dispose();
                            GestionnaireStreamWriter.EcritStreamWriter("-ECHEC de la copie des annotations sur la vue: " + tempView.Name);
                        }
                    }



                }
                catch (Exception ex)
                {
                    // Reached when the view could not be made or a step outside the inner copy
                    // failed; tempView may still hold the new view, and the parameter transfer
                    // below then still runs for it.
                    nbVuesErreur++;
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- IMPOSSIBLE DE CREER LA VUE DE REPERAGE");
                    GestionnaireStreamWriter.EcritStreamWriter("*****" + ex.ToString() + "******");
                }

                // For each parameter of the new view whose name is listed in
                // DATA_Interface.paramsVue and which the user can edit, copies the string value of
                // the same parameter on viewportReperage. Example: if paramsVue holds one name
                // that is present and writable on the view, exactly one Set runs. This block has
                // no catch, so an exception here leaves the method.
                if (tempView != null)
                {
                    Transaction myT= new Transaction(documentHote,"copie des parametres");
                    myT.Start();
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Transfert des paramètres de la vue");
                    foreach (Parameter prm in tempView.Parameters)
                    {
                        foreach (string param in DATA_Interface.paramsVue)
                        {
                            if (param == prm.Definition.Name && prm.UserModifiable && !prm.IsReadOnly)
                            {
                                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t- " + prm.Definition.Name);
                                prm.Set(UTILS.RecuperateurPresentation.viewportReperage.get_Parameter(prm.Definition).AsString());
                            }
                        }
                    }
                    myT.Commit();
                }
                // Cleared so that a failed creation for the next apartment cannot reuse this view.
                tempView = null;
            }

            GestionnaireStreamWriter.EcritStreamWriter(monMessage);
            monMessage = "";

            // Totals for this document only, since both counters are local to the call.
            monMessage += "\r\n Nb de vues créées sans erreur : " + nbVuesCreeesSansErreur;
            monMessage += "\r\n Nb d'erreurs lors de la création des vues " + nbVuesErreur;
            GestionnaireStreamWriter.EcritStreamWriter(monMessage);
            return true;
        }


        /// <summary>
        /// Applies outlines per apartment. The views looked up and changed are all in documentHote,
        /// whatever rli is, and rli only decides whether a link must be loaded. Returns false when
        /// rli has no loaded link document.
        /// </summary>
        internal bool appliqueContours(RevitLinkInstance rli = null)
        {
            Document docSource;
            List<Document> docs = new List<Document>();
            docs = GLOBAL.docSet;
            docs.Add(documentHote);
            
            if (rli == null)
            {
                docSource = documentHote;
            }
            else
            {
                if (rli.GetLinkDocument() == null)
                    return false;

                docSource = rli.GetLinkDocument();
            }

            GestionnaireStreamWriter.EcritStreamWriter("\n\r------------------- DOCUMENT EN COURS: " + docSource.PathName + " --------------------");
            // lvl takes each key of the outer dictionary, the same keys creeVuesReperage reads as
            // document paths, so each call walks the apartments of every document, not only
            // docSource.
            foreach (string lvl in GLOBAL.listeAppartementsDocsNiveaux.Keys)
            {
                foreach (string appartement in GLOBAL.listeAppartementsDocsNiveaux[lvl].Keys)
                {
                    if(DATA_Interface.selectedLayouts != null)
                    {
                        if (!DATA_Interface.selectedLayouts.Contains(appartement))
                            continue;
                    }
                    
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t- Traitement de l'appartement: " + appartement);
                    // dataStorer.retrieve fills its static retrieved fields for the view just
                    // tested, so the two comparisons after it read that view's tags, and && keeps
                    // that order. The query is lazy: Count() and First() each run the collector
                    // and retrieve again.
                    IEnumerable <View> lesVuesReperages = new FilteredElementCollector(documentHote)
                                                                .OfClass(typeof(ViewPlan))
                                                                .Cast<View>()
                                                                .Where(v => dataStorer.retrieve(v) && dataStorer.retrievedApt == appartement && dataStorer.retrievedViewType == "reperage");

                    if (lesVuesReperages.Count()<1)
                    {
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Vue de repérage non trouvée on saute cet élément pour le repérage.");
                        continue;
                    }
                    else
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Vue de repérage trouvée.");
                    
                    // Only the first tagged view is used if several carry the same apartment and
                    // type.
                    View viewSource = lesVuesReperages.First();



                    IEnumerable<View> lesVuesPlans = new FilteredElementCollector(documentHote)
                                                                .OfClass(typeof(ViewPlan))
                                                                .Cast<View>()
                                                                .Where(v => dataStorer.retrieve(v) && dataStorer.retrievedApt == appartement && dataStorer.retrievedViewType == "plan");

                    if (lesVuesPlans.Count()<1)
                    {
                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Vue en plan détourée non trouvée.");
                        continue;
                    }

                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Vue en plan détourée trouvée, copie du detourage.");
                    ViewPlan viewDest = lesVuesPlans.First() as ViewPlan;
                    // The crop shape of the cropped plan view gives the loops that become the
                    // filled region's boundary.
                    ViewCropRegionShapeManager vcs = viewDest.GetCropRegionShapeManager();
                    IList<CurveLoop> curves = vcs.GetCropShape();


                    //on récupère ici le type de zone à la quelle on va appliquer les contours
                    ElementId FRIdMAX = new ElementId(-1);
                    // Picks the first filled region type whose name contains
                    // MesDonnees.nomHachurePlanReperage, ignoring case. If none matches, the first
                    // type of the collector is used, and with no types at all the id stays -1.
                    FilteredElementCollector fillregiontype = new FilteredElementCollector(uidoc.Document).OfClass(typeof(FilledRegionType));
                    if (fillregiontype != null)
                    {

                        //d'abord on recupère le type de détourage qui contient lenom passé en paramètre.
                        foreach (Element iType in fillregiontype)
                        {
                            if (iType.Name.ToUpper().Contains(MesDonnees.nomHachurePlanReperage.ToUpper()))
                            {
                                FRIdMAX = iType.Id;
                                break;
                            }
                            else
                            {
                                if (FRIdMAX.IntegerValue != -1)
                                {
                                    break;
                                }
                            }
                        }
                        if (FRIdMAX.IntegerValue == -1 && fillregiontype.Count() > 0)
                            FRIdMAX = fillregiontype.First().Id;

                    }
                    else
                    {
                        TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language],GLOBAL.Langue["W_ZoneMarquage"][GLOBAL.Language]);
                        return false;
                    }
                    // Collected before the transaction, so a second run replaces the outline on
                    // the marking view instead of adding another one.
                    FilteredElementCollector fecRepereTemp = new FilteredElementCollector(documentHote, viewSource.Id)
                                                                                                    .OfClass(typeof(FilledRegion));

                    using (Transaction t = new Transaction(documentHote, GLOBAL.Langue["T_NEW_filledRegion"][GLOBAL.Language]))
                    {
                        t.Start();

                        // OffAxisWarningSwallower is set as the failures preprocessor, so failures
                        // raised in this transaction pass through it during commit.
                        FailureHandlingOptions failureHandlingOptions = t.GetFailureHandlingOptions();
                        failureHandlingOptions.SetFailuresPreprocessor(new OffAxisWarningSwallower());
                        t.SetFailureHandlingOptions(failureHandlingOptions);

                        GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Création de la zone remplie de repérage.");

                        //si il y a déjà des regions applique dans la vue, on les supprime
                        foreach (Element el in fecRepereTemp.ToElements())
                        {
                            documentHote.Delete(el.Id);
                        }

                        // One filled region per apartment, of type FRIdMAX, in the marking view,
                        // with every loop of the crop shape as its boundary.
                        FilledRegion fr = FilledRegion.Create(documentHote, FRIdMAX, viewSource.Id, curves);
                        t.Commit();

                    }



                }

            }

            return true;
        }


    }


}
