/*
 * Holds the outcome of an intersection test in one of three forms: a single point, a list of
 * points, or an overlapping segment. Type and ToString inspect the fields in the same order, so
 * when more than one is set the single point takes precedence, then the list, then the segment.
 */
using System.Collections.Generic;

namespace PDV
{
    internal class ResultatIntersection
    {
        //Attributs
    #pragma warning disable IDE1006 // Styles d'affectation de noms
        private Coordonnee _pointUnique;
        private List<Coordonnee> _pointsMultiples;
        private Segment2D _segment;
    #pragma warning restore IDE1006 // Styles d'affectation de noms

        //Propriétés
        internal Coordonnee point { get { return _pointUnique; } set { _pointUnique = value; } }

        internal List<Coordonnee> pointsMultiples { get { return _pointsMultiples; } set { _pointsMultiples = value; } }

        internal Segment2D segment { get { return _segment; } set { _segment = value; } }

        /// <summary>
        /// Returns a label for the first non-null field; with no field set the result is "Non
        /// defini".
        /// </summary>
        internal string Type
        {
            get
            {
                if (_pointUnique != null)
                {
                    return ("Intersection Unique");
                }
                else if (_pointsMultiples != null)
                {
                    return ("Intersections multiples");
                }
                else if (_segment != null)
                {
                    return ("Superposition");
                }
                else
                {
                    return ("Non defini");
                }
            }
        }
        public override string ToString()
        {
            if (_pointUnique != null)
            {
                return (string.Format("{0}", _pointUnique));
            }
            else if (_pointsMultiples != null)
            {
                // Each point is followed by a space, so the text ends with a trailing space and an
                // empty list yields an empty string.
                string pts = "";
                foreach (Coordonnee pt in _pointsMultiples)
                {
                    pts += string.Format("{0} ", pt);
                }
                return (pts);
            }
            else if (_segment != null)
            {
                return (string.Format("{0}", _segment));
            }
            else
            {
                // Literal text "null" rather than a null reference when no result is stored.
                return "null";
            }
        }
    }    
}
