/*
 * etiquetteVue first deletes every room or space tag in the view, then tags each positive-area
 * room or space that belongs to one apartment on one level. It looks those elements up in
 * GLOBAL.listeAppartementsDocsNiveaux by document path, apartment and level id. Each tag is placed
 * at the centre of the element's bounding box, in its own transaction. Rooms in linked files are
 * tagged through their link instance; spaces can be tagged only in the host. It returns false on
 * an unsupported category, a missing tag type, or a linked element it cannot tag.
 */
namespace UTILS {
    using Autodesk.Revit.DB;
    using System.Collections.Generic;
    using System.Linq;
	using Autodesk.Revit.DB.Architecture;
	using Autodesk.Revit.DB.Mechanical;
    internal static class UTILS_annotations
    {
        /// <summary>
        /// Ajoute une etiquette sur chaque piece de l'appartement de la typologie
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="view"></param>
        /// <param name="lvlId"></param>
        /// <param name="roomCat"></param>
        internal static bool etiquetteVue(Document doc, Autodesk.Revit.DB.View view, ElementId lvlId, BuiltInCategory roomCat, RoomTagType rtt, SpaceTagType stt, string appartement)
        {
            //Supprime eventuelles étiquettes précédentes
		
		    var tollDeleteTags = 
			   new FilteredElementCollector(GLOBAL.docSource, view.Id).OfClass(typeof(SpatialElementTag)); 
			
		    // Tags are deleted from GLOBAL.docSource in their own committed transaction before any
		    // check below, so they stay deleted even when the method later returns false.
		    using (Transaction t = new Transaction(GLOBAL.docSource ,"Supprime les etiquettes de pieces"))
		    {
			    t.Start();
			    foreach( var a in tollDeleteTags)
                    GLOBAL.docSource.Delete(a.Id); 
		 	    t.Commit();   	      
		    }	
			
            //ON RECUPERE LES PIECES DE L'APPARTEMENT
            if ((roomCat != BuiltInCategory.OST_Rooms) && (roomCat != BuiltInCategory.OST_MEPSpaces))
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n Aucune categorie d'espaces");
                return false;
            }
            // The tag type matching the category must be supplied: a room tag type for rooms, a
            // space tag type for spaces.
            if (((roomCat == BuiltInCategory.OST_Rooms) && (rtt == null)) || ((roomCat == BuiltInCategory.OST_MEPSpaces) && (stt == null)))
            {
                GestionnaireStreamWriter.EcritStreamWriter("\n Aucune etiquette de chargée correspondant au type d'espace");
                return false;
            }
            // Element ids come from the nested lookup by the document's path, then apartment key,
            // then level id; doc must be the file those ids belong to.
            List<ElementId> spaces = GLOBAL.listeAppartementsDocsNiveaux[doc.PathName][appartement][lvlId];

            foreach (ElementId id in spaces)
            {
                SpatialElement maPiece = doc.GetElement(id) as SpatialElement;
                // Ids that no longer resolve to a spatial element, and unplaced elements with zero
                // area, are skipped without a tag.
                if ((maPiece == null) || (maPiece.Area <= 0))
                    continue;

                //On calcule le centre de la piece
                BoundingBoxXYZ roomBbox = maPiece.get_BoundingBox(view);
                // Midpoint of the view bounding box. For example, Min (0,0,0) and Max (4,6,3) give
                // (2,3,1.5), and only X and Y are kept for the tag.
                XYZ center = ((roomBbox.Min + roomBbox.Max) / 2);
                UV roomPosition = new UV(center.X, center.Y);

                // One transaction per element, so tags placed for earlier elements stay committed
                // if a later element makes the method return false.
                using (Transaction t = new Transaction(view.Document, "Place les étiquettes"))
                {
                    t.Start();
                    RoomTag tag=null;
					SpaceTag stag = null;
					
					if(roomCat == BuiltInCategory.OST_Rooms)
					{
						GestionnaireStreamWriter.EcritStreamWriter("\n\t- Pièce de type ROOM: "+maPiece.Name);
						
						if (maPiece.Document.IsLinked)
						{
							GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Dans un lien");
							
							RevitLinkInstance RLI = null;

							// Matches the link instance by comparing document paths; when none
							// matches, First throws and the method returns false.
							try { RLI = (
								new FilteredElementCollector(view.Document) 
								.OfClass(typeof(RevitLinkInstance))
								.OfCategory(BuiltInCategory.OST_RvtLinks)
								.Cast<RevitLinkInstance>() 
								.Where(x =>	x.GetLinkDocument().PathName == maPiece.Document.PathName))
								.First<RevitLinkInstance>(); }
							catch (System.Exception)
							{
								GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t-Impossible de trouver le document lié de la pièce: "+maPiece.Id);
								return false;
							}
							if(RLI != null)
							{
								// Use the RevitLinkInstance for coordinate transformations.
								Transform linkTransform = RLI.GetTotalTransform();

								// Translate element location to link location
								// Gets the (X, Y) double pair of the transformed point

								XYZ linkPoint = linkTransform.OfPoint(center);
								// The centre is in the link's coordinates and is moved into the
								// host's with the instance's total transform. For a link shifted
								// 10 units along X, (2,3) becomes (12,3).
								roomPosition = new UV(linkPoint.X, linkPoint.Y); 
								
								GestionnaireStreamWriter.EcritStreamWriter("\n\t\t\t- Cree le roomtag");
								// The LinkElementId pairs the link instance id with the room's id
								// inside the linked file, which lets the host view tag an element
								// it does not own.
								tag = view.Document.Create.NewRoomTag(
									 new LinkElementId(RLI.Id, maPiece.Id),roomPosition,view.Id);
							}
						}
						else
						{
							GestionnaireStreamWriter.EcritStreamWriter("\n\t\t- Cree le roomtag dans le fichier");
							tag = view.Document.Create.NewRoomTag(
								 new LinkElementId(maPiece.Id),
								 roomPosition,view.Id);
						}
						// The requested tag type is set after the tag is created, replacing the
						// default type it was given.
						tag.RoomTagType = rtt; 
					}
					
					if(roomCat == BuiltInCategory.OST_MEPSpaces)
					{
						// Spaces in a linked file are not tagged; such an element ends the call
						// with false and leaves this element's transaction uncommitted.
						if (!maPiece.Document.IsLinked)
						{
							GestionnaireStreamWriter.EcritStreamWriter("\n\t- Pièce de type ESPACE: "+maPiece.Name);
							stag = view.Document.Create.NewSpaceTag(maPiece as Autodesk.Revit.DB.Mechanical.Space, roomPosition,view);
							stag.SpaceTagType = stt;
						}
						else
							return false;
					}				
                    t.Commit();
                }
            }
            // True once every listed element has been tagged or skipped.
            return true;
        }

    }
}
