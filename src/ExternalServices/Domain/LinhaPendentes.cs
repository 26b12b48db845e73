/*
 * Holds one line of a pending document together with its header data. It converts to and from the
 * nested SIGE shape, which keeps only line-level values with numeric ids. ToSIGE parses the string
 * ids with Utils.TryLong. SIGE.ToLinhaPendendes turns the ids back into strings and takes the
 * header fields as arguments.
 */
using Faturacao.Helpers;

namespace Faturacao.ExternalServices.Domain
{
    public class LinhaPendentes
    {
        public string Descricao { get; set; }
        public double TotalLinha { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public string NumDoc { get; set; }
        public double ValorTotal { get; set; }
        public string Entidade { get; set; }
        public string IdDoc { get; set; }
        public string NIF { get; set; }
        public string Referencia { get; set; }
        public bool TemNotaDeCreditoAssociada { get; set; }
        public double TotalLinhaNotaDeCredito { get; set; }
        public bool CabecalhoNotaDeCreditoAtiva { get; set; }
        public string IdDocCabecalhoNC { get; set; }
        public double TaxaIva { get; set; }
        public double ValorIva { get; set; }
        public string IdLinha { get; set; }
        public double TotalSemIva { get; set; }
        public double Desconto { get; set; }
        public double Quantidade { get; set; }

        public string RefProduto { get; set; }

        public object Tag { get; set; }
        public object Tag2 { get; set; }



        public LinhaPendentes()
            : base()
        {

        }


        /// <summary>
        /// Chains to the parameterless constructor. The credit-note fields, Desconto, Quantidade,
        /// TotalSemIva, RefProduto and both tags keep their defaults.
        /// </summary>
        public LinhaPendentes(string Entidade, string NIF, string IdDoc, string TipoDoc, string Serie, string NumDoc, double ValorTotal,string DescricaoLinha, double TotalLinha, string Referencia, double TaxaIva, double ValorIva, string IdLinha)
            :this()
        {
            this.Entidade = Entidade;
            this.IdDoc = IdDoc;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.ValorTotal = ValorTotal;
            this.TotalLinha = TotalLinha;
            this.Descricao = DescricaoLinha;
            this.NIF = NIF;
            this.Referencia = Referencia;
            this.TaxaIva = TaxaIva;
            this.ValorIva = ValorIva;
            this.IdLinha = IdLinha;
        }

        /// <summary>
        /// Referencia becomes CodigoProduto and ValorIva becomes TotalIva. The constructor used
        /// here does not set Quant, TotalDesconto or TotalSemIva, so they stay 0. This line's
        /// Desconto, Quantidade and TotalSemIva are not passed on.
        /// </summary>
        public SIGE ToSIGE()
        {
            return new SIGE(Utils.TryLong(IdLinha), Descricao, TotalLinha, Utils.TryLong(IdDoc), Referencia, TaxaIva, ValorIva);

        }

        /// <summary>
        /// A line with numeric ids: DocumentoID refers to the document and DocumentoLinhaID to the
        /// line.
        /// </summary>
        public class SIGE
        {
            public SIGE(long documentoLinhaID, string descricao, double totalLinha, long documentoID, string codigoProduto, double ivaTaxa, double totalIva)
            {
                this.DocumentoLinhaID = documentoLinhaID;
                this.Descricao = descricao;
                this.TotalLinha = totalLinha;
                this.DocumentoID = documentoID;
                this.CodigoProduto = codigoProduto;
                this.IvaTaxa = ivaTaxa;
                this.TotalIva = totalIva;
            }
            public SIGE()
            {

            }
            public long DocumentoLinhaID { get; set; }
            public string Descricao { get; set; }
            public double TotalLinha { get; set; }
            public long DocumentoID { get; set; }
            public string CodigoProduto { get; set; }
            public double IvaTaxa { get; set; }
            public double TotalIva { get; set; }
            public double Quant { get; set; }
            public double TotalDesconto { get; set; }
            public double TotalSemIva { get; set; }

            /// <summary>
            /// ValorTotal is set to 0 because SIGE carries no document total. The ids become
            /// strings; for example, DocumentoID 1234 gives IdDoc "1234". The object initializer
            /// runs after the constructor and fills TotalSemIva, Desconto and Quantidade from
            /// TotalSemIva, TotalDesconto and Quant.
            /// </summary>
            public LinhaPendentes ToLinhaPendendes(string entidade, string nif, string tipoDoc, string serie, string numDoc)
            {
                return new LinhaPendentes(entidade, nif, DocumentoID.ToString(), tipoDoc, serie, numDoc, 0, Descricao, TotalLinha,
                    CodigoProduto, IvaTaxa, TotalIva, DocumentoLinhaID.ToString())
                {
                    TotalSemIva = TotalSemIva,
                    Desconto = TotalDesconto,
                    Quantidade = Quant
                    
                };
            }
        }

    }
}
