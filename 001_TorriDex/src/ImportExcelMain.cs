using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Architecture;

namespace TorriDex
{
    /// <summary>
    /// Runs the whole import in its constructor: either writes up to eight spreadsheet columns into
    /// their mapped door parameters, or fills the locating parameter and builds the tagged plans.
    /// </summary>
    internal class ImportExcelMain
    {
        //---------Variables---------

        internal XX_UtilExcel _utilExcel;

        //---------Constructeurs---------

        internal ImportExcelMain(bool reperageOuDonnees)
        {
            string infosDebug = "\r\n \r\n\t --- Vérification ImportExcelMain ---";
            infosDebug += "\r\n\t\t Démarrage initialisation.";
            _utilExcel = new XX_UtilExcel(MesDonnees.pathFichierExcel, false);
            // When the workbook cannot be opened, Excel is closed and nothing else runs, including
            // the final flush of MesDonnees.
            if(!_utilExcel._initReussie)
            {
                _utilExcel.FermeExcel();
                return;
            }

            _utilExcel.InitialiseCompteursCasFichierExistant();

            infosDebug += "\r\n\t\t Initialisation terminée";

            // true selects the locating plans, false selects the plain data import.
            if(!reperageOuDonnees) // cas de l'import des données
            {
                infosDebug += "\r\n\t\t Choix de la fonction Import de données";
                GestionnaireStreamWriter.EcritStreamWriter(infosDebug);
                infosDebug = "";
                // Eight slots of column/parameter pairs; a slot is used only when both its column
                // and its parameter are set, empty slots are logged and skipped.
                for (int i = 0; i<8; i++)
                {
                    infosDebug += "\r\n\t\t Import champ n°" + i.ToString();
                    if(MesDonnees._colonneParam[i] == null || MesDonnees._paramCol[i] == null)
                    {
                        GestionnaireStreamWriter.EcritStreamWriter(infosDebug);
                        infosDebug = "";
                        continue; // on passe à l'itération suivante de la boucle for
                    }
                    
                    infosDebug += " : colonne " + MesDonnees._colonneParam[i] + " et de paramètre associé " + MesDonnees._paramCol[i].Name;
                    GestionnaireStreamWriter.EcritStreamWriter(infosDebug);
                    infosDebug = "";

                    ImportDonnees(MesDonnees._colonneParam[i], MesDonnees._paramCol[i]);
                }
            }
            else // cas de l'option de repérage
            {
                infosDebug += "\r\n\t Choix de la fonction Repérage";
                GestionnaireStreamWriter.EcritStreamWriter(infosDebug);
                // TimeOfDay differences go negative if the run crosses midnight.
                TimeSpan t = DateTime.Now.TimeOfDay;
                XX_GestionParametresPartages gestionParametresPartages = new XX_GestionParametresPartages("EA_parametres", BuiltInParameterGroup.PG_TEXT);
                // The fixed GUID makes later runs find the same shared parameter instead of
                // creating a second one with the same name.
                Definition paramUtilisateur = gestionParametresPartages.CreeOuTrouveParametrePartage("EA_ReperageUtilisateurPorte", ParameterType.Text, BuiltInCategory.OST_Doors, true, new Guid("ca6569ea-c858-429c-b77a-a60bea9acee0"));

                ImportDonnees(MesDonnees._colonneIdUtilisateur, paramUtilisateur);
                // on affiche le temps écoulé
                GestionnaireStreamWriter.EcritStreamWriter("\r\n\t\t Fin de l'import des données depuis Excel - temps écoulé : " + (DateTime.Now.TimeOfDay - t).TotalSeconds);
                t = DateTime.Now.TimeOfDay;
                CreationPlansReperage(true);
                GestionnaireStreamWriter.EcritStreamWriter("\r\n\t\t Fin de la création des plans de repérage - temps écoulé : " + (DateTime.Now.TimeOfDay - t).TotalSeconds);
            }

            GestionnaireStreamWriter.EcritStreamWriter(infosDebug);

            // Clears the shared static data so a next run starts from scratch.
            MesDonnees.flushStatic();
        }

        //---------Méthodes---------

        //------------------------------import des données Excel dans Revit------------------------------
        /// <summary>
        /// Écrit dans le paramètre donné les valeurs de la colonne Excel, porte par porte, pour les portes du document hôte.
        /// </summary>
        /// <param name="colonneExcel">colonne Excel contenant les valeurs à importer</param>
        /// <param name="parametre">paramètre Revit dans lequel écrire les valeurs</param>
        internal void ImportDonnees(string colonneExcel, Definition parametre)
        {
            string infosDebug = "\r\n\t\t Vérification de la fonction ImportDonnees pour la colonne " + colonneExcel + " et le paramètre " + parametre?.Name;

            // An empty column name or a null parameter means nothing is mapped; the method returns
            // before reading the workbook.
            if(colonneExcel == "" || parametre == null)
            {
                return;
            }

            // variables brutes Excel, clé = identifiant de la porte
            Dictionary<string, string> idFichiers = _utilExcel.LitColonne(MesDonnees.colonneIdPorte, MesDonnees.colonneIdFichier);
            Dictionary<string, string> donneeExcel = _utilExcel.LitColonne(MesDonnees.colonneIdPorte, colonneExcel);
            // A null dictionary signals a read failure; an empty one just leads to an empty,
            // committed transaction.
            if (idFichiers == null || donneeExcel == null)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\t\t\t ECHEC de la lecture du fichier excel");
                return;
            }
            infosDebug +="\r\n\t\t\t Lecture du fichier excel réalisé avec succès, " + donneeExcel.Count.ToString() + " éléments trouvés.";
            GestionnaireStreamWriter.EcritStreamWriter(infosDebug);
            infosDebug = "";
            using (Transaction trans = new Transaction(MesDonnees.docHote, "Modification des valeurs du parametre"))
            {
                trans.Start();

                foreach (string idPorte in donneeExcel.Keys)
                {
                    // on retrouve le document correspondant au fichier de la porte
                    Document docPorte = null;
                    foreach (Document doc in MesDonnees.docSet)
                    {
                        // Throws if a door id read from the value column has no entry in the file
                        // column, since both dictionaries are read separately, keyed on the same
                        // id column.
                        if (doc.PathName == idFichiers[idPorte])
                        {
                            docPorte = doc;
                            break;
                        }
                    }

                    // seules les portes du document hôte sont modifiées
                    if (docPorte == null || docPorte.PathName != MesDonnees.docHote.PathName)
                    {
                        continue;
                    }

                    Element el = docPorte.GetElement(idPorte);
                    if (el == null)
                    {
                        continue;
                    }

                    Parameter param = el.get_Parameter(parametre);
                    if (param == null)
                    {
                        // A missing parameter on one door aborts the whole loop; the transaction
                        // is disposed without Commit, so every value already set for earlier doors
                        // is rolled back too.
                        TaskDialog.Show("CALLANIA", "Impossible de trouver le bon Binding avec le paramètre sélectionné.");
                        return;
                    }

                    // Each storage type is tested separately, and a cell that fails to parse for a
                    // numeric type is silently skipped, so the parameter keeps its previous value.
                    if (param.StorageType == StorageType.Double && Double.TryParse(donneeExcel[idPorte], out double valDouble))
                    {
                        param.Set(valDouble);
                    }

                    if (param.StorageType == StorageType.ElementId && Int32.TryParse(donneeExcel[idPorte], out int valId))
                    {
                        ElementId id = new ElementId(valId);
                        param.Set(id);
                    }

                    if (param.StorageType == StorageType.Integer && Int32.TryParse(donneeExcel[idPorte], out int valInt))
                    {
                        param.Set(valInt);
                    }

                    if (param.StorageType == StorageType.String)
                    {
                        param.Set(donneeExcel[idPorte]);
                    }
                }
                trans.Commit();
            }
            GestionnaireStreamWriter.EcritStreamWriter(infosDebug);
        }

        //------------------------------création des plans de repérage------------------------------
        /// <summary>
        /// Duplique les vues en plan choisies par l'utilisateur et y pose une étiquette sur chaque porte de leur niveau.
        /// </summary>
        /// <param name="afficheMessage">écrit le reste des informations de vérification à la fin</param>
        internal void CreationPlansReperage(bool afficheMessage)
        {
            string infosDebug = "\r\n\t\t Vérification de la fonction CreationPlansReperage";

            // on repère le temps au démarrage de la fonction
            TimeSpan timeDebut = DateTime.Now.TimeOfDay;

            //------------------------------duplication des plans de repérage à partir du modèle choisi par l'utilisateur------------------------------
            List<ViewPlan> listePlansTempo = new List<ViewPlan>();

            FilteredElementCollector filtreVues = new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(ViewPlan));
            // Views are matched by name only, so several plans sharing a name are all duplicated,
            // and a name listed twice adds its plans twice.
            foreach (String stringPlan in MesDonnees.listeVues)
            {
                foreach (Element el in filtreVues)
                {
                    if ((el is ViewPlan vPlan) && (vPlan.Name == stringPlan))
                    {
                        listePlansTempo.Add(vPlan);
                    }
                }
            }
            infosDebug += "\r\n\t\t Vues en plan sélectionnées par l'utilisateur récupérées. " + listePlansTempo.Count().ToString() + " vues.";
            // on duplique les vues qu'on souhaite (les duplications sont dans xxutilitaires)
            List<ViewPlan> listePlansDupliquee = XX_Utilitaires.DupliqueVues(listePlansTempo, false);
            infosDebug += "\r\n\t\t Vues dupliquées en " + (DateTime.Now.TimeOfDay - timeDebut).TotalSeconds.ToString() + "s";

            // on refait le compte du temps
            timeDebut = DateTime.Now.TimeOfDay;

            //------------------------------annotation des plans de repérage------------------------------
            infosDebug += "\r\n\r\n\t Annotation des vues";
            // All tags for all views go into one transaction: one commit for the whole annotation
            // pass.
            using (Transaction trans2 = new Transaction(MesDonnees.docHote, "Annotation des plans de reperage"))
            {
                trans2.Start();
                foreach (ViewPlan vp2 in listePlansDupliquee)
                {
                    // on refait le compte du temps
                    timeDebut = DateTime.Now.TimeOfDay;
                    infosDebug += "\r\n\t\t Traitement des portes de la vue " + vp2.Name;

                    // on itère sur tous les docs liés
                    foreach (Document doc2 in MesDonnees.docSet)
                    {
                        infosDebug += "\r\n\t\t Traitement du document " + doc2.PathName;
                        // Shared current document, presumably read by the utility methods called
                        // below.
                        MesDonnees.docEnCours = doc2;
                        // on récupère tout ce qui est porte
                        FilteredElementCollector filtrePortesTemp = new FilteredElementCollector(doc2).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance));
                        infosDebug += "\r\n\t\t Filtrage des portes réalisé : " + filtrePortesTemp.Count().ToString() + "portes trouvées";
                        // on commence par gérer le cas des portes sur niveaux différents
                        infosDebug += "\r\n\t\t --- Gestion des niveaux ---"; Dictionary<ElementId, ElementId> dictPortesLevel = XX_Utilitaires.DictionnairePortesNiveau(listePlansDupliquee, filtrePortesTemp, false);
                        infosDebug += "\r\n\t\t Dictionnaire réalisé, " + dictPortesLevel.Count().ToString() + " entrées trouvées.";
                        // on teste chaque porte pour voir si on doit poser une étiquette dessus dans cette vue (on itere sur doors et non levels)
                        // (sur la liste des portes : le collecteur ne se parcourt plus une fois une étiquette créée)
                        foreach (Element element in filtrePortesTemp.ToElements())
                        {
                            // A level id of -1 means the door could not be matched to a plan; the
                            // last test keeps only doors whose mapped plan is the view being
                            // annotated, so each door is tagged once, in the plan of its own
                            // level.
                            if (dictPortesLevel.Keys.Contains(element.Id) && dictPortesLevel[element.Id].IntegerValue != -1
                                && (MesDonnees.docHote.GetElement(dictPortesLevel[element.Id]) as ViewPlan).Id.IntegerValue == vp2.Id.IntegerValue)
                            {
                                infosDebug += "\r\n\t\t Element " + element.Id?.ToString() + " - bon niveau";
                                // on repère si c'est une porte
                                if (element is FamilyInstance fInstance)
                                {
                                    infosDebug += " - est une porte";
                                    // on récupère sa localisation
                                    XYZ positionPorte = (fInstance.Location as LocationPoint).Point;

                                    // on pose le tag à la position de la porte, avec l'étiquette choisie si elle existe
                                    IndependentTag tag1 = null;
                                    try
                                    {
                                        tag1 = IndependentTag.Create(MesDonnees.docHote, vp2.Id, new Reference(fInstance), false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, positionPorte);
                                        if (MesDonnees.etiquettePorte != null)
                                        {
                                            // The tag is first created by category, with the
                                            // default door tag type, then switched to the user's
                                            // tag type when one was chosen.
                                            tag1.ChangeTypeId(MesDonnees.etiquettePorte.Id);
                                        }
                                        infosDebug += " - annotation posée !";
                                    }
                                    catch (Exception ex) { infosDebug += " - annotation NON posée : " + ex.Message; }

                                }
                            }
                        }
                    }
                    infosDebug += "\r\n\t\t Vue " + vp2.Name + " traitée en " + (DateTime.Now.TimeOfDay - timeDebut).TotalSeconds.ToString() + "s";
                    // The log is flushed and reset after each view, so the final write below only
                    // holds text gathered after the last view.
                    GestionnaireStreamWriter.EcritStreamWriter(infosDebug);
                    infosDebug = "";
                }
                trans2.Commit();
            }

            // on affiche le message si besoin
            if (afficheMessage)
            {
                GestionnaireStreamWriter.EcritStreamWriter(infosDebug);
            }
        }
    }
}
