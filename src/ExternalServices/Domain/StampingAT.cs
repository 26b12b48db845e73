/*
 * Models data exchanged with external services. SerieComunicar holds a document series together
 * with its communication state, and its static GetEstadoCom turns a one-letter state string into a
 * SeriesDocs.EstadoComunicacao value. LinhaTesouraria carries one payment line: payment mode, plan
 * and bank references, the amount and a cheque number. Both classes can be built empty and filled
 * through their properties.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    namespace SIGE
    {
        public class SerieComunicar
        {
            /// <summary>
            /// GetEstadoCom compares a state string with the names of these members, not with their
            /// numbers, so renaming a member changes which strings are recognised.
            /// </summary>
            public enum EstadoSeriesAT
            {
                A = 1, //Ativa
                N = 2, //Anulada/Inativada
                F = 3 //Finalizada
            }


            public long ID { get; set; }
            public long? IDTipoDocumentoSerieAT {get;set;}
            public string TipoDocumento {get;set;}
            public string Serie {get;set;}
            public string Descricao {get;set;}
            public DateTime? DataInicial {get;set;}
            public DateTime? DataFinal {get;set;}
            public int Numerador {get;set;}
            public bool Activa {get;set;}
            public string CodigoFiscal {get;set;}
            public bool ComunicacaoManual {get;set;}
            public string UltimoErro {get;set;}
            public string Estado { get; set; }


            public SerieComunicar()
            {

            }

            /// <summary>
            /// Uses case-sensitive string equality on the member names, so "N" gives Anulada, while
            /// "n", null, an empty string or any other text all reach the final return and give
            /// NaoComunicada.
            /// </summary>
            public static SeriesDocs.EstadoComunicacao GetEstadoCom(string estado)
            {
                //A Ativa, N Anulada e F Finalizada
                if (estado == EstadoSeriesAT.A.ToString()) return SeriesDocs.EstadoComunicacao.Ativa;
                else if (estado == EstadoSeriesAT.N.ToString()) return SeriesDocs.EstadoComunicacao.Anulada;
                else if (estado == EstadoSeriesAT.F.ToString()) return SeriesDocs.EstadoComunicacao.Finalizada;

                return SeriesDocs.EstadoComunicacao.NaoComunicada;
            }
        }


        public class LinhaTesouraria
        {
            public long refModoPagamento { get; set; }
            public long refPlano { get; set; }
            public long refBanco { get; set; }
            public decimal Valor { get; set; }
            public string NumeroCheque { get; set; }

            public LinhaTesouraria(long refModoPagamento, long refPlano, long refBanco, decimal valor, string numeroCheque)
            {
                this.refModoPagamento = refModoPagamento;
                this.refPlano = refPlano;
                this.refBanco = refBanco;
                this.Valor = valor;
                this.NumeroCheque = numeroCheque;
            }

            public LinhaTesouraria()
            {

            }
        }

    }
}
