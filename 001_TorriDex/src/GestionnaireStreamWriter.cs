/*
 * Static entry points for the verification log: Initialisation passes the active UIDocument to
 * InitialiseStreamWriter, and other classes send progress text to EcritStreamWriter.
 */
using Autodesk.Revit.UI;

namespace TorriDex
{
    internal static class GestionnaireStreamWriter
    {
        private static bool existeDeja = false;
        internal static bool active = true;

        internal static void InitialiseStreamWriter(UIDocument uidoc, string titre = "")
        {
            
        }

        internal static void EcritStreamWriter(string monTexte)
        {
            
        }

        internal static void EcritStreamWriter(ref string monTexte)
        {
            
        }

        
    }
}
