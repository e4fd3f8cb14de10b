/*
 * Copies image elements from a template sheet to a destination sheet in place. It uses the same
 * zero-offset copy and failure logging as the annotation copy.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace UTILS
{
    class ImagesCreator
    {

        Document documentHote;
        UIDocument uidoc;
        UIApplication uiApp;

        internal ImagesCreator(Document doc, UIDocument udoc, UIApplication uapp)
        {
            documentHote = doc;
            uidoc = udoc;
            uiApp = uapp;

        }


        /// <summary>
        /// An empty list skips the copy. A thrown exception is caught and logged with the
        /// destination sheet's name, and the method returns true either way.
        /// </summary>
        internal bool createImages(List<ElementId> imageElementIdList, ViewSheet templateVs, ViewSheet destinationVS)
        {
            if (imageElementIdList.Count > 0)
            {
                try
                {
                    ElementTransformUtils.CopyElements(templateVs, imageElementIdList, destinationVS, Transform.CreateTranslation(new XYZ(0, 0, 0)), new CopyPasteOptions());
                }

                catch (Exception)
                {
                    GestionnaireStreamWriter.EcritStreamWriter("-ECHEC sur la vue: " + destinationVS.Name);
                }
            }
            return true;
        }
    }
}
