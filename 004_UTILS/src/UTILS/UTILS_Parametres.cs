/*
 * Finds parameters on rooms, spaces and other category elements by name, and binds a shared
 * parameter to the host document. TrouveParametre reads the parameter set of one element of the
 * category. It uses mapNametoBip so that a writable built-in parameter can replace a read-only
 * match, and it passes several matches to traiteDoublon, which keeps the one filled in on the most
 * elements. RecupereParametrePartage stores the parameter it finds in
 * MesDonnees.paramOccupationPieces and passes it to CreeParametre for binding.
 * PieceExterieureOuPas reuses TrouveParametre to classify one room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PDV;

namespace UTILS
{
    internal static class UTILS_Parametres
    {
        /// <summary>
        /// Picks, among the candidates, the parameter with a non-empty display value on the most
        /// elements of the category. paramsList must hold at least one entry, because First is
        /// called on it. If no candidate is filled in anywhere, that first entry is returned.
        /// </summary>
        internal static Parameter traiteDoublon(Document documentLie,
            BuiltInCategory catObjet, List<Parameter> paramsList)
        {
            string debugMessage = "";
            Parameter parametre = paramsList.First();
            int occurencesParam = 0;
            IEnumerable<Element> collectorObjet = new FilteredElementCollector(documentLie).OfCategory(catObjet);
            // Holds one counter per distinct candidate, each starting at zero; the per-element
            // loop below increments them.
            Dictionary<Parameter, int> occurenceParametres = new Dictionary<Parameter, int>();
            foreach (Parameter param in paramsList)
            {

                debugMessage += "\n- TRAITEMENT DE: " + param.Definition.Name;

                if (!occurenceParametres.ContainsKey(param))
                {
                    occurenceParametres.Add(param, 0);
                    debugMessage += "\n\t- AJOUT Name: " + param.Definition.Name;
                }
                else
                {
                    debugMessage += "\n\t- DOUBLON de parametre: Name: " + param.Definition.Name;
                }
            }

            // With no element in the category there is nothing to count, so the caller gets null
            // instead of the default first entry.
            if (collectorObjet.Count() < 1) return null;
            foreach (Element spatialElement in collectorObjet)
            {
                
                if (spatialElement != null)
                {
                    foreach (Parameter param in paramsList)
                    {

                        // An element that lacks the candidate does not count for it.
                        if (spatialElement.get_Parameter(param.Definition) != null &&
                            spatialElement.get_Parameter(param.Definition).ToValueDisplayString() != "" &&
                            spatialElement.get_Parameter(param.Definition).ToValueDisplayString() != null)
                            occurenceParametres[param]++;

                    }
                    
                }

            }
            debugMessage += "\n DECOMPTE: " + occurenceParametres.Count.ToString() + "-Valeurs";
            foreach (KeyValuePair<Parameter, int> entry in occurenceParametres)
            {
                debugMessage += "\n Def: " + entry.Value.ToString();
                // A strictly greater count is needed to take the lead, so the first leader keeps
                // ties; e.g. counts 3, 5, 5 select the second candidate. A zero count never beats
                // the initial 0, so the First() default stays.
                if (entry.Value > occurencesParam)
                {
                    parametre = entry.Key;
                    occurencesParam = entry.Value;
                }
            }

            return parametre;
        }
        /// <summary>
        /// Returns the first parameter of the category whose name matches nomParam, exactly or as a
        /// case-insensitive substring; with eliminateDoubles, the one traiteDoublon picks among
        /// several matches. Parameters come from the last element collected, or from a temporary
        /// element when the source document has no rooms or spaces.
        /// </summary>
        internal static Parameter TrouveParametre(Document documentLie, BuiltInCategory catObjet, string nomParam,
            bool matchExact = false, bool eliminateReadOnly = false, bool eliminateDoubles = false)
        {
            List<Parameter> paramsList = new List<Parameter>();
            IEnumerable<Element> collectorObjet = new FilteredElementCollector(documentLie).OfCategory(catObjet);
            ParameterSet objectParams = null;
            Dictionary<string, BuiltInParameter> nameToBip = new Dictionary<string, BuiltInParameter>();

            string debugMessage = "";
            // Only for the source document when it has no room or space yet: a room or space is
            // created on the first phase and committed, so that its parameter set can be read.
            if (documentLie.PathName == GLOBAL.docSource.PathName && collectorObjet.Count() < 1 &&
               (catObjet == BuiltInCategory.OST_Rooms || catObjet == BuiltInCategory.OST_MEPSpaces))
            {
                Element createRm = null;
                using (Transaction tr = new Transaction(GLOBAL.docSource, "createRmTest"))
                {
                    tr.Start();
                    if (catObjet == BuiltInCategory.OST_Rooms)
                    {
                        createRm = GLOBAL.docSource.Create.NewRoom(GLOBAL.docSource.Phases[0]);
                    }
                    else
                    {
                        createRm = GLOBAL.docSource.Create.NewSpace(GLOBAL.docSource.Phases[0]);
                    }

                    tr.Commit();
                }

                objectParams = createRm.Parameters;
                nameToBip = mapNametoBip(createRm);
            }

            else if (collectorObjet.Count() < 1 &&
                     (catObjet != BuiltInCategory.OST_Rooms && catObjet != BuiltInCategory.OST_MEPSpaces))
            {
                return null;
            }
            // nameToBip comes from the first element, but objectParams ends up as the parameter
            // set of the last non-null element, because each pass overwrites it.
            if (collectorObjet.Count() > 0)
            {
                nameToBip = mapNametoBip(collectorObjet.First());
                foreach (Element spatialElement in collectorObjet)
                {
                    if (spatialElement != null)
                    {
                        objectParams = spatialElement.Parameters;
                    }
                }
            }

            if (objectParams != null && objectParams.Size > 0)
            {

                foreach (Parameter paramExtrait in objectParams)
                {

                    debugMessage += "\n\t- " + paramExtrait.Definition.Name;

                    Parameter param = paramExtrait;
                    // A name that also belongs to a built-in parameter is looked up again by its
                    // BuiltInParameter on the first element of the category. The swap happens only
                    // when eliminateReadOnly is set and that built-in is writable.
                    if (nameToBip.Keys.Contains(param.Definition.Name))
                    {
                        Parameter builtInParameter = TrouveBuiltInParametre(documentLie, catObjet,
                                nameToBip[param.Definition.Name]);

                        if (eliminateReadOnly && !builtInParameter.IsReadOnly) // replace if non readOnly
                        {
                            param = builtInParameter;
                        }
                    }

                    // This check runs after the swap, so a read-only match is dropped only when no
                    // writable built-in of the same name has replaced it.
                    if (eliminateReadOnly && param.IsReadOnly)
                    {
                        continue;
                    }

                    // The two tests exclude each other; e.g. nomParam "surf" without matchExact
                    // matches both "Surface" and "SURFACE NETTE".
                    if (matchExact && param.Definition.Name == nomParam)
                    {
                        paramsList.Add(param);
                    }
                    if (!matchExact && param.Definition.Name.ToUpper().Contains(nomParam.ToUpper()))
                    {
                        paramsList.Add(param);
                    }

                    // Without eliminateDoubles the return comes right after the first match; with
                    // it, every match is gathered for traiteDoublon below.
                    if (!eliminateDoubles && paramsList.Count > 0)
                    {
                        return paramsList.First();
                    }
                }

            }
            // With eliminateDoubles and a single match, traiteDoublon is skipped and that match is
            // returned; with no match, FirstOrDefault gives null.
            if (eliminateDoubles && paramsList.Count > 1)
            {
                return traiteDoublon(documentLie, catObjet, paramsList);
            }
            return paramsList.FirstOrDefault();
        }
        /// <summary>
        /// Returns the built-in parameter of the first element of the category, even when that
        /// value is null. The loop moves to the next element only when get_Parameter throws.
        /// </summary>
        internal static Parameter TrouveBuiltInParametre(Document documentLie, BuiltInCategory catObjet, BuiltInParameter bip)
        {
            IEnumerable<Element> collectorObjet = new FilteredElementCollector(documentLie).OfCategory(catObjet);
            if (collectorObjet.Count() < 1) return null;

            foreach (Element spatialElement in collectorObjet)
            {
                try
                {
                    return spatialElement.get_Parameter(bip);
                }
                catch
                {

                }
            }
            return null;
        }
        /// <summary>
        /// Scans rooms or spaces of positive area in the linked document for a parameter whose name
        /// equals MesDonnees.nomParamNomLogement, ignoring case. The scan stops as soon as
        /// MesDonnees.paramOccupationPieces is non-null, and that parameter is then bound in the
        /// host document for MesDonnees.pieceOuEspace. Returns false only when the linked document
        /// has no element of that category.
        /// </summary>
        internal static bool RecupereParametrePartage(ExternalCommandData commandData, Document documentHote, Document documentLie)
        {
            IEnumerable<Element> collectorObjet = new FilteredElementCollector(documentLie).OfCategory(MesDonnees.pieceOuEspace);

            if (collectorObjet.Count() < 1)
            {
                return false;
            }
            foreach (SpatialElement spatialElement in collectorObjet)
            {
                if (spatialElement != null && spatialElement.Area > 0)
                {
                    foreach (Parameter param in spatialElement.Parameters)
                    {
                        if (param.Definition.Name.ToUpper() ==
                            MesDonnees.nomParamNomLogement.ToUpper())
                        {
                            MesDonnees.paramOccupationPieces = param;
                            break;
                        }
                    }

                    if (MesDonnees.paramOccupationPieces != null)
                    {
                        break;
                    }
                }
            }

            // With no shared parameter file, CreeParametre shows a warning and, because no
            // ExternalCommandData is passed, reads no group. RecopieParametrePartage still works
            // because it binds the given definition directly.
            DefinitionFile sp = commandData.Application.Application.OpenSharedParameterFile();

            CreeParametre newParam = new CreeParametre(documentHote, sp);
            newParam.RecopieParametrePartage(commandData.Application, documentHote, MesDonnees.paramOccupationPieces,
                MesDonnees.pieceOuEspace);
            return true;
        }
        /// <summary>
        /// Tries every BuiltInParameter value on the element and maps each found parameter's name
        /// to the first enum value that yields it. Later values with the same name are ignored.
        /// </summary>
        internal static Dictionary<string, BuiltInParameter> mapNametoBip(Element e)
        {
            Dictionary<string, BuiltInParameter> nameToBip = new Dictionary<string, BuiltInParameter>();
            foreach (BuiltInParameter builtInParameter in Enum.GetValues(typeof(BuiltInParameter)))
            {
                Parameter bip = e.get_Parameter(builtInParameter);
                if (bip != null && !nameToBip.Keys.Contains(bip.Definition.Name))
                {
                    nameToBip.Add(bip.Definition.Name, builtInParameter);
                }
            }
            return nameToBip;
        }
        /// <summary>
        /// A room counts as exterior when its MesDonnees.nomParametreIntOut value, found by
        /// substring match, equals neither interior value. If that parameter is not found, the
        /// result stays false.
        /// </summary>
        internal static bool PieceExterieureOuPas(Document documentLie, ElementId idPiece)
        {
            bool Exterieure = false;
            SpatialElement elementSpatialahTraiter = documentLie.GetElement(idPiece) as SpatialElement;

            Parameter isExtParamInt = TrouveParametre(documentLie, MesDonnees.pieceOuEspace, MesDonnees.nomParametreIntOut);
            if(isExtParamInt == null)
            {
                Parameter isExtParamInt2 = TrouveParametre(documentLie, MesDonnees.pieceOuEspace, MesDonnees.parametreOrdrePieces);
            }
            else
            {
                if (elementSpatialahTraiter.get_Parameter(isExtParamInt.Definition).ToValueDisplayString() != MesDonnees.valeurPieceInt
                    && elementSpatialahTraiter.get_Parameter(isExtParamInt.Definition).ToValueDisplayString() != MesDonnees.valeurPieceInt2)
                    Exterieure = true;
            }
            return Exterieure;
        }


    }
}
