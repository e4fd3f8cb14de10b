/*
 * Dialog for editing the settings held in the shared UTILS_doc.sma object: filled region type,
 * line style, text style and text prefix. Both save buttons copy the current choices into that
 * object and then call its save handler. Loading runs the other way: the load handler fills the
 * object's fields, then each combo box selects the first item matching the loaded value.
 */
using System;
using System.Windows.Forms;

namespace RalmeRen
{
    public partial class FilledRegionSelection : System.Windows.Forms.Form
    {
        public FilledRegionSelection()
        {
            InitializeComponent();
        }

        private void Bt_saveAs_Click(object sender, EventArgs e)
        {
            // All four fields are written before the handler runs, so it sees what the form shows.
            UTILS_doc.sma.lineType = ((ItemLS)cb_lt.SelectedItem).Value;
            UTILS_doc.sma.FRT = ((ItemFRT)cb_frt.SelectedItem).Value;
            UTILS_doc.sma.textStyle = ((ItemTS)cb_txt.SelectedItem).Value;
            UTILS_doc.sma.prefixeFP = tb_prefix.Text;
            UTILS_doc.sma.onSaveAsClick();
        }

        private void Bt_load_Click(object sender, EventArgs e)
        {
            int i = 0;
            // The fields read below reflect what this call loaded.
            UTILS_doc.sma.onLoadClick();
            if (UTILS_doc.sma.lineType != null) 
            {
                foreach (var item in cb_lt.Items)
                {
                    // Line styles match by Name; i tracks the position because foreach gives none.
                    // With no match, the selection is left unchanged.
                    if (((ItemLS)item).Value.Name == UTILS_doc.sma.lineType.Name)
                    {
                        cb_lt.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
            }

            i = 0;
            if (UTILS_doc.sma.FRT != null)
            {
                foreach (var item in cb_frt.Items)
                {
                    // Region types and text styles match by their ToString results.
                    if (((ItemFRT)item).Value.ToString() == UTILS_doc.sma.FRT.ToString())
                    {
                        cb_frt.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
            }

            i = 0;
            if (UTILS_doc.sma.textStyle != null)
            {
                foreach (var item in cb_txt.Items)
                {
                    if (((ItemTS)item).Value.ToString() == UTILS_doc.sma.textStyle.ToString())
                    {
                        cb_txt.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
            }

            tb_prefix.Text = UTILS_doc.sma.prefixeFP;

        }

        private void Bt_save_Click(object sender, EventArgs e)
        {
            // Same copying as Save As; only the final handler differs.
            UTILS_doc.sma.lineType = ((ItemLS)cb_lt.SelectedItem).Value;
            UTILS_doc.sma.FRT = ((ItemFRT)cb_frt.SelectedItem).Value;
            UTILS_doc.sma.textStyle = ((ItemTS)cb_txt.SelectedItem).Value;
            UTILS_doc.sma.prefixeFP = tb_prefix.Text;
            UTILS_doc.sma.onSaveClick();
        }
    }
}
