// Aide des essais : mène les fenêtres modales que le code ouvre (boîtes de message comprises), sous Xvfb.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Fenetres
{
  /// <summary>
  /// Exécute l'action ; chaque fenêtre qui s'ouvre pendant ce temps est passée à 'reponse', qui la
  /// remplit et la ferme. Rend ce que l'action rend.
  /// </summary>
  public static T Pendant<T>(Func<T> action, Action<Form> reponse)
  {
    Form traitee = null;
    Exception erreur = null;
    var minuterie = new Timer { Interval = 50 };
    minuterie.Tick += (s, e) =>
    {
      var devant = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
      if (devant == null || devant == traitee) return;
      traitee = devant;
      // hors du battement de la minuterie, pour qu'une fenêtre ouverte par la réponse soit menée à son tour
      devant.BeginInvoke(new Action(() =>
      {
        // une erreur de la réponse ferme la fenêtre, puis se relève une fois l'action rendue
        try { reponse(devant); }
        catch (Exception ex) { erreur = erreur ?? ex; devant.Close(); }
      }));
    };
    minuterie.Start();
    T resultat;
    try { resultat = action(); }
    finally { minuterie.Stop(); minuterie.Dispose(); }
    if (erreur != null) throw new InvalidOperationException("La réponse à la fenêtre a échoué.", erreur);
    return resultat;
  }

  /// <summary>"Titre : texte" d'une boîte de message, le titre seul pour une autre fenêtre.</summary>
  public static string Texte(Form f)
  {
    var champ = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
    return champ == null ? f.Text : f.Text + " : " + champ.GetValue(f);
  }

  /// <summary>Clique le bouton qui porte ce nom ou ce texte.</summary>
  public static void Clique(Control parent, string nomOuTexte)
  {
    var bouton = Tous(parent).OfType<Button>().First(b => b.Name == nomOuTexte || b.Text == nomOuTexte);
    bouton.PerformClick();
  }

  /// <summary>
  /// Dans une boîte d'enregistrement ou d'ouverture de fichier, choisit ce fichier et valide ;
  /// à la question qui suit (remplacer le fichier existant ?), répond oui.
  /// </summary>
  public static void ChoisitFichier(Form boite, string chemin)
  {
    if (boite.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic) != null)
    {
      Tous(boite).OfType<Button>().First(b => b.Text == "Yes" || b.Text == "OK").PerformClick();
      return;
    }
    Tous(boite).OfType<ComboBox>().ElementAt(1).Text = chemin;
    Tous(boite).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
  }

  public static IEnumerable<Control> Tous(Control parent)
  {
    foreach (Control c in parent.Controls)
    {
      yield return c;
      foreach (var d in Tous(c)) yield return d;
    }
  }

  /// <summary>Le dossier du dépôt, où se trouvent la solution et les modèles d'exemple.</summary>
  public static string Depot
  {
    get
    {
      var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
      while (!File.Exists(Path.Combine(d.FullName, "RalneFen.slnx"))) d = d.Parent;
      return d.FullName;
    }
  }
}
