// Remplaçant de l'interop Excel (Excel absent de ces machines) : les mises en forme
// conditionnelles d'une plage (type, opérateur, formule, couleurs), sur celles de ClosedXML.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    // Les mises en forme conditionnelles qui s'appliquent à la cellule en haut à gauche de la plage.
    public class FormatConditions : IEnumerable
    {
        readonly Range _plage;
        internal FormatConditions(Range plage) { _plage = plage; }

        public IEnumerator GetEnumerator()
        {
            IXLAddress coin = _plage.Coin().Address;
            return _plage.Ws.ConditionalFormats.Where(cf => cf.Ranges.Any(r => r.RangeAddress.Contains(coin)))
                .Select(cf => new FormatCondition(cf)).ToList().GetEnumerator();
        }

        // Les six opérateurs à une borne, dans l'ordre de FormatCondition.Operateurs.
        static readonly Func<IXLConditionalFormat, string, IXLStyle>[] Conditions =
        {
            (cf, f) => cf.WhenEquals(f), (cf, f) => cf.WhenNotEquals(f), (cf, f) => cf.WhenGreaterThan(f),
            (cf, f) => cf.WhenLessThan(f), (cf, f) => cf.WhenEqualOrGreaterThan(f), (cf, f) => cf.WhenEqualOrLessThan(f)
        };

        // Ajoute à toute la plage une condition sur la valeur (xlCellValue, avec Operator) ou une
        // formule vraie (xlExpression). Formula1 qui commence par "=" est une formule ("=5",
        // "=\"OK\"", "=$A$1") ; sans "=", une valeur. Les opérateurs à deux bornes demandent une
        // Formula2 que cette signature n'a pas : refusés.
        public FormatCondition Add(XlFormatConditionType Type, object Operator, object Formula1)
        {
            string f = Convert.ToString(Formula1, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(f)) throw new ArgumentException("Formula1 vide");
            if (Type != XlFormatConditionType.xlCellValue && Type != XlFormatConditionType.xlExpression)
                throw new ArgumentException("Type de condition non pris en charge : " + Type);
            int k = Type == XlFormatConditionType.xlExpression ? -1
                : Array.IndexOf(FormatCondition.Operateurs, (XlFormatConditionOperator)Convert.ToInt32(Operator, CultureInfo.InvariantCulture));
            if (Type == XlFormatConditionType.xlCellValue && (k < 0 || k >= Conditions.Length))
                throw new ArgumentException("Opérateur non pris en charge : " + Operator);
            IXLConditionalFormat cf = _plage.Plage().AddConditionalFormat();
            if (k < 0) cf.WhenIsTrue(f); else Conditions[k](cf, f);
            return new FormatCondition(cf);
        }
    }

    public class FormatCondition
    {
        // Les opérateurs d'Excel, rangés comme ceux de ClosedXML (XLCFOperator, mêmes indices).
        internal static readonly XlFormatConditionOperator[] Operateurs =
        {
            XlFormatConditionOperator.xlEqual, XlFormatConditionOperator.xlNotEqual, XlFormatConditionOperator.xlGreater,
            XlFormatConditionOperator.xlLess, XlFormatConditionOperator.xlGreaterEqual, XlFormatConditionOperator.xlLessEqual,
            XlFormatConditionOperator.xlBetween, XlFormatConditionOperator.xlNotBetween
        };
        readonly IXLConditionalFormat _cf;
        internal FormatCondition(IXLConditionalFormat cf) { _cf = cf; }

        // (int)XlFormatConditionType ; -1 pour les autres sortes (barres, échelles de couleurs…).
        public int Type => _cf.ConditionalFormatType == XLConditionalFormatType.CellIs ? (int)XlFormatConditionType.xlCellValue
            : _cf.ConditionalFormatType == XLConditionalFormatType.Expression ? (int)XlFormatConditionType.xlExpression : -1;

        // (int)XlFormatConditionOperator d'une condition sur la valeur ; -1 sinon.
        public int Operator => _cf.ConditionalFormatType == XLConditionalFormatType.CellIs && (int)_cf.Operator < Operateurs.Length
            ? (int)Operateurs[(int)_cf.Operator] : -1;

        // La première formule telle que le fichier l'écrit, précédée de "=" : "=5", "=\"OK\"",
        // "=$A$1" ; null si la condition n'en a pas.
        public string Formula1
        {
            get
            {
                XLFormula f;
                if (!_cf.Values.TryGetValue(1, out f) || f == null || string.IsNullOrEmpty(f.Value)) return null;
                string v = f.Value;
                double nombre;
                // Même règle que ClosedXML à l'écriture : un texte simple est mis entre guillemets.
                bool telQuel = f.IsFormula || (v.Length > 1 && v.StartsWith("\"") && v.EndsWith("\""))
                    || double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out nombre);
                return "=" + (telQuel ? v : "\"" + v.Replace("\"", "\"\"") + "\"");
            }
        }

        public Interior Interior => new Interior(_cf);
        public Font Font => new Font(_cf);
    }

    // Le fond appliqué quand la condition est vraie. Color : voir Couleurs ; écrire null ne change rien.
    public class Interior
    {
        readonly IXLConditionalFormat _cf;
        internal Interior(IXLConditionalFormat cf) { _cf = cf; }
        public object Color
        {
            get { return Couleurs.VersExcel(_cf.Style.Fill.BackgroundColor, XLWorkbook.DefaultStyle.Fill.BackgroundColor); }
            set { if (value != null) _cf.Style.Fill.BackgroundColor = Couleurs.DepuisExcel(value); }
        }
    }

    // La couleur du texte quand la condition est vraie. Color : voir Couleurs ; écrire null ne change rien.
    public class Font
    {
        readonly IXLConditionalFormat _cf;
        internal Font(IXLConditionalFormat cf) { _cf = cf; }
        public object Color
        {
            get { return Couleurs.VersExcel(_cf.Style.Font.FontColor, XLWorkbook.DefaultStyle.Font.FontColor); }
            set { if (value != null) _cf.Style.Font.FontColor = Couleurs.DepuisExcel(value); }
        }
    }

    // Les couleurs à la façon d'Excel : un entier rouge + vert·256 + bleu·65536 (0xBBGGRR).
    internal static class Couleurs
    {
        // Null quand la mise en forme n'a pas de couleur à elle : absente, transparente, ou égale à
        // celle du style par défaut (ClosedXML ne l'écrit alors pas). Une couleur de thème n'est pas
        // résolue ici : elle se lit null aussi.
        internal static object VersExcel(XLColor couleur, XLColor parDefaut)
        {
            if (couleur == null || !couleur.HasValue || couleur.ColorType == XLColorType.Theme || couleur.Equals(parDefaut)) return null;
            System.Drawing.Color c = couleur.Color;
            return c.A == 0 ? null : (object)(c.R + c.G * 256 + c.B * 65536);
        }

        internal static XLColor DepuisExcel(object valeur)
        {
            int n = Convert.ToInt32(valeur, CultureInfo.InvariantCulture);
            return XLColor.FromArgb(n & 0xFF, (n >> 8) & 0xFF, (n >> 16) & 0xFF);
        }
    }
}
