/*
 * Prints issued documents, gathers client codes and current-account statements, and builds billing
 * documents from agenda lines. Each method loads an AcessoServico for
 * TipoUtilizadorSite.FaturacaoGeral from the connection identifier and uses it for document types,
 * series and web-service credentials. Printing and statements come from remote services
 * (WsFaturacaoDocumentosV2 or a REST endpoint), except that UsaInovarSIGE accounts read the
 * statement through GetContaCorrenteGeral. GetSeriePorDefeito is the shared helper that both
 * document builders use to pick a series. GeraListaNotasDeCredito and
 * GeraListaDocumentosAgendaAgrupado return Documento lists to the caller, and the grouped builder
 * also writes corrected product references back to agenda lines as it goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;

namespace Faturacao.Services
{
    public partial class FaturacaoService
    {
        /// <summary>
        /// Receipt-like codes go to the receipt printer and every other code goes to the generic
        /// document printer. IdVia is passed through to both, and the result is the byte array the
        /// web service returns.
        /// </summary>
        public byte[] ImprimirDocumentos(string cnnIdent, string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, int IdVia = 1)
        {
            #region Get Dados Acesso
            var dadosAcesso = new AcessoAoServico(cnnIdent);
            AcessoServico Ac = dadosAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            #endregion
            // Holds the document-type codes configured as receipts, self-liquidation or client
            // payments. "NCL" is added by hand, so that code also prints as a receipt even when it
            // is not configured under those kinds.
            HashSet<string> hstTipoDocRecibo = Ac.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Recibo, TipoDoc.AutoLiquidacao, TipoDoc.PagamentoCliente });
            hstTipoDocRecibo.Add("NCL");
            WsFaturacaoDocumentosV2 ws = new(Ac);
            if (hstTipoDocRecibo.Contains(tipoDocumento))
                return ws.ImprimirRecibo(idDocumento, A5, ComLogotipo, tipoDocumento, IdVia);
            else
            {
                string urlQRCode = "";
                // Non-receipt types also pass the IBAN and the connection identifier to the
                // printer.
                return ws.ImprimirDocumentos(idDocumento, tipoDocumento, A5, ComLogotipo, IBAN, cnnIdent, IdVia, 0, ref urlQRCode);
            }
        }

        #region ContaCorrente

        /// <summary>
        /// Método responsavel por obter os Códigos do Clientes de um determinado Familiar e dos Responsáveis financeiros do Aluno,
        /// Este método é utilizado para obter os códigos dos clientes para ser mostrada a Conta Corrente
        /// </summary>
        public List<string> GetCodigosClientesParaContaCorrente(string cnnIdent, int alunoId)
        {
            // The result lists the student's own client code first, then each financial
            // responsible's NIF in the order they are returned. Every early return yields an empty
            // list.
            List<string> ls_Codigos_Clientes = new();

            #region Get Dados Acesso
            AcessoAoServico dadosAcesso = new(cnnIdent);
            AcessoServico ac = dadosAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            #endregion
            if (ac == null) return ls_Codigos_Clientes;

            #region Código da Familia Aluno
            Tuple<string, string> processo_nif = GetNumeroProcessoNifAluno(cnnIdent, alunoId);
            if (processo_nif == null) return ls_Codigos_Clientes;

            // Item2 is the client code by default; Item1 is used instead when the access NIF is in
            // hClientesVerPorCodigo. An empty or "0" code ends the method with no codes, so
            // responsibles are never listed without the student's code.
            string cliente_emitirFatura = processo_nif.Item2;
            if (hClientesVerPorCodigo.Contains(ac.Nif))
                cliente_emitirFatura = processo_nif.Item1;

            if (string.IsNullOrWhiteSpace(cliente_emitirFatura) || cliente_emitirFatura == "0")
                return ls_Codigos_Clientes;
            #endregion

            ResponsaveisFinanceiros responsaveis_Financeiros = new(cnnIdent);
            ls_Codigos_Clientes.Add(cliente_emitirFatura);

            List<Responsavel> rsps = responsaveis_Financeiros.GetResponsaveisAluno(alunoId);
            if (rsps.Any())
            {
                foreach (var rsp in rsps)
                {
                    ls_Codigos_Clientes.Add(rsp.Nif);
                }
            }

            #region Elimina Clientes vazios ou com valor '0'
            // Responsibles whose NIF is blank or "0" are dropped here. Duplicates are kept, so a
            // responsible whose NIF equals the student's code appears twice.
            ls_Codigos_Clientes.RemoveAll(x => string.IsNullOrWhiteSpace(x) || x == "0");
            #endregion

            return ls_Codigos_Clientes;
        }

        /// <summary>
        /// Returns the structured current account for one NIF. It fails when the access has no
        /// credentials. A blank or "0" NIF succeeds with an empty list and makes no remote call.
        /// </summary>
        public APIResponse<List<ContaCorrenteEstruturada>> GetContaCorrenteGeralByNIF(string cnnIdent, string nif)
        {
            #region Get Dados Acesso
            AcessoAoServico dadosAcesso = new(cnnIdent);
            AcessoServico ac = dadosAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            #endregion
            if (!ac.TemDadosAcesso()) return new APIResponse<List<ContaCorrenteEstruturada>> { Success = false, Message = "Sem dados de acesso" };
            if (string.IsNullOrEmpty(nif) || nif == "0") return new APIResponse<List<ContaCorrenteEstruturada>> { Success = true, Message = "Sucesso", Dados = new List<ContaCorrenteEstruturada>() };

            // UsaInovarSIGE accounts are read through GetContaCorrenteGeral over a fixed range
            // that ends on the last day of the current year. That path skips the
            // uncollectable-document filter below.
            if (UsaInovarSIGE(ac.Nif))
            {
                List<ContaCorrenteEstruturada> lstConta = GetContaCorrenteGeral(cnnIdent, nif, new DateTime(2000, 1, 1), new DateTime(DateTime.Today.Year, 12, 31), true, false);
                return new APIResponse<List<ContaCorrenteEstruturada>> { Success = true, Message = "Sucesso", Dados = lstConta };
            }

            // Other accounts call the remote statement endpoint with HTTP Basic authentication,
            // using the access NIF and secret. The NIF is appended to the request path.
            RestClient client = new(ac.WsUrl);
            client.Authenticator = new HttpBasicAuthenticator(ac.Nif, ac.Secret);
            RestRequest request = new("api/Primavera/Documentosv2/ExtratoCCGeral/" + nif, Method.GET);
            var responseData = client.Execute<ServerRequest<List<ContaCorrenteEstruturada>>>(request);

            // Failures are checked in order: an HTTP status other than OK, then a missing
            // deserialised body, then the service's own Success flag. Each failure returns Success
            // = false with the matching message.
            if (responseData.StatusCode != System.Net.HttpStatusCode.OK) return new APIResponse<List<ContaCorrenteEstruturada>> { Success = false, Message = responseData.StatusDescription };
            if (responseData.Data == null) return new APIResponse<List<ContaCorrenteEstruturada>> { Success = false, Message = "Erro ao Processar Pedido" };
            if (!responseData.Data.Success) return new APIResponse<List<ContaCorrenteEstruturada>> { Success = false, Message = responseData.Data.Message };
            List<ContaCorrenteEstruturada> result = responseData.Data.Dados;

            if (result.Count > 0)
            {
                #region Elimina docs. incobráveis e recalcula o valor em Dívida
                // Lines whose Id is in the uncollectable set are removed from each account, and
                // the header totals are rebuilt from the remaining lines only when something was
                // removed. Example: with debits of 100 and 50 and a credit of 30, removing the 50
                // line gives Debito 100, Credito 30 and Saldo 70.
                DocumentosGeralService docsService = new();
                HashSet<string> idsDocs = docsService.GetIdsDocsIncobraveis();
                foreach (ContaCorrenteEstruturada item in result)
                {
                    List<ContaCorrente> ccs = item.LinhasDetalhe;
                    // Elimina inconbraveis
                    int eliminados = ccs.RemoveAll(x => idsDocs.Contains(x.Id));
                    if (eliminados > 0)
                    {
                        item.LinhaCabecalho.Debito = item.LinhasDetalhe.Sum(x => x.Debito);
                        item.LinhaCabecalho.Credito = item.LinhasDetalhe.Sum(x => x.Credito);
                        item.LinhaCabecalho.Saldo = item.LinhaCabecalho.Debito - item.LinhaCabecalho.Credito;
                    }
                }
                #endregion
            }

            return new APIResponse<List<ContaCorrenteEstruturada>> { Success = true, Message = "Sucesso", Dados = result };
        }
        #endregion

        #region Fatura Segunda Folha

        /// <summary>
        /// Método Responsavel para obter a Série por Defeito para um determinado Tipo Documento a ser emitido
        /// </summary>
        public string GetSeriePorDefeito(AcessoServico Ac, string tipoDocumento)
        {
            // Returns the SeriePorDefeito of the first configured type whose CodTipoDoc matches,
            // or an empty string when none matches.
            string serieRetono = "";
            ConfigTipoDoc tipoDoc = Ac.TipoDocs.Find(x => x.CodTipoDoc == tipoDocumento);
            if (tipoDoc != null)
                serieRetono = tipoDoc.SeriePorDefeito;
            return serieRetono;
        }

        /// <summary>
        /// Processo para gerar Notas de Crédito por cada agenda, exclusivo para Finanças Moçambique
        /// </summary>
        public List<Documento> GeraListaNotasDeCredito(DateTime DataDocumento, List<Faturacao.DBASE.Models.Agenda.Agenda> LstAg, string CnnIdent, bool Mocambique, string tipoDoc)
        {
            // Returns an empty list unless Mocambique is set, at least one agenda is given, and
            // some line still awaits a credit note.
            List<Documento> lstDocumentos = new();
            if (!Mocambique) return lstDocumentos;
            if (LstAg.Count == 0) return lstDocumentos;


            AgendaService agService = new();
            #region Carrega Linhas das Agendas
            List<int> lstIdsAgendas = LstAg.Select(x => x.ID).ToList();
            // Cria Dicionário que relaciona um ID agenda com as suas Linhas de Agenda
            Dictionary<int, List<LinhaAgenda>> dIdAgendaLinhasAgenda = agService.GetDicIdAgendaLinhasAgenda(lstIdsAgendas);
            List<LinhaAgenda> lstLinhasAgendasTodas = dIdAgendaLinhasAgenda.SelectMany(x => x.Value).ToList();
            #endregion

            #region Confirma se existem Linhas Nota de Crédito não processadas Por Agenda
            // A pending line is flagged NC and already has an invoice IDdoc but no IdDocNC yet.
            // The Exists check exits before any plan, document or web-service loading.
            bool existePorProcessar = lstLinhasAgendasTodas.Exists(x => x.NC && string.IsNullOrWhiteSpace(x.IdDocNC) && !string.IsNullOrWhiteSpace(x.IDdoc));
            if (!existePorProcessar) return lstDocumentos;
            List<LinhaAgenda> lstLinhasTodasNCPorProcessar = lstLinhasAgendasTodas.FindAll(x => x.NC && string.IsNullOrWhiteSpace(x.IdDocNC) && !string.IsNullOrWhiteSpace(x.IDdoc));
            // The distinct invoice ids of pending lines, used to restrict which stored sale
            // documents are kept.
            HashSet<string> hashIdsDoc = new(lstLinhasTodasNCPorProcessar.Select(x => x.IDdoc).Distinct());
            #endregion

            #region Carrega Planos de Pagamento

            var dadosPP = new PlanosDePagamento(CnnIdent);
            AcessoAoServico dadosA = new(CnnIdent);
            AcessoServico ac = dadosA.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            // Only sale documents of the Fatura types configured in the access survive the filter
            // below.
            HashSet<string> infoTipos = ac.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Fatura });
            List<int> idsPlanosEmAgenda = agService.GetIdsPlanoEmAgendas(lstIdsAgendas);
            List<PlanoPagamento> lstPlanos = dadosPP.GetPorIds(idsPlanosEmAgenda);
            // ToDictionary throws if two loaded plans share an Id.
            Dictionary<int, PlanoPagamento> dIdPlanoPlano = lstPlanos.ToDictionary(x => x.Id, y => y);
            #endregion

            DocumentosVendaService documentService = new();
            List<DocumentoDeVenda> lstDbDocumentos = documentService.GetDocumentosAgenda(lstIdsAgendas).FindAll(x => hashIdsDoc.Contains(x.ExternalIDdoc) && infoTipos.Contains(x.TipoDoc));
            Dictionary<string, DocumentoDeVenda> dIdDocDoc = new();
            // Indexes sale documents by ExternalIDdoc, keeping the first of any duplicates.
            // NIFEntidade is replaced by CodEntidade, which happens for every document here
            // because calls without Mocambique returned earlier.
            foreach (DocumentoDeVenda doc in lstDbDocumentos)
            {
                if (Mocambique) doc.NIFEntidade = doc.CodEntidade;
                if (!dIdDocDoc.ContainsKey(doc.ExternalIDdoc))
                    dIdDocDoc.Add(doc.ExternalIDdoc, doc);
            }

            #region Estado dos Documentos (Anulados ou Terminados)
            Dictionary<string, EstadoDocumento> dIdDocEstado = new();
            WsFaturacaoDocumentosV3 ws = new(ac);
            string msgErro = "";
            // Asks the web service which of these invoices are cancelled or finished. States are
            // indexed by IdCabecDoc with the first one winning, and invoices that have no returned
            // state are absent from the dictionary.
            List<EstadoDocumento> lstEstados = ws.GetDocsAnuladosOuTerminados(dIdDocDoc.Keys.ToList(), out msgErro);
            foreach (EstadoDocumento estado in lstEstados)
            {
                if (!dIdDocEstado.ContainsKey(estado.IdCabecDoc))
                    dIdDocEstado.Add(estado.IdCabecDoc, estado);
            }
            #endregion

            string serieDefeito = GetSeriePorDefeito(ac, tipoDoc);

            // Agendas with no lines are skipped. Every other agenda adds whatever
            // GeraNotasCreditoProcessar builds from the shared lookups and its own lines, in
            // agenda order.
            foreach (var ag in LstAg)
            {
                if (!dIdAgendaLinhasAgenda.ContainsKey(ag.ID))
                    continue;
                List<LinhaAgenda> lstLinhasAgendasUmaAgenda = dIdAgendaLinhasAgenda[ag.ID];

                lstDocumentos.AddRange(agService.GeraNotasCreditoProcessar(ac, dIdPlanoPlano, DataDocumento, dIdDocEstado, dIdDocDoc, ag, lstLinhasAgendasUmaAgenda, serieDefeito, tipoDoc));
            }

            return lstDocumentos;
        }

        /// <summary>
        /// Processo para Obter Serie de um determinado Documento
        /// </summary>
        public string SeriesDoTipo(string CnnIdent, string tipoDoc)
        {
            // Loads the access for this connection and returns its default series for tipoDoc, or
            // an empty string.
            var dadosA = new AcessoAoServico(CnnIdent);
            AcessoServico ac = dadosA.Get((int)TipoUtilizadorSite.FaturacaoGeral);

            string serieDefeito = GetSeriePorDefeito(ac, tipoDoc);
            return serieDefeito;
        }

        /// <summary>
        /// Processo para gerar uma lista de documentos por Agenda Agrupados por Plano de Pagamento
        /// </summary>
        public List<Documento> GeraListaDocumentosAgendaAgrupado(int IdAgenda, int Ano, DadosCliente DadosClienteAluno, string TipoDocumento, DateTime DataDocumento, DateTime DataVencimento,
            Dictionary<int, Artigos> DcProdutos, Dictionary<int, Responsavel> DcResponsaveis,
            List<LinhaAgenda> Linhas, bool SetorPublico, string CnnIdent, bool Angola)
        {
            // Filtra os Alunos Pela Agenda
            var linhasAgenda = Linhas.FindAll(x => x.IdAgenda == IdAgenda);
            // Holds one Documento per distinct combination of NifResponsavel, client Nif, agenda,
            // document type and series. Each accepted agenda line becomes one document line in it.
            List<Documento> lstDocs = new();


            // The document date is clamped so it is never later than the due date.
            if (DataDocumento > DataVencimento) DataDocumento = DataVencimento;

            #region Carrega Os Planos de Pagamento
            // Plans are loaded for every line passed in, not only this agenda's lines.
            // ToDictionary throws on duplicate plan Ids.
            List<int> hsIdsPlanos = Linhas.Select(x => x.IdPlano).Distinct().ToList();


            var dadosPlanos = new PlanosDePagamento(CnnIdent);
            List<PlanoPagamento> lsPlanos = dadosPlanos.GetPorIds(hsIdsPlanos);
            Dictionary<int, PlanoPagamento> dcIdPlano = lsPlanos.ToDictionary(x => x.Id, y => y);

            #endregion


            string TipoDocumentoUsar = TipoDocumento;

            #region Get Dados Acesso
            AcessoAoServico dadosA = new(CnnIdent);
            AcessoServico ac = dadosA.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            AgendaService agService = new();

            HashSet<string> hs_TiposDocsFaturas = ac.GetTiposDocsFaturas();
            // This default series applies unless the line's plan picks another through
            // EscolheSeriePlano.
            string serieDefeito = GetSeriePorDefeito(ac, TipoDocumento);

            #endregion

            foreach (Faturacao.DBASE.Models.Agenda.LinhaAgenda linAg in linhasAgenda)
            {


                // A fresh client is created per line. It is replaced by the student's data when
                // the line's responsible is unknown, and otherwise filled from the responsible or
                // copied from the student.
                DadosCliente _cliente = new();



                if (!DcProdutos.ContainsKey(linAg.IdProduto)) continue; // Acaba por apagar os que tem Serviço inválido


                string NifResponsavel = "";
                Artigos artigo = DcProdutos[linAg.IdProduto];



                string nomeResponsavel = "";
                int idResponsavel = 0;
                string Obs = "";
                string linhaObs = "";
                string SerieDoc = serieDefeito;
                if (dcIdPlano.ContainsKey(linAg.IdPlano))
                {
                    PlanoPagamento plano = dcIdPlano[linAg.IdPlano];
                    SerieDoc = plano.EscolheSeriePlano(TipoDocumentoUsar, serieDefeito);
                }


                // Without a known responsible, NifResponsavel stays empty and the document goes to
                // DadosClienteAluno with no observation text.
                if (!DcResponsaveis.ContainsKey(linAg.IdResponsavel))
                {
                    _cliente = DadosClienteAluno;
                }
                else
                {
                    Responsavel responsavel = DcResponsaveis[linAg.IdResponsavel];
                    NifResponsavel = responsavel.Nif;
                    nomeResponsavel = responsavel.NomeResponsavel;
                    idResponsavel = responsavel.Id;
                    // For the observation text, Angola uses the name and client code, while other
                    // cases use the payer NIF and name, with "Ent" in place of "NIF" for the
                    // public sector. NaoIncluirObsRespNoDoc suppresses this text.
                    if (!ac.NaoIncluirObsRespNoDoc)
                    {
                        if (Angola)
                        {
                            Obs = "Nome: " + nomeResponsavel + ", Cliente: " + responsavel.Nif;
                            linhaObs = Obs;
                        }
                        else
                        {
                            Obs = "Responsável pelo Pagamento NIF: " + responsavel.Nif + ", " + nomeResponsavel;
                            if (SetorPublico)
                                Obs = "Responsável pelo Pagamento Ent: " + responsavel.Nif + ", " + nomeResponsavel;
                            linhaObs = Obs;
                        }
                    }

                    // Invoicing in the responsible's name copies their billing fields. It also
                    // replaces the observation with the student's name and the value labelled
                    // Processo, even when NaoIncluirObsRespNoDoc is set. Otherwise the student's
                    // data is copied.
                    if (!responsavel.FaturarEmNomeAluno)
                    {
                        _cliente.Nome = responsavel.NomeResponsavel;
                        _cliente.Nif = responsavel.Nif;
                        _cliente.CodPostal = responsavel.CodPostal;
                        _cliente.Localidade = responsavel.Localidade;
                        _cliente.Moeda = responsavel.Moeda;
                        _cliente.Morada = responsavel.Morada;
                        _cliente.Country = responsavel.Country;
                        _cliente.NIFFaturacao = responsavel.NIFfaturacao;
                        _cliente.CodEntidade = responsavel.CodEntidade;


                        Obs = "Nome: " + DadosClienteAluno.Nome + ", Processo: " + DadosClienteAluno.Nif;
                        linhaObs = Obs;
                    }
                    else
                    {
                        _cliente = CopiaDadosClienteAluno(DadosClienteAluno);
                    }
                    _cliente.IdResponsavel = responsavel.Id;
                    // For the NIFDorbezo access, observations are blanked for responsibles whose
                    // Parentesco is anything other than "Outro".
                    if (ac.Nif == NIFDorbezo && responsavel.Parentesco != "Outro")
                    {
                        Obs = "";
                        linhaObs = "";
                    }
                }

                // A stale product reference is corrected both on the in-memory line and in storage
                // before the line is converted.
                if (linAg.Referencia != artigo.Referencia)
                {
                    linAg.Referencia = artigo.Referencia;
                    agService.AtualizaReferenciaProdutoLinhasAgenda(linAg.Referencia, linAg.ID, "G.Lista.Ag.Agrupado");
                }

                // Looks for an existing document with the same grouping key. The first line of a
                // key creates it and fixes Obs, LinhaObs, Cliente and dates for all later lines of
                // that key.
                Documento docEmitir = lstDocs.Find(x => x.NifResponsavel == NifResponsavel &&
                x.Cliente.Nif == _cliente.Nif &&
                x.RefIdAgenda == IdAgenda &&
                x.TipoDocumento == TipoDocumentoUsar && x.Serie == SerieDoc);
                if (docEmitir == null)
                {
                    docEmitir = new()
                    {
                        AnoEconomico = Ano.ToString(),


                        RefIdAgenda = IdAgenda,
                        NifResponsavel = NifResponsavel,
                        RefIdResponsavel = idResponsavel,
                        Obs = Obs,
                        LinhaObs = linhaObs,

                        DataDoc = DataDocumento,
                        DataVencimento = DataVencimento,

                        LinhasDoc = new(),
                        TipoDocumento = TipoDocumentoUsar,
                        Serie = SerieDoc,

                    };
                    linAg.Iva = artigo.Iva;
                    linAg.Referencia = artigo.Referencia;
                    LinhasDocumento linhaDoc = linAg.ConvertLinhaDocumento(artigo.Referencia, false);
                    linhaDoc.Iva = artigo.Iva;
                    linhaDoc.TaxaIva = artigo.TaxaIva;

                    linhaDoc.RefLinhaAgenda = linAg;
                    linhaDoc.CodigoIva = artigo.MotivoIsencao;

                    docEmitir.Cliente = _cliente;
                    linhaDoc.Valor = Math.Abs(linhaDoc.Valor); // Da Valores Positivos, pois as Linhas onde são negativos são as descontos a senão é para anular na Linha
                    linhaDoc.PrecoUnitario = linAg.PrecoUnitario;
                    linhaDoc.QuantVariavel = linAg.QuantVariavel;
                    linhaDoc.Quantidade = linAg.Quantidade;

                    docEmitir.LinhasDoc.Add(linhaDoc);

                    docEmitir.TotalDocumento = docEmitir.LinhasDoc.Sum(x => x.Valor);
                    // For invoice types, a credit-note line lowers the amount to pay: ValorPagar
                    // is the total minus ValorNC, rounded to two places away from zero. Example:
                    // 120 − 20.005 = 99.995 gives 100.00.
                    if (linAg.NC && hs_TiposDocsFaturas.Contains(docEmitir.TipoDocumento))
                    {
                        docEmitir.NotaPagamento = true;
                        docEmitir.ValorPagar = Math.Round((decimal)docEmitir.TotalDocumento - (decimal)linAg.ValorNC, 2, MidpointRounding.AwayFromZero);
                    }
                    lstDocs.Add(docEmitir);
                }
                else
                {

                    linAg.Iva = artigo.Iva;
                    linAg.Referencia = artigo.Referencia;
                    LinhasDocumento linhaDoc = linAg.ConvertLinhaDocumento(artigo.Referencia, false);
                    linhaDoc.Iva = artigo.Iva;
                    linhaDoc.TaxaIva = artigo.TaxaIva;
                    linhaDoc.RefLinhaAgenda = linAg;
                    linhaDoc.CodigoIva = artigo.MotivoIsencao;
                    linhaDoc.Valor = Math.Abs(linhaDoc.Valor); // Da Valores Positivos, pois as Linhas onde são negativos são as descontos a senão é para anular na Linha
                    linhaDoc.PrecoUnitario = linAg.PrecoUnitario;
                    linhaDoc.QuantVariavel = linAg.QuantVariavel;
                    linhaDoc.Quantidade = linAg.Quantidade;
                    docEmitir.LinhasDoc.Add(linhaDoc);

                    // The total is recomputed over all lines after each addition, so it is always
                    // the sum of the absolute line values.
                    docEmitir.TotalDocumento = docEmitir.LinhasDoc.Sum(x => x.Valor);
                    // Like the first line, this branch applies only to invoice types, and it
                    // recomputes ValorPagar from every credit-note line in the document, not only
                    // the new one.
                    List<LinhasDocumento> docNC = docEmitir.LinhasDoc.FindAll(x => x.RefLinhaAgenda.NC);
                    if (docNC.Count > 0 && hs_TiposDocsFaturas.Contains(docEmitir.TipoDocumento))
                    {
                        docEmitir.NotaPagamento = true;
                        // Example: lines of 80 and 40 that are both flagged NC, with ValorNC of 10
                        // and 5, give TotalDocumento 120 and ValorPagar 105.
                        decimal sumNC = docNC.Sum(x => (decimal)x.RefLinhaAgenda.ValorNC);
                        docEmitir.ValorPagar = Math.Round((decimal)docEmitir.TotalDocumento - sumNC, 2, MidpointRounding.AwayFromZero);
                    }
                }

            }

            // Documents are returned in the order in which their first line appeared.
            return lstDocs;
        }
        #endregion


    }
}
