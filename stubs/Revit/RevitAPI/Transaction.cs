// Remplaçant de l'API Revit (hôte absent de ces machines) : transactions, sous-transactions et groupes.
// Chacun prend l'état du document au démarrage ; RollBack, ou une fin sans validation, le remet en place.
using System;

namespace Autodesk.Revit.DB
{
  public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error }

  public abstract class TransactionBase : IDisposable
  {
    readonly Document document;
    Document.Etat etat;
    readonly bool modifie;
    protected TransactionBase(Document document, string nom, bool modifie) { this.document = document; Nom = nom; this.modifie = modifie; }
    internal string Nom { get; private set; }
    public TransactionStatus Status { get; private set; }
    public TransactionStatus GetStatus() { return Status; }
    public bool HasStarted() { return Status == TransactionStatus.Started; }
    public bool HasEnded() { return Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack; }

    protected TransactionStatus Debut(string nom)
    {
      if (Status == TransactionStatus.Started) throw new InvalidOperationException("La transaction est déjà commencée.");
      if (nom != null) Nom = nom;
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
    public TransactionStatus Start() { return Debut(null); }
    public TransactionStatus Start(string nom) { return Debut(nom); }
    public TransactionStatus Commit() { return Fin(true); }
    public TransactionStatus RollBack() { return Fin(false); }
    public string GetName() { return Nom; }
    public FailureHandlingOptions GetFailureHandlingOptions() { return options; }
    public void SetFailureHandlingOptions(FailureHandlingOptions o) { options = o; }
  }

  public class SubTransaction : TransactionBase
  {
    public SubTransaction(Document document) : base(document, null, true) { }
    public TransactionStatus Start() { return Debut(null); }
    public TransactionStatus Commit() { return Fin(true); }
    public TransactionStatus RollBack() { return Fin(false); }
  }

  public class TransactionGroup : TransactionBase
  {
    public TransactionGroup(Document document) : base(document, null, false) { }
    public TransactionGroup(Document document, string nom) : base(document, nom, false) { }
    public TransactionStatus Start() { return Debut(null); }
    public TransactionStatus Start(string nom) { return Debut(nom); }
    public TransactionStatus Commit() { return Fin(true); }
    public TransactionStatus Assimilate() { return Fin(true); }
    public TransactionStatus RollBack() { return Fin(false); }
  }

  public class FailureHandlingOptions
  {
    internal IFailuresPreprocessor preprocesseur;
    public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) { preprocesseur = p; return this; }
  }

  public interface IFailuresPreprocessor { }
}
