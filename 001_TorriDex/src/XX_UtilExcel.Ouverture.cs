using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;

namespace TorriDex
{
    partial class XX_UtilExcel
    {
        /// <summary>
        /// Ouvre le classeur et sa feuille active ; _initReussie dit si l'ouverture a réussi. En cas
        /// d'échec, un classeur vide tient la place, que FermeExcel peut fermer.
        /// </summary>
        internal XX_UtilExcel(string path, bool lectureSeule)
        {
            _filepath = path;
            _misValue = Missing.Value;
            _XL = new Excel.Application();
            try
            {
                _WB = _XL.Workbooks.Open(path, _misValue, lectureSeule);
                _Sheet = (Excel.Worksheet)_WB.ActiveSheet;
                _initReussie = true;
            }
            catch
            {
                _WB = _XL.Workbooks.Add();
                _Sheet = (Excel.Worksheet)_WB.ActiveSheet;
                _initReussie = false;
            }
        }

        internal bool EcritCellule(string adresse, string valeur)
        {
            try
            {
                _Sheet.Range[adresse].Value2 = valeur;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
