/*
 * Shows a list of warning strings in a Revit task dialog, using GLOBAL's text table, and turns the
 * user's answer into a proceed-or-stop flag.
 */
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace UTILS
{
    static class WARNINGS
    {
        /// <summary>
        /// Returns true when there is nothing to show or the user answers Yes; every other outcome
        /// returns false. GLOBAL.chargeLangue must have run first.
        /// </summary>
        internal static bool showWarnings(List<string> ListWarnings, bool fatal = false)
        {
            if (ListWarnings != null && ListWarnings.Count > 0)
            {
                TaskDialog taskDialog = new TaskDialog(GLOBAL.Langue["W_Title"][GLOBAL.Language]);
                string str = GLOBAL.Langue["W_recuperateur"][GLOBAL.Language];

                foreach (var tor in ListWarnings)
                {
                    str += "\n\t   -" + tor;
                }

                // A fatal list offers only Cancel, so the result is always false.
                if (fatal)
                {
                    str += "\n" + GLOBAL.Langue["W_recup_fatal"][GLOBAL.Language];
                    taskDialog.CommonButtons = TaskDialogCommonButtons.Cancel;
                }
                else
                {
                    str += "\n" + GLOBAL.Langue["W_recup_continue"][GLOBAL.Language];
                    taskDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                }

                taskDialog.MainContent = str;

                TaskDialogResult tdr = taskDialog.Show();
                // Closing the dialog without a listed button lands in default and returns false.
                switch (tdr)
                {
                    case TaskDialogResult.Ok:
                        return false;
                    case TaskDialogResult.Yes:
                        return true;
                    case TaskDialogResult.No:
                        return false;
                    default:
                        return false;
                }
            }
            else
            {
                return true;
            }
        }
    }
}
