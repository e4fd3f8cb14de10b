/*
 * Gathers the rooms or spaces of one apartment across the host document and its loaded links,
 * matching each element's value of the parameter named MesDonnees.nomParamNomLogement against the
 * apartment name. From the matches it counts bedrooms by name, derives the typology and its label,
 * and records the lowest level. Callers construct it with the host document, call
 * RecupereAppartement, and on true read nbCh, typologie, typoTxt and levelName.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System;
using System.Collections.Generic;
using System.Linq;

namespace UTILS
{
    internal class RecuperateurAppartement
    {
        //Document
        Document doc;

        //Attributes
        Parameter appartementparam;
        /// <summary>
        /// Results of the last successful RecupereAppartement; a false return leaves the previous
        /// values untouched.
        /// </summary>
        internal int nbCh;
        internal int typologie = 1;
        internal string typoTxt = "";
        internal string levelName = "";


        internal RecuperateurAppartement(Document udoc)
        {
            doc = udoc;
        }

        /// <summary>
        /// Returns false when roomCat is not one of the two values tested below, or when no element
        /// carries appt as its apartment value; otherwise fills the result fields.
        /// </summary>
        internal bool RecupereAppartement(string appt, BuiltInCategory roomCat)
        {
            // Debug
            TaskDialog td = new TaskDialog("Cabinet Orion");


            //Vérifie la catégorie selectionnée
            if ((int)roomCat != -2000160 && (int)roomCat != -2003600)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n RECUPERE APPARTEMENT: Aucune categorie d'espaces");
                return false;
            }


            // Set de Doc
            List<Document> docSet = new List<Document> { doc };

            // Searches the host plus the documents of the instances in GLOBAL.rLinksList, each
            // once however many instances share it; unloaded links are skipped.
            foreach (RevitLinkInstance rli in GLOBAL.rLinksList)
            {
                if (!docSet.Contains(rli.GetLinkDocument()) && rli.GetLinkDocument() != null)
                {
                    docSet.Add(rli.GetLinkDocument());
                }

            }


            // List<SpatialElement> 
            List<SpatialElement> roomList = new List<SpatialElement>();


            // recherche de l'appartement
            foreach (Document docTemp in docSet)
            {
                SpatialElement exempleRoom = null;
                try
                {
                    // First throws when the document has no element of the category, and the empty
                    // catch leaves exempleRoom null.
                    exempleRoom = new FilteredElementCollector(docTemp).OfClass(typeof(SpatialElement)).OfCategory(roomCat).Cast<SpatialElement>().First();
                }
                catch
                {

                }

                if (exempleRoom != null)
                {
                    // The parameter is found by name on one sample element; its definition then
                    // reads the value on every element.
                    foreach (Parameter param in exempleRoom.Parameters)
                    {
                        if (param.Definition.Name == MesDonnees.nomParamNomLogement)
                        {
                            appartementparam = param;
                        }
                    }

                }

                // appartementparam carries over from an earlier document when this one has no
                // element; while none has been found, the document is skipped. A room that lacks
                // the parameter belongs to no apartment.
                if (appartementparam == null)
                    continue;
                List<SpatialElement> roomListSet = new FilteredElementCollector(docTemp).OfClass(typeof(SpatialElement)).OfCategory(roomCat).Cast<SpatialElement>().Where(e => e.get_Parameter(appartementparam.Definition)?.AsString() == appt).ToList();

                if (roomListSet.Count > 0)
                {
                    // Each document with matches adds its rooms, so an apartment spread over the
                    // host and its links is counted whole.
                    roomList.AddRange(roomListSet);
                }
            }


            if (roomList == null || roomList.Count < 1)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n Aucune pièce à compter");
                return false;
            }


            // Récuperation des dernieres infos
            typoTxt = "";
            // typologie starts at 1 and nbCh at 0, each gaining one per bedroom: two bedrooms give
            // nbCh 2 and typologie 3.
            typologie = 1;
            nbCh = 0;
            string txt = "";
            Level level = null;

            foreach (SpatialElement exampleRoom in roomList)
            {

                txt += "\n - " + exampleRoom.Name + "--" + isbedRoom(exampleRoom).ToString();

                if (isbedRoom(exampleRoom))
                {
                    nbCh += 1;
                    typologie += 1;
                }

                // Keeps the lowest level by elevation, the first one on ties; levelName is
                // refreshed every pass, so after the loop it names that level. Example: elevations
                // 3.0 then 0.0 end on the second.
                if (level == null)
                {
                    level = exampleRoom.Level;
                }
                else
                {
                    if (exampleRoom.Level.Elevation < level.Elevation)
                    {
                        level = exampleRoom.Level;
                    }
                }

                levelName = level.Name;



            }

            // DEBUG
            td.MainContent = "Appartement: " + appt + "\n- Typologie: " + typologie.ToString() + "P" + "\n- Niveau: " + levelName + txt;

            // Language 0 labels by typologie and language 1 by bedroom count, so two bedrooms give
            // "3" or "2"; with no bedroom both use txt0pieces, and any other language leaves
            // typoTxt empty.
            if (GLOBAL.Language == 0)
            {
                if (nbCh == 0) typoTxt = PDV.DATA_Interface.txt0pieces;
                else typoTxt = typologie.ToString();
            }
            if (GLOBAL.Language == 1)
            {
                if (nbCh == 0) typoTxt = PDV.DATA_Interface.txt0pieces;
                else typoTxt = nbCh.ToString();
            }

            return true;
        }

        /// <summary>
        /// Tells a bedroom by a case-insensitive substring of its name, with search words chosen by
        /// GLOBAL.Language: "Chambre 2" becomes "CHAMBRE 2", which contains "CHA". For other
        /// languages the list is empty and the result is false.
        /// </summary>
        private bool isbedRoom(SpatialElement room)
        {

            //Liste de test
            List<string> testList = new List<string>();

            // exemple de mot à chercher dans le nom de la piece
            if (GLOBAL.Language == 0)
            {
                testList.Add("Cha");
                testList.Add("Ch.");
            }

            if (GLOBAL.Language == 1)
            {
                testList.Add("bed");
                testList.Add("bd");
            }


            // Debug
            string txt = "Comparaison: " + room.Name.ToUpper();

            // test 
            foreach (string test in testList)
            {
                txt += "\n-" + test.ToUpper();
                if (room.Name.ToUpper().Contains(test.ToUpper())) { txt += "\n-YES"; return true; }
            }
            txt += "\n-NO";
            return false;
        }
    }
}
