using System.Windows.Forms;

namespace Security
{
  /// <summary>
  /// Confirme une commande de plans : solde, crédits offerts, coût et reste après l'opération.
  /// Continuer rend OK (les plans sont préemptés), le bon de commande rend Retry (une facture du
  /// montant choisi est demandée), Annuler rend Cancel.
  /// </summary>
  public partial class Commande_devis : Form
  {
    public Commande_devis()
    {
      InitializeComponent();
      nud_invoice.ValueChanged += (s, e) => UpdateBtnBon();
    }

    /// <summary>Le bouton du bon de commande dit le montant qu'il demandera.</summary>
    internal void UpdateBtnBon()
    {
      bt_bon.Text = "Bon de commande de " + nud_invoice.Value.ToString("0.00") + " €";
    }
  }
}
