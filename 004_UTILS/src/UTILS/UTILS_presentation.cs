using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PDV;

namespace UTILS
{
    /// <summary>
    /// Fonctions liées à la création et modification des plans
    /// </summary>
    static class UTILS_presentation
    {
        /// <summary>
        /// Création de la feuille attachée à l'appartment
        /// </summary>
        /// <param name="documentHote">document dans lequel on crée la feuille</param>
        /// <param name="numeroFeuille">numéro de feuille</param>
        /// <param name="nomFeuille">nom de la feuille</param>
        /// <param name="cartoucheId">Id du type de cartouche de la feuille</param>
        /// <returns></returns>
        internal static ViewSheet CreateurFeuille(Document documentHote, string numeroFeuille, string nomFeuille, ElementId cartoucheId)
        {
            // Only the creation message is logged; returning an existing sheet writes nothing to
            // the log.
            string avertissementsTxt = "";
            //check if sheet exists
            IEnumerable<Element> collector = new FilteredElementCollector(documentHote)
                                                .OfClass(typeof(ViewSheet))
                                                .Where(x => x.Name == nommeFeuille(nomFeuille));

            // Matching is by the sheet name nommeFeuille builds, so a sheet already named so is
            // returned as is, without checking its number or title block.
            if (collector.Count() > 0)
            {
                return collector.First() as ViewSheet;
            }
            else
            {
                ViewSheet sheetApptCourant = null;
                using (Transaction tSheets = new Transaction(documentHote, "Creation de la feuille"))
                {
                    tSheets.Start();
                    // The new sheet gets an automatic number; it is replaced below only when it
                    // differs, to avoid a needless write.
                    sheetApptCourant = ViewSheet.Create(documentHote, cartoucheId);
                    // The stored name is built by nommeFeuille, as in the existence check above.
                    sheetApptCourant.Name = nommeFeuille(nomFeuille);
                    if (sheetApptCourant.SheetNumber != numeroFeuille)
                    {
                        // Setting a number that is already used by another sheet throws, which
                        // leaves the transaction uncommitted; numeroteFeuille is meant to supply
                        // an unused number.
                        sheetApptCourant.SheetNumber = numeroFeuille;
                    }
                    tSheets.Commit();
                }
                avertissementsTxt += "\n\t\t- Création de la feuille terminée pour l'appartement " + nomFeuille;
                GestionnaireStreamWriter.EcritStreamWriter(avertissementsTxt);
                return sheetApptCourant;
            }
        }

        /// <summary>
        /// Remplacement du cartouche sur la feuille crée
        /// </summary>
        /// <param name="newSheet">Nouvelle feuille</param>
        /// <returns></returns>
        internal static bool replaceCartouche(ViewSheet newSheet)
        {
            FamilyInstance cartoucheNVfeuille = null;
            try
            {
                // The collector reads GLOBAL.docSource, so the sheet must belong to that document.
                // First throws when no title block exists, and that is handled by the catch.
                cartoucheNVfeuille = new FilteredElementCollector(GLOBAL.docSource, newSheet.Id)
                    .OfClass(typeof(FamilyInstance))
                    .OfCategory(BuiltInCategory.OST_TitleBlocks)
                    .OwnedByView(newSheet.Id)
                    .Cast<FamilyInstance>()
                    .ToList()
                    .First();
            }
            catch
            {
                // Any failure in the lookup, including an empty result, shows the warning and
                // returns false without moving anything.
                TaskDialog.Show(
                GLOBAL.Langue["W_Title_DEBUG"][GLOBAL.Language],
                GLOBAL.Langue["W_Cartouche"][GLOBAL.Language]);
                return false;
            }
            if (cartoucheNVfeuille != null)
            {
                (cartoucheNVfeuille.Location as LocationPoint).Point = (RecuperateurPresentation.cartouche.Location as LocationPoint).Point;
            }
            // True means either the title block was aligned or nothing was found to move without
            // an exception.
            return true;
        }

        /// <summary>
        /// Placement des vuePlan copiées sur la feuille
        /// </summary>
        /// <param name="documentHote">document dans lequel on ajoute le plan</param>
        /// <param name="feuille">feuille depuis laquelle on move</param>
        /// <param name="idVue">vue en plan à placer</param>
        /// <param name="pointInsertion">point d'insertion</param>
        /// <param name="vpOuRep">Définit si on place le plan normal ou le repérage</param>
        /// <param name="vpVueAppart">Définit le viewport</param>
        /// <param name="typeId">Définit le type de viewport qu'on place</param>
        /// <returns>retourne 1 si la vue est placée, 0 si non et 2 si déjà importée</returns>
        internal static int AjouteSurFeuille(Document documentHote, ViewSheet feuille, ElementId idVue, XYZ pointInsertion, int vpOuRep, out Viewport vpVueAppart, ElementId typeId = null)
        {
            string avertissementsTxt = "";
            // Return codes are 0 for failure, 1 for placed and 2 for already on the sheet;
            // vpVueAppart is set only for 1.
            int reste = 0;
            vpVueAppart = null;

            //check if view not already placed
            String viewName = (documentHote.GetElement(idVue) as View).Name;
            avertissementsTxt += "\r\n Nom du ViewPort recherché " + viewName;
            // The collector is scoped to the sheet, so only viewports already on this sheet count
            // as duplicates.
            IEnumerable<Element> collectVP = new FilteredElementCollector(documentHote, feuille.Id)
                           .OfCategory(BuiltInCategory.OST_Viewports)
                           .Where(x => (x as Viewport).ViewId.IntegerValue == idVue.IntegerValue);

            if (collectVP.Count() > 0)
            {
                avertissementsTxt += "Vue en plan déjà importée dans la feuille.";
                reste = 2;
            }
            else
            {
                try
                {
                    // Create throws when the view cannot go on a sheet, for example when it
                    // already sits on another sheet; the catch turns that into code 0.
                    vpVueAppart = Viewport.Create(
                                        documentHote,
                                        feuille.Id,
                                        idVue,
                                        pointInsertion);

                    if (typeId != null)
                    {
                        // The type change happens after creation, so a failure here also returns
                        // 0, but the viewport created just before stays on the sheet.
                        vpVueAppart.ChangeTypeId(typeId);
                    }
                    reste = 1;
                    avertissementsTxt += " Placement des éléments sur la vue terminé pour l'appartement " + viewName;

                }
                catch
                {
                    avertissementsTxt += "\r\n Impossible de placer la vue en plan de l'appartement " + viewName;
                    reste = 0;
                }
            }
            GestionnaireStreamWriter.EcritStreamWriter(avertissementsTxt);
            return reste;
        }

        /// <summary>
        /// Récupère le nom de la vue en plan dans la liste des clés, selon les conditions existantes
        /// </summary>
        /// <param name="nomAppt">nom de l'appartement</param>
        /// <param name="lvlId">ELementId du niveau de la vue</param>
        /// <param name="Reperage">Vue'est un repérage</param>
        /// <returns>retourne le nouveau nom</returns>
        internal static string[] nommeVue(string nomAppt, ElementId lvlId, bool Reperage = false)
        {
            // indexPlan counts the levels passed over across every context key, so a name suffix
            // like _N2 depends on dictionary enumeration order.
            int indexPlan = 0;

            string nomPlan = "";
            string nextIndexPlan = "";

            string suffixeReper = "";

            if (Reperage)
            {
                suffixeReper = DATA_Interface.suffixe_reperage;
            }

            foreach (string clefContexte in GLOBAL.listeAppartementsDocsNiveaux.Keys)
            {
                if (GLOBAL.listeAppartementsDocsNiveaux[clefContexte].ContainsKey(nomAppt))
                {
                    // A single level or a locating view gives an unindexed name, for example
                    // prefix + "A12" + suffix, and leaves the second result empty.
                    if (GLOBAL.listeAppartementsDocsNiveaux[clefContexte][nomAppt].Count == 1 || Reperage)
                    {
                        nomPlan = DATA_Interface.prefixe_plans + nomAppt + suffixeReper;
                        nextIndexPlan = "";
                        break;
                    }
                    else
                    {
                        foreach (ElementId idCle in GLOBAL.listeAppartementsDocsNiveaux[clefContexte][nomAppt].Keys)
                        {
                            // ElementId overrides ==, so this compares ids by value rather than by
                            // reference.
                            if (lvlId == idCle)
                            {
                                nomPlan = DATA_Interface.prefixe_plans + nomAppt + "_N" + indexPlan;
                                nextIndexPlan = indexPlan.ToString();
                                break;
                            }
                            else
                            {
                                indexPlan++;
                            }
                        }
                        // Stop scanning the other contexts once the level is found; if it is not
                        // found, the search goes on with indexPlan still counting up.
                        if (nomPlan != "")
                        {
                            break;
                        }
                    }
                }
            }

            // Appends "_copie" until the name is unused, for example "P_A12" becomes
            // "P_A12_copie_copie" when both names already exist. If no key matched, the empty name
            // is tested as well.
            while (GLOBAL.nomVuesPlan.Contains(nomPlan))
            {
                nomPlan += "_copie";
            }

            // Result is [view name, level index as text, or empty when unindexed].
            string[] result = { nomPlan, nextIndexPlan };

            return result;
        }

        /// <summary>
        /// Construit le titre de la feuille à partir du nom de l'appartement
        /// </summary>
        /// <param name="nomAppt">Nom de l'appartement</param>
        /// <returns></returns>
        internal static string nommeFeuille(string nomAppt)
        {
            return DATA_Interface.prefixe_titre_feuille + nomAppt + DATA_Interface.suffixe_titre_feuille;
        }

        internal static List<string> listNrSheets = new List<string>();

        internal static void displayList(List<string> lstr)
        {
            string texte = "";
            // This loop reads the static listNrSheets rather than the lstr parameter.
            foreach (string v in listNrSheets)
            {
                texte += "\n-" + v;
            }
            TaskDialog.Show(
                GLOBAL.Langue["W_Title_DEBUG"][GLOBAL.Language],
                texte);

        }

        internal static string numeroteFeuille(Document doc, string nomAppt)
        {
            // Cleared and refilled on every call so that the numbering reflects the current sheets
            // of doc.
            listNrSheets.Clear();
            List<ViewSheet> feuillesCollectees = new FilteredElementCollector(doc)
                                                .OfClass(typeof(Autodesk.Revit.DB.ViewSheet))
                                                .Cast<Autodesk.Revit.DB.ViewSheet>()
                                                .Where(e => e.Id != ElementId.InvalidElementId)
                                                .ToList();

            if (feuillesCollectees.Count > 0)
            {
                foreach (Autodesk.Revit.DB.ViewSheet feuille in feuillesCollectees)
                {
                    listNrSheets.Add(feuille.SheetNumber);
                }
            }

            // The base number has no suffix; duplicates get "_1", "_2" and so on. For example,
            // when "F-A12" and "F-A12_1" exist, the result is "F-A12_2".
            string nomApptFeuille = DATA_Interface.prefixe_feuille + nomAppt;
            int indexFeuille = checkNrFeuille(doc, nomApptFeuille);
            string sheetNumber;
            if (indexFeuille == 0)
            {
                sheetNumber = DATA_Interface.prefixe_feuille + nomAppt;
            }
            else
            {
                sheetNumber = DATA_Interface.prefixe_feuille + nomAppt + "_" + indexFeuille;
            }
            return sheetNumber;
        }

        /// <summary>
        /// Recurses one level deeper per occupied number, so the depth equals the count of
        /// consecutive taken suffixes. doc is not used; only the listNrSheets filled by
        /// numeroteFeuille is read.
        /// </summary>
        internal static int checkNrFeuille(Document doc, string nrToCheck, int index = 0)
        {
            string stringIndex = "";
            if(index == 0)
            {
                stringIndex = "";
            }
            else
            {
                stringIndex = "_" + index;
            }
            string checkTotal = nrToCheck + stringIndex;
            if (listNrSheets.Contains(checkTotal))
            {
                index++;
                index= checkNrFeuille(doc, nrToCheck, index);
            }
            return index;
        }
    }
}
