/*
 * Builds the door-schedule dialog and passes the user's choices to ExportExcelMain through the
 * static MesDonnees fields, each one set before the export object is created. Creating a schedule
 * records the checked floor plans, blanks unwanted image columns and adds a section view for
 * elevations. It then fills the template and saves it under a new name. Completing a schedule
 * points pathFichierExcel at the chosen workbook, turns each custom row into a type, a parameter
 * name and a column letter, and saves back to that same file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TorriDex
{
    /// <summary>
    /// Tableau des portes : crée un nouveau tableau depuis le modèle de tableau, ou complète un
    /// tableau existant par des colonnes personnalisées.
    /// </summary>
    public partial class InterfaceExport : Form
    {
        // Une ligne par colonne personnalisée : où lire, quel paramètre, dans quelle colonne écrire.
        internal List<ComboBox> cb_types = new List<ComboBox>();
        /// <summary>
        /// Entry i of cb_types, tb_parametres and tb_colonnes together make up row i; the
        /// constructor adds to all three at once, nbParamPersonnalises times.
        /// </summary>
        internal List<TextBox> tb_parametres = new List<TextBox>();
        internal List<TextBox> tb_colonnes = new List<TextBox>();

        public InterfaceExport()
        {
            InitializeComponent();
            // Only floor plans are listed, by name, and it is these names, not the views, that
            // Bt_creer_Click stores in listeVues.
            foreach (Element e in new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(ViewPlan)))
            {
                if (((ViewPlan)e).ViewType == ViewType.FloorPlan) clb_vues.Items.Add(e.Name);
            }
            for (int i = 0; i < MesDonnees.nbParamPersonnalises; i++)
            {
                ComboBox type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
                // The item order matches TypeElt because Bt_completer_Click casts SelectedIndex
                // straight to it: "Pièce d'arrivée" at index 4 becomes eltPieceTo, and "-" at
                // index 0 becomes aucun.
                type.Items.AddRange(new object[] { "-", "Porte", "Type de porte", "Pièce de départ", "Pièce d'arrivée", "Mur hôte", "Id de la porte" });
                type.SelectedIndex = 0;
                TextBox parametre = new TextBox { Width = 150 };
                TextBox colonne = new TextBox { Width = 40 };
                cb_types.Add(type);
                tb_parametres.Add(parametre);
                tb_colonnes.Add(colonne);
                tlp_colonnes.Controls.AddRange(new Control[] { type, parametre, colonne });
            }
        }

        private void Bt_parcourirNouveau_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialogue = new SaveFileDialog { Filter = "*.xlsx(*.xlsx)|*.xlsx" })
            {
                if (dialogue.ShowDialog() == DialogResult.OK) tb_fichierNouveau.Text = dialogue.FileName;
            }
        }

        private void Bt_parcourirExistant_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialogue = new OpenFileDialog { Filter = "excel files (*.xl*)|*.xl*" })
            {
                if (dialogue.ShowDialog() == DialogResult.OK) tb_fichierExistant.Text = dialogue.FileName;
            }
        }

        /// <summary>
        /// Remplit le modèle de tableau pour les vues choisies, puis l'enregistre sous le fichier choisi.
        /// </summary>
        private void Bt_creer_Click(object sender, EventArgs e)
        {
            MesDonnees.listeVues = clb_vues.CheckedItems.Cast<string>().ToList();
            // An empty string at keys 9 and 10 of dicoColonnesParametre leaves that column
            // unfilled, so unchecking a box drops the plan extracts or the elevations.
            if (!cb_imagesPlan.Checked) MesDonnees.dicoColonnesParametre[9] = "";
            if (!cb_elevations.Checked) MesDonnees.dicoColonnesParametre[10] = "";
            else
            {
                // La coupe des élévations, que l'export déplace devant chaque porte.
                ViewFamilyType typeCoupe = new FilteredElementCollector(MesDonnees.docHote).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                    .FirstOrDefault(t => t.ViewFamily == ViewFamily.Section);
                // With no section type, the handler stops before any Excel work, but listeVues and
                // the plan-extract choice set above stay stored.
                if (typeCoupe == null)
                {
                    TaskDialog.Show("LanbeVan", "Aucun type de vue en coupe dans le projet : les élévations ne peuvent pas être créées.");
                    return;
                }
                // Creating the section changes the model, so it runs in its own committed
                // transaction; it starts from a default box and is kept in sectionView.
                using (Transaction t = new Transaction(MesDonnees.docHote, "Création de la coupe des élévations"))
                {
                    t.Start();
                    MesDonnees.sectionView = ViewSection.CreateSection(MesDonnees.docHote, typeCoupe.Id, new BoundingBoxXYZ());
                    t.Commit();
                }
            }
            ExportExcelMain export = new ExportExcelMain();
            // When _initExcelReussie is false, the handler reports the template path and returns
            // without setting DialogResult, so the form stays open.
            if (!export._initExcelReussie)
            {
                TaskDialog.Show("LanbeVan", "Impossible d'ouvrir le modèle de tableau " + MesDonnees.pathFichierExcel);
                return;
            }
            export.CreationExcelMain();
            export.SauvegardeExcel(tb_fichierNouveau.Text);
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Complète le tableau choisi colonne par colonne, puis l'enregistre.
        /// </summary>
        private void Bt_completer_Click(object sender, EventArgs e)
        {
            MesDonnees.pathFichierExcel = tb_fichierExistant.Text;
            SortedDictionary<int, string> colonnes = new SortedDictionary<int, string>();
            // Type and parameter text are stored for every row, including "-" rows, but only rows
            // with a type get a column. Keys are row indices, so colonnes stays in row order: row
            // 2 set to "Type de porte" with column "c" adds 2 -> "C".
            for (int i = 0; i < MesDonnees.nbParamPersonnalises; i++)
            {
                MesDonnees.dicoNumeroType[i] = (TypeElt)cb_types[i].SelectedIndex;
                MesDonnees.dicoNumeroParametre[i] = tb_parametres[i].Text;
                if (MesDonnees.dicoNumeroType[i] != 0) colonnes.Add(i, tb_colonnes[i].Text.ToUpper());
            }
            ExportExcelMain export = new ExportExcelMain();
            if (!export._initExcelReussie)
            {
                TaskDialog.Show("LanbeVan", "Impossible d'ouvrir le tableau " + MesDonnees.pathFichierExcel);
                return;
            }
            export.CompleteTableauPortes(colonnes);
            // Sans colonnes d'identification, rien n'a été écrit.
            if (MesDonnees.colonneIdFichier != "" && MesDonnees.colonneIdPorte != "") export.SauvegardeExcel(MesDonnees.pathFichierExcel);
            DialogResult = DialogResult.OK;
        }
    }
}
