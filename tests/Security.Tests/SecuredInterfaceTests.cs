/*
 * Runs the licence client SecuredInterface against a licence server started on a free loopback
 * port, and against a free port where nothing listens. Each test hands Fenetres.Pendant the call
 * under test and a callback that handles each window it opens, then checks the returned flag,
 * Connected and Response. xUnit builds a new instance per test, so every test gets its own server,
 * closed in Dispose.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using LicenceServer;
using Security;
using Xunit;

public class SecuredInterfaceTests : System.IDisposable
{
  readonly string adresse;
  readonly HttpListener serveur;

  public SecuredInterfaceTests()
  {
    adresse = "http://127.0.0.1:" + PortLibre() + "/";
    serveur = ServeurLicence.Demarre(adresse);
  }

  public void Dispose() { serveur.Close(); }

  /// <summary>
  /// Port 0 lets the system pick an unused port, and stopping the listener at once leaves that
  /// number free for the server or client.
  /// </summary>
  static int PortLibre()
  {
    var l = new TcpListener(IPAddress.Loopback, 0);
    l.Start();
    var port = ((IPEndPoint)l.LocalEndpoint).Port;
    l.Stop();
    return port;
  }

  [Fact]
  public void Connexion_refusee_montre_le_message_du_serveur_et_reste_deconnectee()
  {
    var si = new SecuredInterface(adresse, "licence");
    var vues = new List<string>();
    bool connecte = Fenetres.Pendant(() => si.Connection(), f =>
    {
      vues.Add(Fenetres.Texte(f));
      var connexion = f as ConnexionInterface;
      // The login window comes first; any other window, here the refusal message, is closed with
      // OK.
      if (connexion == null) { Fenetres.Clique(f, "OK"); return; }
      connexion.tb_Login.Text = "alice";
      connexion.tb_Password.Text = "secret";
      connexion.bt_ok.PerformClick();
    });

    Assert.False(connecte);
    Assert.False(si.Connected);
    // The two windows are the login form and then the message that carries the server's refusal.
    Assert.Equal(2, vues.Count);
    Assert.Equal("Connexion au site web requise : " + si.Response, vues[1]);
    Assert.Contains("\"login\" refusée", si.Response);
  }

  [Fact]
  public void Annuler_la_connexion_n_envoie_rien_et_la_fenetre_revient()
  {
    // aucun serveur n'écoute à cette adresse : une demande envoyée laisserait "REPONSE DU SERVEUR NULL"
    var si = new SecuredInterface("http://127.0.0.1:" + PortLibre() + "/", "licence");
    int montrees = 0;
    // The login window is shown on both attempts, so it comes back after a cancel.
    for (int i = 0; i < 2; i++)
      Assert.False(Fenetres.Pendant(() => si.Connection(), f => { montrees++; Fenetres.Clique(f, "bt_cancel"); }));

    Assert.Equal(2, montrees);
    // Response keeps its initial text, which shows that no request reached the network.
    Assert.Equal("Interface initialisée", si.Response);
  }

  [Fact]
  public void Les_demandes_de_credits_et_de_plans_prennent_la_branche_de_refus()
  {
    var si = new SecuredInterface(adresse, "licence");
    var vues = new List<string>();
    bool confirme = Fenetres.Pendant(() => si.InterfaceDeConfirmation(3), f => { vues.Add(Fenetres.Texte(f)); Fenetres.Clique(f, "OK"); });

    Assert.False(confirme);
    Assert.Equal(new[] { "Erreur : Jeton invalide ou expiré, veuillez vous reconnecter." }, vues);
    Assert.Equal("L'utilisateur a été déconnecté", si.Response);
    // Without a login, each later call fails too: decomptePlan leaves the server's message in
    // Response, and planExiste leaves the disconnected text.
    Assert.False(si.decomptePlan("A01", "Projet.rvt", "plan-guid"));
    Assert.Equal("Jeton invalide ou expiré, veuillez vous reconnecter.", si.Response);
    Assert.False(si.liberePlans());
    Assert.False(si.planExiste("plan-guid"));
    Assert.Equal("L'utilisateur a été déconnecté", si.Response);
    Assert.False(si.Connected);
  }
}
