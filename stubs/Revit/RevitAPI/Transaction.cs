// Remplaçant de l'API Revit (hôte absent de ces machines) : transactions, sous-transactions et groupes.
// Chacun prend l'état du document au démarrage ; RollBack, ou une fin sans validation, le remet en place.
// Les avertissements que les opérations postent pendant une transaction passent, à sa validation, par le
// préprocesseur d'échecs qu'elle porte ; ceux qu'il laisse sont « montrés » (gardés dans le document).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error }

  public abstract class TransactionBase : IDisposable
  {
    internal readonly Document document;
    Document.Etat etat;
    readonly bool modifie;
    /// <summary>
    /// The name is dropped in this stub; Revit needs a non-empty name to start a Transaction or
    /// TransactionGroup, which is never checked here.
    /// </summary>
    protected TransactionBase(Document document, string nom, bool modifie) { this.document = document; this.modifie = modifie; }
    public TransactionStatus Status { get; private set; }

    protected TransactionStatus Debut()
    {
      if (Status == TransactionStatus.Started) throw new InvalidOperationException("La transaction est déjà commencée.");
      etat = document.Capture();
      if (modifie) document.transactionsOuvertes++;
      return Status = TransactionStatus.Started;
    }
    protected TransactionStatus Fin(bool valide)
    {
      if (Status != TransactionStatus.Started) throw new InvalidOperationException("La transaction n'est pas commencée.");
      if (modifie) document.transactionsOuvertes--;
      if (!valide) document.Restaure(etat);
      etat = null;
      return Status = valide ? TransactionStatus.Committed : TransactionStatus.RolledBack;
    }
    public void Dispose() { if (Status == TransactionStatus.Started) Fin(false); }
  }

  public class Transaction : TransactionBase
  {
    FailureHandlingOptions options = new FailureHandlingOptions();
    public Transaction(Document document) : base(document, null, true) { }
    public Transaction(Document document, string nom) : base(document, nom, true) { }
    /// <summary>
    /// Unlike Revit, which refuses to start a Transaction while another one is open on the same
    /// document, this stub allows nesting and simply counts the open transactions.
    /// </summary>
    public TransactionStatus Start() { document.avertissements.Clear(); return Debut(); }
    public TransactionStatus Start(string nom) { document.avertissements.Clear(); return Debut(); }
    /// <summary>Valide, après avoir passé les avertissements au préprocesseur ; il peut aussi demander l'annulation.</summary>
    public TransactionStatus Commit()
    {
      var messages = document.avertissements.Select(a => new FailureMessageAccessor(a)).ToList();
      document.avertissements.Clear();
      if (messages.Count > 0 && options.preprocesseur != null)
      {
        var acces = new FailuresAccessor(messages);
        if (options.preprocesseur.PreprocessFailures(acces) == FailureProcessingResult.ProceedWithRollBack) return Fin(false);
        messages = acces.messages;
      }
      document.avertissementsMontres.AddRange(messages.Select(m => m.GetDescriptionText()));
      return Fin(true);
    }
    public TransactionStatus RollBack() { document.avertissements.Clear(); return Fin(false); }
    public FailureHandlingOptions GetFailureHandlingOptions() { return options; }
    public void SetFailureHandlingOptions(FailureHandlingOptions o) { options = o; }
  }

  public class SubTransaction : TransactionBase
  {
    public SubTransaction(Document document) : base(document, null, true) { }
    /// <summary>
    /// Revit throws when a SubTransaction starts with no Transaction open; this stub does not check
    /// this and counts the sub-transaction as an open transaction.
    /// </summary>
    public TransactionStatus Start() { return Debut(); }
    public TransactionStatus Commit() { return Fin(true); }
  }

  public class TransactionGroup : TransactionBase
  {
    public TransactionGroup(Document document) : base(document, null, false) { }
    public TransactionGroup(Document document, string nom) : base(document, nom, false) { }
    public TransactionStatus Start() { return Debut(); }
    public TransactionStatus Start(string nom) { return Debut(); }
    public TransactionStatus Commit() { return Fin(true); }
    /// <summary>
    /// Assimilate behaves exactly like Commit here, with no merging of the group's transactions
    /// into a single undo step as Revit does.
    /// </summary>
    public TransactionStatus Assimilate() { return Fin(true); }
  }

  public class FailureHandlingOptions
  {
    internal IFailuresPreprocessor preprocesseur;
    public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) { preprocesseur = p; return this; }
  }

  public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
  public enum FailureProcessingResult { Continue, ProceedWithCommit, WaitForUserInput, ProceedWithRollBack }

  /// <summary>Ce qu'un préprocesseur d'échecs reçoit à la validation d'une transaction.</summary>
  public interface IFailuresPreprocessor
  {
    FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
  }

  public class FailureMessageAccessor
  {
    readonly string texte;
    internal FailureMessageAccessor(string texte) { this.texte = texte; }
    /// <summary>Les opérations du remplaçant ne postent que des avertissements.</summary>
    public FailureSeverity GetSeverity() { return FailureSeverity.Warning; }
    public string GetDescriptionText() { return texte; }
  }

  public class FailuresAccessor
  {
    internal readonly List<FailureMessageAccessor> messages;
    internal FailuresAccessor(List<FailureMessageAccessor> messages) { this.messages = messages.ToList(); }
    public IList<FailureMessageAccessor> GetFailureMessages() { return messages.ToList(); }
    public void DeleteWarning(FailureMessageAccessor message) { messages.Remove(message); }
  }

  public partial class Document
  {
    internal readonly List<string> avertissements = new List<string>();
    internal readonly List<string> avertissementsMontres = new List<string>();

    /// <summary>Comme Revit, avertit d'une ligne presque (mais pas tout à fait) alignée sur un axe de la vue.</summary>
    internal void AvertitSiHorsAxe(Curve courbe, View vue)
    {
      var ligne = courbe as Line;
      if (ligne == null) return;
      var d = ligne.Direction;
      foreach (var axe in new[] { vue == null ? XYZ.BasisX : vue.RightDirection, vue == null ? XYZ.BasisY : vue.UpDirection })
      {
        var ecart = Math.Asin(Math.Min(1, Math.Abs(d.CrossProduct(axe).Z)));
        if (ecart > 1e-6 && ecart < 0.2 * Math.PI / 180 && Math.Abs(d.DotProduct(axe)) > 0.5)
        {
          avertissements.Add("Ligne légèrement hors axe ; elle peut provoquer des imprécisions.");
          return;
        }
      }
    }
  }
}
