/*
 * Brings the levels of each linked model into the host model. The constructor snapshots the host
 * levels. creerNiveaux walks every loaded link in GLOBAL.rLinksList and, for each link level,
 * reuses a host level at nearly the same height or creates a new one. It stores the resulting
 * link-level-to-host-level map in GLOBAL.lvlAdaptator. Levels it creates are added to the
 * snapshot, so later link levels can match them and checkName sees their names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace UTILS
{
    class gestionnaireNiveaux
    {
        Document documentHote;
        /// <summary>
        /// Host levels known so far: filled once in the constructor, then grown by creerNiveaux.
        /// </summary>
        internal List<Level> hostLevels;
        /// <summary>
        /// Keyed by link instance id; each inner map goes from a level id in the link to the host
        /// level id it maps to.
        /// </summary>
        internal Dictionary<ElementId, Dictionary<ElementId, ElementId>> guestsLevels;
        internal gestionnaireNiveaux(Document documentHote)
        {
            this.documentHote = documentHote;
            this.hostLevels = new FilteredElementCollector(documentHote).OfClass(typeof(Level)).Cast<Level>().ToList();
        }

        internal bool creerNiveaux()
        {
            guestsLevels = new Dictionary<ElementId, Dictionary<ElementId, ElementId>>();
            string debug = "";
            int nbCree = 0;
            int nbAvorte = 0;
            foreach (RevitLinkInstance rlink in GLOBAL.rLinksList)
            {
                // The link's vertical offset is the Z of its total transform origin, since
                // XYZ.Zero.Z is 0; it is added to each link level's elevation.
                double decalage = rlink.GetTotalTransform().Origin.Z - XYZ.Zero.Z;


                debug += "\n\n DECALAGE ALTI:  "+ UnitUtils.ConvertFromInternalUnits(decalage,DisplayUnitType.DUT_METERS).ToString();
                
                
                
                
                
                
                Document linkDoc;
                // Links whose document is not loaded return null and are skipped, as is a link
                // instance that has already been handled.
                if (rlink.GetLinkDocument() != null)
                {
                    linkDoc = rlink.GetLinkDocument();
                    if (!guestsLevels.Keys.Contains(rlink.Id))
                    {
                        guestsLevels.Add(rlink.Id, new Dictionary<ElementId, ElementId>());
                        foreach (Level l in new FilteredElementCollector(linkDoc).OfClass(typeof(Level)).Cast<Level>().ToList())
                        {

                            debug += "\r\n Document lié : " + linkDoc.PathName + "\r\n Détermination des niveaux.";

                            char delimiter = '_';
                            string[] split_l = linkDoc.Title.Split(delimiter);
                            // The suffix is the text after the last underscore of the link title.
                            // For example, title "PRJ_BAT_A" gives "A", so level "R1" becomes
                            // "R1_A"; a title without an underscore is used whole.
                            string rlinkSuffix = split_l.Last();

                            string newLevelName = checkName(l.Name + "_" + rlinkSuffix);
                            double newLevelElevation = 0;

                            bool levelExists = false;
                            foreach (Level hl in hostLevels)
                            {
                                newLevelElevation = l.ProjectElevation + decalage;
                                // Heights are compared in centimetres against
                                // PDV.DATA_Interface.adv_tol_dec_niveaux, and the first host level
                                // within that distance is reused.
                                if (Math.Abs(UnitUtils.ConvertFromInternalUnits(hl.ProjectElevation, DisplayUnitType.DUT_CENTIMETERS) - UnitUtils.ConvertFromInternalUnits(newLevelElevation, DisplayUnitType.DUT_CENTIMETERS)) < PDV.DATA_Interface.adv_tol_dec_niveaux)
                                {
                                    nbAvorte += 1;
                                    levelExists = true;
                                    guestsLevels[rlink.Id].Add(l.Id, hl.Id);
                                    debug += "\r\n\t- EXISTE DEJA : HOTE:" + hl.Name + " - Elevation: " + UnitUtils.ConvertFromInternalUnits(hl.ProjectElevation, DisplayUnitType.DUT_METERS).ToString() + " ------ LIEN: " + l.Name + " - Elevation: " + UnitUtils.ConvertFromInternalUnits(newLevelElevation, DisplayUnitType.DUT_METERS).ToString();
                                    break;
                                }
                            }
                            if (!levelExists)
                            {
                                // Each new level gets its own transaction, so no transaction may
                                // already be open on the host document when this runs.
                                using (Transaction t = new Transaction(documentHote, "Créé niveau"))
                                {
                                    nbCree += 1;

                                    t.Start();
                                    Level nl = Level.Create(documentHote, newLevelElevation);
                                    nl.Name = newLevelName;
                                    hostLevels.Add(nl);
                                    guestsLevels[rlink.Id].Add(l.Id, nl.Id);
                                    debug += "\r\n\t- CREE :  " + nl.Name + " - Elevation: " + UnitUtils.ConvertFromInternalUnits(nl.ProjectElevation, DisplayUnitType.DUT_METERS).ToString() ;
                                    t.Commit();
                                }
                            }
                        }
                    }
                }
            }

            GLOBAL.lvlAdaptator = guestsLevels;

            TaskDialog td1 = new TaskDialog("CALLANIA");
            td1.MainContent = "Nombre de niveaux créés: " + nbCree + "\n Nombre de niveau déjà existant: " + nbAvorte;
            td1.ExpandedContent = debug;

            

            return true;
        }
        /// <summary>
        /// Appends "_copy" and checks again until no host level has the name. For example, if
        /// "R1_A" is taken it gives "R1_A_copy", and if that is taken too, "R1_A_copy_copy".
        /// </summary>
        internal string checkName(string name)
        {
            foreach (Level l in hostLevels)
            {
                if (l.Name == name)
                {
                    name += "_copy";
                    name = checkName(name);
                }
            }
            return name;
        }
    }
}
