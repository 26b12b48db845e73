/*
 * Represents one line of a bank remittance tied to a source document. It holds the document's
 * type, series and number, the customer's NIF, name, mandate, IBAN and SwiftBIC, the amount, the
 * collection status and authorization date, and the reversal code and description. The full
 * constructor derives Referencia from the document identity, and GetNomeDocOrigem formats the same
 * parts as a readable name.
 */
using System;

namespace Faturacao {
    public class LinhasRemessasBanc {

        public int IdRemessa { get; set; }

        public string IDDocOrig { get; set; }

        public string TipoDocOrig { get; set; }

        public string SerieOrig { get; set; }

        public int NumeroOrig { get; set; }

        public double TotalDocumento { get; set; }

        public string NIF { get; set; }

        public string NomeCliente { get; set; }

        public string Mandato { get; set; }

        public string IBAN { get; set; }

        public string SwiftBIC { get; set; }

        public string Referencia { get; set; }

        public string EstadoCobranca { get; set; }

        public System.DateTime DataAutorizacao { get; set; }


        public string TipoCobranca { get; set; }
        public string CodigoReversao { get; set; }
        public string DescricaoReversao { get; set; }
        /// <summary>
        /// Strings start empty and the numeric fields stay 0. DataAutorizacao starts at 1 January
        /// 1900 and TipoCobranca at "FRST". Referencia stays empty here and is not recomputed if
        /// the document fields are set later.
        /// </summary>
        public LinhasRemessasBanc() {
            IDDocOrig = "";
            TipoDocOrig = "";
            SerieOrig = "";
            NIF = "";
            IBAN = "";
            Mandato = "";
            SwiftBIC = "";
            NomeCliente = "";
            Referencia = "";
            EstadoCobranca = "";
            DataAutorizacao = new DateTime( 1900, 01, 01 );
            TipoCobranca = "FRST";
            CodigoReversao = "";
            DescricaoReversao = "";
        }
        /// <summary>
        /// Copies the arguments as given, so a null string argument stays null. The reversal fields
        /// always start empty.
        /// </summary>
        public LinhasRemessasBanc(int IdRemessa, string IDDocOrig, string TipoDocOrig, string SerieOrig, int NumeroOrig, string Nif, string Mandato, string NomeCliente, string IBAN, string SwiftBIC, double TotalDocumento, string EstadoCobranca, DateTime DataAutorizacao, string TipoCobranca) {

            this.IdRemessa = IdRemessa;
            this.IDDocOrig = IDDocOrig;
            this.TipoDocOrig = TipoDocOrig;
            this.SerieOrig = SerieOrig;
            this.NumeroOrig = NumeroOrig;
            this.TotalDocumento = TotalDocumento;
            this.NIF = Nif;
            this.IBAN = IBAN;
            this.Mandato = Mandato;
            this.SwiftBIC = SwiftBIC;
            this.NomeCliente = NomeCliente;
            // For example, TipoDocOrig "FT", SerieOrig "A" and NumeroOrig 12 give "TFTSAN12".
            this.Referencia = "T" + TipoDocOrig + "S" + SerieOrig + "N" + NumeroOrig;
            this.EstadoCobranca = EstadoCobranca;
            this.DataAutorizacao = DataAutorizacao;
            this.TipoCobranca = TipoCobranca;
            this.CodigoReversao = "";
            this.DescricaoReversao = "";

        }

        /// <summary>
        /// With the same values this returns "FT A/12".
        /// </summary>
        public string GetNomeDocOrigem(){
            return TipoDocOrig + " " + SerieOrig + "/" + NumeroOrig;
        }
    }
}
