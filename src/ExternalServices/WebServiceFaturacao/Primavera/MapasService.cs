/*
 * Fetches report files and statistics from the billing web service under api/Primavera/Mapasv2,
 * using the URL and the HTTP basic credentials (Nif, Secret) held in DadosAcesso, which is the
 * only state the methods share. Every method except GetDadosEmpresa builds its own RestClient and
 * request, executes it synchronously and unwraps a ServerRequest envelope in the same order: HTTP
 * status first, then the envelope, then its Dados. Report methods return Dados as a byte array, or
 * null at the first step that fails. GetEstatisticaReceitas reports its message through its ref
 * parameter, GetListaMapaIva returns an empty list on failure, and GetDadosEmpresa delegates to
 * WsService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.Helpers;
using RestSharp;

using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Mapas;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class MapasService: IMapas
    {
        /// <summary>
        /// Supplies the service URL, the credentials and the configured document types; it is set
        /// by the constructor and only read afterwards.
        /// </summary>
        private AcessoServico DadosAcesso;

        public MapasService(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

        /// <summary>
        /// Builds the year-based statistics report: the year becomes the last path segment, while
        /// the month range, map name, document type codes and include-cancelled flag go as
        /// parameters, which RestSharp places in the query string of this default GET request.
        /// </summary>
        public byte[] ImprimirEstatisticas(int Ano, int MesInicial, int MesFinal, string Mapa, bool incluirAnulados)
        {            

            string setMsg = "";
            // Without access data no request is made and the caller just receives null.
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                setMsg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            RestRequest _request = new RestRequest("api/Primavera/Mapasv2/Estatistica/" + Ano);
                
            //Verificar se tem o Tipo de Documento
            var CodTipoDocFatura = DadosAcesso.GetPrimeiroTipoDoc(TipoDoc.Fatura);
            var CodTipoDocFaturaRecibo = DadosAcesso.GetPrimeiroTipoDoc(TipoDoc.FaturaRecibo);
            var CodTipoDocNotaCredito = DadosAcesso.GetPrimeiroTipoDoc(TipoDoc.NotaCredito);

            _request.AddParameter("mesinicial", MesInicial);
            _request.AddParameter("mesfinal", MesFinal);
            _request.AddParameter("map", Mapa);
            _request.AddParameter("tipoft", CodTipoDocFatura);
            _request.AddParameter("tipofr", CodTipoDocFaturaRecibo);
            _request.AddParameter("tipoNC", CodTipoDocNotaCredito);
            _request.AddParameter("ia", incluirAnulados);

            _request.RequestFormat = DataFormat.Json;

            // Basic authentication sends Nif as the user name and Secret as the password on this
            // request.
            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            // The body is deserialised into a ServerRequest whose Dados is a list of bytes, which
            // is later copied into the returned array.
            var _response = client.Execute<ServerRequest<List<byte>>>(_request);
            
            

            // RestSharp's Execute does not throw on transport errors; they show up here as a
            // non-OK status, so any status other than 200 ends with null.
            if (_response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                setMsg = _response.StatusDescription;
                return null;
            } 
            
            // Data is null when the body is empty or could not be deserialised into the envelope,
            // even though the status was OK.
            if (_response.Data == null)
            {
                setMsg = "Erro ao Processar Pedido";
                return null;          
            }
                
            setMsg = _response.Data.Message;
                
            // An OK response whose envelope carries no Dados also yields null.
            if (_response.Data.Dados != null)
                return _response.Data.Dados.ToArray();
                

            return null;
           
        }

        /// <summary>
        /// Date-range variant of the statistics report: every filter travels as an HTTP header
        /// instead of a path segment or query parameter, with dates formatted yyyy-MM-dd and the
        /// flag sent as the text 1 or 0.
        /// </summary>
        public byte[] ImprimirEstatisticas(DateTime dataInicio, DateTime dataFim, string mapa, bool incluirAnulados, List<string> tiposDoc)
        {
            string setMsg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                setMsg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var _request = new RestRequest("api/Primavera/Mapasv2/EstatisticaDatas");
                                        
            // For example, incluirAnulados true sends header ia with the value 1, and false sends
            // 0.
            var _ia = incluirAnulados ? "1" : "0";

            _request.AddHeader("di", dataInicio.ToString("yyyy-MM-dd"));
            _request.AddHeader("df", dataFim.ToString("yyyy-MM-dd"));
            _request.AddHeader("map", mapa);
            _request.AddHeader("ia", _ia);

            var lstTipos = "";
            // The document type list is sent only when it has entries, serialised into a single
            // JSON array header; a list of A and B gives the value ["A","B"]. A null or empty list
            // sends no lstTipos header at all.
            if (tiposDoc != null && tiposDoc.Count > 0)
            {
                lstTipos = ServiceStack.Text.JsonSerializer.SerializeToString(tiposDoc.ToList());
                if (!string.IsNullOrWhiteSpace(lstTipos))
                    _request.AddHeader("lstTipos", lstTipos);
            }

            _request.RequestFormat = DataFormat.Json;

            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var _response = client.Execute<ServerRequest<List<byte>>>(_request);



            if (_response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                setMsg = _response.StatusDescription;
                return null;
            }

            if (_response.Data == null)
            {
                setMsg = "Erro ao Processar Pedido";
                return null;
            }

            setMsg = _response.Data.Message;

            if (_response.Data.Dados != null)
                return _response.Data.Dados.ToArray();


            return null;
        }

        /// <summary>
        /// Sales documents issued in a year: the year is the path segment, and the client NIF, date
        /// range and include-cancelled flag are query parameters.
        /// </summary>
        public byte[] ImprimirDocumentosEmitidos(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim, bool IncluirAnulados, bool formatoExcel)
        {
            string setMsg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                setMsg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            RestRequest _request = new RestRequest("api/Primavera/Mapasv2/DocumentosVenda/Emitidos/" + Ano);

            _request.AddParameter("NifCliente", NifCliente); // Optimizacao: Obter lista de documentos para um determinado cliente, em vez de todos 
            _request.AddParameter("di", DataInicio.ToString("yyyy-MM-dd")); // Optimizacao: Reduzir Leque de Datas para obter apenas as necessarias 
            _request.AddParameter("df", DataFim.ToString("yyyy-MM-dd")); // Optimizacao: Reduzir Leque de Datas para obter apenas as necessarias 
            _request.AddParameter("ia", IncluirAnulados); 

            _request.RequestFormat = DataFormat.Json;

            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var _response = client.Execute<ServerRequest<List<byte>>>(_request);
            
            if (_response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                setMsg = _response.StatusDescription;
                return null;
            }

            if (_response.Data == null)
            {
                setMsg = "Erro ao Processar Pedido";
                return null;
            }

            setMsg = _response.Data.Message;

            if (_response.Data.Dados != null)
                return _response.Data.Dados.ToArray();

            return null;
        }

        /// <summary>
        /// Settlement analysis for one year, filtered only by the client NIF; failure handling
        /// matches the other report methods.
        /// </summary>
        public byte[] ImprimirAnaliseLiquidacoesVendas(int Ano, string NifCliente)
        {
            string setMsg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                setMsg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            RestRequest _request = new RestRequest("api/Primavera/Mapasv2/AnaliseLiquidacoes/" + Ano);

            _request.AddParameter("NifCliente", NifCliente);

            _request.RequestFormat = DataFormat.Json;

            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var _response = client.Execute<ServerRequest<List<byte>>>(_request);

            if (_response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                setMsg = _response.StatusDescription;
                return null;
            }

            if (_response.Data == null)
            {
                setMsg = "Erro ao Processar Pedido";
                return null;
            }

            setMsg = _response.Data.Message;

            if (_response.Data.Dados != null)
                return _response.Data.Dados.ToArray();

            return null;
        }


        /// <summary>
        /// Current-account documents for a year, filtered by client, date range and the receipt and
        /// self-liquidation document codes.
        /// </summary>
        public byte[] ImprimirDocumentosEmitidosContaCorrente(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim, bool formatoExcel)
        {
            string setMsg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                setMsg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            RestRequest _request = new RestRequest("api/Primavera/Mapasv2/DocumentosCC/Emitidos/" + Ano);

            // FirstOrDefault takes the first configured type with the matching TipoIdent; when
            // none exists the code becomes an empty string, so tiporec and tipoaul are still sent,
            // just empty.
            var tmpTipoDocCC = DadosAcesso.TipoDocs.FirstOrDefault(x => x.TipoIdent == TipoDoc.Recibo); //Verificar se tem o Tipo de Documento
            var tiporec = tmpTipoDocCC == null ? "" : tmpTipoDocCC.CodTipoDoc;

            var tmpTipoDocCCAul = DadosAcesso.TipoDocs.FirstOrDefault(x => x.TipoIdent == TipoDoc.AutoLiquidacao); //Verificar se tem o Tipo de Documento
            var tipoaul = tmpTipoDocCCAul == null ? "" : tmpTipoDocCCAul.CodTipoDoc;

            _request.AddParameter("NifCliente", NifCliente);
            _request.AddParameter("tiporec", tiporec);
            _request.AddParameter("tipoaul", tipoaul); //Tem que obter o codigo do Doc pelo TipoIdent
            _request.AddParameter("di", DataInicio.ToString("yyyy-MM-dd"));
            _request.AddParameter("df", DataFim.ToString("yyyy-MM-dd"));

            _request.RequestFormat = DataFormat.Json;

            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var _response = client.Execute<ServerRequest<List<byte>>>(_request);



            if (_response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                setMsg = _response.StatusDescription;
                return null;
            }

            if (_response.Data == null)
            {
                setMsg = "Erro ao Processar Pedido";
                return null;
            }

            setMsg = _response.Data.Message;

            if (_response.Data.Dados != null)
                return _response.Data.Dados.ToArray();

            return null;           
        }

        /// <summary>
        /// Reads the company name; every failure, including missing access data, yields null with
        /// no message.
        /// </summary>
        public string GetNomeEmpresaFaturacao()
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
                return null;

            var client = new RestClient(DadosAcesso.WsUrl);
            RestRequest _request = new RestRequest("api/Primavera/Mapasv2/Empresa");

            _request.RequestFormat = DataFormat.Json;

            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            // Here the envelope's Dados is a plain string rather than a byte list.
            var _response = client.Execute<ServerRequest<string>>(_request);



            if (_response.StatusCode != System.Net.HttpStatusCode.OK)
                return null;

            if (_response.Data == null)
                return null;

            if (_response.Data.Dados != null)
                return _response.Data.Dados;

            return null;
        }


        #region Estatisticas
        /// <summary>
        /// Revenue statistics for one month: Ano and Mes go as headers, and Msg carries the outcome
        /// back to the caller.
        /// </summary>
        public List<EstatReceitas> GetEstatisticaReceitas(int Ano, int Mes, ref string Msg)
        {
            // Msg is cleared first so that a value left by an earlier call never survives this
            // one.
            Msg = "";

            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            RestRequest _request = new RestRequest("api/Primavera/Mapasv2/Receitas");

            _request.AddHeader("Ano", Ano.ToString());
            _request.AddHeader("Mes", Mes.ToString());

            _request.RequestFormat = DataFormat.Json;

            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var _response = client.Execute<ServerRequest<List<EstatReceitas>>>(_request);



            if (_response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = _response.StatusDescription;
                return null;
            }

            if (_response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            // The server's message is copied even when Dados turns out to be null, so a null
            // result can still come with an explanation in Msg.
            Msg = _response.Data.Message;

            if (_response.Data.Dados != null)
                return _response.Data.Dados;

            return null;
        }

        #endregion Estatisticas

        /// <summary>
        /// VAT map rows for a date range; the dates go as headers in compact yyyyMMdd form, unlike
        /// the yyyy-MM-dd used elsewhere, and no JSON request format is set.
        /// </summary>
        public List<MapaIva> GetListaMapaIva(DateTime DataInicio, DateTime DataFim)
        {
            string setMsg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                setMsg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            RestRequest _request = new RestRequest("api/Primavera/Mapasv2/MapaIVA");

            _request.AddHeader("DataInicio", DataInicio.ToString("yyyyMMdd"));
            _request.AddHeader("DataFim", DataFim.ToString("yyyyMMdd"));

            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var _response = client.Execute<ServerRequest<List<MapaIva>>>(_request);



            // Every failure path returns a new empty list rather than null, so callers can iterate
            // the result without a null check.
            if (_response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                setMsg = _response.StatusDescription;
                return new List<MapaIva>();
            }

            if (_response.Data == null)
            {
                setMsg = "Erro ao processar pedido";
                return new List<MapaIva>();
            }

            setMsg = _response.Data.Message;

            if (_response.Data.Dados == null)
                return new List<MapaIva>();

            return _response.Data.Dados;
        }



        /// <summary>
        /// Request building, authentication and error handling are left to WsService.GET_Geral, and
        /// the whole APIResponse wrapper is returned instead of the bare data.
        /// </summary>
        public APIResponse<DadosEmpresa> GetDadosEmpresa() 
        {
            var ws = new WsService(DadosAcesso, "api/Primavera/Mapasv2/Empresa/Dados");
            return ws.GET_Geral<DadosEmpresa>();
        }

    }
}
