/*
 * Copies a given set of annotation elements from a template sheet onto a destination sheet at the
 * same positions. When the copy throws, it logs a failure line naming the destination sheet.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace UTILS
{
    class AnnotationCreator
    {

        Document documentHote ;
        UIDocument uidoc ;
        UIApplication uiApp ;

        internal AnnotationCreator(Document doc , UIDocument udoc , UIApplication uapp)
        {
            documentHote = doc ;
            uidoc = udoc ;
            uiApp =uapp ;

        }


        /// <summary>
        /// The copy uses a zero translation, so each element keeps its sheet coordinates. An empty
        /// list does nothing. Every path returns true, so a failed copy shows only in the log.
        /// </summary>
        internal bool createAnnotations( List<ElementId> annotationsFamIdList, ViewSheet templateVs,ViewSheet destinationVS) 
        {
            if (annotationsFamIdList.Count > 0)
            {
                try
               {
                    Transform t = Transform.CreateTranslation(new XYZ(0, 0, 0));
                    CopyPasteOptions optcopy = new CopyPasteOptions();
                    ElementTransformUtils.CopyElements(templateVs, annotationsFamIdList, destinationVS, t, optcopy);

                    return true;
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
