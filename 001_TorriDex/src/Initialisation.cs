/*
 * Fills the shared static MesDonnees state for the add-in, then makes sure the room and door tag
 * families it needs are in the host document. The constructor finds the resources folder next to
 * the running assembly and reads the plugin version. InitialisationRevit then captures the Revit
 * application, active document, curve tolerance, document folder and linked-document set, and
 * opens the verification log. The two loaders rely on both of these, pathRessources and docHote,
 * having been set first.
 */
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace TorriDex
{
    class Initialisation
    {
        internal Initialisation()
        {
            string monPath = "";
            // The path is split on backslashes and every segment except the file name is put back
            // together, so "C:\Addins\TorriDex\TorriDex.dll" gives "C:\Addins\TorriDex\".
            string[] pathArray = Assembly.GetExecutingAssembly().Location.Split('\\');
            foreach (string s in pathArray)
            {
                //On ne veut pas ajouter le NomAppli.dll
                if (pathArray.Last() != s)
                {
                    monPath = monPath + s + @"\";
                }
            }
            // Recherche du pathRessources
            MesDonnees.pathRessources = monPath + @"resources\";

            MesDonnees.pluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        internal void InitialisationRevit(ExternalCommandData commandData)
        {
            MesDonnees.uiApp = commandData.Application;
            MesDonnees.uiDoc = MesDonnees.uiApp.ActiveUIDocument;
            MesDonnees.docHote = MesDonnees.uiDoc.Document;
            // ShortCurveTolerance is kept as the shared geometric tolerance for later curve
            // checks.
            MesDonnees.tolerance = MesDonnees.uiApp.Application.ShortCurveTolerance;

            // For a document that has never been saved, PathName is empty: the split gives one
            // element, which is also the last, so nothing is appended.
            string[] pathDocArray = MesDonnees.docHote.PathName.Split('\\');
            foreach(string s in pathDocArray)
            {
                //On ne veut pas ajouter le nom du fichier
                if (pathDocArray.Last() != s)
                {
                    MesDonnees.pathDocRevit = MesDonnees.pathDocRevit + s + @"\";
                }
            }

            // Boite à outil pour la recherche de fichier lie
            Dictionary<Document, ElementId> listeRLI = new Dictionary<Document, ElementId>();
            // The host is seeded with ElementId -1 and is also the starting list, and the
            // dictionary is passed by ref so it can be stored in MesDonnees once the call fills
            // it.
            listeRLI.Add(MesDonnees.docHote, new ElementId(-1));
            MesDonnees.docSet = XX_Utilitaires.CreeSetDocument(MesDonnees.docHote, new List<Document>() { MesDonnees.docHote }, ref listeRLI);
            MesDonnees.listeRLI = listeRLI;

            //Initialise le fichier de verif
            GestionnaireStreamWriter.InitialiseStreamWriter(MesDonnees.uiDoc, "");
        }

        internal void ChargementEtiquettePiece(string nomEtiquette)
        {
            // Count() walks the collector once for the log line, and the loop walks it again; the
            // test matches the family name, not the type name, and the first match ends the loop.
            IEnumerable<Element> etiquettes = new FilteredElementCollector(MesDonnees.docHote).OfCategory(BuiltInCategory.OST_RoomTags).OfClass(typeof(FamilySymbol));
            GestionnaireStreamWriter.EcritStreamWriter("\t\t\t Recherche des étiquettes de pièces : " + etiquettes.Count().ToString() + " trouvées.");
            foreach (Element etiquette in etiquettes)
            {
                FamilySymbol fSym = etiquette as FamilySymbol;
                if (fSym != null && fSym.Family != null && fSym.FamilyName == nomEtiquette)
                { MesDonnees.etiquettePiece = (FamilySymbol)fSym; GestionnaireStreamWriter.EcritStreamWriter("\t\t\t Etiquette de pièce présente dans le fichier"); break; }
            }
            //On cherche le fichier et on le charge dans le projet s'il n'existe pas
            if (MesDonnees.etiquettePiece == null)
            {
                // LoadFamily must run inside an open transaction; it is committed whether or not
                // the load succeeded.
                using (Transaction transaction = new Transaction(MesDonnees.docHote, "Chargement etiquette"))
                {
                    Family family;
                    transaction.Start();
                    // With nomEtiquette "TagPiece" this loads "<resources>\TagPiece.rfa";
                    // LoadFamily returns false if the family cannot be loaded, and then
                    // etiquettePiece stays null.
                    if (MesDonnees.docHote.LoadFamily(MesDonnees.pathRessources + nomEtiquette + ".rfa", out family))
                    {
                        // After loading, the type must also be named exactly like the file, so the
                        // .rfa needs a type with that name; DefaultIfEmpty then FirstOrDefault
                        // give null when none matches.
                        FamilySymbol typeNeed = new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_RoomTags).Cast<FamilySymbol>().Where(f => f.Family.Name == family.Name)
                                                .Where(f => f.Name == nomEtiquette)
                                                .DefaultIfEmpty()
                                                .FirstOrDefault();
                        if (typeNeed != null)
                        { MesDonnees.etiquettePiece = typeNeed; GestionnaireStreamWriter.EcritStreamWriter("\t\t\t Etiquette de pièce chargée"); }
                    }

                    transaction.Commit();
                }
            }
        }

        internal void ChargementEtiquettePorte(string nomEtiquette)
        {
            // Same steps as the room tag loader, but for door tags, and it also logs the name of
            // each type examined.
            IEnumerable<Element> etiquettes = new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_DoorTags);
            GestionnaireStreamWriter.EcritStreamWriter("\t\t\t Recherche des étiquettes de portes : " + etiquettes.Count().ToString() + " trouvées.");
            if (etiquettes.Count() > 0)
            {
                foreach (Element etiquette in etiquettes)
                {
                    GestionnaireStreamWriter.EcritStreamWriter("\t\t\t Etiquette en cours : " + etiquette.Name);
                    FamilySymbol fSym = etiquette as FamilySymbol;
                    if (fSym != null && fSym.Family != null && fSym.FamilyName == nomEtiquette)
                    { MesDonnees.etiquettePorte = (FamilySymbol)fSym; GestionnaireStreamWriter.EcritStreamWriter("\t\t\t Etiquette de porte présente dans le fichier"); break; }
                }
            }
            //On cherche le fichier et on le charge dans le projet s'il n'existe pas
            if (MesDonnees.etiquettePorte == null)
            {
                using (Transaction transaction = new Transaction(MesDonnees.docHote, "Chargement etiquette"))
                {
                    Family family;
                    transaction.Start();
                    // The door family file is read from the same resources folder, named after
                    // nomEtiquette with ".rfa" added.
                    if (MesDonnees.docHote.LoadFamily(MesDonnees.pathRessources + nomEtiquette + ".rfa", out family))
                    {
                        FamilySymbol typeNeed = new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_DoorTags).Cast<FamilySymbol>().Where(f => f.Family.Name == family.Name)
                                                .Where(f => f.Name == nomEtiquette)
                                                .DefaultIfEmpty()
                                                .FirstOrDefault();
                        if (typeNeed != null)
                        { MesDonnees.etiquettePorte = typeNeed; GestionnaireStreamWriter.EcritStreamWriter("\t\t\t Etiquette de porte chargée"); }
                    }

                    transaction.Commit();
                }
            }
        }
    }
}
