using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UTILS;

namespace PDV
{
    /// <summary>
    /// One instance serves one run: checkBeforeProduction fills the message lists, CreerContours
    /// drives the geometry, and the fields below carry the document, view and level being worked on
    /// from one method to the next.
    /// </summary>
    class Createur_Plan_Detoure2
    {
        /// <summary>
        /// Kept for its Application, whose ShortCurveTolerance becomes the shared geometric
        /// tolerance at the start of CreerContours.
        /// </summary>
        UIApplication _uiApp;
        UIDocument _uidoc;
        /// <summary>
        /// Model that receives the views, ghost levels, temporary rooms and crop shapes.
        /// </summary>
        Document _documentHote;
        /// <summary>
        /// Document whose rooms are read in the current pass: the host itself on the first pass,
        /// then each loaded link in turn; only CreerContours sets it.
        /// </summary>
        Document _documentLie;

        /// <summary>
        /// Placement of _documentLie in the host, identity on the host pass. Room geometry is kept
        /// in the link's own coordinates; this transform is applied only to the final crop loop and
        /// to points handed to the host, and its inverse brings host loops back.
        /// </summary>
        Transform _tfDocumentLie;
        /// <summary>
        /// Id of the link instance of the current pass, or -1 on the host pass; it is the first key
        /// into the ghost level map and tells the dimensioning step which link instance to use.
        /// </summary>
        ElementId _idRLI;

        /// <summary>
        /// View being produced for the current apartment level; RechercheMursFeuilletes and
        /// TraiteEscalierDuplex read it, so it must be set before they run.
        /// </summary>
        View _vue;
        /// <summary>
        /// Host level id of the level in progress (the ghost level when reading a link);
        /// TraiteGainePlanCircuit takes its plan topology from it and TraiteEscalierDuplex its
        /// elevation.
        /// </summary>
        ElementId _lvlId;
        /// <summary>
        /// Rooms of the current apartment level, reset per level and filled as each room is traced;
        /// TraiteGaines measures distances to room faces against this list.
        /// </summary>
        internal List<ElementId> _listePieces = new List<ElementId>();

        /// <summary>
        /// Blocking problems found by checkBeforeProduction; that method returns true regardless,
        /// so callers must test this list to know whether to go on.
        /// </summary>
        internal List<string> _msgErrors;
        /// <summary>
        /// Non-blocking notices from checkBeforeProduction, already built in the interface
        /// language.
        /// </summary>
        internal List<string> _msgWarnings;

        /// <summary>
        /// Running log text; methods append to it and hand it by ref to
        /// GestionnaireStreamWriter.EcritStreamWriter at checkpoints through the run.
        /// </summary>
        internal string _messageDebug = "";

        /// <summary>
        /// Level manager for the host; after creerNiveaux its guestsLevels map gives, per link
        /// instance id and then per linked level id, the host level used in place of that linked
        /// level.
        /// </summary>
        private gestionnaireNiveaux geNiv;

        /// <summary>
        /// True while the apartment being traced spans more than one level; it turns on the stair
        /// step that may add one more loop to the union.
        /// </summary>
        internal bool _casDuplex = false;

        // Constructeur 
        internal Createur_Plan_Detoure2(UIApplication uApp, UIDocument udoc, Document docHote)
        {
            _uiApp = uApp;
            _uidoc = udoc;
            _documentHote = docHote;

            // The level manager is bound to the host model here, but its levels are only created
            // later, by CreerContours.
            geNiv = new gestionnaireNiveaux(_documentHote);
        }

        /// <summary>
        /// Validates the interface choices before any model change. Each selected apartment already
        /// listed in GLOBAL.createdPlans yields a replace warning; pgd with equal X and Y dimension
        /// parameters is an error; pgd with links loaded is a warning. Texts come from
        /// GLOBAL.Langue in the current language. Both lists are recreated on each call, so earlier
        /// results are dropped.
        /// </summary>
        internal bool checkBeforeProduction()
        {
            _msgErrors = new List<string>();
            _msgWarnings = new List<string>();

            foreach(string app in DATA_Interface.selectedAppts)
            {
                if (GLOBAL.createdPlans.Contains(app))
                    _msgWarnings.Add(GLOBAL.Langue["W_replace_plan_1"][GLOBAL.Language] + app + GLOBAL.Langue["W_replace_plan_2"][GLOBAL.Language] );
            }

            // Example: pgd on with paramDim_X and paramDim_Y holding the same value gives the
            // ERR_PGD error; any difference between them leaves no error.
            if (DATA_Interface.pgd == true && DATA_Interface.paramDim_X == DATA_Interface.paramDim_Y)
                _msgErrors.Add(GLOBAL.Langue["ERR_PGD"][GLOBAL.Language]);

            if (DATA_Interface.pgd == true && GLOBAL.rLinksList.Count > 0)
                _msgWarnings.Add(GLOBAL.Langue["W_PGD"][GLOBAL.Language]);

            // Always true; the outcome is carried only by _msgErrors and _msgWarnings.
            return true;
        }

        #region Méthode de création des contours cropés
        // Méthode de création de la liste des contours cibles
        internal bool CreerContours()
        {
            // Entry point of the geometry step: sets the shared tolerance, makes link walls bound
            // rooms, builds ghost levels, then processes every chosen apartment of every document.
            // Returns true in every case; the counts of finished and failed apartments only reach
            // the log.
            _messageDebug = "\r\n \r\n---------- DETERMINATION DU CONTOUR DES APPARTEMENTS -----------\r\n";

            // Every tolerance test in this class (point gaps, degenerate segments, parallel sides)
            // reads this shared value, so it must be set before any contour work; here it is
            // Revit's shortest allowed curve length.
            UTILS.MesDonnees.tolerance = _uiApp.Application.ShortCurveTolerance;

            // Rendre les liens délimitant les pièces
            using (Transaction t = new Transaction(GLOBAL.docSource, "Murs lies bordent pieces"))
            {
                // Room bounding is switched on for each valid link type and committed before any
                // boundary is read, so later boundary reads can stop at linked walls.
                t.Start();
                foreach (RevitLinkInstance rli in GLOBAL.rLinksList)
                {
                    // Link instances that are no longer valid in the model are skipped instead of
                    // read.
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

            string messageT = "";
            foreach (ElementId rlId in geNiv.guestsLevels.Keys)
            {
                messageT += "\n\r- Link: " + rlId;
                foreach (var item in geNiv.guestsLevels[rlId])
                {
                    messageT += "\r\t- Niveau GUEST:" + item.Key.IntegerValue + " --- HOTE: " + item.Value.IntegerValue;
                }
            }


            // Listes de sortie stockées 
            int complet = 0;
            int failed = 0;

            // Holds every transaction made while processing all documents and apartments; it is
            // committed once, after the last pass.
            using (TransactionGroup tG = new TransactionGroup(_documentHote, "Creation de l'ensemble des contours"))
            {
                tG.Start();
                // Pass 0 reads the host itself; pass j reads link j-1. With two links the loop
                // runs j = 0, 1 and 2.
                for (int j = 0; j < GLOBAL.rLinksList.Count() + 1; j++)
                {
                    if (j == 0)
                    {
                        _documentLie = _documentHote;
                        _tfDocumentLie = Transform.Identity;
                        // -1 marks the host pass; CreationContoursAppartement tests it so that no
                        // link instance is passed to the dimensioning step.
                        _idRLI = new ElementId(-1);
                    }
                    else
                    {
                        try
                        {
                            // For an unloaded link GetLinkDocument gives null and reading PathName
                            // below throws, so the catch logs the pass and skips it with continue;
                            // the null _documentLie is not read before the next pass sets it
                            // again.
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

                    // Apartments are looked up by the document's full path; a path missing from
                    // GLOBAL.listeAppartementsDocsNiveaux throws KeyNotFoundException, which
                    // nothing here catches. Only apartments named in MesDonnees.apptATraiter are
                    // processed, and when that list is null none are.
                    foreach (string app in GLOBAL.listeAppartementsDocsNiveaux[_documentLie.PathName].Keys)
                    {
                        if (MesDonnees.apptATraiter == null || !MesDonnees.apptATraiter.Contains(app))
                            continue;

                        // A result of 0 counts as one failure; any positive result counts as one
                        // success, whatever number of levels it stands for.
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

        // Méthode de création du contour pour un appartement
        internal int CreationContoursAppartement(string appartement)
        {
            // Builds one cropped plan per level of the apartment in _documentLie and returns how
            // many levels were finished. Per level: host level, view found or created, view
            // parameters copied, room loops traced, optional stair loop, union, cleaning,
            // rotation, crop, tags and dimensions. A failed view creation, no traced loop, a null
            // union or a failed crop returns 0 at once, even when earlier levels were done; other
            // failed steps are logged and the level goes on.
            _messageDebug += "\r\n\t **** Traitement de l'appartement " + appartement + " ****";

            // Retour et compteur de niveaux
            int complet = 0;
            int nivEscaliersGeres = 0;
            ElementId lId;

            // Parcours des niveaux de l'appartement
            foreach (ElementId levelId in GLOBAL.listeAppartementsDocsNiveaux[_documentLie.PathName][appartement].Keys)
            {

                //Calcul de l'elementId du niveau dans le document hôte
                if (_documentLie.PathName == _documentHote.PathName)
                    lId = levelId;
                else
                {
                    Level lvlCible = (Level)_documentLie.GetElement(levelId);
                    // Linked level ids are translated through the ghost level map built by
                    // geNiv.creerNiveaux; a linked level with no entry throws KeyNotFoundException
                    // here, outside any try.
                    lId = geNiv.guestsLevels[_idRLI][levelId];
                }
                // _lvlId is shared with the stair and gaine helpers, which take the host level
                // from it.
                _lvlId = lId;

                _messageDebug += String.Format("\r\n\t\t Niveau en cours {0}", lId.IntegerValue);


                // Declaration du dictionnaire des contours et de la village conteneurs des pieces associées
                Dictionary<ElementId, Boucle> contoursParPiece = new Dictionary<ElementId, Boucle>();
                // Starts as an empty loop, so a union that throws below leaves an empty outline
                // rather than null.
                Boucle contourAppartement = new Boucle(new List<Coordonnee>());
                // Rebuilt for each level, so TraiteGaines later sees only the rooms of this level.
                _listePieces = new List<ElementId>();


                // Detection du cas Duplex ou pas
                if (GLOBAL.listeAppartementsDocsNiveaux[_documentLie.PathName][appartement].Count() > 1) _casDuplex = true;
                else _casDuplex = false;


                //Création du chronometre de lecture
                string[] nomVue = UTILS.UTILS_presentation.nommeVue(appartement, levelId, false);
                // nomVue[0] labels the timings and nomVue[1] is the level label stored with the
                // view; both come from UTILS_presentation.nommeVue for this apartment and the
                // level id as read from _documentLie.
                Chronometre chr = new Chronometre();
                chr.DebutChrono("Creation de la ViewPlan", nomVue[0]);

                // On tente de retrouver une vue plan existante sur la base du DCG
                _vue = null;
                // Existing plans are matched on data stored with the view: each test calls
                // dataStorer.retrieve first and then reads the retrieved apartment, view type and
                // level label, so the order of the && terms matters. The query is lazy and runs
                // again for Count() and for First().
                IEnumerable<View> planVue = new FilteredElementCollector(_documentHote).OfClass(typeof(ViewPlan)).Cast<View>()
                    .Where(x => dataStorer.retrieve(x) && dataStorer.retrievedApt == appartement && dataStorer.retrievedViewType == "plan" && dataStorer.retrievedAptLvl == nomVue[1]);

                // Si la vue plan n'existe pas, on la crée
                if (planVue.Count() < 1)
                {
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);

                    //Crée la vue du lvl
                    try
                    {
                        // Creates the view on host level lId with the template named in
                        // MesDonnees.nomGabaritPLV; any exception ends the whole apartment with 0,
                        // including the levels already produced.
                        CreateurVuePlanNiveaux vp = new CreateurVuePlanNiveaux(_documentHote, _documentLie, appartement, lId, MesDonnees.nomGabaritPLV, nomVue, 1, false);
                        _vue = vp.vueCreated;
                        _messageDebug += "\r\n\t\t ViewPlan de l'appartement " + appartement + " créée avec succès";
                    }
                    catch (Exception e)
                    {
                        _messageDebug += "\r\n\t\t Impossible de créer la ViewPlan de l'appartement " + appartement + ". Celui-ci n'est pas traité.";
                        _messageDebug += "\r\n\t\t Exception : " + e.Message + " à " + e.Source;
                        return 0;
                    }
                }
                else
                {
                    // When several plans match, the first one found is reused and its crop is
                    // replaced below.
                    _vue = planVue.First();

                }
                   
                _messageDebug += string.Format("\r\n\t\t\t Vue créée {0} de nom {1}", _vue.Id.IntegerValue, _vue.Name);
                chr.FinChrono(ref _messageDebug);

                chr.DebutChrono("Copie des paramètres de vue", nomVue[0]);
                // Application des propriétés de vue, copiées de la vue principale 
                using (Transaction t = new Transaction(_documentHote, "Copie des parametres"))
                {
                    t.Start();
                    // For every writable view parameter whose name is in DATA_Interface.paramsVue,
                    // the value is copied as a string from the same parameter definition on the
                    // first view of RecuperateurPresentation.ListPlans; with that list empty,
                    // First() throws and nothing here catches it.
                    foreach (Parameter param in _vue.Parameters)
                    {
                        foreach (string nomParam in DATA_Interface.paramsVue)
                        {
                            if (nomParam == param.Definition.Name && !param.IsReadOnly)
                            {
                                param.Set(UTILS.RecuperateurPresentation.ListPlans.First().get_Parameter(param.Definition).AsString());
                            }
                        }
                    }

                    t.Commit();

                }
                chr.FinChrono(ref _messageDebug);


                // Parcours des pièces
                chr.DebutChrono("Contour des pièces", nomVue[0]);
                // Each room id is added to _listePieces before tracing, so a room whose loop fails
                // still takes part in the distance checks of TraiteGaines.
                foreach (ElementId eltId in GLOBAL.listeAppartementsDocsNiveaux[_documentLie.PathName][appartement][levelId])
                {
                    _listePieces.Add(eltId);
                    try
                    {
                        // ContourPiece gives the room outline pushed out to the outer faces of its
                        // bounding elements. A null result is added to the dictionary before
                        // reading its area throws, so the dictionary can hold null entries;
                        // SommeContours drops them later.
                        Boucle buff = ContourPiece(eltId, true);
                        contoursParPiece.Add(eltId, buff);

                        _messageDebug += String.Format("\r\n\t\t\t Pièce {0} traitée, d'aire {1} m2", eltId.IntegerValue, UnitUtils.ConvertFromInternalUnits(buff.aire, DisplayUnitType.DUT_SQUARE_METERS));
                    }
                    catch
                    {
                        _messageDebug += String.Format("\r\n\t\t\t Problème lors de la génération du contour de la pièce {0}\r\n", eltId.IntegerValue);
                        GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                    }

                }

                // For a multi-level apartment, TraiteEscalierDuplex may give one more loop, built
                // from a temporary room at the stair end on this level, which then joins the union
                // like a room.
                if (_casDuplex)
                {
                    try
                    {
                        Boucle premiereFoisBoucle = TraiteEscalierDuplex(contoursParPiece, false);
                        if (premiereFoisBoucle != null)
                        {
                            // The stair loop has no element of its own, so it is keyed by a
                            // counter id: 0 for the first level that gets one, 1 for the next, and
                            // so on within this apartment.
                            contoursParPiece.Add(new ElementId(nivEscaliersGeres), premiereFoisBoucle);
                            nivEscaliersGeres++;
                            _messageDebug += string.Format("\r\n\t\t\t Ajout d'une pièce au niveau de l'escalier d'aire {0} m2", UnitUtils.ConvertFromInternalUnits(premiereFoisBoucle.aire, DisplayUnitType.DUT_SQUARE_METERS));
                        }
                    }
                    catch
                    {
                        _messageDebug += "\r\n\t\t\t Impossible de traiter l'escalier pour l'appartement en cours.";
                    }
                }
                chr.FinChrono(ref _messageDebug);




                // No traced loop at all ends the apartment with 0.
                if (contoursParPiece.Keys.Count() < 1)
                {
                    return 0;
                }


                // somme
                chr.DebutChrono("Somme booleenne des surfaces", nomVue[0]);
                GestionnaireStreamWriter.EcritStreamWriter(string.Format("\r\n\t\t\t {0} pièces à traiter.", contoursParPiece.Keys.Count()));
                // Shared MesDonnees values are set just before the union; the error text below
                // reads MesDonnees.pieceEnCours.
                UTILS.MesDonnees.nbPieces = contoursParPiece.Count();
                UTILS.MesDonnees.casConsidere = 1;
                try
                {
                    // Union of all room loops into one outline; on an exception the empty loop set
                    // above is kept and the later steps run on it.
                    contourAppartement = SommeContours(contoursParPiece, true);
                }
                catch (Exception e )
                {
                    _messageDebug += "\r\n     Problème lors de la somme booléenne des surfaces pour la pièce n°" + UTILS.MesDonnees.pieceEnCours;
                    _messageDebug += "\r\n     Exception : " + e.Message + " à " + e.Source + "\r\n";
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                }

                // SommeContours returns null when no loop survives its pruning of null and
                // near-zero loops.
                if (contourAppartement == null)
                {
                    return 0;
                }

                chr.FinChrono(ref _messageDebug);

                // Polygone Epure
                chr.DebutChrono("Simplification du contour", nomVue[0]);
                // Cleaning runs in a fixed order: Douglas-Peucker with
                // MesDonnees.toleranceDouglasPeucker, removal of self-crossings, gaine removal,
                // then a second simplification and crossing pass on the changed outline.
                // SimplificationDouglasPeucker is called for its effect on the loop itself, while
                // the other steps return a loop that is reassigned. If a step throws,
                // contourAppartement keeps what the last finished step assigned.
                try
                {
                    // Epuration au format Revit
                    contourAppartement.SimplificationDouglasPeucker(UTILS.MesDonnees.toleranceDouglasPeucker, false);
                    contourAppartement = SimplifiePolygonesCroises(contourAppartement, false);
                    // Suppression des gaines
                    contourAppartement = TraiteGaines(contourAppartement, true);

                    // Epuration un deuxieme type (can mieux resultats avant passage Geo)
                    contourAppartement.SimplificationDouglasPeucker(UTILS.MesDonnees.toleranceDouglasPeucker, false);
                    contourAppartement = SimplifiePolygonesCroises(contourAppartement, true);

                    _messageDebug += String.Format("\r\n\t\t\t Polygone après SupprimeGaines ayant {0} et une surface de {1}", contourAppartement.Count(), UnitUtils.ConvertFromInternalUnits(contourAppartement.aire, DisplayUnitType.DUT_SQUARE_METERS));
                }
                catch (Exception e)
                {
                    _messageDebug += "\r\n\t\t\t Problème lors de la suppression des gaines. \r\n";
                    _messageDebug += "\r\n\t\t\t Exception : " + e.Message + " à " + e.Source + "\r\n";
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                }
                chr.FinChrono(ref _messageDebug);

                // Rotation
                chr.DebutChrono("Rotation du contour", nomVue[0]);
                try
                {
                    // Angles are in radians. The view is turned by the difference between the main
                    // view's rotation and this view's, both measured against the up direction of
                    // RecuperateurPresentation.vs. Example: main view at 30° and this view at 0°
                    // gives a turn of -30°.
                    double rotationVue = 0;
                    double rotationVueProduction = 0;
                    UTILS.UTILS_modele_PDV.getRotationfromView(UTILS.GLOBAL.docSource, UTILS.RecuperateurPresentation.vPrincipale, UTILS.RecuperateurPresentation.vs.UpDirection, out rotationVue, false);
                    UTILS.UTILS_modele_PDV.getRotationfromView(UTILS.GLOBAL.docSource, _vue, UTILS.RecuperateurPresentation.vs.UpDirection, out rotationVueProduction, false);

                    _messageDebug += string.Format("\r\n\t\t\t Rotation de la vue initiale déterminée : {0}", rotationVue * 180 / Math.PI);
                    UTILS_polygones.TourneVue(_uidoc, _vue.Id, -(rotationVue - rotationVueProduction), false);
                    _messageDebug += "\r\n\t\t\t Vue tournée !!";
                }
                catch (Exception e)
                {
                    _messageDebug += "\r\n     Problème lors de la rotation de la vue en plan. \r\n";
                    _messageDebug += "\r\n     Exception : " + e.Message + " à " + e.Source + "\r\n";
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                }
                chr.FinChrono(ref _messageDebug);

                // Application
                chr.DebutChrono("Application du contour", nomVue[0]);
                try
                {
                    // The outline is in _documentLie coordinates; the link transform moves the
                    // curve loop into the host before it becomes the crop shape. On the host pass
                    // the transform is the identity, so nothing moves.
                    CurveLoop cLOutPut = contourAppartement.ConvertitCurveLoop();
                    cLOutPut.Transform(_tfDocumentLie);

                    // A failed crop ends the apartment with 0, as the only step after view
                    // creation that does so besides the empty and null checks.
                    ApplicationCropContour(appartement, _vue, cLOutPut, true);
                    _messageDebug += "\r\n\t\t\t Application du contour réussie";
                }
                catch (Exception e)
                {
                    _messageDebug += "\r\n     Problème lors de l'application du contour";
                    _messageDebug += "\r\n     Exception : " + e.Message + " à " + e.Source + "\r\n";
                    GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                    return 0;
                }

                chr.FinChrono(ref _messageDebug);


                // Etiquettes sur les pièces des vues
                if (DATA_Interface.etiquette_vues_active == true)
                {
                    chr.DebutChrono("Etiquettes de pièces", nomVue[0]);
                    // Parsing des pièces de l'étages pour les afficher dans les vues
                    try
                    {
                        // Tags are placed from the rooms of _documentLie on the level id as read
                        // in that document, not the host level id.
                        UTILS.UTILS_annotations.etiquetteVue(_documentLie, _vue, levelId, UTILS.RecuperateurPresentation.bicEspaces, UTILS.RecuperateurPresentation.rTagType, UTILS.RecuperateurPresentation.sTagType, appartement);
                    }
                    catch (Exception e)
                    {
                        _messageDebug += "\r\n     Problème lors de la pose des étiquettes.";
                        _messageDebug += "\r\n     Exception : " + e.Message + " à " + e.Source + "\r\n";
                        GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                    }
                    chr.FinChrono(ref _messageDebug);
                }


                if (DATA_Interface.cote_vues_active == true)
                {
                    // Cotation des pièces de l'étage dans la vue
                    chr.DebutChrono("Cotation des pièces", nomVue[0]);
                    try
                    {
                        // On the host pass _idRLI is -1 and null is passed; otherwise the current
                        // link instance is looked up in the host.
                        RevitLinkInstance rliTemp = _idRLI.IntegerValue == -1 ? null : _documentHote.GetElement(_idRLI) as RevitLinkInstance;
                        // Dimensions are built from the cleaned outline itself, still in
                        // _documentLie coordinates, since only the curve loop copy was
                        // transformed.
                        Cotateur.coteTaVue(rliTemp, _vue, levelId, appartement, contourAppartement);
                    }
                    catch (Exception e)
                    {
                        _messageDebug += "\r\n     Problème lors de la cotation automatique des vues";
                        _messageDebug += "\r\n     Exception : " + e.Message + " à " + e.Source + "\r\n";
                        GestionnaireStreamWriter.EcritStreamWriter(ref _messageDebug);
                    }
                    chr.FinChrono(ref _messageDebug);
                }

                // Stockage dans le tableau de décompte
                RalneFen_Environnement.GLOBALDATA.SI.decomptePlan(_vue.Name, System.IO.Path.GetFileName(GLOBAL.docSource.PathName), _vue.UniqueId);

                // Records view name, source file name and view unique id in the plan count table,
                // then counts one finished level; the method returns this count.
                complet++;
            }
            return complet;
        }
        #endregion

        #region Méthodes de création des contours de pieces
        // Méthode qui retourne le contour d'une piece
        internal Boucle ContourPiece(ElementId idPiece, bool afficheMessage = false)
        {
            // Traces one room: finds its largest boundary loop, then pushes each side outward by
            // the thickness of what bounds it. Returns null when the id is not a SpatialElement of
            // _documentLie. The message text is only written when afficheMessage is true.
            string message = "\r\n\t **** Vérification ContourPiece ****";

            // Recherche de la pièce dans le doc
            SpatialElement spel = _documentLie.GetElement(idPiece) as SpatialElement;
            if (spel == null)
                return null;

            // On récupère le contour intérieur de la pièce
            message += "\r\n\t\t ** Région recherche du contour intérieur **";
            if (afficheMessage == true)
            { GestionnaireStreamWriter.EcritStreamWriter(ref message); }

            Boucle banco_1;
            IList<BoundarySegment> segmentsInterieursLr;
            // segmentsInterieursLr receives the Revit boundary segments behind the kept loop;
            // ContourExterieurPiece needs them to know which element bounds each side.
            banco_1 = ContourInterieurPiece(idPiece, out segmentsInterieursLr);

            message += string.Format("\r\n\t\t ** Région terminée : contour à {0} cotés **", banco_1.Count());



            //Parcours des murs
            // Identification du mur du bord sup et du type de montage du mur. Exécution du décalage
            message += "\r\n\r\n\t\t ** Région passage du contour à l'extérieur **";

            if (afficheMessage == true)
            { GestionnaireStreamWriter.EcritStreamWriter(ref message); }
            Boucle banco_2 = ContourExterieurPiece(banco_1, segmentsInterieursLr, afficheMessage);

            // Retourne le contour (servira pour la rotation)
            if (afficheMessage == true)
            { GestionnaireStreamWriter.EcritStreamWriter(message); }
            return banco_2;
        }

        // Méthode qui retourne le contour intérieur d'une piece
        internal Boucle ContourInterieurPiece(ElementId idPiece, out IList<BoundarySegment> contourInterieur, bool casGaines = false)
        {
            // Recherche de la pièce dans le doc
            SpatialElement spel = !casGaines ? _documentLie.GetElement(idPiece) as SpatialElement : _documentHote.GetElement(idPiece) as SpatialElement;
            Boucle banco_1 = null;

            // On récupère le contour intérieur de la pièce
            IList<IList<BoundarySegment>> contourInterieurs = spel.GetBoundarySegments(new SpatialElementBoundaryOptions());
            // Attention Revit possède 1 boucle ouverte dans chaque pièce : on traite donc à part elle uniquement
            contourInterieur = new List<BoundarySegment>();
            // Reads the room boundary with default SpatialElementBoundaryOptions, in _documentLie,
            // or in the host when casGaines is true, which is where the temporary rooms are
            // created. The loop of largest area is kept, so inner loops enclosed by the outer one
            // are dropped. Returns null, with an empty segment list, when no loop has positive
            // area.
            double aireMax = 0;

            foreach (IList<BoundarySegment> segs_loop in contourInterieurs)
            {
                Boucle boucleBuff = new Boucle(new List<Coordonnee>());
                Curve curveBuff = null;
                foreach (BoundarySegment seg in segs_loop)
                {
                    Curve curveSeg = seg.GetCurve();

                    // Each side adds its start point. When a side does not start where the
                    // previous one ended (gap above MesDonnees.tolerance), the previous end point
                    // is added as well, so the polygon spans the gap. Example: sides A→B then C→D
                    // with C away from B give vertices A, B, C.
                    if (boucleBuff.Count() > 0 && curveSeg.GetEndPoint(0).DistanceTo(curveBuff.GetEndPoint(1)) > UTILS.MesDonnees.tolerance)
                        boucleBuff.listeSommets.Add(new Coordonnee(curveBuff.GetEndPoint(1)));

                    boucleBuff.listeSommets.Add(new Coordonnee(curveSeg.GetEndPoint(0)));
                    curveBuff = curveSeg;
                }

                // The test is a strict >, so of two loops with equal area the first one read is
                // kept.
                if (boucleBuff.aire > aireMax)
                {
                    contourInterieur = segs_loop;
                    aireMax = boucleBuff.aire;
                    banco_1 = boucleBuff;
                }
            }
            return banco_1;
        }

        //Retourne le contour à l'exterieur
        internal Boucle ContourExterieurPiece(Boucle contour, IList<BoundarySegment> contourInterieur, bool afficheMessages = false)
        {
            // Turns an inner room loop into its outer outline: each boundary segment is moved
            // outward by DecaleCourbe, the moved segments are joined end to end, and the result is
            // cleared of self-crossings. contour only decides inside from outside and feeds the
            // log; the sides themselves come from contourInterieur.
            string message = "\r\n\t\t\t\t Vérification de ContourExterieurPiece";
            message += String.Format(" contour à {0} élémetns et {1} '². contourInterieur à {2} éléments", contour.Count(), contour.aire, contourInterieur.Count());


            // Déclaration de la liste des Segments sortants
            message += String.Format("\r\n\t\t\t\t ** Décalage du contour faisant {0}'² ", contour.aire);
            List<Segment2D> segmentsSortants = new List<Segment2D>();

            // Parcours des courbes des pièces
            foreach (BoundarySegment bs in contourInterieur)
            {
                segmentsSortants.Add(DecaleCourbe(bs, contour, afficheMessages));
            }
            // boucleSortante only feeds the log message; the joining below works on
            // segmentsSortants.
            Boucle boucleSortante = new Boucle(new List<Coordonnee>());
            foreach (Segment2D ss in segmentsSortants)
            {
                boucleSortante.listeSommets.Add(ss.P0);
                boucleSortante.listeSommets.Add(ss.P1);
            }

            message += String.Format("\r\n\t\t\t\t Contour après décalage d'aire {0}'² ", boucleSortante.aire);



            message += "\r\n\t\t\t\t ** Traitement des jonctions ";
            // Joins each moved segment to the next one, the last wrapping to the first. Where the
            // two meet within MesDonnees.distanceMaxRallongeContour of both facing ends, both are
            // trimmed or stretched to that point; otherwise a short bridge segment is inserted
            // between them. The list changes size while it is walked, so i and j are adjusted in
            // place.
            for (int i = 0; i < segmentsSortants.Count(); i++)
            {
                //Vérif prochain element
                int j = (i == segmentsSortants.Count() - 1) ? 0 : i + 1;

                Segment2D Sn = segmentsSortants[i];
                Segment2D Snp1 = segmentsSortants[j];

                // A null pInter, or one too far from either end, sends the pair to the bridge
                // branch below.
                Coordonnee pInter = Sn.Intersection(Snp1, true);

                if (pInter != null && (pInter - Sn.P1).longueur <= UTILS.MesDonnees.distanceMaxRallongeContour && (pInter - Snp1.P0).longueur <= UTILS.MesDonnees.distanceMaxRallongeContour)
                {
                    // A segment that would shrink to about zero length is removed rather than kept
                    // degenerate. Both indices then shift back one, except j when it wraps to 0.
                    if ((segmentsSortants[i].P0 - pInter).longueur > UTILS.MesDonnees.tolerance)
                        segmentsSortants[i] = new Segment2D(segmentsSortants[i].P0, pInter);
                    else
                    {
                        segmentsSortants.RemoveAt(i);
                        i--;
                        if (j > 0) j--;
                    }
                    if ((pInter - segmentsSortants[j].P1).longueur > UTILS.MesDonnees.tolerance)
                        segmentsSortants[j] = new Segment2D(pInter, segmentsSortants[j].P1);
                    else segmentsSortants.RemoveAt(j);
                }
                // Rajout du bout de pâté qui n'est pas vu
                else
                {
                    // Example: two parallel walls of different thickness leave a step between
                    // Sn.P1 and Snp1.P0; a segment from one to the other is inserted at j so the
                    // outline stays continuous. Ends closer than the tolerance need no bridge.
                    if ((Sn.P1 - Snp1.P0).longueur > UTILS.MesDonnees.tolerance)
                        segmentsSortants.Insert(j, new Segment2D(Sn.P1, Snp1.P0));
                }
            }
            message += "\r\n\t\t\t\t ** Région terminée sans erreur **";


            message += "\r\n\t\t\t\t ** Région simplification **";
            // The final loop takes each segment's start point, so each vertex is a trimmed join or
            // a bridge end.
            Boucle banco_1 = new Boucle(new List<Coordonnee>());
            foreach (Segment2D s2d in segmentsSortants)
                banco_1.listeSommets.Add(s2d.P0);
            // Stretching and trimming can make the outline cross itself; SimplifiePolygonesCroises
            // removes such crossings, keeping the larger-area part.
            Boucle banco_2 = SimplifiePolygonesCroises(banco_1);
            message += "\r\n\t\t\t\t ** Région terminée **";

            // Sortie du contour
            if (afficheMessages == true)
                GestionnaireStreamWriter.EcritStreamWriter(message);

            return banco_2;
        }

        // Décalage d'un boundarySegment d'après son type
        // Si pas de trouvaille de l'épaisseur du mur, considère une région pour le dire et pour la prochaine partie. A activer en bool dans les prochaines utilisations
        internal Segment2D DecaleCourbe(BoundarySegment bs, Boucle contour, bool afficheMessages = false)
        {
            // Moves one boundary segment outward, perpendicular to itself, by a distance chosen
            // from the bounding element's category: the summed width of the wall and of any walls
            // layered against it, 60 cm for a roof, 40 cm for a room or space separation line, 0
            // otherwise. A segment whose element cannot be found comes back unmoved. Only the end
            // points are used, so an arc is handled as its chord.
            string message = "\r\n\t\t\t Vérification DécaleCourbe";

            Curve curveBs = bs.GetCurve();
            Coordonnee P0 = new Coordonnee(curveBs.GetEndPoint(0));
            Coordonnee P1 = new Coordonnee(curveBs.GetEndPoint(1));
            Segment2D segmentReturn = new Segment2D(P0, P1);

            //Recherche de l'élément
            ElementId idElement = bs.ElementId;
            message += String.Format(" pour l'élément {0}", idElement.IntegerValue);
            // Falls back to LinkElementId when the bounding element lives in a linked document. A
            // wall of a link gives the link instance as ElementId; the wall is then looked up in
            // that link's document.
            Element element = _documentLie.GetElement(idElement);
            RevitLinkInstance lienDelimitant = element as RevitLinkInstance;
            if (element == null || lienDelimitant != null)
            {
                idElement = bs.LinkElementId;
                element = lienDelimitant == null ? _documentLie.GetElement(idElement) : lienDelimitant.GetLinkDocument()?.GetElement(idElement);
                if (element == null)
                {
                    // On retourne une segment 2D de même dim que la piece delimitante initiale en l'état (surface parallèle équivalente non calculée)
                    message += "\r\n\t\t\t Element responsable du morceau de contour pas trouvé.";
                    if (afficheMessages == true)
                        GestionnaireStreamWriter.EcritStreamWriter(message);
                    return segmentReturn;
                }
            }

            // Calcul du vecteur orthogonal pour le cas d'un objet autre qu'un mur
            Coordonnee ortho = new Coordonnee((P1 - P0).Y, -(P1 - P0).X);
            // ortho is the side direction turned a quarter turn clockwise in plan, (dx, dy) giving
            // (dy, -dx), then scaled to unit length. Example: a side running along +X gives (0,
            // -1).
            ortho = ortho / ortho.longueur;

            // Determination de ortho pointant vers l'exterieur de la boucle en cas d'erreur
            Coordonnee point = (P0 + P1) * 0.5;
            // The direction is tested with a point 1 cm off the side's midpoint: if that point
            // falls inside the room loop, ortho points into the room and is reversed, so the
            // offset goes outward.
            if (contour.PointInterieurBoucle(point + ortho * UnitUtils.ConvertToInternalUnits(1, DisplayUnitType.DUT_CENTIMETERS)))
                ortho *= -1;

            message += string.Format("\r\n\t\t\t Vecteur orthogonal vers l'extérieur calculé : {0}", ortho);

            // Offset maison 
            double offset = 0;

            // Cas d'un mur
            if (element.Category.Id == _documentHote.Settings.Categories.get_Item(BuiltInCategory.OST_Walls).Id)
            {
                //détection du type de mur
                Wall mur = element as Wall;
                message += "\r\n\t\t\t Cas d'un mur";

                // Layered wall search: the width of the wall itself is added, then
                // RechercheMursFeuilletes looks for a parallel wall touching it along this side;
                // if one is found, its width is added on the next turn and the search goes on from
                // it. listeMursTraites keeps the chain from returning to a wall already counted.
                // Example: a 20 cm wall with a 5 cm lining against it gives an offset of 25 cm.
                List<Tuple<ElementId, Segment2D>> couplesInterieurs = new List<Tuple<ElementId, Segment2D>>();
                List<ElementId> listeMursTraites = new List<ElementId>() { mur.Id };
                ElementId idMT = mur.Id;
                // Boucle de recherche de murs feuilletés
                for (int i = 0; ; i++)
                {
                    // Récupération de l'épaisseur d'un mur (dans son document, celui d'un lien au besoin)
                    Wall murBuff = mur.Document.GetElement(idMT) as Wall;
                    // The wall is read from its own document, which can be a link reached through
                    // the room boundary, so its width is found even when it is not in
                    // _documentLie.
                    offset += murBuff.WallType.Width;
                    message += string.Format(" - ajout de l'épaisseur d'un mur {0}cm", UnitUtils.ConvertFromInternalUnits(murBuff.WallType.Width, DisplayUnitType.DUT_CENTIMETERS));

                    // The layered search below only runs when the wall belongs to _documentLie,
                    // since RechercheMursFeuilletes reads walls from that document only; a wall
                    // from another document adds its own width and ends the chain.
                    if (afficheMessages == true)
                        GestionnaireStreamWriter.EcritStreamWriter(ref message);

                    // On cherche le mur feuilleté inférieur (parmi les murs du document traité seulement)
                    if (mur.Document.PathName == _documentLie.PathName && RechercheMursFeuilletes(idMT, out couplesInterieurs))
                    {
                        message += "\r\n\t\t\t\t Recherche de murs feuilletés en cours";
                        int feuillet = -1;
                        int compteurFeuillet = -1;
                        // Candidates already counted, or whose overlap with this room side shrinks
                        // to a point once projected onto the side and back, are skipped. If
                        // several remain, the last one in the list wins.
                        foreach (Tuple<ElementId, Segment2D> tuple in couplesInterieurs)
                        {
                            compteurFeuillet++;
                            if (listeMursTraites.Contains(tuple.Item1))
                                continue;

                            Coordonnee pInt0 = tuple.Item2.P0;
                            Coordonnee projP0 = tuple.Item2.Projection(segmentReturn.Projection(pInt0));
                            Coordonnee pInt1 = tuple.Item2.P1;
                            Coordonnee projP1 = tuple.Item2.Projection(segmentReturn.Projection(pInt1));

                            if ((projP0 - projP1).longueur < UTILS.MesDonnees.tolerance)
                            {
                                continue;
                            }

                            feuillet = compteurFeuillet;
                        }

                        // Si aucun mur n'est trouvé, on présume que le mur actuel est le dernier du groupe et on arrête la boucle
                        if (feuillet == -1)
                        {
                            break;
                        }

                        // Sinon actualisation des données		
                        idMT = couplesInterieurs[feuillet].Item1;
                        listeMursTraites.Add(couplesInterieurs[feuillet].Item1);
                        message += string.Format(" - mur feuilleté trouvé : {0}", idMT);
                    }
                    else
                    {
                        break;
                    }
                }

            }

            // Cas d'une Toiture (offset de 60cm pour toiture-terasses)
            else if (element.Category.Id == _documentHote.Settings.Categories.get_Item(BuiltInCategory.OST_Roofs).Id)
            {
                offset = UnitUtils.ConvertToInternalUnits(60, DisplayUnitType.DUT_CENTIMETERS);
                message += "\r\n\t\t\t Cas d'une toiture";
            }

            // Cas d'un separateur de type espace allonge (offset de 40cm) ou piece
            else if (
                element.Category.Id == _documentHote.Settings.Categories.get_Item(BuiltInCategory.OST_RoomSeparationLines).Id
                || element.Category.Id == _documentHote.Settings.Categories.get_Item(BuiltInCategory.OST_MEPSpaceSeparationLines).Id)
            {
                offset = UnitUtils.ConvertToInternalUnits(40, DisplayUnitType.DUT_CENTIMETERS);
                message += "\r\n\t\t\t Cas d'un séparateur pièce / espace";
            }

            else
                offset = 0;

            message += string.Format("\r\n\t\t\t Offset calculé = {0}cm", UnitUtils.ConvertFromInternalUnits(offset, DisplayUnitType.DUT_CENTIMETERS));




            // Retour du segment décalé de l'offset
            Coordonnee PointRetour0 = P0 + ortho * offset;
            Coordonnee PointRetour1 = P1 + ortho * offset;
            if (afficheMessages == true)
                GestionnaireStreamWriter.EcritStreamWriter(message);

            return new Segment2D(PointRetour0, PointRetour1);

        }

        // Fonction de recherche de mur feuilleté
        internal bool RechercheMursFeuilletes(ElementId idMur, out List<Tuple<ElementId, Segment2D>> sortie, bool afficheMessages = false)
        {
            // Déclaration de sortie
            string message = "\r\n\t\t\t\t **--** Vérification de RechercheMursFeuilletes **--**\r\n\t\t\t\t\t *-* Initialisation";
            // Finds walls of _documentLie that stand flat against the given wall: parallel to it,
            // with centre lines half the sum of the two widths apart, and overlapping it along its
            // length. Each hit is returned with the overlap projected onto that wall. Returns
            // false only when the wall's location is not a straight line or, in a link, its level
            // is missing; otherwise true, even with an empty list.
            sortie = new List<Tuple<ElementId, Segment2D>>();

            //Récupération de l'épaisseur du mur initial
            Wall mur = _documentLie.GetElement(idMur) as Wall;
            // idMur must be a wall of _documentLie; a wall of another document gives null above
            // and throws here.
            double w1 = mur.WallType.Width;

            //Récupération de la locationLine
            Line LocLine = (mur.Location as LocationCurve).Curve as Line;
            if (LocLine == null)
                return false;
            Segment2D murInita = new Segment2D(LocLine);

            message += "\r\n\t\t\t\t\t LocLine récupérée";

            // Recherche des murs parallèles au mur précédent . On prend l'angle depuis X (Y ne pouvant pas être utilisé car Y infini)
            // Les angles sont tous positifs (d'ou le filtre avec Pi et Pi/2)
            double angleLocLine = LocLine.Direction.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ) % Math.PI;
            // AngleOnPlaneTo gives an angle from 0 to 2π, so % π folds opposite directions
            // together and the line's angle ends in [0, π). Example: a wall drawn along −X gives
            // π, folded to 0 like a wall drawn along +X.
            if (angleLocLine < 0) angleLocLine += Math.PI;

            message += "\r\n\t\t\t\t\t Direction du mur récupérée";

            // Récupération de la base d'élévation max du mur et de la sommet min
            IEnumerable<Element> allWalls = null;
            double elevMin = 0;
            double elevMax = 0;


            // In the host, candidates are the walls gathered for the current view. In a link, all
            // walls are gathered and a height band is used instead: from the wall's level
            // elevation up to 150 cm above it.
            if (_documentLie.PathName == _documentHote.PathName)
                allWalls = new FilteredElementCollector(_documentLie, _vue.Id).OfCategory(BuiltInCategory.OST_Walls);
            else
            {
                allWalls = new FilteredElementCollector(_documentLie).OfCategory(BuiltInCategory.OST_Walls);

                Level thisWallLvl = _documentLie.GetElement(mur.LevelId) as Level;

                if (thisWallLvl == null)
                    return false;

                elevMin = thisWallLvl.Elevation;
                elevMax = elevMin + UnitUtils.ConvertToInternalUnits(150, DisplayUnitType.DUT_CENTIMETERS);
                message += string.Format("\r\n\t\t\t\t\t Elevations min ({0}) et max ({1}) calculées.", UnitUtils.ConvertFromInternalUnits(elevMin, DisplayUnitType.DUT_METERS),
                    UnitUtils.ConvertFromInternalUnits(elevMax, DisplayUnitType.DUT_METERS));
            }




            message += "\r\n\t\t\t\t\t *-* Filtration des murs *-*";
            // Filtration selon l'angle et la LocLine
            List<ElementId> murSelects = new List<ElementId>();
            foreach (Element elt in allWalls)
            {
                message += string.Format(" {0}", elt.Id.IntegerValue);
                if (elt.Id == idMur)
                    continue;

                Wall murBuff = elt as Wall;
                if (murBuff == null)
                {
                    continue;
                }

                Curve curveTest = (murBuff.Location as LocationCurve).Curve;
                Line LocLineBuff = curveTest as Line;
                if (LocLineBuff == null)
                {
                    continue;
                }

                double angleLocLineBuff = LocLineBuff.Direction.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ) % Math.PI;
                if (angleLocLineBuff < 0) angleLocLineBuff += Math.PI;

                // Example of the wrap case: angles of 0.001 and π − 0.001 rad differ by nearly π
                // yet belong to parallel walls, and filtrePI or filtre2PI then keeps the pair.
                bool filtreAngle = Math.Abs(angleLocLineBuff - angleLocLine) > UTILS.MesDonnees.angleTolerance;
                bool filtrePI = Math.PI - angleLocLineBuff < UTILS.MesDonnees.angleTolerance && angleLocLine < UTILS.MesDonnees.angleTolerance;
                bool filtre2PI = Math.PI - angleLocLine < UTILS.MesDonnees.angleTolerance && angleLocLineBuff < UTILS.MesDonnees.angleTolerance;
                // A wall is skipped when its angle differs, unless the two angles only lie on
                // either side of the 0/π wrap.
                if (filtreAngle && !filtrePI && !filtre2PI)
                {
                    continue;
                }

                // Height filter, links only: a candidate whose level is above elevMax, or whose
                // highest upward-facing face lies below elevMin, is skipped.
                if (_documentHote.PathName != _documentLie.PathName)
                {
                    Level thisWallLvl = _documentLie.GetElement(murBuff.LevelId) as Level;
                    if (thisWallLvl == null)
                    {
                        continue;
                    }
                    double elevBasse = thisWallLvl.Elevation;

                    if (Math.Abs(elt.Id.IntegerValue - 1192192) < 1)
                        message += String.Format("\r\n\t\t\t\t\t Mur {0} elevBasse {1}", elt.Id, elevBasse);

                    if (elevBasse > elevMax)
                    {
                        continue;
                    }
                    // Boucle elevation max : Utilise Geo car et c'est pas bon (elev et slope marchent pas) : 
                    GeometryElement geoElt = murBuff.get_Geometry(new Options());
                    double maxZ = -1e12;
                    // maxZ is the highest Z among faces whose normal points up (dot product with Z
                    // at least the tolerance), each evaluated at its (0, 0) parameter point; a
                    // wall with no solid keeps -1e12 and is dropped.
                    foreach (GeometryObject geoObj in geoElt)
                    {
                        Solid sol = geoObj as Solid;
                        if (sol == null)
                            continue;
                        foreach (Face fc in sol.Faces)
                        {
                            XYZ furNor = fc.ComputeNormal(new UV());
                            if (furNor.DotProduct(XYZ.BasisZ) < MesDonnees.tolerance)
                                continue;

                            double currentZ = fc.Evaluate(new UV()).Z;
                            if (currentZ > maxZ)
                                maxZ = currentZ;
                        }
                    }
                    if (maxZ < elevMin)
                    {
                        continue;
                    }
                }


                murSelects.Add(elt.Id);
            }
            message += string.Format("\r\n\t\t\t\t\t Résultat de la filtration : {0} murs ; murs filtrés : ", murSelects.Count());
            foreach (ElementId elt in murSelects)
                message += string.Format("{0} ", elt.IntegerValue);


            message += "\r\n\t\t\t\t\t *-* Calcul des distances et murs en face *-*";
            // Calcul des distances pour l'ensemble des murs filtrés
            foreach (ElementId murSlct in murSelects)
            {
                //Calcul de la distance entre le projeté orthogonal de P0 et P0
                Wall mursl = _documentLie.GetElement(murSlct) as Wall;
                double w2 = mursl.WallType.Width;
                // Two walls standing face to face have centre lines (w1 + w2) / 2 apart. Example:
                // a 20 cm wall and a 10 cm lining need 15 cm between centre lines; any other
                // spacing beyond MesDonnees.tolerance rejects the candidate.
                double distNecessaire = (w1 + w2) * 0.5;

                Line intLoc = (mursl.Location as LocationCurve).Curve as Line;
                Segment2D feuillet_i = new Segment2D(intLoc);

                // Boucle de controle de la distance
                Coordonnee feuillet_i_P0 = feuillet_i.P0;
                // The spacing is measured from the candidate's start point to its projection on
                // the first wall's line; with parallel walls that is the distance between the
                // lines.
                double distanceReelle = (murInita.Projection(feuillet_i_P0, true) - feuillet_i_P0).longueur;

                if (Math.Abs(distanceReelle - distNecessaire) > MesDonnees.tolerance)
                {
                    continue;
                }

                // Boucle de remplissage de la liste d'elements avec distances réellement remplies
                Coordonnee feuillet_i_P1 = feuillet_i.P1;
                // Projecting the candidate's ends onto the first wall and back gives the part of
                // the candidate that faces it; a result shorter than the tolerance means no usable
                // overlap and the candidate is dropped.
                Coordonnee projP0 = feuillet_i.Projection(murInita.Projection(feuillet_i_P0, false), false);
                Coordonnee projP1 = feuillet_i.Projection(murInita.Projection(feuillet_i_P1, false), false);

                if ((projP0 - projP1).longueur < MesDonnees.tolerance)
                {
                    continue;
                }

                sortie.Add(new Tuple<ElementId, Segment2D>(murSlct, new Segment2D(projP0, projP1)));
            }
            message += "\r\n\t\t\t\t\t Associations réalisées : ";
            foreach (Tuple<ElementId, Segment2D> tuple in sortie)
                message += String.Format("{0} - {1} **--** ", tuple.Item1.IntegerValue, tuple.Item2);

            if (afficheMessages == true)
                GestionnaireStreamWriter.EcritStreamWriter(message);

            return true;
        }

        // Fonction de traitement des contours croisés
        internal Boucle SimplifiePolygonesCroises(Boucle contourSegments, bool afficheMessage = false)
        {
            // Removes self-crossings from a loop. Every pair of sides is tested; for each
            // crossing, the side list is cut at the crossing into two loops and only the one of
            // larger area is kept. A crossing whose sides were removed by an earlier cut is
            // skipped. The surviving sides' start points form the result, which is then simplified
            // by Douglas-Peucker.
            string message = string.Format("\r\n\t\t ** Vérification de SimplifiePolygonesCroises pour le contour ayant {0} sommets", contourSegments.Count());

            // Détection des croisements
            message += "\r\n\t\t\t Détection des croisements.";
            List<Tuple<int, int, Coordonnee>> indicesIntersections = new List<Tuple<int, int, Coordonnee>>();
            // Cote(i) is used as the side starting at vertex i; each pair is tested once with i <
            // j, so n sides give n(n−1)/2 tests.
            for (int i = 0; i < contourSegments.Count() - 1; i++)
            {
                Segment2D segmentI = contourSegments.Cote(i);
                for (int j = i + 1; j < contourSegments.Count(); j++)
                {
                    Segment2D segmentJ = contourSegments.Cote(j);

                    Coordonnee ptIntersect = segmentI.Intersection(segmentJ);
                    if (ptIntersect == null)
                        continue;
                    message += string.Format("\r\n\t\t\t\t Intersection non nulle pour i={0} et j={1}", i, j);

                    // Sides count as parallel when their direction dot product is within tolerance
                    // of +1 or −1. They are kept only when segmentI's start lies over segmentJ and
                    // the projected overlap has length; the point recorded is then the projection
                    // of segmentI's end.
                    if (segmentI.Direction.ProduitScalaire(segmentJ.Direction) > 1 - UTILS.MesDonnees.tolerance
                        || segmentI.Direction.ProduitScalaire(segmentJ.Direction) < -1 + UTILS.MesDonnees.tolerance)
                    { //Cas de segments parallèles
                        message += " - cas segments parallèles";
                        Coordonnee cross = segmentI.Projection(segmentJ.Projection(segmentI.P0));
                        Coordonnee cross_2 = segmentI.Projection(segmentJ.Projection(segmentI.P1));
                        if ((cross - cross_2).longueur > UTILS.MesDonnees.tolerance
                            && ((cross - segmentJ.Projection(segmentI.P0)).longueur) < UTILS.MesDonnees.tolerance)
                        {
                            indicesIntersections.Add(new Tuple<int, int, Coordonnee>(i, j, cross_2));
                            message += string.Format(", tuple ajouté {0},  {1}, {2}", i, j, cross_2);
                        }


                    }
                    else if (!(j == i + 1 && (ptIntersect - segmentI.P1).longueur < UTILS.MesDonnees.tolerance)
                             && !(i == 0 && j == contourSegments.Count() - 1 && (ptIntersect - segmentI.P0).longueur < UTILS.MesDonnees.tolerance))
                    {

                        // Non-parallel crossings are recorded except the corner shared by
                        // consecutive sides: side i meeting side i+1 at i's end, and the last side
                        // meeting the first at the first side's start.
                        indicesIntersections.Add(new Tuple<int, int, Coordonnee>(i, j, ptIntersect));
                        message += string.Format(" - cas segments sécants, tuple ajouté {0},  {1}, {2}", i, j, ptIntersect);
                    }
                }
            }
            message += "\r\n\t\t\t Croisements détectés : ";
            foreach (Tuple<int, int, Coordonnee> tuple in indicesIntersections)
                message += string.Format("\r\n\t\t\t\t Croisement détecté avec i={0}, j={1}, XYZ={2}", tuple.Item1, tuple.Item2, tuple.Item3);

            if (afficheMessage == true)
                GestionnaireStreamWriter.EcritStreamWriter(ref message);




            // Traitement sur le dictionnaire triée qui sera retourné
            SortedDictionary<int, Segment2D> dicoContours = new SortedDictionary<int, Segment2D>();

            // Construction du dictionnaire à partir de la liste de segments
            for (int i = 0; i < contourSegments.Count(); i++)
                dicoContours.Add(i, contourSegments.Cote(i));

            // Traitement des croisements sur le nouveau dictionnaire
            message += "\r\n\t\t\t Traitement des croisements ";
            // Crossings are handled in the order found, on a shrinking dictionary whose keys keep
            // their original side numbers, so each crossing can be checked against what is left.
            foreach (Tuple<int, int, Coordonnee> tuple in indicesIntersections)
            {
                message += string.Format("\r\n\t\t\t\t Traitement du croisement i={0}, j={1}, XYZ={2} ", tuple.Item1, tuple.Item2, tuple.Item3);

                // Par la procédure : on supprime les deux segments traités de la liste des segments traités :
                if (!dicoContours.Keys.Contains(tuple.Item1) || !dicoContours.Keys.Contains(tuple.Item2))
                {
                    message += " -- croisement passé car un croisement précédent est en interaction avec celui-ci";
                    continue;
                }

                //on fabrique deux nouveaux dictionnaires d'après le point intersection
                SortedDictionary<int, Segment2D> dicoTemp_1 = new SortedDictionary<int, Segment2D>();
                SortedDictionary<int, Segment2D> dicoTemp_2 = new SortedDictionary<int, Segment2D>();

                // Cas ou la frontiere est composée de k / k+1
                int k = tuple.Item1;
                // kp1 is the key after k, wrapping to 0 when k equals the current count minus one;
                // if that key was already removed, the crossing is skipped.
                int kp1 = (k == dicoContours.Count() - 1) ? 0 : k + 1;
                if (!dicoContours.Keys.Contains(kp1))
                {
                    continue;
                }


                // Crossing between a side and the next one: those two sides alone form one loop
                // and the rest the other, and the larger area wins.
                if (tuple.Item2 == kp1)
                {
                    // segments i et i+1 sont à inverser
                    message += " - Cas aller retour sur même segment";
                    foreach (int elt in dicoContours.Keys)
                    {
                        if (elt != k && elt != kp1)
                            dicoTemp_1.Add(elt, dicoContours[elt]);
                        else
                            dicoTemp_2.Add(elt, dicoContours[elt]);
                    }
                }
                else
                {
                    // Cas normal : on découpe selon les indices des croisements traités, 
                    // on remplace les segments k et kp1 par un de longueur différente selon, ie k+1 a k et kp1 à l+1 on remplace k par k/IntersectXYZ et kp1 par l/IntersectXYZ
                    for (int i = 0; i < dicoContours.Keys.Count(); i++)
                    {
                        // Example: sides 0 to 5 with side 1 crossing side 4 at X. Loop 1 keeps
                        // sides 0 and 5, side 1 up to X and side 4 from X; loop 2 keeps side 1
                        // from X, sides 2 and 3, and side 4 up to X. Pieces shorter than the
                        // tolerance are not kept.
                        int kBuff = dicoContours.Keys.ElementAt(i);
                        if (kBuff < tuple.Item1 || kBuff > tuple.Item2)
                        {
                            dicoTemp_1.Add(kBuff, dicoContours[kBuff]);
                        }
                        else if (kBuff == tuple.Item1)
                        {
                            if ((dicoContours[kBuff].P0 - tuple.Item3).longueur > UTILS.MesDonnees.tolerance)
                                dicoTemp_1.Add(kBuff, new Segment2D(dicoContours[kBuff].P0, tuple.Item3));
                            if ((dicoContours[kBuff].P1 - tuple.Item3).longueur > UTILS.MesDonnees.tolerance)
                                dicoTemp_2.Add(kBuff, new Segment2D(tuple.Item3, dicoContours[kBuff].P1));
                        }
                        else if (kBuff == tuple.Item2)
                        {
                            if ((dicoContours[kBuff].P0 - tuple.Item3).longueur > UTILS.MesDonnees.tolerance)
                                dicoTemp_2.Add(kBuff, new Segment2D(dicoContours[kBuff].P0, tuple.Item3));
                            if ((dicoContours[kBuff].P1 - tuple.Item3).longueur > UTILS.MesDonnees.tolerance)
                                dicoTemp_1.Add(kBuff, new Segment2D(tuple.Item3, dicoContours[kBuff].P1));
                        }
                        else
                        {
                            dicoTemp_2.Add(kBuff, dicoContours[kBuff]);
                        }
                    }
                }

                // Extraction des boucles
                message += string.Format("\r\n\t\t\t\t Boucles construites, b1 a {0} segments et b2 {1} ", dicoTemp_1.Count, dicoTemp_2.Count());
                List<Coordonnee> listeBoucle_1 = new List<Coordonnee>();
                foreach (Segment2D sg in dicoTemp_1.Values)
                    listeBoucle_1.Add(sg.P0);

                List<Coordonnee> listeBoucle_2 = new List<Coordonnee>();
                foreach (Segment2D sg in dicoTemp_2.Values)
                    listeBoucle_2.Add(sg.P0);

                // Each loop is rebuilt from its sides' start points; the one with larger area
                // replaces dicoContours, and equal areas go to loop 2.
                Boucle b1 = new Boucle(listeBoucle_1);
                Boucle b2 = new Boucle(listeBoucle_2);

                // Comparaison des boucles et sélection de la boucle d'aire max
                if (b1.aire > b2.aire)
                    dicoContours = dicoTemp_1;
                else
                    dicoContours = dicoTemp_2;
            }
            message += string.Format("\r\n\t\t ** Région finalisation, le contour a {0} segments **", dicoContours.Count());

            List<Coordonnee> listeCoordonnees = new List<Coordonnee>();
            foreach (Segment2D s2d in dicoContours.Values)
                listeCoordonnees.Add(s2d.P0);

            Boucle contourRetour = new Boucle(listeCoordonnees);
            // Final simplification with MesDonnees.toleranceDouglasPeucker on the rebuilt loop.
            contourRetour.SimplificationDouglasPeucker(UTILS.MesDonnees.toleranceDouglasPeucker, false);
            message += string.Format("\r\n\t\t ** Région terminée, contour simplifié à {0} segments **", contourRetour.Count());
            if (afficheMessage == true)
                GestionnaireStreamWriter.EcritStreamWriter(message);

            return contourRetour;
        }


        // Méthode de fusion de deux boucles de segments
        internal Boucle SommeContours(Dictionary<ElementId, Boucle> listeContours, bool afficheMessages = false)
        {
            // Merges room loops into a single outline with NetTopologySuite. Null and near-zero
            // loops are removed from the passed dictionary itself, then rooms are added one by one
            // to a growing union as long as they intersect it and the union stays one larger
            // polygon. If a pass joins only one room and covers less than a third of the total
            // room area, it restarts from a rotated order, up to four times. Returns the union's
            // outer ring after Visvalingam simplification, or null when nothing is left.
            string message = "\r\n\t\t\t ** Vérification de SommeContours";
            List<ElementId> echu = listeContours.Keys.ToList();
            int nbDemarrages = 0;
            double aireTotaleDesPieces = 0;
            List<ElementId> idAEliminer = new List<ElementId>();

            // Elimination des boucles sans riens
            for (int i = 0; i < listeContours.Keys.Count(); i++)
            {
                // Ids are collected first and removed afterwards, so the index walk over the
                // dictionary is not disturbed.
                if (listeContours.Values.ElementAt(i) == null || listeContours.Values.ElementAt(i).aire < UTILS.MesDonnees.tolerance)
                    idAEliminer.Add(listeContours.Keys.ElementAt(i));
            }
            foreach (ElementId id in idAEliminer)
            {
                listeContours.Remove(id);
                echu.Remove(id);
            }

            // Calcul de la surface totale des pieces
            foreach (ElementId clePiece in listeContours.Keys)
            {
                // aireTotaleDesPieces sums the kept loops' areas, overlaps counted twice; it
                // serves only the one-third restart test.
                aireTotaleDesPieces += listeContours[clePiece].aire;
            }

            // Boucle de sommation des éléments avec démarrages cas par cas
            while (true)
            {
                int compteur1 = 0;
                int compteur2 = 0;
                NetTopologySuite.Geometries.Polygon polyUnion = null;

                double aireRect = 0;
                int nbRasses = 0;
                int nbReste = echu.Count;
                // compteur2 is the position in echu being tried and compteur1 counts wraps back to
                // the start; the pass ends when echu is empty or after four wraps. A merged room
                // is removed from echu, so the same compteur2 then points at the next one.
                while (echu.Count() > 0 && compteur1 < 4)
                {
                    //prise du premier de la liste
                    ElementId eltI = echu.ElementAt(compteur2);
                    Boucle monPoly1 = listeContours[eltI];

                    message += string.Format("\r\n\t\t\t\t Compteur = {0} - traitement de la pièce d'Id {1} et de surface {2}", compteur2, eltI, UnitUtils.ConvertFromInternalUnits(monPoly1.aire, DisplayUnitType.DUT_SQUARE_METERS));

                    // Nouveau polygone
                    NetTopologySuite.Geometries.Coordinate[] coords = new NetTopologySuite.Geometries.Coordinate[monPoly1.listeSommets.Count() + 1];
                    for (int i = 0; i < monPoly1.listeSommets.Count(); i++)
                        coords[i] = monPoly1.listeSommets[i].ConvertitGeo();

                    // A NetTopologySuite LinearRing must be closed, so the first coordinate is
                    // repeated at the end.
                    coords[monPoly1.listeSommets.Count()] = coords[0];

                    NetTopologySuite.Geometries.LinearRing contourPoly1 = new NetTopologySuite.Geometries.LinearRing(coords);
                    NetTopologySuite.Geometries.Polygon newPoly = new NetTopologySuite.Geometries.Polygon(contourPoly1);

                    // The first room tried seeds the union, whatever its size or position.
                    if (polyUnion == null)
                    {
                        polyUnion = newPoly;
                        aireRect = polyUnion.Area;
                        echu.Remove(eltI);
                        message += String.Format(" - première pièce, traitée - polygone union d'aire {0}", UnitUtils.ConvertFromInternalUnits(aireRect, DisplayUnitType.DUT_SQUARE_METERS));
                        nbRasses++;
                        nbReste--;
                        continue;
                    }

                    if (polyUnion.Intersects(newPoly))
                    {
                        // When the union is not a single Polygon the cast gives null and the room
                        // is left for a later try. The area must also grow, so a room lying wholly
                        // inside the union stays in echu.
                        NetTopologySuite.Geometries.Polygon polyTempo = polyUnion.Union(newPoly) as NetTopologySuite.Geometries.Polygon;
                        if (polyTempo != null && polyTempo.Area > aireRect)
                        {
                            polyUnion = polyTempo;
                            aireRect = polyUnion.Area;
                            echu.Remove(eltI);
                            // After a removal, compteur2 equal to the new count means it ran past
                            // the end, so it wraps to 0 and counts one wrap.
                            if (compteur2 == echu.Count())
                            {
                                compteur2 = 0;
                                compteur1++;
                            }
                            message += String.Format(" - traitée - polygone union d'aire {0}", UnitUtils.ConvertFromInternalUnits(aireRect, DisplayUnitType.DUT_SQUARE_METERS));
                            nbRasses++;
                            nbReste--;
                        }
                        else
                        {
                            message += String.Format(" - NON traitée car aire du polygoneUnion inférieure à l'aire du premier polygone ({0})", UnitUtils.ConvertFromInternalUnits(aireRect, DisplayUnitType.DUT_SQUARE_METERS));
                            // A skipped room moves compteur2 on by one, or back to 0 with one more
                            // wrap when it was the last.
                            if (compteur2 == echu.Count() - 1)
                            {
                                compteur2 = 0;
                                compteur1++;
                            }
                            else
                                compteur2++;
                        }
                    }
                    else
                    {
                        message += " - NON traitée car polygones disjoints";
                        if (compteur2 == echu.Count() - 1)
                        {
                            compteur2 = 0;
                            compteur1++;
                        }
                        else
                            compteur2++;

                    }

                    if (afficheMessages == true)
                        GestionnaireStreamWriter.EcritStreamWriter(ref message);

                }
                message = String.Format("\r\n\t\t\t\t Fin de sommation. {0} pièces traitées, {1} pièces restant à traiter", nbRasses, nbReste);
                // Cas SPE : si le polygone n'occupe pas plus d'1/3 des pieces : à recalculer
                // ALgo -> refaire une boucle avec le coin des pieces compris : toutes les pièces sont comprises dans un rectangle : lors que de la constitution du polygone on décale le coin du rectangle
                // Lors du dernier calcul on choisit le polygone le plus grand
                int nbDecalages = 4; // Correspond au nombre de démarrages imaginables, ie les 4 coins d'un rectangle

                // Restart test. Example: six rooms totalling 60 m² where the pass joins only the
                // seed, of 15 m² (under 20 m²): the list is rebuilt and shifted by (6 % 4) × 1 =
                // 2, so the next pass starts from the third room; a second restart shifts by 4. At
                // most four restarts are made, after which the last union is used.
                if (aireRect < aireTotaleDesPieces / 3 && nbRasses == 1 && nbDemarrages < nbDecalages)
                {
                    nbDemarrages += 1;
                    message += String.Format("\r\n\t\t\t Cas d'un redémarrage, nbDemarrages = {0}", nbDemarrages);

                    // Recuperation de la liste des ids pour effectuer le decalage
                    echu = listeContours.Keys.ToList();


                    int nbDecalage = (echu.Count() % nbDecalages) * nbDemarrages;
                    message += String.Format(" et nbDecalage = {0}", nbDecalage);

                    // The shift moves the first id to the end nbDecalage times.
                    for (int i = 0; i < nbDecalage; i++)
                    {
                        ElementId buffId = echu.ElementAt(0);
                        echu.Remove(buffId);
                        echu.Add(buffId);
                    }
                    message += "\r\n\t\t\t Liste après décalage des éléments : ";
                    foreach (ElementId id in echu)
                        message += string.Format(" {0}", id.IntegerValue);

                    if (afficheMessages == true)
                        GestionnaireStreamWriter.EcritStreamWriter(ref message);
                    continue;
                }

                // polyUnion is null only when no loop was left after pruning, since any non-empty
                // list seeds it.
                if (polyUnion == null)
                    return null;

                // Tesselation du poly
                Boucle boucSortie = new Boucle(new List<Coordonnee>());
                // Only the outer ring is taken, not the holes the rooms may enclose. NTS coordinates
                // repeat the first point at the end, so the loop has one duplicate vertex before
                // simplification.
                NetTopologySuite.Geometries.Coordinate[] contourAppartement = polyUnion.ExteriorRing.Coordinates;

                foreach (NetTopologySuite.Geometries.Coordinate cord in contourAppartement)
                    boucSortie.listeSommets.Add(new Coordonnee(cord));

                message += string.Format("\r\n\t\t\t\t Contour avant simplification à {0} côtés, aire {1}", boucSortie.Count(), UnitUtils.ConvertFromInternalUnits(boucSortie.aire, DisplayUnitType.DUT_SQUARE_METERS));
                // Visvalingam-style simplification with a threshold of 0.05 m², converted to
                // internal units.
                boucSortie.SimplificationVisvalingam(UnitUtils.ConvertToInternalUnits(0.05, DisplayUnitType.DUT_SQUARE_METERS), false);
                message += string.Format("\r\n\t\t\t\t Contour APRES simplification à {0} côtés, aire {1}", boucSortie.Count(), UnitUtils.ConvertFromInternalUnits(boucSortie.aire, DisplayUnitType.DUT_SQUARE_METERS));
                if (afficheMessages == true)
                    GestionnaireStreamWriter.EcritStreamWriter(message);
                return boucSortie;
            }


        }


        // Suppression des gaines
        internal Boucle TraiteGaines(Boucle contour, bool afficheMessage = false)
        {
            // Variables initiales
            string message = string.Format("\r\n\t\t\t **** Vérification TraiteGaines pour un contour à {0} éléments et {1}m² ****",
                contour.Count(), UnitUtils.ConvertFromInternalUnits(contour.aire, DisplayUnitType.DUT_SQUARE_METERS));
            // Removes runs of outline sides, called gaines here, that lie close to a room's face,
            // by joining the sides on either side of each run. For each side it measures the
            // distance to the nearest parallel room face beyond it; sides at 14.5 cm or less form
            // runs, and each run of two sides or more is passed to TraiteGaine. A change is kept
            // only if it adds area, and no more than 2 m². Only room faces within 60 cm give a
            // measured distance; a side with none gets 0.
            double offset_OK = UnitUtils.ConvertToInternalUnits(60, DisplayUnitType.DUT_CENTIMETERS);
            // Sides measured at this distance or less are gaine candidates; larger distances can
            // close a run.
            double offset_Max = UnitUtils.ConvertToInternalUnits(14.5, DisplayUnitType.DUT_CENTIMETERS); //A favoriser au niveau des différents points d'indexation 
            List<Boucle> contourPieces = new List<Boucle>();

            message += "\r\n\t\t\t\t ** Région Construction du dictionnaire d'offset";

            // Recherche epaisseur des murs autour des points d'indexes
            SortedDictionary<int, double> offsetParPointIndex = new SortedDictionary<int, double>();
            for (int i = 0; i < contour.Count(); i++)
            {
                Segment2D currentSegement = contour.Cote(i);

                Dictionary<ElementId, double> buffTri = new Dictionary<ElementId, double>();
                List<ElementId> bufferTri = new List<ElementId>();

                // Rooms are ordered by the distance from their location point to the side's line,
                // nearest first, with an insertion sort in which equal distances keep arrival
                // order. Example: distances 3, 1, 2 give the order 1, 2, 3.
                foreach (ElementId id in _listePieces)
                {
                    XYZ locPiece = (_documentLie.GetElement(id).Location as LocationPoint).Point;
                    Coordonnee cooPiece = new Coordonnee(locPiece);

                    double distance = (currentSegement.Projection(cooPiece) - cooPiece).longueur;

                    buffTri.Add(id, distance);

                    // Tri par distance : chaque pièce entre une fois, devant la première plus lointaine, ou en dernier
                    if (bufferTri.Count() < 1)
                    {
                        bufferTri.Add(id);
                        continue;
                    }

                    int length = bufferTri.Count();
                    bool insert = false;
                    for (int j = 0; j < length && !insert; j++)
                    {
                        if (distance < buffTri[bufferTri[j]])
                        {
                            bufferTri.Insert(j, id);
                            insert = true;
                        }
                    }
                    if (insert == false) bufferTri.Add(id);
                }

                // Distance calculée par pièce et l'on prend la distance minimale (on suppose qu'il y aura un mur compris dans cette distance)
                bool ok = false;
                double distanceMur = 0;
                // Rooms are tried nearest first; the first room with a side parallel to this
                // outline side, overlapping it, with the room's interior on the far side and
                // within 60 cm, gives the side's distance, and the search stops.
                for (int iPiece = 0; iPiece < bufferTri.Count(); iPiece++)
                {
                    SpatialElement spel = _documentLie.GetElement(bufferTri[iPiece]) as SpatialElement;

                    IList<BoundarySegment> segmentsIntBuff = new List<BoundarySegment>();

                    // Every room loop read here is also kept in contourPieces for
                    // TraiteGainePlanCircuit, once per side and room examined, so the list can
                    // repeat loops.
                    Boucle contIntpBuff = ContourInterieurPiece(spel.Id, out segmentsIntBuff, false);
                    contourPieces.Add(contIntpBuff);
                    for (int k = 0; k < contIntpBuff.Count(); k++)
                    {
                        Segment2D segEnCours = contIntpBuff.Cote(k);

                        // A determinant of the two unit directions near zero means parallel sides.
                        if (Math.Abs(currentSegement.Direction.Determinant(segEnCours.Direction)) > UTILS.MesDonnees.tolerance)
                            continue;

                        Coordonnee P0 = segEnCours.P0;
                        Coordonnee P1 = segEnCours.P1;

                        Coordonnee pr0 = segEnCours.Projection(currentSegement.Projection(P0));
                        Coordonnee pr1 = segEnCours.Projection(currentSegement.Projection(P1));

                        if ((pr0 - pr1).longueur < UTILS.MesDonnees.tolerance)
                            continue;

                        Coordonnee ortho = pr0 - currentSegement.Projection(pr0);
                        ortho = ortho / ortho.longueur;

                        // The probe is pushed 2.2 × tolerance beyond the room side, away from the
                        // outline, and must fall inside the room loop.
                        Coordonnee ptIntp = (pr0 + pr1) * 0.5 + ortho * UTILS.MesDonnees.tolerance * 2.2;
                        if (!contIntpBuff.PointInterieurBoucle(ptIntp))
                            continue;

                        distanceMur = (currentSegement.Projection(pr0) - pr0).longueur;
                        if (distanceMur > offset_OK)
                            continue;

                        // distanceMur is the gap between the outline side and the room face found.
                        offsetParPointIndex.Add(i, distanceMur);
                        ok = true;
                        break;
                    }
                    if (ok)
                        break;
                }
                // Par defaut, pas d'offset
                if (!offsetParPointIndex.Keys.Contains(i))
                    offsetParPointIndex.Add(i, 0);
            }

            // Resultat précédent par pt
            message += "\r\n\t\t\t\t Dictionnaire d'offset construit : ";
            foreach (int key in offsetParPointIndex.Keys)
                message += string.Format("\r\n\t\t\t\t\t - ({0}, {1})", key, UnitUtils.ConvertFromInternalUnits(offsetParPointIndex[key], DisplayUnitType.DUT_CENTIMETERS));

            if (afficheMessage == true)
                GestionnaireStreamWriter.EcritStreamWriter(ref message);

            // Recherche des zones d'offset faibles et traitement
            message += "\r\n\t\t\t\t ** Détermination des zones d'offset faible ";
            List<List<int>> zonesSupprGaine = new List<List<int>>();
            List<int> zonesAremplace = new List<int>();
            // Sides are scanned in index order and consecutive low-distance sides gather in
            // zonesAremplace. A high-distance side closes the open run only when the key
            // CotationPieces.EtiquettePrecedente gives for it is already in that run.
            foreach (int idP in offsetParPointIndex.Keys)
            {
                // Cas d'un offset fort donc d'un debut de zone : on ajoute les ids dans les zones a traiter
                if (offsetParPointIndex[idP] > offset_Max)
                {
                    int srch = CotationPieces.EtiquettePrecedente(offsetParPointIndex, idP);
                    if (zonesAremplace.Contains(srch))
                    {
                        zonesSupprGaine.Add(zonesAremplace);
                        zonesAremplace = new List<int>();
                    }
                    continue;
                }

                // Cas des offsets faibles : on sauvegarde l'id
                zonesAremplace.Add(idP);
            }
            // La zone encore ouverte en fin de contour est gardée aussi
            if (zonesAremplace.Count() > 0)
                zonesSupprGaine.Add(zonesAremplace);
            // A run starting at side 0 and a run ending at the last side are one run across the
            // loop's start, so they are merged, last part first. Example: with 10 sides, runs [0,
            // 1] and [8, 9] become [8, 9, 0, 1].
            if (zonesSupprGaine.Count() > 1 && zonesSupprGaine.First().Contains(0) && zonesSupprGaine.Last().Contains(contour.Count() - 1))
            {
                List<int> bufflist = zonesSupprGaine.Last().Union(zonesSupprGaine.First()).ToList();
                zonesSupprGaine.Remove(zonesSupprGaine.Last());
                zonesSupprGaine.Remove(zonesSupprGaine.First());
                zonesSupprGaine.Add(bufflist);
            }

            // Traitement liste de listes de gaines            
            List<List<Segment2D>> listeClassesCoupures = new List<List<Segment2D>>();
            message += "\r\n\t\t\t\t Zones de gaine déterminées : ";
            // Each run is kept as side segments rather than indices, because bNew is replaced
            // after each handled run and the indices would no longer match; the segments are found
            // again in bNew below.
            foreach (List<int> lst in zonesSupprGaine)
            {
                List<Segment2D> newIntList = new List<Segment2D>();
                foreach (int inty in lst)
                    newIntList.Add(contour.Cote(inty));
                listeClassesCoupures.Add(newIntList);

                message += "\r\n\t\t\t\t\t Zone : ";
                foreach (int zoneVal in lst)
                    message += string.Format(" {0}", zoneVal);
            }
            if (afficheMessage == true)
                GestionnaireStreamWriter.EcritStreamWriter(ref message);



            message += "\r\n\t\t\t\t ** Traitement des zones de gaine.";
            Boucle bNew = contour;
            for (int indexZone = 0; indexZone < listeClassesCoupures.Count(); indexZone++)
            {
                // Single-side runs are left as they are.
                if (listeClassesCoupures[indexZone].Count() < 2)
                    continue;

                message += "\r\n\t\t\t\t\t ** Traitement de la zone composée des segments ";
                foreach (Segment2D buffSegment in listeClassesCoupures[indexZone])
                    message += string.Format(" {0}", buffSegment);

                // Détermination de l'id de départ des segments des zones cibles 
                List<int> idZoneD = new List<int>();
                // Each run side is matched to the side of bNew lying on the same line with the
                // longest shared overlap; a run side with no overlap adds no index.
                foreach (Segment2D segTCB in listeClassesCoupures[indexZone])
                {
                    double distanceMax = 0;
                    int idDepart = 0;
                    for (int idLaMerde = 0; idLaMerde < bNew.Count(); idLaMerde++)
                    {
                        Segment2D leSegmentNun = bNew.Cote(idLaMerde);
                        Coordonnee PrP0 = leSegmentNun.Projection(segTCB.P0);
                        Coordonnee PrSegP0 = segTCB.Projection(PrP0);
                        Coordonnee PrP1 = leSegmentNun.Projection(segTCB.P1);
                        Coordonnee PrSegP1 = segTCB.Projection(PrP1);
                        if ((PrP0 - PrSegP0).longueur > UTILS.MesDonnees.tolerance
                            || (PrP1 - PrSegP1).longueur > UTILS.MesDonnees.tolerance
                            || (PrSegP0 - PrSegP1).longueur < UTILS.MesDonnees.tolerance)
                            continue;

                        if ((PrSegP0 - PrSegP1).longueur > distanceMax)
                        {
                            distanceMax = (PrSegP0 - PrSegP1).longueur;
                            idDepart = idLaMerde;
                        }
                    }
                    if (distanceMax > 0)
                    {
                        idZoneD.Add(idDepart);
                    }
                }

                if (afficheMessage == true)
                    GestionnaireStreamWriter.EcritStreamWriter(ref message);
                // TraiteGaine receives the current outline, the matched indices and the room
                // loops, with its log turned on.
                Boucle buff = TraiteGaine(bNew, idZoneD, contourPieces, true);
                message += String.Format("\r\n\t\t\t\t\t Résultat de TraiteGaine : polygone de surface {0}m2 ", UnitUtils.ConvertFromInternalUnits(buff.aire, DisplayUnitType.DUT_SQUARE_METERS))
                        + String.Format("alors que le polygone initial avait une surface de {0}m2", UnitUtils.ConvertFromInternalUnits(bNew.aire, DisplayUnitType.DUT_SQUARE_METERS));
                // Accepted only when the area grows by more than the tolerance and by at most 2
                // m². Example: an 80 m² outline becoming 81.2 m² is kept; 82.5 m² or 79.9 m² is
                // refused and bNew stays as it was.
                if (buff.aire - bNew.aire < UTILS.MesDonnees.tolerance)
                {
                    message += "\r\n\t\t\t\t\t ** Zone NON traitée car surface après traitement inférieure à la surface AVANT traitement.";
                    continue;
                }
                if (buff.aire - bNew.aire > UnitUtils.ConvertToInternalUnits(2, DisplayUnitType.DUT_SQUARE_METERS))
                {
                    message += "\r\n\t\t\t\t\t ** Zone NON traitée car surface après traitement supérieure à plus de 2m² à la surface AVANT traitement.";
                    continue;
                }
                else
                {
                    bNew = buff;
                    bNew.SimplificationDouglasPeucker(UTILS.MesDonnees.toleranceDouglasPeucker, false);
                    message += "\r\n\t\t\t\t\t ** Zone traitée ";
                }
                if (afficheMessage == true)
                    GestionnaireStreamWriter.EcritStreamWriter(ref message);

            }
            message += string.Format("\r\n\t\t\t\t Fin du traitement des gaines, contour faisant à présent {0}m²", UnitUtils.ConvertFromInternalUnits(bNew.aire, DisplayUnitType.DUT_SQUARE_METERS));
            if (afficheMessage == true)
                GestionnaireStreamWriter.EcritStreamWriter(message);

            // Successfull operation
            return bNew;
        }

        /// <summary>
        /// Tries to fill a gaine run with small closed areas of the host plan: near the run's
        /// centre, plan circuits under 1 m² are turned into temporary rooms that are rolled back,
        /// traced, pushed outward and merged into the outline one by one. Each merge is kept if it
        /// grows the area by no more than 4 m². The outline comes back unchanged when the level has
        /// no plan topology or no circuit is near.
        /// </summary>
        internal Boucle TraiteGainePlanCircuit(Boucle contour, List<int> zone, List<Boucle> contourPieces, bool afficheMessage = false)
        {
            // Variables initiales
            string message = "\r\n\t\t\t\t Vérification de TraiteGainePlanCircuit pour la zone :";
            foreach (int index in zone)
                message += string.Format(" {0}", index);

            double maxRallongement = UnitUtils.ConvertToInternalUnits(14.5, DisplayUnitType.DUT_CENTIMETERS);
            double maxDistancePlanCircuit = UnitUtils.ConvertToInternalUnits(200, DisplayUnitType.DUT_CENTIMETERS);
            // Algo TYPE 1 : on réinsert une pièce dans un plan circuit pour faire un politique, la pièce est ensuite supprimée et l'on étudie ce qu'il reste.


            // 1) Calcul du centre de la gaine 
            // (cas le plus courant d'une gaine composée du dernier et du premier segments)
            Boucle boucGaine = new Boucle(new List<Coordonnee>());
            // The centre is taken from the run's start vertices plus the vertex after the run,
            // wrapping to 0 after the last. Example: run [5, 6] on an 8-vertex outline uses
            // vertices 5, 6 and 7.
            foreach (int index in zone)
                boucGaine.listeSommets.Add(contour.listeSommets[index]);

            // Identification indice pt suivant le bout de gaine
            int idIndexCentre = zone.Last() == contour.Count() - 1 ? 0 : zone.Last() + 1;
            Coordonnee pointPrecCentre = contour.listeSommets[idIndexCentre];
            boucGaine.listeSommets.Add(pointPrecCentre);

            Coordonnee centreGaine = boucGaine.Centre;
            message += "\r\n\t\t\t\t\t Calcul du centre de gaine avec les points suivants :";
            foreach (Coordonnee pt in boucGaine.listeSommets)
                message += string.Format(" {0}", pt);
            message += string.Format("\r\n\t\t\t\t\t Centre calculé : {0}", centreGaine);

            // 2) Recuperation du plancircuit le + proche de centreGaine ie celui ci
            // Utilisation planTopology
            Level level = _documentHote.GetElement(_lvlId) as Level;

            PlanTopology planTopology = null;
            using (Transaction t = new Transaction(_documentHote, "Topologie"))
            {
                t.Start();
                planTopology = _documentHote.get_PlanTopology(level);
                t.Commit();
            }
            // No topology means no circuits to try, so the outline is returned as received.
            if (planTopology == null)
                return contour;


            // 3) Insertion d'une piece à la position du plan circuit
            // On soumet l'idée avec seulement les circuits < 1m²
            PlanCircuitSet planCircuits = planTopology.Circuits;
            int compteur = -1;
            // saverContourInitial is a vertex-by-vertex copy of the outline and the running result
            // that each accepted circuit enlarges.
            Boucle saverContourInitial = new Boucle(new List<Coordonnee>());
            foreach (Coordonnee c in contour.listeSommets)
                saverContourInitial.listeSommets.Add(c);

            List<PlanCircuit> echu = new List<PlanCircuit>();

            foreach (PlanCircuit circ in planCircuits)
            {
                compteur++;
                message += String.Format("\r\n\t Circuit n°{0}", compteur);
                if (circ == null)
                    continue;

                message += " non null";

                // Circuits below tolerance or above 1 m² are skipped; kept ones must also have an
                // inside point within 200 cm of the gaine centre.
                if (circ.Area < UTILS.MesDonnees.tolerance)
                {
                    continue;
                }

                message += string.Format(" d'aire {0}", circ.Area);

                if (Math.Abs(circ.Area) > UnitUtils.ConvertToInternalUnits(1, DisplayUnitType.DUT_SQUARE_METERS))
                {
                    continue;
                }
                message += " dont l'aire est de moins d'1m²";

                UV GetPPint;
                try
                {
                    GetPPint = circ.GetPointInside();
                }
                catch
                {
                    message += " - impossible de créer un point intérieur";
                    continue;
                }
                // The inside point is a UV on the host level, read as plan X and Y.
                Coordonnee crcInt = new Coordonnee(GetPPint.U, GetPPint.V);
                double distanceCP = (centreGaine - crcInt).longueur;
                message += string.Format(" - clc={0} et dist={1}cm", crcInt, UnitUtils.ConvertFromInternalUnits(distanceCP, DisplayUnitType.DUT_CENTIMETERS));

                if (distanceCP < maxDistancePlanCircuit)
                {
                    echu.Add(circ);
                    message += " - circuit ajouté";
                }

            }

            if (echu.Count() < 1)
            {
                message += "\r\n\t Pas de circuit trouvé, fin de l'algo type 1";
                if (afficheMessage == true)
                    GestionnaireStreamWriter.EcritStreamWriter(message);
                return contour;
            }

            // 4) Implantation nouvelle piece et ajout des éléments 
            // On teste avec chaque Piece ajouté

            foreach (PlanCircuit pc in echu)
            {
                // Boucle de test de création de pièce pour pouvoir supprimer l'element, on ressaye de développer la boucle extérieure de la pièce, lorsque la distance avec l'extérieur est faible, on arrête.

                message += "\r\n\t\t\t\t\t Placement de la pièce";
                Boucle banco_1 = null;
                IList<BoundarySegment> segmentsInterieursRoom;
                // The room exists only long enough to read its boundary: the transaction is rolled
                // back, leaving the model as before, and the loop is read in the host because
                // casGaines is true.
                using (Transaction t = new Transaction(_documentHote, "Creation Piece"))
                {
                    t.Start();
                    Room roleR = _documentHote.Create.NewRoom(null, pc);
                    banco_1 = ContourInterieurPiece(roleR.Id, out segmentsInterieursRoom, true);

                    t.RollBack();
                }


                message += string.Format(" - pièce placée d'aire {0}m²", UnitUtils.ConvertFromInternalUnits(banco_1.aire, DisplayUnitType.DUT_SQUARE_METERS));


                // Contour extérieur
                int iCPieces, iCboucG, iCPcG;
                // The circuit is used only if its loop comes within 14.5 cm of one of the
                // apartment's room loops.
                double distCP = OutilsDivers.DistanceBoucleBoucle(contourPieces, banco_1, out iCPieces, out iCboucG, out iCPcG);


                message += string.Format(" - distance contourPieces {0}", UnitUtils.ConvertFromInternalUnits(distCP, DisplayUnitType.DUT_CENTIMETERS));
                if (distCP > maxRallongement)
                {
                    continue;
                }
                message += " et suffisamment proche d'une des pièces intérieures";


                banco_1 = ContourExterieurPiece(banco_1, segmentsInterieursRoom, false);
                message += string.Format("\r\n\t\t\t\t\t Passage à l'extérieur du contour réalisé avec succès, le contour fait {0}m²", UnitUtils.ConvertFromInternalUnits(banco_1.aire, DisplayUnitType.DUT_SQUARE_METERS));


                // Sommation des éléments
                Dictionary<ElementId, Boucle> buffDico = new Dictionary<ElementId, Boucle>();
                // The two keys are fixed ids that only fill the dictionary SommeContours expects.
                buffDico.Add(new ElementId(1), saverContourInitial);
                buffDico.Add(new ElementId(2), banco_1);
                message += string.Format("\r\n\t\t\t\t\t Sommation des contours : contour précédent ayant {0} éléments de contour et d'aire {1}m² ",
                    saverContourInitial.Count(), UnitUtils.ConvertFromInternalUnits(saverContourInitial.aire, DisplayUnitType.DUT_SQUARE_METERS))
                    +
                    string.Format("et contourGaine ayant {0} éléments de contour et  d'aire {1}m²",
                    banco_1.Count(), UnitUtils.ConvertFromInternalUnits(banco_1.aire, DisplayUnitType.DUT_SQUARE_METERS));
                Boucle sommeCG = SommeContours(buffDico, false);

                // Rejected if the merge loses area or adds more than 4 m²; otherwise it becomes
                // the base for the next circuit.
                if (sommeCG.aire < saverContourInitial.aire)
                {
                    message += " - résultat rejeté car d'aire inférieure à l'aire du contour initial";
                    continue;
                }

                if (sommeCG.aire - saverContourInitial.aire > UnitUtils.ConvertToInternalUnits(4, DisplayUnitType.DUT_SQUARE_METERS))
                {
                    message += " - résultat rejeté car d'aire supérieure à plus de 4m² à l'aire du contour initial";
                    continue;
                }

                saverContourInitial = sommeCG;
                message += String.Format(" - résultat conservé d'aire {0}", UnitUtils.ConvertFromInternalUnits(saverContourInitial.aire, DisplayUnitType.DUT_SQUARE_METERS));

            }

            if (afficheMessage == true)
                GestionnaireStreamWriter.EcritStreamWriter(ref message);

            return saverContourInitial;


        }

        /// <summary>
        /// Cuts a run of sides out of the outline by joining the side before it with the side after
        /// it. With a usable meeting point, the run's later vertices and the vertex after the run
        /// are removed and the point is inserted at the run's first index: run [3, 4] on vertices 0
        /// to 7 gives 0, 1, 2, X, 3, 6, 7. Otherwise the first index is dropped and the highest are
        /// removed until one is left, so [3, 4, 5] loses only vertex 5. The zone list is changed in
        /// place.
        /// </summary>
        internal Boucle TraiteGaineTrim(Boucle contour, List<int> zone, bool afficheMessages = false)
        {
            string message = "\r\n\t\t\t\t Vérification TraiteGaineTrim";
            message += String.Format("\r\n\t\t\t\t\t Gaine comportant {0} éléments : ", zone.Count());
            foreach (int elt in zone)
                message += String.Format("{0} ", elt);

            if (zone.Count() == 1)
                return contour;


            Boucle boucFinale = new Boucle(contour.listeSommets);

            // Extraction des points et intersection entre les deux (attention optimisation d'aire avec le point d'intersection possible)
            int iM1 = zone.First() == 0 ? contour.Count() - 1 : zone.First() - 1;
            Segment2D l1 = contour.Cote(iM1);
            int iP1 = (zone.Last() == contour.Count() - 1) ? 0 : zone.Last() + 1;
            Segment2D l2 = contour.Cote(iP1);
            Coordonnee intersectionExt = l1.Intersection(l2, true);

            message += String.Format(" - raccordement des éléments de contour n°{0} et {1}", iM1, iP1);

            // Cas ou il n'y a pas de Best Fit a faire : on raccorde directement aux deux bouts plus haut avec des vecteurs valides
            if (intersectionExt != null
                    && (intersectionExt - l1.P1).longueur < UTILS.MesDonnees.distanceMaxRallongeContour
                    && (intersectionExt - l2.P0).longueur < UTILS.MesDonnees.distanceMaxRallongeContour)
            {
                message += " - cas non parallèle, Trim maison";
                // Cas avec un point d'intersection valide : Trimmage classique
                zone.Add(iP1); // Ajout du segment P1 pour le traitement 

                while (zone.Count() > 1)
                {
                    int aSuppr = zone.Max();
                    boucFinale.listeSommets.RemoveAt(aSuppr);
                    zone.Remove(aSuppr);
                }

                boucFinale.listeSommets.Insert(zone.First(), intersectionExt);
            }
            // Cas ou les vecteurs à prolonger sont trop grands, on prolonge en parallèle : unitilisable d'office sauf cas spécifiques
            else
            {
                message += " - cas parallèle, raccordement à la main";
                // Cas sans point d'intersection valide : prolongement et suppression des points sauf premier
                zone.RemoveAt(0);
                while (zone.Count() > 1)
                {
                    int aSuppr = zone.Max();
                    boucFinale.listeSommets.RemoveAt(aSuppr);
                    zone.Remove(aSuppr);
                }
            }


            if (afficheMessages == true)
                GestionnaireStreamWriter.EcritStreamWriter(message);
            return boucFinale;
        }

        /// <summary>
        /// Replaces a run of outline sides by joining the side before the run with the side after
        /// it at their meeting point, when that point is close enough to both. Otherwise it tries
        /// TraiteGainePlanCircuit and, if that adds no area, removes every run vertex but the
        /// first, keeping that only if it gains area. A single-side run returns the outline
        /// unchanged. The zone list is changed in place.
        /// </summary>
        internal Boucle TraiteGaine(Boucle contour, List<int> zone, List<Boucle> contoursPieces, bool afficheMessages = false)
        {
            // Variables initiales
            string message = "\r\n\t\t\t\t Vérification TraiteGaine";
            message += String.Format("\r\n\t\t\t\t\t Gaine comportant {0} éléments : ", zone.Count());
            foreach (int elt in zone)
                message += String.Format("{0} correspondant à l'élément {1}", elt, contour.Cote(elt));


            if (zone.Count() == 1)
                return contour;

            // Création du nouveau contour avec un bord retiré comprenant les zones issues de la gaine
            Boucle boucFinale = new Boucle(new List<Coordonnee>());
            foreach (Coordonnee c in contour.listeSommets)
                boucFinale.listeSommets.Add(c);

            // Extraction des points et intersection entre les deux (attention optimisation d'aire avec le point d'intersection possible)
            int iM1 = zone.First();
            int iP1 = (zone.First() == 0) ? contour.Count() - 1 : zone.First() - 1;
            Segment2D l1 = contour.Cote(iP1);

            // iM2 is the side after the run, wrapping to 0; l1 ends where the run starts and l2
            // starts where it ends.
            int iM2 = (zone.Last() == contour.Count() - 1) ? 0 : zone.Last() + 1;
            Segment2D l2 = contour.Cote(iM2);
            Coordonnee intersectionExt = l1.Intersection(l2, true);

            message += String.Format(" - raccordement des éléments de contour n°{0} ie {1} et {2} ie {3} - ", iP1, l1, iM2, l2);
            if (intersectionExt == null)
                message += " et intersection = null";
            else
                message += String.Format("intersection = {0}, l1 = {1}, l2 = {2}, longueurMax = {3}",
                    intersectionExt, (intersectionExt - l1.P1).longueur, (intersectionExt - l2.P0).longueur, UTILS.MesDonnees.distanceMaxRallongeContour);

            // Cas ou il n'y a pas de Best Fit a faire : on raccorde directement aux deux bouts plus haut avec des vecteurs valides
            // Cas raccordement possible
            if (intersectionExt != null
                    && (intersectionExt - l1.P1).longueur < UTILS.MesDonnees.distanceMaxRallongeContour
                    && (intersectionExt - l2.P0).longueur < UTILS.MesDonnees.distanceMaxRallongeContour)
            {
                message += " - cas non parallèle, Trim maison - indices supprimés : ";
                // Cas avec un point d'intersection valide : Trimmage classique
                zone.Add(iM2); // Ajout du segment M2 pour le traitement 

                // Removes every run vertex plus the vertex after the run, highest index first,
                // then puts the intersection where the run started, less the vertices removed
                // before it when the run wraps past 0.
                int retiresAvant = 0;
                while (zone.Count() > 0)
                {
                    int aSuppr = zone.Max();
                    boucFinale.listeSommets.RemoveAt(aSuppr);
                    zone.Remove(aSuppr);
                    if (aSuppr < iM1) retiresAvant++;
                    message += String.Format(" {0}", aSuppr);
                }
                // Example, run [3, 4] on vertices 0 to 7: vertices 5, 4 and 3 go, none below 3,
                // and X goes in at 3, giving 0, 1, 2, X, 6, 7. Wrapped run [7, 0]: vertices 7, 1
                // and 0 go, two of them below 7, and X goes in at 5, giving 2, 3, 4, 5, 6, X.
                boucFinale.listeSommets.Insert(iM1 - retiresAvant, intersectionExt);
                message += String.Format(" - intersection {0} ajoutée à la position {1}", intersectionExt, iM1);
                message += " - Trim terminé.";
            }
            // Cas parallèle : pas de gaine visible, on raccorde les deux extremité
            else
            {
                message += " - cas parallèle, insertion d'une pièce";
                // Cas d'erreur, on utilise l'algo type 1 d'abord, puis on fait le raccordement des extremité en cas d'erreur

                try
                {

                    message += "\r\n\t\t\t\t\t ** Solution 1 : par les PlanCircuit";
                    // Algo uniquement si les aires sont supérieures au contour initial

                    if (afficheMessages == true)
                        GestionnaireStreamWriter.EcritStreamWriter(ref message);

                    // The plan circuit result is accepted only if it adds more than the tolerance
                    // in area; otherwise the thrown exception sends control to the second
                    // solution.
                    boucFinale = TraiteGainePlanCircuit(contour, zone, contoursPieces, afficheMessages);

                    if (boucFinale.aire - contour.aire < UTILS.MesDonnees.tolerance)
                        throw new Exception("Surface modifiée inférieure ou égale à la surface initiale");

                    message += "\r\n\t\t\t\t\t ** Solution 1 terminée avec succès";
                }
                catch (Exception e)
                {
                    message += " - Solution 1 échouée du fait du message : " + e.Message + ".";
                    message += "\r\n\t\t\t\t\t ** Solution 2 : Raccordement des 2 extremités - indices supprimés :";

                    boucFinale = new Boucle(new List<Coordonnee>());
                    // The second solution keeps the run's first vertex and drops the others, so
                    // that vertex links straight to the one after the run: run [3, 4, 5] drops 4
                    // and 5. If that adds no area, the original outline is returned.
                    zone.Remove(zone.First());

                    for (int i = 0; i < contour.Count(); i++)
                    {
                        if (!zone.Contains(i))
                            boucFinale.listeSommets.Add(contour.listeSommets[i]);
                    }

                    // Controle des aires.
                    if (boucFinale.aire - contour.aire < UTILS.MesDonnees.tolerance)
                        boucFinale = contour;

                    message += "\r\n\t\t\t\t\t ** Solution 2 terminée avec succès";
                }
            }

            message += String.Format("\r\n\t\t\t\t Traitement terminé, contour à {0} sommets et d'aire {1}m²", boucFinale.Count(), UnitUtils.ConvertFromInternalUnits(boucFinale.aire, DisplayUnitType.DUT_SQUARE_METERS));
            if (afficheMessages == true)
                GestionnaireStreamWriter.EcritStreamWriter(message);

            return boucFinale;
        }

        /// <summary>
        /// Looks in _documentLie for a stair whose base or top level is within 10 cm of the current
        /// host level and whose end point is within 100 cm of a room loop, places a temporary host
        /// room there, and returns that room's outline pushed outward and moved back into link
        /// coordinates. Stops at the first stair giving a loop of positive area; otherwise returns
        /// the last loop built, or null if none got that far.
        /// </summary>
        internal Boucle TraiteEscalierDuplex(Dictionary<ElementId, Boucle> contoursPieces, bool afficheMessages)
        {

            bool ok = false;

            FilteredElementCollector feC = new FilteredElementCollector(_documentLie).OfCategory(BuiltInCategory.OST_Stairs);
            Boucle premiereFoisBoucle = null;
            foreach (Element elt in feC)
            {
                // Escalier selon les niveaux
                ElementId lvlDepart;
                ElementId lvlArrivee;
                XYZ ptDepart;
                XYZ ptArrivee;
                bool localisationEscalierOK = LocalisationEscalier(elt.Id, out lvlDepart, out lvlArrivee, out ptDepart, out ptArrivee);
                if (localisationEscalierOK == false)
                    continue;

                XYZ ptCorrect = new XYZ();

                double elevStDep = (_documentLie.GetElement(lvlDepart) as Level).Elevation;
                double elevStArr = (_documentLie.GetElement(lvlArrivee) as Level).Elevation;
                // Elevations of the linked levels are compared directly with the elevation of the
                // host level in _lvlId.
                double elevCur = (_documentHote.GetElement(_lvlId) as Level).Elevation;

                bool validDep = false;
                bool validArr = false;
                // When both ends qualify, the top end point wins because it is tested second.
                if (Math.Abs(elevStDep - elevCur) < UnitUtils.ConvertToInternalUnits(10, DisplayUnitType.DUT_CENTIMETERS))
                {
                    validDep = true;
                    ptCorrect = ptDepart;
                }
                if (Math.Abs(elevStArr - elevCur) < UnitUtils.ConvertToInternalUnits(10, DisplayUnitType.DUT_CENTIMETERS))
                {
                    validArr = true;
                    ptCorrect = ptArrivee;
                }

                if (validDep == false && validArr == false)
                    continue;


                // Detection si le point que l'on valide est contenu dans une pièce : solution de cloak and dague 

                int id1;
                int id2;

                // The stair point and the room loops are both in _documentLie coordinates; a stair
                // more than 100 cm from every loop is skipped.
                if (OutilsDivers.DistancePointBoucles(new Coordonnee(ptCorrect), contoursPieces.Values.ToList(), out id1, out id2)
                    > UnitUtils.ConvertToInternalUnits(100, DisplayUnitType.DUT_CENTIMETERS))
                    continue;

                // Ajout du point dans le document
                using (Transaction t = new Transaction(_documentHote, "Creation Piece"))
                {
                    // Any exception while placing or tracing the room is swallowed, and the
                    // transaction is rolled back in every case, so no room stays in the model.
                    t.Start();
                    try
                    {
                        // The room is placed on the view's level at the stair point, so the point
                        // must fall in an enclosed area. The point is in the coordinates of the
                        // stair's document and is taken into the host's.
                        XYZ ptHote = _tfDocumentLie.OfPoint(ptCorrect);
                        Room newRoom = _documentHote.Create.NewRoom(_vue.GenLevel, new UV(ptHote.X, ptHote.Y));
                        IList<BoundarySegment> segmentsInterieursRoom;
                        premiereFoisBoucle = ContourInterieurPiece(newRoom.Id, out segmentsInterieursRoom, true);
                        if (premiereFoisBoucle.aire > UTILS.MesDonnees.tolerance)
                            ok = true;
                        // ok is set from the inner loop's area before the outward push, so a stair
                        // counts as found whatever the push gives.
                        premiereFoisBoucle = ContourExterieurPiece(premiereFoisBoucle, segmentsInterieursRoom);
                        // The loop goes back into the coordinates of the room loops it joins.
                        premiereFoisBoucle = new Boucle(premiereFoisBoucle.listeSommets.Select(c => new Coordonnee(_tfDocumentLie.Inverse.OfPoint(c.ConvertitXYZ()))).ToList());



                    }
                    catch
                    {
                        // Rollback car pas de pièce
                    }
                    t.RollBack();
                }
                if (ok)
                    break;
            }


            return premiereFoisBoucle;


        }

        /// <summary>
        /// Gets a stair's base and top level ids and two plan points near its lowest and highest
        /// run ends. Returns false when the element is not a Stairs, a level parameter is missing
        /// or there is no run; true otherwise, even if no run path was read, in which case both
        /// points stay null.
        /// </summary>
        internal bool LocalisationEscalier(ElementId idEscalier, out ElementId lvlDepart, out ElementId lvlArrivee, out XYZ pointDepart, out XYZ pointArrivee)
        {
            lvlDepart = null;
            lvlArrivee = null;
            pointDepart = null;
            pointArrivee = null;

            // Par defaut, l'escalier déposé est minimal
            Stairs st = _documentLie.GetElement(idEscalier) as Stairs;
            if (st == null) return false;

            // Uilisation propriétés escalier => plaquer en bout de course perfect
            Parameter lvlD = st.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM);
            if (lvlD == null) return false;
            lvlDepart = lvlD.AsElementId();
            Parameter lvlA = st.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM);
            if (lvlA == null) return false;
            lvlArrivee = lvlA.AsElementId();


            ICollection<ElementId> stRunsId = st.GetStairsRuns();
            if (stRunsId.Count() < 1) return false;
            List<CurveLoop> boucleCLs = new List<CurveLoop>();
            foreach (ElementId eltId in stRunsId)
            {
                StairsRun clIt = _documentLie.GetElement(eltId) as StairsRun;
                if (clIt == null)
                    continue;

                CurveLoop buffer = clIt.GetStairsPath();
                if (buffer == null)
                {
                    continue;
                }
                boucleCLs.Add(buffer);
            }

            // Comparaison des X et Y et Z des boucles.
            foreach (CurveLoop cl in boucleCLs)
            {
                // For each run path, four end points are compared: the start and end of its first
                // curve and of its last curve. The point stored is not that end itself but the
                // matching point moved 20 cm of curve parameter inward from it.
                XYZ firstCurve_P0 = cl.First().GetEndPoint(0);
                XYZ firstCurve_P1 = cl.First().GetEndPoint(1);
                XYZ lastCurve_P0 = cl.Last().GetEndPoint(0);
                XYZ lastCurve_P1 = cl.Last().GetEndPoint(1);

                // On tronque car jamais pile au milieu
                double percentRuns = UnitUtils.ConvertToInternalUnits(20, DisplayUnitType.DUT_CENTIMETERS);
                XYZ sommetDecTemp = cl.First().Evaluate(cl.First().GetEndParameter(0) + percentRuns, false);
                XYZ sommetArrTemp = cl.First().Evaluate(cl.First().GetEndParameter(1) - percentRuns, false);
                XYZ sommetDecPlan = cl.Last().Evaluate(cl.Last().GetEndParameter(0) + percentRuns, false);
                XYZ sommetArrPlan = cl.Last().Evaluate(cl.Last().GetEndParameter(1) - percentRuns, false);

                List<XYZ> sommetDepLst = new List<XYZ>() { firstCurve_P0, firstCurve_P1, lastCurve_P0, lastCurve_P1 };
                List<XYZ> sommetArrLst = new List<XYZ>() { sommetDecTemp, sommetArrTemp, sommetDecPlan, sommetArrPlan };

                // Each end's Z is compared with the Z of the point already stored, which is an
                // inward point rather than an end.
                for (int i = 0; i < 4; i++)
                {
                    if (pointDepart == null || sommetDepLst[i].Z < pointDepart.Z)
                        pointDepart = sommetArrLst[i];
                    if (pointArrivee == null || sommetDepLst[i].Z > pointArrivee.Z)
                        pointArrivee = sommetArrLst[i];
                }
            }

            return true;
        }
        #endregion

        #region Méthodes de Crop des vues
        // Méthode de circonscription d'un contour 
        internal static void ApplicationCropContour(string appartement, View vp, CurveLoop cl, bool afficheMessage)
        {
            // Sets the loop as the view's crop shape after turning curved sides into lines. The
            // change is made in its own transaction on GLOBAL.docSource, with
            // OffAxisWarningSwallower as failures preprocessor. An exception from SetCropShape
            // leaves this method and is caught by CreationContoursAppartement.
            string message = String.Format("\r\n\t\t\t Vérification ApplicationCropContour - appartement {0}, vue {1}, contour à {2} côtés", appartement, vp.Name, cl.Count());
            // Tesselation du contour 
            cl = TesselateCurveLoop(cl);
            message += "\r\n\t\t\t Contour tesselate";

            // Application de la courbe	
            using (Transaction t = new Transaction(GLOBAL.docSource, "Application du contour de decoupe"))
            {
                t.Start();

                FailureHandlingOptions op = t.GetFailureHandlingOptions();
                op.SetFailuresPreprocessor(new OffAxisWarningSwallower());
                t.SetFailureHandlingOptions(op);

                ViewCropRegionShapeManager vcrsm = vp.GetCropRegionShapeManager();
                vcrsm.SetCropShape(cl);

                message += "\r\n\t\t\t Contour appliqué";

                t.Commit();

            }
            if (afficheMessage == true)
            {
                message += "\r\n\t\t\t Fin de ApplicationCropContour, méthode réussie";
                UTILS.GestionnaireStreamWriter.EcritStreamWriter(message);
            }
        }

        // Méthode de conversion en polygone ouvert
        internal static CurveLoop TesselateCurveLoop(CurveLoop cl)
        {
            // Builds a new loop where lines are copied as they are and every other curve becomes a
            // chain of lines through its tessellation points, skipping points within tolerance of
            // the last kept one.
            CurveLoop cL_in = new CurveLoop();

            foreach (Curve eltCurve in cl)
            {
                Line lBuff = eltCurve as Line;
                // Cas décomposition de la vue en segments selon la courbure
                if (lBuff == null)
                {
                    IList<XYZ> tess = eltCurve.Tessellate();
                    SortedDictionary<int, XYZ> buffTess = new SortedDictionary<int, XYZ>();
                    int buffMaxInt = 0;
                    foreach (XYZ t in tess)
                    {
                        buffTess.Add(buffMaxInt, t);
                        buffMaxInt++;
                    }

                    for (int i = 1; i < tess.Count; i++)
                    {
                        // j is the highest kept key below i, that is the last point kept. Example:
                        // points p0, p1, p2 with p1 within tolerance of p0: p1 is removed, then p2
                        // is joined to p0.
                        int j = buffTess.Keys.Where(x => x < i).DefaultIfEmpty(buffTess.Keys.Max()).Max();
                        if ((buffTess[i] - buffTess[j]).GetLength() > UTILS.MesDonnees.tolerance)
                            cL_in.Append(Line.CreateBound(buffTess[j], buffTess[i]));
                        else
                            buffTess.Remove(i);
                    }
                }
                // Sinon rajout direct de l'élément (à priori ne sera jamais le cas)
                else
                    cL_in.Append(eltCurve);

            }
            return cL_in;
        }
        #endregion



    }


}
