/*
 * Replaces the legend viewports of a destination sheet with those of a template sheet.
 * cleanLegends deletes every viewport whose view is a legend, and createLegends then places each
 * template legend view again at the same box centre with the same viewport type. Both methods
 * change the model, so they need an open transaction.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;

namespace UTILS
{
    class LegendCreator
    {
        private Autodesk.Revit.DB.Document documentHote;
        private UIDocument uidoc;
        private UIApplication uiApp;



        internal LegendCreator(Autodesk.Revit.DB.Document doc, UIDocument udoc, UIApplication uapp)
        {
            this.documentHote = doc;
            this.uidoc = udoc;
            this.uiApp = uapp;


        }
        internal bool cleanLegends(ViewSheet destinationVS)
        {
            List<ElementId> viewports = destinationVS.GetAllViewports().ToList();

            List<ElementId> viewportstoremove = new List<ElementId>();
            foreach (ElementId eID in viewports)
            {
                Viewport vp = documentHote.GetElement(eID) as Viewport;
                // The viewport's view is looked up to test its type; only legend views are
                // collected, and other viewports stay on the sheet.
                if (((View)documentHote.GetElement(vp.ViewId)).ViewType == ViewType.Legend)
                {
                    viewportstoremove.Add(eID);
                }
            }
            if (viewportstoremove.Count > 0)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Nettoyage des éléments existants...");
                // Deletion is done in one batched call and only when something was found, so a
                // sheet without legends is left untouched and nothing is logged.
                documentHote.Delete(viewportstoremove);
                viewportstoremove.Clear();
            }

            return true;
        }

        internal bool createLegends(List<Viewport> modeleLegendsList, ViewSheet templateVs, ViewSheet destinationVS, bool overwrite)
        {
            if (modeleLegendsList.Count > 0)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Il y a: " + modeleLegendsList.Count.ToString() + " légendes à copier");
                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t -Placement des légendes...");

                foreach (Viewport vport in modeleLegendsList)
                {
                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t -Id de la view: " + vport.ViewId);
                    // Revit lets a legend view sit on several sheets, so the template's view id
                    // can be placed again here; reusing the box centre keeps its sheet position.
                    Viewport newVp = Viewport.Create(documentHote, destinationVS.Id, vport.ViewId, vport.GetBoxCenter());
                    // Viewport.Create gives the new viewport a default type, so the template
                    // viewport's type is applied afterwards to match it.
                    newVp.ChangeTypeId(vport.GetTypeId());
                }
            }
            return true;
        }
    }

}
