// Remplaçant du service web de connexion et de licences (absent de ces machines).
// Un petit serveur HTTP sur 127.0.0.1 qui refuse toute demande : IsValid et OK à false, un message,
// et chaque champ texte présent mais vide, comme SecuredInterface les lit. Il n'accepte jamais.
//   mono LicenceServer.exe [http://127.0.0.1:8765/]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace LicenceServer
{
  public static class ServeurLicence
  {
    public const string AdresseParDefaut = "http://127.0.0.1:8765/";

    /// <summary>Ouvre l'écoute et répond à chaque demande, sur un fil de fond, jusqu'à l'arrêt de l'écoute.</summary>
    public static HttpListener Demarre(string prefixe)
    {
      var ecoute = new HttpListener();
      ecoute.Prefixes.Add(prefixe);
      ecoute.Start();
      new Thread(() =>
      {
        while (ecoute.IsListening)
        {
          HttpListenerContext contexte;
          try { contexte = ecoute.GetContext(); }
          catch (HttpListenerException) { return; }
          catch (ObjectDisposedException) { return; }
          Repond(contexte);
        }
      }) { IsBackground = true }.Start();
      return ecoute;
    }

    static void Repond(HttpListenerContext contexte)
    {
      string corps;
      using (var lecteur = new StreamReader(contexte.Request.InputStream, Encoding.UTF8)) corps = lecteur.ReadToEnd();
      var demande = HttpUtility.ParseQueryString(corps)["requestType"] ?? "(sans type)";
      Console.WriteLine("Demande " + demande + " : refusée");
      var message = "Demande \"" + demande + "\" refusée : identifiants ou licence non reconnus.";
      var json = "{\"UserId\":\"\",\"IsValid\":false,\"OK\":false,\"Message\":\"" + message.Replace("\"", "\\\"") +
        "\",\"Jeton\":\"\",\"Products\":\"\",\"Solde\":\"0\",\"Gratuits\":\"0\",\"Preemptes\":\"0\",\"BfR\":\"0\",\"Cout\":\"0\"}";
      var octets = Encoding.UTF8.GetBytes(json);
      contexte.Response.ContentType = "application/json; charset=utf-8";
      contexte.Response.ContentLength64 = octets.Length;
      contexte.Response.OutputStream.Write(octets, 0, octets.Length);
      contexte.Response.Close();
    }

    public static void Main(string[] args)
    {
      var prefixe = args.Length > 0 ? args[0] : AdresseParDefaut;
      Demarre(prefixe);
      Console.WriteLine("Serveur de licences (remplaçant) à l'écoute sur " + prefixe + " ; il refuse toute demande.");
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
