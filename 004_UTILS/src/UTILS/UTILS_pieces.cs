/*
 * Builds GLOBAL.listeAppartementsDocsNiveaux, which maps a document path to a dwelling identifier,
 * then to a level id, then to the ids of the rooms on that level. It covers the current document
 * and every loaded link in GLOBAL.rLinksList. The dwelling identifier is the display value of the
 * parameter named PDV.DATA_Interface.paramIdLgt, found through UTILS_Parametres.TrouveParametre.
 * The map is cleared at the start of each call, and progress is logged through
 * GestionnaireStreamWriter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using static PDV.DATA_Interface;

namespace UTILS
{

    internal static class UTILS_pieces
    {
        internal static void CreeListePiecesDocNiveaux(Document document, bool afficheMessage)
        {
            GestionnaireStreamWriter.EcritStreamWriter(" ----------- GENERATION DE LA LISTE DES LOGEMENTS ------------------");
            // The map is cleared first, so each run rebuilds it from scratch instead of adding to
            // earlier entries.
            GLOBAL.listeAppartementsDocsNiveaux.Clear();
            List<Document> docsToScanList = new List<Document>();
            docsToScanList.Add(document); // first the current document
            foreach (RevitLinkInstance rli in GLOBAL.rLinksList)
            {
                if (rli.GetLinkDocument() != null)
                {
                    docsToScanList.Add(rli.GetLinkDocument());
                }
            }
            GestionnaireStreamWriter.EcritStreamWriter($"- Au travers de : {docsToScanList.Count.ToString()} documents");
            foreach (Document doc in docsToScanList)
            {
                int nbAppartements = 0;
                int nbPieces = 0;
                GestionnaireStreamWriter.EcritStreamWriter($"-\t Doc : {doc.PathName}");
                // Documents are keyed by PathName, so a link loaded several times, or one sharing
                // the host's path, is scanned only once.
                if (GLOBAL.listeAppartementsDocsNiveaux.ContainsKey(doc.PathName))
                {
                    GestionnaireStreamWriter.EcritStreamWriter("-\t\t DEJA CONTENU, on saute. ");
                    continue;
                }

                GLOBAL.listeAppartementsDocsNiveaux.Add(doc.PathName, 
                    new Dictionary<string, Dictionary<ElementId, List<ElementId> >>());
                GestionnaireStreamWriter.EcritStreamWriter("-\t\t Ajout au dictionnaire ");
                // A document whose identifier parameter name is blank, or not found, still keeps
                // an empty entry under its path.
                if (PDV.DATA_Interface.paramIdLgt == "") continue;
                // The flags ask for an exact name match, keep read-only parameters, and resolve
                // duplicates by keeping the one filled in on the most rooms.
                Parameter param = UTILS_Parametres.TrouveParametre(doc, PDV.DATA_Interface.roomCat, PDV.DATA_Interface.paramIdLgt,
                        true, false, true);
                if (param == null)
                {
                    GestionnaireStreamWriter.EcritStreamWriter("-\t\t Parametre d'identification du logement INTROUVABLE dans le document ");
                    continue;
                }
                GestionnaireStreamWriter.EcritStreamWriter("-\t\t Parametre d'identification trouvé");
                IEnumerable<Element> roomsCollector = new FilteredElementCollector(doc).OfCategory(roomCat);
                foreach (Element e in roomsCollector)
                {
                    SpatialElement s = e as SpatialElement;
                    // Rooms with zero or negative area are left out of the map.
                    if (s == null || s.Area <= 0) continue;
                    ElementId levId = s.LevelId;
                    string lgt = s.get_Parameter(param.Definition).ToValueDisplayString();

                    // Rooms with the same identifier on several levels go under one dwelling, with
                    // one list per level; e.g. two rooms of dwelling "A12" on level 1 and one on
                    // level 2 give two level entries holding 2 and 1 ids.
                    if (lgt != null)
                    {
                        if (GLOBAL.listeAppartementsDocsNiveaux[doc.PathName].Count < 1 ||
                            !GLOBAL.listeAppartementsDocsNiveaux[doc.PathName].Keys.Contains(lgt))
                        {
                            nbAppartements++;
                            GLOBAL.listeAppartementsDocsNiveaux[doc.PathName].Add(lgt,
                                new Dictionary<ElementId, List<ElementId>>());
                        }
                        if (GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][lgt].Count < 1 ||
                            !GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][lgt].Keys.Contains(levId))
                        {
                            // This counter rises once per new dwelling and level pair, not once
                            // per room.
                            nbPieces++;
                            GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][lgt].Add(levId,
                                new List<ElementId>());
                        }

                        GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][lgt][levId].Add(s.Id);
                    }
                    
                }
                if (afficheMessage)
                {
                    // somme adds up the dwellings of every document handled so far, so the dialog
                    // shows a running total after each document. A document skipped by an earlier
                    // continue shows no dialog.
                    int somme = 0;
                    foreach (string n in GLOBAL.listeAppartementsDocsNiveaux.Keys)
                    {
                        somme += GLOBAL.listeAppartementsDocsNiveaux[n].Count;
                    }
                    TaskDialog.Show(GLOBAL.Langue["W_Title_DEBUG"][GLOBAL.Language], 
                        $"Nombre de documents: {GLOBAL.listeAppartementsDocsNiveaux.Count().ToString()}\n" +
                        $" Nombre d'appartements: {somme.ToString()}");
                }
                GestionnaireStreamWriter.EcritStreamWriter($"-\t\t Nombre d'appartements: {nbAppartements.ToString()}");
                GestionnaireStreamWriter.EcritStreamWriter($"-\t\t Nombre de pièces: {nbPieces.ToString()}");
            }
        }

    }
}
