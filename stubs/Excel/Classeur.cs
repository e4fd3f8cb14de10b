// Remplaçant de l'interop Excel (Excel absent de ces machines) : l'application et ses classeurs,
// ouverts, enregistrés et fermés sur de vrais fichiers .xlsx lus et écrits par ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    // L'application : tient en mémoire les classeurs ouverts. ActiveWorkbook est le dernier ouvert
    // ou enregistré sous un nom (null quand aucun n'est ouvert). Quit ferme tout sans enregistrer.
    public class Application
    {
        public Application() { Workbooks = new Workbooks(this); }
        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get; internal set; }
        public void Quit() { foreach (Workbook classeur in Workbooks.Liste.ToList()) classeur.Close(false, null, null); }
    }

    public class Workbooks : IEnumerable
    {
        readonly Application _appli;
        internal readonly List<Workbook> Liste = new List<Workbook>();
        internal Workbooks(Application appli) { _appli = appli; }
        public int Count => Liste.Count;
        public IEnumerator GetEnumerator() => Liste.GetEnumerator();

        // Lit le fichier d'un bloc puis le relâche : il n'est pas verrouillé pendant le travail. Un
        // fichier absent ou illisible lève une exception. ReadOnly omis vaut faux.
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null)
        {
            string chemin = Path.GetFullPath(Filename);
            var classeur = new Workbook(_appli, new XLWorkbook(new MemoryStream(File.ReadAllBytes(chemin))), chemin, Booleen(ReadOnly));
            Liste.Add(classeur);
            _appli.ActiveWorkbook = classeur;
            return classeur;
        }

        // Un classeur vide, d'une feuille, qui n'a pas encore de fichier.
        public Workbook Add()
        {
            var xl = new XLWorkbook();
            xl.AddWorksheet("Feuil1");
            var classeur = new Workbook(_appli, xl, "", false);
            Liste.Add(classeur);
            _appli.ActiveWorkbook = classeur;
            return classeur;
        }

        // Un argument facultatif omis (null, Type.Missing) vaut faux ; sinon sa valeur booléenne.
        internal static bool Booleen(object valeur) => valeur != null && !(valeur is Missing) && Convert.ToBoolean(valeur);
    }

    // Les membres d'un classeur ouvert.
    public abstract class _Workbook
    {
        readonly Application _appli;
        readonly XLWorkbook _xl;
        readonly Dictionary<IXLWorksheet, Worksheet> _feuilles = new Dictionary<IXLWorksheet, Worksheet>();
        string _chemin;

        internal _Workbook(Application appli, XLWorkbook xl, string chemin, bool lectureSeule)
        {
            _appli = appli; _xl = xl; _chemin = chemin; ReadOnly = lectureSeule;
        }

        // Vrai quand le classeur a été ouvert en lecture seule, jusqu'à un SaveAs.
        public bool ReadOnly { get; private set; }

        // La feuille active du fichier, ou la première ; toujours le même objet pour une feuille.
        public object ActiveSheet
        {
            get
            {
                IXLWorksheet ws = _xl.Worksheets.FirstOrDefault(f => f.TabActive) ?? _xl.Worksheets.First();
                Worksheet feuille;
                if (!_feuilles.TryGetValue(ws, out feuille)) _feuilles[ws] = feuille = new Worksheet(ws);
                return feuille;
            }
        }

        // Écrit le classeur en OOXML (.xlsx) quels que soient l'extension et FileFormat ; les autres
        // arguments sont sans effet. Le classeur prend ce chemin, n'est plus en lecture seule et
        // devient le classeur actif.
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            string chemin = Path.GetFullPath(Convert.ToString(Filename));
            Ecrit(chemin);
            _chemin = chemin;
            ReadOnly = false;
            _appli.ActiveWorkbook = (Workbook)this;
        }

        // Retire le classeur de l'application ; SaveChanges vrai l'enregistre d'abord, sous Filename
        // s'il est donné, sinon à son chemin.
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (Workbooks.Booleen(SaveChanges)) Ecrit(Filename is string ? Path.GetFullPath((string)Filename) : _chemin);
            _appli.Workbooks.Liste.Remove((Workbook)this);
            if (_appli.ActiveWorkbook == this) _appli.ActiveWorkbook = _appli.Workbooks.Liste.LastOrDefault();
            _xl.Dispose();
        }

        // D'abord en mémoire : un échec de ClosedXML ne laisse pas de fichier tronqué, et un flux
        // évite que ClosedXML refuse une extension autre que .xlsx.
        void Ecrit(string chemin)
        {
            using (var memoire = new MemoryStream())
            {
                _xl.SaveAs(memoire);
                File.WriteAllBytes(chemin, memoire.ToArray());
            }
        }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(Application appli, XLWorkbook xl, string chemin, bool lectureSeule) : base(appli, xl, chemin, lectureSeule) { }
    }
}
