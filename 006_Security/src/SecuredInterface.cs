/*
 * Logs a user in to a remote service through REST POST requests, keeps their balance, free
 * credits, reserved amount and product list, and guards every later request with a chain of
 * tokens. At login the server's token is hashed twice with a salt taken from its own characters,
 * at positions set by a key built from the password. Each later request sends the first hash, and
 * the server's reply must carry the second. verifieJeton then moves both hashes one step on.
 * Connection must succeed before InterfaceDeConfirmation, decomptePlan, liberePlans or planExiste
 * can pass the token check. Response holds the last server or status message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using RestSharp;
using Microsoft.Win32;

namespace Security
{
  public class SecuredInterface
  {
    //liste des variables publiques lisible
    [Serializable]
    private class EntitlementRalneFenResult { public string UserId { get; set; } public bool IsValid { get; set; } public bool OK { get; set; } public string Message { get; set; } public string Jeton { get; set; } public string Products { get; set; } public string Solde { get; set; } public string Gratuits { get; set; } public string Preemptes { get; set; } public string BfR { get; set; } public string Cout { get; set; } }

    
    //gestion du Rest
    private RestClient restClient;

    //gestion de la connexion
    ConnexionInterface fenetreConnexion;
    /// <summary>
    /// Key derived from the password at login and reused for every salt until logout.
    /// </summary>
    private int Cle;
    private string response;
    /// <summary>
    /// The public setters are empty, so assignments from outside are silently ignored; only this
    /// class changes these values.
    /// </summary>
    public string Response { get { return response; } set { } }
    private bool connected;
    public bool Connected { get { return connected; } set { } }
    private List<String> products;
    public List<String> Products { get { return products; } set { } }
    /// <summary>
    /// Token is the value the next server reply must carry, and Token_envoi is the value sent with
    /// the next request.
    /// </summary>
    private String Token, Token_envoi;
    private String userName;
    public String UserName { get { return userName; } set { } }
    private String app;
    public String App { get { return app; } set { } }
    private double solde, credits_offerts, montant_preemptes;
    public double Solde { get { return solde; } set { } }
    public double Credits_offerts { get { return credits_offerts; } set { } }
    public double Montant_preemptes { get { return montant_preemptes; } set { } }

    /// <summary>
    /// Returns the SHA-512 digest of the UTF-8 bytes as 128 uppercase hex characters, so a salt
    /// index up to 99 plus two characters always fits inside it.
    /// </summary>
    string SHA512(string input)
    {
      var bytes = Encoding.UTF8.GetBytes(input);
      using (var hash = System.Security.Cryptography.SHA512.Create())
      {
        var hashedInputBytes = hash.ComputeHash(bytes);
        var hashedInputStringBuilder = new System.Text.StringBuilder(128);
        foreach (var b in hashedInputBytes)
          hashedInputStringBuilder.Append(b.ToString("X2"));
        return hashedInputStringBuilder.ToString();
      }
    }

    /// <summary>
    /// Pads odd-length input with '0' and sums each two-byte pair read by BitConverter in machine
    /// byte order. On a little-endian machine "abc" becomes "abc0", giving 0x6261 + 0x3063 = 25185
    /// + 12387 = 37572.
    /// </summary>
    int createCle(String textInput)
    {
      //le Cle est additionné par deux bytes sucessifs dans la chaine de texte
      int cleInt = 0;
      if (textInput.Length % 2 != 0)
        textInput += '0';
      // The input is re-encoded on each pass, and the index steps over bytes, not characters.
      for (int i = 0; i < textInput.Length; i += 2)
        cleInt += BitConverter.ToUInt16(Encoding.UTF8.GetBytes(textInput), i);
      return cleInt;
    }
    /// <summary>
    /// With a key of 123 the digits are padded to "1230", so the salt is the two characters at
    /// index 12 followed by the two at index 30.
    /// </summary>
    string createSalt(String jeton, int cle)
    {
      //le bytes Salt sont une suite de caractères du token qui sont déterminés par les deux/quatre chiffres du Cle
      //exemple : Cle 5789 : le salt est composé des caractères d'index 57 puis 89 du Token.
      String cleString = "";
      String salt = "";
      cleString = cle.ToString();
      if (cleString.Length % 2 != 0)
        cleString += "0";
      for (int i = 0; i < cleString.Length; i += 2)
      {
        int.TryParse(cleString.Substring(i, 2), out int saltByte);
        // Takes two characters at each index, not one, so a four-digit key gives a four-character
        // salt.
        salt += jeton.Substring(saltByte, 2);      
      }
      return salt;
    }
    /// <summary>
    /// Checks a server token against the expected one. On a match it returns the next value to send
    /// through token_n1 and sets the value expected next. On a mismatch token_n1 is "", and because
    /// callers pass Token_envoi here, the send token is cleared.
    /// </summary>
    internal bool verifieJeton(String jeton, out String token_n1)
    {
      bool validation = false;
      token_n1 = "";
      response = "Jeton invalide ou expiré, veuillez vous reconnecter.";
      if (Token == jeton)
      {
        //Le jeton local devrait etre le jeton envoyé
        validation = true;
        // The order matters: the send token comes from the received token, and the next expected
        // token comes from that send token, mirroring the chain built in LogUserIn.
        token_n1 = SHA512(jeton + createSalt(jeton, Cle));
        Token = SHA512(token_n1 + createSalt(token_n1, Cle));
        response = "Jeton validé";
      }
      return validation;
    }

    private String clientAddress, clientEndPoint = "";
    /// <summary>
    /// new Uri throws on a malformed address, so a bad client string fails here rather than at the
    /// first request.
    /// </summary>
    public SecuredInterface(String client, String endPoint, String application = "PDV")
    {
      clientAddress = client;
      clientEndPoint = endPoint;
      app = application;
      response = "Interface initialisée";
      fenetreConnexion = new ConnexionInterface();
      restClient = new RestClient();
      restClient.BaseUrl = new Uri(clientAddress);
    }

    /// <summary>
    /// Returns true at once when already connected; otherwise the login dialog is shown, and
    /// cancelling it returns false without contacting the server.
    /// </summary>
    public bool Connection()
    {
      if (connected) return true;
      if (fenetreConnexion.ShowDialog() == DialogResult.OK)
      {
        if (LogUserIn(fenetreConnexion.tb_Login.Text, fenetreConnexion.tb_Password.Text))
        {
          return true;
        }
        else
          return false;
      }
      else
        return false;
    }
    /// <summary>
    /// Only a reply with IsValid set fills the session state. An invalid reply shows the server
    /// message, and a null reply (no response or unparseable body) only sets the status text.
    /// </summary>
    private bool LogUserIn(String userLogin, String passWord)
    {
      //la connexion au serveur permet de recevoir les information sur un abonnement et cree un jeton aleatoire
      var request = new RestRequest();

			request.Resource = clientEndPoint;
      request.Method = Method.POST;
      request.AddParameter("requestType", "login");
      request.AddParameter("userName", userLogin);
      request.AddParameter("passWord", passWord);
      request.AddParameter("app", app);
      IRestResponse<EntitlementRalneFenResult> response = restClient.Execute<EntitlementRalneFenResult>(request);
      if (response.Data != null)
      {
        if (response.Data.IsValid)
        {
          connected = true;
          //le serveur envoie le solde avec un point décimal, remis en virgule et lu à la française quelle que soit la culture du poste
          double.TryParse(response.Data.Solde.Replace('.', ','), NumberStyles.Float, CultureInfo.GetCultureInfo("fr-FR"), out solde);
          parseString(response.Data.Gratuits, out credits_offerts);
          parseString(response.Data.Preemptes, out montant_preemptes);
          userName = response.Data.UserId;
          // The raw server token is kept only long enough to derive the first send token and the
          // first expected reply token.
          Token = response.Data.Jeton;
          // Products arrive as one comma-separated string; a null value would throw here.
          products = response.Data.Products.Split(',').ToList<String>();
          Cle = createCle(passWord);
          Token_envoi = SHA512(Token + createSalt(Token, Cle));
          Token = SHA512(Token_envoi + createSalt(Token_envoi, Cle));
          this.response = response.Data.Message;
          return true;
        }
        else
        {
          MessageBox.Show(response.Data.Message, "Connexion au site web requise");
          this.response = response.Data.Message;
        }
      }
      else
      {
        this.response = "REPONSE DU SERVEUR NULL";
      }
      return false;

    }
    /// <summary>
    /// Clears the session and the stored password box, so the next Connection asks for the login
    /// again.
    /// </summary>
    public bool LogUserOut()
    {
      solde = montant_preemptes = 0;
      Token = Token_envoi = userName = null;
      fenetreConnexion.tb_Password.Text = "";
      if (products != null)
        products.Clear();
      connected = false;
      this.response = "L'utilisateur a été déconnecté";
      return true;
    }
    /// <summary>
    /// Tries the current culture first, then retries with dots turned into commas. The return value
    /// is true only when the first attempt parsed.
    /// </summary>
    private bool parseString(String str, out double number)
    {
      bool converted = false;
      if (double.TryParse(str, out number) == false)
      {
        double.TryParse(str.Replace('.', ','), out number);
      }
      else
        converted = true;
      return converted; ;
    }
    /// <summary>
    /// Returns true only when the user confirms and the reservation request is sent; Retry creates
    /// an invoice for the chosen amount and returns false so the caller can try again later.
    /// </summary>
    public bool InterfaceDeConfirmation(int nombreDePlans)
    {
      using (Commande_devis fenetre = new Commande_devis())
      {
        fenetre.lb_solde.Text = "";
        fenetre.lb_credits_offerts.Text = "";
        fenetre.lb_cost.Text = "";
        fenetre.lb_BFR.Text = "";
        fenetre.lb_preemptes.Text = "";
        double cout = 0;
        double bfr = 0;
        // A failed funds check also ends the session, since the token chain can no longer be
        // trusted.
        if (CalculateSufficientFunds(nombreDePlans, ref bfr, ref cout) == false)
        {
          MessageBox.Show(response, "Erreur");
          LogUserOut();
          return false;
        }
        fenetre.lb_solde.Text = Solde.ToString() + " €";
        fenetre.lb_credits_offerts.Text = Credits_offerts.ToString() + " €";
        fenetre.lb_cost.Text = cout.ToString() + " €";
        // A negative BfR means funds are sufficient, so it is shown negated: -12.5 displays as
        // 12.5 €, while 30 displays as -30 € and pre-fills a 30 € invoice.
        fenetre.lb_BFR.Text = (bfr * -1).ToString() + " €";
        fenetre.lb_preemptes.Text = Montant_preemptes.ToString() + " €";
        fenetre.UpdateBtnBon();
        if (bfr < 0)
        {
          fenetre.lb_suff_fonds.Text = "Vous disposez du crédit suffisant pour confirmer l'opération en cours";
          fenetre.lb_BFR.ForeColor = System.Drawing.Color.ForestGreen;
          fenetre.nud_invoice.Value = 0;
          fenetre.bt_continue.Enabled = true;
        }
        else
        {
          fenetre.lb_suff_fonds.Text = "Vous ne disposez pas du crédit suffisant.";
          fenetre.lb_BFR.ForeColor = System.Drawing.Color.OrangeRed;
          fenetre.nud_invoice.Value = (decimal)bfr;
          fenetre.bt_continue.Enabled = false;
        }
        // The dialog result decides the path: Retry goes to invoicing, OK to reservation, and
        // anything else cancels.
        switch (fenetre.ShowDialog())
        {
          case DialogResult.Retry:
            createInvoice((double)fenetre.nud_invoice.Value);
            return false;
          // Returns true even when preemptePlans reports a refusal.
          case DialogResult.OK:
            //préemptez
            preemptePlans(nombreDePlans);
            return true;
          case DialogResult.Cancel:
            fenetre.Close();
            return false;
          default:
            return false;
        }
      }
    }

    /// <summary>
    /// On success it refreshes the balances and fills cout and BfR through the ref parameters. A
    /// null reply leaves the token chain untouched and returns false.
    /// </summary>
    private bool CalculateSufficientFunds(int nombreDePlans, ref double BfR, ref double cout)
    {
      bool processOK = false;
      var request = new RestRequest();

			request.Resource = clientEndPoint;
      request.Method = Method.POST;
      request.AddParameter("requestType", "suff_founds");
      // The "suff_founds" request type is sent exactly as spelled here.
      request.AddParameter("Jeton", Token_envoi);
      request.AddParameter("nbPlans", nombreDePlans);
      IRestResponse<EntitlementRalneFenResult> response = restClient.Execute<EntitlementRalneFenResult>(request);
      processOK = false;
      if (response.Data != null)
        processOK = verifieJeton(response.Data.Jeton, out Token_envoi);
      if (processOK)
      {
        connected = true;
        parseString(response.Data.Solde, out solde);
        parseString(response.Data.Gratuits, out credits_offerts);
        parseString(response.Data.Preemptes, out montant_preemptes);
        parseString(response.Data.Cout, out cout);
        parseString(response.Data.BfR, out BfR);

        this.response = response.Data.Message;
        return true;
      }
      else
        return false;
    }
    /// <summary>
    /// An amount such as 0.5 is rejected before any request is made.
    /// </summary>
    bool createInvoice(double montant)
    {
      if (montant < 1)
      {
        MessageBox.Show("Impossible de créer un bon de commande dont le montant est inférieur à 1€", "Impossible de créer le bon de commande");
        return false;
      }
      bool process_ok = false;
      var request = new RestRequest();

			request.Resource = clientEndPoint;
      request.Method = Method.POST;
      request.AddParameter("requestType", "create_invoice");
      request.AddParameter("Jeton", Token_envoi);
      request.AddParameter("montant", montant);
      IRestResponse<EntitlementRalneFenResult> response = restClient.Execute<EntitlementRalneFenResult>(request);
      process_ok = false;
      if (response.Data != null)
      {
        process_ok = verifieJeton(response.Data.Jeton, out Token_envoi);
        this.response = response.Data.Message;
      }
      if (process_ok)
      {
        connected = true;
        return true;
      }
      else
      {
        MessageBox.Show("Echec lors de la création du bon de commande. Veuillez réessayer plus tard.", "Impossible de créer le bon de commande");
        return false;
      }
    }
    /// <summary>
    /// A broken token chain logs the user out; otherwise the result is the server's OK flag.
    /// </summary>
    bool preemptePlans(int nbPlans)
    {
      bool process_ok = false;
      var request = new RestRequest();

			request.Resource = clientEndPoint;
      request.Method = Method.POST;
      request.AddParameter("requestType", "validate_demande");
      request.AddParameter("Jeton", Token_envoi);
      request.AddParameter("nbPlans", nbPlans);
      IRestResponse<EntitlementRalneFenResult> response = restClient.Execute<EntitlementRalneFenResult>(request);
      process_ok = false;
      if (response.Data != null)
        process_ok = verifieJeton(response.Data.Jeton, out Token_envoi);
      if (process_ok)
      {
        connected = true;
        this.response = response.Data.Message;
        if (response.Data.OK)
          return true;
        else
          return false;
      }
      else
      {
        LogUserOut();
        return false;
      }
    }
    /// <summary>
    /// Unlike preemptePlans, a token failure here returns false without logging the user out.
    /// </summary>
    public bool decomptePlan(String nomPlan, String nomFichier, String GUID)
    {
      //consomme un plan du paquet préempté
      bool process_ok = false;
      var request = new RestRequest();

			request.Resource = clientEndPoint;
      request.Method = Method.POST;
      request.AddParameter("requestType", "debite_plan");
      request.AddParameter("Jeton", Token_envoi);
      request.AddParameter("fichier", nomFichier);
      request.AddParameter("nomPlan", nomPlan);
      request.AddParameter("GUID", GUID); ;
      IRestResponse<EntitlementRalneFenResult> response = restClient.Execute<EntitlementRalneFenResult>(request);
      process_ok = false;
      if (response.Data != null)
        process_ok = verifieJeton(response.Data.Jeton, out Token_envoi);
      if (process_ok)
      {
        connected = true;
        this.response = response.Data.Message;
        if (response.Data.OK)
          return true;
        else
          return false;
      }
      else
        return false;
    }
    /// <summary>
    /// Any token failure logs the user out; a valid reply returns true whatever its OK flag.
    /// </summary>
    public bool liberePlans()
    {
      bool process_ok = false;
      var request = new RestRequest();

			request.Resource = clientEndPoint;
      request.Method = Method.POST;
      request.AddParameter("requestType", "finalize_preemption");
      request.AddParameter("Jeton", Token_envoi);
      IRestResponse<EntitlementRalneFenResult> response = restClient.Execute<EntitlementRalneFenResult>(request);
      process_ok = false;
      if (response.Data != null)
        process_ok = verifieJeton(response.Data.Jeton, out Token_envoi);
      if (process_ok)
      {
        connected = true;
        this.response = response.Data.Message;
        return true;
      }
      else
      {
        LogUserOut();
        return false;
      }
    }
    /// <summary>
    /// Asks the server whether the plan with this GUID is known. A token failure logs the user out,
    /// as in liberePlans.
    /// </summary>
    public bool planExiste(String GUID)
    {
      bool process_ok = false;
      var request = new RestRequest();

			request.Resource = clientEndPoint;
      request.Method = Method.POST;
      request.AddParameter("requestType", "plan_existe");
      request.AddParameter("Jeton", Token_envoi);
      request.AddParameter("GUID", GUID);
      IRestResponse<EntitlementRalneFenResult> response = restClient.Execute<EntitlementRalneFenResult>(request);
      if (response.Data != null)
        process_ok = verifieJeton(response.Data.Jeton, out Token_envoi);
      if (process_ok)
      {
        connected = true;
        this.response = response.Data.Message;
        if (response.Data.OK)
          return true;
        else
          return false;
      }
      else
      {
        LogUserOut();
        return false;
      }
    }
  }
}
