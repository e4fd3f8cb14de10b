/*
 * Manages legend viewports on a sheet: one method deletes every viewport whose view is a legend,
 * and the other places copies of template legend viewports at their template positions and types.
 * Both change the host document held by the instance without opening a transaction, so the caller
 * must have one open.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace UTILS
{
    class LegendCreator
    {

        Document documentHote ;
        UIDocument uidoc ;
        UIApplication uiApp ;

        internal LegendCreator(Document doc, UIDocument udoc , UIApplication uapp)
        {
            documentHote = doc ;
            uidoc = udoc ;
            uiApp = uapp ;

        }


        /// <summary>
        /// The loop only gathers the viewport ids, and they are deleted in one call after it ends,
        /// so the sheet is not changed while its viewports are being read. A sheet with no legend
        /// produces no log line and no deletion.
        /// </summary>
        internal bool cleanLegends(ViewSheet destinationVS) 
        {

            List<ElementId> idElems = destinationVS.GetAllViewports().ToList();

            List<ElementId> idToCleanFromCanvas = new List<ElementId>();

            foreach (ElementId idElem in idElems)
            {
                Viewport vp = documentHote.GetElement(idElem) as Viewport;
                View v = documentHote.GetElement(vp.ViewId) as View;

                if (v.ViewType == ViewType.Legend)
                {
                    idToCleanFromCanvas.Add(vp.Id);
                }

            }

            if (idToCleanFromCanvas.Count>0)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Nettoyage des éléments existants...");
                documentHote.Delete(idToCleanFromCanvas);
                idToCleanFromCanvas.Clear();
                return true;
            }
            return true;
        }

        internal bool createLegends(List<Viewport> modeleLegendsList, ViewSheet templateVs, ViewSheet destinationVS , bool overwrite)
        {

            if (modeleLegendsList.Count > 0)
            {
                
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Il y a: " + modeleLegendsList.Count + " légendes à copier");
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Placement des légendes...");

                foreach (Viewport vp in modeleLegendsList)
                {
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Id de la view: " + vp.ViewId);

                    // A legend view can sit on several sheets, so the same view id is placed again
                    // here. The template viewport's box center sets the position, and copying its
                    // type keeps the viewport type the same.
                    Viewport vp_created = Viewport.Create(documentHote, destinationVS.Id, vp.ViewId, vp.GetBoxCenter());
                    vp_created.ChangeTypeId(vp.GetTypeId());

                }

            }
            return true;

        }
    }
}
