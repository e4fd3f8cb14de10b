/*
 * Tags the rooms or spaces of one apartment on one level in a view. etiquetteVue first deletes
 * every spatial element tag in the view inside one transaction on GLOBAL.docSource. It then takes
 * the element ids from GLOBAL.listeAppartementsDocsNiveaux, keyed by document path, apartment and
 * level id, and places one tag per element in the view's document. Rooms from linked documents are
 * tagged through the matching link instance; spaces are tagged only when their document is not a
 * link.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;

using System.Linq;

namespace UTILS
{
    internal static class UTILS_annotations
    {
        /// <summary>
        /// Returns false when roomCat is neither of the two values tested below or its tag type is
        /// null; tags are deleted before those checks, so such a call still clears the view.
        /// </summary>
        internal static bool etiquetteVue(Document doc, View view, ElementId lvlId, BuiltInCategory roomCat, RoomTagType rtt, SpaceTagType stt, string appartement)
        {
            // Supprime les etiquettes existantes sur la vue
            var existingTags = new FilteredElementCollector(GLOBAL.docSource, view.Id).OfClass(typeof(SpatialElementTag));

            //Supprime toutes les Etiquettes
            using (Transaction transaction = new Transaction(GLOBAL.docSource, "Supprime les etiquettes de pieces"))
            {
                transaction.Start();
                foreach (Element q in existingTags)
                {
                    GLOBAL.docSource.Delete(q.Id);
                }
                transaction.Commit();
            }

            if ((int)roomCat != -2000160 && (int)roomCat != -2003600)
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n Aucune categorie d'espaces");
                return false;
            }

            // The -2000160 branch needs the room tag type rtt and the -2003600 branch the space
            // tag type stt.
            if (((int)roomCat == -2000160 && rtt == null) || ((int)roomCat == -2003600 && stt == null))
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n Aucune etiquette de chargée correspondant au type d'espace");
                return false;
            }

            // Annotations des espaces avec le niveau choisit
            foreach (ElementId roomId in GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][appartement][ lvlId ])
            {
                SpatialElement maPiece = doc.GetElement(roomId) as SpatialElement;
                // Elements that are not spatial or have no area are skipped without a tag.
                if (maPiece != null && maPiece.Area > 0)
                {
                    BoundingBoxXYZ bb = maPiece.get_BoundingBox(view);
                    // The tag goes at the centre of the bounding box in this view: Min (0, 0, 0)
                    // and Max (10, 6, 3) give (5, 3, 1.5), of which the tag uses (5, 3).
                    XYZ labelPoint = new XYZ((bb.Min.X + bb.Max.X) * 0.5, (bb.Min.Y + bb.Max.Y) * 0.5, (bb.Min.Z + bb.Max.Z) * 0.5);

                    UV labelPoint2D = new UV(labelPoint.X, labelPoint.Y);

                    // Each element gets its own transaction; an early return inside it leaves that
                    // transaction uncommitted, and disposing it rolls back, while tags committed
                    // for earlier elements stay.
                    using (Transaction transaction = new Transaction(view.Document, "Place les étiquettes"))
                    {
                        transaction.Start();

                        RoomTag roomTag = null;
                        if ((int)roomCat == -2000160)
                        {
                            GestionnaireStreamWriter.EcritStreamWriter("\n\t- Pièce de type ROOM: " + maPiece.Name);
                            if (maPiece.Document.IsLinked)
                            {
                                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Dans un lien");
                                // Recupère le lien revit
                                RevitLinkInstance revitLinkInstance = null;

                                try
                                {
                                    // The instance is matched by the path of its linked document;
                                    // when several instances share that file the first is used,
                                    // and no match throws into the catch.
                                    revitLinkInstance = new FilteredElementCollector(view.Document).OfClass(typeof(RevitLinkInstance)).OfCategory(BuiltInCategory.OST_RvtLinks).Cast<RevitLinkInstance>().Where(x => x.GetLinkDocument().PathName == maPiece.Document.PathName).First();
                                }
                                catch
                                {
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t-Impossible de trouver le document lié de la pièce: " + maPiece.Id);
                                    return false;
                                }

                                // Cree le roomtag sur le lien
                                if (revitLinkInstance != null)
                                {
                                    // The centre is moved through the instance's total transform
                                    // before tagging, and the tag references the linked room
                                    // through the instance id and room id.
                                    XYZ newPoint = revitLinkInstance.GetTotalTransform().OfPoint(labelPoint);
                                    labelPoint2D = new UV(newPoint.X, newPoint.Y);
                                    GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t- Cree le roomtag");
                                    roomTag = view.Document.Create.NewRoomTag(new LinkElementId(revitLinkInstance.Id, maPiece.Id), labelPoint2D, view.Id);
                                }
                            }
                            else
                            {
                                GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Cree le roomtag dans le fichier");
                                roomTag = view.Document.Create.NewRoomTag(new LinkElementId(maPiece.Id), labelPoint2D, view.Id);
                            }

                            roomTag.RoomTagType = rtt;
                        }
                        if ((int)roomCat == -2003600)
                        {
                            // A space from a linked document ends the call with false, without
                            // tagging the remaining elements.
                            if (!maPiece.Document.IsLinked)
                            {
                                GestionnaireStreamWriter.EcritStreamWriter("\n\t- Pièce de type ESPACE: " + maPiece.Name);
                                SpaceTag st = view.Document.Create.NewSpaceTag((Space)maPiece, labelPoint2D, view);
                                st.SpaceTagType = stt;
                            }
                            else
                            {
                                // Pas de spatial elem dans les liens revit
                                return false;
                            }
                        }

                        transaction.Commit();
                    }
                }
            }
            return true;
        }
    }
}
