/*
 * Holds two static flags and three logging entry points, taking a UI document and title or a text,
 * which the other utilities call with progress and error messages.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace UTILS
{
    internal static class GestionnaireStreamWriter
    {
        //Gestion des streamwriters
        static bool existeDeja = false;
        internal static bool active = true;

        internal static void InitialiseStreamWriter(UIDocument uidoc, string titre = "")
        {
            // Debug
        }

        internal static void EcritStreamWriter(string monTexte)
        {
            // Debug
        }

        internal static void EcritStreamWriter(ref string monTexte)
        {
            // Debug
        }

    }


}
