using System;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace UTILS
{
    /// <summary>
    /// Wraps a shared parameter file and one definition group in it, creating that group when it is
    /// missing.
    /// </summary>
    class CreeParametre
    {
        //to fetch the data template
        private DefinitionFile defFile { get; set; }
        // in the DefinitionFile object, the parameters are hosted within DefinitionGroup objects
        private DefinitionGroup myGroup { get; set; }
        // This is the DefinitionGroup my parameters are in - "My Group" 
        // the paramGroup is an other (built-in) parameter that is only used to 
        // to say to Revit that it'll be used to group your project parameters
        // it will be the group of the parameter in the material panel
        private BuiltInParameterGroup paramGroup { get; set; }

        /// <summary>
        /// Without a shared parameter file, a temp_param.txt is created beside the add-in assembly
        /// and set as the application's file, but only when ext is given.
        /// </summary>
        internal CreeParametre(Document document, DefinitionFile myDefinitionFile, string nomDefinitionGroup = "Mes parametres", ExternalCommandData ext = null)
        {
            string myResult = "Vérification de CreeSharedParameter";
            paramGroup = BuiltInParameterGroup.PG_TEXT;

            // je recupere le fichier pointé dans Revit
            
            if (myDefinitionFile == null )
            {
                TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], GLOBAL.Langue["W_NoSPFile"][GLOBAL.Language]);
                myResult += "\r\n Fichier de paramètres partagés à créer.";
                if (ext != null)
                {
                    // The assembly's file name is replaced by temp_param.txt to get a path in the
                    // same folder.
                    string tempSharedParamFilename = System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), "temp_param.txt");
                    System.IO.FileStream tmpSharedParamFilename = System.IO.File.Create(tempSharedParamFilename);
                    tmpSharedParamFilename.Close();
                    ext.Application.Application.SharedParametersFilename = tempSharedParamFilename;
                    defFile = ext.Application.Application.OpenSharedParameterFile();
                }
            }
            else
            {
                defFile = myDefinitionFile;
            }

            // je m'assure que j'ai bien un fichier sur lequel je peux travailler ; sans lui, aucun
            // groupe n'est lu et seule RecopieParametrePartage, qui n'en a pas besoin, reste utilisable
            if (defFile == null) return;
            DefinitionGroups dGps = defFile.Groups;
            bool groupExists = false;
            foreach (DefinitionGroup dg in dGps)
            {
                // Group names are compared case-insensitively, so "mes parametres" reuses "Mes
                // parametres".
                if (dg.Name.ToUpper() == nomDefinitionGroup.ToUpper())
                {
                    groupExists = true;
                    myGroup = dg;
                    break;
                }
            }

            myResult += "\r\n Présence d'un DefinitionGroup de nom Mes Parametres dans le fichier ? " + groupExists.ToString();
            if (!groupExists)
            {
                myGroup = dGps.Create(nomDefinitionGroup);
            }
        }

        /// <summary>
        /// Reuses a definition with the exact same name in the group, otherwise creates a
        /// modifiable one, visible when userVisible is true. Then binds it as an instance parameter
        /// to paramCat under PG_TEXT in its own transaction.
        /// </summary>
        internal Definition CreeParametrePartage(UIApplication app, Document document, string nomParametre, ParameterType paramType, BuiltInCategory paramCat, bool userVisible = true)
        {
            Definition definition = null;
            bool FirstTimesharedParam = false;
            foreach (Definition def in myGroup.Definitions)
            {
                if (def.Name == nomParametre)
                {
                    // Despite its name, this flag is true when the definition already exists.
                    FirstTimesharedParam = true;
                    definition = def;
                    break;
                }
            }
            if (!FirstTimesharedParam)
            {
                ExternalDefinitionCreationOptions optExposedRoofMaterialParam = new ExternalDefinitionCreationOptions(nomParametre, paramType);
                optExposedRoofMaterialParam.UserModifiable = true;
                optExposedRoofMaterialParam.Visible = userVisible;
                definition = myGroup.Definitions.Create(optExposedRoofMaterialParam);
            }

            // je crée le binding
            CategorySet categorySet = app.Application.Create.NewCategorySet();

            categorySet.Insert(document.Settings.Categories.get_Item(paramCat));
            InstanceBinding ExposedRoofMaterialBinding = app.Application.Create.NewInstanceBinding(categorySet);

            using (Transaction tx3 = new Transaction(document, "Modification Binding"))
            {
                tx3.Start();
                document.ParameterBindings.Insert(definition, ExposedRoofMaterialBinding, paramGroup);
                tx3.Commit();
            }
            return definition;
        }

        /// <summary>
        /// Binds an existing parameter's definition to paramCat in the host document, without going
        /// through the shared parameter file.
        /// </summary>
        internal void RecopieParametrePartage(UIApplication app, Document documentHote, Parameter param, BuiltInCategory paramCat)
        {
            GestionnaireStreamWriter.EcritStreamWriter("Vérification RecopieParametrePartage defParam " + param.Definition.Name + " paramCat " + paramCat.ToString() + " paramGroup " + paramGroup.ToString());
            
            CategorySet categorySet = app.Application.Create.NewCategorySet();
            categorySet.Insert(documentHote.Settings.Categories.get_Item(paramCat));
            InstanceBinding ExposedRoofMaterialBinding = app.Application.Create.NewInstanceBinding(categorySet);
            
            using (Transaction tx3 = new Transaction(documentHote, "Modification Binding"))
            {
                tx3.Start();
                documentHote.ParameterBindings.Insert(param.Definition, ExposedRoofMaterialBinding, paramGroup);
                tx3.Commit();
            }
        }

    }
}
