namespace UTILS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Visual;
    using Autodesk.Revit.UI;
    using PDV;

    /// <summary>
    /// Classe Utilitaire: les parametres
    /// </summary>
    internal static class UTILS_Parametres
    {
        /// <summary>
        /// Méthode utilisée pour donner le paramètre de nom le plus probable (càd qu'on trouve le plus en base de donnée pour prendre second choix)
        /// </summary>
        /// <param name="documentLie">Document contenant le paramètre concerné</param>
        /// <param name="catObjet">Catégorie de l'objet contenant le paramètre concerné</param>
        /// <param name="paramsList">Liste des paramètres concernés</param>
        /// <returns></returns>
        internal static Parameter traiteDoublon(Document documentLie, BuiltInCategory catObjet, List<Parameter> paramsList)
        {
            string str = "";
            // Falls back to the first candidate when no candidate has a non-empty value on any
            // element.
            Parameter param = paramsList.First();
            int counting = 0;

            var piecesCollector = new FilteredElementCollector(documentLie).OfCategory(catObjet);
            //créé un dictionnaire avec tous les itemns de la liste et autant de 0 que d'items à la liste
            Dictionary<Parameter, int> counts = new Dictionary<Parameter, int>();
            foreach (var item in paramsList)
            {
                str += "\n- TRAITEMENT DE: " + item.Definition.Name;
                // Parameter keys compare by reference, so separate Parameter objects with the same
                // name count as separate entries.
                if (!counts.ContainsKey(item))
                {
                    counts.Add(item, 0);
                    str += "\n\t- AJOUT Name: " + item.Definition.Name;
                }
                else
                {
                    str += "\n\t- DOUBLON de parametre: Name: " + item.Definition.Name;
                }
            }
            // si aucune pièce dans le document, on sort de l'initialisation
            if (piecesCollector.Count() < 1)
            {
                return null;
            }

            foreach (Element e in piecesCollector)
            {
                if (e != null)
                {
                    foreach (var item in paramsList)
                    {
                        // An element that lacks the candidate does not count for it.
                        if (e.get_Parameter(item.Definition) != null && e.get_Parameter(item.Definition).ToValueDisplayString() != "" && e.get_Parameter(item.Definition).ToValueDisplayString() != null)
                        {
                            counts[item]++;
                        }
                    }
                }
            }
            str += "\n DECOMPTE: " + counts.Count.ToString() + "-Valeurs";
            foreach (KeyValuePair<Parameter, int> valueCouple in counts)
            {
                str += "\n Def: " + valueCouple.Value.ToString();
                // Strict greater-than keeps the earliest candidate on ties.
                if (valueCouple.Value > counting)
                {
                    param = valueCouple.Key;
                    counting = valueCouple.Value;
                }
            }
            return param;
        }

        /// <summary>
        /// Trouve un paramètre à partir de son nom dans le document donné
        /// </summary>
        /// <param name="documentLie">Document dans lequel le paramètre est recherché</param>
        /// <param name="catObjet">Catégorie de l'objet contenant le paramètre concerné</param>
        /// <param name="nomParam">Nom du paramètre recherché</param>
        /// <param name="matchExact">Boolean: le nom du paramètre doit-il correspondre exactement à celui donné</param>
        /// <param name="eliminateReadOnly">Boolean: les paramètres doivent-ils être modifiables</param>
        /// <param name="eliminateDoubles">Boolean: s'il y a plusieurs paramètres de même nom, faut-il en trouver un?</param>
        /// <returns></returns>
        internal static Parameter TrouveParametre(Document documentLie, BuiltInCategory catObjet, string nomParam, bool matchExact = false, bool eliminateReadOnly = false, bool eliminateDoubles = false)
        {
            List<Parameter> result = new List<Parameter>();
            var piecesCollector = new FilteredElementCollector(documentLie).OfCategory(catObjet);
            ParameterSet paramSet = null;
            Dictionary<string, BuiltInParameter> mapNameParamBip = new Dictionary<string, BuiltInParameter>();

            string test = "";

            // In the host document with no rooms or spaces, a room or space is created in the
            // first phase and committed, only so that its parameter list can be read. It stays in
            // the model.
            if (documentLie.PathName == GLOBAL.docSource.PathName && piecesCollector.Count() < 1)
            {
                if (catObjet == BuiltInCategory.OST_Rooms || catObjet == BuiltInCategory.OST_MEPSpaces)
                {
                    SpatialElement roomSpace = null;
                    using (Transaction trans = new Transaction(GLOBAL.docSource, "createRmTest"))
                    {
                        trans.Start();
                        if (catObjet == BuiltInCategory.OST_Rooms)
                        {
                            // Phase index 0 assumes the document has at least one phase.
                            roomSpace = GLOBAL.docSource.Create.NewRoom(GLOBAL.docSource.Phases.get_Item(0));
                        }
                        else
                        {
                            roomSpace = GLOBAL.docSource.Create.NewSpace(GLOBAL.docSource.Phases.get_Item(0));
                        }
                        trans.Commit();
                    }
                    paramSet = roomSpace.Parameters;
                    mapNameParamBip = mapNametoBip(roomSpace);
                }
            }

            // Rooms and spaces continue past this point even when empty, using the parameters of
            // the created element.
            if (piecesCollector.Count() < 1 && catObjet != BuiltInCategory.OST_Rooms && catObjet != BuiltInCategory.OST_MEPSpaces)
            {
                return null;
            }

            if (piecesCollector.Count() > 0)
            {
                Element piece = piecesCollector.First();
                mapNameParamBip = mapNametoBip(piece);

                // Only the last non-null element's parameter set is kept; mapNametoBip used the
                // first one.
                foreach (Element e in piecesCollector)
                {
                    if (e != null)
                    {
                        paramSet = e.Parameters;
                    }
                }
            }

            if (paramSet != null && paramSet.Size > 0)
            {
                foreach (Parameter parameter in paramSet)
                {
                    test += "\n\t- " + parameter.Definition.Name;
                    Parameter p = parameter as Parameter;
                    // When the name belongs to a built-in parameter, the copy from the first
                    // element of the category replaces it, but only if that copy is writable and
                    // read-only filtering is requested.
                    if (mapNameParamBip.Keys.Contains(p.Definition.Name))
                    {
                        Parameter p2 = TrouveBuiltInParametre(documentLie, catObjet, mapNameParamBip[p.Definition.Name]);
                        if (eliminateReadOnly && !p2.IsReadOnly)
                        {
                            p = p2;
                        }
                    }

                    if (!eliminateReadOnly || !p.IsReadOnly)
                    {
                        if (matchExact && p.Definition.Name == nomParam)
                        {
                            result.Add(p);
                        }
                        // A non-exact match is a case-insensitive substring test; for example
                        // "lgt" matches "ID_LGT".
                        if (!matchExact && p.Definition.Name.ToUpper().Contains(nomParam.ToUpper()))
                        {
                            result.Add(p);
                        }

                        // Without eliminateDoubles the first match is returned at once; with it,
                        // every match is gathered for the duplicate resolution below.
                        if (!eliminateDoubles && result.Count > 0)
                        {
                            return result.First();
                        }
                    }
                }
            }
            if (eliminateDoubles && result.Count > 1)
            {
                return traiteDoublon(documentLie, catObjet, result);
            }
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Traitement du cas paramètre commun mais doublon ambigu, à renvoyer pour être écrit dans paramIdLgt
        /// </summary>
        /// <param name="documentLie">le document en question</param>
        /// <param name="catObjet">la catégorie de l'objet dont on traite les paramètres</param>
        /// <param name="bip">le built in parameter dont on s'occupe</param>
        /// <returns></returns>
        internal static Parameter TrouveBuiltInParametre(Document documentLie, BuiltInCategory catObjet, BuiltInParameter bip)
        {
            // Only the first element of the category is read; get_Parameter returns null rather
            // than throwing when the parameter is absent, so null is returned at once.
            var elementCollect = new FilteredElementCollector(documentLie).OfCategory(catObjet);

            if (elementCollect.Count() < 1)
            {
                return null;
            }

            foreach (Element e in elementCollect)
            {
                try
                {
                    return e.get_Parameter(bip);
                }
                catch
                {
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// Méthode pour créer un paramètre de projet sur le document hôte
        /// </summary>
        /// <param name="commandData">Contexte d'exécution</param>
        /// <param name="documentHote">Document dans lequel on conçoit le paramètre</param>
        /// <param name="documentLie">DOcument contenant les paramètres à changer dans documentHote</param>
        /// <returns></returns>
        internal static bool RecupereParametrePartage(ExternalCommandData commandData, Document documentHote, Document documentLie)
        {
            var piecesCollector = new FilteredElementCollector(documentLie).OfCategory(MesDonnees.pieceOuEspace);

            if (piecesCollector.Count() < 1)
            {
                return false;
            }

            foreach (Element e in piecesCollector)
            {
                if (e != null)
                {
                    // The cast assumes every element of the category is a SpatialElement; rooms
                    // with zero area are skipped.
                    if ((e as SpatialElement).Area > 0)
                    {
                        ParameterSet parameters = e.Parameters;

                        foreach (Parameter parameter in parameters)
                        {
                            // The name match ignores case. The first placed element carrying the
                            // parameter ends the search.
                            if (parameter.Definition.Name.ToUpper() == MesDonnees.nomParamNomLogement.ToUpper())
                            {
                                MesDonnees.paramOccupationPieces = parameter;
                                break;
                            }
                        }
                        // The value left from an earlier call also counts here, so a previous
                        // result is kept if no new match is found.
                        if (MesDonnees.paramOccupationPieces != null) { break; }
                    }
                }
            }

            DefinitionFile defFile = commandData.Application.Application.OpenSharedParameterFile();

            CreeParametre paramManager = new CreeParametre(documentHote, defFile, "Mes parametres", null);

            // Binds the definition of the found parameter to the host category; this may receive
            // null if no element carried the name.
            paramManager.RecopieParametrePartage(commandData.Application, documentHote, MesDonnees.paramOccupationPieces, MesDonnees.pieceOuEspace);

            return true;
        }

        /// <summary>
        /// Permet de passer d'un nom de paramètre à un BuiltInParameter au sein d'un même élément
        /// </summary>
        /// <param name="e">Element en question</param>
        /// <returns></returns>
        internal static Dictionary<string, BuiltInParameter> mapNametoBip(Element e)
        {
            Dictionary<string, BuiltInParameter> mapNameParamBip = new Dictionary<string, BuiltInParameter>();
            // Each built-in parameter is queried on the element, so this touches every enum value.
            foreach (BuiltInParameter bip in System.Enum.GetValues(typeof(BuiltInParameter)))
            {
                var p = e.get_Parameter(bip);
                if (p != null)
                {
                    // When several built-in parameters share a display name, the first enum value
                    // wins.
                    if (!mapNameParamBip.Keys.Contains(p.Definition.Name))
                    {
                        mapNameParamBip.Add(p.Definition.Name, bip);
                    }
                }
            }
            return mapNameParamBip;
        }

        /// <summary>
        /// Permet de vérifier si une pièce donnée par son ID est marquée comme "externe" ou pas
        /// </summary>
        /// <param name="documentLie">Document dans lequel la pièce est contenue</param>
        /// <param name="idPiece">ID de l'objet dont on cherche à avoir les données</param>
        /// <returns></returns>
        internal static bool PieceExterieureOuPas(Document documentLie, ElementId idPiece)
        {
            bool GoodBoolValue = false;

            SpatialElement spElement = documentLie.GetElement(idPiece) as SpatialElement;

            // Any piece whose marker value differs from both interior values counts as exterior,
            // including an empty value.
            Parameter paramIndice = UTILS_Parametres.TrouveParametre(documentLie, MesDonnees.pieceOuEspace, MesDonnees.nomParametreIntOut, false, false, false);
            if (null == paramIndice)
            {
                // The result of this fallback lookup is discarded, so without the marker parameter
                // the piece is always reported as interior.
                UTILS_Parametres.TrouveParametre(documentLie, MesDonnees.pieceOuEspace, MesDonnees.parametreOrdrePieces, false, false, false);
            }
            else if (spElement.get_Parameter(paramIndice.Definition).ToValueDisplayString() != MesDonnees.valeurPieceInt && spElement.get_Parameter(paramIndice.Definition).ToValueDisplayString() != MesDonnees.valeurPieceInt2)
            {
                GoodBoolValue = true;
            }

            return GoodBoolValue;
        }
    }
}
