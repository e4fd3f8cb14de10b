/*
 * Creates and names the sheets and plan views of each unit and places views on those sheets.
 * CreateurFeuille finds a sheet by the title nommeFeuille builds, or creates it in its own
 * transaction. numeroteFeuille picks a free sheet number by filling listNrSheets with the
 * document's numbers and letting checkNrFeuille try suffixes _1, _2 and so on. nommeVue derives a
 * plan view name from the unit's levels in GLOBAL.listeAppartementsDocsNiveaux, and
 * AjouteSurFeuille places a view at most once per sheet. listNrSheets is shared static state, so
 * checkNrFeuille is only meaningful after numeroteFeuille has refilled it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UTILS
{
    static class UTILS_presentation
    {
        /// <summary>
        /// Sheet numbers gathered by the last numeroteFeuille call; checkNrFeuille tests candidates
        /// against this list.
        /// </summary>
        static internal List<string> listNrSheets = new List<string>();

        /// <summary>
        /// Opens its own transaction, so it cannot be called while another transaction is active on
        /// documentHote. An existing sheet is returned without renumbering and without writing any
        /// trace.
        /// </summary>
        static internal ViewSheet CreateurFeuille(Document documentHote, string numeroFeuille, string nomFeuille, ElementId cartoucheId)
        {
            string stUpdateMessage = "";
            // A sheet is matched by the name nommeFeuille gives it, prefix and suffix included,
            // so a sheet already made for the unit is found again.
            IEnumerable<Element> viewSheet = new FilteredElementCollector(documentHote).OfClass(typeof(ViewSheet)).Where(x => x.Name == nommeFeuille(nomFeuille));
            if (viewSheet.Count() > 0)
            {
                // feuille déjà existante - sortie
                return viewSheet.First() as ViewSheet;
            }
            //Si la feuille n'existe pas :
            ViewSheet feuille = null;
            using (Transaction newTransaction = new Transaction(documentHote, "Creation de la feuille"))
            {
                newTransaction.Start();
                // The new sheet gets the title block type given by cartoucheId.
                feuille = ViewSheet.Create(documentHote, cartoucheId);
                feuille.Name = nommeFeuille(nomFeuille);
                //numérotation 
                if (feuille.SheetNumber != numeroFeuille)
                {
                    feuille.SheetNumber = numeroFeuille;
                }
                newTransaction.Commit();
            }
            stUpdateMessage += "\n\t\t- Création de la feuille terminée pour l'appartement " + nomFeuille;
            GestionnaireStreamWriter.EcritStreamWriter(stUpdateMessage);
            return feuille;
        }

        /// <summary>
        /// Looks for a title block owned by the sheet; when there is none, First throws, the catch
        /// shows a warning and returns false. Otherwise the title block is moved to the point of
        /// RecuperateurPresentation.cartouche, which needs an open transaction.
        /// </summary>
        static internal bool replaceCartouche(ViewSheet newSheet)
        {
            FamilyInstance tempCartouche = null;
            try
            {
                tempCartouche = (from FamilyInstance eachSheet in new FilteredElementCollector(GLOBAL.docSource, newSheet.Id)
                                                               .OfClass(typeof(FamilyInstance))
                                                               .OfCategory(BuiltInCategory.OST_TitleBlocks)
                                                               .OwnedByView(newSheet.Id)
                                 select eachSheet).ToList().First();
            }
            catch
            {
                TaskDialog.Show(GLOBAL.Langue["W_Title_DEBUG"][GLOBAL.Language], GLOBAL.Langue["W_Cartouche"][GLOBAL.Language]);
                return false;
            }
            if (tempCartouche != null)
                (tempCartouche.Location as LocationPoint).Point = (RecuperateurPresentation.cartouche.Location as LocationPoint).Point;
            return true;
        }

        /// <param name="vpOuRep"> 0 pour vp, 1 pour repérage </param>
        /// <returns> 2 si  la vue y était déjà, 1 si ajoutée, 0 si problème </returns>
        static internal int AjouteSurFeuille(Document documentHote, ViewSheet feuille, ElementId idVue, XYZ pointInsertion, int vpOuRep, out Viewport vpVueAppart, ElementId typeId = null)
        {
            string stUpdateMessage = "";
            int resultat = 0;
            vpVueAppart = null;
            string nomApp = documentHote.GetElement(idVue).Name;
            stUpdateMessage += "\r\n Nom du ViewPort recherché " + nomApp;
            if (new FilteredElementCollector(documentHote, feuille.Id).OfCategory(BuiltInCategory.OST_Viewports).Where(x => (x as Viewport).ViewId.IntegerValue == idVue.IntegerValue).Count() > 0)
            {
                stUpdateMessage += "Vue en plan déjà importée dans la feuille.";
                resultat = 2;
            }
            else
            {
                try
                {
                    vpVueAppart = Viewport.Create(documentHote, feuille.Id, idVue, pointInsertion);
                    if (typeId != null)
                    {
                        // The viewport type is changed only after creation, and only when a type
                        // is given.
                        vpVueAppart.ChangeTypeId(typeId);
                    }
                    resultat = 1;
                    stUpdateMessage += " Placement des éléments sur la vue terminé pour l'appartement " + nomApp;
                }
                catch
                {
                    stUpdateMessage += "\r\n Impossible de placer la vue en plan de l'appartement " + nomApp;
                    resultat = 0;
                }
            }
            GestionnaireStreamWriter.EcritStreamWriter(stUpdateMessage);
            return resultat;
        }

        /// <param name="Reperage"> par défaut, false (pour vue dessous normale) </param>
        static internal string[] nommeVue(string nomAppt, ElementId lvlId, bool Reperage = false)
        {
            int nrIndex = 0; // par defaut
            string nr = "";
            string nomLvl = "";
            string suffixe = "";
            if (Reperage)
            {
                suffixe = PDV.DATA_Interface.suffixe_reperage;
            }
            // Documents are searched in key order and the search stops at the first one that
            // yields a name.
            foreach (string nomCleDoc in GLOBAL.listeAppartementsDocsNiveaux.Keys)
            {
                if (GLOBAL.listeAppartementsDocsNiveaux[nomCleDoc].ContainsKey(nomAppt))
                {
                    if (GLOBAL.listeAppartementsDocsNiveaux[nomCleDoc][nomAppt].Count == 1 | Reperage)
                    {
                        nr = PDV.DATA_Interface.prefixe_plans + nomAppt + suffixe;
                        nomLvl = "";
                        break;
                    }
                    else
                    {
                        foreach (ElementId eachKeyLvl in GLOBAL.listeAppartementsDocsNiveaux[nomCleDoc][nomAppt].Keys)
                        {
                            if (lvlId == eachKeyLvl)
                            {
                                nr = PDV.DATA_Interface.prefixe_plans + nomAppt + "_N" + nrIndex.ToString();
                                nomLvl = nrIndex.ToString();
                                break;
                            }
                            nrIndex += 1;
                        }
                        if (nr != "")
                        { // si on a trouvé le nom dans la lvl, pas la peine de le chercher dans d'autres documents lies
                            break;
                        }
                    }
                }
            }
            // An already used name keeps gaining "_copie", e.g. "P_A12" becomes "P_A12_copie",
            // then "P_A12_copie_copie".
            while (GLOBAL.nomVuesPlan.Contains(nr))
            {
                nr += "_copie";
            }
            return new string[] { nr, nomLvl };
        }

        /// <summary>
        /// Sheet titles are prefixe_titre_feuille plus the unit name plus suffixe_titre_feuille;
        /// CreateurFeuille matches existing sheets on this same title.
        /// </summary>
        static internal string nommeFeuille(string nomAppt)
        {
            return PDV.DATA_Interface.prefixe_titre_feuille + nomAppt + PDV.DATA_Interface.suffixe_titre_feuille;
        }

        /// <summary>
        /// Shows the numbers in listNrSheets one per line in a debug dialog.
        /// </summary>
        static internal void displayList(List<string> lstr)
        {
            string result = "";
            foreach (var item in listNrSheets)
            {
                result += "\n-" + item;
            }
            TaskDialog.Show(GLOBAL.Langue["W_Title_DEBUG"][GLOBAL.Language], result);
        }

        /// <summary>
        /// Clearing first drops the numbers from an earlier document or call. With prefixe_feuille
        /// "F-" and sheets "F-A12" and "F-A12_1" present, checkNrFeuille returns 2 and the result
        /// is "F-A12_2"; with no clash, the bare "F-A12" is kept.
        /// </summary>
        static internal string numeroteFeuille(Document doc, string nomAppt)
        {
            listNrSheets.Clear();
            List<ViewSheet> allSheets = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Where(e => e.Id != ElementId.InvalidElementId).ToList();
            string result;
            int index;
            if (allSheets.Count > 0)
            {
                foreach (ViewSheet item in allSheets)
                {
                    listNrSheets.Add(item.SheetNumber);
                }
            }
            string nrBase = PDV.DATA_Interface.prefixe_feuille + nomAppt;
            index = checkNrFeuille(doc, nrBase);
            if (index == 0)
            {
                result = PDV.DATA_Interface.prefixe_feuille + nomAppt;
            }
            else
            {
                result = PDV.DATA_Interface.prefixe_feuille + nomAppt + "_" + index.ToString();
            }
            return result;
        }

        /// <summary>
        /// Recursively tries the bare number for index 0, then "_1", "_2" and so on, returning the
        /// first index whose candidate is absent from listNrSheets. The recursion depth grows with
        /// the number of taken suffixes.
        /// </summary>
        static internal int checkNrFeuille(Document doc, string nrToCheck, int index = 0)
        {
            string suffixeCkeck = "";
            if (index == 0)
            {
                suffixeCkeck = ""; // on teste le nom de base sans suffixe
            }
            else
            {
                suffixeCkeck = "_" + index.ToString();
            }
            string nrTmp = nrToCheck + suffixeCkeck;
            if (listNrSheets.Contains(nrTmp))
            {
                index += 1;
                index = checkNrFeuille(doc, nrToCheck, index); // appel de fonction récursive
            }
            return index;
        }
    }

}
