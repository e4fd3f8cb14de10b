using System;
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace TorriDex
{
    /// <summary>
    /// Classe de méthodes statiques utilitaires
    /// </summary>
    static class XX_Utilitaires
    {
        /// <summary>
        /// Méthode recursive de création du jeu de Document composé des Documents liés
        /// </summary>
        /// <param name="documentHote">Document</param>
        /// <param name="docSet">Jeu de document</param>
        /// <param name="listeRLI">Liste des RevitLinkInstance d'un Document</param>
        /// <returns>Un jeu de Document</returns>
        static internal List<Document> CreeSetDocument(Document documentHote, List<Document> docSet, ref Dictionary<Document, ElementId> listeRLI)
        {
            // liste des éléments de type RevitLinkInstance du Document
            FilteredElementCollector collecteurRevitLinkInstance = new FilteredElementCollector(documentHote).OfClass(typeof(RevitLinkInstance));

            // boucle sur les éléments du collecteur
            foreach (Element e in collecteurRevitLinkInstance)
            {
                // The collector is already filtered on RevitLinkInstance, so the cast and the null
                // test only guard the loop body.
                RevitLinkInstance rli = e as RevitLinkInstance;

                if (rli != null)
                {
                    // récupération du document suivant l'instance de RevitLinkInstance
                    Document docLie = rli.GetLinkDocument();

                    // si le de document n'est pas null
                    if (docLie != null)
                    {
                        // on n'a pas encore traité ce document
                        if (!docSet.Contains(docLie))
                        {
                            // The key is added only when docLie is not yet in docSet, so docSet
                            // and listeRLI must be passed in matching each other. A document
                            // already in listeRLI but missing from docSet would make Add throw on
                            // a duplicate key.
                            listeRLI.Add(docLie, rli.Id);
                            // ajout du document lié au jeu de documents
                            docSet.Add(docLie);

                            // on recommence l'opération sur le nouveau lien pour retrouver les documents imbriqués dans ce document
                            docSet = CreeSetDocument(docLie, docSet, ref listeRLI);
                        }
                    }
                }
            }
            // on renvoi le jeu de documents
            return docSet;
        }

        /// <summary>
        /// Méthode pour savoir si un point est dans une limite fermée
        /// </summary>
        /// <param name="monPoint">XYZ : point</param>
        /// <param name="polygone">dictionnaire des segments de courbes composants le polygone</param>
        /// <param name="afficheMessage">bool</param>
        /// <returns></returns>
        internal static bool PointInterieurPolygone(XYZ monPoint, SortedDictionary<int, Curve> polygone, bool afficheMessage)
        {
            string messageCompteRendu = "\t\t\t PointInterieurPolygone : " + (monPoint == null ? "" : monPoint.ToString());

            // le résultat à retourner est misen à false par défaut
            bool resultat = false;

            // le nombre de croisement entre la ligne de recherche et les bords du polgone est initialisé à 0
            int intersectionCount = 0;

            // la ligne de recherche part du point mesuré vers le milieu de la première courbe du polygone
            XYZ vecteurOrthoUnitaire = polygone.Values.First().Evaluate(0.5, true) - monPoint;
            // The direction is normalised and then stretched to 100 m. Polygon edges lying farther
            // than that from the point are never crossed, so the parity count only holds for
            // outlines smaller than this.
            vecteurOrthoUnitaire = vecteurOrthoUnitaire / vecteurOrthoUnitaire.GetLength() * UnitUtils.ConvertToInternalUnits(100, DisplayUnitType.DUT_METERS);
            Line ligneDeRecherche = Line.CreateBound(monPoint, monPoint + vecteurOrthoUnitaire);

            bool siCroisement = true;
            int indexOrigine = polygone.Keys.First();
            int indexRecup = 0;
            int compteurMax = 20;

            // The ray is aimed at the midpoint of one edge after another until it overlaps the
            // current edge, for at most compteurMax = 20 tries. Aiming at a real edge keeps the
            // ray from running off between the curves.
            while (siCroisement && indexRecup < compteurMax)
            {
                messageCompteRendu += " - compteur++";
                indexRecup++;
                // y a-t-il une intersection entre la ligne de recherche et la première curve du polygone ?
                SetComparisonResult resultatComparaison = polygone[indexOrigine].Intersect(ligneDeRecherche, out IntersectionResultArray resultatIntersection);
                if (resultatComparaison != SetComparisonResult.Overlap)
                {
                    // EtiquetteSuivante walks the sorted keys, which are spaced by
                    // MesDonnees.nbDic, to pick the next edge to aim at.
                    indexOrigine = MesDonnees.EtiquetteSuivante(polygone, indexOrigine);
                    vecteurOrthoUnitaire = polygone[indexOrigine].Evaluate(0.5, true) - monPoint;
                    vecteurOrthoUnitaire = vecteurOrthoUnitaire / vecteurOrthoUnitaire.GetLength() * UnitUtils.ConvertToInternalUnits(100, DisplayUnitType.DUT_METERS);
                    ligneDeRecherche = Line.CreateBound(monPoint, monPoint + vecteurOrthoUnitaire);
                    messageCompteRendu += " - origine changée";
                }
                else
                {
                    // le point étant dans le domaine de la curve, on peut avancer dans l'algorithme.
                    siCroisement = false;
                }
            }

            // si le compteur max est atteint sans qu'une courbe soit croisée, on sort
            if (siCroisement) return false;


            // on boucle sur la liste des Curves dans le dictionnaire de courbes
            indexRecup = 0;
            // All edges are tested against the final ray. An odd count means inside: 1 or 3
            // crossings give true, 0 or 2 give false. A ray that passes exactly through a vertex
            // may be counted on both adjacent edges.
            foreach (Curve curve in polygone.Values)
            {
                // y a-t-il une intersection pour cette Curve ?
                if (curve.Intersect(ligneDeRecherche, out IntersectionResultArray resultatIntersection) == SetComparisonResult.Overlap)
                {
                    // si oui, on compte le croisement en plus
                    intersectionCount++;
                    // The index is multiplied by nbDic so the log shows the dictionary key and not
                    // the position, for example position 2 with nbDic = 10 logs key 20.
                    messageCompteRendu += " - intersection pour l'élement n°" + (indexRecup * MesDonnees.nbDic).ToString();
                }
                indexRecup++;
            }

            messageCompteRendu += " - " + intersectionCount.ToString() + " croisements";

            // si le nombre de croisement avec les bords est impair, le point est à l'intérieur du polygone
            if (intersectionCount % 2 == 1) resultat = true;

            if (afficheMessage)
            {
                GestionnaireStreamWriter.EcritStreamWriter(messageCompteRendu);
            }

            return resultat;
        }

        /// <summary>
        /// Méthode pour calculer la position de l'étiquette de porte dans une vue
        /// </summary>
        /// <param name="centreVuePorte">XYZ - emplacement du centre du rectangle (crop) de la vue</param>
        /// <param name="dimBBoxX">double : longueur du rectangle de délimitation de la vue</param>
        /// <param name="dimBBoxY">double : largeur du rectangle de délimitation de la vue</param>
        /// <param name="piece">SpatialElement</param>
        /// <param name="porte">FamilyInstance</param>
        /// <param name="afficheMessage">bool</param>
        /// <returns></returns>
        internal static XYZ CalculePositionEtiquette(XYZ centreVuePorte, double dimBBoxX, double dimBBoxY, SpatialElement piece, FamilyInstance porte, bool afficheMessage)
        {
            string messageCompteRendu = "\t\t Vérification CalculePositionEtiquette";

            XYZ resultat = new XYZ();

            IList<Curve> listeCurveUnitaireOrigine = new List<Curve>();
            // Only the first boundary loop of the room is used. The room must have at least one
            // boundary loop, or the index throws.
            IList<BoundarySegment> contourPiece = piece.GetBoundarySegments(new SpatialElementBoundaryOptions())[0];
            foreach (BoundarySegment segmentCourbe in contourPiece)
            {
                listeCurveUnitaireOrigine.Add(segmentCourbe.GetCurve());
            }
            SortedDictionary<int, Curve> polygone = new SortedDictionary<int, Curve>();
            for (int t = 0; t < listeCurveUnitaireOrigine.Count; t++)
            {
                // Keys are t * nbDic, for example 0, 10, 20 when nbDic is 10.
                // PointInterieurPolygone and EtiquetteSuivante rely on this same spacing.
                polygone.Add(t * MesDonnees.nbDic, listeCurveUnitaireOrigine[t]);
            }

            messageCompteRendu += " - " + polygone.Count().ToString() + " éléments de contour";

            // le point sera sur le plan du premier point de polygone 
            double z = polygone.Values.First().GetEndPoint(0).Z;

            // position du centre du rectangle de crop, ramenée au plan du polygone
            XYZ ptOri = new XYZ(centreVuePorte.X, centreVuePorte.Y, z);

            messageCompteRendu += " - centreCrop " + (ptOri == null ? "" : ptOri.ToString());

            // vecteur orthogonal à la face de la porte
            XYZ vectOrtho = porte.FacingOrientation;

            messageCompteRendu += " - vectOrtho " + (vectOrtho == null ? "" : vectOrtho.ToString());

            // On recherche la longueur de ce vecteur, puis, 
            // on le ramène à la longueur MesDonnees.offsetContourPorte
            vectOrtho = vectOrtho / vectOrtho.GetLength() * MesDonnees.offsetContourPorte;

            // une ligne non bornée passant par le centre, dans la direction de la porte
            Line ligneDePorte = Line.CreateUnbound(ptOri, vectOrtho);
            // limite du rectangle de crop
            // ligne du bas
            Line ligneBBox = Line.CreateBound(new XYZ(ptOri.X - dimBBoxX * 0.5, ptOri.Y - dimBBoxY * 0.5, z), new XYZ(ptOri.X + dimBBoxX * 0.5, ptOri.Y - dimBBoxY * 0.5, z));
            // récupération de l'intersection avec le crop
            SetComparisonResult resultComparaison = ligneDePorte.Intersect(ligneBBox, out IntersectionResultArray resultatIntersection);
            // If the door line meets neither the bottom nor the left side of the crop rectangle,
            // intersection1 stays at (0,0,0) and the tag is placed along the direction from the
            // crop centre toward the origin.
            XYZ intersection1 = new XYZ();
            if (resultComparaison == SetComparisonResult.Overlap)
            {
                intersection1 = resultatIntersection[0].XYZPoint;
                messageCompteRendu += " - cas ligne du bas";
            }
            else
            {
                // ligne de gauche
                Line ligneBBox2 = Line.CreateBound(new XYZ(ptOri.X - dimBBoxX * 0.5, ptOri.Y - dimBBoxY * 0.5, z), new XYZ(ptOri.X - dimBBoxX * 0.5, ptOri.Y + dimBBoxY * 0.5, z));
                // récupération de l'intersection avec le crop
                SetComparisonResult resultComparaison2 = ligneDePorte.Intersect(ligneBBox2, out IntersectionResultArray resultatIntersection2);
                if ((resultComparaison2 == SetComparisonResult.Overlap))
                {
                    intersection1 = resultatIntersection2[0].XYZPoint;
                    messageCompteRendu += " - cas ligne de gauche";
                }
            }

            messageCompteRendu += " - intersection1 " + (intersection1 == null ? "" : intersection1.ToString());

            // le vecteur unitaire
            resultat = ptOri + ((intersection1 - ptOri) * (((intersection1 - ptOri).GetLength() - MesDonnees.offsetContourPorte * 0.75) / (intersection1 - ptOri).GetLength()));
            messageCompteRendu += " - position " + (resultat == null ? "" : resultat.ToString());

            // le sens est-il direct ou inverse ?
            bool sensDirect = PointInterieurPolygone(resultat, polygone, false);
            messageCompteRendu += " - sensDirect " + sensDirect.ToString();

            if (!sensDirect)
            {
                // When that point is outside the room, the tag goes to the opposite side with a
                // smaller setback. With the same 3.0 and 1.0 it lands 2.5 from the centre,
                // mirrored. This mirrored point is not tested against the room again.
                resultat = ptOri - ((intersection1 - ptOri) * (((intersection1 - ptOri).GetLength() - MesDonnees.offsetContourPorte * 0.5) / (intersection1 - ptOri).GetLength()));
            }

            messageCompteRendu += " - position " + (resultat == null ? "" : resultat.ToString());

            if (afficheMessage)
            {
                GestionnaireStreamWriter.EcritStreamWriter(messageCompteRendu);
            }

            // On renvoie les coordonnées du point à affecter à la famille ETIQUETTE_PORTE
            return resultat;
        }

        /// <summary>
        /// Méthode pour afficher le contour testé
        /// </summary>
        /// <param name="documentHote">Document</param>
        /// <param name="vueActive">View</param>
        /// <param name="contour">SortedDictionary des courbes de contour</param>
        /// <param name="dicoMurs">dictionnaire des id de mur par leur indice de curve</param>
        /// <param name="afficheId">bool - si true, affiche l'id du mur, sinon l'indice de la curve</param>
        internal static void AfficheContour2(Document documentHote, View vueActive, SortedDictionary<int, Curve> contour, SortedDictionary<int, ElementId> dicoMurs, bool afficheId)
        {
            // The colour and pattern lists are built but never used in the body below.
            List<Color> collecteurCouleur = new List<Color>();
            collecteurCouleur.Add(new Color(250, 10, 10));
            collecteurCouleur.Add(new Color(10, 250, 10));
            collecteurCouleur.Add(new Color(10, 10, 250));
            collecteurCouleur.Add(new Color(125, 125, 10));
            collecteurCouleur.Add(new Color(125, 10, 125));
            collecteurCouleur.Add(new Color(10, 125, 125));
            collecteurCouleur.Add(new Color(125, 125, 125));
            collecteurCouleur.Add(new Color(250, 250, 250));


            List<ElementId> collecteurPatternLignes = new List<ElementId>();
            collecteurPatternLignes.Add(new ElementId(1584933));    // ***********
            collecteurPatternLignes.Add(new ElementId(1585322));    // -----------
            collecteurPatternLignes.Add(new ElementId(1585369));    // - - - - - -
            collecteurPatternLignes.Add(new ElementId(1589602));    //  --  --  --
            collecteurPatternLignes.Add(new ElementId(5688963));    // . . . . . .

            // on s'assure d'avoir un style de texte
            ElementId styleId = null;
            FilteredElementCollector styleTexte = new FilteredElementCollector(documentHote).OfClass(typeof(TextNote));
            // The text type is borrowed from the first existing TextNote in the document. When the
            // document has no text note, styleId stays null and no labels are written, only
            // curves.
            if (styleTexte.Count() > 0) styleId = (styleTexte.ElementAt(0) as TextNote).TextNoteType.Id;



            int i = 0;
            foreach (int k in contour.Keys)
            {
                i++;
                // This creates elements in the document, so the caller must have a transaction
                // open.
                DetailCurve curveNew = documentHote.Create.NewDetailCurve(vueActive, contour[k]);
                XYZ point = contour[k].Evaluate(0.5, true);

                // A wall id is written only for keys present in dicoMurs with a positive id. With
                // afficheId false, the curve key is written instead.
                if (afficheId && styleId != null && dicoMurs.Keys.Contains(k) && dicoMurs[k].IntegerValue > 0) TextNote.Create(documentHote, vueActive.Id, point, dicoMurs[k].IntegerValue.ToString(), new TextNoteOptions(styleId));
                if (!afficheId && styleId != null) TextNote.Create(documentHote, vueActive.Id, point, k.ToString(), new TextNoteOptions(styleId));

                (curveNew.LineStyle as GraphicsStyle).GraphicsStyleCategory.LineColor = new Color(0, 255, 0);
            }
        }

        internal static List<ViewPlan> DupliqueVues(List<ViewPlan> listeVues, bool afficheMessage)
        {
            string messageCompteRendu = "\r\n\t Vérification de la méthode statique DupliqueVues";

            List<ViewPlan> listeVues2 = new List<ViewPlan>();

            // transaction de duplication des vues
            using (Transaction tDuplicationVues = new Transaction(MesDonnees.docHote, "Duplication et adaptation de l'échelle des vues"))
            {
                // Everything runs in one transaction on MesDonnees.docHote. A failure before
                // Commit rolls back every duplication.
                tDuplicationVues.Start();

                List<string> niveauTraite = new List<string>();

                // boucle sur les vues
                foreach (ViewPlan vueTemporaire in listeVues)
                {
                    messageCompteRendu += "\r\n\t\t\t Vue " + vueTemporaire.Name;

                    // Only one view per level name is duplicated. Later views of an already
                    // handled level are skipped, and so are views that cannot be duplicated.
                    if (!niveauTraite.Contains(vueTemporaire.GenLevel.Name))
                    {
                        if (vueTemporaire.CanViewBeDuplicated(ViewDuplicateOption.Duplicate))
                        {
                            niveauTraite.Add(vueTemporaire.GenLevel.Name);

                            ElementId idVueDuplique = vueTemporaire.Duplicate(ViewDuplicateOption.Duplicate);
                            ViewPlan vueDupliquee = MesDonnees.docHote.GetElement(idVueDuplique) as ViewPlan;

                            messageCompteRendu += " - vue dupliquée";

                            // on supprime le gabarit éventuel de la vue
                            if (vueDupliquee.ViewTemplateId.IntegerValue != -1)
                            {
                                // The template is removed first, because a template controlling
                                // the scale would otherwise keep the 1:25 set below from applying.
                                vueDupliquee.ViewTemplateId = new ElementId(-1);
                                messageCompteRendu += " - gabarit supprimé";
                            }

                            // on affecte au vue l'échelle de la future feuille
                            vueDupliquee.Scale = 25;
                            // on nomme la vue
                            string nom = "VueReperage_" + vueDupliquee.GenLevel.Name;
                            bool sortie = false;
                            // Revit rejects a name already in use by throwing, so "_1" is appended
                            // until one is accepted. For example, VueReperage_R1 becomes
                            // VueReperage_R1_1, then VueReperage_R1_1_1.
                            while (!sortie)
                            {
                                try
                                {
                                    vueDupliquee.Name = nom;
                                    sortie = true;
                                }
                                catch
                                {
                                    nom += "_1";
                                }
                            }
                            
                            messageCompteRendu += " - échelle ramenée à 1:25";

                            // supression des annotations
                            FilteredElementCollector collecteurAnnotationsImprimable = new FilteredElementCollector(MesDonnees.docHote, vueDupliquee.Id).WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(false), new ElementIsElementTypeFilter(true)));
                            List<Element> annotations = new List<Element>();
                            foreach (Element e in collecteurAnnotationsImprimable)
                            {
                                if (e.Category != null)
                                    if (e.Category.CategoryType == CategoryType.Annotation)
                                        annotations.Add(e);
                            }
                            int annotCpt = 0;
                            int annotCpt2 = 0;
                            int annotCpt3 = annotations.Count();
                            while (annotCpt < annotations.Count())
                            {
                                Element e = annotations.ElementAt(annotCpt);
                                // A deletion may fail, or may target an element already removed
                                // together with an earlier one. Failures are swallowed, and
                                // annotCpt2 counts only the successes.
                                try
                                {
                                    MesDonnees.docHote.Delete(e.Id);
                                    annotCpt2++;
                                }
                                catch { }
                                annotCpt++;
                            }

                            messageCompteRendu += " - annotations supprimées : " + annotCpt2.ToString() + " sur " + annotCpt3.ToString() + " annotations.";

                            listeVues2.Add(vueDupliquee);
                        }
                    }
                }
                // Regeneration happens before the commit so the new scale, names and deletions are
                // applied before the views are used.
                MesDonnees.docHote.Regenerate();
                tDuplicationVues.Commit();
            }

            if (afficheMessage)
            {
                GestionnaireStreamWriter.EcritStreamWriter(messageCompteRendu);
            }

            return listeVues2;
        }

        internal static Dictionary<ElementId, ElementId> DictionnairePortesNiveau(List<ViewPlan> listeVues2, FilteredElementCollector collecteurPortes, bool afficheMessages)
        {
            string messageCompteRendu = "\r\n\t\t\t Vérification de DictionnairePortesNiveau";
            // Views sharing a level are removed from the caller's list itself, so the caller sees
            // the shortened list.
            for (int i = 0; i < listeVues2.Count - 1; i++)
            {
                Level niveauI = listeVues2[i].GenLevel;
                for (int j = (i + 1); j < listeVues2.Count; j++)
                {
                    Level niveauJ = listeVues2[j].GenLevel;
                    if (niveauI.Id.IntegerValue == niveauJ.Id.IntegerValue)
                    {
                        Autodesk.Revit.UI.TaskDialog.Show("CALLANIA", "Les vues " + listeVues2[i].Name + " et " + listeVues2[j].Name + " semblent basées sur le même niveau, nous ne conserverons que la première !");
                        messageCompteRendu += "\r\n\t\t Niveau supprimé : " + listeVues2[j].Name;
                        listeVues2.Remove(listeVues2[j]);
                    }
                }
            }

            Dictionary<ElementId, ElementId> dictionnairePortes = new Dictionary<ElementId, ElementId>();

            messageCompteRendu += "\r\n\t\t\t\t Dictionnaire : ";

            // on attribut à chaque porte de l'application la vue correspondante afin de déterminer quel symbole il doit afficher
            foreach (Element porte in collecteurPortes)
            {
                messageCompteRendu += "\r\n\t\t\t\t Element " + porte.Id.IntegerValue.ToString();

                // The door's level is read from MesDonnees.docEnCours, so the doors in
                // collecteurPortes must belong to that document.
                Level niveauPorte = MesDonnees.docEnCours.GetElement(porte.LevelId) as Level;
                // The 500 m start is a ceiling for the search. Any real level difference below it
                // replaces it.
                double distanceNiveauPorte = UnitUtils.ConvertToInternalUnits(500, DisplayUnitType.DUT_METERS);
                // listeVues2 must not be empty, or First throws.
                ViewPlan vueProximite = listeVues2.First();
                foreach (ViewPlan vueiter in listeVues2)
                {
                    double tempdistance = Math.Abs(vueiter.GenLevel.Elevation - niveauPorte.Elevation);
                    if (tempdistance < distanceNiveauPorte)
                    {
                        distanceNiveauPorte = tempdistance;
                        vueProximite = vueiter;
                    }
                }

                messageCompteRendu += " - vue : " + vueProximite.Name + " - distance " + distanceNiveauPorte.ToString();

                // A door is linked to the nearest view only when the elevations differ by less
                // than 150 cm. Otherwise it maps to id -1, so every door always gets an entry.
                if (distanceNiveauPorte < UnitUtils.ConvertToInternalUnits(150, DisplayUnitType.DUT_CENTIMETERS))
                {
                    dictionnairePortes.Add(porte.Id, vueProximite.Id);
                    messageCompteRendu += " - associée à la vue " + vueProximite.Id.IntegerValue.ToString();
                }
                else
                {
                    dictionnairePortes.Add(porte.Id, new ElementId(-1));
                    messageCompteRendu += " - pas associée à une vue ";
                }
            }

            if (afficheMessages)
            {
                GestionnaireStreamWriter.EcritStreamWriter(messageCompteRendu);
            }

            return dictionnairePortes;
        }

        /// <summary>
        /// Méthode pour localiser la porte dans la paroi à partir de cotés extérieurs
        /// </summary>
        /// <param name="idRLI">ElementId : id de la RevitLinkInstance</param>
        /// <param name="idPorte">ElementId : id de l'instance de porte</param>
        /// <param name="afficheMessage">bool</param>
        /// <returns></returns>
        internal static Line LocalisationPorteMExt(ElementId idRLI, ElementId idPorte, bool afficheMessage = false)
        {
            string messageCompteRendu = "\r\n\t\t\t Vérification de LocalisationPorteMEXT";

            // le document est le document actuel si le RevitLinkInstance a pour ID -1, sinon, le document est récupéré
            Document docP = MesDonnees.docHote;
            // An id of -1 means the door is in the host document. Otherwise the document is the
            // one whose RevitLinkInstance id matches. If none matches, docHote is kept.
            if (idRLI.IntegerValue != -1)
            {
                foreach (Document doc in MesDonnees.listeRLI.Keys)
                {
                    if (MesDonnees.listeRLI[doc].Equals(idRLI))
                    {
                        docP = doc;
                        break;
                    }
                }
            }

            // récupération de la porte (au cas où elle soit dans un lien)
            FamilyInstance porte = docP.GetElement(idPorte) as FamilyInstance;

            // si le FamilyInstance est null on sort
            if (porte == null) return null;

            // récupération du point de la porte
            XYZ ptPorte = (porte.Location as LocationPoint).Point;

            // récupération du mur hôte de la porte
            Wall mur = porte.Host as Wall;

            // si le mur est null, on sort
            if (mur == null) return null;

            // récupération de la ligne d'axe du mur
            Curve courbeMur = (mur.Location as LocationCurve).Curve;

            // si cet axe est null on sort
            if (courbeMur == null || courbeMur as Line == null) return null;

            // Si tout est valide, on a récupéré :
            messageCompteRendu += " - initialisation terminée avec succès.";
            messageCompteRendu += "\r\n\t\t\t\t Démarrage du calcul";

            // on remonte à la face avant du mur, copie de la ligne, pour faire le calcul
            GeometryElement geomMur = mur.get_Geometry(new Options());

            // On recherche la face la plus proche de la porte
            double cotePlusProche = double.MaxValue;
            // This keeps the longest edge of the retained face nearest the door and returns it.
            Line ligneFessePlusProche = null;

            foreach (GeometryObject geomObj in geomMur)
            {
                messageCompteRendu += "\r\n\t\t\t\t\t Un GeometryObject";
                Solid geomSolid = geomObj as Solid;

                if (geomSolid != null)
                {
                    messageCompteRendu += " qui est un solid";
                    FaceArray geomSolidFaceArray = geomSolid.Faces;
                    int faceitercount = -1;

                    foreach (Face geomSolidFace in geomSolidFaceArray)
                    {
                        faceitercount++;
                        messageCompteRendu += string.Format("\r\n\t\t\t\t\t\t Face n°{0}", faceitercount);
                        if (geomSolidFace != null)
                        {
                            XYZ normale = geomSolidFace.ComputeNormal(new UV());
                            normale = normale / normale.GetLength();
                            // on ne prend pas les surfaces verticales vers le bas, on ne cherche pas les soffites
                            if (normale.DotProduct(XYZ.BasisZ) > -0.999)
                            {
                                messageCompteRendu += " -- normale verticale vers le bas";

                                // la face doit être à la même hauteur que le premier point de la courbeMur
                                double hauteurcote = geomSolidFace.Evaluate(new UV()).Z;
                                double hauteurcourbe = courbeMur.GetEndPoint(0).Z;
                                // Only faces whose UV origin lies within 10 cm of the wall axis
                                // start height are kept, so the comparison stays at the base of
                                // the wall.
                                if (Math.Abs(hauteurcote - hauteurcourbe) < UnitUtils.ConvertToInternalUnits(10, DisplayUnitType.DUT_CENTIMETERS))
                                {
                                    // Only the outer loop is read. Its longest straight edge
                                    // stands in for the face, and curved edges are ignored.
                                    EdgeArray edgearrayCote = geomSolidFace.EdgeLoops[0];
                                    messageCompteRendu += string.Format(" -- Nb Edges : {0}", edgearrayCote.Size);
                                    Line lignePrincipaleCote = null;
                                    double longueurmax = 0.0;
                                    foreach (Edge edgiter in edgearrayCote)
                                    {
                                        // on ne prend on compte que les lignes droites
                                        Line line = edgiter.AsCurve() as Line;
                                        // on remplace par la plus longue avec à la fin la ligne principale !
                                        if (!(line == null))
                                        {
                                            if (line.Length > longueurmax)
                                            {
                                                lignePrincipaleCote = line;
                                                longueurmax = line.Length;
                                            }
                                        }

                                    }
                                    messageCompteRendu += string.Format(" -- edge de plus grande longueur : {0}", UnitUtils.ConvertFromInternalUnits(longueurmax, DisplayUnitType.DUT_CENTIMETERS));
                                    // la ligne de porte est forcée au même niveau que la ligne de la paroi
                                    ptPorte = new XYZ(ptPorte.X, ptPorte.Y, hauteurcote);
                                    // la distance entre le point du plan de la paroi le plus proche est mesuré
                                    double cotestock = lignePrincipaleCote.Project(ptPorte).Distance;
                                    // si cette distance est inférieure à la distance stocké, la face stockée est remplacée
                                    if (cotestock < cotePlusProche)
                                    {
                                        cotePlusProche = cotestock;
                                        ligneFessePlusProche = lignePrincipaleCote;
                                    }
                                    messageCompteRendu += string.Format(" -- distance Face : {0}", cotePlusProche);
                                }
                            }
                        }
                    }
                }
            }

            if (afficheMessage)
            {
                GestionnaireStreamWriter.EcritStreamWriter(messageCompteRendu);
            }

            // The result is null when no solid face passes the tests. The caller must handle that,
            // just like the earlier early exits.
            return ligneFessePlusProche;
        }
    }
}
