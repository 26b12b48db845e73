using System.Collections.Generic;
using System;
using System.Linq;
using ServiceStack.Text;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Dados de um ficheiro de pagamentos
    /// </summary>
    public class DadosFicheiroBanco
    {
        /// <summary>
        /// Data e hora de compilação do ficheiro.
        /// </summary>
        public DateTime DataHoraCriacao { get; set; }

        /// <summary>
        /// Número de transações efetuadas
        /// </summary>
        public double NumTransacoes { get; set; }

        /// <summary>
        /// Mensagem de apresentação/identificação do Ficheiro.
        /// </summary>
        public string MensagemIdentificacao { get; set; }

        /// <summary>
        /// Nome do Ficheiro.
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Montante total das transacões
        /// </summary>
        public double MontanteTotal { get; set; }

        /// <summary>
        /// Lista com informações sobre pagamentos.
        /// </summary>
        public List<InformacaoPagamento> LinhasPagamento { get; set; }

        /// <summary>
        /// DataHoraCriacao is the local time at construction. The totals stay 0 until lines are
        /// added and worked out.
        /// </summary>
        public DadosFicheiroBanco()
        {
            DataHoraCriacao = DateTime.Now;
            NumTransacoes = 0;
            MensagemIdentificacao = "";
            Nome = "";
            MontanteTotal = 0;
            LinhasPagamento = new List<InformacaoPagamento>();
        }
         /// <summary>
         /// The totals are worked out once, here. Changing LinhasPagamento later does not update
         /// NumTransacoes or MontanteTotal.
         /// </summary>
         public DadosFicheiroBanco(DateTime DataHoraCriacao, string MensagemIdentificacao, string Nome, List<InformacaoPagamento> LinhasPagamento)
        {
            this.DataHoraCriacao = DataHoraCriacao;
            this.MensagemIdentificacao = MensagemIdentificacao;
            this.Nome = Nome;
            this.NumTransacoes = 0;
            this.MontanteTotal = 0;
            this.LinhasPagamento = LinhasPagamento;
            // A null list leaves both totals at 0 and LinhasPagamento null.
            if (LinhasPagamento != null)
            {
                // Lines with 3 and 2 movements give NumTransacoes 5, held as a double.
                NumTransacoes = LinhasPagamento.Sum(x => x.GetTotalTransacoes());
                // Each line total is already rounded to 2 decimals, so this is a sum of rounded
                // subtotals. It is not rounded again and can pick up double error, for example 0.1
                // + 0.2 giving 0.30000000000000004.
                MontanteTotal = LinhasPagamento.Sum(x => x.GetTotal());
            }
        }

        /// <summary>
        /// Informação sobre pagamento.
        /// </summary>
        public class InformacaoPagamento
        {
            /// <summary>
            /// Tipo de Cobrança Atribuída 
            ///     * - DD - Cobrança RTP TA-DD
            ///     * - TV - Cobrança RTP TP-OTE
            /// </summary>
            public string TipoCobranca { get; set; }

            /// <summary>
            /// Id. do Pagamento
            /// </summary>
            public string PagId { get; set; }

            /// <summary>
            /// Data da cobrança
            /// </summary>
            public DateTime DataCobranca { get; set; }

            /// <summary>
            /// Lista com movimentos de dívidas
            /// </summary>
            public List<Movimentos> LMovimentos { get; set; }

            /// <summary>
            /// Nome do credor.
            /// </summary>
            public string NomeCredor { get; set; }

            /// <summary>
            /// Dados Bancários do credor.
            /// </summary>
            public string IBANCredor { get; set; }

            /// <summary>
            /// BIC do Banco do credor
            /// </summary>
            public string BICBancoCred { get; set; }

            /// <summary>
            /// Numero do Credor/CEPA.
            /// (RTP TA-DD) – Número do Credor (até 6 caracteres) e sequencial do mandato (6 caracteres separados por um
            /// espaço – ex.: ‘ABCDE1 000001’
            /// (RTP TP-OTE) – Número do Credor (6 caracteres).
            /// </summary>
            public string NumCredorCEPA { get; set; }

            /// <summary>
            /// 1900-01-01 marks a collection date that has not been set.
            /// </summary>
            public InformacaoPagamento()
            {
                TipoCobranca = "";
                PagId = "";
                DataCobranca = new DateTime(1900, 1,1);
                LMovimentos = new List<Movimentos>();
                NomeCredor = "";
                BICBancoCred = "";
                IBANCredor = "";
                NumCredorCEPA = "";
            }
            /// <summary>
            /// LMovimentos is kept as the given reference. A null list makes GetTotal and
            /// GetTotalTransacoes throw.
            /// </summary>
            public InformacaoPagamento(string TipoCobranca, string PagId, DateTime DataCobranca, string NomeCredor, string IBANCredor, string BICBancoCred, string NumCredorCEPA, List<Movimentos> LMovimentos)
            {
                this.TipoCobranca = TipoCobranca;
                this.PagId = PagId;
                this.DataCobranca = DataCobranca;
                this.LMovimentos = LMovimentos;
                this.NomeCredor = NomeCredor;
                this.IBANCredor = IBANCredor;
                this.BICBancoCred = BICBancoCred;
                this.NumCredorCEPA = NumCredorCEPA;
            }

            /// <summary>
            /// Valor total da cobrança (correspondente à soma de todos os movimentos)    
            /// </summary>
            /// <returns></returns>
            public double GetTotal() { return Math.Round(LMovimentos.Sum(x => x.ValorCobranca),2, MidpointRounding.AwayFromZero); }
            /// <summary>
            /// Counts movements regardless of EstadoCobranca.
            /// </summary>
            public int GetTotalTransacoes() { return LMovimentos.Count; }

            public class Movimentos
            {
                /// <summary>
                /// nº internacional de conta bancária do Debitado
                /// </summary>
                public string IBAN { get; set; }

                /// <summary>
                ///  Código SWIFT/BIC do banco do debitado
                /// </summary>
                public string SwiftBic { get; set; }

                /// <summary>
                ///  Número do mandato de autorização de débito
                /// </summary>
                public string MandatoNumAutorizacao { get; set; }

                /// <summary>
                /// Data da assinatura da
                /// autorização do débito 
                /// </summary>
                public DateTime DataAssinaturaAutorizacao { get; set; }

                /// <summary>
                /// Nome do Devedor
                /// </summary>
                public string NomeDevedor { get; set; }

                /// <summary>
                /// Valor da Cobrança
                /// </summary>
                public double ValorCobranca { get; set; }

                /// <summary>
                /// Campo utilizado para referenciar uma entidade na operação que envia o SDD, utilizado
                /// na comunicação RTP TA-DD numa operação RTP TP-OTE
                /// </summary>
                public string Referencia { get; set; }

                /// <summary>
                /// Tipo de Cobrança Atribuída
                ///     * TA-DD - Débito Direto Autorizado
                ///     * TP-OTE - Débito Terceiros em Outros Bancos
                /// </summary>
                public string TipoCobranca { get; set; }

                /// <summary>
                /// Estado da cobrança
                /// </summary>
                public string EstadoCobranca { get; set; }

                /// <summary>
                /// ValorCobranca stays 0, and the signing date 1900-01-01 means not set.
                /// </summary>
                public Movimentos()
                {
                    IBAN = "";
                    SwiftBic = "";
                    MandatoNumAutorizacao = "";
                    DataAssinaturaAutorizacao = new DateTime(1900, 1, 1);
                    NomeDevedor = "";
                    Referencia = "";
                    TipoCobranca = "";
                    this.EstadoCobranca = "";
                }
                /// <summary>
                /// Valor sits third in the parameter list but is stored in ValorCobranca. Callers
                /// must keep to this order.
                /// </summary>
                public Movimentos(string IBAN, string SwiftBic, double Valor, string MandatoNumAutorizacao, DateTime DataAssinaturaAutorizacao, string NomeDevedor, string Referencia, string TipoCobranca, string EstadoCobranca)
                {
                    this.IBAN = IBAN;
                    this.SwiftBic = SwiftBic;
                    this.MandatoNumAutorizacao = MandatoNumAutorizacao;
                    this.DataAssinaturaAutorizacao = DataAssinaturaAutorizacao;
                    this.NomeDevedor = NomeDevedor;
                    this.ValorCobranca = Valor;
                    this.Referencia = Referencia;
                    this.TipoCobranca = TipoCobranca;
                    this.EstadoCobranca = EstadoCobranca;
                }
            }

        }
    }
}
