/*
 * Brings together the work around sales documents for the financial area: reading document
 * history, tallying email sends, building dedicated IBANs, finding student process numbers, MB Way
 * payments, guardian data and fine detection. Most methods get the school's financial-area access
 * data from AcessoAoServico and hand it to an external invoicing web service client. The results
 * are then merged with local tables read through the DBASE services or direct SQL. MB Way work
 * runs in a set order: MBwaySetPedido stores an accepted request locally, and only then can
 * CriaRecibosPedidoMBway match a paid request back to its document and issue a receipt through
 * CriaRecibo. The guardian methods only act when the school's NIF equals NIFRalvoVan.
 */
using Faturacao;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Familias;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
using Faturacao.Helpers;
using Faturacao.Logs;
using Faturacao.Logs.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;

namespace Faturacao.Services
{
    public partial class FaturacaoService
    {
        /// <summary>
        /// Devolve um novo dicionario, com a associação IdDoc (Primeira Chave) a dados do doc.
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <param name="Filtro"></param>
        /// <returns></returns>
        public Dictionary<string, Faturacao.ExternalServices.Domain.DocumentosHistorico> GetDicIdDocDocumentosHistorico(string CnnIdent, DadosFiltro Filtro)
        {
            // Keyed by Iddoc. When the web service returns the same Iddoc more than once, only the
            // first entry is kept, because of the ContainsKey check in the loop.
            var dic = new Dictionary<string, ExternalServices.Domain.DocumentosHistorico>();


            //a)  Lista de todos os documentos de venda de uma escola.
            Faturacao.API.V1.AcessoAoServico aas = new Faturacao.API.V1.AcessoAoServico(CnnIdent);
            // The financial-area connection details returned here configure the web service client
            // on the next line.
            AcessoServico dados = aas.Get((int)AcessoServico.TiposLigacao.AreaFinanceira);
            var ws = new Faturacao.ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2(dados);
            string what = "";
            // The ref string is passed in empty and its value after the call is not read here.
            var lstFatura_API = ws.GetDocumentosHistorico(ref what, Filtro);
            foreach (var df in lstFatura_API)
                if (!dic.ContainsKey(df.Iddoc)) dic.Add(df.Iddoc, df);


            return dic;
        }

        /// <summary>
        /// Dados de envio de email
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DetalhesEnvioDocEmail> GetDicIdDocDetalhesEnvioEmail()
        {
            //c) Lista de informação referente ao envio dos documentos de venda.
            LogsService srv = new LogsService();
            // Reads every email log there is, not a filtered subset, and passes them to the
            // overload that does the tally.
            var lstALL = srv.ReadAllEnvioDeEmail();
            return GetDicIdDocDetalhesEnvioEmail(lstALL.ToList());

        }

        /// <summary>
        /// Dados de envio de email
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DetalhesEnvioDocEmail> GetDicIdDocDetalhesEnvioEmail(List<EnvioDeEmail> lst)
        {
            // For each IDDoc, counts how many logs mention it and collects their error texts.
            // Example: document A appears in two logs, one with Erro "X" and one without; the
            // result is NumEnvios 2 and Erros ["X"].
            var dicLogEnvio_EnvioDocEmail = new Dictionary<string, DetalhesEnvioDocEmail>();
            DetalhesEnvioDocEmail detalhesEmail, _detalhesEmail;
            foreach (var l in lst)
            {
                // Logs without a document list are skipped, and so are documents with an empty
                // IDDoc, so an empty string never becomes a key.
                if (l.Documentos == null)
                    continue;
                foreach (var d in l.Documentos)
                {
                    if (String.IsNullOrEmpty(d.IDDoc))
                        continue;
                    if (!dicLogEnvio_EnvioDocEmail.ContainsKey(d.IDDoc))
                    {
                        // The first sighting of a document starts its count at 1 with an empty
                        // error list; an error from this same log is added straight away.
                        detalhesEmail = new DetalhesEnvioDocEmail(d.IDDoc, 1, new List<string>());
                        if (!String.IsNullOrEmpty(l.Erro)) 
                            detalhesEmail.Erros.Add(l.Erro);
                        dicLogEnvio_EnvioDocEmail.Add(d.IDDoc, detalhesEmail);
                        continue;
                    }

                    // Each later sighting adds one to the count. Errors are appended in log order
                    // and repeated texts are kept.
                    _detalhesEmail = dicLogEnvio_EnvioDocEmail[d.IDDoc];
                    _detalhesEmail.NumEnvios += 1;
                    if (!String.IsNullOrEmpty(l.Erro))
                        _detalhesEmail.Erros.Add(l.Erro);
                }
            }
            return dicLogEnvio_EnvioDocEmail;
        }

        /// <summary>
        /// Entre os logs de email indicados, tem de ser lidos apenas os enviados com sucesso.
        /// Devolve todos os idDoc de documentos onde não existem erros num email respetivo; 
        /// Devolve todos os idDoc de documentos onde existe um email enviado com sucesso. 
        /// </summary>
        /// <param name="lst"></param>
        /// <returns></returns>
        public HashSet<string> GetIdDocEnviadosComSucessoEmail(List<EnvioDeEmail> lst)
        {
            // A document is included when at least one of its logs has no error and has Estado
            // "Enviado". A document with one failed log and one successful log is therefore
            // included.
            var res = new HashSet<string>();
            foreach (var l in lst)
            {
                if (l.Documentos == null)
                    continue;
                foreach (var d in l.Documentos)
                {
                    if (String.IsNullOrEmpty(d.IDDoc))
                        continue;

                    if (!String.IsNullOrEmpty(l.Erro))
                        continue;

                    // The comparison is exact and case-sensitive, so any other state text,
                    // including a different casing, is left out.
                    if (l.Estado != "Enviado")
                        continue;

                    res.Add(d.IDDoc);
                }
            }
            return res;
        }

        /// <summary>
        /// As the form below, for a document that comes with no school year, class or payment-note mark (a document
        /// recovered for an agenda).
        /// </summary>
        public void GravaDocumentoVendaNaAgenda(Faturacao.ExternalServices.Domain.DocumentosHistorico Doc, int IdAgenda, AcessoServico DadosAcesso, string CnnIdent, string Utilizador, int IdAluno)
        {
            // Passes empty strings for school year and class, and false for the payment-note flag.
            GravaDocumentoVendaNaAgenda(Doc, IdAgenda, DadosAcesso, CnnIdent, Utilizador, IdAluno, "", "", false);
        }

        /// <summary>
        /// Caso nao exista o doc de Venda, insere. 
        /// Caso Exista apenas incorpora os documentos de liquidação na tabela de sincronização.
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <param name="doc"></param>
        /// <param name="DadosAcesso"></param>
        /// <param name="Utilizador"></param>
        /// <param name="IdAluno"></param>
        public void GravaDocumentoVendaNaAgenda(Faturacao.ExternalServices.Domain.DocumentosHistorico Doc, int IdAgenda, AcessoServico DadosAcesso, string CnnIdent, string Utilizador, int IdAluno, string AnoEscolar, string Turma, bool NotaPagamento)
        {
            //Grava se ainda não existir
            var srv = new Faturacao.DBASE.Services.Documentos.DocumentosVendaService();
            // The check by Iddoc stops a second insert. A document that already exists is not
            // updated with the web service's newer values.
            var ExisteDoc = srv.ExisteDoc(Doc.Iddoc);
            // Only a new document is inserted. IdAgenda, AnoEscolar, Turma and NotaPagamento come
            // from the caller, and every other field comes from the web service record, with
            // TipoDoc passed twice and an empty string after CAE.
            if (!ExisteDoc)
            {
                //grava documento
                var docEntity = new Faturacao.DBASE.Models.Documentos.DocumentoDeVenda(0, Doc.Iddoc, Doc.Entidade, Doc.NomeEnt, Doc.NIF, Doc.TipoDoc, Doc.TipoDoc, Doc.Serie, Doc.NumDoc, Doc.DataDoc, Doc.DataVenc, Doc.ValorTotal, Doc.Anulado, Doc.CAE, "", Doc.ModoPag, Doc.CondPag, Doc.DataIntroducao, Doc.DataUltimaActualizacao, IdAgenda, AnoEscolar, Turma, NotaPagamento);

                
                // The header is built with ID 0, and the entity returned by SaveDocumento replaces
                // it.
                docEntity = srv.SaveDocumento(docEntity, Utilizador);

            }

            //Sempre que Existe um novo movimento no documento Origem levanta o documento de Liquidação, caso ele exista grava o documento de Liquidação e respectivas linhas de Liquidação.
            //Busca os documentos de liquidação que têm origem no documento de venda em questão e grava os que ainda não foram gravados.
            var ws = new Faturacao.ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV3(DadosAcesso);
            // The liquidation lookup runs whether or not the sale was just inserted, so receipts
            // issued later against a stored document are still picked up.
            var srvDocLiquid = new DocumentosLiquidacaoService();
            string what = "";
            // Asks the V3 service for every liquidation whose origin is this single document.
            var lstLiquid = ws.GetLiquidacoesDocumento(ref what, new List<string> { Doc.Iddoc });
            foreach (var r in lstLiquid)
            {
                // A receipt already stored under its IdRecibo is skipped along with all its lines,
                // so lines are only saved in the pass where their receipt first appears.
                if (srvDocLiquid.ExisteDoc(r.Recibo.IdRecibo)) continue;

                //Grava apenas os documentos novos
                var _liquidacao = r.Recibo;
                var _linhasLiquid = r.LinhaRecibo;
                var _docLiquidEnt = new Faturacao.DBASE.Models.Documentos.DocumentoDeLiquidacao(0, _liquidacao.IdRecibo, _liquidacao.NomeCli, _liquidacao.Entidade, _liquidacao.NIF, _liquidacao.DataDoc, _liquidacao.TipoDoc, _liquidacao.TipoDoc, _liquidacao.Serie, _liquidacao.NumDoc, _liquidacao.Valor, _liquidacao.ModoPag, _liquidacao.Obs, _liquidacao.DataIntro, _liquidacao.DataAtualizacao, IdAgenda);

                // The header must be saved before its lines, because each line stores the returned
                // entity's ID as its local parent key.
                _docLiquidEnt = srvDocLiquid.SaveDocumento(_docLiquidEnt, Utilizador);

                foreach (var _sLinhaLiquid in _linhasLiquid)
                {
                    // Each line keeps both the external IdRecibo and the local parent ID, plus the
                    // origin document's type, series, number and IdDoc.
                    var _linha = new Faturacao.DBASE.Models.Documentos.LinhaDocumentoDeLiquidacao(0, _sLinhaLiquid.IdLinha, _sLinhaLiquid.IdRecibo, _docLiquidEnt.ID, _sLinhaLiquid.ValorRecebido, _sLinhaLiquid.ValorPendente, _sLinhaLiquid.TipoDocOrig, _sLinhaLiquid.SerieOrig, _sLinhaLiquid.NumDocOrig, _sLinhaLiquid.IdDoc);
                    srvDocLiquid.SaveLinhaDocumento(_linha, Utilizador);
                }
            }
        }



        /// <summary>
        /// Dicionario com Primeira chave o Id interno
        /// </summary>
        /// <param name="Dados"></param>
        /// <param name="LstIdsDocs"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDicIdDocumento_IBANDedicado(AcessoServico Dados, List<string> LstIdsDocs)
        {
            var dic = new Dictionary<string, string>();

            // Returning early on an empty list avoids building an empty IN clause.
            if (LstIdsDocs.Count == 0)
                return dic;

            // The school's dedicated IBAN base is combined below with each student's process
            // number.
            var CpDedicado = Dados.IBANdedicado;
            // Joins the sale to its agenda and the agenda to its student. Only documents tied to
            // an agenda whose student exists come back.
            var SQL = "SELECT Doc.ExternalIDdoc,Aluno.NumeroProcesso,Doc.NIFEntidade FROM FATURACAO_DocumentoDeVenda Doc " +
                "JOIN FATURACAO_Agenda Ag ON Ag.ID=Doc.IdAgenda\r\n" +
                "JOIN I_IdentAluno Aluno ON Aluno.PK_IdentAluno=Ag.IdAluno\r\n" +
                "WHERE Doc.ExternalIDdoc IN " + Utils.BuildIn(LstIdsDocs);
            // No parameters are bound; the IN list is built into the SQL text by Utils.BuildIn.
            var tb = InovarMais.Core.SQL.Q(BdItem.AlunosApp, SQL, InovarMais.Core.SQL.EmptyParam);
            foreach (System.Data.DataRow r in tb.Rows)
            {
                var _idDoc = r.Try("ExternalIDdoc", "");
                // The default 0 goes into the IBAN calculation like any other number. Results that
                // fail IBAN_Dedicado_Valido are dropped by the check below.
                var _numProc = r.Try("NumeroProcesso", 0);
                var _numIF = r.Try("NIFEntidade", "");
                var IBAN_dedicado = Utils.CalculaIBAN_Dedicado(CpDedicado, _numProc.ToString());

                if (Utils.IBAN_Dedicado_Valido(IBAN_dedicado) == false)
                    continue;

                // When one document ID comes back in several rows, the first valid IBAN is kept.
                if (!dic.ContainsKey(_idDoc))
                    dic.Add(_idDoc, IBAN_dedicado);
            }
            return dic;
        }


        /// <summary>
        /// Finds the process number of the student whose fiscal number matches. When no NIF is
        /// given, the sale document stored locally supplies it, and a missing document gives "".
        /// </summary>
        public string GetNumeroProcessoAlunoVendas(string idDoc, string nif)
        {
            if (String.IsNullOrWhiteSpace(nif))
            {
                var srv = new DocumentosVendaService();
                var doc = srv.GetDocumento(idDoc);

                if (doc == null)
                    return "";

                nif = doc.NIFEntidade;
            }


            // A NIF of "0" or one that is not numeric returns "" without querying the database.
            if (nif == "0" || !Utils.IsNumeric(nif))
                return "";

            var SQL = "SELECT NumeroProcesso FROM I_IdentAluno WHERE NFiscal = @nif ";

            // The query has no ORDER BY, so when several students share a NIF the first row the
            // database returns is used.
            var tb = InovarMais.Core.SQL.Q(BdItem.AlunosApp, SQL, InovarMais.Core.SQL.Parameter("nif", nif.EscapeToSql()));
            if (tb.Rows.Count == 0)
                return "";

            // Try is given "" as the fallback value for the column.
            return tb.Rows[0].Try("NumeroProcesso", "");
        }
        /// <summary>
        /// Same lookup as GetNumeroProcessoAlunoVendas, except that the fallback NIF comes from the
        /// NIF field of the locally stored liquidation document.
        /// </summary>
        public string GetNumeroProcessoAlunoRecibos(string idDoc, string nif)
        {
            if (String.IsNullOrWhiteSpace(nif))
            {
                var srv = new DocumentosLiquidacaoService();
                var doc = srv.GetDocumento(idDoc);

                if (doc == null)
                    return "";

                nif = doc.NIF;
            }


            if (nif == "0" || !Utils.IsNumeric(nif))
                return "";

            var SQL = "SELECT NumeroProcesso FROM I_IdentAluno WHERE NFiscal = @nif ";

            var tb = InovarMais.Core.SQL.Q(BdItem.AlunosApp, SQL, InovarMais.Core.SQL.Parameter("nif", nif.EscapeToSql()));
            if (tb.Rows.Count == 0)
                return "";

            return tb.Rows[0].Try("NumeroProcesso", "");
        }
        /// <summary>
        /// Same lookup again, with the fallback NIF taken from the locally stored pending
        /// current-account document.
        /// </summary>
        public string GetNumeroProcessoAlunoDocsCC(string idDoc, string nif)
        {
            if (String.IsNullOrWhiteSpace(nif))
            {
                var srv = new DocumentosPendentesCCService();
                var doc = srv.GetDocumento(idDoc);

                if (doc == null)
                    return "";

                nif = doc.NIFEntidade;
            }


            if (nif == "0" || !Utils.IsNumeric(nif))
                return "";

            var SQL = "SELECT NumeroProcesso FROM I_IdentAluno WHERE NFiscal = @nif ";

            var tb = InovarMais.Core.SQL.Q(BdItem.AlunosApp, SQL, InovarMais.Core.SQL.Parameter("nif", nif.EscapeToSql()));
            if (tb.Rows.Count == 0)
                return "";

            return tb.Rows[0].Try("NumeroProcesso", "");
        }

        /// <summary>
        /// Looks up by the student's primary key and returns "" when there is no such student.
        /// </summary>
        public string GetNumeroProcessoAluno(int idAluno)
        {
            var SQL = "SELECT NumeroProcesso FROM I_IdentAluno WHERE PK_IdentAluno = @idAluno ";

            var tb = InovarMais.Core.SQL.Q(BdItem.AlunosApp, SQL, InovarMais.Core.SQL.Parameter("idAluno", idAluno));
            if (tb.Rows.Count == 0)
                return "";

            return tb.Rows[0].Try("NumeroProcesso", "");
        }


        /// <summary>
        /// Success is false only when access data is missing or incomplete. Otherwise Success is
        /// true and Dados carries the MBWayAtivo flag, which may itself be false.
        /// </summary>
        public APIResponse<bool> MBwayAtivo(string cnnIdent)
        {
            var AS = new AcessoAoServico(cnnIdent);
            var ac = AS.Get((int)AcessoServico.TiposLigacao.AreaFinanceira);
            if (ac==null || !Utils.TemDadosAcesso(ac))
            {
                return new APIResponse<bool>() { Success=false, Message= "Sem dados de acesso" };
            }
         
            return new APIResponse<bool>() { Success=true, Message= "Sucesso", Dados=ac.MBWayAtivo};
        }
        /// <summary>
        /// Requests an MB Way payment for one document. It stops before any web call when access
        /// data is missing or MB Way is switched off.
        /// </summary>
        public APIResponse<MBWayRespPedido> MBwaySetPedido(string cnnIdent, string telemovel, string idDocumento, string tipoDocumento, string serie, int numero, double valor, string utilizador)
        {
            var AS = new AcessoAoServico(cnnIdent);
            var ac = AS.Get((int)AcessoServico.TiposLigacao.AreaFinanceira);
            if (ac == null || !Utils.TemDadosAcesso(ac))
            {
                return new APIResponse<MBWayRespPedido>() { Success = false, Message = "Sem dados de acesso" };
            }
            else if (ac.MBWayAtivo==false)
            {
                return new APIResponse<MBWayRespPedido>() { Success = false, Message = "O serviço de MB Way não está ativo" };
            }

            var ws = new ExternalServices.WebServiceFaturacao.WsMBwayService();
            // The request reference is derived from the document's type, series and number.
            var referencia = ExternalServices.WebServiceFaturacao.WsMBwayService.GetReferenciaMBWay(tipoDocumento, serie, numero);
            var r = ws.SetPedido(ac.MBwayKey, telemovel, referencia, valor);
            bool good = false;
            // The only state treated as accepted is "000". Only then is the request saved locally,
            // linking IdPedido to the document so that CriaRecibosPedidoMBway can later find it.
            if(r!=null && r.Estado=="000")
            {
                good = true;
                //Criar referencia
                var srv = new MBWayPedidosService();
                var mb = new MBWayPedidos(idDocumento, r.IdPedido, tipoDocumento,serie, numero, valor, referencia, telemovel);
                srv.SavePedido(mb, utilizador);
            }
            // The service's MsgDescricao is returned even on failure, and Dados is the raw
            // response, which may be null.
            return new APIResponse<MBWayRespPedido>() { Success = good, Message = r != null ? r.MsgDescricao : "", Dados = r };
        }
        public APIResponse<List<MBWayRespEstado.PedidoRecibo>> CriaRecibosPedidoMBway(string cnnIdent, List<string> idsPedidos, string utilizador)
        {
            // States are fetched first. GetEstadosPedidoMBway reads its own copy of the access
            // data.
            var rMBway = GetEstadosPedidoMBway(cnnIdent, idsPedidos);
            var r = new APIResponse<List<MBWayRespEstado.PedidoRecibo>>();

            var AS = new AcessoAoServico(cnnIdent);
            var ac = AS.Get((int)AcessoServico.TiposLigacao.AreaFinanceira);
            // A failed state lookup leaves Dados null; its message and status code are passed on
            // and no receipts are attempted.
            if (rMBway.Dados==null)
            {
                r.SetValores(null,false, rMBway.Message, "", rMBway.StatusCode);
                return r;
            }

            r.Dados = new List<MBWayRespEstado.PedidoRecibo>();
            var srv = new MBWayPedidosService();
            // The local requests are looked up by IdPedido, the key used for the ContainsKey test
            // below.
            var lstPedidosDB = srv.GetPedidos(idsPedidos);
            foreach (var rp in rMBway.Dados)
            {
                // Each returned state adds exactly one entry to the result. States other than
                // "PAGO", compared exactly, carry the service's description and no receipt.
                if (rp.Estado!="PAGO")
                {
                    r.Dados.Add(new MBWayRespEstado.PedidoRecibo(rp, null, rp.MsgDescricao));
                    continue;
                }
                else if (!lstPedidosDB.ContainsKey(rp.IdPedido))
                {
                    var msg = "Não foi possivel processar o recibo para o pedido id="+ rp.IdPedido;
                    r.Dados.Add(new MBWayRespEstado.PedidoRecibo(rp, null, msg));
                    continue;
                }

                var ped = lstPedidosDB[rp.IdPedido];//Encontrou na Tabela do SIGE
                var docRef = new ExternalServices.Domain.Documento();
                docRef.IDdoc = ped.IDdoc;
                docRef.TipoDocumento = ped.TipoDoc;
                docRef.Serie = ped.Serie;
                docRef.Numero = ped.NumDoc;
                // Only the identifying fields are copied from the stored request. Today's date
                // becomes the date passed to the receipt call.
                docRef.DataDoc = DateTime.Today;//Só o ID
                
                // Each paid request gets its own receipt call. A failure there leaves a null
                // receipt and CriaRecibo's message in the entry, and the loop goes on.
                var rr = CriaRecibo(ac, utilizador, docRef);
                r.Dados.Add(new MBWayRespEstado.PedidoRecibo(rp, rr.Dados, rr.Message));
                
            }

            return r;

        }
        public APIResponse<List<MBWayRespEstado.Pedido>> GetEstadosPedidoMBway(string cnnIdent, List<string> idsPedidos)
        {
            var r = new APIResponse<List<MBWayRespEstado.Pedido>>();

            var AS = new AcessoAoServico(cnnIdent);
            var ac = AS.Get((int)AcessoServico.TiposLigacao.AreaFinanceira);
            var ws = new ExternalServices.WebServiceFaturacao.WsMBwayService();
            // Sends every requested id in one call with the school's MB Way key.
            var estados = ws.GetEstadoPedidos(ac.MBwayKey, idsPedidos);
            // A null reply gives BadRequest with no data.
            if (estados==null)
            {
                r.SetValores(null, false, "Não foi possivel obter dados", "", HttpStatusCode.BadRequest);
                return r;
            }
            r.Dados = new List<MBWayRespEstado.Pedido>();

            // Copies each returned state into a new list.
            foreach (var e in estados.EstadoPedidos)
            {
                r.Dados.Add(e);
            }

            return r;
        }
        private APIResponse<Faturacao.ExternalServices.Domain.Documento> CriaRecibo(AcessoServico ac, string utilizador, Faturacao.ExternalServices.Domain.Documento doc)
        {
            var r = new APIResponse<Faturacao.ExternalServices.Domain.Documento>();

            var ws = new ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2(ac);
            string what = "";
            // Uses the first active receipt type in the access data. Without one, the method
            // returns with Success left false.
            var tipoDoc = ac.TipoDocs.FirstOrDefault(x => x.TipoIdent == TipoDoc.Recibo && x.Ativo);
            if (tipoDoc == null)
            {
                r.Message = "tipo de documento de recibo inválido ou inexistente";
                return r;
            }
            // The default series for that receipt type; an empty result stops the method before
            // the web call.
            var serie = GetSeriePorDefeito(ac, tipoDoc.CodTipoDoc);
            if(string.IsNullOrEmpty(serie))
            {
                r.Message = "Série inválida";
                return r;
            }

            // "MBWAY" is passed as the payment mode and the series is passed twice. The out string
            // is not checked.
            var res = ws.CriaRecibo(new List<Faturacao.ExternalServices.Domain.Documento> { doc }, "MBWAY", serie, tipoDoc.CodTipoDoc, out what, "", doc.DataDoc, utilizador, serie, "");
            // Success depends only on the result being non-null; on success Message is left unset.
            if (res != null)
                r.Success = true;
            r.Dados = res;
            return r;
        }

        /// <summary>
        /// Runs on the connection given by the caller rather than BdItem.AlunosApp, and returns
        /// null when the student is not found.
        /// </summary>
        public Tuple<string,string> GetNumeroProcessoNifAluno(string cnnIdent, int idAluno)
        {
            var SQL = "SELECT NumeroProcesso, NFiscal FROM I_IdentAluno WHERE PK_IdentAluno = @idAluno ";

            var tb = InovarMais.Core.SQL.Q(cnnIdent, SQL, InovarMais.Core.SQL.Parameter("idAluno", idAluno));
            if (tb.Rows.Count == 0)
                return null;
            var r = tb.Rows[0];
            var nProc = r.Try("NumeroProcesso", "");
            var nif = r.Try("NFiscal", "");
            return Tuple.Create(nProc, nif);
        }






        /// <summary>
        /// Returns false when the student id is 0, access data is missing or incomplete, the NIF
        /// does not match, or any exception is thrown. It returns true once the guardian email work
        /// has run.
        /// </summary>
        public bool GravaEmailResponsaveis(int idAluno, string utilizadorLOG, int userID)
        {
            try
            {
                if (idAluno == 0)
                    return false;

                var cnnIdent = InovarMais.Core.SQL.GetConnectionString(BdItem.AlunosApp);
                var AS = new AcessoAoServico(cnnIdent);
                var ac = AS.Get((int)AcessoServico.TiposLigacao.AreaFinanceira);
                if (ac == null)
                    return false;
                if (!Utils.TemDadosAcesso(ac))
                    return false;          
                // The work is done only when the school's NIF equals NIFRalvoVan.
                if (ac.Nif != NIFRalvoVan)
                    return false;

                var rr = new ResponsaveisFinanceiros(cnnIdent);
                rr.GravaEmailResponsaveis(idAluno, utilizadorLOG, userID);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Uses the same gates as GravaEmailResponsaveis and adds a check on the user's profile
        /// before the guardian changes are examined.
        /// </summary>
        public bool VeAlteracoesResponsaveisFinanc(int idAluno, string utilizadorLOG, int userID, string cnnUtilizadores)
        {
            try
            {
                if (idAluno == 0)
                    return false;

                var cnnIdent = InovarMais.Core.SQL.GetConnectionString(BdItem.AlunosApp);
                var AS = new AcessoAoServico(cnnIdent);
                var ac = AS.Get((int)AcessoServico.TiposLigacao.AreaFinanceira);
                if (ac == null)
                    return false;
                if (!Utils.TemDadosAcesso(ac))
                    return false;
                if (ac.Nif != NIFRalvoVan)
                    return false;


                // Counts only a user linked to the 'Área Financeira' profile of the InovarAlunos
                // application.
                var SQL = @"SELECT TOP 1 PerfilDaAplicacao.Nome
                From Aplicacao INNER JOIN PerfilDaAplicacao ON Aplicacao.PK_Aplicacao = PerfilDaAplicacao.FK_Aplicacao
                INNER JOIN UtilizadorNoPerfil ON UtilizadorNoPerfil.FK_PerfilDaAplicacao=PerfilDaAplicacao.PK_PerfilDaAplicacao
                WHERE ({ fn UCASE(Aplicacao.Nome) } = 'InovarAlunos' AND UtilizadorNoPerfil.FK_Utilizador=@idUt AND PerfilDaAplicacao.Nome= 'Área Financeira')";

                // This query runs against the users connection passed in, not the students
                // database.
                var tab = InovarMais.Core.SQL.Q(cnnUtilizadores, SQL, InovarMais.Core.SQL.Parameter("idUt", userID));

                // A user without that profile gets false, and no changes are checked.
                if (tab.Rows.Count == 0)
                    return false;


                var rr = new ResponsaveisFinanceiros(cnnIdent);
                rr.VerificaAlteracaoResponsaveis(idAluno, utilizadorLOG, userID, cnnUtilizadores);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stores an internal message row. The sender is fixed, the send and audit dates come from
        /// GETDATE(), the reception date is NULL, importance is 0, and attachments and extra data
        /// are empty strings.
        /// </summary>
        public void RegistaMensagemNotificacao(string destinatario, string assunto, string mensagem, string utilizador)
        {
            var cnnIdent = InovarMais.Core.SQL.GetConnectionString(BdItem.AlunosApp);
            var SQL = @"INSERT INTO dbo.D_Mensagens
            (Remetente,Destinatario,DataEnvio,DataRecepcao,Importancia
            ,Assunto,Mensagem,Anexos,Apagado,ApagadoDestinatario
            ,CreatedOn,CreatedBy,ModifiedOn,ModifiedBy
            ,Extra,IdAgrupador)
            VALUES
            (@Remetente,@Destinatario,GETDATE(),NULL,0
            ,@Assunto,@Mensagem,'',0,0
            ,GETDATE(),@UtLog,GETDATE(),@UtLog
            ,'',NULL)";

            // Remetente is passed as the lone first parameter and the other four go in the array.
            InovarMais.Core.SQL.X(cnnIdent, SQL,
                InovarMais.Core.SQL.Parameter("Remetente", "Programa InovarAlunos"),
                new SqlParameter[] { InovarMais.Core.SQL.Parameter("Destinatario", destinatario),
                InovarMais.Core.SQL.Parameter("Assunto", assunto),
                InovarMais.Core.SQL.Parameter("Mensagem", mensagem),
                InovarMais.Core.SQL.Parameter("UtLog", utilizador)
                }
                );
        }

        /// <summary>
        /// Dado uma lista de documentos, determinar o conjunto que corresponde a documentos de multa.
        /// </summary>
        /// <param name="acesso"></param>
        /// <param name="lstIdsDoc"></param>
        /// <returns></returns>
        public HashSet<string> GetIdsDocumentosMultas(AcessoServico acesso, List<string> lstIdsDoc)
        {
            // Returns the subset of the given IDs that are fine documents. An empty input returns
            // an empty set with no lookups.
            var lstIdDocMultas = new HashSet<string>();
            if (lstIdsDoc.Count==0)
                return lstIdDocMultas;

            //Vai buscar tudo o que está na tabela de multas, faturados ou não
            var srvFaturados = new DocumentosVendaService();
            // The first pass uses the local fines table, and the dictionary's keys join the
            // result.
            var dicTemp = srvFaturados.GetDictIdMulta_IdDocOrigem(lstIdsDoc);
            if(dicTemp.Count>0)
                lstIdDocMultas.UnionWith(dicTemp.Keys);

            //Aqueles que não foram encontrados lê os dados do webservice e obtém as linhas dos documentos.
            //Caso as lilhas contenham apenas uma linha de multa coloca o o documento na lista também.
            var lstIdDocsRestantes = lstIdsDoc.FindAll(x => !lstIdDocMultas.Contains(x));
            if(lstIdDocsRestantes.Count==0)
                return lstIdDocMultas;

            // The web service line lookup is only reached when some IDs remain unmatched.
            var dcIdDocLinhas = GetDcIdDocLinhasDocumento(acesso, lstIdDocsRestantes);
            foreach (var idDoc in dcIdDocLinhas.Keys)
            {
                var lstLinhas = dcIdDocLinhas[idDoc];
                // A document is marked when any of its lines has CODPRODUTO_MULTAS as its
                // reference, whatever its other lines are.
                if (lstLinhas.Exists(x => x.Referencia == CODPRODUTO_MULTAS))
                    lstIdDocMultas.Add(idDoc);
            }

            return lstIdDocMultas;
        }


        /// <summary>
        /// Key ReferenciaProduto
        /// </summary>
        /// <param name="ac"></param>
        /// <returns></returns>
        public Dictionary<string, Familias> GetDictReferenciaProdutoFamilia(AcessoServico ac)
        {
            // Maps each product reference to the full family record of that product.
            var dic = new Dictionary<string, Familias>();

            var what = "";
            //Lista de Produtos
            var wsProd = new WsFaturacaoProdutos(ac);
            List<ArtigoExterno> lstProdutos = wsProd.GetLstProdutos(out what);
            // With no products, the result is empty and the family service is never called.
            if (lstProdutos.Count == 0)
                return dic;

            //Lista de Familias
            var wsFam = new WsFamiliasService(ac);
            List<Familias> lstFam = wsFam.GetFamilias(out what);
            var dicFamilias = new Dictionary<string, Familias>();
            // Indexer assignment means a repeated family code keeps the last record returned.
            foreach (var f in lstFam)
                dicFamilias[f.Familia] = f;

            //Dicionario de Familias associadas a cada referencia de produto
            foreach (var p in lstProdutos)
            {
                // Products whose family is not in the list are left out. A repeated product
                // reference keeps the family of its last occurrence.
                if (!dicFamilias.ContainsKey(p.Familia))
                    continue;

                dic[p.Referencia] = dicFamilias[p.Familia];
            }

            return dic;
        }
    }
}
