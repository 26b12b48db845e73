/*
 * Implements the IClientes client operations against a remote HTTP API. Each request builds a
 * WsService from the shared access data plus a relative endpoint path, then unwraps a SIGEResponse
 * whose Message is copied into the out Msg. Reads fetch raw client records, drop inactive ones and
 * convert them with ToDadosCliente; writes convert back with ToSIGE and treat any strings returned
 * in Dados as errors. NIF lookups go through GetClienteNif, which picks a code search or a NIF
 * search from a static set in FaturacaoService. A client named CONSUMIDOR FINAL or coded 0000 is
 * flagged ConsumidorFinal by the full-record reads and is skipped on saves.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Clientes;
using Faturacao.Helpers;
using Faturacao.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    public class ClientesService : IClientes
    {
        /// <summary>
        /// Passed to every WsService created here; it also supplies the Nif used to choose the
        /// lookup and the UsarProcessoCodCliente flag.
        /// </summary>
        private AcessoServico _dadosAcesso;

        public ClientesService(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        /// <summary>
        /// Downloads the full active client list and keeps only the clients whose CodEntidade is in
        /// Lids; an empty download returns at once, before the set is built.
        /// </summary>
        public List<DadosCliente> GetClientesListaIds(List<string> Lids, out string Msg)
        {
            List<DadosCliente> Lfinal;
            DadosCliente cli;

            Msg = "";
            Lfinal = GetListaClientes(out Msg);
            if (Lfinal.Count == 0) return Lfinal;
            // A HashSet makes each membership check constant time and collapses duplicate ids; a
            // null Lids throws ArgumentNullException from this constructor.
            HashSet<string> hIds = new HashSet<string>(Lids);
            Lfinal = Lfinal.FindAll(x => hIds.Contains(x.CodEntidade));
            cli = Lfinal.FirstOrDefault(x => x.Nome.ToUpper() == "CONSUMIDOR FINAL" || x.CodEntidade == "0000");
            if (cli != null) cli.ConsumidorFinal = true;
            return Lfinal;
        }

        /// <summary>
        /// Looks a client up by code and returns the first record in the Activo state, converted,
        /// or null when the code is empty, nothing comes back, or no record is active.
        /// </summary>
        public DadosCliente GetCliente(string Cod, out string Msg)
        {
            Msg = "";
            if (string.IsNullOrEmpty(Cod)) return null;
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/GetClientesByCodigo?value=" + Cod);
            var rdados = ws.GET_GeralV2<SIGEResponse<List<DadosCliente.SIGE>>>();
            Msg = rdados.Message;

            if (rdados.Dados == null || rdados.Dados.Value == null || rdados.Dados.Value.Count == 0)
                return null;
            var cli = rdados.Dados.Value.FirstOrDefault(x => x.Estado == DadosCliente.SIGE.UtilizadorEstados.Activo);
            if (cli == null) return null;

            var cliente = cli.ToDadosCliente(_dadosAcesso);
            if (cliente.Nome.ToUpper() == "CONSUMIDOR FINAL" || cliente.CodEntidade == "0000")
            {
                cliente.ConsumidorFinal = true;
            }
            return cliente;


        }
        /// <summary>
        /// Same flow as GetCliente but queried by NIF; it is called here only from GetClienteNif.
        /// </summary>
        private DadosCliente GetClientePorNif(string Nif, out string Msg)
        {
            Msg = "";
            if (string.IsNullOrEmpty(Nif)) return null;
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/GetClientesByNIF?value=" + Nif);
            var rdados = ws.GET_GeralV2<SIGEResponse<List<DadosCliente.SIGE>>>();
            Msg = rdados.Message;

            if (rdados.Dados == null || rdados.Dados.Value == null || rdados.Dados.Value.Count == 0)
                return null;
            var cli = rdados.Dados.Value.FirstOrDefault(x => x.Estado == DadosCliente.SIGE.UtilizadorEstados.Activo);
            if (cli == null) return null;

            var cliente = cli.ToDadosCliente(_dadosAcesso);
            if (cliente.Nome.ToUpper() == "CONSUMIDOR FINAL" || cliente.CodEntidade == "0000")
            {
                cliente.ConsumidorFinal = true;
            }
            return cliente;
        }
        public DadosCliente GetClienteNif(string Nif, out string Msg)
        {
            // When the access data's own Nif is in FaturacaoService.hClientesVerPorCodigo, the
            // given value is searched as a client code rather than a NIF, so for those accounts it
            // must match a client code.
            if (FaturacaoService.hClientesVerPorCodigo.Contains(_dadosAcesso.Nif)) return GetCliente(Nif, out Msg); else return GetClientePorNif(Nif, out Msg);
        }
        /// <summary>
        /// Saves one client and returns it, or returns null with the reason in Msg. A client with
        /// IdAluno above zero and no CodEntidade first gets a code: an existing client found by NIF
        /// lends its CodEntidade, otherwise NumProcesso is used (when UsarProcessoCodCliente is on
        /// and NumProcesso is positive), otherwise the NIF. Example: flag on and NumProcesso 1234
        /// gives CodEntidade "1234".
        /// </summary>
        public DadosCliente GuardarCliente(DadosCliente Cliente, out string Msg)
        {
            Msg = "";
            if (Cliente.IdAluno > 0 && string.IsNullOrEmpty(Cliente.CodEntidade))
            {
                if (!string.IsNullOrEmpty(Cliente.Nif))
                {
                    DadosCliente cli = this.GetClienteNif(Cliente.Nif, out Msg);
                    if (cli != null)
                    {
                        Cliente.CodEntidade = cli.CodEntidade;
                    }
                    else
                    {
                        if (_dadosAcesso.UsarProcessoCodCliente && Cliente.NumProcesso > 0) Cliente.CodEntidade = Cliente.NumProcesso.ToString(); else Cliente.CodEntidade = Cliente.Nif;
                    }
                }
            }
            // Msg from the lookup is replaced by the result of the save.
            bool OK = this.GuardarCliente(new List<DadosCliente>() { Cliente }, out Msg);
            if (!OK) return null;
            return Cliente;
        }
        /// <summary>
        /// Converts each client to the active remote format, skipping the final-consumer record,
        /// and posts them all in one SaveUtilizador request.
        /// </summary>
        private bool GuardarCliente(List<DadosCliente> lstClientes, out string Msg)
        {
            List<DadosCliente.SIGE> LC = new List<DadosCliente.SIGE>();
            foreach (DadosCliente cli in lstClientes)
            {
                if (cli.Nome.ToUpper() == "CONSUMIDOR FINAL" || cli.CodEntidade == "0000") continue;
                LC.Add(
                    cli.ToSIGE(DadosCliente.SIGE.UtilizadorEstados.Activo));
            }
            Msg = "";
            // A list that held only the final-consumer client ends here as a failure.
            if (LC.Count == 0)
            {
                Msg = "Ocorreu um erro ao gravar cliente. O cliente não foi gravado";
                return false;
            }
            WsService ws = null;
            ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/SaveUtilizador");
            var r = ws.POST_DadosV2<SIGEResponse<List<string>>>(LC);
            Msg = r.Message;
            // Any strings in Dados count as errors and are joined one per line into Msg; an empty
            // join falls back to the outer Message.
            if (r.Dados == null) return false;
            if (r.Dados.Value != null && r.Dados.Value.Count > 0)
            {
                Msg = string.Join(Environment.NewLine, r.Dados.Value);
                if (Msg == "") Msg = r.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Deletes the client found through GetClienteNif by posting its external id to the Delete
        /// endpoint.
        /// </summary>
        public bool RemoveCliente(string Nif, out string Msg)
        {
            Msg = "";
            if (string.IsNullOrEmpty(Nif))
            {
                Msg = "Cliente inválido";
                return false;
            }
            DadosCliente cliente = GetClienteNif(Nif, out Msg);
            // The external id must be numeric because the endpoint body is a list of long values.
            if (cliente == null || string.IsNullOrEmpty(cliente.IDclienteExterno) || !cliente.IDclienteExterno.IsNumeric())
            {
                Msg = "Cliente inválido";
                return false;
            }

            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/Delete");
            List<long> ids = new List<long>() { cliente.IDclienteExterno.TryLong() };
            var r = ws.POST_DadosV2<SIGEResponse<List<long>>>(ids);
            Msg = r.Message;
            if (r.Dados == null) return false;
            if (r.Dados.Value != null && r.Dados.Value.Count > 0)
            {
                Msg = string.Join(Environment.NewLine, r.Dados.Value);
                if (Msg == "") Msg = r.Message;
                return false;
            }
            // On success, Msg and the result come from the inner Dados Message and Ok rather than
            // the outer response.
            Msg = r.Dados.Message;
            return r.Dados.Ok;


        }
        public List<DocumentosPendentes> GetPendentesCliente(string Nif, string codigoCli, out string Msg)
        {

            List<DocumentosPendentes> lst = new List<DocumentosPendentes>();
            Msg = "";
            if (string.IsNullOrEmpty(Nif)) return lst;
            DadosCliente cli = this.GetClienteNif(Nif, out Msg);
            if (cli == null) return lst;
            // TryLong turns the external id into the single id sent in the body.
            List<long> ids = new List<long>() { cli.IDclienteExterno.TryLong() };
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDocumentosPorPagarClientes");

            var r = ws.POST_DadosV2<SIGEResponse<List<DocumentosHistorico.SIGE>>>(ids);
            Msg = r.Message;
            if (r.Dados == null || r.Dados.Value == null) return lst;
            {
                Msg = r.Dados.Message;
                foreach (var doc in r.Dados.Value)
                    lst.Add(doc.ToDocumentoPendente(_dadosAcesso));
            }
            return lst;
        }
        /// <summary>
        /// Posts a null id list to the same unpaid-documents endpoint and keeps the documents whose
        /// Data lies from DataInicio to ate, with both ends included.
        /// </summary>
        public List<DocumentosPendentes> GetPendentes(out string Msg, DateTime DataInicio, DateTime ate)
        {
            List<DocumentosPendentes> lst = new List<DocumentosPendentes>();
            Msg = "";

            List<long> ids = null;
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDocumentosPorPagarClientes");

            var r = ws.POST_DadosV2<SIGEResponse<List<DocumentosHistorico.SIGE>>>(ids);
            Msg = r.Message;
            if (r.Dados == null || r.Dados.Value == null) return lst;
            {
                Msg = r.Dados.Message;
                foreach (var doc in r.Dados.Value)
                {
                    // The comparison includes the time of day, so if ate is at midnight, documents
                    // later that same day are left out.
                    if (doc.Data >= DataInicio && doc.Data <= ate)
                        lst.Add(doc.ToDocumentoPendente(_dadosAcesso));
                }
            }
            return lst;
        }

        /// <summary>
        /// Fetches every client, skips those in the Inactivo state and converts the rest; only the
        /// first final-consumer match is flagged.
        /// </summary>
        public List<DadosCliente> GetListaClientes(out string Msg)
        {
            List<DadosCliente> lstClientes = new List<DadosCliente>();
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/GetClientes");

            var rdados = ws.GET_GeralV2<SIGEResponse<List<DadosCliente.SIGE>>>();
            Msg = rdados.Message;
            if (rdados.Dados == null || rdados.Dados.Value == null)
                return lstClientes;
            foreach (var rc in rdados.Dados.Value)
            {
                if (rc.Estado == DadosCliente.SIGE.UtilizadorEstados.Inactivo) continue;
                lstClientes.Add(rc.ToDadosCliente(_dadosAcesso));
            }
            var cli = lstClientes.FirstOrDefault(x => x.Nome.ToUpper() == "CONSUMIDOR FINAL" || x.CodEntidade == "0000");
            if (cli != null) cli.ConsumidorFinal = true;
            return lstClientes;
        }

        /// <summary>
        /// Uses the same request and inactive filter as GetListaClientes, but builds
        /// ClienteSimplificado from code, name and NIF without conversion or the final-consumer
        /// flag.
        /// </summary>
        public List<ClienteSimplificado> GetListaClientesSimples(out string Msg)
        {
            List<ClienteSimplificado> lstClientes = new List<ClienteSimplificado>();
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/GetClientes");

            var rdados = ws.GET_GeralV2<SIGEResponse<List<DadosCliente.SIGE>>>();
            Msg = rdados.Message;
            if (rdados.Dados == null || rdados.Dados.Value == null)
                return lstClientes;
            foreach (var rc in rdados.Dados.Value)
            {
                if (rc.Estado == DadosCliente.SIGE.UtilizadorEstados.Inactivo) continue;
                lstClientes.Add(new ClienteSimplificado(rc.Codigo, rc.Nome, rc.NIF));
            }
            return lstClientes;
        }
        /// <summary>
        /// Synchronises a batch with the remote list and returns the clients that were new or
        /// changed. First, missing codes are filled for clients with IdAluno above zero: the code
        /// of an existing client with the same NIF is reused, else the process number or NIF is
        /// used, as in the single save. Then batch clients are matched to existing ones by
        /// CodEntidade. Unmatched clients are sent; matched clients are sent only when
        /// DadosDiferentes reports a change, and each matched client takes the stored
        /// IDclienteExterno.
        /// </summary>
        public List<DadosCliente> GuardarListaClientes(List<DadosCliente> LstClientes, out string Msg)
        {
            Msg = "";
            List<DadosCliente> lstClientes = GetListaClientes(out Msg);
            Dictionary<string, DadosCliente> diconario = new Dictionary<string, DadosCliente>();
            // Keyed by NIF; when several existing clients share a NIF, the last one in the list
            // wins.
            foreach (DadosCliente dcli in lstClientes) diconario[dcli.Nif] = dcli;

            var clientesComAluno = LstClientes.FindAll(x => x.IdAluno > 0);
            foreach (var cli in clientesComAluno)
            {
                if (!string.IsNullOrEmpty(cli.CodEntidade) )  continue;
                if (string.IsNullOrEmpty(cli.Nif)) continue;

                if (diconario.ContainsKey(cli.Nif))
                {
                    var cliOld = diconario[cli.Nif];
                    cli.CodEntidade = cliOld.CodEntidade;
                }
                else
                {
                    if (_dadosAcesso.UsarProcessoCodCliente && cli.NumProcesso > 0) cli.CodEntidade = cli.NumProcesso.ToString(); else cli.CodEntidade = cli.Nif;
                }
            }
            List<DadosCliente> lstEnviar = new List<DadosCliente>();

            // Only codes present in the batch are indexed, so dCliNoSige holds only existing
            // clients that can match.
            HashSet<string> hNovos = new HashSet<string>(LstClientes.Select(x => x.CodEntidade));
            Dictionary<string, DadosCliente> dCliNoSige = new Dictionary<string, DadosCliente>();
            foreach (DadosCliente dcli in lstClientes)
            {
                if (!hNovos.Contains(dcli.CodEntidade)) continue;
                dCliNoSige[dcli.CodEntidade] = dcli;
            }
            foreach (var cli in LstClientes)
            {
                if (!dCliNoSige.ContainsKey(cli.CodEntidade))
                {
                    lstEnviar.Add(cli);
                    continue;
                }
                var cliOld = dCliNoSige[cli.CodEntidade];
                if (cli.DadosDiferentes(cliOld)) lstEnviar.Add(cli);
                cli.IDclienteExterno = cliOld.IDclienteExterno;
                continue;

            }

            if (lstEnviar.Count > 0)
            {

                List<List<DadosCliente>> lstGlobal = new List<List<DadosCliente>>();
                // A batch of up to 100 goes out as one request; larger batches are split by
                // Utils.GetSplittedList with 100 as the chunk size.
                int Quantidade = 100;
                if (lstEnviar.Count > Quantidade)
                {
                    lstGlobal = Utils.GetSplittedList(lstEnviar, Quantidade);
                }
                else
                    lstGlobal.Add(lstEnviar);
                foreach (List<DadosCliente> L in lstGlobal)
                {
                    // Msg is overwritten for each chunk, so it ends with the last chunk's message;
                    // the returned list still includes every client that was sent.
                    GuardarCliente(L, out Msg);
                }
            }
            return lstEnviar;
        }
        /// <summary>
        /// Reports failure with a fixed message and makes no request.
        /// </summary>
        public APIResponse<string> AlteraCodigoCliente(string codigoAntigo, string codigoNovo)
        {
            return new APIResponse<string>() {Dados="", Message= "Esta funcionalidade não está disponivel para ligações ao InovarSIGE", Success=false };
        }
    }
}
