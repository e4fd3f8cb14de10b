namespace TorriDex
{
    partial class InterfaceImport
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
            this.label_fichier = new System.Windows.Forms.Label();
            this.tb_fichier = new System.Windows.Forms.TextBox();
            this.bt_parcourir = new System.Windows.Forms.Button();
            this.rb_donnees = new System.Windows.Forms.RadioButton();
            this.label_donnees = new System.Windows.Forms.Label();
            this.flp_donnees = new System.Windows.Forms.FlowLayoutPanel();
            this.rb_reperage = new System.Windows.Forms.RadioButton();
            this.label_colonneRepere = new System.Windows.Forms.Label();
            this.tb_colonneRepere = new System.Windows.Forms.TextBox();
            this.label_vues = new System.Windows.Forms.Label();
            this.clb_vues = new System.Windows.Forms.CheckedListBox();
            this.label_etiquette = new System.Windows.Forms.Label();
            this.cb_etiquette = new System.Windows.Forms.ComboBox();
            this.bt_importer = new System.Windows.Forms.Button();
            this.bt_fermer = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_fichier
            // 
            this.label_fichier.AutoSize = true;
            this.label_fichier.Location = new System.Drawing.Point(12, 15);
            this.label_fichier.Name = "label_fichier";
            this.label_fichier.Text = "Tableau :";
            // 
            // tb_fichier
            // 
            this.tb_fichier.Location = new System.Drawing.Point(100, 12);
            this.tb_fichier.Name = "tb_fichier";
            this.tb_fichier.Size = new System.Drawing.Size(290, 22);
            this.tb_fichier.TabIndex = 0;
            // 
            // bt_parcourir
            // 
            this.bt_parcourir.Location = new System.Drawing.Point(396, 10);
            this.bt_parcourir.Name = "bt_parcourir";
            this.bt_parcourir.Size = new System.Drawing.Size(34, 26);
            this.bt_parcourir.TabIndex = 1;
            this.bt_parcourir.Text = "...";
            this.bt_parcourir.Click += new System.EventHandler(this.Bt_parcourir_Click);
            // 
            // rb_donnees
            // 
            this.rb_donnees.AutoSize = true;
            this.rb_donnees.Checked = true;
            this.rb_donnees.Location = new System.Drawing.Point(12, 48);
            this.rb_donnees.Name = "rb_donnees";
            this.rb_donnees.TabIndex = 2;
            this.rb_donnees.Text = "Importer des colonnes dans les paramètres des portes";
            // 
            // label_donnees
            // 
            this.label_donnees.AutoSize = true;
            this.label_donnees.Location = new System.Drawing.Point(30, 72);
            this.label_donnees.Name = "label_donnees";
            this.label_donnees.Text = "Colonne      Paramètre de porte";
            // 
            // flp_donnees
            // 
            this.flp_donnees.Location = new System.Drawing.Point(30, 92);
            this.flp_donnees.Name = "flp_donnees";
            this.flp_donnees.Size = new System.Drawing.Size(400, 250);
            // 
            // rb_reperage
            // 
            this.rb_reperage.AutoSize = true;
            this.rb_reperage.Location = new System.Drawing.Point(12, 352);
            this.rb_reperage.Name = "rb_reperage";
            this.rb_reperage.TabIndex = 3;
            this.rb_reperage.Text = "Créer les plans de repérage des portes";
            // 
            // label_colonneRepere
            // 
            this.label_colonneRepere.AutoSize = true;
            this.label_colonneRepere.Location = new System.Drawing.Point(30, 382);
            this.label_colonneRepere.Name = "label_colonneRepere";
            this.label_colonneRepere.Text = "Colonne des repères :";
            // 
            // tb_colonneRepere
            // 
            this.tb_colonneRepere.Location = new System.Drawing.Point(190, 379);
            this.tb_colonneRepere.Name = "tb_colonneRepere";
            this.tb_colonneRepere.Size = new System.Drawing.Size(40, 22);
            this.tb_colonneRepere.TabIndex = 4;
            // 
            // label_vues
            // 
            this.label_vues.AutoSize = true;
            this.label_vues.Location = new System.Drawing.Point(30, 410);
            this.label_vues.Name = "label_vues";
            this.label_vues.Text = "Vues en plan à reprendre :";
            // 
            // clb_vues
            // 
            this.clb_vues.CheckOnClick = true;
            this.clb_vues.Location = new System.Drawing.Point(30, 430);
            this.clb_vues.Name = "clb_vues";
            this.clb_vues.Size = new System.Drawing.Size(400, 90);
            this.clb_vues.TabIndex = 5;
            // 
            // label_etiquette
            // 
            this.label_etiquette.AutoSize = true;
            this.label_etiquette.Location = new System.Drawing.Point(30, 533);
            this.label_etiquette.Name = "label_etiquette";
            this.label_etiquette.Text = "Etiquette de porte :";
            // 
            // cb_etiquette
            // 
            this.cb_etiquette.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_etiquette.Location = new System.Drawing.Point(190, 530);
            this.cb_etiquette.Name = "cb_etiquette";
            this.cb_etiquette.Size = new System.Drawing.Size(240, 24);
            this.cb_etiquette.TabIndex = 6;
            // 
            // bt_importer
            // 
            this.bt_importer.Location = new System.Drawing.Point(220, 570);
            this.bt_importer.Name = "bt_importer";
            this.bt_importer.Size = new System.Drawing.Size(105, 32);
            this.bt_importer.TabIndex = 7;
            this.bt_importer.Text = "Importer";
            this.bt_importer.Click += new System.EventHandler(this.Bt_importer_Click);
            // 
            // bt_fermer
            // 
            this.bt_fermer.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bt_fermer.Location = new System.Drawing.Point(331, 570);
            this.bt_fermer.Name = "bt_fermer";
            this.bt_fermer.Size = new System.Drawing.Size(99, 32);
            this.bt_fermer.TabIndex = 8;
            this.bt_fermer.Text = "Fermer";
            // 
            // InterfaceImport
            // 
            this.CancelButton = this.bt_fermer;
            this.ClientSize = new System.Drawing.Size(444, 614);
            this.Controls.Add(this.label_fichier);
            this.Controls.Add(this.tb_fichier);
            this.Controls.Add(this.bt_parcourir);
            this.Controls.Add(this.rb_donnees);
            this.Controls.Add(this.label_donnees);
            this.Controls.Add(this.flp_donnees);
            this.Controls.Add(this.rb_reperage);
            this.Controls.Add(this.label_colonneRepere);
            this.Controls.Add(this.tb_colonneRepere);
            this.Controls.Add(this.label_vues);
            this.Controls.Add(this.clb_vues);
            this.Controls.Add(this.label_etiquette);
            this.Controls.Add(this.cb_etiquette);
            this.Controls.Add(this.bt_importer);
            this.Controls.Add(this.bt_fermer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InterfaceImport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import du tableau des portes";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_fichier;
        internal System.Windows.Forms.TextBox tb_fichier;
        private System.Windows.Forms.Button bt_parcourir;
        internal System.Windows.Forms.RadioButton rb_donnees;
        private System.Windows.Forms.Label label_donnees;
        private System.Windows.Forms.FlowLayoutPanel flp_donnees;
        internal System.Windows.Forms.RadioButton rb_reperage;
        private System.Windows.Forms.Label label_colonneRepere;
        internal System.Windows.Forms.TextBox tb_colonneRepere;
        private System.Windows.Forms.Label label_vues;
        internal System.Windows.Forms.CheckedListBox clb_vues;
        private System.Windows.Forms.Label label_etiquette;
        internal System.Windows.Forms.ComboBox cb_etiquette;
        internal System.Windows.Forms.Button bt_importer;
        private System.Windows.Forms.Button bt_fermer;
    }
}
