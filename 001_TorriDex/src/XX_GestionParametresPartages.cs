using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace TorriDex
{
    /// <summary>
    /// Classe de gestion des paramètres partagés
    /// </summary>
    class XX_GestionParametresPartages
    {
        /// <summary>
        /// Stays bound to whichever shared parameter file was open, or was created, when the object
        /// was built.
        /// </summary>
        private DefinitionFile _defFile { get; set; }
        private DefinitionGroup _myGroup { get; set; }
        private BuiltInParameterGroup _paramGroup { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="nomDefinitionGroup"></param>
        /// <param name="bipg"></param>
        internal XX_GestionParametresPartages(string nomDefinitionGroup = "EA_parametres", BuiltInParameterGroup bipg = BuiltInParameterGroup.PG_DATA)
        {
            string texteExport = "\t\t Vérification du constructeur de GestionParametresPartages";
            DefinitionFile openedFile = null;
            try
            {
                //on recupère le fichier de paramètre partagés défini dans Revit ou sinon null
                openedFile = MesDonnees.uiApp.Application.OpenSharedParameterFile();
            }
            catch { }

            //si null on prend le fichier de paramètre partagés temporaire.
            if (openedFile == null)
            {
                //fichier de paramètre partagés temporaire
                texteExport += "\r\n\t\t\t Fichier de paramètres partagés à créer.";
                // The temporary file goes in the project's folder, and the application's shared
                // parameter path is switched to it for the rest of the session.
                string path = MesDonnees.pathDocRevit + @"temp_param.txt";
                // File.Create overwrites an existing temp_param.txt, so definitions written there
                // earlier are lost.
                File.Create(path).Close();
                MesDonnees.uiApp.Application.SharedParametersFilename = path;

                _defFile = MesDonnees.uiApp.Application.OpenSharedParameterFile();
            }
            else
            {
                _defFile = openedFile;
            }

            //on verifie que le defFile comporte bien notre définition de groupe.

            //creation du groupe de paramètres partagés
            DefinitionGroups myGroups = null;
            myGroups = _defFile.Groups;
            bool groupshared = false;
            //on regarde s'il y'a bien un groupe appelé nomDefinitionGroup
            foreach (DefinitionGroup group in myGroups)
            {
                // The group name is compared in upper case, so "ea_parametres" matches the default
                // "EA_parametres".
                if (group.Name.ToUpper() == nomDefinitionGroup.ToUpper())
                {
                    groupshared = true;
                    _myGroup = group;
                    break;
                }
            }
            texteExport += "\r\n\t\t\t Présence d'un DefinitionGroup de nom Mes Parametres dans le fichier ? " + groupshared.ToString();
            if (!groupshared)
            {
                // Creating the group writes it to the shared parameter file on disk.
                _myGroup = myGroups.Create(nomDefinitionGroup);
            }
            _paramGroup = bipg;

            GestionnaireStreamWriter.EcritStreamWriter(texteExport);
        }

        /// <summary>
        /// Permet de créer ou de retrouver le paramètre dans le fichier de paramètres partagés. Si le paramètre existe déjà il est supprimé du fichier partagé. La suppression n'a lieu que si le paramètre n'est pas partagé dans le modèle ou le projet. Par contre dans le fichier partagé tous les paramètres ayant le même nom sont supprimés
        /// </summary>
        /// <param name="nomParametre"></param>
        /// <param name="paramType"></param>
        /// <param name="paramCat"></param>
        /// <returns></returns>
        internal Definition CreeOuTrouveParametrePartage(string nomParametre, ParameterType paramType, BuiltInCategory paramCat, bool userVisible = true, System.Guid guid = default(System.Guid))
        {
            string texteExport = "\t\t Vérification CreeParametrePartage pour le paramètre " + nomParametre;
            Definition defParam = null;

            texteExport += "\r\n\t\t\t Vérification des définitions internes.";
            bool sharedparameter = false;
            IEnumerable<SharedParameterElement> spes = new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(SharedParameterElement)).Cast<SharedParameterElement>();
            texteExport += "\r\n\t\t\t Liste des paramètres partagés internes réalisée : " + spes.Count().ToString();
            List<SharedParameterElement> spesModif = new List<SharedParameterElement>();
            //Regardons si le paramètre existe déjà dans le fichier internet 
            foreach (SharedParameterElement spe in spes)
            {
                if (spe.Name == nomParametre) { sharedparameter = true; spesModif.Add(spe); }
                texteExport += "\r\n\t\t\t\t - parametre partagé : " + spe.Name + " trouvé " + sharedparameter.ToString();
            }
            bool aRecupererDansGroupe = false;
            if (sharedparameter)
            {
                //si il ne comporte qu'un paramètre partagé au nom, on le récupère donc.
                defParam = spesModif.First().GetDefinition();
                aRecupererDansGroupe = spesModif.Count() == 1;
                if (spesModif.Count() > 1)
                {
                    //il y a plusieurs éléments donc soit double créé, soit modif de valeur
                    foreach (SharedParameterElement spe in spesModif)
                    {
                        texteExport += "\r\n\t\t\t\t Paramètre : " + spe.Name + " et de guid " + spe.GuidValue.ToString();
                        // If several elements share the name, only the one whose GUID equals the
                        // argument is kept; each of the others is deleted.
                        if (spe.GuidValue == guid)
                        {//il s'agit bien d'un parametre déjà existant donc on le récupère
                            defParam = spe.GetDefinition();
                            aRecupererDansGroupe = true;
                            texteExport += " - DETECTE";
                        }
                        else
                        {//on supprime le parametre partage interne pour la suite de la vérification. suppression possible que si pas utilisé. Vérification sera faire à l'étape 3
                            using (Transaction transSuppression = new Transaction(MesDonnees.docHote, "Suppression du parametre partage en double"))
                            {
                                transSuppression.Start();
                                MesDonnees.docHote.Delete(spe.Id);
                                transSuppression.Commit();
                            }
                            texteExport += " - SUPPRIME";
                        }
                    }
                }
            }

            texteExport += "\r\n\t\t\t Paramètre partagé interne trouvé ? " + sharedparameter.ToString();
            GestionnaireStreamWriter.EcritStreamWriter(texteExport);
            texteExport = "";

            //on retrouve le parametre avec son guid
            if (aRecupererDansGroupe) { return defParam; }

            texteExport += "\r\n\t\t\t Vérifications des définitions externes.";
            //si le parametre n'a pas ou plus de paramètre partage interne correspondant
            //on verifie s'il n'est pas présent dans le paramètre externe
            foreach (DefinitionGroup definitionGroup in _defFile.Groups)
            {
                foreach (Definition definition in definitionGroup.Definitions)
                {
                    //si le nom est égal on supprime la définition
                    if (definition.Name == nomParametre)
                    {
                        //Suppression des lignes correspondantes dans le fichier de paramètres partagés
                        // (le nom est un champ entier de la ligne, entre deux tabulations)
                        File.WriteAllLines(
                          _defFile.Filename,
                          File.ReadLines(_defFile.Filename)
                            .Where(l => !l.Contains("\t" + nomParametre + "\t"))
                            .ToList());
                        texteExport += "\r\n\t\t\t Ligne du fichier de paramètres partagés supprimée !";
                    }
                    //si le nom est différent on supprime la définition si uniquement le guid est celui en param
                    else if (definition is ExternalDefinition && ((ExternalDefinition)definition).GUID == guid)
                    {
                        File.WriteAllLines(
                          _defFile.Filename,
                          File.ReadLines(_defFile.Filename)
                            .Where(l => !l.Contains(guid.ToString()))
                            .ToList());
                        texteExport += "\r\n\t\t\t Ligne du fichier de paramètres partagés supprimée !";
                    }
                }
            }
            GestionnaireStreamWriter.EcritStreamWriter(texteExport);
            texteExport = "";
            //on crée le paramètre
            using (Transaction transNewParam = new Transaction(MesDonnees.docHote, "Creation du nouveau parametre partage"))
            {
                transNewParam.Start();
                // When guid is default, the definition is created with the default GUID, so a
                // second call with the same default GUID can collide.
                ExternalDefinitionCreationOptions edCreateOption = new ExternalDefinitionCreationOptions(nomParametre, paramType);
                edCreateOption.GUID = guid;
                texteExport += "\r\n\t\t\t Création d'un nouveau paramètre " + edCreateOption.Name + " et de Guid : " + edCreateOption.GUID.ToString();
                // Visible is always set to true, so the userVisible argument has no effect.
                edCreateOption.UserModifiable = true;
                edCreateOption.Visible = true;
                defParam = _myGroup.Definitions.Create(edCreateOption);
                CategorySet catSet = MesDonnees.uiApp.Application.Create.NewCategorySet();
                // The binding covers only the single category paramCat, and always as an instance
                // binding.
                catSet.Insert(MesDonnees.docHote.Settings.Categories.get_Item(paramCat));
                InstanceBinding ibff = MesDonnees.uiApp.Application.Create.NewInstanceBinding(catSet);
                // Insert returns false without throwing if the definition is already bound, so an
                // existing binding is left untouched.
                MesDonnees.docHote.ParameterBindings.Insert(defParam, ibff, _paramGroup);

                transNewParam.Commit();
            }
            GestionnaireStreamWriter.EcritStreamWriter(texteExport);
            return defParam;
        }

        /// <summary>
        /// Vérifie que le paramètre utilise bien la catégorie fournie en paramètre et si ce n'est pas le cas on écrase la catégorie pour le parametre avec celle fournie
        /// </summary>
        /// <param name="param"></param>
        /// <param name="paramCat"></param>
        internal void RecopieParametrePartage(Parameter param, BuiltInCategory paramCat)
        {
            GestionnaireStreamWriter.EcritStreamWriter("Vérification RecopieParametrePartage defParam " + param.Definition.Name + " paramCat " + paramCat.ToString() + " paramGroup " + _paramGroup.ToString());
            CategorySet catSet = MesDonnees.uiApp.Application.Create.NewCategorySet();
            catSet.Insert(MesDonnees.docHote.Settings.Categories.get_Item(paramCat));
            InstanceBinding ibff = MesDonnees.uiApp.Application.Create.NewInstanceBinding(catSet);
            using (Transaction changeBinding = new Transaction(MesDonnees.docHote, "Modification Binding"))
            {
                changeBinding.Start();
                // ReInsert replaces the binding that already exists, so the parameter ends bound to
                // paramCat alone.
                MesDonnees.docHote.ParameterBindings.ReInsert(param.Definition, ibff, _paramGroup);
                changeBinding.Commit();
            }
        }
        /// <summary>
        /// Supprime tout les paramètres partagé de nom nomParametre
        /// </summary>
        /// <param name="nomParametre"></param>
        internal void SupprimeParametrePartage(string nomParametre)
        {
            string texteExport = "\t\t Vérification SupprimeParametrePartage";
            //recuperation du paramètre partagé interne
            bool sharedParameter = false;
            System.Guid guidParam = default(System.Guid);
            foreach (SharedParameterElement spe in new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(SharedParameterElement)).Cast<SharedParameterElement>().ToList())
            {
                if (spe.Name == nomParametre)
                {
                    sharedParameter = true;
                    guidParam = spe.GuidValue;
                    break;
                }
            }
            texteExport += "\r\n\t\t\t Paramètre partagé trouvé ? " + sharedParameter.ToString();
            if (sharedParameter)
            {
                //suppression effective du paramètre partagé de nom nomParametre
                using (Transaction trans = new Transaction(MesDonnees.docHote, "Suppression du paramètre partagé si il existe"))
                {
                    trans.Start();
                    // The element is found again by GUID inside the transaction; if several
                    // elements share that GUID, Lookup returns only one of them.
                    SharedParameterElement spe = SharedParameterElement.Lookup(MesDonnees.docHote, guidParam);
                    texteExport += "\r\n\t\t\t Paramètre trouvé et à supprimer " + spe.Name + " et de Guid : " + guidParam.ToString();
                    MesDonnees.docHote.Delete(spe.Id);
                    trans.Commit();
                }
            }
            GestionnaireStreamWriter.EcritStreamWriter(texteExport);
        }
    }
}
