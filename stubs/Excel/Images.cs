// Remplaçant de l'interop Excel (Excel absent de ces machines) : les images posées sur une feuille,
// incorporées au classeur par ClosedXML, placées et dimensionnées en points.
using System;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;

namespace Microsoft.Office.Interop.Excel
{
    public class Shapes
    {
        readonly _Worksheet _feuille;
        internal Shapes(_Worksheet feuille) { _feuille = feuille; }

        // Pose l'image du fichier à Left, Top (points depuis le coin de la feuille), à la taille
        // Width × Height (points). L'image est toujours incorporée au classeur : LinkToFile et
        // SaveWithDocument sont sans effet. Elle suit et s'étire avec ses cellules (xlMoveAndSize).
        public Shape AddPicture(string Filename, object LinkToFile, object SaveWithDocument,
            float Left, float Top, float Width, float Height)
        {
            var forme = new Shape(_feuille.Xl.AddPicture(Filename), Left, Top, Width, Height);
            forme.Place();
            return forme;
        }
    }

    public class Shape
    {
        readonly IXLPicture _image;
        readonly float _largeur, _hauteur;
        float _gauche, _haut;
        XlPlacement _placement = XlPlacement.xlMoveAndSize;

        internal Shape(IXLPicture image, float gauche, float haut, float largeur, float hauteur)
        {
            _image = image; _gauche = gauche; _haut = haut; _largeur = largeur; _hauteur = hauteur;
        }

        // Gardé tel quel ; ClosedXML enregistre toujours l'image à proportions verrouillées.
        public object LockAspectRatio { get; set; }
        // Position en points ; la changer déplace l'image. Placement aussi la réancre.
        public float Left { get { return _gauche; } set { _gauche = value; Place(); } }
        public float Top { get { return _haut; } set { _haut = value; Place(); } }
        public XlPlacement Placement { get { return _placement; } set { _placement = value; Place(); } }

        // Les points deviennent des pixels (règle de Mesures) ; l'ancrage se fait sur la cellule qui
        // contient le coin haut-gauche, et pour xlMoveAndSize aussi sur celle du coin bas-droit.
        internal void Place()
        {
            IXLWorksheet ws = _image.Worksheet;
            double x = _gauche / Mesures.PointsParPixel, y = _haut / Mesures.PointsParPixel;
            double l = _largeur / Mesures.PointsParPixel, h = _hauteur / Mesures.PointsParPixel;
            int dx, dy;
            IXLCell depart = ws.Cell(Mesures.Ligne(ws, y, out dy), Mesures.Colonne(ws, x, out dx));
            // ClosedXML ne fixe la taille qu'en placement « déplacer » ou « libre » : d'abord là.
            _image.MoveTo(depart, dx, dy).WithSize((int)Math.Round(l), (int)Math.Round(h));
            if (_placement == XlPlacement.xlFreeFloating)
                _image.MoveTo((int)Math.Round(x), (int)Math.Round(y));
            else if (_placement == XlPlacement.xlMoveAndSize)
            {
                int fx, fy;
                IXLCell fin = ws.Cell(Mesures.Ligne(ws, y + h, out fy), Mesures.Colonne(ws, x + l, out fx));
                _image.MoveTo(depart, dx, dy, fin, fx, fy);
            }
        }
    }
}
