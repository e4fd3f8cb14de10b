/*
 * Static sink that other classes call once with the active document and optional title, then with
 * text messages; as written, the bodies do nothing with what they receive.
 */
namespace UTILS { 
	
    internal static class GestionnaireStreamWriter
    {
        static private bool existeDeja = false;
        static internal bool active = true;

        internal static void InitialiseStreamWriter(Autodesk.Revit.UI.UIDocument uidoc, string titre="")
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
