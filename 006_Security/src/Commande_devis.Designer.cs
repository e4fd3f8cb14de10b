namespace Security
{
    partial class Commande_devis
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
            this.label_solde = new System.Windows.Forms.Label();
            this.lb_solde = new System.Windows.Forms.Label();
            this.label_credits = new System.Windows.Forms.Label();
            this.lb_credits_offerts = new System.Windows.Forms.Label();
            this.label_preemptes = new System.Windows.Forms.Label();
            this.lb_preemptes = new System.Windows.Forms.Label();
            this.label_cost = new System.Windows.Forms.Label();
            this.lb_cost = new System.Windows.Forms.Label();
            this.label_BFR = new System.Windows.Forms.Label();
            this.lb_BFR = new System.Windows.Forms.Label();
            this.lb_suff_fonds = new System.Windows.Forms.Label();
            this.label_invoice = new System.Windows.Forms.Label();
            this.nud_invoice = new System.Windows.Forms.NumericUpDown();
            this.bt_bon = new System.Windows.Forms.Button();
            this.bt_continue = new System.Windows.Forms.Button();
            this.bt_cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nud_invoice)).BeginInit();
            this.SuspendLayout();
            // 
            // label_solde
            // 
            this.label_solde.AutoSize = true;
            this.label_solde.Location = new System.Drawing.Point(12, 15);
            this.label_solde.Name = "label_solde";
            this.label_solde.Text = "Solde :";
            // 
            // lb_solde
            // 
            this.lb_solde.AutoSize = true;
            this.lb_solde.Location = new System.Drawing.Point(260, 15);
            this.lb_solde.Name = "lb_solde";
            // 
            // label_credits
            // 
            this.label_credits.AutoSize = true;
            this.label_credits.Location = new System.Drawing.Point(12, 43);
            this.label_credits.Name = "label_credits";
            this.label_credits.Text = "Crédits offerts :";
            // 
            // lb_credits_offerts
            // 
            this.lb_credits_offerts.AutoSize = true;
            this.lb_credits_offerts.Location = new System.Drawing.Point(260, 43);
            this.lb_credits_offerts.Name = "lb_credits_offerts";
            // 
            // label_preemptes
            // 
            this.label_preemptes.AutoSize = true;
            this.label_preemptes.Location = new System.Drawing.Point(12, 71);
            this.label_preemptes.Name = "label_preemptes";
            this.label_preemptes.Text = "Montant préempté :";
            // 
            // lb_preemptes
            // 
            this.lb_preemptes.AutoSize = true;
            this.lb_preemptes.Location = new System.Drawing.Point(260, 71);
            this.lb_preemptes.Name = "lb_preemptes";
            // 
            // label_cost
            // 
            this.label_cost.AutoSize = true;
            this.label_cost.Location = new System.Drawing.Point(12, 99);
            this.label_cost.Name = "label_cost";
            this.label_cost.Text = "Coût de l'opération :";
            // 
            // lb_cost
            // 
            this.lb_cost.AutoSize = true;
            this.lb_cost.Location = new System.Drawing.Point(260, 99);
            this.lb_cost.Name = "lb_cost";
            // 
            // label_BFR
            // 
            this.label_BFR.AutoSize = true;
            this.label_BFR.Location = new System.Drawing.Point(12, 127);
            this.label_BFR.Name = "label_BFR";
            this.label_BFR.Text = "Crédit restant après l'opération :";
            // 
            // lb_BFR
            // 
            this.lb_BFR.AutoSize = true;
            this.lb_BFR.Location = new System.Drawing.Point(260, 127);
            this.lb_BFR.Name = "lb_BFR";
            // 
            // lb_suff_fonds
            // 
            this.lb_suff_fonds.Location = new System.Drawing.Point(12, 160);
            this.lb_suff_fonds.Name = "lb_suff_fonds";
            this.lb_suff_fonds.Size = new System.Drawing.Size(420, 40);
            // 
            // label_invoice
            // 
            this.label_invoice.AutoSize = true;
            this.label_invoice.Location = new System.Drawing.Point(12, 210);
            this.label_invoice.Name = "label_invoice";
            this.label_invoice.Text = "Montant du bon de commande (€) :";
            // 
            // nud_invoice
            // 
            this.nud_invoice.DecimalPlaces = 2;
            this.nud_invoice.Location = new System.Drawing.Point(260, 207);
            this.nud_invoice.Maximum = new decimal(new int[] { 1000000000, 0, 0, 0 });
            this.nud_invoice.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.nud_invoice.Name = "nud_invoice";
            this.nud_invoice.Size = new System.Drawing.Size(120, 22);
            this.nud_invoice.TabIndex = 0;
            // 
            // bt_bon
            // 
            this.bt_bon.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.bt_bon.Location = new System.Drawing.Point(12, 250);
            this.bt_bon.Name = "bt_bon";
            this.bt_bon.Size = new System.Drawing.Size(200, 30);
            this.bt_bon.TabIndex = 1;
            this.bt_bon.Text = "Bon de commande";
            // 
            // bt_continue
            // 
            this.bt_continue.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bt_continue.Location = new System.Drawing.Point(222, 250);
            this.bt_continue.Name = "bt_continue";
            this.bt_continue.Size = new System.Drawing.Size(100, 30);
            this.bt_continue.TabIndex = 2;
            this.bt_continue.Text = "Continuer";
            // 
            // bt_cancel
            // 
            this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bt_cancel.Location = new System.Drawing.Point(332, 250);
            this.bt_cancel.Name = "bt_cancel";
            this.bt_cancel.Size = new System.Drawing.Size(100, 30);
            this.bt_cancel.TabIndex = 3;
            this.bt_cancel.Text = "Annuler";
            // 
            // Commande_devis
            // 
            this.AcceptButton = this.bt_continue;
            this.CancelButton = this.bt_cancel;
            this.ClientSize = new System.Drawing.Size(446, 295);
            this.Controls.Add(this.label_solde);
            this.Controls.Add(this.lb_solde);
            this.Controls.Add(this.label_credits);
            this.Controls.Add(this.lb_credits_offerts);
            this.Controls.Add(this.label_preemptes);
            this.Controls.Add(this.lb_preemptes);
            this.Controls.Add(this.label_cost);
            this.Controls.Add(this.lb_cost);
            this.Controls.Add(this.label_BFR);
            this.Controls.Add(this.lb_BFR);
            this.Controls.Add(this.lb_suff_fonds);
            this.Controls.Add(this.label_invoice);
            this.Controls.Add(this.nud_invoice);
            this.Controls.Add(this.bt_bon);
            this.Controls.Add(this.bt_continue);
            this.Controls.Add(this.bt_cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Commande_devis";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Confirmation de la commande";
            ((System.ComponentModel.ISupportInitialize)(this.nud_invoice)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_solde;
        internal System.Windows.Forms.Label lb_solde;
        private System.Windows.Forms.Label label_credits;
        internal System.Windows.Forms.Label lb_credits_offerts;
        private System.Windows.Forms.Label label_preemptes;
        internal System.Windows.Forms.Label lb_preemptes;
        private System.Windows.Forms.Label label_cost;
        internal System.Windows.Forms.Label lb_cost;
        private System.Windows.Forms.Label label_BFR;
        internal System.Windows.Forms.Label lb_BFR;
        internal System.Windows.Forms.Label lb_suff_fonds;
        private System.Windows.Forms.Label label_invoice;
        internal System.Windows.Forms.NumericUpDown nud_invoice;
        internal System.Windows.Forms.Button bt_bon;
        internal System.Windows.Forms.Button bt_continue;
        internal System.Windows.Forms.Button bt_cancel;
    }
}
