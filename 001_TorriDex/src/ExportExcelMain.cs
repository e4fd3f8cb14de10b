#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing.Imaging;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
#endregion

// Ici regroupper les diférents objets permettant d'exporter des données vers Excel.

namespace TorriDex
{
    class ExportExcelMain
    {
        XX_UtilExcel _utilExcel;

        // Boolétan pour savoir une fois pour toute si la modification réalisée est une création
        // ou une modification du tableau. 
        internal bool _initExcelReussie;

        FamilySymbol _symboleEtiquettePiece;

        internal ExportExcelMain()
        {
            // Opens the workbook at the configured path. _initExcelReussie tells callers whether
            // it can be used.
            _utilExcel = new XX_UtilExcel(MesDonnees.pathFichierExcel, false);
            _initExcelReussie = _utilExcel._initReussie;
        }
        //
        internal bool SauvegardeExcel(string path)
        {
            // The path is switched only after a successful save, so a failed save leaves later
            // writes aimed at the previous file.
            if (_utilExcel.SauvegardeExcel(path))   // On essaye de sauvegarder le fichier en cours d'utilisation.
            {
                _utilExcel.ChangeFilePath(path);    // On informe _utilExcel que l'utilisatyeur travail désormais sur le fichier créé.
                return true;
            }
            return false;
        }

        #region Méthode principale / appellante pour la création du fichier Excel et d'images
        //****************************************** CREATION EXPORT EXCEL ********************************************************
        //*************************************************************************************************************************
        internal void CreationExcelMain()
        {
            string MonString = "\r\n \r\n --- Vérification CreationExcelMain ---";
            MonString += "\r\n\t Démarrage initialisation.";

            // On met de côté la vue en cours pour ne pas forcer l'utilisateur à la retrouver après.
            ElementId mapV = MesDonnees.docHote.ActiveView.Id;

            // on récupère la liste de viewPlan sélectionnée par l'uitilisateur, elles sont donc dans le document hôte.
            FilteredElementCollector collector = new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(ViewPlan));
            List<ViewPlan> listeVues = new List<ViewPlan>();
            // Views are matched by name against every host plan view. Two plans sharing a selected
            // name are both added, and unknown names are silently dropped.
            foreach (string nomVueP in MesDonnees.listeVues)
            {
                foreach (Element elt in collector)
                {
                    ViewPlan vueP = elt as ViewPlan;
                    if (vueP != null && vueP.Name == nomVueP)
                    {
                        listeVues.Add(vueP);
                    }
                }
            }
            MonString += "\r\n\t\t Vues en plan sélectionnées par l'utilisateur récupérées. " + listeVues.Count + " vues.";

            // Duplique les vues dans le cas où les extraits de plan doivent exister sans chevaucher une partie masquée de l'IFC liée.
            // Les vues sont ensuite nommées de la même façon que sont référencées les pièces de la maquette liée dans le document hôte.
            // Il faudra par la suite les extraire du document hôte ou elles viennent d'être créées pour les intégrer dans les documents liés.
            List<ViewPlan> vuesDupliquees = null;
            // Duplicated plan views are needed only when a plan-image column letter is set.
            // Otherwise vuesDupliquees stays null, and the cleanup below is guarded by the same
            // test.
            if (MesDonnees.dicoColonnesParametre[9] != "")
            {
                vuesDupliquees = XX_Utilitaires.DupliqueVues(listeVues, true);
            }

            MonString += "\r\n\t Initialisation réalisée avec succès : ";

            GestionnaireStreamWriter.EcritStreamWriter(MonString);
            MonString = "";
            //#######################     Fin de l'initialisation.     #################################

            // Pour chaque document...
            foreach (Document docAIncorporer in MesDonnees.docSet)
            {
                MonString += "\r\n\t Document : " + docAIncorporer.PathName + "\r\n";
                // Il est vraiment préférable de travailler sur un seul document à la fois, dans un souci de fiabilité et de rapidité, on enregistre donc le document en cours de traitement.
                MesDonnees.docEnCours = docAIncorporer;

                // Attention : ici on récupère les portes de chaque document pour réaliser le tableau excel (une porte par ligne - plusieurs dans le cas de la C.U)
                // et on les compte bien séparément car il sera nécessaire de les récupérer ensuite un à un. (on réalise une nouvelle collection à chaque nouvelle porte.)
                //**** DEBUT DU SCAN DU DOCUMENT ***********************
                collector = new FilteredElementCollector(docAIncorporer).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance));

                //******** PII *****************
                MonString += "\r\n\t Filtrage des portes réalisé : " + collector.Count().ToString() + " portes trouvées";

                // Et, attention, cette collection de FamilyInstance n'est constituée que des portes d'un document donc faire ensuite attention à
                // bien savoir dans quel docuement se trouve la porte.
                if (collector.Count() >= 1)
                {
                    // The row counters are sized to this document's door count before writing.
                    // This runs again for each document in docSet.
                    _utilExcel.InitialiseCompteursCasCreation(collector.Count());
                    GestionnaireStreamWriter.EcritStreamWriter(MonString);
                    MonString = "";

                    //*******      REMPLISSAGE DU TABLEAU POUR CHAQUE PORTE      ******************** (Dans le cas de la création.)
                    MonString += "\r\n\r\n\t Remplissage du tableau pour chaque porte.";

                    // Cette fonction remplit la table de paramètres et récupère le dictionnaire handleId, numéro de ligne pour la première ligne du tableau.
                    Dictionary<string, SortedDictionary<int, string>> dataTable;
                    Dictionary<ElementId, int> dicoIdLignes;
                    // dicoIdLignes is keyed by ElementId from this document only. Ids from
                    // different linked documents can collide, so it is rebuilt for every document.
                    dataTable = RemplitTable(collector, out dicoIdLignes);
                    //******** PII *****************
                    MonString += "\r\n\t Remplissage de la table de paramètres pour chaque porte réalisée.";
                    foreach (string key in dataTable.Keys)
                    {
                        MonString += string.Format("\r\n\t\t Colonne {0} nombre de valeurs {1}", key, dataTable[key].Count());
                    }
                    GestionnaireStreamWriter.EcritStreamWriter(MonString);
                    MonString = "";

                    //*******      FIN DU REMPLISSAGE DU TABLEAU POUR CHAQUE PORTE      ***************
                    //**** FIN DU SCAN DU DOCUMENT ***********************
                    
                    // Affichage du tableau Excel
                    //******** PII *****************
                    MonString += "\r\n\r\n\t Création du tableau Excel.";

                    // Les lignes sont constituées du dataTable.
                    foreach (string key in dataTable.Keys)
                    {
                        // One failed column aborts the whole run. Later documents are then left
                        // unprocessed, and duplicated views and the section view are not deleted.
                        if (!_utilExcel.EcritColonne(key, dataTable[key]))
                        {
                            MonString += "\r\n\t ECHEC LORS DE LA CREATION DU TABLEAU EXCEL";
                            GestionnaireStreamWriter.EcritStreamWriter(MonString);
                            return;
                        }
                    }

                    // Pour finir on toilettes des trucs à la main qu'on peut pas faire avec _utilExcel.
                    if (!_utilExcel.RecopieMeFExcel())
                    {
                        // On this path the message is never written to the log before returning,
                        // and the same cleanup is skipped.
                        MonString += "\r\n\t ECHEC LORS DE LA MISE EN FORME DU TABLEAU EXCEL";
                        return;
                    }
                    MonString += "\r\n\t Tableau excel réalisé.";
                    //******** FIN PII *****************
                    GestionnaireStreamWriter.EcritStreamWriter(MonString);
                    MonString = "";

                    // Ici on remplit le reste du tableau Excel : Les images dans la colonne
                    // devanture, baie vitrée + camera :
                    // Si l'utilisateur a demandé la création de ces vues.
                    if (MesDonnees.dicoColonnesParametre[9] != "")
                    {
                        MonString += "\r\n\t --- Gestion des niveaux ---";
                        // Maps each door to the duplicated plan view of its level. Doors missing
                        // from the map receive no plan image.
                        Dictionary<ElementId, ElementId> dicoNiveaux = XX_Utilitaires.DictionnairePortesNiveau(vuesDupliquees, collector, false);
                        MonString += "\r\n\t Dictionnaire réalisé, " + dicoNiveaux.Count().ToString() + " niveaux trouvés.";

                        MonString += "\r\n\r\n\t Création de l'extrait de plan de chaque porte.";
                        ExtraireVuesEnPlan(vuesDupliquees, dicoNiveaux, dicoIdLignes);
                        MonString += "\r\n\t Création des extraits de plan pour chaque porte terminée.";
                        GestionnaireStreamWriter.EcritStreamWriter(MonString);
                        MonString = "";
                    }

                    // Si l'utilisateur a demandé la création d'élévations.
                    if (MesDonnees.dicoColonnesParametre[10] != "")
                    {
                        MonString += "\r\n\r\n\t Création de l'élévation de chaque porte.";
                        ExtraireElevations(MesDonnees.sectionView, dicoIdLignes, true);
                        MonString += "\r\n\t Création des extraits de plan pour chaque porte terminée.";
                        GestionnaireStreamWriter.EcritStreamWriter(MonString);
                        MonString = "";
                    }
                }
            }
            // This test must match the one guarding the duplication. The foreach over
            // vuesDupliquees would throw if it ran while the list is null.
            if (MesDonnees.dicoColonnesParametre[9] != "")
            {
                // On remet en avant la vue qui était au premier plan afin de ne pas avoir à la chercher ensuite.
                try
                {
                    // Restoring the original active view is best effort. Any failure is ignored so
                    // that cleanup still runs.
                    MesDonnees.uiDoc.ActiveView = MesDonnees.docHote.GetElement(mapV) as View;
                }
                catch
                { }

                using (Transaction t = new Transaction(MesDonnees.docHote, "Suppression des vues créées pour les extraits de plans"))
                {
                    t.Start();
                    // Au surplus, on supprime les vues reproduites pour les extraits de plan.
                    foreach (ViewPlan viewPlan in vuesDupliquees)
                    {
                        try
                        {
                            MesDonnees.docHote.Delete(viewPlan.Id);
                        }
                        catch
                        { }
                    }
                    // Ainsi que l'élévation;
                    try
                    {
                        // The section view is deleted only inside this plan-image branch, even
                        // when elevations were made without plan images.
                        MesDonnees.docHote.Delete(MesDonnees.sectionView.Id);
                    }
                    catch
                    { }
                    t.Commit();
                }
            }
            // Clears the shared static state once all documents are done. Nothing in MesDonnees
            // should be read after this call.
            MesDonnees.flushStatic();
        }
        //
        // Méthode permettant de compléter le tableau Excel. (Dans le cas où un fichier Excel existe et refléte le résultat similaire d'un
        // précédent passage pour un jeu de maquettes différent.)
        //
        //                              Réalisation complétude tableau.
        //*************************************************************************************************************************
        //*************************************************************************************************************************
        //                                          Méthode principale
        internal void CompleteTableauPortes(SortedDictionary<int, string> listeColonnesARemplir)
        {
            string MonString = "\t\t Vérification CompleteTableauPortes.";
            MonString += "\r\n\t\t Liste des colonnes à remplir : ";
            foreach (string col in listeColonnesARemplir.Values)
            {
                MonString += col + " ";
            }

            #region Acquisition des données dans le tableau en cours et le préparer pour la lecture ultérieure.
            //*************************************************************************************************************************
            //                                      PREPARATION DE _utilExcel
            // On pose les compteurs à -1, car le tableau est censé exister.
            _utilExcel.InitialiseCompteursCasFichierExistant();
            //*************************************************************************************************************************

            // Sans colonnes d'identification, le fichier ne peut pas être lu.
            if (MesDonnees.colonneIdFichier == "" || MesDonnees.colonneIdPorte == "")
            {
                TaskDialog.Show("CALLANIA", "Impossible de lire votre fichier Excel : nous ne trouvons pas de colonne référençant l'adresse du fichier utilisé et l'Id Revit de la porte utilisée. Veuillez vérifier votre fichier excel.");
                return;
            }

            //*************************************************************************************************************************
            //              D'abord il faut trouver la colonne UniqueId de la maquette de la porte en question.
            string ColonneUnqiueId = MesDonnees.colonneIdPorte;
            string ColonneNomFichier = MesDonnees.colonneIdFichier;
            MonString += "\r\n\t\t ColonneIdFichier trouvée : " + ColonneNomFichier + " et colonneIdPorte trouvée : " + ColonneUnqiueId;

            //*************************************************************************************************************************
            // PRELEVEMENT DU FICHIER EXISTANT

            // Prélèvement des valeurs à utiliser.
            Dictionary<string, string> dicoUnqiueId = _utilExcel.LitColonne(ColonneUnqiueId, ColonneNomFichier);
            List<string> listeUnqiueId = dicoUnqiueId.Keys.ToList<string>();
            MonString += "\r\n\t\t Dictionnaire des UniqueId de la colonne : il comprend " + listeUnqiueId.Count() + " éléments.";

            // On construit le dictionnaire qu on fournira à _utilExcel pour modifier les lignes du tableau excel :
            List<SortedDictionary<int, string>> dataTable = new List<SortedDictionary<int, string>>();
            for (int i = 0; i < listeColonnesARemplir.Count; i++)
            {
                dataTable.Add(new SortedDictionary<int, string>());
            }
            #endregion

            //*************************************************************************************************************************
            // Remplissage du tableau excel.
            //*************************************************************************************************************************
            int iMonCompteur = -1;
            foreach (string UniqueId in listeUnqiueId)
            {
                // The row index is the position in the dictionary's key order, which is the order
                // LitColonne returned. Rows whose door is not found still consume an index.
                iMonCompteur++;
                //Gestion du fichier auquel appartient la porte.
                Document docViseImage = null;

                // Parcours des docSET pour identifier le document où est la porte.
                foreach (Document docCherche in MesDonnees.docSet)
                {
                    // A door is matched only when its stored path equals a loaded document's
                    // PathName exactly. Otherwise the row stays blank.
                    if (docCherche.PathName == dicoUnqiueId[UniqueId]) { docViseImage = docCherche; break; }
                }
                if (docViseImage != null)
                {
                    Element eltPorte = docViseImage.GetElement(UniqueId);

                    if (eltPorte != null && eltPorte is FamilyInstance)
                    {
                        MonString += "\r\n\t\t\t Porte : " + eltPorte.Id;

                        int iColonne = -1;
                        foreach (int maColonne in listeColonnesARemplir.Keys)
                        {
                            iColonne++;
                            MonString += "\r\n\t\t\t i= " + maColonne + " et dicoNumeroType[i] = " + (int)MesDonnees.dicoNumeroType[maColonne];

                            // A column whose type is 0 is skipped, although iColonne has already
                            // advanced, so its data list stays empty.
                            if (MesDonnees.dicoNumeroType[maColonne] == 0) continue;
                            string valeur = "";
                            switch (MesDonnees.dicoNumeroType[maColonne])
                            {
                                case TypeElt.eltPorte:
                                    try
                                    {
                                        valeur = MesDonnees.ToValueDisplayString(eltPorte.LookupParameter(MesDonnees.dicoNumeroParametre[maColonne]));
                                    }
                                    catch { }
                                    break;
                                case TypeElt.eltType:
                                    try
                                    {
                                        valeur = MesDonnees.ToValueDisplayString((eltPorte as FamilyInstance).Symbol.LookupParameter(MesDonnees.dicoNumeroParametre[maColonne]));
                                    }
                                    catch
                                    { }
                                    break;
                                case TypeElt.eltPieceFrom:
                                    try
                                    {
                                        // FromRoom, ToRoom or Host can be null for some doors. The
                                        // empty catch then leaves the value blank for that row
                                        // instead of stopping.
                                        valeur = MesDonnees.ToValueDisplayString((eltPorte as FamilyInstance).FromRoom.LookupParameter(MesDonnees.dicoNumeroParametre[maColonne]));
                                    }
                                    catch
                                    { }
                                    break;
                                case TypeElt.eltPieceTo:
                                    try
                                    {
                                        valeur = MesDonnees.ToValueDisplayString((eltPorte as FamilyInstance).ToRoom.LookupParameter(MesDonnees.dicoNumeroParametre[maColonne]));
                                    }
                                    catch
                                    { }
                                    break;
                                case TypeElt.eltHoteMur:
                                    try
                                    {
                                        valeur = MesDonnees.ToValueDisplayString((eltPorte as FamilyInstance).Host.LookupParameter(MesDonnees.dicoNumeroParametre[maColonne]));
                                    }
                                    catch
                                    { }
                                    break;
                                case TypeElt.eltIdPorte:
                                    try
                                    {
                                        valeur = eltPorte.Id.IntegerValue.ToString();
                                    }
                                    catch
                                    { }
                                    break;
                            }
                            // Empty values are not added, so EcritColonne receives only the rows
                            // that have data.
                            if (valeur != "")
                            {
                                dataTable[iColonne].Add(iMonCompteur, valeur);
                            }
                        }
                    }
                }
            }
            GestionnaireStreamWriter.EcritStreamWriter(MonString);
            MonString = "";

            // On rempli les colonnes une par une.
            int iMonCompteur2 = 0;
            foreach (int maColonne in listeColonnesARemplir.Keys)
            {
                // dataTable was built in the same key order as listeColonnesARemplir, so the index
                // iMonCompteur2 lines each data list up with its column letter.
                _utilExcel.EcritColonne(listeColonnesARemplir[maColonne], dataTable[iMonCompteur2]);
                iMonCompteur2++;
            }
        }
        //                              Fin réalisation complétude tableau.
        //*************************************************************************************************************************
        //*************************************************************************************************************************        
        #endregion

        //
        //***********************************************   COEUR DU LE PROGRAMME   ***************************************************
        //                                              REMPLISSAGE DU TABLEAU EXCEL
        //*************************************************************************************************************************
        //*************************************************************************************************************************
        internal Dictionary<string, SortedDictionary<int, string>> RemplitTable(FilteredElementCollector collector, out Dictionary<ElementId, int> dicoIdLignes)
        {

            //*********************************************************************************
            //                      INITIALISATION DES VARIABLES DE SORTIE
            // On crée la structure de données qui sera renvoyée en sortie : une table, dont les lignes seront identifiées par le chiffre figurant pour la porte correspondante dans le SortedDictionary
            // et les colonnes par le string qui les représentera par la suite dans le tableau excel. Pour le reste, chaque table contient les données d'une colonne.

            //*****   CREATION DU DICTIONNAIRE RETOURNE QUI CONTIENDRA LE TABLEAU DUDATA
            Dictionary<string, SortedDictionary<int, string>> dataTable = new Dictionary<string, SortedDictionary<int, string>>();
            // On y ajoute une sortedDictionnary par paramètre qui comportera donc la ligne et la valeur de chaque élément.
            for (int i = 0; i < 9; i++)
            {
                // Only the first nine configured slots become data columns. Slots 9 (plan image)
                // and 10 (elevation image) hold column letters for pictures and are filled
                // separately.
                if (MesDonnees.dicoColonnesParametre[i] != "")
                {
                    // Tant que l'utlisateur a demandé à ce que ses colonnes soient remplies et pas restent vide.
                    dataTable.Add(MesDonnees.dicoColonnesParametre[i], new SortedDictionary<int, string>());
                }
            }
            dicoIdLignes = new Dictionary<ElementId, int>();
            //*************************************************************************************************************************


            //*************************************************************************************************************************
            //                          REMPLISSAGE DU DICTIONNAIRE DES VALEURS PAS COLONNE DU TABLEAU
            int maLigne = -1;
            foreach (Element elt in collector)
            {
                // The row counter advances for every collected element, even those skipped below,
                // so a skipped element leaves an empty row rather than shifting later doors up.
                maLigne++;
                FamilyInstance porte = elt as FamilyInstance;
                if (porte != null && porte.Id.IntegerValue != -1)
                {
                    // Maps the door to its zero-based row. The image methods later add
                    // premiereLigneExcel to this row, so every door that receives an image must be
                    // registered here.
                    dicoIdLignes.Add(porte.Id, maLigne);
                    // On récupère les parametres ciblés.
                    string parUrlFichier = "";
                    string parIdPorte = "";
                    string parNomLevel = "";
                    string typeOuvrage = "";
                    string largFinition = "";
                    string typeFicheTechnique = "";
                    string descriptionBloc = "";
                    string finition = "";
                    string oDMenuiserie = "";

                    parUrlFichier = porte.Document.PathName;
                    parIdPorte = porte.UniqueId;
                    // This reads the level through docEnCours, not porte.Document, so docEnCours
                    // must be the document that the collector scanned.
                    parNomLevel = MesDonnees.docEnCours.GetElement(porte.LevelId).Name;

                    if (porte.GetTypeId() != null && porte.GetTypeId().IntegerValue != -1)
                    {
                        // Code, description and type comments all come from the door's type. A
                        // type lacking one of these parameters would throw here, because the
                        // results are used without a null check.
                        typeOuvrage = MesDonnees.docEnCours.GetElement(porte.GetTypeId()).get_Parameter(BuiltInParameter.ALL_MODEL_CODE).AsValueString();
                        descriptionBloc = MesDonnees.docEnCours.GetElement(porte.GetTypeId()).get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsValueString();
                        typeFicheTechnique = MesDonnees.docEnCours.GetElement(porte.GetTypeId()).get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).AsValueString();
                    }

                    Wall hoteWall = porte.Host as Wall;
                    #region parFinitionPorte  
                    if (hoteWall != null)
                    {
                        CompoundStructure compStr = hoteWall.WallType.GetCompoundStructure();
                        if (compStr != null)
                        {
                            int theIndex = 0;
                            bool findBet = false;
                            // Starts from the first layer as the widest candidate. GetLayers() is
                            // indexed at 0, so this assumes the structure has at least one layer.
                            CompoundStructureLayer maLayer = compStr.GetLayers()[0];
                            foreach (CompoundStructureLayer macLyer in compStr.GetLayers())
                            {
                                Material thisMaterial = MesDonnees.docEnCours.GetElement(macLyer.MaterialId) as Material;

                                // List of layer we want to synthetise
                                List<string> myList = new List<string>() { "BET", "bét".ToUpper(), "CONC" };
                                if (thisMaterial != null)
                                {
                                    bool trigger = false;
                                    foreach (string name in myList)
                                    {
                                        if (thisMaterial.Name.ToUpper().Contains(name))
                                        {
                                            trigger = true;
                                            break;
                                        }
                                    }
                                    if (trigger)
                                    {
                                        finition = thisMaterial.Name;
                                        findBet = true;
                                        break;
                                    }
                                }
                                // This is reached only while no concrete layer has been found, so
                                // maLayer ends up as the widest layer seen before the loop
                                // stopped.
                                if (macLyer.Width > maLayer.Width) maLayer = macLyer;
                            }
                            // The fallback takes its name from the widest layer; a widest layer
                            // with no material (id -1) leaves the finish empty.
                            if (!findBet && maLayer.MaterialId.IntegerValue != -1)
                            {
                                finition = MesDonnees.docEnCours.GetElement(maLayer.MaterialId).Name;
                            }
                        }
                    }
                    #endregion

                    if (hoteWall != null)
                    {
                        // WallType.Width is in internal feet and is converted to centimetres. For
                        // example, 0.6562 ft gives about 20 cm, written with the current culture's
                        // decimal separator.
                        largFinition = UnitUtils.ConvertFromInternalUnits(hoteWall.WallType.Width, DisplayUnitType.DUT_CENTIMETERS).ToString();
                    }

                    if (porte.FacingOrientation != null && porte.HandOrientation != null)
                    {
                        // Hand is decided by the sign of the triple product of facing, hand and
                        // vertical Z: positive gives "GP", zero or negative gives "DP". A door
                        // with neither orientation keeps an empty hand cell.
                        oDMenuiserie = (porte.FacingOrientation.TripleProduct(porte.HandOrientation, XYZ.BasisZ) > 0) ? "GP" : "DP";
                    }

                    List<string> valLigne = new List<string>() { parUrlFichier, parIdPorte, parNomLevel, finition, largFinition, typeOuvrage, descriptionBloc, typeFicheTechnique, oDMenuiserie };

                    for (int i = 0; i < 9; i++)
                    {
                        if (MesDonnees.dicoColonnesParametre[i] != "")
                        {
                            // Column i of valLigne must match slot i of dicoColonnesParametre: 0
                            // file path, 1 UniqueId, 2 level, 3 finish, 4 width, 5 code, 6
                            // description, 7 type comments, 8 hand. Reordering either one shifts
                            // every column.
                            dataTable[MesDonnees.dicoColonnesParametre[i]].Add(maLigne, valLigne[i]);
                        }
                    }
                }
            }
            //------THE END : ON REGARDE LE TABLE RENVOYEE
            return dataTable;
        }

        #region EXTRACTION DES VUES EN PLAN ET DES ELEVATIONS
        //***********************************************************
        //
        //------------    LES IMAGES DES VUES EN PLAN     ------------
        //
        //***********************************************************
        internal void ExtraireVuesEnPlan(List<ViewPlan> listeVues, Dictionary<ElementId, ElementId> dicoNiveaux, Dictionary<ElementId, int> dicoIdLignes, bool afficheMessage = false)
        {
            string MonString = "\r\n\t Vérification CreerToutesImages";
            // GESTION DEI L'ETIQUETTE DE PIECE : Il en faut une de bien nommée.
            foreach (Element elt in new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(FamilySymbol)))
            {
                FamilySymbol symbole = elt as FamilySymbol;
                if (symbole != null)
                {
                    Family family = symbole.Family;
                    if (family != null && family.Name == "CALLANIA_Etiquette piece")
                    {
                        _symboleEtiquettePiece = symbole;
                        MonString += "\r\n\t\t Etiquette de pièces trouvée : " + _symboleEtiquettePiece.Name;
                        break;
                    }
                }
            }

            // Pour chaque vue sélectionnée par l'utilisateur.
            foreach (ViewPlan vueP in listeVues)
            {
                // ExportImage uses ExportRange.CurrentView, so the target view must be made active
                // before any export.
                MesDonnees.uiDoc.ActiveView = vueP;

                MonString += "\r\n\r\n\t\t Démarrage de la création des aperçus de portes pour le niveau " + vueP.Name + " d'id " + vueP.Id.IntegerValue + "\r\n";
                // This re-collects doors from docEnCours for each view. The image name uses the
                // index i in this collection, so images from different views or documents can
                // overwrite each other.
                IEnumerable<Element> collector = new FilteredElementCollector(MesDonnees.docEnCours).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance));

                //******** PII *****************
                MonString += " - " + collector.Count() + " éléments";

                // On boucle sur les portes :
                for (int i = 0; i < collector.Count(); i++)
                {
                    Element elt = collector.ElementAt(i);
                    // Only doors whose level maps to this duplicated view are drawn, which keeps
                    // each door on a single plan.
                    if (dicoNiveaux.Keys.Contains(elt.Id) && dicoNiveaux[elt.Id].IntegerValue == vueP.Id.IntegerValue)
                    {
                        MonString += "\r\n\t\t\t Element " + elt.Id.ToString() + " - bon niveau";
                        FamilyInstance porte = elt as FamilyInstance;
                        if (porte != null)
                        {
                            MonString += " - est une porte";
                            string monPath = "";
                            string[] monPath0 = MesDonnees.docHote.PathName.Split('\\');
                            foreach (string s in monPath0)
                            {
                                if (monPath0.Last<string>() != s)
                                {
                                    monPath += s + "\\";
                                }
                            }
                            monPath += @"VueEnPlan" + i.ToString();
                            try
                            {
                                CreerVueEnPlan(porte, vueP, dicoIdLignes, monPath);
                            }
                            catch { }
                        }
                    }
                }
            }
            if (afficheMessage)
            {
                GestionnaireStreamWriter.EcritStreamWriter(MonString);
            }
        }

        // Extrait un viewPlan identifié pour une porte.
        internal void CreerVueEnPlan(FamilyInstance porte, ViewPlan vueP, Dictionary<ElementId, int> dicoIdLignes, string pathImage, bool afficheMessages = false)
        {
            string MonString = string.Format("\r\n\t\t Vérification CreerImage pour porte {0}", porte.Id);
            // Petit check up pour s'assurer que la porte est bien dans le model traité (avec les Id qui skippent il faut faire gaffe)
            if ((porte as Element).get_BoundingBox(vueP) == null)
            {
                return;
            }

            #region On bidouille un peu (plus beaucoup finalement) la vue pour qu'elle soit sympa !
            //*************************************************************************************************************************
            RoomTag thisRoomFrom = null;
            RoomTag thisRoomTo = null;

            using (Transaction t = new Transaction(MesDonnees.docHote, "Positionnement Tag"))
            {
                t.Start();
                // On récupère les bordures de l'élément et on les agrandit un peu.
                vueP.CropBoxActive = false;     // Afin de maitriser de façon pertinente la taille du CropBox, il faut désactiver le cropBox et le crépactiver
                vueP.CropBoxActive = true;      // Ensuite, ça marche.

                BoundingBoxXYZ maBBox = porte.get_BoundingBox(vueP);

                // Centre and size are taken before the margin is added. The label placement below
                // uses these unpadded values.
                XYZ vCentre = (0.5 * maBBox.Min) + (0.5 * maBBox.Max);

                double lng = maBBox.Max.X - maBBox.Min.X;
                double lrg = maBBox.Max.Y - maBBox.Min.Y;

                MonString += "\r\n\t\t\t bbox avant modifications : " + maBBox.Min + " et " + maBBox.Max + " et rotation " + maBBox.Transform.OfPoint(XYZ.BasisX) + " et " + maBBox.Transform.OfPoint(XYZ.BasisY);

                XYZ ajoutXY = new XYZ(1, 1, 0);
                // This pads the box by offsetContourPorte on X and Y only. For example, an offset
                // of 1 turns a 3×1 box into 5×3.
                maBBox.Min += -(MesDonnees.offsetContourPorte) * ajoutXY;
                maBBox.Max += (MesDonnees.offsetContourPorte) * ajoutXY;

                // le transformateur pour les points.
                Transform trans = vueP.get_BoundingBox(vueP).Transform;

                // On récupère les points et on les transforme.
                List<XYZ> liPoints = new List<XYZ>()
                {
                    maBBox.Min,
                    new XYZ(maBBox.Min.X, maBBox.Max.Y, maBBox.Min.Z),
                    maBBox.Max,
                    new XYZ(maBBox.Max.X, maBBox.Min.Y, maBBox.Min.Z)
                };
                for (int i = 0; i < 4; i++)
                {
                    // Converts the four plan corners into view coordinates. Their min and max then
                    // give a box aligned with the view axes, which covers a rotated view.
                    liPoints[i] = trans.Inverse.OfPoint(liPoints[i]);
                }

                // On recalcule la bbox pour l'aligner sur les axes principaux de la vue.
                double cMinX = liPoints[0].X;
                double cMinY = liPoints[0].Y;
                double cMaxX = liPoints[0].X;
                double cMaxY = liPoints[0].Y;

                for (int i = 1; i < 4; i++)
                {
                    if (liPoints[i].X < cMinX) cMinX = liPoints[i].X;
                    if (liPoints[i].Y < cMinY) cMinY = liPoints[i].Y;

                    if (liPoints[i].X > cMaxX) cMaxX = liPoints[i].X;
                    if (liPoints[i].Y > cMaxY) cMaxY = liPoints[i].Y;
                }

                XYZ PminXY = new XYZ(cMinX, cMinY, maBBox.Min.Z);
                XYZ PmaxXY = new XYZ(cMaxX, cMaxY, maBBox.Min.Z);

                // On nxprime les XYZ modifiés dans la bbox.
                maBBox.Min = PminXY;
                maBBox.Max = PmaxXY;

                MonString += "\r\n\t\t\t bbox APRES modifications : " + maBBox.Min + " et " + maBBox.Max + " et rotation " + maBBox.Transform.OfPoint(XYZ.BasisX) + " et " + maBBox.Transform.OfPoint(XYZ.BasisY);

                // On modifie la bbox
                vueP.CropBox = maBBox;
                // CIBLAGE TAGS DE PIECES.
                // On calcule pour cela les points auxquels se situent les tags associés aux ID des pièces cieblées.
                // Computes the point at which the labels are to be set, based on the porte closeness to the transom
                ElementId piece1 = (porte.FromRoom != null) ? porte.FromRoom.Id : null;
                ElementId piece2 = (porte.ToRoom != null) ? porte.ToRoom.Id : null;
                int nbPieces = 0;

                if (piece1 != null)
                {
                    try
                    {
                        XYZ PositionEtiquette = XX_Utilitaires.CalculePositionEtiquette(vCentre, lng, lrg, MesDonnees.docEnCours.GetElement(piece1) as SpatialElement, porte, false);
                        UV posTag = new UV(PositionEtiquette.X, PositionEtiquette.Y);

                        // Dans quelle doc se trouve la pièce.
                        LinkElementId Link1Elt1;
                        if (MesDonnees.docHote.PathName == MesDonnees.docEnCours.PathName)
                        {
                            Link1Elt1 = new LinkElementId(piece1);
                        }
                        else
                        {
                            // A room from a linked model must be referenced through its
                            // RevitLinkInstance, and listeRLI must hold an entry for docEnCours. A
                            // failure is swallowed and no tag is placed.
                            Link1Elt1 = new LinkElementId(MesDonnees.listeRLI[MesDonnees.docEnCours], piece1);
                        }

                        thisRoomFrom = MesDonnees.docHote.Create.NewRoomTag(Link1Elt1, posTag, vueP.Id);
                        // On change le type de tag
                        if (_symboleEtiquettePiece != null)
                        {
                            thisRoomFrom.ChangeTypeId(_symboleEtiquettePiece.Id);
                        }
                        MonString += "\r\n\t\t\t Etiquette FromRoom d'Id : " + piece1.IntegerValue.ToString() + " de position " + posTag + " et d'id = " + thisRoomFrom.Id.IntegerValue.ToString();
                        nbPieces += 1;
                    }
                    catch
                    { }
                }
                if (piece2 != null)
                {
                    try
                    {
                        XYZ PositionEtiquette = XX_Utilitaires.CalculePositionEtiquette(vCentre, lng, lrg, MesDonnees.docEnCours.GetElement(piece2) as SpatialElement, porte, false);
                        UV posTag = new UV(PositionEtiquette.X, PositionEtiquette.Y);

                        LinkElementId Link1Elt2;
                        if (MesDonnees.docHote.PathName == MesDonnees.docEnCours.PathName)
                        {
                            Link1Elt2 = new LinkElementId(piece2);
                        }
                        else
                        {
                            Link1Elt2 = new LinkElementId(MesDonnees.listeRLI[MesDonnees.docEnCours], piece2);
                        }
                        thisRoomTo = MesDonnees.docHote.Create.NewRoomTag(Link1Elt2, posTag, vueP.Id);
                        // On change le type de tag
                        if (_symboleEtiquettePiece != null)
                        {
                            thisRoomTo.ChangeTypeId(_symboleEtiquettePiece.Id);
                        }
                        MonString += "\r\n\t\t\t Etiquette ToRoom : " + posTag + " - id = " + thisRoomTo.Id.IntegerValue.ToString();
                        nbPieces += 1;
                    }
                    catch
                    { }
                }

                MonString += "\r\n\t\t Pose des étiquettes de pièce terminée (" + nbPieces.ToString() + " posé(es))";
                MonString += " - bbox.Min " + maBBox.Min + " - bbox.Max " + maBBox.Max;

                t.Commit();
            }
            // On gère les réglage de l'export.
            ImageExportOptions ImExpOpt = new ImageExportOptions();
            //                            ***** Slash inversé à fin que le forzage à JPEG fonctionne.*****
            // Forzage à .jpeg (il y a le point de la fin et le slash inversé ci-dessus, on les ajoute dans le path)
            ImExpOpt.FilePath = pathImage;
            ImExpOpt.HLRandWFViewsFileType = ImageFileType.JPEGLossless;
            ImExpOpt.ExportRange = ExportRange.CurrentView;
            ImExpOpt.PixelSize = 512;

            bool exportReussie = false;
            try
            {
                MesDonnees.docHote.ExportImage(ImExpOpt);
                MonString += " - export de l'image réussi";
                exportReussie = true;
            }
            catch
            {
                MonString += " - ECHEC DE L'EXPORT";
            }
            #endregion

            #region Intégration dans le fichier excel de l'image de la porte.
            // Throws KeyNotFoundException if the door was never given a row. This runs after the
            // tag transaction has been committed, so the tags are then not removed.
            int iMaLigne = dicoIdLignes[porte.Id];
            if (exportReussie)
            {
                // The cell address is the column letter plus the first data row plus the
                // zero-based row. For example, "K" with 2 and 5 gives "K7".
                _utilExcel.IntegrateurImage(pathImage + ".jpg", MesDonnees.dicoColonnesParametre[9] + (MesDonnees.premiereLigneExcel + iMaLigne).ToString()); // par extension .jpg BuiltIn.
            }
            MonString += " - intégration de l'image au fichier excel réalisé";
            #endregion

            // On supprime les étiquettes de pièces
            using (Transaction t = new Transaction(MesDonnees.docHote, "Dépositionnement Tag"))
            {
                t.Start();
                if (thisRoomFrom != null) MesDonnees.docHote.Delete(thisRoomFrom.Id);
                if (thisRoomTo != null) MesDonnees.docHote.Delete(thisRoomTo.Id);
                t.Commit();
            }

            if (afficheMessages) GestionnaireStreamWriter.EcritStreamWriter(MonString);
        }
        //***********************************************************
        //
        //------------        LES IMAGES DES ELEVATIONS     ------------
        //
        //***********************************************************
        internal void ExtraireElevations(ViewSection vue, Dictionary<ElementId, int> dicoIdLignes, bool afficheMessage)
        {
            string MonString = "\r\n\t Vérification ExtraireElevations";

            MesDonnees.uiDoc.ActiveView = vue;

            MonString += "\r\n\r\n\t\t Démarrage de la création des élévations de portes";
            IEnumerable<Element> collector = new FilteredElementCollector(MesDonnees.docEnCours).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance));

            //******** PII *****************
            MonString += " pour " + collector.Count() + " portes.";
            // The ref overload is used here, possibly to clear MonString, so the final write below
            // may log only later text.
            if (afficheMessage) GestionnaireStreamWriter.EcritStreamWriter(ref MonString);

            // On boucle sur les portes :
            for (int i = 0; i < collector.Count(); i++)
            {
                FamilyInstance porte = collector.ElementAt(i) as FamilyInstance;
                if (porte != null)
                {
                    string monPath = "";
                    string[] monPath0 = MesDonnees.docHote.PathName.Split('\\');
                    foreach (string s in monPath0)
                    {
                        if (monPath0.Last<string>() != s)
                        {
                            monPath += s + "\\";
                        }
                    }
                    monPath += @"Elevation" + i.ToString();
                    // Unlike the plan path, this is not wrapped in a try, so an exception for one
                    // door ends the whole elevation loop.
                    CreerElevationPorte(porte, vue, dicoIdLignes, monPath, true);
                }

            }
            if (afficheMessage)
            {
                GestionnaireStreamWriter.EcritStreamWriter(MonString);
            }
        }

        internal void CreerElevationPorte(FamilyInstance porte, ViewSection vueS, Dictionary<ElementId, int> dicoIdLignes, string pathImage, bool afficheMessages = false)
        {
            string MonString = string.Format("\r\n\t\t Vérification de CreerElevationPorte pour la porte {0}", porte.Id);

            #region Variables d'exploitation.
            //#######################################################################
            //####        Récupération de la sectionView utilisée pour faire rapide
            //#######################################################################
            MonString += "\r\n\t\t\t Initialisation des sujets relatifs a la vue";
            FilteredElementCollector collector = new FilteredElementCollector(MesDonnees.docHote).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Viewers);
            Element eltViewer = null;      // Elément de type viewer à partir duquel on va définir la localisation de la nouvelle vue.
            foreach (Element elt in collector)
            {
                // The viewer element is found by matching the section view's name. It is the
                // element that is moved and rotated to frame each door.
                if (elt != null && elt.Name == vueS.Name)
                {
                    eltViewer = elt;
                    break;
                }
            }
            if (eltViewer == null)
            {
                return; // La vue porte a été créée pour faire les images d'après, elle est forcément là. Si c'est pas le cas on marche sur la tête.
            }
            // RECUPERATION DES ELEMENTS UTILES A LA VUE.
            Transform maViewTransform = vueS.CropBox.Transform; // Origin is given in view's Coordinate System, BasisX to BasisZ is the UCS given in RCS.
            if (maViewTransform == null)
            {
                return;
            }
            XYZ maViewOrigin = maViewTransform.Origin;  // Origine, donc centre de la vue
            // This is the current signed rotation of the view about Z, and it is subtracted later
            // so that the rotation is relative.
            double maViewAngle = XYZ.BasisX.AngleOnPlaneTo(maViewTransform.BasisX, XYZ.BasisZ);  // Angle à faire tourner



            MonString += string.Format("\r\n\t\t\t Initialisation des éléments liés à la vue réalisée : viewer d'id {0}, origine de la sectionView en {1} et sa rotation {2}°", eltViewer.Id.IntegerValue, maViewOrigin, maViewAngle * 180 / 3.1415927);
            if (afficheMessages) GestionnaireStreamWriter.EcritStreamWriter(ref MonString);
            //#######################################################################

            //#######################################################################
            //######    Récupération de la porte comme instance et non comme elt
            //#######################################################################
            if (porte == null)
            {
                return;
            }
            Document docHost = porte.Document;
            if (docHost == null)
            {
                return;
            }

            // Récupération de la géométrie MUR HOTE de la porte, en partant du principe que la porte n'est pas sur un mini mur sur son extrémité, dans ce cas ça peut pas aller.
            Element hoteElt = porte.Host; // L'élément hôte de la porte
            if (hoteElt == null || !(hoteElt is Wall))
            {
                return;
            }
            Wall hoteWall = (hoteElt as Wall);   // Elément hôte de type mur de la porte.
            Line hoteMurLoc = ((hoteWall.Location as LocationCurve).Curve as Line);    // Localisation du mur (ligne et pas arc).
            if (hoteMurLoc == (Line)null)
            {
                return;  // S'il y a un pb avec ça, on skip l'itération de la boucle.
            }

            Level thisLevel = (docHost.GetElement(porte.LevelId) as Level); // Le niveau, construit à partir des outils fournis par le link, utiles au niveau de l'hôte
            if (thisLevel == null)
            {
                return;
            }
            double levElevation = (thisLevel as Level).Elevation;           // On peut aussi y aller avec le parameter mais on par dans l'Id (toujours le même en plus) pour le moment.

            // Acquisition de la localisation de la porte.
            Line locPorte = XX_Utilitaires.LocalisationPorteMExt(MesDonnees.listeRLI[docHost], porte.Id, false);   // Forcément Line
            if (locPorte == (Line)null)
            {
                return;
            }

            // Première passe des calculs : on cherche la distance pour
            XYZ newCentre = hoteMurLoc.Project((locPorte.GetEndPoint(0) + locPorte.GetEndPoint(1)) * 0.5).XYZPoint;    // Position du centre de la nouvelle vue.

            // A cause d'un sorcier on doit analyser le facing (en) plus du handing (fr).
            if (porte.FacingOrientation == null) return;
            // The view should look against the door's facing direction. The minus PI/2 turns that
            // direction into the angle the view's X axis must take.
            double myAngle = XYZ.BasisX.AngleOnPlaneTo(-porte.FacingOrientation, XYZ.BasisZ) - Math.PI / 2;

            MonString += string.Format("\r\n\t\t\t Caractéristiques de la porte : hote {0}, level {1}, altimétrie {2} et localisation {3}", hoteWall.Id.IntegerValue, thisLevel.Id, levElevation, (locPorte.GetEndPoint(0) + locPorte.GetEndPoint(1)) * 0.5);
            MonString += string.Format("\r\n\t\t\t Centre de la vue future : {0} et rotation à réaliser {1}°", newCentre, myAngle * 180 / 3.1415927);
            if (afficheMessages) GestionnaireStreamWriter.EcritStreamWriter(ref MonString);
            #endregion

            #region Opérations réalisées sur la vue de la porte.
            using (Transaction t = new Transaction(MesDonnees.docHote, "Creation of SectionViews"))
            {
                t.Start();

                vueS.CropBoxActive = false;     // Afin de maitriser de façon pertinente la taille du CropBox, il faut désactiver le cropBox et le crépactiver
                vueS.CropBoxActive = true;      // Ensuite, ça marche.

                // Première translation sur le centre de l'objet.
                bool trans1 = eltViewer.Location.Move(newCentre - maViewOrigin);
                if (!trans1)
                {
                    return;
                }
                MonString += string.Format("\r\n\t\t\t Translation du Viewer réussie, viewer centré en {0}", vueS.CropBox.Transform.Origin);

                // Deuxième rotation autour du pt (newCentre) perpendiculairement au plan XY (z = 1).
                bool rota1 = eltViewer.Location.Rotate(Line.CreateUnbound(newCentre, XYZ.BasisZ), (myAngle - maViewAngle));
                if (!rota1)
                {
                    return;
                }
                MonString += string.Format("\r\n\t\t\t Rotation du Viewer réalisés avec succès, angle du viewer avec uX de {0}", XYZ.BasisX.AngleOnPlaneTo(vueS.CropBox.Transform.BasisX, XYZ.BasisZ) * 180 / 3.1415927);

                // Changement de cropBox final.

                double superCote = UnitUtils.ConvertToInternalUnits(30, DisplayUnitType.DUT_CENTIMETERS);
                double margeSup = UnitUtils.ConvertToInternalUnits(30, DisplayUnitType.DUT_CENTIMETERS);

                MonString += "\r\n\t\t\t Recadrage en cours : ";
                // This crop is in view coordinates: the door length plus 30 cm on each side
                // horizontally, 30 cm below the level, and 30 cm of depth either way.
                XYZ min = new XYZ(-locPorte.Length * 0.5 - superCote, -margeSup, -superCote);    // Origine des vues incluse donc à l'altitude 0. (0 wrt view, or BOTTOM)
                MonString += string.Format(" min {0} ;", min);

                // The top is the door line's Z above the level plus 30 cm. For example, a line 2.1
                // m above the level gives a height of about 2.4 m.
                XYZ max = new XYZ(locPorte.Length * 0.5 + superCote, locPorte.GetEndPoint(0).Z - levElevation + margeSup, superCote);
                MonString += string.Format(" max {0}", max);

                BoundingBoxXYZ maBBox = vueS.CropBox;       // On récupère la BBox du viewer.
                maBBox.Min = min;
                maBBox.Max = max;

                vueS.CropBox = maBBox;

                MonString += "\r\n\t\t\t Recadrage de la vue réalisée avec succès";
                t.Commit();
            }
            #endregion

            #region On gère les réglage de l'export.
            // il faut donc le forzer à exporter le bon truc : toutes les visibilitées cochées dans le crop box.
            ImageExportOptions ImExpOpt = new ImageExportOptions();
            //                                                      ***** Slash inversé à fin que le forzage à JPEG fonctionne.*****
            // Forzage à .jpeg (il y a le point de la fin et le slash inversé ci-dessus, on les ajoute dans le path)
            ImExpOpt.FilePath = pathImage;
            ImExpOpt.HLRandWFViewsFileType = ImageFileType.JPEGLossless;
            ImExpOpt.ExportRange = ExportRange.CurrentView;
            ImExpOpt.PixelSize = 512;


            bool exportReussie = false;
            try
            {
                MesDonnees.docHote.ExportImage(ImExpOpt);
                MonString += " - export de l'image réussi";
                exportReussie = true;
            }
            catch
            {
                MonString += " - ECHEC DE L'EXPORT";
            }
            #endregion

            #region Intégration de l'image + mise en forme de la colonne
            int iMaLigne = dicoIdLignes[porte.Id];
            if (exportReussie)
            {
                // Same addressing as the plan images, but in the column letter stored in slot 10.
                _utilExcel.IntegrateurImage(pathImage + ".jpg", MesDonnees.dicoColonnesParametre[10] + (MesDonnees.premiereLigneExcel + iMaLigne).ToString()); // par extension .jpg BuiltIn.
            }
            MonString += " - intégration de l'image au fichier excel réalisé";
            #endregion


            if (afficheMessages) GestionnaireStreamWriter.EcritStreamWriter(MonString);
        }
        //***********************************************************
        #endregion

    }
}
