namespace TorriDex
{
    partial class InterfaceExport
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gb_nouveau = new System.Windows.Forms.GroupBox();
            this.label_vues = new System.Windows.Forms.Label();
            this.clb_vues = new System.Windows.Forms.CheckedListBox();
            this.cb_imagesPlan = new System.Windows.Forms.CheckBox();
            this.cb_elevations = new System.Windows.Forms.CheckBox();
            this.label_fichierNouveau = new System.Windows.Forms.Label();
            this.tb_fichierNouveau = new System.Windows.Forms.TextBox();
            this.bt_parcourirNouveau = new System.Windows.Forms.Button();
            this.bt_creer = new System.Windows.Forms.Button();
            this.gb_existant = new System.Windows.Forms.GroupBox();
            this.label_fichierExistant = new System.Windows.Forms.Label();
            this.tb_fichierExistant = new System.Windows.Forms.TextBox();
            this.bt_parcourirExistant = new System.Windows.Forms.Button();
            this.label_colonnes = new System.Windows.Forms.Label();
            this.tlp_colonnes = new System.Windows.Forms.FlowLayoutPanel();
            this.bt_completer = new System.Windows.Forms.Button();
            this.bt_fermer = new System.Windows.Forms.Button();
            this.gb_nouveau.SuspendLayout();
            this.gb_existant.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_nouveau
            // 
            this.gb_nouveau.Controls.Add(this.label_vues);
            this.gb_nouveau.Controls.Add(this.clb_vues);
            this.gb_nouveau.Controls.Add(this.cb_imagesPlan);
            this.gb_nouveau.Controls.Add(this.cb_elevations);
            this.gb_nouveau.Controls.Add(this.label_fichierNouveau);
            this.gb_nouveau.Controls.Add(this.tb_fichierNouveau);
            this.gb_nouveau.Controls.Add(this.bt_parcourirNouveau);
            this.gb_nouveau.Controls.Add(this.bt_creer);
            this.gb_nouveau.Location = new System.Drawing.Point(12, 12);
            this.gb_nouveau.Name = "gb_nouveau";
            this.gb_nouveau.Size = new System.Drawing.Size(420, 290);
            this.gb_nouveau.Text = "Nouveau tableau";
            // 
            // label_vues
            // 
            this.label_vues.AutoSize = true;
            this.label_vues.Location = new System.Drawing.Point(10, 22);
            this.label_vues.Name = "label_vues";
            this.label_vues.Text = "Vues en plan des portes :";
            // 
            // clb_vues
            // 
            this.clb_vues.CheckOnClick = true;
            this.clb_vues.Location = new System.Drawing.Point(10, 42);
            this.clb_vues.Name = "clb_vues";
            this.clb_vues.Size = new System.Drawing.Size(400, 100);
            this.clb_vues.TabIndex = 0;
            // 
            // cb_imagesPlan
            // 
            this.cb_imagesPlan.AutoSize = true;
            this.cb_imagesPlan.Checked = true;
            this.cb_imagesPlan.Location = new System.Drawing.Point(10, 150);
            this.cb_imagesPlan.Name = "cb_imagesPlan";
            this.cb_imagesPlan.TabIndex = 1;
            this.cb_imagesPlan.Text = "Extraits de plan de chaque porte";
            // 
            // cb_elevations
            // 
            this.cb_elevations.AutoSize = true;
            this.cb_elevations.Checked = true;
            this.cb_elevations.Location = new System.Drawing.Point(10, 175);
            this.cb_elevations.Name = "cb_elevations";
            this.cb_elevations.TabIndex = 2;
            this.cb_elevations.Text = "Elévations de chaque porte";
            // 
            // label_fichierNouveau
            // 
            this.label_fichierNouveau.AutoSize = true;
            this.label_fichierNouveau.Location = new System.Drawing.Point(10, 208);
            this.label_fichierNouveau.Name = "label_fichierNouveau";
            this.label_fichierNouveau.Text = "Enregistrer sous :";
            // 
            // tb_fichierNouveau
            // 
            this.tb_fichierNouveau.Location = new System.Drawing.Point(120, 205);
            this.tb_fichierNouveau.Name = "tb_fichierNouveau";
            this.tb_fichierNouveau.Size = new System.Drawing.Size(250, 22);
            this.tb_fichierNouveau.TabIndex = 3;
            // 
            // bt_parcourirNouveau
            // 
            this.bt_parcourirNouveau.Location = new System.Drawing.Point(376, 203);
            this.bt_parcourirNouveau.Name = "bt_parcourirNouveau";
            this.bt_parcourirNouveau.Size = new System.Drawing.Size(34, 26);
            this.bt_parcourirNouveau.TabIndex = 4;
            this.bt_parcourirNouveau.Text = "...";
            this.bt_parcourirNouveau.Click += new System.EventHandler(this.Bt_parcourirNouveau_Click);
            // 
            // bt_creer
            // 
            this.bt_creer.Location = new System.Drawing.Point(250, 245);
            this.bt_creer.Name = "bt_creer";
            this.bt_creer.Size = new System.Drawing.Size(160, 32);
            this.bt_creer.TabIndex = 5;
            this.bt_creer.Text = "Créer le tableau";
            this.bt_creer.Click += new System.EventHandler(this.Bt_creer_Click);
            // 
            // gb_existant
            // 
            this.gb_existant.Controls.Add(this.label_fichierExistant);
            this.gb_existant.Controls.Add(this.tb_fichierExistant);
            this.gb_existant.Controls.Add(this.bt_parcourirExistant);
            this.gb_existant.Controls.Add(this.label_colonnes);
            this.gb_existant.Controls.Add(this.tlp_colonnes);
            this.gb_existant.Controls.Add(this.bt_completer);
            this.gb_existant.Location = new System.Drawing.Point(12, 310);
            this.gb_existant.Name = "gb_existant";
            this.gb_existant.Size = new System.Drawing.Size(420, 290);
            this.gb_existant.Text = "Compléter un tableau existant";
            // 
            // label_fichierExistant
            // 
            this.label_fichierExistant.AutoSize = true;
            this.label_fichierExistant.Location = new System.Drawing.Point(10, 25);
            this.label_fichierExistant.Name = "label_fichierExistant";
            this.label_fichierExistant.Text = "Tableau :";
            // 
            // tb_fichierExistant
            // 
            this.tb_fichierExistant.Location = new System.Drawing.Point(120, 22);
            this.tb_fichierExistant.Name = "tb_fichierExistant";
            this.tb_fichierExistant.Size = new System.Drawing.Size(250, 22);
            this.tb_fichierExistant.TabIndex = 6;
            // 
            // bt_parcourirExistant
            // 
            this.bt_parcourirExistant.Location = new System.Drawing.Point(376, 20);
            this.bt_parcourirExistant.Name = "bt_parcourirExistant";
            this.bt_parcourirExistant.Size = new System.Drawing.Size(34, 26);
            this.bt_parcourirExistant.TabIndex = 7;
            this.bt_parcourirExistant.Text = "...";
            this.bt_parcourirExistant.Click += new System.EventHandler(this.Bt_parcourirExistant_Click);
            // 
            // label_colonnes
            // 
            this.label_colonnes.AutoSize = true;
            this.label_colonnes.Location = new System.Drawing.Point(10, 55);
            this.label_colonnes.Name = "label_colonnes";
            this.label_colonnes.Text = "Lire dans                 le paramètre                     colonne";
            // 
            // tlp_colonnes
            // 
            this.tlp_colonnes.Location = new System.Drawing.Point(10, 75);
            this.tlp_colonnes.Name = "tlp_colonnes";
            this.tlp_colonnes.Size = new System.Drawing.Size(400, 165);
            // 
            // bt_completer
            // 
            this.bt_completer.Location = new System.Drawing.Point(250, 248);
            this.bt_completer.Name = "bt_completer";
            this.bt_completer.Size = new System.Drawing.Size(160, 32);
            this.bt_completer.TabIndex = 8;
            this.bt_completer.Text = "Compléter le tableau";
            this.bt_completer.Click += new System.EventHandler(this.Bt_completer_Click);
            // 
            // bt_fermer
            // 
            this.bt_fermer.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bt_fermer.Location = new System.Drawing.Point(332, 610);
            this.bt_fermer.Name = "bt_fermer";
            this.bt_fermer.Size = new System.Drawing.Size(100, 30);
            this.bt_fermer.TabIndex = 9;
            this.bt_fermer.Text = "Fermer";
            // 
            // InterfaceExport
            // 
            this.CancelButton = this.bt_fermer;
            this.ClientSize = new System.Drawing.Size(444, 652);
            this.Controls.Add(this.gb_nouveau);
            this.Controls.Add(this.gb_existant);
            this.Controls.Add(this.bt_fermer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InterfaceExport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Tableau des portes";
            this.gb_nouveau.ResumeLayout(false);
            this.gb_nouveau.PerformLayout();
            this.gb_existant.ResumeLayout(false);
            this.gb_existant.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gb_nouveau;
        private System.Windows.Forms.Label label_vues;
        internal System.Windows.Forms.CheckedListBox clb_vues;
        internal System.Windows.Forms.CheckBox cb_imagesPlan;
        internal System.Windows.Forms.CheckBox cb_elevations;
        private System.Windows.Forms.Label label_fichierNouveau;
        internal System.Windows.Forms.TextBox tb_fichierNouveau;
        private System.Windows.Forms.Button bt_parcourirNouveau;
        internal System.Windows.Forms.Button bt_creer;
        private System.Windows.Forms.GroupBox gb_existant;
        private System.Windows.Forms.Label label_fichierExistant;
        internal System.Windows.Forms.TextBox tb_fichierExistant;
        private System.Windows.Forms.Button bt_parcourirExistant;
        private System.Windows.Forms.Label label_colonnes;
        private System.Windows.Forms.FlowLayoutPanel tlp_colonnes;
        internal System.Windows.Forms.Button bt_completer;
        private System.Windows.Forms.Button bt_fermer;
    }
}
