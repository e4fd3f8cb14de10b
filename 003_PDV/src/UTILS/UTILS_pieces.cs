/*
 * Groups rooms or spaces by document, apartment and level into the shared
 * GLOBAL.listeAppartementsDocsNiveaux dictionary. The documents are the host and every loaded
 * link. In each one, the apartment parameter named by DATA_Interface.paramIdLgt is found once
 * through UTILS_Parametres.TrouveParametre, and each room with positive area is filed under that
 * parameter's value and its level. Progress is written through GestionnaireStreamWriter.
 */
namespace UTILS
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using PDV;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Ensemble des méthodes liées au traitements de pièces spécifiques.
    /// </summary>
    internal static class UTILS_pieces
    {
        internal static void CreeListePiecesDocNiveaux(Document document, bool afficheMessage)
        {
            GestionnaireStreamWriter.EcritStreamWriter(" ----------- GENERATION DE LA LISTE DES LOGEMENTS ------------------");

            // The dictionary is emptied first so a new run keeps no entries from an earlier one.
            GLOBAL.listeAppartementsDocsNiveaux.Clear();

            // The host comes first, then each link instance whose document is loaded; links that
            // return no document are left out.
            List<Document> docs = new List<Document>();
            docs.Add(document);
            foreach (RevitLinkInstance rli in GLOBAL.rLinksList)
            {
                if (rli.GetLinkDocument() != null)
                {
                    docs.Add(rli.GetLinkDocument());
                }
            }

            GestionnaireStreamWriter.EcritStreamWriter(@"- Au travers de : " + docs.Count.ToString() + " documents");

            foreach (Document doc in docs)
            {
                int nbAppart = 0;
                int nbPiece = 0;
                GestionnaireStreamWriter.EcritStreamWriter(@"-	" + " Doc : " + doc.PathName);
                // Documents are keyed by PathName, so a file placed by several link instances is
                // processed only once.
                if (GLOBAL.listeAppartementsDocsNiveaux.ContainsKey(doc.PathName))
                {
                    GestionnaireStreamWriter.EcritStreamWriter(@"-		" + " DEJA CONTENU, on saute. ");
                }
                else
                {
                    // The entry is added before the parameter checks, so a document without
                    // paramIdLgt or the parameter still appears with no apartments.
                    GLOBAL.listeAppartementsDocsNiveaux.Add(doc.PathName, new Dictionary<string, Dictionary<ElementId, List<ElementId>>>());
                    GestionnaireStreamWriter.EcritStreamWriter(@"-		" + " Ajout au dictionnaire ");
                    if (PDV.DATA_Interface.paramIdLgt != "")
                    {
                        // Exact name match, read-only allowed; when several parameters share the
                        // name, traiteDoublon keeps the one filled on most elements.
                        Parameter param = UTILS_Parametres.TrouveParametre(doc, PDV.DATA_Interface.roomCat, PDV.DATA_Interface.paramIdLgt, true, false, true);
                        if (param == null)
                        {
                            GestionnaireStreamWriter.EcritStreamWriter(@"-		" + " Parametre d'identification du logement INTROUVABLE dans le document ");
                        }
                        else
                        {
                            GestionnaireStreamWriter.EcritStreamWriter(@"-		" + " Parametre d'identification trouvé");

                            foreach (Element e in new FilteredElementCollector(doc).OfCategory(PDV.DATA_Interface.roomCat))
                            {
                                SpatialElement spE = e as SpatialElement;
                                // Rooms with no area are skipped.
                                if (null != spE && spE.Area > 0)
                                {
                                    ElementId niveau = e.LevelId;
                                    string appart = spE.get_Parameter(param.Definition).ToValueDisplayString();
                                    // Only a null value is skipped; an empty value still becomes
                                    // an apartment key.
                                    if (appart != null)
                                    {
                                        // Example: rooms r1 and r2 of "A1" on level L1 and r3 of
                                        // "A1" on L2 give A1 → {L1: [r1, r2], L2: [r3]}, with
                                        // nbAppart 1 and nbPiece 2, since nbPiece counts new
                                        // apartment–level pairs, not rooms.
                                        if (GLOBAL.listeAppartementsDocsNiveaux[doc.PathName].Count < 1 || !GLOBAL.listeAppartementsDocsNiveaux[doc.PathName].Keys.Contains(appart))
                                        {
                                            nbAppart++;
                                            GLOBAL.listeAppartementsDocsNiveaux[doc.PathName].Add(appart, new Dictionary<ElementId, List<ElementId>>());
                                        }

                                        if (GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][appart].Count < 1 || !GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][appart].Keys.Contains(niveau))
                                        {
                                            nbPiece++;
                                            GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][appart].Add(niveau, new List<ElementId>());
                                        }

                                        GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][appart][niveau].Add(e.Id);
                                    }
                                }
                            }

                            if (afficheMessage == true)
                            {
                                int nb = 0;
                                // The sum covers every document listed so far, so each dialog
                                // shows a running total.
                                foreach (string s in GLOBAL.listeAppartementsDocsNiveaux.Keys)
                                { nb += GLOBAL.listeAppartementsDocsNiveaux[s].Count; }

                                TaskDialog.Show(GLOBAL.Langue["W_Title_DEBUG"][GLOBAL.Language], "Nombre de documents: " + GLOBAL.listeAppartementsDocsNiveaux.Count().ToString() + "\n " + "Nombre d'appartements: " + nb.ToString());
                            }

                            GestionnaireStreamWriter.EcritStreamWriter(@"-		" + " Nombre d'appartements: " + nbAppart.ToString());
                            GestionnaireStreamWriter.EcritStreamWriter(@"-		" + " Nombre de pièces: " + nbPiece.ToString());
                        }
                    }
                }
            }
        }
    }
}
