/*
 * Boots the add-in from its manifest, runs the connection command through the host against a local
 * licence server, and checks both dialogs and the rejected session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.UI;
using LicenceServer;
using RalneFen_Environnement;
using RevitHost;
using Xunit;

public class DemarrageTests
{
  [Fact]
  public void Le_demarrage_cree_la_session_vers_le_serveur_regle_et_la_commande_de_connexion_s_y_adresse()
  {
    var manifeste = Hote.LitManifeste(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalneFen.addin"));
    var uiapp = Hote.Demarre(manifeste);
    Assert.NotNull(GLOBALDATA.SI);
    uiapp.ActiveUIDocument = new UIDocument(uiapp.Application.OpenDocumentFile(Path.Combine(Fenetres.Depot, "stubs", "Revit", "samples", "exemple.json")));

    // le réglage livré nomme le serveur de remplacement sur cette machine (déjà lancé, il sert tel quel)
    System.Net.HttpListener serveur = null;
    // A SocketException means a server already listens there, so it is reused and only a server
    // started here is closed in finally.
    try { serveur = ServeurLicence.Demarre(ServeurLicence.AdresseParDefaut); } catch (System.Net.Sockets.SocketException) { }
    var vues = new List<string>();
    string message = null;
    try
    {
      var resultat = Fenetres.Pendant(() => Hote.Execute(manifeste, uiapp, "RalneFen_Environnement.Connexion", out message), f =>
      {
        vues.Add(Fenetres.Texte(f));
        // The first form is the login dialog, confirmed with bt_ok; any later one is a message box
        // closed with OK.
        if (vues.Count == 1) { Fenetres.Clique(f, "bt_ok"); }
        else Fenetres.Clique(f, "OK");
      });
      Assert.Equal(Result.Succeeded, resultat);
    }
    finally { if (serveur != null) serveur.Close(); }

    Assert.Equal(new[] { "Connexion au site web", "Connexion au site web requise : " + GLOBALDATA.SI.Response }, vues);
    // The server answers with a refusal, so the session stays disconnected.
    Assert.Contains("\"login\" refusée", GLOBALDATA.SI.Response);
    Assert.False(GLOBALDATA.SI.Connected);
  }
}
