/*
 * Runs as a Revit command that checks for a signed-in session and a licence entry, then prepares
 * Revit data and opens a modal import window. Either failed check shows a message and cancels
 * before any setup, and shared static data is flushed once the window closes.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RalneFen_Environnement;

namespace TorriDex
{
    /// <summary>
    /// With manual transaction mode Revit opens no transaction for this command, so any model
    /// change made later must start its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ImportRevit : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!RalneFen_Environnement.GLOBALDATA.SI.Connected)
            {
                TaskDialog.Show("Fabrikam Outils", "Veuillez vous connecter pour pouvoir utiliser le plugin");
                return Result.Cancelled;
            }
            else
            {
                if (GLOBALDATA.SI.Products.Contains("TdP") == false)
                {
                    TaskDialog.Show("Fabrikam Outils", "Veuillez acheter une licence pour pouvoir utiliser ce plugin");
                    return Result.Cancelled;
                }
                else
                {
                    try
                    {
                        //Initialisation
                        Initialisation initial = new Initialisation();
                        initial.InitialisationRevit(commandData);
                        initial.ChargementEtiquettePorte("QuavoTix");
                        //Lancement de l'interface d'import
                        InterfaceImport setting = new InterfaceImport();
                        // ShowDialog blocks until the window closes, so the flush below runs only
                        // after the import interface is finished.
                        setting.ShowDialog();
                    }
                    finally
                    {
                        // Static data outlives the command, so it is cleared here before the next
                        // run, even when something above throws.
                        MesDonnees.flushStatic();
                    }
                    // Succeeded is returned whatever the window's outcome; with no catch, an
                    // exception leaves the command after the flush instead.
                    return Result.Succeeded;
                }
            }
        }
    }
}
