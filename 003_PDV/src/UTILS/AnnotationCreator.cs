/*
 * Copies a list of annotation elements from a template sheet onto a destination sheet at the same
 * sheet coordinates. Because it changes the Revit model, the caller must already have a
 * transaction open.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace UTILS
{
    class AnnotationCreator
    {
        private Autodesk.Revit.DB.Document documentHote;
        private UIDocument uidoc;
        private UIApplication uiApp;



        internal AnnotationCreator(Autodesk.Revit.DB.Document doc, UIDocument udoc, UIApplication uapp)
        {
            this.documentHote = doc;
            this.uidoc = udoc;
            this.uiApp = uapp;


        }

        internal bool createAnnotations(List<ElementId> annotationsFamIdList, ViewSheet templateVs, ViewSheet destinationVS)
        {
            if (annotationsFamIdList.Count > 0)
            {
                try
                {
                    // The zero translation keeps each copy at the position it had on the template
                    // sheet.
                    ElementTransformUtils.CopyElements(templateVs, annotationsFamIdList, destinationVS, Transform.CreateTranslation(new XYZ(0, 0, 0)), new CopyPasteOptions());
                }
                catch (System.Exception)
                {
                    // A failed copy is only written to the log with the sheet name, and the method
                    // still returns true.
                    GestionnaireStreamWriter.EcritStreamWriter("-ECHEC sur la vue: " + destinationVS.Name);
                }
            }
            return true;
        }
    }

}
