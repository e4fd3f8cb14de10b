// Remplaçant de l'interop Excel (Excel absent de ces machines) : la feuille et ses plages de
// cellules (valeurs, bordures, alignements, hauteurs de ligne, position), sur la feuille ClosedXML.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    // Les membres d'une feuille de calcul.
    public abstract class _Worksheet
    {
        internal readonly IXLWorksheet Xl;

        internal _Worksheet(IXLWorksheet xl) { Xl = xl; Range = new AccesPlage(this); Shapes = new Shapes(this); }
        // La feuille entière.
        public Range Cells => new Range(this, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber);
        // Range["B7"], Range["A1:C4"], Range[coin1, coin2].
        public AccesPlage Range { get; private set; }
        public Shapes Shapes { get; private set; }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(IXLWorksheet xl) : base(xl) { }
    }

    // Donne une plage par son adresse, ou celle qui couvre deux coins (adresses ou plages).
    // Une adresse invalide lève l'exception de ClosedXML.
    public class AccesPlage
    {
        readonly _Worksheet _feuille;
        internal AccesPlage(_Worksheet feuille) { _feuille = feuille; }
        public Range this[object Cell1] => Plage(Cell1);
        public Range this[object Cell1, object Cell2] => Couvre(Plage(Cell1), Plage(Cell2));

        Range Couvre(Range a, Range b)
        {
            return new Range(_feuille, Math.Min(a.L1, b.L1), Math.Min(a.C1, b.C1), Math.Max(a.L2, b.L2), Math.Max(a.C2, b.C2));
        }

        Range Plage(object cellule)
        {
            if (cellule is Range) return (Range)cellule;
            IXLRangeAddress adr = _feuille.Xl.Range(Convert.ToString(cellule, CultureInfo.InvariantCulture)).RangeAddress;
            return new Range(_feuille, adr.FirstAddress.RowNumber, adr.FirstAddress.ColumnNumber, adr.LastAddress.RowNumber, adr.LastAddress.ColumnNumber);
        }
    }

    // Un bloc rectangulaire de cellules : lignes L1 à L2, colonnes C1 à C2 (à partir de 1).
    public class Range
    {
        internal readonly _Worksheet Feuille;
        internal readonly int L1, C1, L2, C2;
        internal Range(_Worksheet feuille, int l1, int c1, int l2, int c2) { Feuille = feuille; L1 = l1; C1 = c1; L2 = l2; C2 = c2; }
        internal IXLWorksheet Ws => Feuille.Xl;
        internal IXLRange Plage() => Ws.Range(L1, C1, L2, C2);
        internal IXLCell Coin() => Ws.Cell(L1, C1);

        public int Row => L1;
        public int Column => C1;
        public Range Cells => this;
        public Range Rows => this;

        // xlCellTypeLastCell : la cellule à la dernière ligne et à la dernière colonne utilisées de
        // la feuille (contenu ou mise en forme) ; A1 sur une feuille vide.
        public Range SpecialCells(XlCellType Type, object Value)
        {
            if (Type != XlCellType.xlCellTypeLastCell) throw new ArgumentException("Type de cellules non pris en charge : " + Type);
            IXLRow ligne = Ws.LastRowUsed(XLCellsUsedOptions.All);
            IXLColumn colonne = Ws.LastColumnUsed(XLCellsUsedOptions.All);
            int l = ligne == null ? 1 : ligne.RowNumber(), c = colonne == null ? 1 : colonne.ColumnNumber();
            return new Range(Feuille, l, c, l, c);
        }

        // Lecture : la cellule en haut à gauche (null si vide, string, double ; une date donne son
        // numéro de série, un booléen reste booléen). Écriture : chaque cellule de la plage ; un
        // texte reste du texte (jamais converti en nombre ni en date), null efface.
        public object Value2
        {
            get
            {
                IXLCell cellule = Coin();
                object v;
                try { v = cellule.Value; }                      // une formule est recalculée par ClosedXML,
                catch (Exception) { v = cellule.CachedValue; }  // sinon la valeur gardée dans le fichier
                if (v == null || v is string) return string.IsNullOrEmpty((string)v) ? null : v;
                if (v is DateTime) return ((DateTime)v).ToOADate();
                if (v is TimeSpan) return ((TimeSpan)v).TotalDays;
                return v is bool ? v : Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
            set
            {
                for (int l = L1; l <= L2; l++)
                    for (int c = C1; c <= C2; c++)
                    {
                        IXLCell cellule = Ws.Cell(l, c);
                        if (value == null || value is Missing) cellule.Clear(XLClearOptions.Contents);
                        else if (value is string) cellule.SetValue((string)value);
                        else if (value is bool) cellule.SetValue((bool)value);
                        else if (value is DateTime) cellule.SetValue((DateTime)value);
                        else cellule.SetValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    }
            }
        }

        public dynamic Borders => new BorduresPlage(this);

        // Les alignements des cellules de la plage (lus sur la première) : XlHAlign et XlVAlign ; null
        // en lecture pour un alignement qui n'en est pas un (justifié…). Indexés par leur valeur.
        static readonly XLAlignmentHorizontalValues[] Horizontaux =
            { XLAlignmentHorizontalValues.General, XLAlignmentHorizontalValues.Left, XLAlignmentHorizontalValues.Center, XLAlignmentHorizontalValues.Right };
        static readonly XLAlignmentVerticalValues[] Verticaux =
            { XLAlignmentVerticalValues.Top, XLAlignmentVerticalValues.Center, XLAlignmentVerticalValues.Bottom };

        public object HorizontalAlignment
        {
            get { int i = Array.IndexOf(Horizontaux, Coin().Style.Alignment.Horizontal); return i < 0 ? null : (object)(XlHAlign)i; }
            set { Plage().Style.Alignment.Horizontal = Horizontaux[Convert.ToInt32(value, CultureInfo.InvariantCulture)]; }
        }

        public object VerticalAlignment
        {
            get { int i = Array.IndexOf(Verticaux, Coin().Style.Alignment.Vertical); return i < 0 ? null : (object)(XlVAlign)i; }
            set { Plage().Style.Alignment.Vertical = Verticaux[Convert.ToInt32(value, CultureInfo.InvariantCulture)]; }
        }

        // Hauteur en points de la première ligne ; l'écriture vaut pour chaque ligne de la plage.
        public dynamic RowHeight
        {
            get { return Ws.Row(L1).Height; }
            set { for (int l = L1; l <= L2; l++) Ws.Row(l).Height = Convert.ToDouble((object)value, CultureInfo.InvariantCulture); }
        }

        public FormatConditions FormatConditions => new FormatConditions(this);

        // Position (depuis le coin de la feuille) et taille, en points (règle dans Mesures).
        public dynamic Left => Mesures.ColonnesPt(Ws, 1, C1 - 1);
        public dynamic Top => Mesures.LignesPt(Ws, 1, L1 - 1);
        public dynamic Width => Mesures.ColonnesPt(Ws, C1, C2);
        public dynamic Height => Mesures.LignesPt(Ws, L1, L2);
    }

    // Unités. Une colonne de largeur w caractères (la largeur que donne ClosedXML) occupe
    // arrondi(7·w) + 5 pixels (5 de marge) ; 96 pixels et 72 points par pouce, donc 1 pixel =
    // 0,75 point. Les hauteurs de ligne sont en points. Masquées, elles comptent pour 0. Les images
    // (Shapes) suivent la même règle.
    internal static class Mesures
    {
        internal const double PointsParPixel = 72.0 / 96.0;

        internal static int ColonnePx(IXLWorksheet ws, int c)
        {
            IXLColumn colonne = ws.Column(c);
            return colonne.IsHidden || colonne.Width <= 0 ? 0 : (int)Math.Round(colonne.Width * 7, MidpointRounding.AwayFromZero) + 5;
        }

        internal static double LignePt(IXLWorksheet ws, int l) => ws.Row(l).IsHidden ? 0 : ws.Row(l).Height;
        internal static double ColonnesPt(IXLWorksheet ws, int de, int a) => Enumerable.Range(de, Math.Max(0, a - de + 1)).Sum(c => ColonnePx(ws, c)) * PointsParPixel;
        internal static double LignesPt(IXLWorksheet ws, int de, int a) => Enumerable.Range(de, Math.Max(0, a - de + 1)).Sum(l => LignePt(ws, l));

        // La colonne (la ligne) qui contient la position x (y) en pixels depuis le bord de la
        // feuille, et le décalage en pixels dans cette colonne (ligne).
        internal static int Colonne(IXLWorksheet ws, double x, out int decalage) => Trouve(x, XLHelper.MaxColumnNumber, c => ColonnePx(ws, c), out decalage);
        internal static int Ligne(IXLWorksheet ws, double y, out int decalage) => Trouve(y, XLHelper.MaxRowNumber, l => LignePt(ws, l) / PointsParPixel, out decalage);

        static int Trouve(double position, int dernier, Func<int, double> taillePx, out int decalage)
        {
            int i = 1; double debut = 0;
            while (i < dernier && debut + taillePx(i) <= position) debut += taillePx(i++);
            decalage = (int)Math.Round(position - debut);
            return i;
        }
    }

    // Les bordures d'une plage. Weight règle d'un coup tous les bords, extérieurs et intérieurs ;
    // lu, c'est le poids commun aux quatre côtés, null s'ils diffèrent.
    public class BorduresPlage
    {
        readonly Range _plage;
        internal BorduresPlage(Range plage) { _plage = plage; }

        public object Weight
        {
            get
            {
                var poids = Enumerable.Range(0, 4).Select(i => this[(XlBordersIndex)i].Weight).Distinct().ToList(); // les quatre côtés
                return poids.Count == 1 ? poids[0] : null;
            }
            set { IXLBorder b = _plage.Plage().Style.Border; b.OutsideBorder = b.InsideBorder = BordurePlage.Trait(value); }
        }

        public BordurePlage this[XlBordersIndex Index] => new BordurePlage(_plage, Index);
    }

    // Un bord d'une plage : un côté, ou les traits intérieurs d'un sens. Weight est un
    // XlBorderWeight, lu sur la première cellule qui porte le bord ; null sans trait.
    public class BordurePlage
    {
        // Indexé par la valeur de XlBorderWeight.
        static readonly XLBorderStyleValues[] Traits =
            { XLBorderStyleValues.Hair, XLBorderStyleValues.Thin, XLBorderStyleValues.Medium, XLBorderStyleValues.Thick };
        readonly Range _p;
        readonly XlBordersIndex _bord;
        internal BordurePlage(Range plage, XlBordersIndex bord) { _p = plage; _bord = bord; }

        public object Weight
        {
            get
            {
                IXLBorder b = _p.Coin().Style.Border;
                switch (_bord)
                {
                    case XlBordersIndex.xlEdgeLeft: return Poids(b.LeftBorder);
                    case XlBordersIndex.xlEdgeTop: return Poids(b.TopBorder);
                    case XlBordersIndex.xlEdgeBottom: return Poids(_p.Ws.Cell(_p.L2, _p.C1).Style.Border.BottomBorder);
                    case XlBordersIndex.xlEdgeRight: return Poids(_p.Ws.Cell(_p.L1, _p.C2).Style.Border.RightBorder);
                    case XlBordersIndex.xlInsideVertical: return _p.C2 > _p.C1 ? Poids(b.RightBorder) : null;
                    default: return _p.L2 > _p.L1 ? Poids(b.BottomBorder) : null;
                }
            }
            set
            {
                XLBorderStyleValues trait = Trait(value);
                IXLRange plage = _p.Plage();
                int lignes = _p.L2 - _p.L1 + 1, colonnes = _p.C2 - _p.C1 + 1;
                switch (_bord)
                {
                    case XlBordersIndex.xlEdgeLeft: plage.FirstColumn().Style.Border.LeftBorder = trait; break;
                    case XlBordersIndex.xlEdgeTop: plage.FirstRow().Style.Border.TopBorder = trait; break;
                    case XlBordersIndex.xlEdgeBottom: plage.LastRow().Style.Border.BottomBorder = trait; break;
                    case XlBordersIndex.xlEdgeRight: plage.LastColumn().Style.Border.RightBorder = trait; break;
                    case XlBordersIndex.xlInsideVertical:
                        if (colonnes < 2) break;
                        plage.Range(1, 1, lignes, colonnes - 1).Style.Border.RightBorder = trait;
                        plage.Range(1, 2, lignes, colonnes).Style.Border.LeftBorder = trait;
                        break;
                    default:
                        if (lignes < 2) break;
                        plage.Range(1, 1, lignes - 1, colonnes).Style.Border.BottomBorder = trait;
                        plage.Range(2, 1, lignes, colonnes).Style.Border.TopBorder = trait;
                        break;
                }
            }
        }

        internal static XLBorderStyleValues Trait(object poids) => Traits[Convert.ToInt32(poids, CultureInfo.InvariantCulture)];

        // Les traits pointillés ou tiretés comptent pour leur épaisseur.
        static object Poids(XLBorderStyleValues trait)
        {
            if (trait == XLBorderStyleValues.None) return null;
            if (trait == XLBorderStyleValues.Hair) return XlBorderWeight.xlHairline;
            if (trait == XLBorderStyleValues.Thick || trait == XLBorderStyleValues.Double) return XlBorderWeight.xlThick;
            return trait.ToString().StartsWith("Medium") || trait == XLBorderStyleValues.SlantDashDot ? XlBorderWeight.xlMedium : XlBorderWeight.xlThin;
        }
    }
}
