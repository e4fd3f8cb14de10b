/*
 * Builds, for each selected apartment and each of its levels, a plan view in the host Revit
 * document whose crop region follows the apartment's outer outline. CreerContours walks the host
 * document and then every link, and hands each apartment to CreationContoursAppartement. That
 * method finds or creates the view, pushes each room's boundary outward by the thickness of what
 * bounds it, merges the rooms with NetTopologySuite, simplifies the result, closes narrow
 * recesses, rotates the view and applies the outline as crop shape. The fields _documentLie,
 * _tfDocumentLie, _idRLI, _vue, _lvlId and _listePieces are set by these two loops and read by the
 * geometry helpers, so they must be set first. Outlines stay in the processed document's
 * coordinates until the final CurveLoop is moved into the host by _tfDocumentLie.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using UTILS;
using Autodesk.Revit.DB.Events;
using System.Runtime.InteropServices;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using Line = Autodesk.Revit.DB.Line;
using Path = System.IO.Path;
using Plane = Autodesk.Revit.DB.Plane;
using Point = NetTopologySuite.Geometries.Coordinate;


namespace PDV
{
    class Createur_Plan_Detoure2
    {
        UIApplication _uiApp;
        UIDocument _uidoc;
        Document _documentHote;
        /// <summary>
        /// Document whose rooms are being processed: the host itself on the first pass of
        /// CreerContours, then each link's document. Room, wall and stair lookups go through it,
        /// while the temporary rooms placed for recesses and stairs live in the host.
        /// </summary>
        Document _documentLie;
        /// <summary>
        /// Maps coordinates of _documentLie into the host, and is Identity when the host is
        /// processed. Outlines are built in link coordinates and are transformed only when applied
        /// as crop shape; the stair room is also placed through it.
        /// </summary>
        Transform _tfDocumentLie;
        /// <summary>
        /// Id of the link instance being processed, or -1 for the host. It keys geNiv.guestsLevels
        /// and tells the dimension step whether to pass a link instance.
        /// </summary>
        ElementId _idRLI;
        /// <summary>
        /// Plan view of the apartment level being processed. The host wall search in
        /// RechercheMursFeuilletes is scoped to it, and TraiteEscalierDuplex places its room on its
        /// GenLevel.
        /// </summary>
        Autodesk.Revit.DB.View _vue;
        /// <summary>
        /// Host level of the current pass: the level itself for the host, or the matching ghost
        /// level for a link. TraiteGainePlanCircuit takes the plan topology of this level and
        /// TraiteEscalierDuplex compares stair levels with its elevation.
        /// </summary>
        ElementId _lvlId;
        /// <summary>
        /// Both lists are filled by checkBeforeProduction, whose result does not reflect them, so a
        /// caller has to read them.
        /// </summary>
        internal List<string> _msgErrors;
        internal List<string> _msgWarnings;
        /// <summary>
        /// Rooms of the current apartment level, rebuilt for each level. TraiteGaines measures each
        /// outline side against these rooms, including any whose own outline failed.
        /// </summary>
        internal List<ElementId> _listePieces = new List<ElementId>();
        /// <summary>
        /// True when the apartment has rooms on more than one level; a stair area is then added to
        /// each level's outline.
        /// </summary>
        internal bool _casDuplex;
        internal string _messageDebug = "";


        /// <summary>
        /// Creates the ghost levels and, through guestsLevels, maps each link level to its host
        /// level per link instance id; creerNiveaux must run before any link level is looked up.
        /// </summary>
        gestionnaireNiveaux geNiv;

        internal Createur_Plan_Detoure2(UIApplication uApp, UIDocument udoc, Document docHote)
        {
            _uiApp = uApp;
            _uidoc = udoc;
            _documentHote = docHote;
            geNiv = new gestionnaireNiveaux(_documentHote);
        }



        /// <summary>
        /// Checks the user's choices before production and collects localized messages: a warning
        /// for each selected apartment that already has a plan, an error when pgd is set with equal
        /// paramDim_X and paramDim_Y, and a warning when pgd is set and links exist. Both lists are
        /// recreated on every call.
        /// </summary>
        internal bool checkBeforeProduction()
        {
            _msgErrors = new List<string>();
            _msgWarnings = new List<string>();

            // The warning text is built from two localized halves placed around the apartment
            // name.
            foreach (string appt in DATA_Interface.selectedAppts)
            {
                if (GLOBAL.createdPlans.Contains(appt))
                    _msgWarnings.Add(GLOBAL.Langue["W_replace_plan_1"][GLOBAL.Language] + appt + GLOBAL.Langue["W_replace_plan_2"][GLOBAL.Language]);
            }
            if (DATA_Interface.pgd && DATA_Interface.paramDim_X == DATA_Interface.paramDim_Y)
                _msgErrors.Add(GLOBAL.Langue["ERR_PGD"][GLOBAL.Language]);

            if (DATA_Interface.pgd && GLOBAL.rLinksList.Count > 0)
                _msgWarnings.Add(GLOBAL.Langue["W_PGD"][GLOBAL.Language]);


            // The result is always true; errors are reported only through _msgErrors.
            return true;
        }

        // Méthode de création de la liste des contours cibles
        internal bool CreerContours()
        {
            // Assignment, not append: the log text of an earlier run is dropped here.
            _messageDebug = "\r\n \r\n---------- DETERMINATION DU CONTOUR DES APPARTEMENTS -----------\r\n";

            // Every length comparison against MesDonnees.tolerance in this class and its helpers
            // uses this value, so it is set before any geometry is built.
            UTILS.MesDonnees.tolerance = _uiApp.Application.ShortCurveTolerance;

            // Rendre les liens délimitant les pièces
            using (Transaction t = new Transaction(GLOBAL.docSource, "Murs lies bordent pieces"))
            {
                // Marks every valid link type as room bounding, in its own committed transaction,
                // so that host rooms, including the temporary rooms placed for recesses and
                // stairs, are bounded by the walls of links too. This runs before the transaction
                // group below.
                t.Start();
                foreach (RevitLinkInstance rli in GLOBAL.rLinksList)
                {
                    if (rli.IsValidObject == true)
                    {
                        RevitLinkType rlT = GLOBAL.docSource.GetElement(rli.GetTypeId()) as RevitLinkType;
                        rlT.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING).Set(1);
                    }
                }
                t.Commit();
            }

            // Création ddes niveaux ghosts
            geNiv.creerNiveaux();

            // Listes de sortie stockées 
            int complet = 0;
            int failed = 0;

            // Groups the transactions of every apartment into one undo step; an apartment that
            // returns 0 does not stop the others.
            using (TransactionGroup tG = new TransactionGroup(_documentHote, "Creation de l'ensemble des contours"))
            {
                tG.Start();
                // Pass 0 processes the host and pass j the link at index j - 1, so with 2 links j
                // takes 0, 1 and 2.
                for (int j = 0; j < GLOBAL.rLinksList.Count() + 1; j++)
                {
                    if (j == 0)
                    {
                        _documentLie = _documentHote;
                        _tfDocumentLie = Transform.Identity;
                        _idRLI = new ElementId(-1);
                    }
                    else
                    {
                        // When a link has no loaded document, GetLinkDocument gives null and
                        // reading its PathName throws; the catch then skips that link and goes on
                        // with the next one.
                        try
                        {
                            _documentLie = GLOBAL.rLinksList[j - 1].GetLinkDocument();
                            _tfDocumentLie = GLOBAL.rLinksList[j - 1].GetTotalTransform();
                            _idRLI = GLOBAL.rLinksList[j - 1].Id;
                            _messageDebug += string.Format("\r\n\t ---- Traitement du document {0} avec compteur = {1}", _documentLie.PathName, j);
                        }
                        catch
                        {
                            _messageDebug += string.Format("\r\n\t ---- Traitement du document pour {0} passé car document invalide", j);
                            continue;
                        }
                    }

                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);

                    // Apartments come from GLOBAL.listeAppartementsDocsNiveaux keyed by document
                    // path, so every processed document's PathName must be a key there.
                    foreach (string app in GLOBAL.listeAppartementsDocsNiveaux[_documentLie.PathName].Keys)
                    {
                        // Only apartments listed in MesDonnees.apptATraiter are built; a null list
                        // skips them all.
                        if (MesDonnees.apptATraiter == null || !MesDonnees.apptATraiter.Contains(app))
                            continue;

                        // A positive result means every level of the apartment reached the end of
                        // its loop; 0 counts as a failure.
                        int stat = CreationContoursAppartement(app);
                        if (stat == 0) failed++;
                        else complet++;

                    }
                }
                tG.Commit();
            }
            _messageDebug += "\r\n \r\n Bilan du programme : \r\n - contours créés avec succès " + complet.ToString();
            _messageDebug += "\r\n - contours non créés : " + failed.ToString();


            GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
            return true;
        }

        /// <summary>
        /// Builds one cropped plan per level of the apartment, in the document set by
        /// CreerContours. For each level it resolves the host level, finds or creates the view,
        /// copies view parameters, outlines each room, adds a stair area for duplexes, merges,
        /// simplifies and closes recesses, rotates the view, applies the crop, then optionally tags
        /// and dimensions. Returns the number of levels done. A level whose view cannot be created,
        /// that yields no outline or a null merge, or that cannot take the crop makes the method
        /// return 0 at once, so levels already built are not counted.
        /// </summary>
        internal int CreationContoursAppartement(string appartement)
        {
            _messageDebug += "\r\n\t **** Traitement de l'appartement " + appartement + " ****";
            int cpt = 0;
            // Counter used as key for stair outlines in the per-level dictionary; it keeps rising
            // across levels.
            int cptEscalier = 0;
            foreach (ElementId lvlId in GLOBAL.listeAppartementsDocsNiveaux[_documentLie.PathName][appartement].Keys)
            {
                ElementId lvlPourPlacePieceId;
                // The host uses its own level; a link level is replaced by its ghost level in the
                // host, found under the link instance id.
                if (_documentLie.PathName == _documentHote.PathName)
                {
                    lvlPourPlacePieceId = lvlId;
                }
                else
                {
                    Level tempLvl = _documentLie.GetElement(lvlId) as Level;
                    lvlPourPlacePieceId = geNiv.guestsLevels[_idRLI][(lvlId)];
                }

                _lvlId = lvlPourPlacePieceId;
                _messageDebug += string.Format("\r\n\t\t Niveau en cours {0}", lvlPourPlacePieceId.IntegerValue);

                Dictionary<ElementId, Boucle> listeContoursPieces = new Dictionary<ElementId, Boucle>();
                Boucle contour = new Boucle(new List<Coordonnee>());
                // Reset per level so that TraiteGaines only sees this level's rooms.
                _listePieces = new List<ElementId>();
                if (GLOBAL.listeAppartementsDocsNiveaux[_documentLie.PathName][appartement].Count() > 1)
                    _casDuplex = true;
                else
                    _casDuplex = false;

                // nomVue[0] labels the timers and nomVue[1] is matched against the level stored on
                // existing views.
                string[] nomVue = UTILS_presentation.nommeVue(appartement, lvlId, false);

                Chronometre chron = new Chronometre();

                chron.DebutChrono("Creation de la ViewPlan", nomVue[0]);

                _vue = null;
                // Looks for a plan already made for this apartment and level, by the data stored
                // on each view. The retrieved fields are compared only after retrieve(x) has
                // returned true for the same view, so the order of the && terms matters. The query
                // is lazy: Count and First each run it again.
                IEnumerable<Autodesk.Revit.DB.View> vues = new FilteredElementCollector(_documentHote)
                    .OfClass(typeof(ViewPlan))
                    .Cast<Autodesk.Revit.DB.View>()
                    .Where(x => dataStorer.retrieve(x)
                    && dataStorer.retrievedApt == appartement
                    && dataStorer.retrievedViewType == "plan"
                    && dataStorer.retrievedAptLvl == nomVue[1]);
                if (vues.Count() < 1)
                {
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                    try
                    {
                        // Any exception while creating the view ends the whole apartment with 0.
                        CreateurVuePlanNiveaux _createurVuePlanNiveaux = new CreateurVuePlanNiveaux(_documentHote, _documentLie, appartement, lvlPourPlacePieceId, MesDonnees.nomGabaritPLV, nomVue, 1, false);

                        _vue = _createurVuePlanNiveaux.vueCreated;
                        _messageDebug += string.Format("\r\n\t\t ViewPlan de l'appartement {0} créée avec succès", appartement);
                    }
                    catch (Exception ex)
                    {
                        _messageDebug += string.Format("\r\n\t\t Impossible de créer la ViewPlan de l'appartement {0}. Celui-ci n'est pas traité.", appartement);
                        _messageDebug += "\r\n\t\t Exception : " + ex.Message + " à " + ex.Source;
                        return 0;
                    }
                }
                else
                    _vue = vues.First();
                _messageDebug += string.Format("\r\n\t\t\t Vue créée {0} de nom {1}", _vue.Id.IntegerValue, _vue.Name);
                chron.FinChrono(ref _messageDebug);

                chron.DebutChrono("Copie des paramètres de vue", nomVue[0]);
                // Each writable view parameter whose name is in DATA_Interface.paramsVue takes, as
                // a string, the value of the same parameter on the first plan of
                // RecuperateurPresentation.ListPlans.
                using (Transaction trans = new Transaction(_documentHote, "Copie des parametres"))
                {
                    trans.Start();
                    foreach (Parameter p in _vue.Parameters)
                    {
                        foreach (string paramToCopie in DATA_Interface.paramsVue)
                        {
                            if (paramToCopie == p.Definition.Name && !p.IsReadOnly)
                            {
                                p.Set(UTILS.RecuperateurPresentation.ListPlans.First().get_Parameter(p.Definition).AsString());
                            }
                        }
                    }
                    trans.Commit();
                }
                chron.FinChrono(ref _messageDebug);

                chron.DebutChrono("Contour des pièces", nomVue[0]);
                // Each room is recorded in _listePieces before its outline is tried, so it still
                // counts for TraiteGaines when the outline fails. When ContourPiece gives null,
                // the entry is added with null before the log line throws; SommeContours drops
                // such entries.
                foreach (ElementId pieceId in GLOBAL.listeAppartementsDocsNiveaux[_documentLie.PathName][appartement][lvlId])
                {
                    _listePieces.Add(pieceId);
                    try
                    {
                        Boucle contourPiece = ContourPiece(pieceId, true);
                        listeContoursPieces.Add(pieceId, contourPiece);
                        _messageDebug += string.Format("\r\n\t\t\t Pièce {0} traitée, d'aire {1} m2", pieceId.IntegerValue, UnitUtils.ConvertFromInternalUnits(contourPiece.aire, DisplayUnitType.DUT_SQUARE_METERS));
                    }
                    catch
                    {
                        _messageDebug += string.Format("\r\n\t\t\t Problème lors de la génération du contour de la pièce {0}\r\n", pieceId.IntegerValue);
                        GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                    }

                }

                // The stair outline goes in under a counter key, next to the rooms, and is merged
                // with them; a failure here only leaves the stair out.
                if (_casDuplex)
                {

                    try
                    {
                        Boucle contourEscalierLvl = TraiteEscalierDuplex(listeContoursPieces, false);
                        if (contourEscalierLvl != null)
                        {
                            listeContoursPieces.Add(new ElementId(cptEscalier), contourEscalierLvl);
                            cptEscalier++;
                            _messageDebug += string.Format("\r\n\t\t\t Ajout d'une pièce au niveau de l'escalier d'aire {0} m2", UnitUtils.ConvertFromInternalUnits(contourEscalierLvl.aire, DisplayUnitType.DUT_SQUARE_METERS));
                        }
                    }
                    catch
                    {
                        _messageDebug += "\r\n\t\t\t Impossible de traiter l'escalier pour l'appartement en cours.";
                    }
                }




                chron.FinChrono(ref _messageDebug);
                // No outline at all, every room having failed and no stair found, ends the
                // apartment with 0.
                if (listeContoursPieces.Count() < 1)
                    return 0;

                chron.DebutChrono("Somme booleenne des surfaces", nomVue[0]);
                GestionnaireStreamWriter.EcritStreamWriter(string.Format("\r\n\t\t\t {0} pièces à traiter.", listeContoursPieces.Count()));
                MesDonnees.nbPieces = listeContoursPieces.Count();
                MesDonnees.casConsidere = 1;
                try
                {
                    contour = SommeContours(listeContoursPieces, true);
                }
                catch (Exception ex)
                {
                    _messageDebug += "\r\n     Problème lors de la somme booléenne des surfaces pour la pièce n°" + MesDonnees.pieceEnCours;
                    _messageDebug += "\r\n     Exception : " + ex.Message + " à " + ex.Source + "\r\n";
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                }

                // SommeContours gives null when no usable outline remains.
                if (contour == null)
                {
                    return 0;
                }
                chron.FinChrono(ref _messageDebug);

                chron.DebutChrono("Simplification du contour", nomVue[0]);

                // Order matters: Douglas-Peucker first drops near-collinear vertices, the crossing
                // pass cuts loops, TraiteGaines closes recesses against the rooms, then both
                // passes run again on the changed outline. If any step throws, contour keeps the
                // value of the last step that finished and the level goes on.
                try
                {
                    contour.SimplificationDouglasPeucker(MesDonnees.toleranceDouglasPeucker);

                    contour = SimplifiePolygonesCroises(contour);

                    contour = TraiteGaines(contour, true);

                    contour.SimplificationDouglasPeucker(MesDonnees.toleranceDouglasPeucker);

                    contour = SimplifiePolygonesCroises(contour, true);
                    _messageDebug += string.Format("\r\n\t\t\t Polygone après SupprimeGaines ayant {0} et une surface de {1}",contour.Count(), UnitUtils.ConvertFromInternalUnits(contour.aire, DisplayUnitType.DUT_SQUARE_METERS));
                }
                catch (Exception ex)
                {
                    _messageDebug += "\r\n\t\t\t Problème lors de la suppression des gaines. \r\n";
                    _messageDebug += "\r\n\t\t\t Exception : " + ex.Message + " à " + ex.Source + "\r\n";
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                }

                chron.FinChrono(ref _messageDebug);

                chron.DebutChrono("Rotation du contour", nomVue[0]);

                try
                {
                    // Both angles are read in radians and the plan is turned by their difference
                    // so that it matches the main view. Example: main view at 0.5 rad and plan at
                    // 0.2 rad give a turn of -(0.5 - 0.2) = -0.3 rad. A failure here leaves the
                    // view unturned and the level goes on.
                    UTILS_modele_PDV.getRotationfromView(GLOBAL.docSource, RecuperateurPresentation.vPrincipale, RecuperateurPresentation.vs.UpDirection, out double angleVPrincipale);
                    UTILS_modele_PDV.getRotationfromView(GLOBAL.docSource, _vue, RecuperateurPresentation.vs.UpDirection, out double angleVPlan);
                    _messageDebug += string.Format("\r\n\t\t\t Rotation de la vue initiale déterminée : {0}", angleVPrincipale * 180d / Math.PI);
                    UTILS_polygones.TourneVue(_uidoc, _vue.Id, (-(angleVPrincipale - angleVPlan)), false);
                    _messageDebug += "\r\n\t\t\t Vue tournée !!";

                }
                catch (Exception ex)
                {
                    _messageDebug += "\r\n     Problème lors de la rotation de la vue en plan. \r\n";
                    _messageDebug += "\r\n     Exception : " + ex.Message + " à " + ex.Source + "\r\n";
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                }


                chron.FinChrono(ref _messageDebug);
               chron.DebutChrono("Application du contour", nomVue[0]);
                CurveLoop cl;
                try
                {

                    // Until here the outline is in the coordinates of _documentLie; the transform
                    // moves it into the host and is the identity for the host. Failure to apply
                    // the crop ends the apartment with 0.
                    cl = contour.ConvertitCurveLoop();
                    cl.Transform(_tfDocumentLie);
                    ApplicationCropContour(appartement, _vue, cl, true);
                    _messageDebug += "\r\n\t\t\t Application du contour réussie";
                }
                catch (Exception ex)
                {
                    _messageDebug += "\r\n     Problème lors de l'application du contour";
                    _messageDebug += "\r\n     Exception : " + ex.Message + " à " + ex.Source + "\r\n";
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                    return 0;
                }

                chron.FinChrono(ref _messageDebug);
                // Tags and dimensions are optional and their failures are only logged.
                if (DATA_Interface.etiquette_vues_active)
                {
                    chron.DebutChrono("Etiquettes de pièces", nomVue[0]);
                    try
                    {
                        UTILS_annotations.etiquetteVue(_documentLie, _vue, lvlId, RecuperateurPresentation.bicEspaces, UTILS.RecuperateurPresentation.rTagType, RecuperateurPresentation.sTagType, appartement);
                    }
                    catch (Exception ex)
                    {
                        _messageDebug += "\r\n     Problème lors de la pose des étiquettes.";
                        _messageDebug += "\r\n     Exception : " + ex.Message + " à " + ex.Source + "\r\n";
                        GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                    }
                    chron.FinChrono(ref _messageDebug);
                }

                if(DATA_Interface.cote_vues_active)
                {
                    chron.DebutChrono("Cotation des pièces", nomVue[0]);
                    try
                    {
                        // The dimension step gets the link instance, or null when the host is
                        // processed (id -1), together with the outline still in the processed
                        // document's coordinates.
                        RevitLinkInstance documentLie = _idRLI.IntegerValue == -1 ? null : _documentHote.GetElement(_idRLI) as RevitLinkInstance;
                        Cotateur.coteTaVue(documentLie, _vue, lvlId, appartement, contour);
                    }
                    catch (Exception ex)
                    {
                        _messageDebug += "\r\n     Problème lors de la cotation automatique des vues";
                        _messageDebug += "\r\n     Exception : " + ex.Message + " à " + ex.Source + "\r\n";
                        GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                    }
                    chron.FinChrono(ref _messageDebug);

                  

                }
                // Records the finished plan by view name, host file name and unique id; cpt then
                // counts this level as done.
                RalneFen_Environnement.GLOBALDATA.SI.decomptePlan(_vue.Name, Path.GetFileName(GLOBAL.docSource.PathName), _vue.UniqueId);
                cpt++;
            }


            return cpt;
        }

        /// <summary>
        /// Gives the outline of a room pushed outward by its bounding elements: the largest inner
        /// boundary loop from ContourInterieurPiece, then moved by ContourExterieurPiece. Returns
        /// null when the id is not a SpatialElement in _documentLie.
        /// </summary>
        internal Boucle ContourPiece(ElementId idPiece, bool afficheMessage = false)
        {
            string messageLog = "\r\n\t **** Vérification ContourPiece ****";

            if (!(_documentLie.GetElement(idPiece) is SpatialElement))
                return null;

            messageLog += "\r\n\t\t ** Région recherche du contour intérieur **";
            if (afficheMessage)
                GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);

            Boucle contourInterieurBoucle;
            IList<BoundarySegment> contourInterieur;
            contourInterieurBoucle = ContourInterieurPiece(idPiece, out contourInterieur);

            messageLog += string.Format("\r\n\t\t ** Région terminée : contour à {0} cotés **", contourInterieurBoucle.Count());

            messageLog += "\r\n\r\n\t\t ** Région passage du contour à l'extérieur **";
            if (afficheMessage)
                GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);

            Boucle contourExterieurBoucle = ContourExterieurPiece(contourInterieurBoucle, contourInterieur, afficheMessage);

            if (afficheMessage)
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);


            return contourExterieurBoucle;
        }

        /// <summary>
        /// Returns the boundary loop of the room with the largest area, as a Boucle of segment
        /// start points, and gives that loop's BoundarySegments through contourInterieur. With
        /// casGaines the room is read from the host, where the temporary rooms for recesses and
        /// stairs are placed; otherwise from _documentLie. Returns null when no loop has an area
        /// above 0.
        /// </summary>
        internal Boucle ContourInterieurPiece(ElementId idPiece, out IList<BoundarySegment> contourInterieur, bool casGaines = false)
        {
            SpatialElement piece = (casGaines) ? (_documentHote.GetElement(idPiece) as SpatialElement) : (_documentLie.GetElement(idPiece) as SpatialElement);
            Boucle maBoucle = null;

            IList<IList<BoundarySegment>> boundarySegments;
            SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
            boundarySegments = piece.GetBoundarySegments(spatialElementBoundaryOptions);
            contourInterieur = new List<BoundarySegment>();
            double aireAComparer = 0;

            foreach (IList<BoundarySegment> bs in boundarySegments)
            {
                Boucle contour = new Boucle(new List<Coordonnee>());
                Curve prev = null;
                foreach (BoundarySegment s in bs)
                {
                    Curve c = s.GetCurve();
                    // A gap between the end of the previous curve and the start of this one adds
                    // the previous end as a vertex. Example: one curve ends at (5, 0) and the next
                    // starts at (5, 0.2), with tolerance below 0.2: both (5, 0) and (5, 0.2)
                    // become vertices.
                    if (contour.Count() > 0)
                    {
                        if (c.GetEndPoint(0).DistanceTo(prev.GetEndPoint(1)) > MesDonnees.tolerance)
                        {
                            contour.listeSommets.Add(new Coordonnee(prev.GetEndPoint(1)));
                        }
                    }
                    contour.listeSommets.Add(new Coordonnee(c.GetEndPoint(0)));

                    prev = c;
                }
                // Loops are compared by area, so smaller loops of the same room are dropped.
                if (contour.aire > aireAComparer)
                {
                    contourInterieur = bs;
                    aireAComparer = contour.aire;
                    maBoucle = contour;
                }
            }
            return maBoucle;
        }

        /// <summary>
        /// Pushes each boundary segment outward with DecaleCourbe and then joins neighbours: if two
        /// consecutive segments meet near their ends, both are cut or extended to that point,
        /// otherwise a linking segment is inserted between them. The start points of the joined
        /// segments then go through SimplifiePolygonesCroises.
        /// </summary>
        internal Boucle ContourExterieurPiece(Boucle contour, IList<BoundarySegment> contourInterieur, bool afficheMessages = false)
        {
            string messageLog = "\r\n\t\t\t\t Vérification de ContourExterieurPiece";
            messageLog += string.Format(" contour à {0} élémetns et {1} '². contourInterieur à {2} éléments", contour.Count(), contour.aire, contourInterieur.Count());

            //éloigner l'enveloppe extérieure des murs
            messageLog += string.Format("\r\n\t\t\t\t ** Décalage du contour faisant {0}'² ", contour.aire);
            List<Segment2D> segmentsContour = new List<Segment2D>();

            foreach (var bs in contourInterieur)
            {
                segmentsContour.Add(DecaleCourbe(bs, contour, afficheMessages));
            }

            // mesSegments only serves to log the area of the shifted segments.
            Boucle mesSegments = new Boucle(new List<Coordonnee>());
            foreach (Segment2D sss in segmentsContour)
            {
                mesSegments.listeSommets.Add(sss.P0);
                mesSegments.listeSommets.Add(sss.P1);
            }

            messageLog += string.Format("\r\n\t\t\t\t Contour après décalage d'aire {0}'² ", mesSegments.aire);

            messageLog += "\r\n\t\t\t\t ** Traitement des jonctions ";
            for (int i = 0; i < segmentsContour.Count(); i++)
            {
                // The last segment is joined with the first.
                int j = (i == segmentsContour.Count() - 1) ? 0 : (i + 1);
                Segment2D si = segmentsContour[i];
                Segment2D sj = segmentsContour[j];
                Coordonnee pInt = si.Intersection(sj, true);
                // Example: two parallel walls of 20 cm and 10 cm shift their segments by different
                // amounts, so they give no meeting point nearby and a 10 cm step segment links
                // si.P1 to sj.P0. Segments that meet at a corner within distanceMaxRallongeContour
                // are trimmed to it instead.
                if (pInt == null || (pInt - si.P1).longueur > MesDonnees.distanceMaxRallongeContour || (pInt - sj.P0).longueur > MesDonnees.distanceMaxRallongeContour)
                {
                    if ((si.P1 - sj.P0).longueur > MesDonnees.tolerance)
                    {
                        // Inserted at j, so the link sits between si and sj in the list.
                        segmentsContour.Insert(j, new Segment2D(si.P1, sj.P0));
                    }
                }
                else
                {
                    if ((segmentsContour[i].P0 - pInt).longueur > MesDonnees.tolerance)
                    {
                        segmentsContour[i] = new Segment2D(segmentsContour[i].P0, pInt);
                    }
                    else
                    {
                        // A segment reduced to almost nothing by the trim is removed. i and j are
                        // stepped back so that the same neighbours are processed again; j stays 0
                        // when it wraps to the first segment, which the removal does not shift.
                        segmentsContour.RemoveAt(i);
                        i--;
                        if (j > 0) j--;
                    }
                    // sj now starts at the meeting point, or is removed when the cut leaves less
                    // than tolerance of it.
                    if ((pInt - segmentsContour[j].P1).longueur > MesDonnees.tolerance)
                    {
                        segmentsContour[j] = new Segment2D(pInt, segmentsContour[j].P1);
                    }
                    else
                    {
                        segmentsContour.RemoveAt(j);
                    }
                }
            }

            messageLog += "\r\n\t\t\t\t ** Région terminée sans erreur **";

            messageLog += "\r\n\t\t\t\t ** Région simplification **";
            Boucle contourSegment = new Boucle(new List<Coordonnee>());
            foreach (Segment2D seg in segmentsContour)
            {
                contourSegment.listeSommets.Add(seg.P0);
            }
            Boucle sortie = SimplifiePolygonesCroises(contourSegment);

            messageLog += "\r\n\t\t\t\t ** Région terminée **";
            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);
            return sortie;
        }

        /// <summary>
        /// Returns the boundary segment moved outward by a thickness chosen from the element that
        /// bounds it: the sum of the chain of layered walls for a wall, 60 cm for a roof, 40 cm for
        /// a room or space separation line, and 0 for any other category. When that element cannot
        /// be found the segment is returned unchanged.
        /// </summary>
        internal Segment2D DecaleCourbe(BoundarySegment bs, Boucle contour, bool afficheMessages = false)
        {
            string messageLog = "\r\n\t\t\t Vérification DécaleCourbe";
            Curve c = bs.GetCurve();
            Coordonnee p0 = new Coordonnee(c.GetEndPoint(0));
            Coordonnee p1 = new Coordonnee(c.GetEndPoint(1));
            Segment2D segmentActuelle = new Segment2D(p0, p1);
            ElementId elementId = bs.ElementId;
            messageLog += string.Format(" pour l'élément {0}", elementId.IntegerValue);
            Element el = _documentLie.GetElement(elementId);
            // A wall of a link gives the link instance as ElementId; the wall itself is then looked
            // up in that link's document.
            RevitLinkInstance lienDelimitant = el as RevitLinkInstance;
            if (el == null || lienDelimitant != null)
            {
                elementId = bs.LinkElementId;
                el = lienDelimitant == null ? _documentLie.GetElement(elementId) : lienDelimitant.GetLinkDocument()?.GetElement(elementId);
                if (el == null)
                {
                    messageLog += "\r\n\t\t\t Element responsable du morceau de contour pas trouvé.";
                    if (afficheMessages)
                        GestionnaireStreamWriter.EcritStreamWriter(messageLog);
                    return segmentActuelle; // Element responsable du segment pas trouvé. Retour du segment inchangé.
                }
            }
            // vecteur orthogonal
            Coordonnee vectOrthog = new Coordonnee(p1.Y - p0.Y, -(p1.X - p0.X));
            // The vector built above, (dy, -dx), is perpendicular to the segment. Example: p0 =
            // (0, 0) and p1 = (4, 0) give (0, -4), normalised here to (0, -1). A point 1 cm from
            // the midpoint along it is tested against the room; if it falls inside, the vector is
            // flipped so that it points away from the room.
            vectOrthog /= vectOrthog.longueur;
            Coordonnee pMid = (p0 + p1) * 0.5;
            if (contour.PointInterieurBoucle(pMid + vectOrthog * UnitUtils.ConvertToInternalUnits(1, DisplayUnitType.DUT_CENTIMETERS)))
            {
                vectOrthog *= -1;
            }
            messageLog += string.Format("\r\n\t\t\t Vecteur orthogonal vers l'extérieur calculé : {0}", vectOrthog);
            // différentes epaisseur en fonction de la catégorie de l'élément identifié - identification plus facile du type du côté du bas
            double epaisseurContour = 0;
            // Built-in category ids are the same in every document, so comparing with the host's
            // categories also works for elements of a link.
            if (el.Category.Id == _documentHote.Settings.Categories[BuiltInCategory.OST_Walls].Id)
            {
                Wall wall = el as Wall;
                messageLog += "\r\n\t\t\t Cas d'un mur";
                List<Tuple<ElementId, Segment2D>> mursTrouves = new List<Tuple<ElementId, Segment2D>>();
                // The first wall counts as visited so that a layered wall never leads back to it.
                List<ElementId> mursParcourus = new List<ElementId> { wall.Id };
                ElementId idMurATraiter = wall.Id;
                int compteur = 0;
                // Stacked walls are chained: each wall found layered against the current one adds
                // its own width. Walls already visited are skipped so that the chain cannot loop
                // back on itself. The loop ends when no new layered wall overlaps this segment by
                // more than the tolerance. A wall of a link is read in its own document, and its
                // layered walls are only searched in the document being processed.
                while (true)
                {
                    // wall.Document is the link document when the bounding wall belongs to a link,
                    // so the width is read there.
                    Wall wallATraite = wall.Document.GetElement(idMurATraiter) as Wall;
                    epaisseurContour += wallATraite.WallType.Width;
                    messageLog += string.Format(" - ajout de l'épaisseur d'un mur {0}cm", UnitUtils.ConvertFromInternalUnits(wallATraite.WallType.Width, DisplayUnitType.DUT_CENTIMETERS));
                    if (afficheMessages)
                        GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);
                    // RechercheMursFeuilletes looks walls up in _documentLie, so the chain stops
                    // for a wall of another document; it also stops when that search gives false.
                    if (wall.Document.PathName != _documentLie.PathName || !RechercheMursFeuilletes(idMurATraiter, out mursTrouves))
                        break;

                    messageLog += "\r\n\t\t\t\t Recherche de murs feuilletés en cours";
                    int indice = -1;
                    int j = -1;
                    // Among unvisited walls whose overlap with this segment is at least tolerance,
                    // the last one in mursTrouves is taken, since indice is overwritten on each
                    // match. The overlap comes from projecting the found wall's ends onto this
                    // segment and back onto the found wall.
                    foreach (var vA in mursTrouves)
                    {
                        j++;
                        if (!mursParcourus.Contains(vA.Item1))
                        {
                            Coordonnee pProjAmont0 = vA.Item2.P0;
                            Coordonnee pProjVrai0 = vA.Item2.Projection(segmentActuelle.Projection(pProjAmont0));
                            Coordonnee pProjAmont1 = vA.Item2.P1;
                            Coordonnee pProjVrai1 = vA.Item2.Projection(segmentActuelle.Projection(pProjAmont1));
                           
                            if ((pProjVrai0 - pProjVrai1).longueur >= MesDonnees.tolerance)
                            {
                                indice = j;
                            }

                        }
                    }
                    if (indice == -1)
                    {
                        // aucun nouveau mur dans la liste mursTrouves : sortie.
                        break;
                    }
                    else
                    {
                        idMurATraiter = mursTrouves[indice].Item1;
                        mursParcourus.Add(mursTrouves[indice].Item1);
                        messageLog += string.Format(" - mur feuilleté trouvé : {0}", idMurATraiter);
                        compteur++;
                    }
                }
            }
            else if (el.Category.Id == _documentHote.Settings.Categories[BuiltInCategory.OST_Roofs].Id)
            {
                // cas du toit : 60 cm
                epaisseurContour = UnitUtils.ConvertToInternalUnits(60, DisplayUnitType.DUT_CENTIMETERS);
                messageLog += "\r\n\t\t\t Cas d'une toiture";
            }
            else if (el.Category.Id == _documentHote.Settings.Categories[BuiltInCategory.OST_RoomSeparationLines].Id || el.Category.Id == _documentHote.Settings.Categories[BuiltInCategory.OST_MEPSpaceSeparationLines].Id)
            {
                // cas des lignes de séparation des pièces
                epaisseurContour = UnitUtils.ConvertToInternalUnits(40, DisplayUnitType.DUT_CENTIMETERS);
                messageLog += "\r\n\t\t\t Cas d'un séparateur pièce / espace";
            }
            else
            {
                epaisseurContour = 0;
            }
            messageLog += string.Format("\r\n\t\t\t Offset calculé = {0}cm", UnitUtils.ConvertFromInternalUnits(epaisseurContour, DisplayUnitType.DUT_CENTIMETERS));
            // Both ends move by the same distance. Example: a single 20 cm wall moves the segment
            // 20 cm away from the room, about 0.656 internal feet.
            Coordonnee newP0 = p0 + vectOrthog * epaisseurContour;
            Coordonnee newP1 = p1 + vectOrthog * epaisseurContour;
            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);
            return new Segment2D(newP0, newP1);
        }

        /// <summary>
        /// Finds walls layered against idMur: parallel to it, with location lines exactly half the
        /// sum of both widths apart, and overlapping it along its length. Each hit is returned with
        /// its overlap, as a segment on the found wall's location line. Returns false only when
        /// idMur's location is not a straight line or, in a link, when its level cannot be read; an
        /// empty result still returns true.
        /// </summary>
        internal bool RechercheMursFeuilletes(ElementId idMur, out List<Tuple<ElementId, Segment2D>> sortie, bool afficheMessages = false)
        {
            string messageLog = "\r\n\t\t\t\t **--** Vérification de RechercheMursFeuilletes **--**";
            messageLog += "\r\n\t\t\t\t\t *-* Initialisation";
            sortie = new List<Tuple<ElementId, Segment2D>>();
            Wall wall = _documentLie.GetElement(idMur) as Wall;
            double epaisseurMur = wall.WallType.Width;
            Line lMur = (wall.Location as LocationCurve).Curve as Line;
            if (lMur == null)
            {
                return false;
            }

            Segment2D sMur = new Segment2D(lMur);
            messageLog += "\r\n\t\t\t\t\t LocLine récupérée";
            // The angle is reduced modulo π so that opposite directions match. Example: a wall
            // drawn towards -X gives π, reduced to 0, the same as a wall drawn towards +X.
            double angleRotation = lMur.Direction.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ);
            angleRotation %= Math.PI;
            if (angleRotation < 0) 
                angleRotation += Math.PI;

            messageLog += "\r\n\t\t\t\t\t Direction du mur récupérée";
            IEnumerable<Element> collecteurMurs = null;
            double zMin = 0; double zMax = 0;

            // In the host the search covers walls seen in _vue. In a link it covers all walls,
            // later limited to those whose height span meets the band from the wall's level up to
            // 150 cm above it.
            if (_documentLie.PathName == _documentHote.PathName)
            {
                collecteurMurs = new FilteredElementCollector(_documentLie, _vue.Id).OfCategory(BuiltInCategory.OST_Walls);
            }
            else
            {
                collecteurMurs = new FilteredElementCollector(_documentLie).OfCategory(BuiltInCategory.OST_Walls);
                Level lvlMur = _documentLie.GetElement(wall.LevelId) as Level;
                if (lvlMur == null)
                {
                    return false;
                }

                zMin = lvlMur.Elevation;
                zMax = zMin + UnitUtils.ConvertToInternalUnits(150, DisplayUnitType.DUT_CENTIMETERS);
                messageLog += string.Format("\r\n\t\t\t\t\t Elevations min ({0}) et max ({1}) calculées.", UnitUtils.ConvertFromInternalUnits(zMin, DisplayUnitType.DUT_METERS), UnitUtils.ConvertFromInternalUnits(zMax, DisplayUnitType.DUT_METERS));
            }
            messageLog += "\r\n\t\t\t\t\t *-* Filtration des murs *-*";



            List<ElementId> mursFiltres = new List<ElementId>();
            foreach (Element e in collecteurMurs)
            {
                messageLog += string.Format(" {0}", e.Id.IntegerValue);
                if (e.Id == idMur)
                {
                    continue;
                }

                Wall wallEtape = e as Wall;
                if (wallEtape == null)
                {
                    continue;
                }

                Line lMurEtape = (wallEtape.Location as LocationCurve).Curve as Line;
                if (lMurEtape == null)
                {
                    continue;
                }

                double angleRotationEtape = lMurEtape.Direction.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ);
                angleRotationEtape %= Math.PI;
                if (angleRotationEtape < 0) angleRotationEtape += Math.PI;
                // parrallelisme is true when the angles differ by more than angleTolerance.
                // Example with a tolerance of 0.01: angles 3.14 and 0.001 differ by about 3.14,
                // but π - 3.14 is below 0.01 and so is 0.001, so orthogonaliteHaut holds and the
                // wall is kept.
                bool parrallelisme = Math.Abs(angleRotationEtape - angleRotation) > MesDonnees.angleTolerance;
                bool orthogonaliteBas = (Math.PI - angleRotationEtape) < MesDonnees.angleTolerance && angleRotation < MesDonnees.angleTolerance;
                bool orthogonaliteHaut = (Math.PI - angleRotation) < MesDonnees.angleTolerance && angleRotationEtape < MesDonnees.angleTolerance;

                // Non-parallel walls are skipped; angles on either side of the 0/π wrap are parallel.
                if (parrallelisme && !orthogonaliteBas && !orthogonaliteHaut)
                {
                    continue;
                }

                if (_documentHote.PathName != _documentLie.PathName)
                {
                    Level levelMur = _documentLie.GetElement(wallEtape.LevelId) as Level;
                    if (levelMur == null)
                    {
                        continue;
                    }

                    double zMurMin = levelMur.Elevation;
                    if (Math.Abs(e.Id.IntegerValue - 1192192) < 1)
                    {
                        messageLog += string.Format("\r\n\t\t\t\t\t Mur {0} elevBasse {1}", e.Id, zMurMin);
                    }

                    // A wall whose level is above the band is dropped.
                    if (zMurMin > zMax)
                    {
                        continue;
                    }

                    GeometryElement geometry = wallEtape.get_Geometry(new Options());
                    // The top of the wall is its highest upward-facing solid face, taken at the
                    // face's UV origin. A wall with no such face keeps this start value and is
                    // dropped as lying below the band.
                    double zMurMax = -1000000000000;

                    foreach (GeometryObject geomObj in geometry)
                    {
                        Solid geomSolid = geomObj as Solid;
                        if (geomSolid == null)
                        {
                            continue;
                        }

                        foreach (Face geomFace in geomSolid.Faces)
                        {
                            if (geomFace.ComputeNormal(new UV()).DotProduct(XYZ.BasisZ) < MesDonnees.tolerance)
                            {
                                continue;
                            }

                            double zFace = geomFace.Evaluate(new UV()).Z;
                            if (zFace > zMurMax)
                            {
                                zMurMax = zFace;
                            }
                        }
                    }

                    if (zMurMax < zMin)
                    {
                        continue;
                    }
                }
                mursFiltres.Add(e.Id);
            }

            messageLog += string.Format("\r\n\t\t\t\t\t Résultat de la filtration : {0} murs ; murs filtrés : ", mursFiltres.Count());
            foreach (ElementId vg in mursFiltres)
            {
                messageLog += string.Format("{0} ", vg.IntegerValue);
            }


            messageLog += "\r\n\t\t\t\t\t *-* Calcul des distances et murs en face *-*";
            foreach (ElementId ie in mursFiltres)
            {
                Wall wallEtape = _documentLie.GetElement(ie) as Wall;
                double epaisseurMurEtape = wallEtape.WallType.Width;
                // Two walls whose faces touch have location lines half of both widths apart.
                // Example: a 20 cm and a 10 cm wall give 15 cm. Only the found wall's start point
                // is tested against that distance.
                double distanceLocLine = (epaisseurMur + epaisseurMurEtape) * 0.5;
                Segment2D sMurEtape = new Segment2D(((wallEtape.Location as LocationCurve).Curve as Line));
                Coordonnee p0 = sMurEtape.P0;
                if (Math.Abs((sMur.Projection(p0, true) - p0).longueur - distanceLocLine) > MesDonnees.tolerance)
                {
                    continue;
                }

                Coordonnee p1 = sMurEtape.P1;
                // The found wall's ends are projected onto idMur's line and back onto the found
                // wall; if both land on the same point there is no overlap.
                Coordonnee projUnBas = sMurEtape.Projection(sMur.Projection(p0));
                Coordonnee projUnHaut = sMurEtape.Projection(sMur.Projection(p1));
                if ((projUnBas - projUnHaut).longueur < MesDonnees.tolerance)
                {
                    continue;
                }

                sortie.Add(new Tuple<ElementId, Segment2D>(ie, new Segment2D(projUnBas, projUnHaut)));
            }
            messageLog += "\r\n\t\t\t\t\t Associations réalisées : ";
            foreach (Tuple<ElementId, Segment2D> tu in sortie)
            {
                messageLog += string.Format("{0} - {1} **--** ", tu.Item1.IntegerValue, tu.Item2);
            }

            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);
            return true;
        }

        /// <summary>
        /// Removes self-crossings from a closed outline. Sides that cross, other than at the shared
        /// corner of neighbours, are recorded with their crossing point, and collinear sides that
        /// overlap are recorded too. Each crossing then splits the sides into two loops and only
        /// the loop with the larger area is kept. The result goes through Douglas-Peucker.
        /// </summary>
        internal Boucle SimplifiePolygonesCroises(Boucle contourSegments, bool afficheMessage = false)
        {
            string messageLog = string.Format("\r\n\t\t ** Vérification de SimplifiePolygonesCroises pour le contour ayant {0} sommets", contourSegments.Count());
            messageLog += "\r\n\t\t\t Détection des croisements.";


            List<Tuple<int, int, Coordonnee>> listeCroisements = new List<Tuple<int, int, Coordonnee>>();
            for (int i = 0; i < contourSegments.Count() - 1; i++)
            {
                Segment2D s0 = contourSegments.Cote(i);
                for (int j = i + 1; j < contourSegments.Count(); j++)
                {
                    Segment2D s1 = contourSegments.Cote(j);
                    Coordonnee pi = s0.Intersection(s1, false);
                    if (pi != null)
                    {
                        messageLog += string.Format("\r\n\t\t\t\t Intersection non nulle pour i={0} et j={1}", i, j);
                        // With unit directions, a dot product near 1 or -1 means the sides are
                        // parallel.
                        if (s0.Direction.ProduitScalaire(s1.Direction) > 1 - MesDonnees.tolerance || s0.Direction.ProduitScalaire(s1.Direction) < -1 + MesDonnees.tolerance)
                        {
                            // Il y a une éventuelle intersection sur un segment.
                            // IL faut donc détruire le segment de s1 compris dans s0 si il existe.
                            messageLog += " - cas segments parallèles";
                            // s0's ends are projected onto s1 and back onto s0. A crossing is
                            // recorded, at the image of s0.P1, only when s0.P0's projection onto
                            // s1 already lies on s0, which makes the sides collinear, and the
                            // overlap is longer than tolerance.
                            Coordonnee pProjAmont0 = s0.Projection(s1.Projection(s0.P0));
                            Coordonnee pProjAmont1 = s0.Projection(s1.Projection(s0.P1));
                            if ((pProjAmont0 - pProjAmont1).longueur > MesDonnees.tolerance)
                            {
                                if ((pProjAmont0-s1.Projection(s0.P0)).longueur<MesDonnees.tolerance)
                                {
                                    listeCroisements.Add(new Tuple<int, int, Coordonnee>(i, j, pProjAmont1));
                                    messageLog += string.Format(", tuple ajouté {0},  {1}, {2}", i, j, pProjAmont1);
                                }
                                
                            }
                        }
                        else
                        {
                            // On vérifie que l'intersection ne concerne pas un coin entre segments voisins. si c'est le cas, on passe.
                            if (j == i + 1)
                            {
                                // Neighbouring sides meeting at their shared corner are no
                                // crossing; the same holds for the last and first sides meeting at
                                // s0.P0.
                                if ((pi - s0.P1).longueur < MesDonnees.tolerance)
                                {
                                    continue;
                                }
                            }
                            if (i == 0)
                            {
                                if (j == contourSegments.Count() - 1)
                                {
                                    if ((pi - s0.P0).longueur < MesDonnees.tolerance)
                                    {
                                        continue;
                                    }
                                }
                            }
                            // si ce n'est pas le cas, on ajoute notre intersection à la liste des croisements.
                            listeCroisements.Add(new Tuple<int, int, Coordonnee>(i, j, pi));
                            messageLog += string.Format(" - cas segments sécants, tuple ajouté {0},  {1}, {2}", i, j, pi);
                        }
                    }
                }
            }
            messageLog += "\r\n\t\t\t Croisements détectés : ";
            foreach (Tuple<int, int, Coordonnee> si in listeCroisements)
            {
                messageLog += string.Format("\r\n\t\t\t\t Croisement détecté avec i={0}, j={1}, XYZ={2}", si.Item1, si.Item2, si.Item3);
            }

            if (afficheMessage)
                GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);

            // Sides are kept by their original index so that later crossings can still refer to
            // them; a crossing whose side was dropped by an earlier one is skipped.
            SortedDictionary<int, Segment2D> outSegmentDict = new SortedDictionary<int, Segment2D>();
            for (int i = 0; i < contourSegments.Count(); i++)
            {
                outSegmentDict.Add(i, contourSegments.Cote(i));
            }
            messageLog += "\r\n\t\t\t Traitement des croisements ";
            foreach (Tuple<int, int, Coordonnee> crois in listeCroisements)
            {
                messageLog += string.Format("\r\n\t\t\t\t Traitement du croisement i={0}, j={1}, XYZ={2} ", crois.Item1, crois.Item2, crois.Item3);
                if (!outSegmentDict.Keys.Contains(crois.Item1) || !outSegmentDict.Keys.Contains(crois.Item2))
                {
                    messageLog += " -- croisement passé car un croisement précédent est en interaction avec celui-ci";
                    continue;
                }
                SortedDictionary<int, Segment2D> mesElements = new SortedDictionary<int, Segment2D>();
                SortedDictionary<int, Segment2D> leReste = new SortedDictionary<int, Segment2D>();
                int iCrois = crois.Item1;
                // jCrois is the side after i, wrapping to 0.
                int jCrois = (iCrois == outSegmentDict.Count() - 1) ? 0 : (iCrois + 1);
                if (outSegmentDict.Keys.Contains(jCrois))
                {
                    // A crossing between a side and the next one isolates just those two: they go
                    // to leReste and all other sides to mesElements.
                    if (crois.Item2 == jCrois)
                    {
                        messageLog += " - Cas aller retour sur même segment";
                        foreach (int re in outSegmentDict.Keys)
                        {
                            if (re != iCrois && re != jCrois)
                            {
                                mesElements.Add(re, outSegmentDict[re]);
                            }
                            else
                            {
                                leReste.Add(re, outSegmentDict[re]);
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the outline splits at the crossing point. Example with 6 sides
                        // crossing between sides 1 and 4 at X: mesElements holds sides 0 and 5,
                        // side 1 up to X and side 4 from X; leReste holds side 1 from X, sides 2
                        // and 3, and side 4 up to X. Pieces shorter than tolerance are left out.
                        for (int di = 0; di < outSegmentDict.Keys.Count(); di++)
                        {
                            int re = outSegmentDict.Keys.ElementAt(di);
                            if (re < crois.Item1 || re > crois.Item2)
                            {
                                // segments extérieurs à l'intersection
                                mesElements.Add(re, outSegmentDict[re]);
                            }
                            else if (re == crois.Item1)
                            {
                                // segment initial de l'intersection
                                if ((outSegmentDict[re].P0 - crois.Item3).longueur > MesDonnees.tolerance)
                                {
                                    mesElements.Add(re, new Segment2D(outSegmentDict[re].P0, crois.Item3));
                                }
                                if ((outSegmentDict[re].P1 - crois.Item3).longueur > MesDonnees.tolerance)
                                {
                                    leReste.Add(re, new Segment2D(crois.Item3, outSegmentDict[re].P1));
                                }
                            }
                            else if (re == crois.Item2)
                            {
                                // segment final de l'intersection
                                if ((outSegmentDict[re].P0 - crois.Item3).longueur > MesDonnees.tolerance)
                                {
                                    leReste.Add(re, new Segment2D(outSegmentDict[re].P0, crois.Item3));
                                }
                                if ((outSegmentDict[re].P1 - crois.Item3).longueur > MesDonnees.tolerance)
                                {
                                    mesElements.Add(re, new Segment2D(crois.Item3, outSegmentDict[re].P1));
                                }
                            }
                            else
                            {
                                // segments internes au croisement
                                leReste.Add(re, outSegmentDict[re]);
                            }
                        }
                    }
                    messageLog += string.Format("\r\n\t\t\t\t Boucles construites, b1 a {0} segments et b2 {1} ", mesElements.Count, leReste.Count());
                    List<Coordonnee> map = new List<Coordonnee>();
                    foreach (Segment2D sq in mesElements.Values)
                    {
                        map.Add(sq.P0);
                    }
                    List<Coordonnee> lep = new List<Coordonnee>();
                    foreach (Segment2D sq in leReste.Values)
                    {
                        lep.Add(sq.P0);
                    }
                    Boucle mesElementsB = new Boucle(map);
                    Boucle lepB = new Boucle(lep);
                    // The loop with the larger area wins; on equal area leReste is kept.
                    if (mesElementsB.aire > lepB.aire)
                    {
                        outSegmentDict = mesElements;
                    }
                    else
                    {
                        outSegmentDict = leReste;
                    }
                }
            }

            messageLog += string.Format("\r\n\t\t ** Région finalisation, le contour a {0} segments **", outSegmentDict.Count());
            List<Coordonnee> vertex = new List<Coordonnee>();
            foreach (Segment2D sq in outSegmentDict.Values)
            {
                vertex.Add(sq.P0);
            }
            Boucle outCoordList = new Boucle(vertex);
            outCoordList.SimplificationDouglasPeucker(MesDonnees.toleranceDouglasPeucker);
            messageLog += string.Format("\r\n\t\t ** Région terminée, contour simplifié à {0} segments **", outCoordList.Count());
            if (afficheMessage)
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);
            return outCoordList;
        }

        /// <summary>
        /// Merges room outlines into one by NetTopologySuite unions and returns the outer ring.
        /// Null outlines and those below tolerance in area are first removed from the caller's
        /// dictionary. The first remaining polygon seeds the union; each other one is added only if
        /// it intersects it and the union stays a single Polygon larger than before. Rooms that
        /// fail are retried on later passes, up to 4 passes. If only the seed merged and it covers
        /// less than a third of the summed area, the run restarts in a rotated order, up to 4
        /// times.
        /// </summary>
        internal Boucle SommeContours(Dictionary<ElementId, Boucle> listeContours, bool afficheMessages = false)
        {



            string messageLog = "\r\n\t\t\t ** Vérification de SommeContours";
            List<ElementId> listElement = listeContours.Keys.ToList();
            int nbAppel = 0;
            double surfOrigine = 0;

            List<ElementId> contourAsuppr = new List<ElementId>();
            for (int i = 0; i < listeContours.Count(); i++)
            {
                if (listeContours.Values.ElementAt(i) == null || listeContours.Values.ElementAt(i).aire < MesDonnees.tolerance)
                {
                    contourAsuppr.Add(listeContours.Keys.ElementAt(i));
                }
            }
            foreach (ElementId rem in contourAsuppr)
            {
                listeContours.Remove(rem);
                listElement.Remove(rem);
            }


            foreach (ElementId e in listeContours.Keys)
            {
                surfOrigine += listeContours[e].aire;
            }

            Polygon unionPoly = null;
            while (true)
            {
                int compteur = 0;
                int cptEchec = 0;
                unionPoly = null;
                double airePolyMax = 0;
                int cptTraite = 0;
                int cptARestant = listElement.Count();
                while (listElement.Count() > 0 && compteur < 4)
                {

                    // cptEchec points at the next room to try and compteur counts passes. Example
                    // with rooms A, B, C, D, where B touches only C: A seeds, B fails (cptEchec
                    // 1), C merges and is removed so cptEchec 1 now points at D, D merges and the
                    // list [B] ends the pass (cptEchec 0, compteur 1), then B merges.
                    ElementId id = listElement.ElementAt(cptEchec);
                    Boucle contourPiece = listeContours[id];
                    messageLog += string.Format("\r\n\t\t\t\t Compteur = {0} - traitement de la pièce d'Id {1} et de surface {2}", cptEchec, id, UnitUtils.ConvertFromInternalUnits(contourPiece.aire, DisplayUnitType.DUT_SQUARE_METERS));

                    // NTS rings must be closed, so the first point is repeated at the end; a room
                    // outline with fewer than 3 vertices gives a ring too short for NTS, which
                    // then throws.
                    Point[] listPoint = new Point[contourPiece.Count() + 1];

                    for (int i = 0; i < contourPiece.Count(); i++)
                    {
                        listPoint[i] = contourPiece.listeSommets[i].ConvertitGeo();
                    }
                    listPoint[contourPiece.Count()] = listPoint[0];

                    Polygon poly = new Polygon(new LinearRing(listPoint));
                    if (unionPoly == null)
                    {
                        unionPoly = poly;
                        // airePolyMax tracks the union's area; every later merge must increase it.
                        airePolyMax = poly.Area;
                        listElement.Remove(id);
                        messageLog += string.Format(" - première pièce, traitée - polygone union d'aire {0}", UnitUtils.ConvertFromInternalUnits(airePolyMax, DisplayUnitType.DUT_SQUARE_METERS));
                        cptTraite++;
                        cptARestant--;
                    }
                    else
                    {
                        if (unionPoly.Intersects(poly))
                        {
                            // A union that comes out as anything other than a single Polygon, such
                            // as a MultiPolygon, is rejected like one that does not grow.
                            Polygon unionPolyTemp = unionPoly.Union(poly) as Polygon;
                            if (unionPolyTemp != null && unionPolyTemp.Area > airePolyMax)
                            {

                                unionPoly = unionPolyTemp;
                                airePolyMax = unionPolyTemp.Area;
                                listElement.Remove(id);
                                if (cptEchec == listElement.Count())
                                {
                                    cptEchec = 0;
                                    compteur++;
                                }
                                messageLog += string.Format(" - traitée - polygone union d'aire {0}", UnitUtils.ConvertFromInternalUnits(airePolyMax, DisplayUnitType.DUT_SQUARE_METERS));
                                cptTraite++;
                                cptARestant--;
                            }
                            else
                            {
                                messageLog += string.Format(" - NON traitée car aire du polygoneUnion inférieure à l'aire du premier polygone ({0})", UnitUtils.ConvertFromInternalUnits(airePolyMax, DisplayUnitType.DUT_SQUARE_METERS));
                                if (cptEchec == listElement.Count()-1)
                                {
                                    cptEchec = 0;
                                    compteur++;
                                }
                                else
                                {
                                    cptEchec++;
                                }
                            }
                        }
                        else
                        {
                            messageLog += " - NON traitée car polygones disjoints";
                            if (cptEchec == listElement.Count() - 1)
                            {
                                cptEchec = 0;
                                compteur++;
                            }
                            else
                            {
                                cptEchec++;
                            }
                        }
                        if (afficheMessages)
                            GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);
                    }
                }
                messageLog = string.Format("\r\n\t\t\t\t Fin de sommation. {0} pièces traitées, {1} pièces restant à traiter", cptTraite, cptARestant);
                int iEstLePluscon = 4;
                // Restart when only the seed merged and it is under a third of the summed room
                // areas. The shift is (count % 4) times nbAppel: with 7 rooms the list is rotated
                // by 3 on the first restart and by 6 on the second.
                if (airePolyMax < surfOrigine / 3 && cptTraite == 1 && nbAppel < iEstLePluscon)
                {
                    // cas d'une mauvaise analyse au run 0 du à un croisement
                    nbAppel++;
                    messageLog += string.Format("\r\n\t\t\t Cas d'un redémarrage, nbDemarrages = {0}", nbAppel);
                    listElement = listeContours.Keys.ToList();
                    int decalage = listElement.Count() % iEstLePluscon * nbAppel;
                    messageLog += string.Format(" et nbDecalage = {0}", decalage);

                    for (int jx = 0; jx < decalage; jx++)
                    {
                        ElementId idS = listElement[0];
                        listElement.Remove(idS);
                        listElement.Add(idS);
                    }
                    messageLog += "\r\n\t\t\t Liste après décalage des éléments : ";
                    foreach (ElementId vg in listElement)
                    {
                        messageLog += string.Format(" {0}", vg.IntegerValue);
                    }

                    if (afficheMessages)
                        GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);


                }
                else
                    break;
            }
            // unionPoly is null only when no outline survived the filtering.
            if (unionPoly == null)
            {
                return null;
            }


            Boucle sortie = new Boucle(new List<Coordonnee>());

            // Only the outer ring is taken: a hole, an area the rooms enclose, is no part of the
            // outline. NTS rings repeat the first coordinate at the end, so the resulting Boucle
            // holds that closing point as a vertex too.
            foreach (Point p in unionPoly.ExteriorRing.Coordinates)
            {
                sortie.listeSommets.Add(new Coordonnee(p));
            }

            messageLog += string.Format("\r\n\t\t\t\t Contour avant simplification à {0} côtés, aire {1}", sortie.Count(), UnitUtils.ConvertFromInternalUnits(sortie.aire, DisplayUnitType.DUT_SQUARE_METERS));
            // Visvalingam drops vertices whose triangle is under 0.05 m², about 0.54 square feet
            // in internal units.
            sortie.SimplificationVisvalingam(UnitUtils.ConvertToInternalUnits(0.05, DisplayUnitType.DUT_SQUARE_METERS));
            messageLog += string.Format("\r\n\t\t\t\t Contour APRES simplification à {0} côtés, aire {1}", sortie.Count(), UnitUtils.ConvertFromInternalUnits(sortie.aire, DisplayUnitType.DUT_SQUARE_METERS));
            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);
            return sortie;
        }

        #region TraiteGaines

        /// <summary>
        /// Closes recesses of the merged outline. Each side gets the distance to the nearest
        /// parallel room side facing it within 60 cm, or 0 when there is none; consecutive sides at
        /// 14.5 cm or less form zones. Each zone of two or more sides goes to TraiteGaine, and its
        /// result is kept only if the area grows by more than tolerance and by at most 2 m².
        /// </summary>
        internal Boucle TraiteGaines(Boucle contour, bool afficheMessage = false)
        {
            // limite de rapprochement des murs avant qu'il ne soit considéré comme une gaine
            string messageLog = string.Format("\r\n\t\t\t **** Vérification TraiteGaines pour un contour à {0} éléments et {1}m² ****", contour.Count(), UnitUtils.ConvertFromInternalUnits(contour.aire, DisplayUnitType.DUT_SQUARE_METERS));
            // 60 cm is the farthest a facing room side may be to give a side an offset; 14.5 cm is
            // the largest offset still grouped into a zone.
            double distanceGaineMax = UnitUtils.ConvertToInternalUnits(60, DisplayUnitType.DUT_CENTIMETERS);
            double distanceGaineMax2 = UnitUtils.ConvertToInternalUnits(14.5, DisplayUnitType.DUT_CENTIMETERS);

            //distance max pour considérer les murs à proximité comme des cloisons. Au delà, une gaine existe où ne sont pas vus les appartements adjacents
            List<Boucle> contourPiecesInterieur = new List<Boucle>();

            #region Dictionnaire segment - Offset
            messageLog += "\r\n\t\t\t\t ** Région Construction du dictionnaire d'offset";
            SortedDictionary<int, double> dicSegOffset = new SortedDictionary<int, double>();
            for (int i = 0; i < contour.Count(); i++)
            {
                Segment2D s0 = contour.Cote(i);
                Dictionary<ElementId, double> dicOffsetPtIsole = new Dictionary<ElementId, double>();
                List<ElementId> placeLibre = new List<ElementId>();

                // Rooms are sorted by the distance from their location point to the side, nearest
                // first. Example: distances A 3, B 1, C 2 give [A], then [B, A], then [B, C, A].
                foreach (ElementId g in _listePieces)
                {
                    Coordonnee lc = new Coordonnee((_documentLie.GetElement(g).Location as LocationPoint).Point);
                    double dist = (s0.Projection(lc) - lc).longueur;
                    dicOffsetPtIsole.Add(g, dist);
                    if (placeLibre.Count() < 1)
                    {
                        placeLibre.Add(g);
                        continue;
                    }
                    // Each room goes in once, before the first farther room, or last.
                    bool ajout = false;
                    for (int j = placeLibre.Count(), l = 0; l < j && !ajout; l++)
                    {
                        if (dist < dicOffsetPtIsole[placeLibre[l]])
                        {
                            placeLibre.Insert(l, g);
                            ajout = true;
                        }
                    }
                    if (!ajout)
                    {
                        placeLibre.Add(g);
                    }
                }

                bool recupOffset = false;
                double offset = 0;
                // Rooms are tried nearest first; the first one with a matching side sets the
                // offset and ends the search. Every tried room's inner loop is also kept in
                // contourPiecesInterieur for TraiteGaine.
                for (int j = 0; j < placeLibre.Count(); j++)
                {
                    SpatialElement se = _documentLie.GetElement(placeLibre[j]) as SpatialElement;
                    IList<BoundarySegment> sortie;
                    Boucle maBoucle = ContourInterieurPiece(se.Id, out sortie);
                    contourPiecesInterieur.Add(maBoucle);
                    for (int k = 0; k < maBoucle.Count(); k++)
                    {
                        Segment2D sGaine = maBoucle.Cote(k);
                        // The 2D determinant of the two directions is near 0 only for parallel
                        // sides.
                        if (Math.Abs(s0.Direction.Determinant(sGaine.Direction)) > MesDonnees.tolerance)
                            continue;
                        Coordonnee pMin = sGaine.P0;
                        Coordonnee pMax = sGaine.P1;
                        Coordonnee pProjAmontMin = sGaine.Projection(s0.Projection(pMin));
                        Coordonnee pProjAmontMax = sGaine.Projection(s0.Projection(pMax));
                        if ((pProjAmontMin - pProjAmontMax).longueur < MesDonnees.tolerance)
                            continue;
                        // vDir0 points from the outline side towards the room side. The test point
                        // lies just past the room side in that direction; only if it falls inside
                        // the room does the room face the outline there.
                        Coordonnee vDir0 = pProjAmontMin - s0.Projection(pProjAmontMin);
                        vDir0 /= vDir0.longueur;
                        Coordonnee pMilieu = (pProjAmontMin + pProjAmontMax) * 0.5 + vDir0 * MesDonnees.tolerance * 2.2;
                        if (!maBoucle.PointInterieurBoucle(pMilieu))
                            continue;
                        offset = (s0.Projection(pProjAmontMin) - pProjAmontMin).longueur;
                        if (offset > distanceGaineMax)
                            continue;
                        dicSegOffset.Add(i, offset);
                        recupOffset = true;
                        break; // si le segment correspond déjà à une boucle, mise à part la boucle attribuée!
                    }
                    if (recupOffset)
                    {
                        break;
                    }
                }

                // A side with no matching room gets 0, so it falls into a zone.
                if (!dicSegOffset.Keys.Contains(i))
                {
                    dicSegOffset.Add(i, 0);
                }
            }
            messageLog += "\r\n\t\t\t\t Dictionnaire d'offset construit : ";
            foreach (int a in dicSegOffset.Keys)
            {
                messageLog += string.Format("\r\n\t\t\t\t\t - ({0}, {1})", a, UnitUtils.ConvertFromInternalUnits(dicSegOffset[a], DisplayUnitType.DUT_CENTIMETERS));
            }
            if (afficheMessage)
                GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);
            #endregion

            #region Identification des gaines
            messageLog += "\r\n\t\t\t\t ** Détermination des zones d'offset faible ";
            // Identification des "gaines"
            List<List<int>> listeTotale = new List<List<int>>();
            // listeOffet0 collects the current run of side indices and listeTotale the finished
            // runs, in the sorted order of the sides.
            List<int> listeOffet0 = new List<int>();
            foreach (int ea in dicSegOffset.Keys)
            {
                // Sides with an offset above 14.5 cm break the current run. A run is closed when
                // the side before this one belonged to it. The run still open at the end of the
                // loop is added after it.
                if (dicSegOffset[ea] > distanceGaineMax2)
                {
                    int eAmont = CotationPieces.EtiquettePrecedente(dicSegOffset, ea);
                    if (listeOffet0.Contains(eAmont))
                    {
                        listeTotale.Add(listeOffet0);
                        listeOffet0 = new List<int>();
                    }
                    // changement d'épaisseur. Identifier la liste en cours puis en recréer une.

                    continue;
                }

                listeOffet0.Add(ea);
            }
            if (listeOffet0.Count() > 0)
            {
                listeTotale.Add(listeOffet0);
            }

            // A zone that ends at the last side and one that starts at side 0 are the same run
            // around the loop and are merged, the end part first. Example with 8 sides: [6, 7] and
            // [0, 1] become [6, 7, 0, 1].
            if (listeTotale.Count() > 1)
            {
                if (listeTotale.First().Contains(0) && listeTotale.Last().Contains(contour.Count() - 1))
                {
                    List<int> ihi = listeTotale.Last().Union(listeTotale.First()).ToList();
                    listeTotale.RemoveAt(listeTotale.Count() - 1);
                    listeTotale.RemoveAt(0);
                    listeTotale.Add(ihi);
                }
            }
            List<List<Segment2D>> boucles = new List<List<Segment2D>>();
            messageLog += "\r\n\t\t\t\t Zones de gaine déterminées : ";
            foreach (var wx in listeTotale)
            {
                List<Segment2D> boucleEnCours = new List<Segment2D>();
                foreach (var vw in wx)
                {
                    boucleEnCours.Add(contour.Cote(vw));
                }

                boucles.Add(boucleEnCours);
                messageLog += "\r\n\t\t\t\t\t Zone : ";
                foreach (var vw in wx)
                {
                    messageLog += string.Format(" {0}", vw);
                }
            }

            if (afficheMessage)
                GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);
            #endregion

            #region traitement des Gaines
            // Traitement des 'gaines'
            messageLog += "\r\n\t\t\t\t ** Traitement des zones de gaine.";
            Boucle outPoly = contour;
            for (int i = 0; i < boucles.Count(); i++)
            {
                // A zone of a single side is left as it is.
                if (boucles[i].Count < 2)
                {
                    continue;
                }

                messageLog += "\r\n\t\t\t\t\t ** Traitement de la zone composée des segments ";
                foreach (var oj in boucles[i])
                {
                    messageLog += string.Format(" {0}", oj);
                }

                List<int> coin = new List<int>();
                // Each zone side is matched to the current outline side that is collinear with it
                // and shares the longest overlap. This is done on outPoly rather than on the
                // original indices, because zones accepted earlier have already changed the
                // outline.
                foreach (Segment2D sg in boucles[i])
                {
                    double distMax = 0;
                    int indiceMax = 0;
                    for (int j = 0; j < outPoly.Count(); j++)
                    {
                        Segment2D seg = outPoly.Cote(j);
                        Coordonnee p0Amont = seg.Projection(sg.P0);
                        Coordonnee p0Aval = sg.Projection(p0Amont);
                        Coordonnee p1Amont = seg.Projection(sg.P1);
                        Coordonnee p1Aval = sg.Projection(p1Amont);
                        if ((p0Aval - p0Amont).longueur > MesDonnees.tolerance ||
                            (p1Aval - p1Amont).longueur > MesDonnees.tolerance)
                        {
                            continue;
                        }

                        if ((p0Aval - p1Aval).longueur < MesDonnees.tolerance)
                        {
                            continue;
                        }

                        if ((p0Aval - p1Aval).longueur > distMax)
                        {
                            distMax = (p0Aval - p1Aval).longueur;
                            indiceMax = j;
                        }
                    }
                    if (distMax > 0)
                    {
                        coin.Add(indiceMax);
                    }
                }

                if (afficheMessage)
                    GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);
                Boucle outBclGaines = TraiteGaine(outPoly, coin, contourPiecesInterieur, true);
                messageLog += string.Format("\r\n\t\t\t\t\t Résultat de TraiteGaine : polygone de surface {0}m2 ", UnitUtils.ConvertFromInternalUnits(outBclGaines.aire, DisplayUnitType.DUT_SQUARE_METERS));
                messageLog += string.Format("alors que le polygone initial avait une surface de {0}m2", UnitUtils.ConvertFromInternalUnits(outPoly.aire, DisplayUnitType.DUT_SQUARE_METERS));
                // An outline that did not grow, or grew by more than 2 m², is discarded and
                // outPoly stays as it was.
                if ((outBclGaines.aire - outPoly.aire) < MesDonnees.tolerance)
                {
                    messageLog += "\r\n\t\t\t\t\t ** Zone NON traitée car surface après traitement inférieure à la surface AVANT traitement.";
                    continue;
                }
                else
                {
                    if ((outBclGaines.aire - outPoly.aire) > UnitUtils.ConvertToInternalUnits(2, DisplayUnitType.DUT_SQUARE_METERS))
                    {
                        messageLog += "\r\n\t\t\t\t\t ** Zone NON traitée car surface après traitement supérieure à plus de 2m² à la surface AVANT traitement.";
                        continue;
                    }
                }

                outPoly = outBclGaines;
                outPoly.SimplificationDouglasPeucker(MesDonnees.toleranceDouglasPeucker);
                messageLog += "\r\n\t\t\t\t\t ** Zone traitée ";
                if (afficheMessage)
                    GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);
            }
            messageLog += string.Format("\r\n\t\t\t\t Fin du traitement des gaines, contour faisant à présent {0}m²", UnitUtils.ConvertFromInternalUnits(outPoly.aire, DisplayUnitType.DUT_SQUARE_METERS));
            if (afficheMessage)
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);
            #endregion
            return outPoly;
        }

        /// <summary>
        /// Tries to fill a recess with small areas of the level's plan topology. Circuits with an
        /// area between tolerance and 1 m² whose inside point lies within 2 m of the recess centre
        /// each become a temporary host room to read their boundary. A boundary within 14.5 cm of a
        /// room outline is pushed outward and merged with the current outline; each merge is kept
        /// only if the area does not shrink and grows by at most 4 m². Returns the input outline
        /// when there is no topology or no matching circuit.
        /// </summary>
        internal Boucle TraiteGainePlanCircuit(Boucle contour, List<int> zone, List<Boucle> contourPieces, bool afficheMessage = false)
        {
            string messageLog = "\r\n\t\t\t\t Vérification de TraiteGainePlanCircuit pour la zone :";
            foreach (int zi in zone)
            {
                messageLog += string.Format(" {0}", zi);
            }


            double distanceMaxPlacementPiece = UnitUtils.ConvertToInternalUnits(14.5, DisplayUnitType.DUT_CENTIMETERS);
            double distanceMaxGaine = UnitUtils.ConvertToInternalUnits(200, DisplayUnitType.DUT_CENTIMETERS);

            Boucle contourGaine = new Boucle(new List<Coordonnee>());
            // The recess centre is taken from the zone's vertices plus the vertex after the zone,
            // wrapping to 0.
            foreach (int j in zone)
            {
                contourGaine.listeSommets.Add(contour.listeSommets[j]);
            }

            int ilClc = (zone.Last() == contour.Count() - 1) ? 0 : (zone.Last() + 1);
            contourGaine.listeSommets.Add(contour.listeSommets[ilClc]);
            Coordonnee centreGaine = contourGaine.Centre;
            messageLog += "\r\n\t\t\t\t\t Calcul du centre de gaine avec les points suivants :";
            foreach (Coordonnee si in contourGaine.listeSommets)
            {
                messageLog += string.Format(" {0}", si);
            }
            messageLog += string.Format("\r\n\t\t\t\t\t Centre calculé : {0}", centreGaine);
            Level level_ = (_documentHote.GetElement(_lvlId) as Level);
            PlanTopology planTopology = null;
            // The plan topology of the host level is fetched inside its own committed transaction.
            using (Transaction tTopologie = new Transaction(_documentHote, "Topologie"))
            {
                tTopologie.Start();
                planTopology = _documentHote.get_PlanTopology(level_);
                tTopologie.Commit();
            }
            if (planTopology == null)
                return contour;
            PlanCircuitSet pcs = planTopology.Circuits;
            int i = -1;
            // miniBoucle gets its own list of the outline's vertices, so merges below do not
            // change the list of contour.
            Boucle miniBoucle = new Boucle(new List<Coordonnee>());
            foreach (Coordonnee cx in contour.listeSommets)
            {
                miniBoucle.listeSommets.Add(cx);
            }

            List<PlanCircuit> pcMultiples = new List<PlanCircuit>();
            foreach (PlanCircuit pc in pcs)
            {
                i++;
                messageLog += string.Format("\r\n\t Circuit n°{0}", i);
                if (pc == null)
                {
                    continue;
                }

                messageLog += " non null";
                if (pc.Area < MesDonnees.tolerance)
                {
                    continue;
                }

                messageLog += string.Format(" d'aire {0}", pc.Area);
                if (Math.Abs(pc.Area) > UnitUtils.ConvertToInternalUnits(1, DisplayUnitType.DUT_SQUARE_METERS))
                {
                    continue;
                }

                messageLog += " dont l'aire est de moins d'1m²";
                UV vi;
                try
                {
                    vi = pc.GetPointInside();

                }
                catch
                {
                    messageLog += " - impossible de créer un point intérieur";
                    continue;
                }
                // The circuit's inside point is read as plan X and Y in host coordinates.
                Coordonnee clc = new Coordonnee(vi.U, vi.V);
                double dist = (centreGaine - clc).longueur;
                messageLog += string.Format(" - clc={0} et dist={1}cm", clc, UnitUtils.ConvertFromInternalUnits(dist, DisplayUnitType.DUT_CENTIMETERS));
                if (dist >= distanceMaxGaine)
                {
                    continue;
                }
                pcMultiples.Add(pc);
                messageLog += " - circuit ajouté";
            }
            if (pcMultiples.Count() < 1)
            {
                messageLog += "\r\n\t Pas de circuit trouvé, fin de l'algo type 1";
                if (afficheMessage)
                    GestionnaireStreamWriter.EcritStreamWriter(messageLog);
                return contour;
            }
            foreach (PlanCircuit item in pcMultiples)
            {
                messageLog += "\r\n\t\t\t\t\t Placement de la pièce";
                Boucle contourGainePiece = null;
                IList<BoundarySegment> contourInterieure;

                // The room exists only so that its boundary can be read through
                // ContourInterieurPiece with casGaines, which reads the host; the rollback removes
                // it again.
                using (Transaction tCreationPiece = new Transaction(_documentHote, "Creation Piece"))
                {
                    tCreationPiece.Start();
                    Autodesk.Revit.DB.Architecture.Room r = _documentHote.Create.NewRoom(null, item);

                    contourGainePiece = ContourInterieurPiece(r.Id, out contourInterieure, true);
                    tCreationPiece.RollBack();
                }

                messageLog += string.Format(" - pièce placée d'aire {0}m²", UnitUtils.ConvertFromInternalUnits(contourGainePiece.aire, DisplayUnitType.DUT_SQUARE_METERS));

                double distancePlusFaible = OutilsDivers.DistanceBoucleBoucle(contourPieces, contourGainePiece, out int ind1, out int ind2, out int coteDepart);
                messageLog += string.Format(" - distance contourPieces {0}", UnitUtils.ConvertFromInternalUnits(distancePlusFaible, DisplayUnitType.DUT_CENTIMETERS));
                // Only circuits within 14.5 cm of a room outline are used.
                if (distancePlusFaible <= distanceMaxPlacementPiece)
                {
                    messageLog += " et suffisamment proche d'une des pièces intérieures";
                    contourGainePiece = ContourExterieurPiece(contourGainePiece, contourInterieure);

                    messageLog += string.Format("\r\n\t\t\t\t\t Passage à l'extérieur du contour réalisé avec succès, le contour fait {0}m²", UnitUtils.ConvertFromInternalUnits(contourGainePiece.aire, DisplayUnitType.DUT_SQUARE_METERS));

                    Dictionary<ElementId, Boucle> dico = new Dictionary<ElementId, Boucle>();
                    dico.Add(new ElementId(1), miniBoucle);
                    dico.Add(new ElementId(2), contourGainePiece);
                    messageLog += string.Format("\r\n\t\t\t\t\t Sommation des contours : contour précédent ayant {0} éléments de contour et d'aire {1}m² ", miniBoucle.Count(), UnitUtils.ConvertFromInternalUnits(miniBoucle.aire, DisplayUnitType.DUT_SQUARE_METERS)) +
                        string.Format("et contourGaine ayant {0} éléments de contour et  d'aire {1}m²", contourGainePiece.Count(), UnitUtils.ConvertFromInternalUnits(contourGainePiece.aire, DisplayUnitType.DUT_SQUARE_METERS));
                    // Each accepted merge becomes the base for the next circuit.
                    Boucle newContourSomme = SommeContours(dico);
                    if (newContourSomme.aire < miniBoucle.aire)
                    {
                        messageLog += " - résultat rejeté car d'aire inférieure à l'aire du contour initial";
                        continue;
                    }

                    if (newContourSomme.aire - miniBoucle.aire > UnitUtils.ConvertToInternalUnits(4, DisplayUnitType.DUT_SQUARE_METERS))
                    {
                        messageLog += " - résultat rejeté car d'aire supérieure à plus de 4m² à l'aire du contour initial";
                        continue;
                    }

                    miniBoucle = newContourSomme;
                    messageLog += string.Format(" - résultat conservé d'aire {0}", UnitUtils.ConvertFromInternalUnits(miniBoucle.aire, DisplayUnitType.DUT_SQUARE_METERS));
                }
            }
            if (afficheMessage)
                GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);

            return miniBoucle;
        }

        /// <summary>
        /// Joins the side before a zone and the side after it. When they meet within
        /// distanceMaxRallongeContour of their ends, the vertices of the zone and of the following
        /// side are removed from the highest index down until one is left, and the meeting point is
        /// inserted at that index. Otherwise the first zone index is dropped and the remaining
        /// indices are removed except the lowest. A zone of one side is returned unchanged; zone is
        /// modified in place.
        /// </summary>
        internal Boucle TraiteGaineTrim(Boucle contour, List<int> zone, bool afficheMessages = false)
        {
            string messageLog = "\r\n\t\t\t\t Vérification TraiteGaineTrim";
            messageLog += string.Format("\r\n\t\t\t\t\t Gaine comportant {0} éléments : ", zone.Count());
            foreach (int wx in zone)
            {
                messageLog += string.Format("{0} ", wx);
            }

            if (zone.Count() == 1)
                return contour;
            Boucle outBoucle = new Boucle(contour.listeSommets);
            int leftIndice = (zone.First() == 0) ? contour.Count() - 1 : zone.First() - 1;
            Segment2D sLeftOut = contour.Cote(leftIndice);
            int rightIndice = (zone.Last() == contour.Count() - 1) ? 0 : zone.Last() + 1;
            Segment2D sRightOut = contour.Cote(rightIndice);
            
            Coordonnee pInt = sLeftOut.Intersection(sRightOut, true);
            messageLog += string.Format(" - raccordement des éléments de contour n°{0} et {1}", leftIndice, rightIndice);
            if (pInt!=null && (pInt - sLeftOut.P1).longueur < MesDonnees.distanceMaxRallongeContour && (pInt - sRightOut.P0).longueur < MesDonnees.distanceMaxRallongeContour)
            {
                // solution avec trim
                messageLog += " - cas non parallèle, Trim maison";
                zone.Add(rightIndice);
                while (zone.Count()>1)
                {
                    int maxP = zone.Max();
                    outBoucle.listeSommets.RemoveAt(maxP);
                    zone.Remove(maxP);
                }
                outBoucle.listeSommets.Insert(zone.First(), pInt);
            }
            else
            {
                // solution sans Trim
                messageLog += " - cas parallèle, raccordement à la main";
                zone.RemoveAt(0);
                while (zone.Count() > 1)
                {
                    int maxP = zone.Max();
                    outBoucle.listeSommets.RemoveAt(maxP);
                    zone.Remove(maxP);
                }
            }

            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);

            return outBoucle;
        }

        /// <summary>
        /// Closes one zone of the outline. The sides before and after the zone are extended; when
        /// they meet within distanceMaxRallongeContour of their ends, the vertices of the zone and
        /// the vertex with the following side's index are replaced by that point. Otherwise
        /// TraiteGainePlanCircuit is tried, and if its outline does not grow, the zone's vertices
        /// except the first are removed and that result is kept only if it grows. A zone of one
        /// side is returned unchanged; zone is modified in place.
        /// </summary>
        internal Boucle TraiteGaine(Boucle contour, List<int> zone, List<Boucle> contoursPieces, bool afficheMessages = false)
        {
            string messageLog = "\r\n\t\t\t\t Vérification TraiteGaine";
            messageLog += string.Format("\r\n\t\t\t\t\t Gaine comportant {0} éléments : ", zone.Count());
            foreach (int cx in zone)
            {
                messageLog+= string.Format("{0} correspondant à l'élément {1}", cx, contour.Cote(cx));
            }
            if (zone.Count() == 1)
                return contour;


            // outBoucle gets its own list of the same vertices, so removals below leave the list
            // of contour untouched.
            Boucle outBoucle = new Boucle(new List<Coordonnee>());
            foreach (var ex in contour.listeSommets)
            {
                outBoucle.listeSommets.Add(ex);
            }
            int leftIndice = zone.First();
            // rightIndice, read as sLeftOut, is the side before the zone; upperIndice, read as
            // sRightOut, is the side after it. Both wrap around the loop.
            int rightIndice = (zone.First() == 0) ? contour.Count() - 1 : zone.First() - 1;
            Segment2D sLeftOut = contour.Cote(rightIndice);
            int upperIndice = (zone.Last() == contour.Count() - 1) ? 0 : zone.Last() + 1;
            Segment2D sRightOut = contour.Cote(upperIndice);
            Coordonnee pInt = sLeftOut.Intersection(sRightOut, true);
            messageLog += string.Format(" - raccordement des éléments de contour n°{0} ie {1} et {2} ie {3} - ", rightIndice, sLeftOut, upperIndice, sRightOut);
            if (pInt == null)
                messageLog += " et intersection = null";
            else
                messageLog += string.Format("intersection = {0}, l1 = {1}, l2 = {2}, longueurMax = {3}", pInt, (pInt - sLeftOut.P1).longueur, (pInt - sRightOut.P0).longueur, MesDonnees.distanceMaxRallongeContour);

            if (pInt != null && (pInt - sLeftOut.P1).longueur < MesDonnees.distanceMaxRallongeContour && (pInt - sRightOut.P0).longueur < MesDonnees.distanceMaxRallongeContour)
            {
                // solution avec trim
                messageLog += " - cas non parallèle, Trim maison - indices supprimés : ";
                // The side after the zone is removed along with the zone. Vertices are removed
                // from the highest index down, so earlier indices stay valid while the list
                // shrinks. The single intersection point is then inserted where the zone began,
                // moved back by the vertices removed before it when the zone wraps past 0.
                zone.Add(upperIndice);
                // Example with 10 vertices and zone [8, 9, 0, 1]: upperIndice is 2, vertices 9, 8,
                // 2, 1 and 0 are removed, three of them below 8, so the point goes in at 8 - 3 =
                // 5, the end of the five remaining vertices.
                int retiresAvant = 0;
                while (zone.Count() > 0)
                {
                    int maxP = zone.Max();
                    outBoucle.listeSommets.RemoveAt(maxP);
                    zone.Remove(maxP);
                    if (maxP < leftIndice)
                        retiresAvant++;
                    messageLog += string.Format(" {0}", maxP);
                }
                // Without wrap, for zone [3, 4, 5] with 10 vertices, vertices 3 to 6 are replaced
                // by the single point at index 3.
                outBoucle.listeSommets.Insert(leftIndice - retiresAvant, pInt);
                messageLog += string.Format(" - intersection {0} ajoutée à la position {1}", pInt, leftIndice);
                messageLog += " - Trim terminé.";
            }
            else
            {
                
                messageLog += " - cas parallèle, insertion d'une pièce";
                try
                {
                    messageLog += "\r\n\t\t\t\t\t ** Solution 1 : par les PlanCircuit";
                    if (afficheMessages)
                        GestionnaireStreamWriter.EcritStreamWriter(ref messageLog);

                    outBoucle = TraiteGainePlanCircuit(contour, zone, contoursPieces, afficheMessages);

                    // A result that does not grow is turned into an exception so that the catch
                    // runs solution 2; any other failure of solution 1 lands there too.
                    if (outBoucle.aire - contour.aire < MesDonnees.tolerance)
                    {
                        throw new Exception("Surface modifiée inférieure ou égale à la surface initiale");
                    }
                    messageLog += "\r\n\t\t\t\t\t ** Solution 1 terminée avec succès";
                }
                catch (Exception ex)
                {
                    messageLog = messageLog + " - Solution 1 échouée du fait du message : " + ex.Message + ".";
                    messageLog += "\r\n\t\t\t\t\t ** Solution 2 : Raccordement des 2 extremités - indices supprimés :";

                    outBoucle = new Boucle(new List<Coordonnee>());
                    // The first zone index is removed from the list, so its vertex is kept while
                    // the vertices of the other zone indices are left out.
                    zone.Remove(zone.First());
                    for (int i = 0; i < contour.Count(); i++)
                    {
                        if ( !zone.Contains(i))
                        {
                            outBoucle.listeSommets.Add(contour.listeSommets[i]);    
                        }

                    }

                    // If removing those vertices did not grow the area, the input outline is
                    // returned unchanged.
                    if (outBoucle.aire - contour.aire < MesDonnees.tolerance)
                    {
                        outBoucle = contour;
                    }
                    messageLog += "\r\n\t\t\t\t\t ** Solution 2 terminée avec succès";
                }
            }
            messageLog += string.Format("\r\n\t\t\t\t Traitement terminé, contour à {0} sommets et d'aire {1}m²", outBoucle.Count(), UnitUtils.ConvertFromInternalUnits(outBoucle.aire, DisplayUnitType.DUT_SQUARE_METERS));
            if (afficheMessages)
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);
            return outBoucle;
        }

        #endregion

        /// <summary>
        /// Adds, for a duplex, the area of a stair on the current level. For each stair with base
        /// and top levels, the point near its bottom is used when the current host level is within
        /// 10 cm of the base level, and the point near its top when within 10 cm of the top level.
        /// If that point lies within 1 m of a room outline, a temporary host room is placed there
        /// and its outline pushed outward. The search stops at the first stair giving an area above
        /// tolerance.
        /// </summary>
        internal Boucle TraiteEscalierDuplex(Dictionary<ElementId, Boucle> contoursPieces, bool afficheMessages)
        {


            bool pieceTrouvee = false;

            FilteredElementCollector escaliers = new FilteredElementCollector(_documentLie)
                .OfCategory(BuiltInCategory.OST_Stairs);

            Boucle out1 = null;
            foreach (Autodesk.Revit.DB.Element e in escaliers)
            {
                ElementId idLvlDeparte, idLvlArrivee;
                XYZ phPt, puPt;
                if (!LocalisationEscalier(e.Id, out idLvlDeparte, out idLvlArrivee, out phPt, out puPt))
                {
                    continue;
                }

                XYZ pointTest = new XYZ();
                double elevLvlDepart = (_documentLie.GetElement(idLvlDeparte) as Level).Elevation;
                double elevLvlArrivee = (_documentLie.GetElement(idLvlArrivee) as Level).Elevation;
                double elevLvlActuel = (_documentHote.GetElement(_lvlId) as Level).Elevation;

                bool rdc = false;
                bool sPlus1 = false;
                // If both levels match, the top point wins since it is tested second. Elevations
                // of the processed document's levels are compared directly with the host level's
                // elevation.
                if (Math.Abs(elevLvlDepart - elevLvlActuel) < UnitUtils.ConvertToInternalUnits(10, DisplayUnitType.DUT_CENTIMETERS))
                {
                    rdc = true;
                    pointTest = phPt;
                }
                if (Math.Abs(elevLvlArrivee - elevLvlActuel) < UnitUtils.ConvertToInternalUnits(10, DisplayUnitType.DUT_CENTIMETERS))
                {
                    sPlus1 = true;
                    pointTest = puPt;
                }

                if (!(rdc || sPlus1))
                {
                    continue;
                }

                int ibx, iby;

                // The stair point and the room outlines are both in the processed document's
                // coordinates, so they are compared without a transform.
                if (OutilsDivers.DistancePointBoucles(new Coordonnee(pointTest), contoursPieces.Values.ToList(), out ibx, out iby) > UnitUtils.ConvertToInternalUnits(100, DisplayUnitType.DUT_CENTIMETERS))
                {
                    continue;
                }

                using (Transaction tCreationPiece = new Transaction(_documentHote, "Creation Piece"))
                {
                    tCreationPiece.Start();
                    try
                    {
                        // The stair point is in its document's coordinates; the room is placed
                        // at that point in the host, and its outline brought back.
                        XYZ pointHote = _tfDocumentLie.OfPoint(pointTest);
                        Autodesk.Revit.DB.Architecture.Room r = _documentHote.Create.NewRoom(_vue.GenLevel, new UV(pointHote.X, pointHote.Y));

                        IList<BoundarySegment> listPointsExt;
                        // A room placed in the host is read from the host, hence casGaines.
                        out1 = ContourInterieurPiece(r.Id, out listPointsExt, true);
                        if (out1.aire > MesDonnees.tolerance)
                            pieceTrouvee = true;
                        out1 = ContourExterieurPiece(out1, listPointsExt);
                        // The outline goes back to the processed document's coordinates to be
                        // merged with the room outlines, which are moved into the host together
                        // later.
                        out1 = new Boucle(out1.listeSommets.Select(c => new Coordonnee(_tfDocumentLie.Inverse.OfPoint(c.ConvertitXYZ()))).ToList());
                    }
                    catch
                    {
                    }
                    // The room is always rolled back; an exception inside only leaves out1 as it
                    // was.
                    tCreationPiece.RollBack();
                }

                if (pieceTrouvee)
                {
                    break;
                }
            }


            // out1 is the last outline computed, which may have an area below tolerance, or null
            // when no stair got that far.
            return out1;
        }


        /// <summary>
        /// Reads a stair's base and top level ids and a point for each end. For each run path, the
        /// ends of its first and last curves are compared by height; the lowest gives pointDepart
        /// and the highest pointArrivee, but each returned point is taken 20 cm along the curve
        /// from that end, in raw parameter units, which on a line is a length. Returns false when
        /// the element is no Stairs, a level parameter is missing or there are no runs; with runs
        /// but no path the points stay null and true is returned.
        /// </summary>
        internal bool LocalisationEscalier(ElementId idEscalier, out ElementId lvlDepart, out ElementId lvlArrivee, out XYZ pointDepart, out XYZ pointArrivee)
        {
            lvlDepart = null;
            lvlArrivee = null;
            pointDepart = null;
            pointArrivee = null;
            Autodesk.Revit.DB.Architecture.Stairs e = _documentLie.GetElement(idEscalier) as Autodesk.Revit.DB.Architecture.Stairs;
            if (e == null)
            {
                return false;
            }

            Parameter p0 = e.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM);
            if (p0 == null)
            {
                return false;
            }

            lvlDepart = p0.AsElementId();

            p0 = e.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM);
            if (p0 == null)
            {
                return false;
            }

            lvlArrivee = p0.AsElementId();

            ICollection<ElementId> idsStairsRun = e.GetStairsRuns();
            if (idsStairsRun.Count() < 1)
            {
                return false;
            }

            List<CurveLoop> listeContourEscalier = new List<CurveLoop>();
            foreach (ElementId item in idsStairsRun)
            {
                Autodesk.Revit.DB.Architecture.StairsRun ssr = _documentLie.GetElement(item) as Autodesk.Revit.DB.Architecture.StairsRun;
                if (ssr == null)
                {
                    continue;
                }

                CurveLoop cl = ssr.GetStairsPath();
                if (cl == null)
                {
                    continue;
                }

                listeContourEscalier.Add(cl);
            }

            foreach (CurveLoop scl in listeContourEscalier)
            {
                XYZ pDepart = scl.First().GetEndPoint(0);
                XYZ pDepart1 = scl.First().GetEndPoint(1);
                XYZ pFin = scl.Last().GetEndPoint(0);
                XYZ pFin1 = scl.Last().GetEndPoint(1);
                double epsilon = UnitUtils.ConvertToInternalUnits(20, DisplayUnitType.DUT_CENTIMETERS);
                XYZ p3d0mod = scl.First().Evaluate(scl.First().GetEndParameter(0) + epsilon, false);
                XYZ p3d1mod = scl.First().Evaluate(scl.First().GetEndParameter(1) - epsilon, false);
                XYZ p3f0mod = scl.Last().Evaluate(scl.Last().GetEndParameter(0) + epsilon, false);
                XYZ p3f1mod = scl.Last().Evaluate(scl.Last().GetEndParameter(1) - epsilon, false);

                List<XYZ> listePAv = new List<XYZ> { pDepart, pDepart1, pFin, pFin1 };
                List<XYZ> listetPAp = new List<XYZ> { p3d0mod, p3d1mod, p3f0mod, p3f1mod };
                // Index ij pairs each end with its shifted point: start +20 cm and end -20 cm of
                // the first curve, then the same for the last curve. Later candidates are compared
                // with the Z of the shifted point already chosen.
                for (int ij = 0; ij < 4; ij++)
                {
                    if (pointDepart == null || listePAv[ij].Z < pointDepart.Z)
                    {
                        pointDepart = listetPAp[ij];
                    }
                    if (pointArrivee == null || listePAv[ij].Z > pointArrivee.Z)
                    {
                        pointArrivee = listetPAp[ij];
                    }
                }
            }
            return true;
        }


        #region application Contour

        /// <summary>
        /// Applies the outline as crop shape of the view. Curves other than lines are first
        /// replaced by chords, and the transaction runs on GLOBAL.docSource with
        /// OffAxisWarningSwallower as failure preprocessor, so the view must belong to that
        /// document. An exception from SetCropShape is not caught here; CreationContoursAppartement
        /// catches it and returns 0.
        /// </summary>
        internal static void ApplicationCropContour(string appartement, Autodesk.Revit.DB.View vp, CurveLoop cl, bool afficheMessage)
        {
            string messageLog = string.Format("\r\n\t\t\t Vérification ApplicationCropContour - appartement {0}, vue {1}, contour à {2} côtés", appartement, vp.Name, cl.Count());
            cl = TesselateCurveLoop(cl);
            messageLog += "\r\n\t\t\t Contour tesselate";
            using (Transaction trans = new Transaction(GLOBAL.docSource, "Application du contour de decoupe"))
            {
                trans.Start();
                FailureHandlingOptions options = trans.GetFailureHandlingOptions();
                OffAxisWarningSwallower offAxisWarningSwallower = new OffAxisWarningSwallower();

                options.SetFailuresPreprocessor(offAxisWarningSwallower);
                trans.SetFailureHandlingOptions(options);

                vp.GetCropRegionShapeManager().SetCropShape(cl);
                messageLog += "\r\n\t\t\t Contour appliqué";
                trans.Commit();
            }
            if (afficheMessage)
            {
                messageLog += "\r\n\t\t\t Fin de ApplicationCropContour, méthode réussie";
                GestionnaireStreamWriter.EcritStreamWriter(messageLog);

            }
        }

        /// <summary>
        /// Keeps lines as they are and replaces each other curve by straight chords between its
        /// tessellation points, dropping any point closer than tolerance to the last kept one.
        /// Example: points P0, P1, P2 with P1 within tolerance of P0 give one chord from P0 to P2.
        /// </summary>
        internal static CurveLoop TesselateCurveLoop(CurveLoop cl)
        {
            CurveLoop newCurveLoop = new CurveLoop();
            foreach (Curve curve in cl)
            {
                if (curve as Line == null)
                {
                    IList<XYZ> list = curve.Tessellate();
                    SortedDictionary<int, XYZ> dicoT = new SortedDictionary<int, XYZ>();
                    int ind = 0;
                    foreach (XYZ xyz in list)
                    {
                        dicoT.Add(ind, xyz);
                        ind++;
                    }
                    for (int i = 1; i < list.Count; i++)
                    {
                        // ihi is the highest key still present below i, that is the last kept
                        // point; key 0 is never removed, so such a key always exists.
                        int ihi = dicoT.Keys.Where(x => x < i).DefaultIfEmpty(dicoT.Keys.Max()).Max();
                        if ((dicoT[i] - dicoT[ihi]).GetLength() > MesDonnees.tolerance)
                        {
                            newCurveLoop.Append(Line.CreateBound(dicoT[ihi], dicoT[i]));
                        }
                        else
                        {
                            dicoT.Remove(i);
                        }
                    }
                }
                else
                {
                    newCurveLoop.Append(curve);
                }
            }
            return newCurveLoop;
        }

        #endregion
    }

}
