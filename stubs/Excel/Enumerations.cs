// Remplaçant de l'interop Excel (Excel absent de ces machines) : les énumérations que les
// compléments passent à Excel. Seuls les noms comptent ; les valeurs sont propres à ce remplaçant.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlCellType { xlCellTypeLastCell }
    public enum XlBorderWeight { xlHairline, xlThin, xlMedium, xlThick }
    public enum XlBordersIndex { xlEdgeLeft, xlEdgeTop, xlEdgeBottom, xlEdgeRight, xlInsideVertical, xlInsideHorizontal }
    public enum XlHAlign { xlHAlignGeneral, xlHAlignLeft, xlHAlignCenter, xlHAlignRight }
    public enum XlVAlign { xlVAlignTop, xlVAlignCenter, xlVAlignBottom }
    public enum XlFormatConditionType { xlCellValue, xlExpression }
    public enum XlFormatConditionOperator { xlBetween, xlNotBetween, xlEqual, xlNotEqual, xlGreater, xlLess, xlGreaterEqual, xlLessEqual }
    public enum XlPlacement { xlMoveAndSize, xlMove, xlFreeFloating }
    public enum XlFileFormat { xlWorkbookNormal, xlOpenXMLWorkbook }
    public enum XlSaveAsAccessMode { xlNoChange, xlShared, xlExclusive }
    public enum XlSaveConflictResolution { xlUserResolution, xlLocalSessionChanges, xlOtherSessionChanges }
}
