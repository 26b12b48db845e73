/*
 * Holds a creditor's identification and bank details: numeric id, name, SEPA number, IBAN and BIC.
 */
namespace Faturacao
{
    public class DadosCredor
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _nomeCredor;

        public string NomeCredor
        {
            get { return _nomeCredor; }
            set { _nomeCredor = value; }
        }

        private string _numSEPA;

        public string NumSEPA
        {
            get { return _numSEPA; }
            set { _numSEPA = value; }
        }

        private string _iban;

        public string IBAN
        {
            get { return _iban; }
            set { _iban = value; }
        }

        private string _bic;

        public string BIC
        {
            get { return _bic; }
            set { _bic = value; }
        }

        /// <summary>
        /// Starts every text field as an empty string, so callers can read them without null
        /// checks; Id stays 0.
        /// </summary>
        public DadosCredor()
        {
            NomeCredor = "";
            NumSEPA = "";
            IBAN = "";
            BIC = "";
        }

        /// <summary>
        /// Copies the values as given, with no validation. Unlike the parameterless constructor, a
        /// null argument here leaves that property null.
        /// </summary>
        public DadosCredor(int Id, string NomeCredor, string NumSEPA, string IBAN, string BIC)
        {
            this.Id = Id;
            this.NomeCredor = NomeCredor;
            this.NumSEPA = NumSEPA;
            this.IBAN = IBAN;
            this.BIC = BIC;
        }
    }
}
