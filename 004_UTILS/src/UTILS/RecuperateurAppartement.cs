/*
 * For a given apartment key, gathers the rooms or spaces of one category from the host and each
 * loaded direct link whose key parameter, named by MesDonnees.nomParamNomLogement, equals the key.
 * It counts bedrooms by name and finds the lowest level among the matching elements. The results
 * are left in the public fields typologie, nbCh, typoTxt and levelName, which callers read after
 * RecupereAppartement returns true. One instance can be reused: outputs are reset on each call,
 * but the key parameter found once is kept.
 */
namespace UTILS { 
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.Attributes;


    /// <summary>
    /// Quelques fonctions récupératives d'informations d'appartement
    /// </summary>
    internal class RecuperateurAppartement
    {
        #region VARIABLES

        Document doc;
        /// <summary>
        /// Found on the first element of some file and then reused for later files and later calls;
        /// it is never reset once set.
        /// </summary>
        Parameter appartementparam;       // Clé primaire de l'appartement

        /// <summary>
        /// Starts at 1 and gains one per bedroom, so an apartment with two bedrooms reports 3
        /// (shown as "3P").
        /// </summary>
        internal int typologie = 1;
        internal int nbCh = 0;
        internal string typoTxt = "";
        internal string levelName = "";

        #endregion VARIABLES


        #region INITIALISATION

        /// <summary>
        /// Constructeur de la classe avec document.
        /// </summary>
        /// <param name="udoc"></param>
        internal RecuperateurAppartement(Document udoc)
        {
            doc = udoc;
        }


        #endregion INITIALISATION


        #region METHODES

        /// <summary>
        ///  Trouve les infos depuis les pièces
        /// </summary>
        /// <param name="appt"></param>
        /// <param name="roomCat"></param>
        /// <returns></returns>
        internal Boolean RecupereAppartement(string appt, BuiltInCategory roomCat)
        {
            TaskDialog td = new TaskDialog("CALLANIA");
            // Only rooms or MEP spaces are accepted; any other category ends the call with false.
            if ((roomCat != BuiltInCategory.OST_Rooms) && (roomCat != BuiltInCategory.OST_MEPSpaces))
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n RECUPERE APPARTEMENT: Aucune categorie d'espaces");
                return false;
            }

            List<Autodesk.Revit.DB.Document> listofDocs = new List<Autodesk.Revit.DB.Document>();
            listofDocs.Add(doc);
            // Uses GLOBAL.rLinksList, which Init fills with the link instances placed directly in
            // the host. Links nested inside links are therefore not searched here.
            foreach (Autodesk.Revit.DB.RevitLinkInstance child in GLOBAL.rLinksList)
            {

                // Several instances of the same link would add the same document twice, and an
                // unloaded link has no document, so both cases are skipped.
                if (listofDocs.Contains(child.GetLinkDocument()) || child.GetLinkDocument() == null)
                {
                    continue;
                }
                else listofDocs.Add(child.GetLinkDocument());
            }

            List<SpatialElement> spList = new List<SpatialElement>();

            foreach (Document fichier in listofDocs)
            {

                SpatialElement myspatial = null;
                try
                {
                    // First throws when the file has no element of the category; the empty catch
                    // leaves myspatial null, and the file can still be searched if a key parameter
                    // was found earlier.
                    myspatial = new FilteredElementCollector(fichier)
                        .OfClass(typeof(SpatialElement))
                        .OfCategory(roomCat)
                        .Cast<SpatialElement>()
                        .First();
                }
                catch
                {
                }

                // Scans all parameters of that sample element; if several share the name, the last
                // one wins.
                if (myspatial != null) foreach (Parameter p in myspatial.Parameters)
                    {
                        if (p.Definition.Name == MesDonnees.nomParamNomLogement)
                        {
                            appartementparam = p;
                        }
                    }
                // A file is skipped only while no key parameter has been found in it or in an
                // earlier file.
                if (appartementparam == null)
                    continue;
                // The parameter Definition is used to match the apartment key in this file, even
                // when it was found on an element of an earlier file; an element that lacks it
                // belongs to no apartment.
                List<SpatialElement> spacesL = new FilteredElementCollector(fichier)
                .OfClass(typeof(SpatialElement))
                .OfCategory(roomCat)
                .Cast<SpatialElement>()
                .Where(e => e.get_Parameter(appartementparam.Definition)?.AsString() == appt)
                .ToList<SpatialElement>();

                // Every document that holds matching elements adds them, so an apartment spread
                // over the host and its links is counted whole.
                if (spacesL.Count > 0) { spList.AddRange(spacesL); }
            }
            // False when no element in any searched file carries the key.
            if ((spList == null)||(spList.Count <1))
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n Aucune pièce à compter");
                return false;
            }
            // Outputs are reset here, after the early returns, so a failed call leaves the
            // previous call's values untouched.
            typoTxt = "";
            typologie = 1;
            nbCh = 0;
            String spString = "";
            Level trueLevel = null;
            foreach (SpatialElement sp in spList)
            {
                spString = spString + "\n - " + sp.Name + "--" +isbedRoom(sp).ToString();
                if (isbedRoom(sp))
                {
                    nbCh++;
                    typologie++;
                }
                // Keeps the level with the lowest elevation. For elements on levels at 0 and 3.0,
                // the level at 0 wins; on a tie, the first one seen is kept.
                if (trueLevel == null)
                {
                    trueLevel = sp.Level;
                }
                else
                {
                    if (sp.Level.Elevation < trueLevel.Elevation)
                    {
                        trueLevel = sp.Level;
                    }
                }
                // Updated on every pass, so after the loop it names the lowest level found.
                levelName = trueLevel.Name;
            }
            td.MainContent = "Appartement: " + appt + "\n- Typologie: " + typologie.ToString() + "P\n- Niveau: " + levelName + spString;
            // Language 0 reports typologie (bedrooms plus one) and language 1 reports the bedroom
            // count. With two bedrooms this gives "3" and "2"; with none, both use
            // DATA_Interface.txt0pieces. Any other language index leaves typoTxt empty.
            if (GLOBAL.Language == 0)
            {
                switch (nbCh)
                {
                    case 0:
                        typoTxt = PDV.DATA_Interface.txt0pieces;
                        break;
                    default:
                        typoTxt = typologie.ToString();
                        break;
                }
            }
            if (GLOBAL.Language == 1)
            {
                switch (nbCh)
                {
                    case 0:
                        typoTxt = PDV.DATA_Interface.txt0pieces;
                        break;
                    default:
                        typoTxt = nbCh.ToString();
                        break;
                }
            }

                return true;

        }


        /// <summary>
        /// Indique si la pièce est une chambre.
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        private Boolean isbedRoom(SpatialElement room)
        {

            // Markers are matched as case-insensitive substrings of the room name. For example,
            // "Chambre 1" contains "CHA" for language 0, and "Bd 2" contains "BD" for language 1.
            // Any other language index has no markers, so every room counts as not a bedroom.
            List<string> roomTypes = new List<string>();
            if (GLOBAL.Language == 0)
            {
                roomTypes.Add("Cha");
                roomTypes.Add("Ch.");
            }
            if (GLOBAL.Language == 1)
            {
                roomTypes.Add("bed");
                roomTypes.Add("bd");
            }

            String str = "Comparaison: " + room.Name.ToUpper();
            foreach (string type in roomTypes)
            {
                str = str + "\n-" + type.ToUpper();
                if (room.Name.ToUpper().Contains(type.ToUpper()))
                {
                    str += "\n-YES";
                    return true;
                }

            }
            str += "\n-NO";
            return false;
        }
        #endregion METHODES

    }
    
}
