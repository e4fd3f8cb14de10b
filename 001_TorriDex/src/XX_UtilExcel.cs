/*
 * Reads and writes an Excel workbook through COM interop from a Revit add-in. It finds the door-id
 * column, the Revit file column and the row bounds of a sheet, reads one column keyed by another,
 * writes values back, extends formatting over a new block of rows, centers pictures in cells, then
 * saves and closes. Every method works on the shared _Sheet and the scratch range _Rng, and the
 * row bounds live in _nbLignes and the static MesDonnees fields. One of the InitialiseCompteurs
 * methods must run before LitColonne, EcritColonne or RecopieMeFExcel. RecopieMeFExcel also needs
 * _firstCell and _endCell, which only InitialiseCompteursCasCreation sets.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System;
using System.Runtime.Remoting.Contexts;
using System.Linq;

namespace TorriDex
{
    partial class XX_UtilExcel
    {
        internal Excel.Application _XL;
        internal Excel._Workbook _WB;
        internal Excel._Worksheet _Sheet;
        /// <summary>
        /// Scratch range that each method overwrites as it moves from cell to cell, so it only ever
        /// holds the last cell or block touched.
        /// </summary>
        internal Excel.Range _Rng;
        internal bool _initReussie;
        /// <summary>
        /// Passed to SaveAs for the optional arguments it leaves at their defaults.
        /// </summary>
        internal object _misValue;
        /// <summary>
        /// Row bound used by the read and format steps. InitialiseCompteursCasFichierExistant sets
        /// it to the row number of the lowest non-empty row, and InitialiseCompteursCasCreation
        /// sets it to the count of rows to add.
        /// </summary>
        internal int _nbLignes;
        internal string _filepath;
        internal string _firstCell;
        internal string _endCell;

        #region INITIALISATION / FINALISATION
        internal void ChangeFilePath(string nouveauPath) { this._filepath = nouveauPath; }

        /// <summary>
        /// Scans an existing sheet. It sets MesDonnees.colonneIdPorte and premiereLigneExcel from
        /// the first uuid-shaped cell, MesDonnees.colonneIdFichier from the first .rvt path, and
        /// _nbLignes from the lowest non-empty row. The search area ends at the sheet's last used
        /// cell.
        /// </summary>
        internal void InitialiseCompteursCasFichierExistant()
        {
            string ecritGfic = "\t Vérification de TrouveColonneId";

            _Rng = _Sheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing);
            int derniereColonne = _Rng.Column;
            int derniereLigne = _Rng.Row;

            ecritGfic += "\r\n\t\t UsedRange : " + MesDonnees.dicoCol[derniereColonne] + derniereLigne;
            ecritGfic = "";


            int diagoX = 0;
            bool casTrouve_ColUuidPortes = false;
            bool casTrouve_ColUuidFichier = false;
            // Walks the used area row by row with a single counter: column index = diagoX %
            // derniereColonne and row = diagoX / derniereColonne + 1. With 3 columns, diagoX 7
            // gives column index 1 on row 3. The loop ends early once both columns are found.
            while (diagoX < derniereLigne * derniereColonne)
            {
                string colonne = MesDonnees.dicoCol[diagoX % derniereColonne];
                int ligne = diagoX / derniereColonne + 1;
                _Rng = _Sheet.Range[(colonne + ligne.ToString())];
                string celluleTraitee = Convert.ToString(_Rng.Value2);
                if (celluleTraitee == null || celluleTraitee == "")
                {
                    diagoX++;
                    continue;
                }

                if (!casTrouve_ColUuidPortes)
                {
                    // vérification que c'est un uuid :
                    string[] s = celluleTraitee.Split('-');
                    // A cell counts as an id when it splits on '-' into exactly six parts of
                    // lengths 8, 4, 4, 4, 12 and 8. Its row becomes the first data row, so the top
                    // match fixes premiereLigneExcel.
                    if (s.Count() == 6 && s[0].Length == 8 && s[1].Length == 4 && s[2].Length == 4 && s[3].Length == 4 && s[4].Length == 12 && s[5].Length == 8)
                    {
                        MesDonnees.colonneIdPorte = colonne;
                        MesDonnees.premiereLigneExcel = ligne;
                        casTrouve_ColUuidPortes = true;
                        if (casTrouve_ColUuidFichier) break;
                    }
                }

                if (!casTrouve_ColUuidFichier)
                {
                    // A file cell must contain at least one backslash and end exactly in ".rvt",
                    // lower case. Cells without a backslash move straight on to the next cell.
                    if (celluleTraitee.Split('\\').Length < 2) { diagoX++; continue; }
                    if (celluleTraitee.Split('.').Last() == "rvt")
                    {
                        MesDonnees.colonneIdFichier = colonne;
                        casTrouve_ColUuidFichier = true;
                        if (casTrouve_ColUuidPortes) break;
                    }
                }
                diagoX++;
            }

            // trouver derniere ligne coherente, donc avec au moins 1 valeurs
            diagoX = 0;
            bool casSortie_DerniereLigne = false;
            // Checks rows from the bottom of the used area upward and stops at the first row with
            // any non-empty cell. If every row is empty, _nbLignes falls back to 1.
            while (!casSortie_DerniereLigne && diagoX < derniereLigne)
            {
                int ligne = derniereLigne - diagoX;
                for (int k = 0; k < derniereColonne; k++)
                {
                    _Rng = _Sheet.Range[(MesDonnees.dicoCol[k] + ligne.ToString())];
                    if (_Rng.Value2 != null && Convert.ToString(_Rng.Value2) != "")
                    {
                        casSortie_DerniereLigne = true;
                        _nbLignes = ligne;
                        break;
                    }
                }
                diagoX++;
            }
            if (!casSortie_DerniereLigne) _nbLignes = 1;

            ecritGfic += "\r\n\t\t Résultat de TrouveColonneId : colonne Fichier = " + MesDonnees.colonneIdFichier + " colonne id = " + MesDonnees.colonneIdPorte;
            GestionnaireStreamWriter.EcritStreamWriter(ecritGfic);
        }

        /// <summary>
        /// Prepares a new block of nbL rows below the existing content. premiereLigneExcel becomes
        /// the row after the lowest non-empty row, and derniereColonneExcel becomes the rightmost
        /// non-empty column. _firstCell and _endCell then frame the block that RecopieMeFExcel
        /// formats.
        /// </summary>
        internal void InitialiseCompteursCasCreation(int nbL)
        {
            _Rng = _Sheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing);
            int derniereLigne = _Rng.Row;
            int derniereColonne = _Rng.Column;

            int diagoX = 0;
            bool casSortie_PremLigne = false;
            while (!casSortie_PremLigne && diagoX < derniereLigne)
            {
                int ligne = derniereLigne - diagoX;
                for (int k = 0; k < derniereColonne; k++)
                {
                    _Rng = _Sheet.Range[(MesDonnees.dicoCol[k] + ligne.ToString())];
                    if (_Rng.Value2 != null && Convert.ToString(_Rng.Value2) != "")
                    {
                        casSortie_PremLigne = true;
                        // With content ending on row 5, the new block starts on row 6. An empty
                        // sheet falls back to row 1 below.
                        MesDonnees.premiereLigneExcel = ligne+1;
                        break;
                    }
                }
                diagoX++;
            }
            if (!casSortie_PremLigne) MesDonnees.premiereLigneExcel = 1;

            diagoX = 0;
            casSortie_PremLigne = false;
            // Checks columns from the right, testing rows 1 through derniereLigne in each, and
            // stops at the first column holding any value. If none is found, the fallback is 16.
            while (!casSortie_PremLigne && diagoX < derniereColonne)
            {
                int colonne = derniereColonne - diagoX;
                for (int k = 1; k <= derniereLigne; k++)
                {
                    _Rng = _Sheet.Range[(MesDonnees.dicoCol[colonne] + k.ToString())];
                    if (_Rng.Value2 != null && Convert.ToString(_Rng.Value2) != "")
                    {
                        casSortie_PremLigne = true;
                        MesDonnees.derniereColonneExcel = colonne;
                        break;
                    }
                }
                diagoX++;
            }
            if (!casSortie_PremLigne) MesDonnees.derniereColonneExcel = 16;



            int dernCol = MesDonnees.derniereColonneExcel;

            _nbLignes = nbL;
            _firstCell = "A" + MesDonnees.premiereLigneExcel;
            // With premiereLigneExcel 6 and nbL 10, the block runs from A6 to row 16 of the last
            // column.
            _endCell = MesDonnees.dicoCol[dernCol] + (_nbLignes+MesDonnees.premiereLigneExcel);
        }

        #endregion


        #region POUR GESTION DES PORTES
        internal Dictionary<string, string> LitColonne(string colonneCle, string colonneALire)
        {
            Dictionary<string, string> dicoCodeEtInfos = new Dictionary<string, string>();

            // Reads _nbLignes rows starting at premiereLigneExcel, so InitialiseCompteurs* must
            // run first. Rows with an empty key are skipped. A repeated key keeps the value of its
            // last row.
            for (int p = MesDonnees.premiereLigneExcel; p < MesDonnees.premiereLigneExcel + _nbLignes; p++)
            {
                try
                {
                    _Rng = _Sheet.Range[(colonneCle + p.ToString())];

                    string cleCourante = Convert.ToString(_Rng.Value2);

                    _Rng = _Sheet.Range[(colonneALire + p.ToString())];

                    if (cleCourante != null && cleCourante != "") dicoCodeEtInfos[cleCourante] = Convert.ToString(_Rng.Value2);
                }
                catch
                {
                    // After a COM error the row is retried once, 10 ms later. A second failure
                    // logs the error and returns null, dropping every row already read, so callers
                    // must handle a null result.
                    try
                    {
                        System.Threading.Thread.Sleep(10);

                        _Rng = _Sheet.Range[(colonneCle + p.ToString())];

                        string cleCourante = Convert.ToString(_Rng.Value2);

                        _Rng = _Sheet.Range[(colonneALire + p.ToString())];

                        if (cleCourante != null && cleCourante != "") dicoCodeEtInfos[cleCourante] = Convert.ToString(_Rng.Value2);
                    }
                    catch
                    {
                        GestionnaireStreamWriter.EcritStreamWriter("\t\t\t Impossible de lire la colonne Excel");
                        return null;
                    }
                }
            }

            return dicoCodeEtInfos;
        }

        /// <summary>
        /// Keys are offsets from premiereLigneExcel, so with a first row of 6, key 0 writes row 6
        /// and key 3 writes row 9. Rows are written in ascending key order. The first failed write
        /// returns false and leaves the earlier writes in place.
        /// </summary>
        internal bool EcritColonne(string colonne, SortedDictionary<int, string> dicoValeurs)
        {
            foreach (int k in dicoValeurs.Keys)
            {
                int ligne = k + MesDonnees.premiereLigneExcel;

                if (!EcritCellule(colonne + ligne.ToString(), dicoValeurs[k])) return false;
            }
            return true;
        }

        /// <summary>
        /// Formats the block from _firstCell to _endCell in three stages, and each of the first two
        /// is retried once after 100 ms. Only a failure of the row-height stage returns false. A
        /// failed border or alignment stage, or a failed conditional-format copy, is logged but
        /// still returns true.
        /// </summary>
        internal bool RecopieMeFExcel()
        {
            string ecritGfic = "\t\t Vérification RecopieMeFExcel";

            bool casReussi = false;

            _Rng = _Sheet.Range[_firstCell, _endCell];

            try
            {
                _Rng.Borders.Weight = Excel.XlBorderWeight.xlThin;
                _Rng.Borders[Excel.XlBordersIndex.xlEdgeTop].Weight = Excel.XlBorderWeight.xlMedium;
                _Rng.Cells.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                _Rng.Cells.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                ecritGfic += "\r\n\t\t\t Mise en forme réussie";
            }
            catch
            {
                System.Threading.Thread.Sleep(100);
                try
                {
                    _Rng.Borders.Weight = Excel.XlBorderWeight.xlThin;
                    _Rng.Borders[Excel.XlBordersIndex.xlEdgeTop].Weight = Excel.XlBorderWeight.xlMedium;
                    _Rng.Cells.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                    _Rng.Cells.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                    ecritGfic += "\r\n\t\t\t Mise en forme réussie";
                }
                catch
                {
                    ecritGfic += "\r\n\t\t\t Mise en forme ECHOUEE";
                }
            }
            // Every row of the block takes the height of the block's first row.
            double rowHeight = _Sheet.Range[_firstCell].RowHeight;
            try
            {
                _Rng.Rows.RowHeight = rowHeight;
                ecritGfic += "\r\n\t\t\t Hauteur de ligne ajustée";
            }
            catch
            {
                System.Threading.Thread.Sleep(100);
                try
                {
                    _Rng.Rows.RowHeight = rowHeight;
                    ecritGfic += "\r\n\t\t\t Hauteur de ligne ajustée";
                }
                catch
                {
                    ecritGfic += "\r\n\t\t\t Adaptation hauteur de ligne ECHOUEE";
                    GestionnaireStreamWriter.EcritStreamWriter(ecritGfic);
                    return casReussi;
                }
            }

            ecritGfic += "\r\n\t\t\t Copie des mises en forme conditionnelles";

            try
            {
                // For each column index below derniereColonneExcel, the conditional formats of the
                // first data-row cell are added to the rows beneath it in the same column.
                for (int k = 0; k < MesDonnees.derniereColonneExcel; k++)
                {
                    Excel.Range r = _Sheet.Range[(MesDonnees.dicoCol[k] + MesDonnees.premiereLigneExcel.ToString())];

                    Excel.FormatConditions formatConditions = r.FormatConditions;

                    Excel.Range r1 = _Sheet.Range[(MesDonnees.dicoCol[k] + (r.Row + 1).ToString())];
                    // The target range runs from the row after the first data row down to the
                    // block's last row, _nbLignes rows below premiereLigneExcel as _endCell.
                    Excel.Range r2 = _Sheet.Range[(MesDonnees.dicoCol[k] + (_nbLignes + MesDonnees.premiereLigneExcel).ToString())];
                    Excel.Range r3 = _Sheet.Range[r1, r2];

                    foreach (Excel.FormatCondition fc in formatConditions)
                    {
                        // Only cell-value conditions are copied. Each copy carries the operator,
                        // the first formula, the fill colour and the font colour, and other
                        // condition types are left out.
                        if (fc.Type == (int)Excel.XlFormatConditionType.xlCellValue)
                        {
                            Excel.FormatCondition fCondition = r3.FormatConditions.Add(Excel.XlFormatConditionType.xlCellValue, fc.Operator, fc.Formula1);

                            fCondition.Interior.Color = fc.Interior.Color;
                            fCondition.Font.Color = fc.Font.Color;
                        }
                    }
                }

                ecritGfic += "\r\n\t\t\t Copie des mises en forme conditionnelles réussie";
            }
            catch
            {
                ecritGfic += "\r\n\t\t\t Copie des mises en forme conditionnelles ECHOUEE";
            }

            GestionnaireStreamWriter.EcritStreamWriter(ecritGfic);
            return true;
        }


        /// <summary>
        /// Places the image file inside the cell or range, keeping its aspect ratio and leaving a
        /// margin of MesDonnees.bordure (a fraction of the cell size). The image is centered along
        /// the axis that has room to spare.
        /// </summary>
        internal void IntegrateurImage(string imagePath, string range)
        {
            string ecritGfic = "\r\n\t Verification IntegrateurImage";

            Excel.Range cell = _Sheet.Range[range];


            double cellLeft = (double)cell.Left;
            double cellTop = (double)cell.Top;
            ecritGfic += "\r\n\t\t (left ; top) = " + cellLeft + " ; " + cellTop + ")";


            double cellWidth = (double)cell.Width;
            double cellHeight = (double)cell.Height;
            ecritGfic += "\r\n\t\t (left ; top ; lrgCellule ; htCellule ) = (" + cellLeft + " ; " + cellTop + " ; " + cellWidth + " ; " + cellHeight + ")";

            //Insert the image at the cell position
            System.Drawing.Image img = System.Drawing.Image.FromFile(imagePath);

            double imgWidth = 0, imgHeight = 0;

            // If the image is proportionally narrower than the cell, height is the limit;
            // otherwise width is. Example: a 100×50 cell with a 300×300 image and bordure 0.1
            // takes the first case. The image is then 45×45, placed 27.5 in from the left and 2.5
            // down from the top.
            if ((double)img.Width / (double)img.Height < cellWidth / cellHeight)
            {
                imgHeight = cellHeight * (1 - MesDonnees.bordure);
                imgWidth = (double)img.Width / (double)img.Height * imgHeight;

                cellLeft = cellLeft + (cellWidth - imgWidth) * 0.5;
                cellTop = cellTop + MesDonnees.bordure * 0.5 * cellHeight;

                ecritGfic += "\r\n\t\t\t cas 1 - lrgImage ; htImage ; left ; top :: " + imgWidth + " ; " + imgHeight + " ; " + cellLeft + " ; " + cellTop;
            }
            else
            {
                imgWidth = cellWidth * (float)(1 - MesDonnees.bordure);
                imgHeight = (double)img.Height / (double)img.Width * imgWidth;

                cellLeft = cellLeft + MesDonnees.bordure * 0.5 * cellWidth;
                cellTop = cellTop + (cellHeight - imgHeight) * 0.5;

                ecritGfic += "\r\n\t\t\t cas 2 - lrgImage ; htImage ; left ; top :: " + imgWidth + " ; " + imgHeight + " ; " + cellLeft + " ; " + cellTop;
            }

            ecritGfic += "\r\n\t\t\t Cellule " + range + " - (left, top, lrgCellule, htCellule, lrgImage, htImage, img.Width, img.Height) = (" + cellLeft + "; " + cellTop + "; " + cellWidth + "; " + cellHeight + "; " + imgWidth + "; " + imgHeight + "; " + img.Width + "; " + img.Height + ")";

            try
            {
                // The picture is embedded rather than linked, and it is saved with the workbook.
                Excel.Shape shpToCenter = _Sheet.Shapes.AddPicture(imagePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoCTrue, (float)cellLeft, (float)cellTop, (float)imgWidth, (float)imgHeight);

                shpToCenter.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoTrue;

                shpToCenter.Left = (float)cellLeft;
                shpToCenter.Top = (float)cellTop;

                // The picture moves with its cells but keeps its size when they are resized. Any
                // failure while inserting it is ignored.
                shpToCenter.Placement = Excel.XlPlacement.xlMove;

            }
            catch { }
        }
        #endregion


        #region COMMUN
        /// <summary>
        /// Asks for a target path, starting in MesDonnees.pathDocRevit. It returns false only when
        /// the dialog is cancelled. A read-only workbook or a failed save shows a message asking
        /// the user to save manually and still returns true.
        /// </summary>
        internal bool SauvegardeExcel(string filePathModif)
        {
            using (var fileDialog = new SaveFileDialog())

            {
                fileDialog.InitialDirectory = MesDonnees.pathDocRevit;
                fileDialog.Filter = "excel files (*.xl*)|*.xl*|*.xlsx(*.xlsx)|*.xlsx";
                // FilterIndex is 1-based, so the *.xlsx filter is preselected.
                fileDialog.FilterIndex = 2;
                fileDialog.RestoreDirectory = true;

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        if (_WB.ReadOnly)
                        {
                            TaskDialog.Show("Nordline", "Merci d'enregistrer manuellement votre fichier, qui est en lecture seule pour le moment, puis de fermer cette boite de dialogue");
                            return true;
                        }

                        // The file is saved under the name chosen in the dialog, in the
                        // xlWorkbookNormal format with shared access.
                        _WB.SaveAs(fileDialog.FileName, Excel.XlFileFormat.xlWorkbookNormal, _misValue, _misValue, false, _misValue, Excel.XlSaveAsAccessMode.xlShared, Excel.XlSaveConflictResolution.xlLocalSessionChanges, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                        GestionnaireStreamWriter.EcritStreamWriter("\t\t Sauvegarde réalisée avec succès");

                        // After SaveAs, _WB and _Sheet are rebound to Excel's active workbook and
                        // sheet, so later writes go to the workbook as Excel now holds it.
                        _WB = _XL.ActiveWorkbook;
                        _Sheet = (Excel.Worksheet)_WB.ActiveSheet;

                        return true;
                    }
                    catch
                    {
                        TaskDialog.Show("Nordline", "Impossible de sauvegarder le fichier, faites-le manuellement pour éviter d'écrire dans le fichier modèle. Puis fermez cette boite de dialogue.");
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Closes the workbook without saving. Excel is quit and its COM object released only when
        /// no other workbook remains open, so an instance that still has other files open keeps
        /// running.
        /// </summary>
        internal void FermeExcel()
        {
            _WB.Close(false, Type.Missing, Type.Missing);

            if (_XL.Workbooks.Count < 1)
            {
                _XL.Quit();
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_XL);
            }
        }
        #endregion

    }
}
