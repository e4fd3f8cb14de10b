#region Namespaces
using System;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

#endregion

namespace TorriDex
{
    #region ExportExcel
    /// <summary>
    /// Manual mode means Revit opens no transaction for this command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ExportExcel : IExternalCommand
    {
        #region Method Execute
        /// <summary>
        /// Méthode principale 
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData commandData,ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // The sign-in check comes first, so a signed-out user gets the sign-in message rather
            // than the licence message.
            if (!RalneFen_Environnement.GLOBALDATA.SI.Connected)
            {
                TaskDialog.Show("LanbeVan", "Veuillez vous connecter pour pouvoir utiliser le plugin");
                return Result.Failed;
            }
            if (!RalneFen_Environnement.GLOBALDATA.SI.Products.Contains("TdP"))
            {
                TaskDialog.Show("LanbeVan", "Veuillez acheter une licence pour pouvoir utiliser ce plugin");
                return Result.Failed;
            }

            try
            {
                #region Initialisation
                //Initialisation 
                Initialisation l = new Initialisation();
                l.InitialisationRevit(commandData);
                //Recherche du type de l'étiquette des pièces (les portes sont étiquetées selon le numéro de la pièce hôte)
                l.ChargementEtiquettePiece("EA_EtiquettePiece");
                // Paramétrages des dictionnaires pour les colonnes variables et de l'indice du type pour le ChoixMenu
                MesDonnees.pathFichierExcel = MesDonnees.pathRessources + "CALLANIA_TableauPorteModele.xlsx";
                MesDonnees.dicoColonnesParametre.Add(0, "B");//CategorieMorphologique
                MesDonnees.dicoColonnesParametre.Add(1, "C");//PresenceDUnBlocPorte
                MesDonnees.dicoColonnesParametre.Add(2, "D");//DisponibiliteHandicap
                MesDonnees.dicoColonnesParametre.Add(3, "J");//QuantiteGlobale
                MesDonnees.dicoColonnesParametre.Add(4, "K");//QuantiteBloc
                MesDonnees.dicoColonnesParametre.Add(5, "L");//QuantiteArmoire
                MesDonnees.dicoColonnesParametre.Add(6, "M");//TypePorteBloc
                MesDonnees.dicoColonnesParametre.Add(7, "N");//TypeCaillebotis
                MesDonnees.dicoColonnesParametre.Add(8, "O");//ClassementAuFeu
                MesDonnees.dicoColonnesParametre.Add(9, "P");//Largeur
                MesDonnees.dicoColonnesParametre.Add(10, "Q");//Hauteur
                                                              // Autant de compteur que de colonnes
                for (int i = 0; i < MesDonnees.nbParamPersonnalises; i++)
                {
                    // One type counter per custom parameter, starting at 0.
                    MesDonnees.dicoNumeroType.Add(i, 0);
                }
                // Autant de compteur que de colonnes
                for (int i = 0; i < MesDonnees.nbParamPersonnalises; i++)
                {
                    // One parameter name slot per custom parameter, starting empty.
                    MesDonnees.dicoNumeroParametre.Add(i, "");
                }
                // Lancement interface 
                MesDonnees.interf = new InterfaceExport();
                // ShowDialog is modal, so the static data is flushed only after the dialog closes;
                // the flush runs even when something above throws, so the next run starts empty.
                MesDonnees.interf.ShowDialog();
            }
            finally
            {
                // Lancement de la commande et remise à "0" des data statiques  
                MesDonnees.flushStatic();
            }
            #endregion
            return  Result.Succeeded;
        }
        #endregion

    }
    #endregion

   
}
