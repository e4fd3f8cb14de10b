/*
 * Defines three small label/value pairs used as combo-box items. ToString returns Text, so the
 * list shows a readable name while the selected item carries the Revit value.
 * UTILS_doc.initInterface fills the region-type, line-style and text-style boxes with them and
 * reads the chosen value back.
 */
using System.Runtime.CompilerServices;
using System.Windows;

using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;

namespace RalmeRen
{
    public struct ItemLS
    {
        public string Text;
        /// <summary>
        /// Holds the style element itself rather than its id, since the saved line type is compared
        /// through its Id.
        /// </summary>
        public GraphicsStyle Value;

        public ItemLS(string stname, GraphicsStyle stuniqueid)
        {
            this.Text = stname;
            this.Value = stuniqueid;
        }

        public override string ToString()
        {
            return this.Text;
        }
    }

    public struct ItemTS
    {
        public string Text;
        public ElementId Value;

        public ItemTS(string stname, ElementId stuniqueid)
        {
            this.Text = stname;
            this.Value = stuniqueid;
        }

        public override string ToString()
        {
            return this.Text;
        }
    }

    public struct ItemFRT
    {
        public string Text;
        public ElementId Value;

        public ItemFRT(string stname, ElementId stuniqueid)
        {
            this.Text = stname;
            this.Value = stuniqueid;
        }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
