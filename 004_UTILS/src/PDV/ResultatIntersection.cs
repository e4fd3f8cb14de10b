/*
 * Holds the result of an intersection in one of three forms: a single point, a list of points or
 * an overlapping segment. It reports which form applies.
 */
using System.Collections.Generic;
using UTILS;

namespace PDV
{
    internal class ResultatIntersection : System.Object
    {
        private Coordonnee _pointUnique = null;
        internal Coordonnee point
        {
            get { return _pointUnique; }
            set { _pointUnique = value; }
        }

        private List<Coordonnee> _pointsMultiples = null;
        internal List<Coordonnee> pointsMultiples
        {
            get { return _pointsMultiples; }
            set { _pointsMultiples = value; }
        }

        private Segment2D _segment = null;
        internal Segment2D segment
        {
            get { return _segment; }
            set { _segment = value; }
        }

        internal string Type
        {
            get
            {
                // Checks run in the order point, list, segment, so if several are set the earliest
                // wins; an empty list still reports multiple intersections.
                if (_pointUnique != null) return "Intersection Unique";
                else if (_pointsMultiples != null) return "Intersections multiples";
                else if (_segment != null) return "Superposition";
                else return "Non defini";
            }
        }

        public override string ToString()
        {
            if (_pointUnique != null) return _pointUnique.ToString();
            else if (_pointsMultiples != null)
            {
                // Each point is followed by a space, so two points give a string with a trailing
                // space, and an empty list gives an empty string.
                string s = "";
                foreach (Coordonnee item in _pointsMultiples)
                    s += string.Format("{0} ", item);
                return s;
            }
            else if (_segment != null) return _segment.ToString();
            else return "null";
        }
    }
}
