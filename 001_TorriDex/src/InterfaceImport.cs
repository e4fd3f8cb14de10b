/*
 * Lets the user pick a workbook and one of two imports, stores the choices in MesDonnees, then
 * runs ImportExcelMain. Its argument is false for the column-to-parameter import and true for the
 * door location plans. The constructor lists the host document's editable door parameters, floor
 * plans and door tag types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace TorriDex
{
    /// <summary>
    /// Import d'un tableau des portes : écrit des colonnes dans des paramètres de porte, ou remplit le
    /// repérage des portes et en fait les plans de repérage.
    /// </summary>
    public partial class InterfaceImport : Form
    {
        // Huit couples colonne / paramètre de porte pour l'import des données.
        internal List<TextBox> tb_colonnes = new List<TextBox>();
        /// <summary>
        /// Entry i of tb_colonnes and cb_parametres form row i, one of eight, the same count as
        /// MesDonnees._colonneParam and _paramCol.
        /// </summary>
        internal List<ComboBox> cb_parametres = new List<ComboBox>();

        public InterfaceImport()
        {
            InitializeComponent();
            // Les paramètres que portent les portes de l'hôte, une fois chacun.
            List<Definition> definitions = new FilteredElementCollector(MesDonnees.docHote).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance))
                .SelectMany(porte => porte.Parameters.Cast<Parameter>()).Where(p => !p.IsReadOnly).Select(p => p.Definition)
                .GroupBy(d => d.Name).Select(g => g.First()).OrderBy(d => d.Name).ToList();
            // Read-only parameters are left out, and definitions sharing a name appear once, as
            // the first one met. Every combo box gets the same name-sorted list.
            for (int i = 0; i < 8; i++)
            {
                TextBox colonne = new TextBox { Width = 40 };
                ComboBox parametre = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300, DisplayMember = "Name" };
                parametre.Items.AddRange(definitions.ToArray());
                tb_colonnes.Add(colonne);
                cb_parametres.Add(parametre);
                flp_donnees.Controls.AddRange(new Control[] { colonne, parametre });
                // The flow break puts each column/parameter pair on its own line.
                flp_donnees.SetFlowBreak(parametre, true);
            }
            foreach (Element e in new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(ViewPlan)))
            {
                if (((ViewPlan)e).ViewType == ViewType.FloorPlan) clb_vues.Items.Add(e.Name);
            }
            cb_etiquette.DisplayMember = "Name";
            foreach (Element e in new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_DoorTags))
            {
                cb_etiquette.Items.Add(e);
                // A tag chosen in an earlier run is preselected by id if MesDonnees still holds
                // it; otherwise no tag is selected.
                if (MesDonnees.etiquettePorte != null && e.Id == MesDonnees.etiquettePorte.Id) cb_etiquette.SelectedItem = e;
            }
        }

        private void Bt_parcourir_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialogue = new OpenFileDialog { Filter = "excel files (*.xl*)|*.xl*" })
            {
                if (dialogue.ShowDialog() == DialogResult.OK) tb_fichier.Text = dialogue.FileName;
            }
        }

        private void Bt_importer_Click(object sender, EventArgs e)
        {
            MesDonnees.pathFichierExcel = tb_fichier.Text;
            if (rb_donnees.Checked)
            {
                for (int i = 0; i < 8; i++)
                {
                    // A row missing its column or its parameter is skipped, and its slot in
                    // _colonneParam and _paramCol keeps its previous value. Letters are
                    // uppercased, so "b" is stored as "B".
                    if (tb_colonnes[i].Text == "" || cb_parametres[i].SelectedItem == null) continue;
                    MesDonnees._colonneParam[i] = tb_colonnes[i].Text.ToUpper();
                    MesDonnees._paramCol[i] = (Definition)cb_parametres[i].SelectedItem;
                }
                new ImportExcelMain(false);
            }
            else
            {
                MesDonnees._colonneIdUtilisateur = tb_colonneRepere.Text.ToUpper();
                MesDonnees.listeVues = clb_vues.CheckedItems.Cast<string>().ToList();
                // With no tag picked, etiquettePorte keeps its earlier value rather than being
                // cleared.
                if (cb_etiquette.SelectedItem != null) MesDonnees.etiquettePorte = (FamilySymbol)cb_etiquette.SelectedItem;
                new ImportExcelMain(true);
            }
            DialogResult = DialogResult.OK;
        }
    }
}
