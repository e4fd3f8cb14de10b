/*
 * Makes sure the host model has a level for every level in each loaded Revit link, and records
 * which host level stands for each linked level. Host levels are collected once at construction
 * and grow as new levels are created, so a level made for one link can be matched by a later link
 * and is seen by checkName. The resulting map is keyed by link instance id, then by linked level
 * id, and is stored in GLOBAL.lvlAdaptator.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dimension = Autodesk.Revit.DB.Dimension;

using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.UI.Selection;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Simplify;
using TopologyPreservingSimplifier = NetTopologySuite.Simplify.TopologyPreservingSimplifier;
using VWF = NetTopologySuite.Algorithm;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Events;

namespace UTILS
{
    class gestionnaireNiveaux
    {
        Document documentHote;

        internal List<Level> hostLevels = null;
        internal Dictionary<ElementId, Dictionary<ElementId, ElementId>> guestsLevels = null;

        internal gestionnaireNiveaux(Document documentHote)
        {
            this.documentHote = documentHote;
            this.hostLevels = new FilteredElementCollector(documentHote).OfClass(typeof(Level)).Cast<Level>().ToList();
        }

        /// <summary>
        /// Each new level is created in its own transaction, so this must be called with no
        /// transaction open on the host document.
        /// </summary>
        internal bool creerNiveaux()
        {
            this.guestsLevels = new Dictionary<ElementId, Dictionary<ElementId, ElementId>>();
            string msg = "";
            int numbercreated = 0;
            int numberfounded = 0;

            foreach (RevitLinkInstance rl in GLOBAL.rLinksList)
            {
                // The link's vertical offset is the Z of its total transform origin. Adding it to
                // a linked level's project elevation gives that level's height in host
                // coordinates.
                double linkdocoffsetfromhost = rl.GetTotalTransform().Origin.Z - XYZ.Zero.Z;

                msg += "\n\n DECALAGE ALTI:  " + UnitUtils.ConvertFromInternalUnits(linkdocoffsetfromhost, DisplayUnitType.DUT_METERS);

                // Unloaded links have no document and are skipped, and a link instance already in
                // the map is not processed twice.
                if (rl.GetLinkDocument() == null) continue;
                Document linkedDoc = rl.GetLinkDocument() as Document;
                if (guestsLevels.Keys.Contains(rl.Id)) continue;
                guestsLevels.Add(rl.Id, new Dictionary<ElementId, ElementId>());
                List<Level> linkedDocLevels = new FilteredElementCollector(linkedDoc).OfClass(typeof(Level)).Cast<Level>().ToList();

                foreach (Level linkdocLevel in linkedDocLevels)
                {
                    msg += "\r\n Document lié : " + linkedDoc.PathName + "\r\n Détermination des niveaux.";

                    char c = '_';

                    // Example: a link titled "PRJ_ARC_B1" gives "B1", so a linked level "N1" is
                    // named "N1_B1" before checkName makes it unique.
                    string titrelienEpure = linkedDoc.Title.Split(c).Last();

                    string checkedname = checkName(linkdocLevel.Name + "_" + titrelienEpure);

                    double hostlvltoCreateElevation = 0;
                    bool alreadyexists = false;

                    foreach (Level hostLevel in hostLevels)
                    {
                        hostlvltoCreateElevation = linkdocLevel.ProjectElevation + linkdocoffsetfromhost;

                        // Both elevations are converted to centimetres before subtracting, so
                        // PDV.DATA_Interface.adv_tol_dec_niveaux acts as a tolerance in
                        // centimetres. The first host level within it is reused.
                        if (Math.Abs(UnitUtils.ConvertFromInternalUnits(hostLevel.ProjectElevation, DisplayUnitType.DUT_CENTIMETERS)
                            - UnitUtils.ConvertFromInternalUnits(hostlvltoCreateElevation, DisplayUnitType.DUT_CENTIMETERS)) < PDV.DATA_Interface.adv_tol_dec_niveaux)
                        {
                            numberfounded++;
                            alreadyexists = true;
                            guestsLevels[rl.Id].Add(linkdocLevel.Id, hostLevel.Id);
                            msg += "\r\n\t- EXISTE DEJA : HOTE:" + hostLevel.Name + " - Elevation: " + UnitUtils.ConvertFromInternalUnits(hostLevel.ProjectElevation, DisplayUnitType.DUT_METERS).ToString()
                                + " ------ LIEN: " + linkdocLevel.Name + " - Elevation: " + UnitUtils.ConvertFromInternalUnits(hostlvltoCreateElevation, DisplayUnitType.DUT_METERS).ToString();
                            break;
                        }
                    }
                    if (!alreadyexists)
                    {
                        using (Transaction t = new Transaction(documentHote, "Créé niveau"))
                        {
                            numbercreated++;
                            t.Start();

                            Level newlvl = Level.Create(documentHote, hostlvltoCreateElevation);
                            newlvl.Name = checkedname;
                            this.hostLevels.Add(newlvl);

                            guestsLevels[rl.Id].Add(linkdocLevel.Id, newlvl.Id);
                            msg += "\r\n\t- CREE :  " + newlvl.Name + " - Elevation: " + UnitUtils.ConvertFromInternalUnits(newlvl.ProjectElevation, DisplayUnitType.DUT_METERS).ToString();
                            t.Commit();
                        }
                    }
                }
            }
            GLOBAL.lvlAdaptator = this.guestsLevels;
            TaskDialog td = new TaskDialog("CALLANIA");
            td.MainContent = "Nombre de niveaux créés: " + numbercreated + "\n Nombre de niveau déjà existant: " + numberfounded;
            td.ExpandedContent = msg;
            return true;
        }

        /// <summary>
        /// Recurses, adding "_copy" each time the name is taken. If "N1_B1" and "N1_B1_copy" both
        /// exist, the result is "N1_B1_copy_copy". Only host levels known to this instance are
        /// checked.
        /// </summary>
        internal string checkName(string name)
        {

            foreach (Level lvl in this.hostLevels)
            {
                if (lvl.Name == name)
                {
                    name += "_copy";
                    return checkName(name);
                }
            }
            return name;
        }


    }






}
