/*
 * Builds monthly sales statistics for a date range. It reads the document headers for the chosen
 * types from the web service, loads the lines of those documents, and copies header data onto each
 * line. For credit-nature types it forces the line values to be negative. It then groups the lines
 * by one of four layouts and sums their values. The service access must be resolved first, because
 * both web calls and the document-type natures come from it. Lines are joined to headers by
 * document id.
 */
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using InovarMais.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Faturacao.Services
{
    public partial class FaturacaoService
    {
        public static HashSet<string> nifsUsamSIGE = new HashSet<string> { "507358023", "5417187526", "501354700", "5417120529", "541712052" };
        public static HashSet<string> hClientesVerPorCodigo = new HashSet<string> { "5417187526", "5417120529", "541712052", "600063500", "999999001", "5417150738", "600087000", "600087001", "600087002", "600087003", "5417331058" };

        #region[Helios - Estatisticas]

        /// <summary>
        /// Devolve as informações pendentes para as estatisticas com base na ordenação.
        /// </summary>
        public List<EstatisticaVendas> GetDadosParaEstatisticas(DateTime dataInicial, DateTime dataFinal, EstatisticaVendas.Mapa.TipoMapa mapa, bool incluirAnulados, List<string> tiposDoc)
        {
            // An empty type list returns null. Missing or incomplete access returns an empty list
            // instead, so callers must treat the two cases separately.
            if (tiposDoc.Count == 0)
                return null;

            // Access is resolved through the PHC connection string for the FaturacaoGeral user
            // type, and it supplies both the web service credentials and the TipoDocs list used
            // below.
            var strLigacao = SQL.GetConnectionString(InovarMais.Core.Shared.BdItem.PHC);
            var acessoAoServico = new Faturacao.API.V1.AcessoAoServico(strLigacao);
            var acesso = acessoAoServico.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (acesso == null)
                return new List<EstatisticaVendas>();

            if (!Utils.TemDadosAcesso(acesso))
                return new List<EstatisticaVendas>();

            var _wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(acesso);

            // The token starts empty and is passed by reference, so the history call can set or
            // change it.
            var token = "";
            // The filter searches on document date between the two given dates and is limited to
            // the requested type codes.
            var dadosFiltro = new DadosFiltro(null, dataInicial, dataFinal, true,
                tiposDoc, null, DadosFiltro.DataPesquisa.DataDoc);

            var historico = _wsFaturacaoDocumentos.GetDocumentosHistorico(ref token, dadosFiltro);

            // Cancelled headers are removed before the id dictionary is built, so their lines are
            // later skipped by the ContainsKey check and never reach the totals.
            if(!incluirAnulados) historico.RemoveAll(x => x.Anulado);

            // Keyed by Iddoc. If the history holds the same id twice, the later header overwrites
            // the earlier one.
            var dictDoc = new Dictionary<string, DocumentosHistorico>();
            foreach (var item in historico)
            {
                var documento = item;
                dictDoc[documento.Iddoc] = documento;
            }

            var lstIdDocHistorico = dictDoc.Keys.ToList();

            var svc = new FaturacaoService();

            // The result maps each document id to its list of lines, and the header-matching loop
            // below relies on that shape.
            var linhas = svc.GetDcIdDocLinhasDocumento(acesso, lstIdDocHistorico);

            #region [Informacao combinada com niSituaçõe]
            var linhasCombinadas = new List<LinhaPendentes>();

            var estatisticasVendas = new List<EstatisticaVendas>();
            // Invertendo o sinal dos valores ao invés de usar o sinal negativo nos reportes.
            var infoTipos = acesso.TipoDocs.FindAll(x => tiposDoc.Contains(x.CodTipoDoc));
            // Maps each requested type code to its Natureza. Types absent from the access list get
            // no entry and keep their stored signs.
            var dTiposDoc = new Dictionary<string, string>();
            foreach (var i in infoTipos)
                dTiposDoc[i.CodTipoDoc] = i.Natureza;

            // The family lookup is loaded only for the FamiliaArtigo map. Otherwise the dictionary
            // stays empty, so every Tag2 stays empty.
            var dReferenciasSubfamilias = new Dictionary<string, Familias>();

            if (mapa == EstatisticaVendas.Mapa.TipoMapa.FamiliaArtigo)
                dReferenciasSubfamilias = GetDictReferenciaProdutoFamilia(acesso);

            foreach (var idDoc in linhas.Keys)
            {
                // Lines whose document was filtered out, or is missing from the history, are
                // dropped here.
                if (!dictDoc.ContainsKey(idDoc)) continue;
                var docHeader = dictDoc[idDoc];

                var linhasPendentes = linhas[idDoc];

                foreach (var linha in linhasPendentes)
                {
                    // Lines with a zero total are skipped before any sign change, so they never
                    // add a group.
                    if (linha.TotalLinha == 0) continue;
                    linha.TipoDoc = docHeader.TipoDoc;
                    linha.Entidade = docHeader.Entidade + " - " + docHeader.NomeEnt;
                    linha.NIF = docHeader.NIF;
                    linha.Serie = docHeader.Serie;
                    // ValorTotal is the whole document total copied onto each line, and the
                    // grouping below does not sum it.
                    linha.ValorTotal = docHeader.ValorTotal;
                    // Only the month number is kept, so a range spanning years merges months: a
                    // document dated 15 Jan 2023 and one dated 10 Jan 2024 both get Mes 1 and fall
                    // in the same group.
                    linha.Tag = docHeader.DataDoc.Month;

                    if (dTiposDoc.ContainsKey(docHeader.TipoDoc))
                    {
                        var natureza = dTiposDoc[docHeader.TipoDoc];
                        // Natureza "C" marks a credit type. Taking the absolute value before
                        // negating makes the result negative whatever sign is stored: a TotalLinha
                        // of 50 or of -50 both become -50.
                        if (natureza == "C")
                        {
                            // documentos de crédito temos de inverter o sinal de todos os valores
                            linha.TotalLinha = -Math.Abs(linha.TotalLinha);
                            linha.TotalSemIva = -Math.Abs(linha.TotalSemIva);
                            linha.ValorIva = -Math.Abs(linha.ValorIva);
                            linha.Desconto = -Math.Abs(linha.Desconto);
                            linha.Quantidade = -Math.Abs(linha.Quantidade);
                        }
                    }

                    // Reset on every line so that non-family maps, and references without a
                    // family, share the same empty Tag2 value.
                    linha.Tag2 = "";
                    if (!string.IsNullOrEmpty(linha.Referencia))
                    {
                        if (dReferenciasSubfamilias.ContainsKey(linha.Referencia))
                        {
                            var f = dReferenciasSubfamilias[linha.Referencia];
                            linha.Tag2 = f.Descricao;
                        }
                    }

                    linhasCombinadas.Add(linha);
                }
            }

            #endregion

            #region[Mapas de Valores]

            // Every map groups by Referencia, Descricao and month plus one extra dimension, then
            // sums the five line amounts. Because Descricao is part of the key, the same reference
            // with two different descriptions yields two rows.
            if (mapa == EstatisticaVendas.Mapa.TipoMapa.ArtigoDocumento)
            {
                #region[Artigo/Documento]

                estatisticasVendas = linhasCombinadas.GroupBy(c => new
                {
                    c.Referencia,
                    c.TipoDoc,
                    c.Descricao,
                    c.Tag
                }).Select(
                    gcs => new EstatisticaVendas()
                    {
                        TipoDoc = gcs.Key.TipoDoc,
                        Descricao = gcs.Key.Descricao,
                        Mes = (int)gcs.Key.Tag,
                        TotalLinha = gcs.Sum(x => x.TotalLinha),
                        Referencia = gcs.Key.Referencia,
                        ValorIva = gcs.Sum(x => x.ValorIva),
                        TotalSemIva = gcs.Sum(x => x.TotalSemIva),
                        Desconto = gcs.Sum(x => x.Desconto),
                        Quantidade = gcs.Sum(x => x.Quantidade)
                    }).ToList();

                // OrderBy is stable, so rows with equal reference and description, which differ
                // only by month or document type, keep the order in which their groups first
                // appeared in the combined lines.
                estatisticasVendas = estatisticasVendas.OrderBy(x => x.Referencia).ThenBy(x => x.Descricao).ToList();
                #endregion
            }
            else if (mapa == EstatisticaVendas.Mapa.TipoMapa.SerieArtigo)
            {
                #region[Serie/Artigo]

                // Same grouping with Serie as the extra dimension. TipoDoc and Entidade are left
                // unset on these rows.
                estatisticasVendas =
                       linhasCombinadas.GroupBy(c => new
                       {
                           c.Referencia,
                           c.Serie,
                           c.Descricao,
                           c.Tag
                       }).Select(
                           gcs => new EstatisticaVendas()
                           {
                               Serie = gcs.Key.Serie,
                               Descricao = gcs.Key.Descricao,
                               Mes = (int)gcs.Key.Tag,
                               TotalLinha = gcs.Sum(x => x.TotalLinha),
                               Referencia = gcs.Key.Referencia,
                               ValorIva = gcs.Sum(x => x.ValorIva),
                               TotalSemIva = gcs.Sum(x => x.TotalSemIva),
                               Desconto = gcs.Sum(x => x.Desconto),
                               Quantidade = gcs.Sum(x => x.Quantidade)
                           }).ToList();

                estatisticasVendas = estatisticasVendas.OrderBy(x => x.Referencia).ThenBy(x => x.Descricao).ToList();
                #endregion
            }
            else if (mapa == EstatisticaVendas.Mapa.TipoMapa.EntidadeArtigo)
            {
                #region[Entidade/Artigo]

                // Entidade here is the code and name joined by " - ", so one entity code recorded
                // with two different names produces separate rows.
                estatisticasVendas =
                       linhasCombinadas.GroupBy(c => new
                       {
                           c.Referencia,
                           c.Entidade,
                           c.Descricao,
                           c.Tag
                       }).Select(
                           gcs => new EstatisticaVendas()
                           {
                               Entidade = gcs.Key.Entidade,
                               Descricao = gcs.Key.Descricao,
                               Mes = (int)gcs.Key.Tag,
                               TotalLinha = gcs.Sum(x => x.TotalLinha),
                               Referencia = gcs.Key.Referencia,
                               ValorIva = gcs.Sum(x => x.ValorIva),
                               TotalSemIva = gcs.Sum(x => x.TotalSemIva),
                               Desconto = gcs.Sum(x => x.Desconto),
                               Quantidade = gcs.Sum(x => x.Quantidade)
                           }).ToList();

                estatisticasVendas = estatisticasVendas.OrderBy(x => x.Referencia).ThenBy(x => x.Descricao).ToList();
                #endregion
            }
            else if (mapa == EstatisticaVendas.Mapa.TipoMapa.FamiliaArtigo)
            {
                #region[Subfamília(ou Artigo)/Mês]

                // Tag2 holds the family description, or an empty string when the reference is not
                // in the family lookup, so all such lines group under an empty Familia.
                estatisticasVendas = linhasCombinadas.GroupBy(c => new
                {
                    c.Referencia,
                    c.Tag2,
                    c.Descricao,
                    c.Tag
                }).Select(
                    gcs => new EstatisticaVendas()
                    {
                        Familia = (string)gcs.Key.Tag2,
                        Descricao = gcs.Key.Descricao,
                        Mes = (int)gcs.Key.Tag,
                        TotalLinha = gcs.Sum(x => x.TotalLinha),
                        Referencia = gcs.Key.Referencia,
                        ValorIva = gcs.Sum(x => x.ValorIva),
                        TotalSemIva = gcs.Sum(x => x.TotalSemIva),
                        Desconto = gcs.Sum(x => x.Desconto),
                        Quantidade = gcs.Sum(x => x.Quantidade)
                    }).ToList();

                #endregion

                estatisticasVendas = estatisticasVendas.OrderBy(x => x.Referencia).ThenBy(x => x.Descricao).ToList();
            }
            #endregion

            // A map value matching none of the four branches returns the empty list created
            // earlier.
            return estatisticasVendas;
        }


        #endregion
    }
}
