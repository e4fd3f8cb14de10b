namespace UTILS
{
    //ontient les méthodes pour mettre des params de projet
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using PDV;
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Classe de paramètres partagée permettant d'utiliser les paramètres dans des structures par Revit.
    /// </summary>
    internal class CreeParametre
    {
        /// <summary>
        /// Contient le fichier de paramètres partagés.
        /// </summary>
        private DefinitionFile defFile { get; set; }

        /// <summary>
        /// Contient les paramètres du groupe de définition.
        /// </summary>
        private DefinitionGroup myGroup { get; set; }

        /// <summary>
        /// Associe les paramètres au projet global.
        /// </summary>
        private BuiltInParameterGroup paramGroup { get; set; }

        /// <summary>
        /// Constructeur de la classe de creation de paramètres partagés.
        /// </summary>
        /// <param name="document">Document ouvert par l'utilisateur</param>
        /// <param name="myDefinitionFile">Fichier de paramètres partagés</param>
        /// <param name="nomDefinitionGroup">Nom du groupe de définition du fichier de paramètres partagés</param>
        /// <param name="ext">Contexte d'utilisation</param>
        internal CreeParametre(Document document, DefinitionFile myDefinitionFile, string nomDefinitionGroup = "Mes parametres", ExternalCommandData ext = null)
        {
            string messageDebug = @"Vérification de CreeSharedParameter";

            // Every binding made through this class lands in the text group.
            paramGroup = BuiltInParameterGroup.PG_TEXT;

            if (null == myDefinitionFile)
            {
                TaskDialog.Show(GLOBAL.Langue["W_Title"][GLOBAL.Language], GLOBAL.Langue["W_NoSPFile"][GLOBAL.Language]);

                messageDebug += "\r\n Fichier de paramètres partagés à créer.";
                if (ext != null)
                {
                    // The temporary file is placed beside the add-in assembly and named
                    // temp_param.txt. It is emptied on every call and then registered as the
                    // shared parameter file.
                    string tempPath = Assembly.GetExecutingAssembly().Location.Replace(Path.GetFileName(Assembly.GetExecutingAssembly().Location), "temp_param.txt");
                    File.Create(tempPath).Close();

                    ext.Application.Application.SharedParametersFilename = tempPath;
                    defFile = ext.Application.Application.OpenSharedParameterFile();
                }
            }
            else
            {
                defFile = myDefinitionFile;
            }

            // Without a file and without a command context, defFile stays null: there is no group
            // to read, and only RecopieParametrePartage, which needs none, can be used.
            if (defFile == null)
            {
                return;
            }
            DefinitionGroups myGroups = defFile.Groups;
            bool boolGroup = false;
            foreach (DefinitionGroup dG in myGroups)
            {
                // Group names are compared ignoring case; a missing group is created in the shared
                // parameter file.
                if (dG.Name.ToUpper() == nomDefinitionGroup.ToUpper())
                {
                    boolGroup = true;
                    myGroup = dG;
                    break;
                }
            }
            messageDebug += "\r\n Présence d'un DefinitionGroup de nom Mes Parametres dans le fichier ? " + boolGroup.ToString();

            if (!boolGroup)
            {
                myGroup = myGroups.Create(nomDefinitionGroup);
            }

        }

        internal Definition CreeParametrePartage(UIApplication app, Document document, string nomParametre, ParameterType paramType, BuiltInCategory paramCat, bool userVisible = true)
        {
            Definition definition = null;
            bool boolDef = false;
            foreach (Definition def in myGroup.Definitions)
            {
                // Definition names are matched with case, unlike group names.
                if (def.Name == nomParametre)
                {
                    boolDef = true;
                    definition = def;
                    break;
                }
            }
            if (!boolDef)
            {
                ExternalDefinitionCreationOptions opt = new ExternalDefinitionCreationOptions(nomParametre, paramType);
                opt.UserModifiable = true;
                // New definitions can be modified, and users see them when userVisible is true.
                opt.Visible = userVisible;

                definition = myGroup.Definitions.Create(opt);
            }

            CategorySet bindingMap = app.Application.Create.NewCategorySet();
            bindingMap.Insert(document.Settings.Categories.get_Item(paramCat));
            InstanceBinding myInstanceBinding = app.Application.Create.NewInstanceBinding(bindingMap);

            using (Transaction trans = new Transaction(document, "Modification Binding"))
            {
                trans.Start();
                // Insert only adds a binding. If the definition is already bound, it returns false
                // and the existing binding stays unchanged.
                document.ParameterBindings.Insert(definition, myInstanceBinding, paramGroup);
                trans.Commit();
            }

            return definition;
        }

        internal void RecopieParametrePartage(UIApplication app, Document documentHote, Parameter param, BuiltInCategory paramCat)
        {
            // The parameter is used without a check, so a null param fails here.
            GestionnaireStreamWriter.EcritStreamWriter("Vérification RecopieParametrePartage defParam " + param.Definition.Name +
                    " paramCat " + paramCat.ToString() + " paramGroup " + paramGroup.ToString());

            CategorySet bindingMap = app.Application.Create.NewCategorySet();
            bindingMap.Insert(documentHote.Settings.Categories.get_Item(paramCat));
            InstanceBinding myInstanceBinding = app.Application.Create.NewInstanceBinding(bindingMap);

            using (Transaction trans = new Transaction(documentHote, "Modification Binding"))
            {
                trans.Start();
                // Reuses the definition of a parameter taken from a linked element, binding it to
                // the same category in the host.
                documentHote.ParameterBindings.Insert(param.Definition, myInstanceBinding, paramGroup);
                trans.Commit();
            }
        }
    }
}
