/*
 * A Windows Forms dialog that edits the sales-plan configuration stored for one template sheet and
 * reports the user's choice back to the caller. The constructor fills the picker from
 * GLOBAL.eligibleVsList. ouvreConfiguration loads DATA_Interface from the chosen sheet and reads
 * the template through RecuperateurPresentation; afficheConfiguration then fills the controls from
 * both sources. While the controls are being filled, the remplissage flag keeps the change
 * handlers quiet. Every exit or save button first calls recupereChoix, which copies the controls
 * back into DATA_Interface and MesDonnees. The caller then reads DialogResult, modeProduction,
 * selectedVS and isConform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PDV;
using UTILS;

namespace UTILS_layout
{
    /// <summary>
    /// Interface of the sales-plan generator. The user opens, creates or deletes the configuration
    /// of a template sheet, sets its options, saves it on the sheet's saver, and starts the
    /// production. The result tells the command what to do: Yes with modeProduction 0 (delete the
    /// configuration of selectedVS), 1 (cropped plans) or 3 (sheets); OK after "Save and close";
    /// Abort when the window is closed without a choice.
    /// </summary>
    public partial class IHM_PDV : Form
    {
        /// <summary>
        /// Host document. Only its rooms or spaces supply the writable dimension parameters, and it
        /// resolves the template's view-template ids into names.
        /// </summary>
        private Document doc;

        /// <summary>
        /// Left false when no eligible sheet exists, so the caller can tell that there was nothing
        /// to configure.
        /// </summary>
        internal bool isConform = false;
        /// <summary>
        /// Stays at -1 unless the delete button sets 0, the plans button sets 1 or the sheets
        /// button sets 3.
        /// </summary>
        internal int modeProduction = -1;
        /// <summary>
        /// Set only by ouvreConfiguration or by the delete button. recupereChoix and
        /// DATA_Interface.save both work on this sheet, not on the picker's current item.
        /// </summary>
        internal ViewSheet selectedVS = null;

        public IHM_PDV(UIApplication uuiApp, UIDocument uuidoc, Document udoc)
        {
            doc = udoc;
            // AppliqueTextes writes into controls that InitializeComponent creates, so it must run
            // after it.
            InitializeComponent();
            AppliqueTextes();

            // Only the sheets Init found eligible can hold a configuration.
            foreach (ViewSheet vs in GLOBAL.eligibleVsList) cb_config.Items.Add(new ItemFeuille(vs));
            // Setting SelectedIndex raises SelectedIndexChanged, which can set the open, new and
            // delete buttons for the first sheet.
            if (cb_config.Items.Count > 0) cb_config.SelectedIndex = 0;
            // Nothing can be edited, saved or produced until ouvreConfiguration has set
            // selectedVS.
            tc_options.Enabled = bt_continuer.Enabled = bt_quitter.Enabled = false;
            isConform = cb_config.Items.Count > 0;
        }

        /// <summary>A template sheet in the picker: "number - name", marked when it holds a configuration.</summary>
        internal class ItemFeuille
        {
            /// <summary>
            /// The Revit sheet shown by this picker entry.
            /// </summary>
            internal ViewSheet vs;
            internal ItemFeuille(ViewSheet uvs) { vs = uvs; }
            /// <summary>
            /// Evaluated on every read rather than cached, so a saver added after the picker was
            /// filled is seen the next time the text or buttons are refreshed.
            /// </summary>
            internal bool aUneConfiguration { get { return DATA_savers.saversList.Keys.Contains(vs.SheetNumber); } }
            /// <summary>
            /// For example, sheet number A101 named Type with a saver shows as "A101 - Type *", and
            /// without a saver as "A101 - Type".
            /// </summary>
            public override string ToString() { return vs.SheetNumber + " - " + vs.Name + (aUneConfiguration ? " *" : ""); }
        }

        /// <summary>
        /// Two-level lookup: first by text key, then by the current GLOBAL.Language.
        /// </summary>
        private string T(string cle) { return GLOBAL.Langue[cle][GLOBAL.Language]; }

        /// <summary>
        /// Sets every caption from T. Some captions join several keys with a space, and the
        /// all/none buttons of both lists share one text.
        /// </summary>
        private void AppliqueTextes()
        {
            gb_config.Text = T("L_Title");
            bt_ouvrir.Text = T("L_Bt_ouvrir");
            bt_nouveau.Text = T("L_Bt_nouveau") + " " + T("L_modele");
            bt_supprimer.Text = T("L_Bt_supprimer");
            lb_version.Text = T("L_version") + " " + GLOBAL.pluginVersion;
            lb_lien.Text = T("I_lien");
            tp_base.Text = T("I_B_base");
            gb_identification.Text = T("I_B_G_ID");
            rb_pieces.Text = T("I_B_Pieces");
            rb_espaces.Text = T("I_B_Esp");
            lb_paramIdLgt.Text = T("I_B_ParamID");
            gb_reperage.Text = T("I_B_G_reperage");
            cb_reperage.Text = T("I_B_reperage");
            gb_plans.Text = T("I_B_2");
            gb_presentations.Text = T("I_B_3");
            bt_tousAppts.Text = bt_tousLayouts.Text = T("I_B_tous");
            bt_aucunAppts.Text = bt_aucunLayouts.Text = T("I_B_aucun");
            bt_plans.Text = T("I_B_plans");
            bt_presentations.Text = T("I_B_pres");
            lb_noPres.Text = T("I_B_W_noPres");
            tp_vues.Text = T("I_V_vues");
            gb_nomVues.Text = T("I_V_G_nomVue");
            lb_prefixePlans.Text = T("I_V_prefVue");
            lb_suffixeReperage.Text = T("I_V_sufRep");
            gb_paramsVue.Text = T("I_V_G_ParamVues");
            lb_noParamVue.Text = T("I_V_NoParam");
            gb_annotations.Text = T("I_V_G_annotations");
            cb_etiquettes.Text = T("I_V_etiq_pieces");
            lb_commentEtiquettes.Text = T("I_V_comment_etq");
            gb_cotation.Text = T("I_V_G_cot") + " " + T("I_V_beta");
            cb_cotes.Text = T("I_V_cot");
            lb_descCotes.Text = T("I_V_desc_cot");
            cb_pgd.Text = T("I_V_PGD");
            lb_pgdX.Text = T("I_V_PGD_X");
            lb_pgdY.Text = T("I_V_PGD_Y");
            gb_nomenclatures.Text = T("I_V_G_sched");
            lb_prefixeNomenclatures.Text = T("I_V_pref_nom");
            lb_placement.Text = T("I_V_plac_nom");
            rb_haut.Text = T("I_V_plac_top");
            rb_centre.Text = T("I_V_plac_middle");
            rb_bas.Text = T("I_V_plac_bottom");
            tp_feuilles.Text = T("I_F_feuilles");
            gb_nomFeuilles.Text = T("I_F_G_nomFeuilles");
            lb_prefixeFeuille.Text = T("I_F_prefNr");
            lb_exNumero.Text = T("I_F_nomLogement") + " (" + T("I_F_exNomNr") + ")";
            lb_titreFeuille.Text = T("I_F_titreFeuille");
            lb_xxx.Text = T("I_XXX");
            lb_exTitre.Text = T("I_F_exName");
            gb_rdv.Text = T("I_F_RDV");
            cb_rdv.Text = T("I_F_RDV");
            lb_rdvPlan.Text = T("I_F_RDVplan");
            lb_noRdv.Text = T("I_F_noRDV");
            gb_paramsFeuille.Text = T("I_valACopier");
            lb_noParamFeuille.Text = T("I_noParam");
            gb_IA.Text = T("I_F_IA_Feuilles");
            cb_IAtypo.Text = T("I_F_IA_typo");
            lb_commentTypo.Text = T("I_F_IA_commentTypo") + " (" + T("I_F_IA_exTypo") + ")";
            cb_IAniveau.Text = T("I_F_IA_niveau");
            lb_commentNiveau.Text = T("I_F_IA_commentNiveau");
            cb_IAnomLgt.Text = T("I_NomLgt");
            lb_cible.Text = T("I_F_IA_targetParam");
            bt_continuer.Text = T("I_Bt_continuer");
            bt_quitter.Text = T("I_Bt_quitter");
        }

        /// <summary>
        /// Null when the picker has no selection. ouvreConfiguration then returns at once, and the
        /// delete button passes null as selectedVS.
        /// </summary>
        private ViewSheet feuilleChoisie { get { return cb_config.SelectedItem == null ? null : ((ItemFeuille)cb_config.SelectedItem).vs; } }

        private void Cb_config_SelectedIndexChanged(object sender, EventArgs e)
        {
            ItemFeuille item = cb_config.SelectedItem as ItemFeuille;
            // Open and delete need a sheet that already has a saver, while new needs one without.
            // With no selection all three stay disabled.
            bt_ouvrir.Enabled = bt_supprimer.Enabled = item != null && item.aUneConfiguration;
            bt_nouveau.Enabled = item != null && !item.aUneConfiguration;
        }

        /// <summary>
        /// Open and new run the same method. The difference between an existing configuration and
        /// defaults comes only from what DATA_Interface.load finds on the sheet.
        /// </summary>
        private void Bt_ouvrir_Click(object sender, EventArgs e) { ouvreConfiguration(feuilleChoisie); }
        private void Bt_nouveau_Click(object sender, EventArgs e) { ouvreConfiguration(feuilleChoisie); }

        private void Bt_supprimer_Click(object sender, EventArgs e)
        {
            // Nothing is removed here. The caller receives the sheet with mode 0 and acts on it.
            selectedVS = feuilleChoisie;
            modeProduction = 0;
            // On a modal form, assigning DialogResult closes the window. FormClosing leaves Yes as
            // it is.
            DialogResult = DialogResult.Yes;
        }

        /// <summary>
        /// Reads the configuration saved on the sheet (or the defaults for a new one) and the template
        /// sheet itself, then shows them.
        /// </summary>
        internal void ouvreConfiguration(ViewSheet vs)
        {
            if (vs == null) return;
            // Called before vsTpl is assigned below, because load sets it only for a sheet with a
            // saver.
            DATA_Interface.load(vs);
            // load sets vsTpl only for a sheet with a saver; the opened sheet, saved or new, is the template.
            DATA_Interface.vsTpl = selectedVS = vs;
            // The template reader is reset before each read, so the parameter and annotation lists
            // come only from the sheet being opened.
            RecuperateurPresentation.reset();
            RecuperateurPresentation.RecupereModele(vs);
            // afficheConfiguration reads both DATA_Interface and the lists built by
            // RecupereModele, so it must follow both calls.
            afficheConfiguration();
            tc_options.Enabled = bt_continuer.Enabled = bt_quitter.Enabled = true;
        }

        /// <summary>
        /// True only while afficheConfiguration runs. During that time the category and
        /// identification handlers neither write DATA_Interface nor rebuild the apartment list.
        /// </summary>
        private bool remplissage = false;

        /// <summary>
        /// Combo items are always filled before choisit selects a saved value:
        /// remplitParametresPieces fills the dimension combos, and the loop below fills the three
        /// sheet-parameter combos.
        /// </summary>
        private void afficheConfiguration()
        {
            remplissage = true;
            rb_pieces.Enabled = rb_espaces.Enabled = DATA_Interface.roomCatAccessible;
            // Exactly one radio button ends up checked. Any category other than OST_Rooms is shown
            // as spaces.
            rb_pieces.Checked = DATA_Interface.roomCat == BuiltInCategory.OST_Rooms;
            rb_espaces.Checked = !rb_pieces.Checked;
            remplitParametresPieces();
            cb_reperage.Checked = DATA_Interface.reperage_Active;
            remplitLogements();

            tb_prefixePlans.Text = DATA_Interface.prefixe_plans;
            tb_suffixeReperage.Text = DATA_Interface.suffixe_reperage;
            remplitCoches(clb_paramsVue, lb_noParamVue, RecuperateurPresentation.viewParametersList.Keys, DATA_Interface.paramsVue);
            cb_etiquettes.Checked = DATA_Interface.etiquette_vues_active;
            cb_cotes.Checked = DATA_Interface.cote_vues_active;
            cb_pgd.Checked = DATA_Interface.pgd;
            choisit(cb_pgdX, DATA_Interface.paramDim_X);
            choisit(cb_pgdY, DATA_Interface.paramDim_Y);
            tb_prefixeNomenclatures.Text = DATA_Interface.sched_Prefixe;
            // A saved value outside 0..2 leaves all three unchecked. recupereChoix then maps that
            // to 2, so 5 is saved back as 2 (bottom).
            rb_haut.Checked = DATA_Interface.sched_Placement == 0;
            rb_centre.Checked = DATA_Interface.sched_Placement == 1;
            rb_bas.Checked = DATA_Interface.sched_Placement == 2;

            tb_prefixeFeuille.Text = DATA_Interface.prefixe_feuille;
            tb_prefixeTitre.Text = DATA_Interface.prefixe_titre_feuille;
            tb_suffixeTitre.Text = DATA_Interface.suffixe_titre_feuille;
            // The compass roses offered are the annotation symbols placed on the template sheet.
            cb_rdvPlan.Items.Clear();
            // Only generic-annotation symbols are kept. Grouping by Id lists a symbol once even
            // when several instances on the template share it.
            foreach (FamilySymbol fs in RecuperateurPresentation.annotationsFamList.Select(f => f.Symbol)
                .Where(s => s.Category != null && s.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericAnnotation)
                .GroupBy(s => s.Id).Select(g => g.First()))
            {
                cb_rdvPlan.Items.Add(new ItemSymbole(fs));
                // The saved symbol is selected only if it is still on the template; otherwise the
                // combo keeps no selection.
                if (DATA_Interface.rdvPlanFs != null && fs.Id == DATA_Interface.rdvPlanFs.Id) cb_rdvPlan.SelectedIndex = cb_rdvPlan.Items.Count - 1;
            }
            lb_noRdv.Visible = cb_rdvPlan.Items.Count == 0;
            lb_noRdv.BringToFront();
            // With no symbol available, the compass-rose option is disabled and unchecked whatever
            // rdvActive held.
            cb_rdv.Enabled = cb_rdvPlan.Items.Count > 0;
            cb_rdv.Checked = DATA_Interface.rdvActive && cb_rdvPlan.Items.Count > 0;
            remplitCoches(clb_paramsFeuille, lb_noParamFeuille, RecuperateurPresentation.sheetParametersList.Keys, DATA_Interface.paramsFeuille);
            foreach (ComboBox cb in new[] { cb_paramTypo, cb_paramNiveau, cb_paramNomLgt })
            {
                cb.Items.Clear();
                // All three combos offer the same sheet parameter names.
                cb.Items.AddRange(RecuperateurPresentation.sheetParametersList.Keys.ToArray());
            }
            cb_IAtypo.Checked = DATA_Interface.IA_typo;
            choisit(cb_paramTypo, DATA_Interface.param_typo);
            tb_prefixeTypo.Text = DATA_Interface.prefixe_typo;
            tb_suffixeTypo.Text = DATA_Interface.suffixe_typo;
            cb_IAniveau.Checked = DATA_Interface.IA_niveaux;
            choisit(cb_paramNiveau, DATA_Interface.param_niveau);
            cb_IAnomLgt.Checked = DATA_Interface.IA_nom_lgt;
            choisit(cb_paramNomLgt, DATA_Interface.param_nom_lgt);
            remplissage = false;
        }

        internal class ItemSymbole
        {
            internal FamilySymbol fs;
            internal ItemSymbole(FamilySymbol ufs) { fs = ufs; }
            public override string ToString() { return fs.FamilyName + " : " + fs.Name; }
        }

        private static void choisit(ComboBox cb, string valeur)
        {
            // IndexOf returns -1 for a value not in the list, which clears the selection. For
            // example, a saved "Level" absent from the names leaves the combo empty, and
            // recupereChoix then stores "".
            cb.SelectedIndex = cb.Items.IndexOf(valeur ?? "");
        }

        /// <summary>
        /// Items are checked by membership in cochees. A saved name missing from valeurs is not
        /// shown, so it is dropped when recupereChoix reads back the checked items.
        /// </summary>
        private static void remplitCoches(CheckedListBox clb, Label siVide, IEnumerable<string> valeurs, List<string> cochees)
        {
            clb.Items.Clear();
            foreach (string v in valeurs) clb.Items.Add(v, cochees.Contains(v));
            siVide.Visible = clb.Items.Count == 0;
            // The empty-list label is brought in front of the list, which it overlaps.
            siVide.BringToFront();
        }

        /// <summary>
        /// Text parameters of the rooms or spaces of every document offer the housing-unit
        /// identification; number and length parameters of the host ones receive the main dimensions.
        /// </summary>
        private void remplitParametresPieces()
        {
            // Identification names come from rooms or spaces in every document of
            // GLOBAL.completeDocSet. Only text parameters are kept, with duplicates removed and
            // names sorted.
            List<Parameter> parametres = GLOBAL.completeDocSet.SelectMany(d => new FilteredElementCollector(d).OfCategory(DATA_Interface.roomCat).WhereElementIsNotElementType())
                .SelectMany(e => e.Parameters.Cast<Parameter>()).ToList();
            cb_paramIdLgt.Items.Clear();
            cb_paramIdLgt.Items.AddRange(parametres.Where(p => p.StorageType == StorageType.String).Select(p => p.Definition.Name).Distinct().OrderBy(n => n).ToArray());
            choisit(cb_paramIdLgt, DATA_Interface.paramIdLgt);
            // Dimension names come from the host document only. Each must be a writable double of
            // length or number type, because the main dimensions are written into them.
            object[] dimensions = new FilteredElementCollector(doc).OfCategory(DATA_Interface.roomCat).WhereElementIsNotElementType()
                .SelectMany(e => e.Parameters.Cast<Parameter>())
                .Where(p => p.StorageType == StorageType.Double && !p.IsReadOnly && (p.Definition.ParameterType == ParameterType.Length || p.Definition.ParameterType == ParameterType.Number))
                .Select(p => p.Definition.Name).Distinct().OrderBy(n => n).ToArray();
            cb_pgdX.Items.Clear();
            cb_pgdY.Items.Clear();
            cb_pgdX.Items.AddRange(dimensions);
            cb_pgdY.Items.AddRange(dimensions);
            // With no suitable parameter, the main-dimension option cannot be turned on.
            cb_pgd.Enabled = dimensions.Length > 0;
        }

        /// <summary>
        /// The apartments come from the identification parameter; those that already have a plan can
        /// be laid out on sheets.
        /// </summary>
        private void remplitLogements()
        {
            // Without an identification parameter, the apartment list is emptied instead of
            // rebuilt, so no apartment is offered.
            if (DATA_Interface.paramIdLgt != null && DATA_Interface.paramIdLgt != "") UTILS_pieces.CreeListePiecesDocNiveaux(doc, false);
            else GLOBAL.listeAppartementsDocsNiveaux.Clear();
            // Apartment names are the keys of the inner dictionaries, merged across documents,
            // deduplicated and sorted. This list has no empty-list label, so a throwaway Label
            // takes the place of one.
            remplitCoches(clb_appts, new Label(), GLOBAL.listeAppartementsDocsNiveaux.Values.SelectMany(d => d.Keys).Distinct().OrderBy(a => a), DATA_Interface.selectedAppts);
            remplitCoches(clb_layouts, lb_noPres, GLOBAL.createdPlans.Distinct().OrderBy(a => a), DATA_Interface.selectedLayouts);
            // Sheets can only be produced from plans already listed in GLOBAL.createdPlans.
            bt_presentations.Enabled = clb_layouts.Items.Count > 0;
        }

        private void Rb_categorie_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both radio buttons, including the one being unchecked, so
            // only the newly checked one acts.
            if (remplissage || !((RadioButton)sender).Checked) return;
            DATA_Interface.roomCat = rb_pieces.Checked ? BuiltInCategory.OST_Rooms : BuiltInCategory.OST_MEPSpaces;
            remplitParametresPieces();
            // Changing the category rebuilds the identification list, so the saved name is re-read
            // from the combo (or "" if it disappeared) before the apartments are rebuilt.
            DATA_Interface.paramIdLgt = cb_paramIdLgt.SelectedItem as string ?? "";
            remplitLogements();
        }

        private void Cb_paramIdLgt_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (remplissage) return;
            DATA_Interface.paramIdLgt = cb_paramIdLgt.SelectedItem as string ?? "";
            remplitLogements();
        }

        private void Bt_coche_Click(object sender, EventArgs e)
        {
            // Shared by the four all/none buttons. The sender decides both which list is affected
            // and whether its items get checked or unchecked.
            CheckedListBox clb = (sender == bt_tousAppts || sender == bt_aucunAppts) ? clb_appts : clb_layouts;
            bool coche = sender == bt_tousAppts || sender == bt_tousLayouts;
            for (int i = 0; i < clb.Items.Count; i++) clb.SetItemChecked(i, coche);
        }

        /// <summary>
        /// Copies the choices shown into DATA_Interface, and into MesDonnees for what the creators
        /// read there.
        /// </summary>
        internal void recupereChoix()
        {
            // The template is the opened sheet, not the picker's current item.
            DATA_Interface.vsTpl = selectedVS;
            DATA_Interface.roomCat = rb_pieces.Checked ? BuiltInCategory.OST_Rooms : BuiltInCategory.OST_MEPSpaces;
            // A combo with no selection stores "" rather than null, so the saved strings are never
            // null.
            DATA_Interface.paramIdLgt = cb_paramIdLgt.SelectedItem as string ?? "";
            DATA_Interface.reperage_Active = cb_reperage.Checked;
            DATA_Interface.selectedAppts = clb_appts.CheckedItems.Cast<string>().ToList();
            DATA_Interface.selectedLayouts = clb_layouts.CheckedItems.Cast<string>().ToList();
            DATA_Interface.prefixe_plans = tb_prefixePlans.Text;
            DATA_Interface.suffixe_reperage = tb_suffixeReperage.Text;
            DATA_Interface.paramsVue = clb_paramsVue.CheckedItems.Cast<string>().ToList();
            DATA_Interface.etiquette_vues_active = cb_etiquettes.Checked;
            DATA_Interface.cote_vues_active = cb_cotes.Checked;
            DATA_Interface.pgd = cb_pgd.Checked;
            DATA_Interface.paramDim_X = cb_pgdX.SelectedItem as string ?? "";
            DATA_Interface.paramDim_Y = cb_pgdY.SelectedItem as string ?? "";
            DATA_Interface.sched_Prefixe = tb_prefixeNomenclatures.Text;
            // Falls through to 2 when neither top nor middle is checked.
            DATA_Interface.sched_Placement = rb_haut.Checked ? 0 : rb_centre.Checked ? 1 : 2;
            DATA_Interface.prefixe_feuille = tb_prefixeFeuille.Text;
            DATA_Interface.prefixe_titre_feuille = tb_prefixeTitre.Text;
            DATA_Interface.suffixe_titre_feuille = tb_suffixeTitre.Text;
            DATA_Interface.rdvActive = cb_rdv.Checked;
            // Null when no compass-rose symbol is chosen.
            DATA_Interface.rdvPlanFs = cb_rdvPlan.SelectedItem == null ? null : ((ItemSymbole)cb_rdvPlan.SelectedItem).fs;
            DATA_Interface.paramsFeuille = clb_paramsFeuille.CheckedItems.Cast<string>().ToList();
            DATA_Interface.IA_typo = cb_IAtypo.Checked;
            DATA_Interface.param_typo = cb_paramTypo.SelectedItem as string ?? "";
            DATA_Interface.prefixe_typo = tb_prefixeTypo.Text;
            DATA_Interface.suffixe_typo = tb_suffixeTypo.Text;
            DATA_Interface.IA_niveaux = cb_IAniveau.Checked;
            DATA_Interface.param_niveau = cb_paramNiveau.SelectedItem as string ?? "";
            DATA_Interface.IA_nom_lgt = cb_IAnomLgt.Checked;
            DATA_Interface.param_nom_lgt = cb_paramNomLgt.SelectedItem as string ?? "";
            // The template is read again with these choices: it looks for the compass rose only when asked.
            RecuperateurPresentation.reset();
            RecuperateurPresentation.RecupereModele(selectedVS);

            // ToList gives MesDonnees its own copy, so later changes to selectedAppts do not reach
            // it.
            MesDonnees.apptATraiter = DATA_Interface.selectedAppts.ToList();
            MesDonnees.pieceOuEspace = DATA_Interface.roomCat;
            MesDonnees.nomParamNomLogement = DATA_Interface.paramIdLgt;
            // An empty name is stored when the template has no such view template or fill pattern.
            MesDonnees.nomGabaritPLV = nomElement(RecuperateurPresentation.viewTemplate);
            MesDonnees.nomGabaritReperage = nomElement(RecuperateurPresentation.viewTemplateReperage);
            MesDonnees.nomHachurePlanReperage = RecuperateurPresentation.frtReperage == null ? "" : RecuperateurPresentation.frtReperage.Name;
            // The sheets take everything the template holds.
            MesDonnees.MEP_vues = MesDonnees.MEP_schedules = MesDonnees.MEP_legendes = MesDonnees.MEP_annotations = true;
        }

        private string nomElement(ElementId id)
        {
            // A null id, or an id this document cannot resolve, yields "".
            Element e = id == null ? null : doc.GetElement(id);
            return e == null ? "" : e.Name;
        }

        /// <summary>
        /// Saves and keeps the window open, so the user can continue editing or start production.
        /// </summary>
        private void Bt_continuer_Click(object sender, EventArgs e)
        {
            recupereChoix();
            DATA_Interface.save(selectedVS);
            // The saver may be new: the picker shows it.
            cb_config.Items[cb_config.SelectedIndex] = cb_config.SelectedItem;
            Cb_config_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Saves and closes with OK, which starts no production.
        /// </summary>
        private void Bt_quitter_Click(object sender, EventArgs e)
        {
            recupereChoix();
            DATA_Interface.save(selectedVS);
            DialogResult = DialogResult.OK;
        }

        private void Bt_plans_Click(object sender, EventArgs e)
        {
            // Starts cropped-plan production with mode 1. The choices are gathered here, but no
            // save is made on the sheet.
            recupereChoix();
            modeProduction = 1;
            DialogResult = DialogResult.Yes;
        }

        private void Bt_presentations_Click(object sender, EventArgs e)
        {
            // Starts sheet production with mode 3. Like the plans button, it gathers choices
            // without a save.
            recupereChoix();
            modeProduction = 3;
            DialogResult = DialogResult.Yes;
        }

        /// <summary>Closing the window without a choice abandons the command.</summary>
        private void IHM_PDV_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing from the title bar leaves Cancel or None, which is turned into Abort. Yes
            // and OK pass through unchanged.
            if (DialogResult == DialogResult.Cancel || DialogResult == DialogResult.None) DialogResult = DialogResult.Abort;
        }
    }
}
