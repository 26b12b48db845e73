/*
 * Models a payment plan: a named set of plan lines for a school year, plus an optional list of
 * series per document type. Clone copies the lines, and optionally the series, into a new plan
 * with id 0. SetTiposSeriesDefault rebuilds the series list from the access configuration's
 * invoice, invoice-receipt and credit-note types. EscolheSeriePlano consults that list only when
 * UsarOutrasSeries is true. AplicaDescontoParaNotaDeCredito makes every line bill at PrSD and
 * records a credit-note amount equal to a percentage of that price.
 */
using Faturacao.API.V1;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao
{
    public class PlanoPagamento
    {

        int _id;
        string _name;
        List<LinhasPlano> _linhasPlano;
        int _anoLetivo;
        bool _ativo;
        DateTime _criadoEm;
        bool _usarOutrasSeries;
        List<SeriesDocs> _lstTiposSeries;

        public int Id { get => _id; set => _id = value; }
        public string Nome { get => _name; set => _name = value; }
        public List<LinhasPlano> LinhasPlano { get => _linhasPlano; set => _linhasPlano = value; }
        public int AnoLetivo { get => _anoLetivo; set => _anoLetivo = value; }
        public bool Ativo { get => _ativo; set => _ativo = value; }
        public DateTime CriadoEm { get => _criadoEm; set => _criadoEm = value; }
        public bool UsarOutrasSeries { get => _usarOutrasSeries; set => _usarOutrasSeries = value; }
        public List<SeriesDocs> LstTiposSeries { get => _lstTiposSeries; set => _lstTiposSeries = value; }

        /// <summary>
        /// AnoLetivo stays 0, CriadoEm stays at the DateTime default and UsarOutrasSeries stays
        /// false.
        /// </summary>
        public PlanoPagamento()
        {
            Id = 0;
            LinhasPlano = new List<LinhasPlano>();
            Nome = "";
            Ativo = true;
            LstTiposSeries = new List<ExternalServices.Domain.SeriesDocs>();
        }

        /// <summary>
        /// Stores the given line list as the same reference, without copying it. CriadoEm is not
        /// set here.
        /// </summary>
        public PlanoPagamento(int Id, string Nome, int AnoLetivo, List<LinhasPlano> LinhasPlano)
        {
            this.LinhasPlano = LinhasPlano;
            this.Nome = Nome;
            this.Id = Id;
            this.Ativo = true;
            this.AnoLetivo = AnoLetivo;
            LstTiposSeries = new List<ExternalServices.Domain.SeriesDocs>();
        }

        /// <summary>
        /// Every line is rebuilt with id 0, so the copy shares no line ids with the source.
        /// UsarOutrasSeries is not copied and stays false. Without the flag, the copy keeps the
        /// empty series list made by its constructor.
        /// </summary>
        public PlanoPagamento Clone(bool incluirSeriesPorDefeito)
        {
            List<LinhasPlano> linhasPlano = new List<LinhasPlano>();
            foreach (var linha in LinhasPlano)
            {
                linhasPlano.Add(new LinhasPlano(0, linha.IdProduto, linha.NomeProduto, linha.Valor, linha.Iva, linha.DataFaturacaoEsperada,
                    linha.AplicavelAte, linha.Descricao, linha.Desconto, linha.Referencia, linha.NotaCredito, linha.ValorNC, linha.DataPrevNC
                    , linha.NotaDebito, linha.ValorND, linha.DataPrevND, linha.TxDescontoNC));
            }
            PlanoPagamento plano = new PlanoPagamento(0, Nome, AnoLetivo, linhasPlano);
            plano.CriadoEm = DateTime.Now;
            plano.Ativo = true;
            if (incluirSeriesPorDefeito)
            {
                // Replaces the list the constructor created, then adds a new SeriesDocs for each
                // source series.
                plano.LstTiposSeries = new List<ExternalServices.Domain.SeriesDocs>();
                foreach (var serie in LstTiposSeries)
                {
                    plano.LstTiposSeries.Add(new ExternalServices.Domain.SeriesDocs(serie.TipoDoc, serie.DescricaoFiscal, serie.Descricao,
                        serie.Serie, serie.DataInicial, serie.DataFinal, serie.DescricaoSerie, serie.CAEsugerido, serie.CodigoAT));
                }
            }
            return plano;
        }

        /// <summary>
        /// When Ac is null, access data is fetched with AcessoAoServico for CnnIdent via Get(1).
        /// The existing series list is then discarded and rebuilt from scratch.
        /// </summary>
        public void SetTiposSeriesDefault(string CnnIdent, AcessoServico Ac = null)
        {
            // Get series por tipodoc

            if (Ac == null)
            {
                AcessoAoServico acesso = new AcessoAoServico(CnnIdent);
                Ac = acesso.Get(1);
            }
            HashSet<string> tiposFatura = Ac.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Fatura });
            HashSet<string> tiposFaturaRecibo = Ac.GetTiposDocs(new List<TipoDoc>() { TipoDoc.FaturaRecibo });
            HashSet<string> tiposNotasCredito = Ac.GetTiposDocs(new List<TipoDoc>() { TipoDoc.NotaCredito });
            // The union gathers every code that belongs to at least one of the three groups, and
            // is used to filter the configured document types.
            HashSet<string> tipos = new HashSet<string>(tiposFatura);
            tipos.UnionWith(tiposFaturaRecibo);
            tipos.UnionWith(tiposNotasCredito);
            LstTiposSeries = new List<ExternalServices.Domain.SeriesDocs>();
            List<ConfigTipoDoc> lisTipoDoc = Ac.TipoDocs;
            // FindAll returns a new list, so Ac.TipoDocs itself is left unchanged.
            lisTipoDoc = lisTipoDoc.FindAll(x => tipos.Contains(x.CodTipoDoc));
            foreach (var tipoDoc in lisTipoDoc)
            {
                string desc = "";
                string descFiscal = "";
                // Order sets precedence: a code that is both an invoice and a credit note is
                // labelled as an invoice, and credit note wins over invoice-receipt. The filter
                // above guarantees that one of the three branches matches.
                if (tiposFatura.Contains(tipoDoc.CodTipoDoc))
                {
                    desc = "Fatura";
                    descFiscal = "Factura";
                }
                else if (tiposNotasCredito.Contains(tipoDoc.CodTipoDoc))
                {
                    desc = "Nota crédito";
                    descFiscal = "Nota de Crédito";
                }
                else if (tiposFaturaRecibo.Contains(tipoDoc.CodTipoDoc))
                {
                    desc = "Fatura/Recibo";
                    descFiscal = "Factura";
                }
                SeriesDocs serie = new SeriesDocs();
                serie.TipoDoc = tipoDoc.CodTipoDoc;
                serie.Descricao = desc;
                serie.DescricaoFiscal = descFiscal;
                serie.DescricaoSerie = "";
                // The series is the document type's configured default.
                serie.Serie = tipoDoc.SeriePorDefeito;
                // Each series is valid for the whole current calendar year, taken from
                // DateTime.Today when the method runs.
                serie.DataInicial = new DateTime(DateTime.Today.Year, 1, 1);
                serie.DataFinal = new DateTime(DateTime.Today.Year, 12, 31);
                LstTiposSeries.Add(serie);
            }
        }

        /// <summary>
        /// Returns SerieDefault unless UsarOutrasSeries is true and an entry's TipoDoc equals
        /// TipoDocumentoUsar by ordinal, case-sensitive string comparison. Find takes the first
        /// such entry.
        /// </summary>
        public string EscolheSeriePlano(string TipoDocumentoUsar, string SerieDefault)
        {
            string serieUsar = SerieDefault;
            if (UsarOutrasSeries)
            {
                SeriesDocs serieEncontrada = LstTiposSeries.Find(x => x.TipoDoc == TipoDocumentoUsar);
                if (serieEncontrada != null)
                    serieUsar = serieEncontrada.Serie;
            }
            return serieUsar;
        }

        private decimal GetDescontoNotaCredito(LinhasPlano Linha, decimal TaxaDesconto)
        {
            decimal precoReferencia = (decimal)Linha.PrSD;
            // Works out the discount as the price minus the discounted price. For example, PrSD
            // 12.25 at rate 10 gives 12.25 − 11.025 = 1.225, which rounds away from zero to 1.23.
            decimal desconto = precoReferencia - precoReferencia * (TaxaDesconto / 100);
            desconto = precoReferencia - desconto;
            return Math.Round(desconto, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Overwrites every line, replacing any earlier discount. Each line is billed at PrSD and
        /// the rate's share of PrSD is recorded as the credit-note value. A rate of 0 gives ValorNC
        /// 0, and an empty plan changes nothing.
        /// </summary>
        public void AplicaDescontoParaNotaDeCredito(decimal TaxaDesconto)
        {
            foreach (var linha in LinhasPlano)
            {
                linha.NotaCredito = true;
                linha.Desconto = 0;
                linha.Valor = linha.PrSD;
                // The discount is based on PrSD, not on the Valor just assigned.
                decimal desconto = GetDescontoNotaCredito(linha, TaxaDesconto);
                linha.TxDescontoNC = Convert.ToDouble(TaxaDesconto);
                linha.ValorNC = Convert.ToDouble(desconto);
                // The credit note is expected on the same date as the line's invoice.
                linha.DataPrevNC = linha.DataFaturacaoEsperada;
            }
        }


    }

}
