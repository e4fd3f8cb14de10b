namespace UTILS_layout
{
    partial class IHM_PDV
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
            this.gb_config = new System.Windows.Forms.GroupBox();
            this.cb_config = new System.Windows.Forms.ComboBox();
            this.bt_ouvrir = new System.Windows.Forms.Button();
            this.bt_nouveau = new System.Windows.Forms.Button();
            this.bt_supprimer = new System.Windows.Forms.Button();
            this.tc_options = new System.Windows.Forms.TabControl();
            this.tp_base = new System.Windows.Forms.TabPage();
            this.tp_vues = new System.Windows.Forms.TabPage();
            this.tp_feuilles = new System.Windows.Forms.TabPage();
            this.gb_identification = new System.Windows.Forms.GroupBox();
            this.rb_pieces = new System.Windows.Forms.RadioButton();
            this.rb_espaces = new System.Windows.Forms.RadioButton();
            this.lb_paramIdLgt = new System.Windows.Forms.Label();
            this.cb_paramIdLgt = new System.Windows.Forms.ComboBox();
            this.gb_reperage = new System.Windows.Forms.GroupBox();
            this.cb_reperage = new System.Windows.Forms.CheckBox();
            this.gb_plans = new System.Windows.Forms.GroupBox();
            this.clb_appts = new System.Windows.Forms.CheckedListBox();
            this.bt_tousAppts = new System.Windows.Forms.Button();
            this.bt_aucunAppts = new System.Windows.Forms.Button();
            this.bt_plans = new System.Windows.Forms.Button();
            this.gb_presentations = new System.Windows.Forms.GroupBox();
            this.clb_layouts = new System.Windows.Forms.CheckedListBox();
            this.bt_tousLayouts = new System.Windows.Forms.Button();
            this.bt_aucunLayouts = new System.Windows.Forms.Button();
            this.bt_presentations = new System.Windows.Forms.Button();
            this.lb_noPres = new System.Windows.Forms.Label();
            this.gb_nomVues = new System.Windows.Forms.GroupBox();
            this.lb_prefixePlans = new System.Windows.Forms.Label();
            this.tb_prefixePlans = new System.Windows.Forms.TextBox();
            this.lb_suffixeReperage = new System.Windows.Forms.Label();
            this.tb_suffixeReperage = new System.Windows.Forms.TextBox();
            this.gb_paramsVue = new System.Windows.Forms.GroupBox();
            this.clb_paramsVue = new System.Windows.Forms.CheckedListBox();
            this.lb_noParamVue = new System.Windows.Forms.Label();
            this.gb_annotations = new System.Windows.Forms.GroupBox();
            this.cb_etiquettes = new System.Windows.Forms.CheckBox();
            this.lb_commentEtiquettes = new System.Windows.Forms.Label();
            this.gb_cotation = new System.Windows.Forms.GroupBox();
            this.cb_cotes = new System.Windows.Forms.CheckBox();
            this.lb_descCotes = new System.Windows.Forms.Label();
            this.cb_pgd = new System.Windows.Forms.CheckBox();
            this.lb_pgdX = new System.Windows.Forms.Label();
            this.cb_pgdX = new System.Windows.Forms.ComboBox();
            this.lb_pgdY = new System.Windows.Forms.Label();
            this.cb_pgdY = new System.Windows.Forms.ComboBox();
            this.gb_nomenclatures = new System.Windows.Forms.GroupBox();
            this.lb_prefixeNomenclatures = new System.Windows.Forms.Label();
            this.tb_prefixeNomenclatures = new System.Windows.Forms.TextBox();
            this.lb_placement = new System.Windows.Forms.Label();
            this.rb_haut = new System.Windows.Forms.RadioButton();
            this.rb_centre = new System.Windows.Forms.RadioButton();
            this.rb_bas = new System.Windows.Forms.RadioButton();
            this.gb_nomFeuilles = new System.Windows.Forms.GroupBox();
            this.lb_prefixeFeuille = new System.Windows.Forms.Label();
            this.tb_prefixeFeuille = new System.Windows.Forms.TextBox();
            this.lb_exNumero = new System.Windows.Forms.Label();
            this.lb_titreFeuille = new System.Windows.Forms.Label();
            this.tb_prefixeTitre = new System.Windows.Forms.TextBox();
            this.lb_xxx = new System.Windows.Forms.Label();
            this.tb_suffixeTitre = new System.Windows.Forms.TextBox();
            this.lb_exTitre = new System.Windows.Forms.Label();
            this.gb_rdv = new System.Windows.Forms.GroupBox();
            this.cb_rdv = new System.Windows.Forms.CheckBox();
            this.lb_rdvPlan = new System.Windows.Forms.Label();
            this.cb_rdvPlan = new System.Windows.Forms.ComboBox();
            this.lb_noRdv = new System.Windows.Forms.Label();
            this.gb_paramsFeuille = new System.Windows.Forms.GroupBox();
            this.clb_paramsFeuille = new System.Windows.Forms.CheckedListBox();
            this.lb_noParamFeuille = new System.Windows.Forms.Label();
            this.gb_IA = new System.Windows.Forms.GroupBox();
            this.lb_cible = new System.Windows.Forms.Label();
            this.cb_IAtypo = new System.Windows.Forms.CheckBox();
            this.cb_paramTypo = new System.Windows.Forms.ComboBox();
            this.tb_prefixeTypo = new System.Windows.Forms.TextBox();
            this.tb_suffixeTypo = new System.Windows.Forms.TextBox();
            this.lb_commentTypo = new System.Windows.Forms.Label();
            this.cb_IAniveau = new System.Windows.Forms.CheckBox();
            this.cb_paramNiveau = new System.Windows.Forms.ComboBox();
            this.lb_commentNiveau = new System.Windows.Forms.Label();
            this.cb_IAnomLgt = new System.Windows.Forms.CheckBox();
            this.cb_paramNomLgt = new System.Windows.Forms.ComboBox();
            this.lb_version = new System.Windows.Forms.Label();
            this.lb_lien = new System.Windows.Forms.Label();
            this.bt_continuer = new System.Windows.Forms.Button();
            this.bt_quitter = new System.Windows.Forms.Button();
            this.gb_config.SuspendLayout();
            this.tc_options.SuspendLayout();
            this.tp_base.SuspendLayout();
            this.tp_vues.SuspendLayout();
            this.tp_feuilles.SuspendLayout();
            this.gb_identification.SuspendLayout();
            this.gb_reperage.SuspendLayout();
            this.gb_plans.SuspendLayout();
            this.gb_presentations.SuspendLayout();
            this.gb_nomVues.SuspendLayout();
            this.gb_paramsVue.SuspendLayout();
            this.gb_annotations.SuspendLayout();
            this.gb_cotation.SuspendLayout();
            this.gb_nomenclatures.SuspendLayout();
            this.gb_nomFeuilles.SuspendLayout();
            this.gb_rdv.SuspendLayout();
            this.gb_paramsFeuille.SuspendLayout();
            this.gb_IA.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_config
            // 
            this.gb_config.Controls.Add(this.cb_config);
            this.gb_config.Controls.Add(this.bt_ouvrir);
            this.gb_config.Controls.Add(this.bt_nouveau);
            this.gb_config.Controls.Add(this.bt_supprimer);
            this.gb_config.Location = new System.Drawing.Point(12, 8);
            this.gb_config.Name = "gb_config";
            this.gb_config.Size = new System.Drawing.Size(680, 60);
            // 
            // cb_config
            // 
            this.cb_config.Location = new System.Drawing.Point(10, 24);
            this.cb_config.Name = "cb_config";
            this.cb_config.Size = new System.Drawing.Size(270, 24);
            this.cb_config.TabIndex = 0;
            this.cb_config.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_config.SelectedIndexChanged += new System.EventHandler(this.Cb_config_SelectedIndexChanged);
            // 
            // bt_ouvrir
            // 
            this.bt_ouvrir.Location = new System.Drawing.Point(285, 22);
            this.bt_ouvrir.Name = "bt_ouvrir";
            this.bt_ouvrir.Size = new System.Drawing.Size(80, 28);
            this.bt_ouvrir.TabIndex = 1;
            this.bt_ouvrir.Click += new System.EventHandler(this.Bt_ouvrir_Click);
            // 
            // bt_nouveau
            // 
            this.bt_nouveau.Location = new System.Drawing.Point(370, 22);
            this.bt_nouveau.Name = "bt_nouveau";
            this.bt_nouveau.Size = new System.Drawing.Size(215, 28);
            this.bt_nouveau.TabIndex = 2;
            this.bt_nouveau.Click += new System.EventHandler(this.Bt_nouveau_Click);
            // 
            // bt_supprimer
            // 
            this.bt_supprimer.Location = new System.Drawing.Point(590, 22);
            this.bt_supprimer.Name = "bt_supprimer";
            this.bt_supprimer.Size = new System.Drawing.Size(80, 28);
            this.bt_supprimer.TabIndex = 3;
            this.bt_supprimer.Click += new System.EventHandler(this.Bt_supprimer_Click);
            // 
            // tc_options
            // 
            this.tc_options.Controls.Add(this.tp_base);
            this.tc_options.Controls.Add(this.tp_vues);
            this.tc_options.Controls.Add(this.tp_feuilles);
            this.tc_options.Location = new System.Drawing.Point(12, 74);
            this.tc_options.Name = "tc_options";
            this.tc_options.Size = new System.Drawing.Size(680, 520);
            this.tc_options.TabIndex = 4;
            // 
            // tp_base
            // 
            this.tp_base.Controls.Add(this.gb_identification);
            this.tp_base.Controls.Add(this.gb_reperage);
            this.tp_base.Controls.Add(this.gb_plans);
            this.tp_base.Controls.Add(this.gb_presentations);
            this.tp_base.Location = new System.Drawing.Point(4, 25);
            this.tp_base.Name = "tp_base";
            this.tp_base.Size = new System.Drawing.Size(672, 491);
            // 
            // tp_vues
            // 
            this.tp_vues.Controls.Add(this.gb_nomVues);
            this.tp_vues.Controls.Add(this.gb_paramsVue);
            this.tp_vues.Controls.Add(this.gb_annotations);
            this.tp_vues.Controls.Add(this.gb_cotation);
            this.tp_vues.Controls.Add(this.gb_nomenclatures);
            this.tp_vues.Location = new System.Drawing.Point(4, 25);
            this.tp_vues.Name = "tp_vues";
            this.tp_vues.Size = new System.Drawing.Size(672, 491);
            // 
            // tp_feuilles
            // 
            this.tp_feuilles.Controls.Add(this.gb_nomFeuilles);
            this.tp_feuilles.Controls.Add(this.gb_rdv);
            this.tp_feuilles.Controls.Add(this.gb_paramsFeuille);
            this.tp_feuilles.Controls.Add(this.gb_IA);
            this.tp_feuilles.Location = new System.Drawing.Point(4, 25);
            this.tp_feuilles.Name = "tp_feuilles";
            this.tp_feuilles.Size = new System.Drawing.Size(672, 491);
            // 
            // gb_identification
            // 
            this.gb_identification.Controls.Add(this.rb_pieces);
            this.gb_identification.Controls.Add(this.rb_espaces);
            this.gb_identification.Controls.Add(this.lb_paramIdLgt);
            this.gb_identification.Controls.Add(this.cb_paramIdLgt);
            this.gb_identification.Location = new System.Drawing.Point(6, 6);
            this.gb_identification.Name = "gb_identification";
            this.gb_identification.Size = new System.Drawing.Size(330, 130);
            // 
            // rb_pieces
            // 
            this.rb_pieces.Location = new System.Drawing.Point(10, 22);
            this.rb_pieces.Name = "rb_pieces";
            this.rb_pieces.Size = new System.Drawing.Size(140, 22);
            this.rb_pieces.TabIndex = 5;
            this.rb_pieces.CheckedChanged += new System.EventHandler(this.Rb_categorie_CheckedChanged);
            // 
            // rb_espaces
            // 
            this.rb_espaces.Location = new System.Drawing.Point(160, 22);
            this.rb_espaces.Name = "rb_espaces";
            this.rb_espaces.Size = new System.Drawing.Size(150, 22);
            this.rb_espaces.TabIndex = 6;
            this.rb_espaces.CheckedChanged += new System.EventHandler(this.Rb_categorie_CheckedChanged);
            // 
            // lb_paramIdLgt
            // 
            this.lb_paramIdLgt.Location = new System.Drawing.Point(10, 50);
            this.lb_paramIdLgt.Name = "lb_paramIdLgt";
            this.lb_paramIdLgt.Size = new System.Drawing.Size(310, 36);
            // 
            // cb_paramIdLgt
            // 
            this.cb_paramIdLgt.Location = new System.Drawing.Point(10, 90);
            this.cb_paramIdLgt.Name = "cb_paramIdLgt";
            this.cb_paramIdLgt.Size = new System.Drawing.Size(310, 24);
            this.cb_paramIdLgt.TabIndex = 7;
            this.cb_paramIdLgt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_paramIdLgt.SelectedIndexChanged += new System.EventHandler(this.Cb_paramIdLgt_SelectedIndexChanged);
            // 
            // gb_reperage
            // 
            this.gb_reperage.Controls.Add(this.cb_reperage);
            this.gb_reperage.Location = new System.Drawing.Point(342, 6);
            this.gb_reperage.Name = "gb_reperage";
            this.gb_reperage.Size = new System.Drawing.Size(322, 130);
            // 
            // cb_reperage
            // 
            this.cb_reperage.Location = new System.Drawing.Point(10, 24);
            this.cb_reperage.Name = "cb_reperage";
            this.cb_reperage.Size = new System.Drawing.Size(300, 40);
            this.cb_reperage.TabIndex = 8;
            // 
            // gb_plans
            // 
            this.gb_plans.Controls.Add(this.clb_appts);
            this.gb_plans.Controls.Add(this.bt_tousAppts);
            this.gb_plans.Controls.Add(this.bt_aucunAppts);
            this.gb_plans.Controls.Add(this.bt_plans);
            this.gb_plans.Location = new System.Drawing.Point(6, 142);
            this.gb_plans.Name = "gb_plans";
            this.gb_plans.Size = new System.Drawing.Size(322, 340);
            // 
            // clb_appts
            // 
            this.clb_appts.Location = new System.Drawing.Point(10, 22);
            this.clb_appts.Name = "clb_appts";
            this.clb_appts.Size = new System.Drawing.Size(300, 230);
            this.clb_appts.TabIndex = 9;
            this.clb_appts.CheckOnClick = true;
            // 
            // bt_tousAppts
            // 
            this.bt_tousAppts.Location = new System.Drawing.Point(10, 258);
            this.bt_tousAppts.Name = "bt_tousAppts";
            this.bt_tousAppts.Size = new System.Drawing.Size(90, 28);
            this.bt_tousAppts.TabIndex = 10;
            this.bt_tousAppts.Click += new System.EventHandler(this.Bt_coche_Click);
            // 
            // bt_aucunAppts
            // 
            this.bt_aucunAppts.Location = new System.Drawing.Point(105, 258);
            this.bt_aucunAppts.Name = "bt_aucunAppts";
            this.bt_aucunAppts.Size = new System.Drawing.Size(90, 28);
            this.bt_aucunAppts.TabIndex = 11;
            this.bt_aucunAppts.Click += new System.EventHandler(this.Bt_coche_Click);
            // 
            // bt_plans
            // 
            this.bt_plans.Location = new System.Drawing.Point(10, 296);
            this.bt_plans.Name = "bt_plans";
            this.bt_plans.Size = new System.Drawing.Size(300, 34);
            this.bt_plans.TabIndex = 12;
            this.bt_plans.Click += new System.EventHandler(this.Bt_plans_Click);
            // 
            // gb_presentations
            // 
            this.gb_presentations.Controls.Add(this.clb_layouts);
            this.gb_presentations.Controls.Add(this.bt_tousLayouts);
            this.gb_presentations.Controls.Add(this.bt_aucunLayouts);
            this.gb_presentations.Controls.Add(this.bt_presentations);
            this.gb_presentations.Controls.Add(this.lb_noPres);
            this.gb_presentations.Location = new System.Drawing.Point(342, 142);
            this.gb_presentations.Name = "gb_presentations";
            this.gb_presentations.Size = new System.Drawing.Size(322, 340);
            // 
            // clb_layouts
            // 
            this.clb_layouts.Location = new System.Drawing.Point(10, 22);
            this.clb_layouts.Name = "clb_layouts";
            this.clb_layouts.Size = new System.Drawing.Size(300, 230);
            this.clb_layouts.TabIndex = 13;
            this.clb_layouts.CheckOnClick = true;
            // 
            // bt_tousLayouts
            // 
            this.bt_tousLayouts.Location = new System.Drawing.Point(10, 258);
            this.bt_tousLayouts.Name = "bt_tousLayouts";
            this.bt_tousLayouts.Size = new System.Drawing.Size(90, 28);
            this.bt_tousLayouts.TabIndex = 14;
            this.bt_tousLayouts.Click += new System.EventHandler(this.Bt_coche_Click);
            // 
            // bt_aucunLayouts
            // 
            this.bt_aucunLayouts.Location = new System.Drawing.Point(105, 258);
            this.bt_aucunLayouts.Name = "bt_aucunLayouts";
            this.bt_aucunLayouts.Size = new System.Drawing.Size(90, 28);
            this.bt_aucunLayouts.TabIndex = 15;
            this.bt_aucunLayouts.Click += new System.EventHandler(this.Bt_coche_Click);
            // 
            // bt_presentations
            // 
            this.bt_presentations.Location = new System.Drawing.Point(10, 296);
            this.bt_presentations.Name = "bt_presentations";
            this.bt_presentations.Size = new System.Drawing.Size(300, 34);
            this.bt_presentations.TabIndex = 16;
            this.bt_presentations.Click += new System.EventHandler(this.Bt_presentations_Click);
            // 
            // lb_noPres
            // 
            this.lb_noPres.Location = new System.Drawing.Point(10, 22);
            this.lb_noPres.Name = "lb_noPres";
            this.lb_noPres.Size = new System.Drawing.Size(300, 60);
            // 
            // gb_nomVues
            // 
            this.gb_nomVues.Controls.Add(this.lb_prefixePlans);
            this.gb_nomVues.Controls.Add(this.tb_prefixePlans);
            this.gb_nomVues.Controls.Add(this.lb_suffixeReperage);
            this.gb_nomVues.Controls.Add(this.tb_suffixeReperage);
            this.gb_nomVues.Location = new System.Drawing.Point(6, 6);
            this.gb_nomVues.Name = "gb_nomVues";
            this.gb_nomVues.Size = new System.Drawing.Size(330, 90);
            // 
            // lb_prefixePlans
            // 
            this.lb_prefixePlans.Location = new System.Drawing.Point(10, 25);
            this.lb_prefixePlans.Name = "lb_prefixePlans";
            this.lb_prefixePlans.Size = new System.Drawing.Size(170, 20);
            // 
            // tb_prefixePlans
            // 
            this.tb_prefixePlans.Location = new System.Drawing.Point(185, 22);
            this.tb_prefixePlans.Name = "tb_prefixePlans";
            this.tb_prefixePlans.Size = new System.Drawing.Size(135, 22);
            this.tb_prefixePlans.TabIndex = 17;
            // 
            // lb_suffixeReperage
            // 
            this.lb_suffixeReperage.Location = new System.Drawing.Point(10, 55);
            this.lb_suffixeReperage.Name = "lb_suffixeReperage";
            this.lb_suffixeReperage.Size = new System.Drawing.Size(170, 20);
            // 
            // tb_suffixeReperage
            // 
            this.tb_suffixeReperage.Location = new System.Drawing.Point(185, 52);
            this.tb_suffixeReperage.Name = "tb_suffixeReperage";
            this.tb_suffixeReperage.Size = new System.Drawing.Size(135, 22);
            this.tb_suffixeReperage.TabIndex = 18;
            // 
            // gb_paramsVue
            // 
            this.gb_paramsVue.Controls.Add(this.clb_paramsVue);
            this.gb_paramsVue.Controls.Add(this.lb_noParamVue);
            this.gb_paramsVue.Location = new System.Drawing.Point(6, 102);
            this.gb_paramsVue.Name = "gb_paramsVue";
            this.gb_paramsVue.Size = new System.Drawing.Size(330, 190);
            // 
            // clb_paramsVue
            // 
            this.clb_paramsVue.Location = new System.Drawing.Point(10, 22);
            this.clb_paramsVue.Name = "clb_paramsVue";
            this.clb_paramsVue.Size = new System.Drawing.Size(310, 160);
            this.clb_paramsVue.TabIndex = 19;
            this.clb_paramsVue.CheckOnClick = true;
            // 
            // lb_noParamVue
            // 
            this.lb_noParamVue.Location = new System.Drawing.Point(10, 22);
            this.lb_noParamVue.Name = "lb_noParamVue";
            this.lb_noParamVue.Size = new System.Drawing.Size(310, 60);
            // 
            // gb_annotations
            // 
            this.gb_annotations.Controls.Add(this.cb_etiquettes);
            this.gb_annotations.Controls.Add(this.lb_commentEtiquettes);
            this.gb_annotations.Location = new System.Drawing.Point(6, 298);
            this.gb_annotations.Name = "gb_annotations";
            this.gb_annotations.Size = new System.Drawing.Size(330, 110);
            // 
            // cb_etiquettes
            // 
            this.cb_etiquettes.Location = new System.Drawing.Point(10, 22);
            this.cb_etiquettes.Name = "cb_etiquettes";
            this.cb_etiquettes.Size = new System.Drawing.Size(310, 22);
            this.cb_etiquettes.TabIndex = 20;
            // 
            // lb_commentEtiquettes
            // 
            this.lb_commentEtiquettes.Location = new System.Drawing.Point(10, 48);
            this.lb_commentEtiquettes.Name = "lb_commentEtiquettes";
            this.lb_commentEtiquettes.Size = new System.Drawing.Size(310, 56);
            // 
            // gb_cotation
            // 
            this.gb_cotation.Controls.Add(this.cb_cotes);
            this.gb_cotation.Controls.Add(this.lb_descCotes);
            this.gb_cotation.Controls.Add(this.cb_pgd);
            this.gb_cotation.Controls.Add(this.lb_pgdX);
            this.gb_cotation.Controls.Add(this.cb_pgdX);
            this.gb_cotation.Controls.Add(this.lb_pgdY);
            this.gb_cotation.Controls.Add(this.cb_pgdY);
            this.gb_cotation.Location = new System.Drawing.Point(342, 6);
            this.gb_cotation.Name = "gb_cotation";
            this.gb_cotation.Size = new System.Drawing.Size(322, 200);
            // 
            // cb_cotes
            // 
            this.cb_cotes.Location = new System.Drawing.Point(10, 22);
            this.cb_cotes.Name = "cb_cotes";
            this.cb_cotes.Size = new System.Drawing.Size(300, 22);
            this.cb_cotes.TabIndex = 21;
            // 
            // lb_descCotes
            // 
            this.lb_descCotes.Location = new System.Drawing.Point(10, 46);
            this.lb_descCotes.Name = "lb_descCotes";
            this.lb_descCotes.Size = new System.Drawing.Size(300, 40);
            // 
            // cb_pgd
            // 
            this.cb_pgd.Location = new System.Drawing.Point(10, 90);
            this.cb_pgd.Name = "cb_pgd";
            this.cb_pgd.Size = new System.Drawing.Size(300, 40);
            this.cb_pgd.TabIndex = 22;
            // 
            // lb_pgdX
            // 
            this.lb_pgdX.Location = new System.Drawing.Point(10, 137);
            this.lb_pgdX.Name = "lb_pgdX";
            this.lb_pgdX.Size = new System.Drawing.Size(90, 20);
            // 
            // cb_pgdX
            // 
            this.cb_pgdX.Location = new System.Drawing.Point(105, 134);
            this.cb_pgdX.Name = "cb_pgdX";
            this.cb_pgdX.Size = new System.Drawing.Size(205, 24);
            this.cb_pgdX.TabIndex = 23;
            this.cb_pgdX.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // lb_pgdY
            // 
            this.lb_pgdY.Location = new System.Drawing.Point(10, 167);
            this.lb_pgdY.Name = "lb_pgdY";
            this.lb_pgdY.Size = new System.Drawing.Size(90, 20);
            // 
            // cb_pgdY
            // 
            this.cb_pgdY.Location = new System.Drawing.Point(105, 164);
            this.cb_pgdY.Name = "cb_pgdY";
            this.cb_pgdY.Size = new System.Drawing.Size(205, 24);
            this.cb_pgdY.TabIndex = 24;
            this.cb_pgdY.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // gb_nomenclatures
            // 
            this.gb_nomenclatures.Controls.Add(this.lb_prefixeNomenclatures);
            this.gb_nomenclatures.Controls.Add(this.tb_prefixeNomenclatures);
            this.gb_nomenclatures.Controls.Add(this.lb_placement);
            this.gb_nomenclatures.Controls.Add(this.rb_haut);
            this.gb_nomenclatures.Controls.Add(this.rb_centre);
            this.gb_nomenclatures.Controls.Add(this.rb_bas);
            this.gb_nomenclatures.Location = new System.Drawing.Point(342, 212);
            this.gb_nomenclatures.Name = "gb_nomenclatures";
            this.gb_nomenclatures.Size = new System.Drawing.Size(322, 160);
            // 
            // lb_prefixeNomenclatures
            // 
            this.lb_prefixeNomenclatures.Location = new System.Drawing.Point(10, 25);
            this.lb_prefixeNomenclatures.Name = "lb_prefixeNomenclatures";
            this.lb_prefixeNomenclatures.Size = new System.Drawing.Size(170, 20);
            // 
            // tb_prefixeNomenclatures
            // 
            this.tb_prefixeNomenclatures.Location = new System.Drawing.Point(185, 22);
            this.tb_prefixeNomenclatures.Name = "tb_prefixeNomenclatures";
            this.tb_prefixeNomenclatures.Size = new System.Drawing.Size(125, 22);
            this.tb_prefixeNomenclatures.TabIndex = 25;
            // 
            // lb_placement
            // 
            this.lb_placement.Location = new System.Drawing.Point(10, 55);
            this.lb_placement.Name = "lb_placement";
            this.lb_placement.Size = new System.Drawing.Size(300, 20);
            // 
            // rb_haut
            // 
            this.rb_haut.Location = new System.Drawing.Point(10, 80);
            this.rb_haut.Name = "rb_haut";
            this.rb_haut.Size = new System.Drawing.Size(300, 22);
            this.rb_haut.TabIndex = 26;
            // 
            // rb_centre
            // 
            this.rb_centre.Location = new System.Drawing.Point(10, 104);
            this.rb_centre.Name = "rb_centre";
            this.rb_centre.Size = new System.Drawing.Size(300, 22);
            this.rb_centre.TabIndex = 27;
            // 
            // rb_bas
            // 
            this.rb_bas.Location = new System.Drawing.Point(10, 128);
            this.rb_bas.Name = "rb_bas";
            this.rb_bas.Size = new System.Drawing.Size(300, 22);
            this.rb_bas.TabIndex = 28;
            // 
            // gb_nomFeuilles
            // 
            this.gb_nomFeuilles.Controls.Add(this.lb_prefixeFeuille);
            this.gb_nomFeuilles.Controls.Add(this.tb_prefixeFeuille);
            this.gb_nomFeuilles.Controls.Add(this.lb_exNumero);
            this.gb_nomFeuilles.Controls.Add(this.lb_titreFeuille);
            this.gb_nomFeuilles.Controls.Add(this.tb_prefixeTitre);
            this.gb_nomFeuilles.Controls.Add(this.lb_xxx);
            this.gb_nomFeuilles.Controls.Add(this.tb_suffixeTitre);
            this.gb_nomFeuilles.Controls.Add(this.lb_exTitre);
            this.gb_nomFeuilles.Location = new System.Drawing.Point(6, 6);
            this.gb_nomFeuilles.Name = "gb_nomFeuilles";
            this.gb_nomFeuilles.Size = new System.Drawing.Size(330, 150);
            // 
            // lb_prefixeFeuille
            // 
            this.lb_prefixeFeuille.Location = new System.Drawing.Point(10, 25);
            this.lb_prefixeFeuille.Name = "lb_prefixeFeuille";
            this.lb_prefixeFeuille.Size = new System.Drawing.Size(170, 20);
            // 
            // tb_prefixeFeuille
            // 
            this.tb_prefixeFeuille.Location = new System.Drawing.Point(185, 22);
            this.tb_prefixeFeuille.Name = "tb_prefixeFeuille";
            this.tb_prefixeFeuille.Size = new System.Drawing.Size(135, 22);
            this.tb_prefixeFeuille.TabIndex = 29;
            // 
            // lb_exNumero
            // 
            this.lb_exNumero.Location = new System.Drawing.Point(10, 48);
            this.lb_exNumero.Name = "lb_exNumero";
            this.lb_exNumero.Size = new System.Drawing.Size(310, 20);
            // 
            // lb_titreFeuille
            // 
            this.lb_titreFeuille.Location = new System.Drawing.Point(10, 75);
            this.lb_titreFeuille.Name = "lb_titreFeuille";
            this.lb_titreFeuille.Size = new System.Drawing.Size(310, 20);
            // 
            // tb_prefixeTitre
            // 
            this.tb_prefixeTitre.Location = new System.Drawing.Point(10, 98);
            this.tb_prefixeTitre.Name = "tb_prefixeTitre";
            this.tb_prefixeTitre.Size = new System.Drawing.Size(120, 22);
            this.tb_prefixeTitre.TabIndex = 30;
            // 
            // lb_xxx
            // 
            this.lb_xxx.Location = new System.Drawing.Point(135, 101);
            this.lb_xxx.Name = "lb_xxx";
            this.lb_xxx.Size = new System.Drawing.Size(60, 20);
            // 
            // tb_suffixeTitre
            // 
            this.tb_suffixeTitre.Location = new System.Drawing.Point(200, 98);
            this.tb_suffixeTitre.Name = "tb_suffixeTitre";
            this.tb_suffixeTitre.Size = new System.Drawing.Size(120, 22);
            this.tb_suffixeTitre.TabIndex = 31;
            // 
            // lb_exTitre
            // 
            this.lb_exTitre.Location = new System.Drawing.Point(10, 124);
            this.lb_exTitre.Name = "lb_exTitre";
            this.lb_exTitre.Size = new System.Drawing.Size(310, 20);
            // 
            // gb_rdv
            // 
            this.gb_rdv.Controls.Add(this.cb_rdv);
            this.gb_rdv.Controls.Add(this.lb_rdvPlan);
            this.gb_rdv.Controls.Add(this.cb_rdvPlan);
            this.gb_rdv.Controls.Add(this.lb_noRdv);
            this.gb_rdv.Location = new System.Drawing.Point(6, 162);
            this.gb_rdv.Name = "gb_rdv";
            this.gb_rdv.Size = new System.Drawing.Size(330, 120);
            // 
            // cb_rdv
            // 
            this.cb_rdv.Location = new System.Drawing.Point(10, 22);
            this.cb_rdv.Name = "cb_rdv";
            this.cb_rdv.Size = new System.Drawing.Size(310, 22);
            this.cb_rdv.TabIndex = 32;
            // 
            // lb_rdvPlan
            // 
            this.lb_rdvPlan.Location = new System.Drawing.Point(10, 50);
            this.lb_rdvPlan.Name = "lb_rdvPlan";
            this.lb_rdvPlan.Size = new System.Drawing.Size(310, 20);
            // 
            // cb_rdvPlan
            // 
            this.cb_rdvPlan.Location = new System.Drawing.Point(10, 72);
            this.cb_rdvPlan.Name = "cb_rdvPlan";
            this.cb_rdvPlan.Size = new System.Drawing.Size(310, 24);
            this.cb_rdvPlan.TabIndex = 33;
            this.cb_rdvPlan.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // lb_noRdv
            // 
            this.lb_noRdv.Location = new System.Drawing.Point(10, 50);
            this.lb_noRdv.Name = "lb_noRdv";
            this.lb_noRdv.Size = new System.Drawing.Size(310, 60);
            // 
            // gb_paramsFeuille
            // 
            this.gb_paramsFeuille.Controls.Add(this.clb_paramsFeuille);
            this.gb_paramsFeuille.Controls.Add(this.lb_noParamFeuille);
            this.gb_paramsFeuille.Location = new System.Drawing.Point(6, 288);
            this.gb_paramsFeuille.Name = "gb_paramsFeuille";
            this.gb_paramsFeuille.Size = new System.Drawing.Size(330, 195);
            // 
            // clb_paramsFeuille
            // 
            this.clb_paramsFeuille.Location = new System.Drawing.Point(10, 22);
            this.clb_paramsFeuille.Name = "clb_paramsFeuille";
            this.clb_paramsFeuille.Size = new System.Drawing.Size(310, 165);
            this.clb_paramsFeuille.TabIndex = 34;
            this.clb_paramsFeuille.CheckOnClick = true;
            // 
            // lb_noParamFeuille
            // 
            this.lb_noParamFeuille.Location = new System.Drawing.Point(10, 22);
            this.lb_noParamFeuille.Name = "lb_noParamFeuille";
            this.lb_noParamFeuille.Size = new System.Drawing.Size(310, 60);
            // 
            // gb_IA
            // 
            this.gb_IA.Controls.Add(this.lb_cible);
            this.gb_IA.Controls.Add(this.cb_IAtypo);
            this.gb_IA.Controls.Add(this.cb_paramTypo);
            this.gb_IA.Controls.Add(this.tb_prefixeTypo);
            this.gb_IA.Controls.Add(this.tb_suffixeTypo);
            this.gb_IA.Controls.Add(this.lb_commentTypo);
            this.gb_IA.Controls.Add(this.cb_IAniveau);
            this.gb_IA.Controls.Add(this.cb_paramNiveau);
            this.gb_IA.Controls.Add(this.lb_commentNiveau);
            this.gb_IA.Controls.Add(this.cb_IAnomLgt);
            this.gb_IA.Controls.Add(this.cb_paramNomLgt);
            this.gb_IA.Location = new System.Drawing.Point(342, 6);
            this.gb_IA.Name = "gb_IA";
            this.gb_IA.Size = new System.Drawing.Size(322, 476);
            // 
            // lb_cible
            // 
            this.lb_cible.Location = new System.Drawing.Point(10, 22);
            this.lb_cible.Name = "lb_cible";
            this.lb_cible.Size = new System.Drawing.Size(300, 20);
            // 
            // cb_IAtypo
            // 
            this.cb_IAtypo.Location = new System.Drawing.Point(10, 46);
            this.cb_IAtypo.Name = "cb_IAtypo";
            this.cb_IAtypo.Size = new System.Drawing.Size(300, 22);
            this.cb_IAtypo.TabIndex = 35;
            // 
            // cb_paramTypo
            // 
            this.cb_paramTypo.Location = new System.Drawing.Point(10, 70);
            this.cb_paramTypo.Name = "cb_paramTypo";
            this.cb_paramTypo.Size = new System.Drawing.Size(300, 24);
            this.cb_paramTypo.TabIndex = 36;
            this.cb_paramTypo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // tb_prefixeTypo
            // 
            this.tb_prefixeTypo.Location = new System.Drawing.Point(10, 100);
            this.tb_prefixeTypo.Name = "tb_prefixeTypo";
            this.tb_prefixeTypo.Size = new System.Drawing.Size(145, 22);
            this.tb_prefixeTypo.TabIndex = 37;
            // 
            // tb_suffixeTypo
            // 
            this.tb_suffixeTypo.Location = new System.Drawing.Point(165, 100);
            this.tb_suffixeTypo.Name = "tb_suffixeTypo";
            this.tb_suffixeTypo.Size = new System.Drawing.Size(145, 22);
            this.tb_suffixeTypo.TabIndex = 38;
            // 
            // lb_commentTypo
            // 
            this.lb_commentTypo.Location = new System.Drawing.Point(10, 126);
            this.lb_commentTypo.Name = "lb_commentTypo";
            this.lb_commentTypo.Size = new System.Drawing.Size(300, 56);
            // 
            // cb_IAniveau
            // 
            this.cb_IAniveau.Location = new System.Drawing.Point(10, 190);
            this.cb_IAniveau.Name = "cb_IAniveau";
            this.cb_IAniveau.Size = new System.Drawing.Size(300, 22);
            this.cb_IAniveau.TabIndex = 39;
            // 
            // cb_paramNiveau
            // 
            this.cb_paramNiveau.Location = new System.Drawing.Point(10, 214);
            this.cb_paramNiveau.Name = "cb_paramNiveau";
            this.cb_paramNiveau.Size = new System.Drawing.Size(300, 24);
            this.cb_paramNiveau.TabIndex = 40;
            this.cb_paramNiveau.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // lb_commentNiveau
            // 
            this.lb_commentNiveau.Location = new System.Drawing.Point(10, 242);
            this.lb_commentNiveau.Name = "lb_commentNiveau";
            this.lb_commentNiveau.Size = new System.Drawing.Size(300, 40);
            // 
            // cb_IAnomLgt
            // 
            this.cb_IAnomLgt.Location = new System.Drawing.Point(10, 290);
            this.cb_IAnomLgt.Name = "cb_IAnomLgt";
            this.cb_IAnomLgt.Size = new System.Drawing.Size(300, 22);
            this.cb_IAnomLgt.TabIndex = 41;
            // 
            // cb_paramNomLgt
            // 
            this.cb_paramNomLgt.Location = new System.Drawing.Point(10, 314);
            this.cb_paramNomLgt.Name = "cb_paramNomLgt";
            this.cb_paramNomLgt.Size = new System.Drawing.Size(300, 24);
            this.cb_paramNomLgt.TabIndex = 42;
            this.cb_paramNomLgt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // lb_version
            // 
            this.lb_version.Location = new System.Drawing.Point(12, 600);
            this.lb_version.Name = "lb_version";
            this.lb_version.Size = new System.Drawing.Size(350, 20);
            // 
            // lb_lien
            // 
            this.lb_lien.Location = new System.Drawing.Point(12, 620);
            this.lb_lien.Name = "lb_lien";
            this.lb_lien.Size = new System.Drawing.Size(350, 20);
            // 
            // bt_continuer
            // 
            this.bt_continuer.Location = new System.Drawing.Point(370, 602);
            this.bt_continuer.Name = "bt_continuer";
            this.bt_continuer.Size = new System.Drawing.Size(170, 34);
            this.bt_continuer.TabIndex = 43;
            this.bt_continuer.Click += new System.EventHandler(this.Bt_continuer_Click);
            // 
            // bt_quitter
            // 
            this.bt_quitter.Location = new System.Drawing.Point(545, 602);
            this.bt_quitter.Name = "bt_quitter";
            this.bt_quitter.Size = new System.Drawing.Size(147, 34);
            this.bt_quitter.TabIndex = 44;
            this.bt_quitter.Click += new System.EventHandler(this.Bt_quitter_Click);
            // 
            // IHM_PDV
            // 
            this.ClientSize = new System.Drawing.Size(704, 648);
            this.Controls.Add(this.gb_config);
            this.Controls.Add(this.tc_options);
            this.Controls.Add(this.lb_version);
            this.Controls.Add(this.lb_lien);
            this.Controls.Add(this.bt_continuer);
            this.Controls.Add(this.bt_quitter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IHM_PDV";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.IHM_PDV_FormClosing);
            this.gb_IA.ResumeLayout(false);
            this.gb_paramsFeuille.ResumeLayout(false);
            this.gb_rdv.ResumeLayout(false);
            this.gb_nomFeuilles.ResumeLayout(false);
            this.gb_nomenclatures.ResumeLayout(false);
            this.gb_cotation.ResumeLayout(false);
            this.gb_annotations.ResumeLayout(false);
            this.gb_paramsVue.ResumeLayout(false);
            this.gb_nomVues.ResumeLayout(false);
            this.gb_presentations.ResumeLayout(false);
            this.gb_plans.ResumeLayout(false);
            this.gb_reperage.ResumeLayout(false);
            this.gb_identification.ResumeLayout(false);
            this.tp_feuilles.ResumeLayout(false);
            this.tp_vues.ResumeLayout(false);
            this.tp_base.ResumeLayout(false);
            this.tc_options.ResumeLayout(false);
            this.gb_config.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gb_config;
        internal System.Windows.Forms.ComboBox cb_config;
        internal System.Windows.Forms.Button bt_ouvrir;
        internal System.Windows.Forms.Button bt_nouveau;
        internal System.Windows.Forms.Button bt_supprimer;
        internal System.Windows.Forms.TabControl tc_options;
        private System.Windows.Forms.TabPage tp_base;
        private System.Windows.Forms.TabPage tp_vues;
        private System.Windows.Forms.TabPage tp_feuilles;
        private System.Windows.Forms.GroupBox gb_identification;
        internal System.Windows.Forms.RadioButton rb_pieces;
        internal System.Windows.Forms.RadioButton rb_espaces;
        private System.Windows.Forms.Label lb_paramIdLgt;
        internal System.Windows.Forms.ComboBox cb_paramIdLgt;
        private System.Windows.Forms.GroupBox gb_reperage;
        internal System.Windows.Forms.CheckBox cb_reperage;
        private System.Windows.Forms.GroupBox gb_plans;
        internal System.Windows.Forms.CheckedListBox clb_appts;
        internal System.Windows.Forms.Button bt_tousAppts;
        internal System.Windows.Forms.Button bt_aucunAppts;
        internal System.Windows.Forms.Button bt_plans;
        private System.Windows.Forms.GroupBox gb_presentations;
        internal System.Windows.Forms.CheckedListBox clb_layouts;
        internal System.Windows.Forms.Button bt_tousLayouts;
        internal System.Windows.Forms.Button bt_aucunLayouts;
        internal System.Windows.Forms.Button bt_presentations;
        private System.Windows.Forms.Label lb_noPres;
        private System.Windows.Forms.GroupBox gb_nomVues;
        private System.Windows.Forms.Label lb_prefixePlans;
        internal System.Windows.Forms.TextBox tb_prefixePlans;
        private System.Windows.Forms.Label lb_suffixeReperage;
        internal System.Windows.Forms.TextBox tb_suffixeReperage;
        private System.Windows.Forms.GroupBox gb_paramsVue;
        internal System.Windows.Forms.CheckedListBox clb_paramsVue;
        private System.Windows.Forms.Label lb_noParamVue;
        private System.Windows.Forms.GroupBox gb_annotations;
        internal System.Windows.Forms.CheckBox cb_etiquettes;
        private System.Windows.Forms.Label lb_commentEtiquettes;
        private System.Windows.Forms.GroupBox gb_cotation;
        internal System.Windows.Forms.CheckBox cb_cotes;
        private System.Windows.Forms.Label lb_descCotes;
        internal System.Windows.Forms.CheckBox cb_pgd;
        private System.Windows.Forms.Label lb_pgdX;
        internal System.Windows.Forms.ComboBox cb_pgdX;
        private System.Windows.Forms.Label lb_pgdY;
        internal System.Windows.Forms.ComboBox cb_pgdY;
        private System.Windows.Forms.GroupBox gb_nomenclatures;
        private System.Windows.Forms.Label lb_prefixeNomenclatures;
        internal System.Windows.Forms.TextBox tb_prefixeNomenclatures;
        private System.Windows.Forms.Label lb_placement;
        internal System.Windows.Forms.RadioButton rb_haut;
        internal System.Windows.Forms.RadioButton rb_centre;
        internal System.Windows.Forms.RadioButton rb_bas;
        private System.Windows.Forms.GroupBox gb_nomFeuilles;
        private System.Windows.Forms.Label lb_prefixeFeuille;
        internal System.Windows.Forms.TextBox tb_prefixeFeuille;
        private System.Windows.Forms.Label lb_exNumero;
        private System.Windows.Forms.Label lb_titreFeuille;
        internal System.Windows.Forms.TextBox tb_prefixeTitre;
        private System.Windows.Forms.Label lb_xxx;
        internal System.Windows.Forms.TextBox tb_suffixeTitre;
        private System.Windows.Forms.Label lb_exTitre;
        private System.Windows.Forms.GroupBox gb_rdv;
        internal System.Windows.Forms.CheckBox cb_rdv;
        private System.Windows.Forms.Label lb_rdvPlan;
        internal System.Windows.Forms.ComboBox cb_rdvPlan;
        private System.Windows.Forms.Label lb_noRdv;
        private System.Windows.Forms.GroupBox gb_paramsFeuille;
        internal System.Windows.Forms.CheckedListBox clb_paramsFeuille;
        private System.Windows.Forms.Label lb_noParamFeuille;
        private System.Windows.Forms.GroupBox gb_IA;
        private System.Windows.Forms.Label lb_cible;
        internal System.Windows.Forms.CheckBox cb_IAtypo;
        internal System.Windows.Forms.ComboBox cb_paramTypo;
        internal System.Windows.Forms.TextBox tb_prefixeTypo;
        internal System.Windows.Forms.TextBox tb_suffixeTypo;
        private System.Windows.Forms.Label lb_commentTypo;
        internal System.Windows.Forms.CheckBox cb_IAniveau;
        internal System.Windows.Forms.ComboBox cb_paramNiveau;
        private System.Windows.Forms.Label lb_commentNiveau;
        internal System.Windows.Forms.CheckBox cb_IAnomLgt;
        internal System.Windows.Forms.ComboBox cb_paramNomLgt;
        private System.Windows.Forms.Label lb_version;
        private System.Windows.Forms.Label lb_lien;
        internal System.Windows.Forms.Button bt_continuer;
        internal System.Windows.Forms.Button bt_quitter;
    }
}
