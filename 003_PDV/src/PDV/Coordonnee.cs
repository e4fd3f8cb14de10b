using System;
using Autodesk.Revit.DB;
using NetTopologySuite.Geometries;


namespace PDV
{
    /// <summary>
    /// Classe de point en 2 dimensions permettant de faire des calculs sur les coordonnées
    /// </summary>
    internal class Coordonnee
    {
        /// <summary>
        /// Abscisse du point
        /// </summary>
        internal double X { get; set; }
        /// <summary>
        /// Ordonnée du point
        /// </summary>
        internal double Y { get; set; }

        /// <summary>
        /// Comment constuire un point à partir de ses deux coordonnées en double
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        internal Coordonnee(double x = 0, double y = 0)
        {
            // The default arguments make a parameterless call give the origin (0, 0).
            X = x;
            Y = y;
        }
        /// <summary>
        /// Comment construire un point à partir d'un point NetTopologySuite.Geometries.Coordinate
        /// </summary>
        /// <param name="coord">NetTopologySuite.Geometries.Coordinate</param>
        internal Coordonnee(NetTopologySuite.Geometries.Coordinate coord)
        {
            // Only X and Y are copied, so the Z of the NetTopologySuite coordinate is dropped and the point
            // lives in plan.
            X = coord.X;
            Y = coord.Y;
        }

        /// <summary>
        /// Comment construire un point à partir d'un point Autodesk.Revit.Db.XYZ
        /// </summary>
        /// <param name="point"></param>
        internal Coordonnee(XYZ point)
        {
            // The Z of the Revit point is dropped, so points taken at different levels can
            // coincide here.
            X = point.X;
            Y = point.Y;
        }
        /// <summary>
        /// Somme de deux points (somme des coordonnées)
        /// </summary>
        /// <param name="c1">premier point</param>
        /// <param name="c2">deuxième point</param>
        /// <returns></returns>
        public static Coordonnee operator +(Coordonnee c1, Coordonnee c2)
        {
            // Each operator returns a new instance and leaves both operands unchanged.
            return new Coordonnee(c1.X + c2.X, c1.Y + c2.Y);
        }
        /// <summary>
        /// Soustraction entre deux points (Différence des coordonnées)
        /// </summary>
        /// <param name="c1">Premier point</param>
        /// <param name="c2">Deuxième point</param>
        /// <returns></returns>
        public static Coordonnee operator -(Coordonnee c1, Coordonnee c2)
        {
            return new Coordonnee(c1.X - c2.X, c1.Y - c2.Y);
        }
        /// <summary>
        /// Multiplication du point par un nombre (Multiplication des coordonnées par ce réel)
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        public static Coordonnee operator *(Coordonnee c1, double k)
        {
            return new Coordonnee(c1.X * k, c1.Y * k);
        }
        /// <summary>
        /// Multiplication d'un nombre par un point
        /// </summary>
        /// <param name="k"></param>
        /// <param name="c1"></param>
        /// <returns></returns>
        public static Coordonnee operator *(double k, Coordonnee c1)
        {
            return new Coordonnee(c1.X * k, c1.Y * k);
        }
        /// <summary>
        /// Division d'une coordonnée par un scalaire
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        public static Coordonnee operator /(Coordonnee c1, double k)
        {
            // Dividing by zero raises no exception in double arithmetic; it gives infinite or NaN
            // components instead.
            return new Coordonnee(c1.X / k, c1.Y / k);
        }
        /// <summary>
        /// Longueur du vecteur.
        /// <para>Fonctionne comme si le point était un vecteur à partir de l'origine des coordonnées</para>
        /// </summary>
        internal double longueur
        {
            // This is the Euclidean norm, for example (3, 4) gives 5.
            get { return Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2)); }
        }
        /// <summary>
        /// Affichage du point sous la forme "(x, y)"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"({X}, {Y})";
        }
        /// <summary>
        /// Convertit le point en Autodesk.Revit.Db.XYZ avec : z = 0 par défaut ou le paramètre choisi pour z en entrée
        /// </summary>
        /// <param name="z">Cote du point</param>
        /// <returns></returns>
        public XYZ ConvertitXYZ(double z = 0)
        {
            // A z of 0 is treated as "not given" and replaced by UTILS.MesDonnees.z, so an
            // explicit 0 gets elevation 0 only when that shared value is 0.
            if (z != 0)
            { 
                return new XYZ(X, Y, z);
            }
            else
            {
                return new XYZ(X, Y, UTILS.MesDonnees.z);
            }
        }
        /// <summary>
        /// Méthode qui convertit le point en point NetTopologySuite.Geometries.Coordinate avec z=0 par défaut ou le paramètre en entrée
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public Coordinate ConvertitGeo(double z = 0)
        {
            // This follows the same rule as ConvertitXYZ: z = 0 falls back to UTILS.MesDonnees.z.
            if (z != 0)
            { 
                return new CoordinateZ(X, Y, z);
            }
            else
            {
                return new CoordinateZ(X, Y, UTILS.MesDonnees.z);
            }
        }
        /// <summary>
        /// Méthode qui calcule le produit scalaire entre les deux points
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public double ProduitScalaire(Coordonnee c)
        {
            // A result of zero means the two vectors are perpendicular, for example (1, 0)·(0, 2)
            // = 0.
            return X * c.X + Y * c.Y;
        }
        /// <summary>
        /// Methode qui donne le déterminant des points s'ils sont considérés comme des vecteurs non nuls
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public double Determinant(Coordonnee c)
        {
            // This is the 2D cross product. It is positive when c turns anticlockwise from this
            // vector, negative when clockwise and zero when they are parallel, for example (1,
            // 0)×(0, 1) = 1.
            return X * c.Y - Y * c.X;
        }
    }
}
