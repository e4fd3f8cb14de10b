/*
 * Times one phase for one view and logs it: DebutChrono stores the names and the start time and
 * logs a banner, then FinChrono adds the elapsed seconds to the caller's message and logs it.
 */
using UTILS;

namespace PDV
{
    internal class Chronometre
    {
        System.TimeSpan _heure;
        string _nomPhase;
        string _nomVue;

        internal void DebutChrono(string nomPhase, string nomVue)
        {
            _nomPhase = nomPhase;
            _nomVue = nomVue;
            _heure = System.DateTime.Now.TimeOfDay;
            string message = "\r\n \r\n" + "\t\t *** Début de la phase " + nomPhase + " pour la vue " + nomVue + " ***";
            GestionnaireStreamWriter.EcritStreamWriter(ref message);
        }
        /// <summary>
        /// Call after DebutChrono, which sets the names and start time; the message is passed by
        /// ref, so the caller also gets the added text.
        /// </summary>
        internal void FinChrono(ref string message)
        {
            message += string.Format("\r\n\t\t *** Région {0} de la vue {1} - temps écoulé : {2} ***", _nomPhase, _nomVue, (System.DateTime.Now.TimeOfDay - _heure).TotalSeconds);
            GestionnaireStreamWriter.EcritStreamWriter(ref message);
        }
    }
}
