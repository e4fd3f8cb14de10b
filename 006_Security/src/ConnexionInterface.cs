using System.Windows.Forms;

namespace Security
{
  /// <summary>
  /// Demande l'identifiant et le mot de passe du site web. La fenêtre est gardée par SecuredInterface
  /// et montrée à chaque connexion : fermée, elle est seulement cachée.
  /// </summary>
  public partial class ConnexionInterface : Form
  {
    public ConnexionInterface()
    {
      InitializeComponent();
    }
  }
}
