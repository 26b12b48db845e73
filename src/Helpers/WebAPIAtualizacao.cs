/*
 * Calls an update server at a base URL chosen by the caller. It can upload a file, read the
 * current version record and read the version log. Each method builds its own RestClient and
 * request, adds fixed username and password headers, and returns the deserialized ServerRequest
 * body. The HTTP status is never checked, so callers receive whatever RestSharp managed to
 * deserialize.
 */
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using RestSharp;
using RestSharp.Authenticators;
using System;

namespace Faturacao.Helpers {
    public class WebAPIAtualizacao {

        /// <summary>
        /// Version record read from the server. The default constructor sets the strings to empty
        /// but leaves DataAlteracao null.
        /// </summary>
        public class Versao {
            public string NumVersao { get; set; }
            public string Titulo { get; set; }
            public DateTime? DataAlteracao { get; set; }
            public string Config { get; set; }


            public Versao() {
                NumVersao = "";
                Titulo = "";
                Config = "";
            }
            public Versao(string versao, string titulo, DateTime? dataAlteracao, string config) {
                this.NumVersao = versao;
                this.DataAlteracao = dataAlteracao;
                this.Titulo = titulo;
                this.Config = config;
            }
        }

        /// <summary>
        /// Uploads the file at path as a multipart part named "fileName". This request has the
        /// longest timeout of the three because it carries file content.
        /// </summary>
        public ServerRequest<string> EnviarFicheiro(string path, string baseUrl) {
            var client = new RestClient(baseUrl);
            var request = new RestRequest("api/Primavera/upload", Method.POST);
            request.Timeout = 300000; //5min
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("username", "API_USERNAME_PLACEHOLDER");
            request.AddHeader("password", "API_PASSWORD_PLACEHOLDER");
            // RestSharp reads the file from disk by path when it sends the request.
            request.AddFile("fileName", path);
            var result = client.Execute<ServerRequest<string>>(request);
            return result.Data;
        }

        /// <summary>
        /// Its short timeout makes an unreachable server fail quickly when only the version is
        /// wanted.
        /// </summary>
        public ServerRequest<Versao> GetVersao(string baseUrl) {
            var client = new RestClient(baseUrl);
            var request = new RestRequest("api/Primavera/upload/versao", Method.GET);
            request.Timeout = 5000; //5s
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("username", "API_USERNAME_PLACEHOLDER");
            request.AddHeader("password", "API_PASSWORD_PLACEHOLDER");
            var result = client.Execute<ServerRequest<Versao>>(request);
            return result.Data;
        }

        /// <summary>
        /// The log arrives as a single string rather than a list of entries.
        /// </summary>
        public ServerRequest<string> GetLogVersao(string baseUrl) {
            var client = new RestClient(baseUrl);
            var request = new RestRequest("api/Primavera/upload/versao/log", Method.GET);
            request.Timeout = 10000; //10s
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("username", "API_USERNAME_PLACEHOLDER");
            request.AddHeader("password", "API_PASSWORD_PLACEHOLDER");
            var result = client.Execute<ServerRequest<string>>(request);
            return result.Data;
        }
    }
}
