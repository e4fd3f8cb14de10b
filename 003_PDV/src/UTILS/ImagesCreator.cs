/*
 * Copies image elements from a template sheet to a destination sheet without moving them. It
 * changes the model, so it needs a transaction already open on the document.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace UTILS
{
    class ImagesCreator
    {
        private Autodesk.Revit.DB.Document documentHote;
        private UIDocument uidoc;
        private UIApplication uiApp;



        internal ImagesCreator(Autodesk.Revit.DB.Document doc, UIDocument udoc, UIApplication uapp)
        {
            this.documentHote = doc;
            this.uidoc = udoc;
            this.uiApp = uapp;


        }

        internal bool createImages(List<ElementId> imageElementIdList, ViewSheet templateVs, ViewSheet destinationVS)
        {
            // An empty list skips the copy entirely, so nothing is logged.
            if (imageElementIdList.Count > 0)
            {
                try
                {
                    // A translation by the zero vector leaves each copied image where it sat on
                    // the template.
                    ElementTransformUtils.CopyElements(templateVs, imageElementIdList, destinationVS, Transform.CreateTranslation(new XYZ(0, 0, 0)), new CopyPasteOptions());
                }
                catch (System.Exception)
                {
                    // Any copy failure is caught and logged with the sheet name, and the caller
                    // still receives true.
                    GestionnaireStreamWriter.EcritStreamWriter("-ECHEC sur la vue: " + destinationVS.Name);
                }
            }
            return true;
        }
    }

}
