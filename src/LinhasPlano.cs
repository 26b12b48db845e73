/*
 * Describes one line of a billing plan: the product, its value, VAT, discount, expected billing
 * date and validity end. Optional credit-note and debit-note data have their own amounts and
 * planned dates. Each instance gets its own GUID text as IdLinha when constructed, so lines built
 * from equal values still differ by id.
 */
using System;

namespace Faturacao
{
    public class LinhasPlano
    {
        public int IdPlano { get; set; }
        public int IdProduto { get; set; }
        public string NomeProduto { get; set; }
        public double Valor { get; set; }
        public int Iva { get; set; }
        public DateTime DataFaturacaoEsperada { get; set; }
        public DateTime AplicavelAte { get; set; }
        public string Descricao { get; set; }
        public double Desconto { get; set; }
        public double PrSD { get; set; }
        public string Referencia { get; set; }
        public bool NotaCredito { get; set; }
        /// <summary>
        /// A GUID string generated in both constructors, never derived from the other fields.
        /// </summary>
        public string IdLinha { get; set; }
        public double ValorNC { get; set; }
        public DateTime DataPrevNC { get; set; }
        public bool NotaDebito { get; set; }
        public double ValorND { get; set; }
        public DateTime DataPrevND { get; set; }
        public double TxDescontoNC { get; set; }

        /// <summary>
        /// The NC and ND planned dates start at 1900-01-01, while DataFaturacaoEsperada and
        /// AplicavelAte remain DateTime.MinValue. Referencia stays null, and PrSD, Desconto and
        /// TxDescontoNC stay 0.
        /// </summary>
        public LinhasPlano()
        {
            this.IdPlano = 0;
            this.IdProduto = 0;
            this.NomeProduto = "";
            this.Valor = 0;
            this.Iva = 0;
            this.Descricao = "";
            this.IdLinha = System.Guid.NewGuid().ToString();
            this.DataPrevNC = new DateTime(1900, 1, 1);
            this.DataPrevND = new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// DataFaturacao fills DataFaturacaoEsperada, NotaDeCredito fills NotaCredito and
        /// _Referencia fills Referencia. PrSD is not set here and stays 0.
        /// </summary>
        public LinhasPlano(int IdPlano, int IdProduto, string NomeProduto, double Valor, int Iva, DateTime DataFaturacao, DateTime AplicavelAte, string Descricao, double Desconto, string _Referencia, bool NotaDeCredito, double ValorNC, DateTime DataPrevNC, bool NotaDebito, double ValorND, DateTime DataPrevND, double TxDescontoNC)
        {
            this.IdPlano = IdPlano;
            this.IdProduto = IdProduto;
            this.NomeProduto = NomeProduto;
            this.Valor = Valor;
            this.Iva = Iva;
            this.DataFaturacaoEsperada = DataFaturacao;
            this.AplicavelAte = AplicavelAte;
            this.Descricao = Descricao;
            this.Desconto = Desconto;
            this.Referencia = _Referencia;
            this.NotaCredito = NotaDeCredito;
            this.IdLinha = System.Guid.NewGuid().ToString();
            this.ValorNC = ValorNC;
            this.DataPrevNC = DataPrevNC;
            this.NotaDebito = NotaDebito;
            this.ValorND = ValorND;
            this.DataPrevND = DataPrevND;
            this.TxDescontoNC = TxDescontoNC;
        }
    }
}
