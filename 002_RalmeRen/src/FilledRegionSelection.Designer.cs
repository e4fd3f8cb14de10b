using System.Drawing;

namespace RalmeRen
{
    partial class FilledRegionSelection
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
            this.cb_frt = new System.Windows.Forms.ComboBox();
            this.Titre = new System.Windows.Forms.Label();
            this.bt_ok = new System.Windows.Forms.Button();
            this.bt_cancel = new System.Windows.Forms.Button();
            this.cb_lt = new System.Windows.Forms.ComboBox();
            this.txt_lignes = new System.Windows.Forms.Label();
            this.cb_txt = new System.Windows.Forms.ComboBox();
            this.label_txt = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tb_prefix = new System.Windows.Forms.TextBox();
            this.bt_save = new System.Windows.Forms.Button();
            this.bt_saveAs = new System.Windows.Forms.Button();
            this.bt_load = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // cb_frt
            // 
            this.cb_frt.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_frt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_frt.FormattingEnabled = true;
            this.cb_frt.Location = new System.Drawing.Point(11, 55);
            this.cb_frt.Name = "cb_frt";
            this.cb_frt.Size = new System.Drawing.Size(325, 24);
            this.cb_frt.TabIndex = 0;
            // 
            // Titre
            // 
            this.Titre.AutoSize = true;
            this.Titre.Dock = System.Windows.Forms.DockStyle.Top;
            this.Titre.Location = new System.Drawing.Point(11, 18);
            this.Titre.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.Titre.Name = "Titre";
            this.Titre.Size = new System.Drawing.Size(323, 34);
            this.Titre.TabIndex = 1;
            this.Titre.Text = "Choisissez le type de zone de remplissage désiré ci-dessous";
            // 
            // bt_ok
            // 
            this.bt_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bt_ok.Location = new System.Drawing.Point(3, 46);
            this.bt_ok.Name = "bt_ok";
            this.bt_ok.Size = new System.Drawing.Size(165, 37);
            this.bt_ok.TabIndex = 2;
            this.bt_ok.Text = "Valider";
            this.bt_ok.UseVisualStyleBackColor = true;
            // 
            // bt_cancel
            // 
            this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bt_cancel.Location = new System.Drawing.Point(3, 3);
            this.bt_cancel.Name = "bt_cancel";
            this.bt_cancel.Size = new System.Drawing.Size(165, 37);
            this.bt_cancel.TabIndex = 3;
            this.bt_cancel.Text = "Annuler";
            this.bt_cancel.UseVisualStyleBackColor = true;
            // 
            // cb_lt
            // 
            this.cb_lt.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_lt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_lt.FormattingEnabled = true;
            this.cb_lt.Location = new System.Drawing.Point(11, 112);
            this.cb_lt.Name = "cb_lt";
            this.cb_lt.Size = new System.Drawing.Size(325, 24);
            this.cb_lt.TabIndex = 0;
            // 
            // txt_lignes
            // 
            this.txt_lignes.AutoSize = true;
            this.txt_lignes.Dock = System.Windows.Forms.DockStyle.Top;
            this.txt_lignes.Location = new System.Drawing.Point(11, 92);
            this.txt_lignes.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.txt_lignes.Name = "txt_lignes";
            this.txt_lignes.Size = new System.Drawing.Size(220, 17);
            this.txt_lignes.TabIndex = 1;
            this.txt_lignes.Text = "Choisissez le style de ligne désiré";
            // 
            // cb_txt
            // 
            this.cb_txt.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_txt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_txt.FormattingEnabled = true;
            this.cb_txt.Location = new System.Drawing.Point(11, 169);
            this.cb_txt.Name = "cb_txt";
            this.cb_txt.Size = new System.Drawing.Size(325, 24);
            this.cb_txt.TabIndex = 0;
            // 
            // label_txt
            // 
            this.label_txt.AutoSize = true;
            this.label_txt.Dock = System.Windows.Forms.DockStyle.Top;
            this.label_txt.Location = new System.Drawing.Point(11, 149);
            this.label_txt.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.label_txt.Name = "label_txt";
            this.label_txt.Size = new System.Drawing.Size(220, 17);
            this.label_txt.TabIndex = 1;
            this.label_txt.Text = "Choisissez le style de texte désiré";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(11, 196);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(139, 27);
            this.label1.TabIndex = 1;
            this.label1.Text = "Préfixe du texte:";
            // 
            // tb_prefix
            // 
            this.tb_prefix.Location = new System.Drawing.Point(156, 199);
            this.tb_prefix.Name = "tb_prefix";
            this.tb_prefix.Size = new System.Drawing.Size(181, 22);
            this.tb_prefix.TabIndex = 4;
            // 
            // bt_save
            // 
            this.bt_save.AutoSize = true;
            this.bt_save.Location = new System.Drawing.Point(3, 3);
            this.bt_save.Name = "bt_save";
            this.bt_save.Size = new System.Drawing.Size(134, 27);
            this.bt_save.TabIndex = 2;
            this.bt_save.Text = "Enregistrer";
            this.bt_save.UseVisualStyleBackColor = true;
            this.bt_save.Click += new System.EventHandler(this.Bt_save_Click);
            // 
            // bt_saveAs
            // 
            this.bt_saveAs.AutoSize = true;
            this.bt_saveAs.Location = new System.Drawing.Point(3, 36);
            this.bt_saveAs.Name = "bt_saveAs";
            this.bt_saveAs.Size = new System.Drawing.Size(134, 27);
            this.bt_saveAs.TabIndex = 2;
            this.bt_saveAs.Text = "Enregistrer sous...";
            this.bt_saveAs.UseVisualStyleBackColor = true;
            this.bt_saveAs.Click += new System.EventHandler(this.Bt_saveAs_Click);
            // 
            // bt_load
            // 
            this.bt_load.AutoSize = true;
            this.bt_load.Location = new System.Drawing.Point(3, 69);
            this.bt_load.Name = "bt_load";
            this.bt_load.Size = new System.Drawing.Size(134, 27);
            this.bt_load.TabIndex = 2;
            this.bt_load.Text = "Charger depuis...";
            this.bt_load.UseVisualStyleBackColor = true;
            this.bt_load.Click += new System.EventHandler(this.Bt_load_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.Titre);
            this.flowLayoutPanel1.Controls.Add(this.cb_frt);
            this.flowLayoutPanel1.Controls.Add(this.txt_lignes);
            this.flowLayoutPanel1.Controls.Add(this.cb_lt);
            this.flowLayoutPanel1.Controls.Add(this.label_txt);
            this.flowLayoutPanel1.Controls.Add(this.cb_txt);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.tb_prefix);
            this.flowLayoutPanel1.Controls.Add(this.flowLayoutPanel2);
            this.flowLayoutPanel1.Controls.Add(this.flowLayoutPanel3);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(5);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(8);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(354, 420);
            this.flowLayoutPanel1.TabIndex = 5;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.bt_save);
            this.flowLayoutPanel2.Controls.Add(this.bt_saveAs);
            this.flowLayoutPanel2.Controls.Add(this.bt_load);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(11, 244);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(3, 20, 15, 3);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(139, 107);
            this.flowLayoutPanel2.TabIndex = 6;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.Controls.Add(this.bt_cancel);
            this.flowLayoutPanel3.Controls.Add(this.bt_ok);
            this.flowLayoutPanel3.Location = new System.Drawing.Point(168, 244);
            this.flowLayoutPanel3.Margin = new System.Windows.Forms.Padding(3, 20, 3, 3);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(170, 107);
            this.flowLayoutPanel3.TabIndex = 7;
            // 
            // FilledRegionSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(354, 420);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "FilledRegionSelection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Réglage des zones de remplissage";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        internal System.Windows.Forms.ComboBox cb_frt;
        private System.Windows.Forms.Label Titre;
        private System.Windows.Forms.Button bt_ok;
        private System.Windows.Forms.Button bt_cancel;
        internal System.Windows.Forms.ComboBox cb_lt;
        private System.Windows.Forms.Label txt_lignes;
        internal System.Windows.Forms.ComboBox cb_txt;
        private System.Windows.Forms.Label label_txt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button bt_save;
        private System.Windows.Forms.Button bt_saveAs;
        private System.Windows.Forms.Button bt_load;
        public System.Windows.Forms.TextBox tb_prefix;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
    }
}
