/*
 * Times a named phase for a view and writes start and end markers to the shared log. DebutChrono
 * must run first, since FinChrono reads the phase, view and start time it stored.
 */
using System;
using System.Windows.Forms;

namespace PDV
{
    class Chronometre
    {
        TimeSpan _heure;
        string _nomPhase;
        string _nomVue;

        internal void DebutChrono(string nomPhase, string nomVue)
        {
            _nomPhase = nomPhase;
            _nomVue = nomVue;
            _heure = DateTime.Now.TimeOfDay;
            string mess = "\r\n \r\n\t\t *** Début de la phase " + nomPhase + " pour la vue " +nomVue + " ***";
            UTILS.GestionnaireStreamWriter.EcritStreamWriter(ref mess);
        }
       
        internal void FinChrono(ref string message)
        {
            // The message is passed by ref, so the caller's string also receives the appended
            // timing line.
            message = message + 
                string.Format("\r\n\t\t *** Région {0} de la vue {1} - temps écoulé : {2} ***",
                _nomPhase, _nomVue, (DateTime.Now.TimeOfDay - _heure).TotalSeconds);

            UTILS.GestionnaireStreamWriter.EcritStreamWriter(ref  message);
        }
    }
}
