using System;

namespace Faturacao
{
    /// <summary>
    /// A customer's direct-debit mandate (SEPA authorisation): who signed it, the account debited and the state of
    /// its collections. EstadoEnvio is the sequence of the next collection ("FRST" until the first one is sent,
    /// then TipoCobranca).
    /// </summary>
    public class Mandatos
    {
        public int Id { get; set; }
        public string NIF { get; set; }
        public string NomeCliente { get; set; }
        public string NumAutorizacao { get; set; }
        public DateTime DataAssinatura { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public bool AutorizacaoAtiva { get; set; }
        public string EstadoEnvio { get; set; }
        public string TipoCobranca { get; set; }

        public Mandatos()
        {
            NIF = "";
            NomeCliente = "";
            NumAutorizacao = "";
            DataAssinatura = new DateTime(1900, 1, 1);
            IBAN = "";
            BIC = "";
            EstadoEnvio = "FRST";
            TipoCobranca = "RCUR";
        }

        /// <summary>
        /// The mandate reference that goes on the remittance lines and the SEPA file: the authorisation number.
        /// </summary>
        public string GetMandatoStr()
        {
            return (NumAutorizacao ?? "").Trim();
        }
    }
}
