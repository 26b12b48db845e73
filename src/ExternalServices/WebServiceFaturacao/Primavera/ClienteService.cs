/*
 * Talks to the customer endpoints of a remote billing web service over REST with RestSharp. HTTP
 * basic authentication is built from the injected AcessoServico. Each call with an out Msg first
 * checks the access data, then builds a fresh RestClient and request. It reports through Msg: the
 * HTTP status description on a non-OK reply, a fixed error text when no body was deserialized, and
 * otherwise the service's own message. Saves of customers linked to a student keep a local
 * student-to-customer-code table in step with the codes the service returns, through the DBASE
 * ClienteService. Pending-document queries flag documents named in the local uncollectable list,
 * and the dated query also fills missing document ids from the document history service.
 */
using Faturacao.DBASE.Services.Cliente;
using Faturacao.ExternalServices.WebServiceFaturacao.Clientes;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using RestSharp;
using RestSharp.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RestSharp.Authenticators;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.DBASE.Models.Cliente;
using ServiceStack.Common;
using Faturacao.DBASE.Services;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    /// <summary>
    /// Implements IClientes against the api/Primavera/Clientes routes; the only state is the access
    /// data, so calls do not depend on each other or on call order.
    /// </summary>
    public class ClienteService : IClientes
    {
        /// <summary>
        /// Read on every call: WsUrl is the base address, Nif and Secret are the basic-auth user
        /// and password, and UsarProcessoCodCliente turns student process numbers into customer
        /// codes when saving.
        /// </summary>
        AcessoServico DadosAcesso;

        /// <summary>
        /// Nothing is validated here; the access data is only checked per call through
        /// Utils.TemDadosAcesso.
        /// </summary>
        public ClienteService(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

        /// <summary>
        /// Devolve a lista de Clientes através de uma lista de ids
        /// </summary>
        /// <param name="Lids">Lista de ids</param>
        /// <param name="Msg">Mensagem de retorno</param>
        /// <returns></returns>
        public List<DadosCliente> GetClientesListaIds(List<string> Lids, out string Msg)
        {
            // Rejected access data returns null without any network call, with a fixed text in
            // Msg; callers must tell this null apart from the empty list returned when the service
            // sends no data.
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            // A new RestClient per call, so no authenticator or client state is shared between
            // methods.
            RestClient Cliente = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Clientes/Get/Lista", Method.POST);

            Cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;
            // The ids travel as a JSON array in the POST body, not in the URL.
            request.AddBody(Lids);


            // Deserializes into the ServerRequest envelope: Dados carries the payload, Message and
            // Success the service's own outcome.
            var Resultado = Cliente.Execute<ServerRequest<List<DadosCliente>>>(request);

            // Error rule shared by the calls here: any status other than OK returns null with the
            // status description in Msg; in RestSharp a request that got no response has status 0
            // and also ends here.
            if (Resultado.StatusCode != HttpStatusCode.OK)
            {
                Msg = Resultado.StatusDescription;

                return null;
            }

            // Status was OK but nothing was deserialized, for example an empty or unreadable body.
            if (Resultado.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            // From here Msg holds the service's message even on success, so a non-empty Msg alone
            // does not mean failure.
            Msg = Resultado.Data.Message;

            // "VD" is the walk-in customer. It is added at position 0 when the service did not
            // return it, so the list always starts with it in that case. It is not added when
            // Dados is null.
            if (Resultado.Data.Dados == null)
                return new List<DadosCliente>();

            // The check is an exact, case-sensitive match on the code; the inserted entry exists
            // only in the returned list and is never saved to the service.
            if (!Resultado.Data.Dados.Exists(x => x.CodEntidade == "VD"))
            {
                DadosCliente Indiferenciado = new DadosCliente();
                Indiferenciado.CodEntidade = "VD";
                Indiferenciado.Nome = "Cliente Indiferenciado";
                Indiferenciado.ConsumidorFinal = true;

                Resultado.Data.Dados.Insert(0, Indiferenciado);
            }

            return Resultado.Data.Dados;

        }

        /// <summary>
        /// Devolve os dados de um Cliente por codigo
        /// </summary>
        /// <param name="Cod">String com Código</param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public DadosCliente GetCliente(string Cod, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            RestClient Cliente = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Clientes/" + Cod, Method.GET);

            Cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var Resultado = Cliente.Execute<ServerRequest<DadosCliente>>(request);

            if (Resultado.StatusCode != HttpStatusCode.OK)
            {
                Msg = Resultado.StatusDescription;

                return null;
            }

            if (Resultado.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = Resultado.Data.Message;
            // Only the walk-in code gets ConsumidorFinal forced to true; other customers keep the
            // flag the service sent. A null Dados is returned as null with the service message in
            // Msg, so Msg is what separates not found from failure.
            if (Resultado.Data.Dados != null && Resultado.Data.Dados.CodEntidade == "VD")
                Resultado.Data.Dados.ConsumidorFinal = true;

            return Resultado.Data.Dados;

        }

        /// <summary>
        /// Devolve os dados de um Cliente por Nif
        /// </summary>
        /// <param name="Nif">String com Nif</param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public DadosCliente GetClienteNif(string Nif, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            RestClient Cliente = new RestClient(DadosAcesso.WsUrl);

            // Looks the customer up by taxpayer number through the cf route instead of by customer
            // code.
            RestRequest request = new RestRequest("api/Primavera/Clientes/cf/" + Nif, Method.GET);

            Cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var Resultado = Cliente.Execute<ServerRequest<DadosCliente>>(request);

            if (Resultado.StatusCode != HttpStatusCode.OK)
            {
                Msg = Resultado.StatusDescription;

                return null;
            }

            if (Resultado.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = Resultado.Data.Message;
            // Same walk-in flag rule as GetCliente.
            if (Resultado.Data.Dados != null && Resultado.Data.Dados.CodEntidade == "VD")
                Resultado.Data.Dados.ConsumidorFinal = true;

            return Resultado.Data.Dados;

        }

        /// <summary>
        /// Grava os dados do Cliente
        /// </summary>
        /// <param name="Cliente">Dados do Cliente</param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public DadosCliente GuardarCliente(DadosCliente Cliente, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            /*INICIO COD ALUNO SEM NIF E ACESSO. NAO TERA TDS OS PARAMETROS*/
            Faturacao.DBASE.Services.Cliente.ClienteService srv = new Faturacao.DBASE.Services.Cliente.ClienteService();
            AlunoCliente aluno = null;
            // The student link runs only when IdAluno is positive and writes to the local database
            // before the remote save, so a link created here stays even if the remote save then
            // fails.
            if (Cliente.IdAluno > 0 )
            {
                // With UsarProcessoCodCliente on, a positive process number becomes the code to
                // assign, e.g. NumProcesso 1234 sends CodCliAtribuir "1234"; otherwise
                // CodCliAtribuir stays as the caller set it.
                if (DadosAcesso.UsarProcessoCodCliente && Cliente.NumProcesso > 0)
                {
                    Cliente.CodCliAtribuir = Cliente.NumProcesso.ToString();
                }

                // An existing link is reused; without one, a link is saved with the caller's
                // CodEntidade (which may be empty) and the saved record, with its Codigo, is kept.
                aluno = srv.GetClienteIdAluno(Cliente.IdAluno);
                if (aluno == null)
                {
                    aluno = new AlunoCliente(0, Cliente.IdAluno, Cliente.CodEntidade);
                    aluno = srv.SaveClienteAluno(aluno, "GuardarCliente()");
                }
                // A code given by the caller wins; only an empty CodEntidade is filled from the
                // student link.
                if (String.IsNullOrEmpty(Cliente.CodEntidade))
                    Cliente.CodEntidade = aluno.Codigo;

            }
            /*FIM COD ALUNO SEM ACESSO*/
            Msg = "";

            RestClient ClienteRest = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Clientes/Novo", Method.POST);

            request.RequestFormat = DataFormat.Json;
            // The caller's own object is serialized, so it keeps the CodCliAtribuir and
            // CodEntidade changes made above after the call returns.
            request.AddBody(Cliente);
            ClienteRest.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var Resultado = ClienteRest.Execute<ServerRequest<DadosCliente>>(request);

            if (Resultado.StatusCode != HttpStatusCode.OK)
            {
                Msg = Resultado.StatusDescription;

                return null;
            }

            if (Resultado.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }            

            // The service may assign a code other than the one stored for the student; when it
            // does, the local link is moved to the returned CodEntidade so the next save of that
            // student reuses it. Nothing is updated when the save returned no Dados.
            if (aluno != null && aluno.IdAluno> 0 && Resultado.Data.Dados != null && aluno.Codigo != Resultado.Data.Dados.CodEntidade)
                srv.AtualizaCodigoClienteAluno(aluno.IdAluno, Resultado.Data.Dados.CodEntidade, "GuardarCliente()");

            Msg = Resultado.Data.Message;
                return Resultado.Data.Dados;

        }
        /// <summary>
        /// Remove Cliente por Nif
        /// </summary>
        /// <param name="Nif">String com Nif</param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public bool RemoveCliente(string Nif, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }

            Msg = "";

            RestClient Cliente = new RestClient(DadosAcesso.WsUrl);

            // Sends a DELETE on the same route shape that GetCliente reads with a code, with the
            // given value placed directly in the path.
            RestRequest request = new RestRequest("api/Primavera/Clientes/" + Nif, Method.DELETE);

            Cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var Resultado = Cliente.Execute<ServerRequest<string>>(request);

            if (Resultado.StatusCode != HttpStatusCode.OK)
            {
                Msg = Resultado.StatusDescription;

                return false;
            }

            if (Resultado.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return false;
            }

            Msg = Resultado.Data.Message;

            // An OK status is not enough: the result is the service's Success flag, with its
            // Message in Msg.
            return Resultado.Data.Success;


        }
        /// <summary>
        /// Devolve Lista de Pendentes de Cliente por Nif
        /// </summary>
        /// <param name="Nif"></param>
        /// <returns></returns>
        public List<DocumentosPendentes> GetPendentesCliente(string Nif, string codigoCli, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            RestClient Cliente = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Clientes/Pendentes/" + Nif, Method.GET);
            // A non-empty codigoCli replaces the NIF request entirely, so Nif is then ignored.
            if (!String.IsNullOrEmpty(codigoCli))
                request = new RestRequest("api/Primavera/Clientes/Pendentes/codigo/" + codigoCli, Method.GET);


            Cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var Resultado = Cliente.Execute<ServerRequest<List<DocumentosPendentes>>>(request);

            if (Resultado.StatusCode != HttpStatusCode.OK)
            {
                Msg = Resultado.StatusDescription;

                return null;
            }

            if (Resultado.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = Resultado.Data.Message;

            // A missing list becomes an empty one; only the failure paths return null.
            if (Resultado.Data.Dados == null)
                return new List<DocumentosPendentes>();

            else
            {
                List<DocumentosPendentes> lst = Resultado.Data.Dados;
                if (lst.Count > 0)
                {
                    // A pending document whose Documento name is in the set from
                    // DocumentosGeralService gets Incobravel true; others keep the service's
                    // value. The set is fetched only when there is something to mark.
                    DocumentosGeralService DocService = new DocumentosGeralService();
                    HashSet<String> HashIncobraveis = DocService.GetNomesDocsIncobraveis();
                    foreach (DocumentosPendentes D in lst)
                    {
                        if (HashIncobraveis.Contains(D.Documento))
                            D.Incobravel = true;
                    }
                }
                return lst;
            }

        }
        /// <summary>
        /// Devolve Lista de Pendentes
        /// </summary>
        /// <returns></returns>
        public List<DocumentosPendentes> GetPendentes(out string Msg,DateTime DataInicio, DateTime ate)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            RestClient Cliente = new RestClient(DadosAcesso.WsUrl);

            // The end date goes in the URL as yyyy-MM-dd; both bounds also go as yyyyMMdd headers,
            // and only the headers carry DataInicio.
            string data = ate.ToString("yyyy-MM-dd");

            RestRequest request = new RestRequest("api/Primavera/Clientes/PendentesData/" + data, Method.GET);


            Cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            request.AddHeader("datainicio", DataInicio.ToString("yyyyMMdd"));
            request.AddHeader("datafim", ate.ToString("yyyyMMdd"));

            var Resultado = Cliente.Execute<ServerRequest<List<DocumentosPendentes>>>(request);

            if (Resultado.StatusCode != HttpStatusCode.OK)
            {
                Msg = Resultado.StatusDescription;

                return null;
            }

            if (Resultado.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = Resultado.Data.Message;

            if (Resultado.Data.Dados == null)
                return new List<DocumentosPendentes>();

            else
            {
                List<DocumentosPendentes> lst = Resultado.Data.Dados;
                if (lst.Count > 0)
                {
                    DocumentosGeralService DocService = new DocumentosGeralService();
                    HashSet<String> HashIncobraveis = DocService.GetNomesDocsIncobraveis();
                    foreach (DocumentosPendentes D in lst)
                    {
                        if (HashIncobraveis.Contains(D.Documento))
                            D.Incobravel = true;
                    }
                    // Unlike GetPendentesCliente, this path also fills missing IdDoc values, after
                    // the uncollectable flags are set.
                    AtribuiIdsPendentesSemIdDoc(lst);
                }
                return lst;
            }

        }

        /// <summary>
        /// Fills IdDoc in place for pending documents that lack it. One history query covers all of
        /// them, then each one is matched by a type, series and number key.
        /// </summary>
        public void AtribuiIdsPendentesSemIdDoc(List<DocumentosPendentes> lst)
        {
            List<DocumentosPendentes> lstSemIds = lst.FindAll(x => String.IsNullOrEmpty(x.IdDoc));
            if (lstSemIds == null || lstSemIds.Count == 0)
                return;
            // The window runs from the earliest to the latest DataDoc among documents without an
            // id, and the upper bound gets one extra day, e.g. documents on day 3 and day 10 give
            // a filter from day 3 to day 11.
            List<DateTime> lstDatas = lstSemIds.Select(x => x.DataDoc).Distinct().ToList();
            DateTime DataMin = lstDatas.Min();
            DateTime DataMax = lstDatas.Max();
            List<string> lstTipoDoc = lstSemIds.Where(x => !string.IsNullOrEmpty(x.TipoDoc)).Select(y => y.TipoDoc).Distinct().ToList();
            // With no known document types the filter gets null instead of an empty list.
            if (lstTipoDoc.Count == 0)
                lstTipoDoc = null;

            List<string> lstCods = lstSemIds.Where(x => !string.IsNullOrEmpty(x.CodEntidade)).Select(y => y.CodEntidade).Distinct().ToList();
            // More than 500 distinct customer codes are dropped and the query covers all
            // customers, as it also does when no entry had a code; 501 codes search everything,
            // 500 are sent as the list.
            if (lstCods.Count > 500)
                lstCods.Clear();
            bool PesquisaTodosClientes = lstCods.Count == 0;

            DadosFiltro dadosFiltro = new DadosFiltro(lstCods, DataMin, DataMax.AddDays(1), PesquisaTodosClientes, lstTipoDoc, null, DadosFiltro.DataPesquisa.DataDoc);
            WsFaturacaoDocumentosV2 documentosV2 = new WsFaturacaoDocumentosV2(DadosAcesso);
            // The history call's message stays local and is not passed to the caller.
            string Msg = "";
            List<DocumentosHistorico> lstHistorico = documentosV2.GetDocumentosHistorico(ref Msg, dadosFiltro);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (DocumentosHistorico dG in lstHistorico)
            {
                // Key example: TipoDoc FA, Serie A, NumDoc 12 gives "FA_A_12"; when the history
                // has the same key twice, the later row's Iddoc wins.
                dic[dG.TipoDoc + "_" + dG.Serie + "_" + dG.NumDoc] = dG.Iddoc;
            }
            foreach (DocumentosPendentes PD in lst)
            {
                // Existing ids are never overwritten, and documents with no history match keep an
                // empty IdDoc. This side builds the key from Numero and the history side from
                // NumDoc, so both must render the number the same way to match.
                if (!String.IsNullOrEmpty(PD.IdDoc))
                    continue;
                string key = PD.TipoDoc + "_" + PD.Serie + "_" + PD.Numero;
                if (!dic.ContainsKey(key))
                    continue;
                PD.IdDoc = dic[key];

            }
        }

        /// <summary>
        /// Same walk-in rule as GetClientesListaIds: a non-null Dados always comes back with a VD
        /// entry, put first when it was absent.
        /// </summary>
        public List<DadosCliente> GetListaClientes(out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            RestClient Cliente = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Clientes", Method.GET);


            Cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var Resultado = Cliente.Execute<ServerRequest<List<DadosCliente>>>(request);

            if (Resultado.StatusCode != HttpStatusCode.OK)
            {
                Msg = Resultado.StatusDescription;

                return null;
            }

            if (Resultado.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = Resultado.Data.Message;

            if (Resultado.Data.Dados == null)
                return new List<DadosCliente>();

            else
            {
                if (!Resultado.Data.Dados.Exists(x => x.CodEntidade == "VD"))
                {
                    DadosCliente Indiferenciado = new DadosCliente();
                    Indiferenciado.CodEntidade = "VD";
                    Indiferenciado.Nome = "Cliente Indiferenciado";
                    Indiferenciado.ConsumidorFinal = true;

                    Resultado.Data.Dados.Insert(0, Indiferenciado);
                }
                return Resultado.Data.Dados;
            }

        }

        
        /// <summary>
        /// Lista de Clientes numa class simples
        /// </summary>
        /// <returns></returns>
        public List<ClienteSimplificado> GetListaClientesSimples(out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            RestClient Cliente = new RestClient(DadosAcesso.WsUrl);

            // Returns the lighter ClienteSimplificado shape, and no walk-in entry is added on this
            // route.
            RestRequest request = new RestRequest("api/Primavera/Clientes/simples", Method.GET);


            Cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var Resultado = Cliente.Execute<ServerRequest<List<ClienteSimplificado>>>(request);

            if (Resultado.StatusCode != HttpStatusCode.OK)
            {
                Msg = Resultado.StatusDescription;

                return null;
            }

            if (Resultado.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = Resultado.Data.Message;

            if (Resultado.Data.Dados == null)
                return new List<ClienteSimplificado>();

            else
                return Resultado.Data.Dados;

        }
        /// <summary>
        /// Guarda uma lista de Clientes, retornando a lista dos Clientes guardados/alterados
        /// </summary>
        /// <param name="LstClientes">Lista de Clientes a Gravar</param>
        /// <param name="Msg">Mensagem de Erro</param>
        /// <returns></returns>
        public List<DadosCliente> GuardarListaClientes(List<DadosCliente> LstClientes, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            /*INICIO COD CLIENTE ALUNO. NIF FICTICIO NAO UTILIZAR SE POR EXEMPLO O NIF PODE SER ALTERADO */
            Faturacao.DBASE.Services.Cliente.ClienteService srv = new Faturacao.DBASE.Services.Cliente.ClienteService();
            // Before sending, customers linked to a student are prepared: process numbers become
            // CodCliAtribuir when enabled, and an empty CodEntidade is filled from the stored
            // link. Links are loaded once for all distinct IdAluno values, not per customer.
            List<DadosCliente> lstClientesComAluno = LstClientes.FindAll(x => x.IdAluno > 0);
            List<int> idsAluno = lstClientesComAluno.Select(x => x.IdAluno).Distinct().ToList();
            Dictionary<int, AlunoCliente> dicAlunoCliente = srv.GetDicIdAlunoCliente(idsAluno);
            foreach (DadosCliente cli in lstClientesComAluno)
            {
                // dadosCli is the same object held in LstClientes, so these changes are what gets
                // posted below.
                DadosCliente dadosCli = cli;
                if (DadosAcesso.UsarProcessoCodCliente && dadosCli.NumProcesso > 0)
                {
                    dadosCli.CodCliAtribuir = dadosCli.NumProcesso.ToString();
                }
                if (!String.IsNullOrEmpty(dadosCli.CodEntidade))
                    continue;
                if (!dicAlunoCliente.ContainsKey(dadosCli.IdAluno))
                    continue;
                AlunoCliente alunoCli = dicAlunoCliente[dadosCli.IdAluno];
                dadosCli.CodEntidade = alunoCli.Codigo;
            }

            /*FIM COD CLIENTE ALUNO NIF FICTICIO*/
            Msg = "";
            // Customers are posted as the sublists Utils.GetSplittedList returns for size 100, one
            // request per sublist.
            List<List<DadosCliente>> lstPercorrer = Utils.GetSplittedList(LstClientes, 100);
            List<DadosCliente> retorno = new List<DadosCliente>();

            Msg = "";
            foreach (List<DadosCliente> lst in lstPercorrer)
            {
                RestClient Cliente = new RestClient(DadosAcesso.WsUrl);
                
                RestRequest request = new RestRequest("api/Primavera/Clientes/gravar/Lista", Method.POST);

                request.RequestFormat = DataFormat.Json;
                request.AddBody(lst);

                Cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

                var Resultado = Cliente.Execute<ServerRequest<List<DadosCliente>>>(request);

                // A failing request stops the loop: customers saved by earlier requests are still
                // returned, later sublists are not sent, and Msg holds the failure. A non-empty
                // result therefore does not mean every customer was saved.
                if (Resultado.StatusCode != HttpStatusCode.OK)
                {
                    Msg = Resultado.StatusDescription;

                    break;
                }

                if (Resultado.Data == null)
                {
                    Msg = "Erro ao Processar Pedido";
                    break;
                }
                // Msg is overwritten on each request, so after the loop it holds the last one's
                // message.
                Msg = Resultado.Data.Message;
                if (Resultado.Data.Dados != null)
                {
                    /*INICIO COD CLIENTE ALUNO. NIF FICTICIO NAO UTILIZAR SE POR EXEMPLO O NIF PODE SER ALTERADO */

                    List<DadosCliente> lstRetornoComIdAluno = Resultado.Data.Dados.FindAll(x => x.IdAluno > 0);
                    foreach (DadosCliente cliAtualizarCod in lstRetornoComIdAluno)
                    {
                        DadosCliente dadosCli = cliAtualizarCod;
                        // Returned customers linked to a student update the local table: a link
                        // loaded before the loop with a different code gets the returned code, and
                        // a student with no loaded link gets a new link saved.
                        if (dicAlunoCliente.ContainsKey(dadosCli.IdAluno))
                        {
                            if (dicAlunoCliente[dadosCli.IdAluno].Codigo != dadosCli.CodEntidade)
                                srv.AtualizaCodigoClienteAluno(dadosCli.IdAluno, dadosCli.CodEntidade, "GuardarListaClientes()");
                        }
                        else
                        {
                            AlunoCliente alunoCli = new AlunoCliente(0, dadosCli.IdAluno, dadosCli.CodEntidade);
                            srv.SaveClienteAluno(alunoCli, "GuardarListaClientes()");
                        }
                    
                    }

                    /*FIM COD CLIENTE ALUNO NIF FICITICIO*/
                    retorno.AddRange(Resultado.Data.Dados);
                }

            }

            return retorno;
        }

        /// <summary>
        /// Renames a customer code on the service: the old and new codes are sent as the two values
        /// of an APIBaseDTO posted through WsService, and its reply is returned as is. Unlike the
        /// other calls, there is no access-data check and no out Msg here.
        /// </summary>
        public APIResponse<string> AlteraCodigoCliente(string codigoAntigo, string codigoNovo)
        {
            WsService Ws = new WsService(DadosAcesso, "api/Primavera/Clientes/gravar/AlteraCodigoCliente");

            APIBaseDTO<string, string> bd = new APIBaseDTO<string, string>(codigoAntigo, codigoNovo);
            return Ws.POST_DadosV1<string>(bd, null);

        }
    }
}
