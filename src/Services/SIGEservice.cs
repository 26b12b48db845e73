/*
 * Fetches daily meal totals and the canteen list from a SOAP 1.2 service at the address given to
 * the constructor. GetRefeicoesSIGE walks the requested days of one month and calls InvokeService
 * once per day. Each call builds a fresh request through CreateSOAPWebRequest, which attaches a
 * token from SigeAutentication, posts the envelope and turns WSTotaisRefeicao elements into
 * RefeicoesConsumidas. The daily rows are then filtered by the access setting and merged into one
 * APIResponse. GetTipoRefeicoes follows the same request path to map canteen ids to names.
 */
using Faturacao.ExternalServices.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Net;
using System.Xml;

namespace Faturacao.Services
{
    public class SIGEservice
    {
        /// <summary>
        /// Service URL used for every request, set once in the constructor.
        /// </summary>
        private string Endereco;
        
        public SIGEservice(string Endereco) {
            this.Endereco = Endereco;
        }

        /// <summary>
        /// Obtem os dados do serviço SIGE 
        /// </summary>
        /// <param name="numDiaInicial">Apenas é tidas em conta uma data Maximar igual ao fim de mes</param>
        /// <param name="numDiaFinal">Apenas é tidas em conta uma data Maximar igual ao fim de mes</param>
        public APIResponse<List<RefeicoesConsumidas>> GetRefeicoesSIGE(int Ano, int Mes, int? numDiaInicial, int? numDiaFinal, AcessoServico acesso) {

            // Starts as a failed BadRequest response with no data. Only a run that reaches the end
            // of the try block turns it into OK with Success true, so an exception leaves Dados
            // null.
            APIResponse<List<RefeicoesConsumidas>> response = new APIResponse<List<RefeicoesConsumidas>>(null, false, "", "", HttpStatusCode.BadRequest);
            List<RefeicoesConsumidas> lst = new List<RefeicoesConsumidas>();

            int iniDay = 1;
            // The range defaults to the whole month, and numDiaFinal can only lower its end. For
            // February 2024, 15 gives days 1 to 15, but 31 leaves the end at 29. numDiaInicial is
            // used as given; when it exceeds the end the loop runs zero times and an empty
            // successful list is returned.
            int endDay = DateTime.DaysInMonth(Ano, Mes);

            if (numDiaInicial != null)
                iniDay = numDiaInicial.Value;

            if (numDiaFinal != null) {
                int aux = numDiaFinal.Value;
                if (aux <= endDay)
                    endDay = aux;
            }
                

            try
            {
                 
                for (int i = iniDay; i <= endDay; i++)
                {
                    // A start day below 1 makes this constructor throw, and the catch below
                    // reports it.
                    DateTime iDate = new DateTime(Ano, Mes, i);
                    // Makes one SOAP call per day, in date order, sending the date as yyyy-MM-dd.
                    lst.AddRange(InvokeService(iDate.ToString("yyyy-MM-dd"), acesso));
                }

                // When booked meals are synchronised, rows with no bookings are dropped; otherwise
                // rows with nothing consumed are dropped. Only the quantity that will be billed
                // has to be non-zero.
                if (acesso.SincRefeiMarcadasSIGE)
                {
                    lst.RemoveAll(x => (x.Marcadas == 0));
                }
                else {
                    lst.RemoveAll(x => (x.consumidas == 0));
                }

                    

                //Vai ser conveniente juntar refeicoes que são para o mesmo caso e valor, por exemplo 10 refeições e 2 refeições e cada uma tem referencias diferentes que são na realidade para o mesmo processo e valor.
                Dictionary<string, RefeicoesConsumidas> d = new Dictionary<string, RefeicoesConsumidas>();
                foreach (var item in lst)
                {
                    // The key joins process, meal type id and penalty flag, for example 5#2#False.
                    // Penalty and non-penalty meals of the same process therefore stay in separate
                    // entries.
                    String chave = item.processo + "#" + item.TipoRefeicaoID + "#" + item.ComMulta;

                    if (!d.ContainsKey(chave))
                        d.Add(chave, new RefeicoesConsumidas(item.processo, item.consumidas, item.TipoRefeicaoID, item.ComMulta, item.Marcadas));
                    else {
                        d[chave].consumidas = d[chave].consumidas + item.consumidas; // Tem de ser feita a soma por conta das refeições marcadas e efetivas
                        // For key 5#2#False, rows with 10 and 2 consumed and 3 and 1 booked become
                        // one entry with 12 consumed and 4 booked.
                        d[chave].Marcadas = d[chave].Marcadas + item.Marcadas;

                    }
                }
                    

                // Replaces the daily rows with one entry per key.
                lst = d.Values.ToList();

                response.Dados = lst;
                response.StatusCode = HttpStatusCode.OK;
                response.Success = true;

            }
            catch (Exception ex)
            {
                // Any failure in the web call, the XML parsing or an element read ends the whole
                // month fetch. Rows from days already read are discarded, and the status stays
                // BadRequest.
                response.Message = ex.Message;
                response.Details = ex.ToString();
            }
            return response;

        }


       
        /// <summary>
        /// Posts one GetTotaisRefeicoesByDia request for the given date and returns one
        /// RefeicoesConsumidas per WSTotaisRefeicao element in the reply. It throws instead of
        /// returning partial data when the request, the XML or a required element fails.
        /// </summary>
        public List<RefeicoesConsumidas> InvokeService(string Data, AcessoServico acesso) {

            List<RefeicoesConsumidas> refeicoes = new List<RefeicoesConsumidas>();

            // A new request is built for each call because an HttpWebRequest sends only one
            // request.
            HttpWebRequest request = CreateSOAPWebRequest();

            XmlDocument soapEnvelopeXml = new XmlDocument();
            // Data is inserted into the XML text as is, so it has to be plain date text such as
            // the yyyy-MM-dd string the caller passes.
            soapEnvelopeXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>
            <soap12:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap12=""http://www.w3.org/2003/05/soap-envelope"">
            <soap12:Body>
            <GetTotaisRefeicoesByDia xmlns=""http://tempuri.org/"">
            <Data>" + Data + @"</Data>
            </GetTotaisRefeicoesByDia>
            </soap12:Body>
            </soap12:Envelope>");

            using (Stream stream = request.GetRequestStream())
            {
                soapEnvelopeXml.Save(stream);
            }

            // Get the response
            XmlDocument responseXML = new XmlDocument();

            using (WebResponse response = request.GetResponse())
            {
                using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                {
                    // Grab the response
                    string soapResult = rd.ReadToEnd();
                    responseXML.LoadXml(soapResult);


                    // GetElementsByTagName matches by name at any depth, so the SOAP envelope
                    // nesting does not matter.
                    XmlNodeList nodeList = responseXML.GetElementsByTagName("WSTotaisRefeicao");
                    foreach (XmlNode item in nodeList)
                    {

                        // Consumidas, Processo, RefeitorioID and Marcadas are all required: a
                        // missing element gives null here and an exception follows.
                        int consumidas = Convert.ToInt32(item["Consumidas"].InnerText);
                        long processo = Convert.ToInt64(item["Processo"].InnerText);
                        long refeitorio = Convert.ToInt64(item["RefeitorioID"].InnerText);
                        int marcadas = Convert.ToInt32(item["Marcadas"].InnerText);
                        

                        bool multa = false;
                        // IsMulta is optional; when it is absent, empty or any text other than
                        // true in any letter case, multa stays false.
                        XmlElement multaRaw = item["IsMulta"];
                        if (multaRaw != null)
                        {
                            string m = item["IsMulta"].InnerText;
                            if (!string.IsNullOrEmpty(m))
                            {
                                m = m.ToUpper();
                                if (m == "TRUE")
                                    multa = true;
                            }
                        }

                        // When consumed meals are billed, a meal eaten without a booking is
                        // treated as a penalty whatever IsMulta says, or when it is absent.
                        if (acesso.SincRefeiMarcadasSIGE == false) {
                            if (marcadas == 0 && consumidas > 0) // é multa caso seja 
                            {
                                multa = true;
                            }
                                
                        }

                        

                        // The third argument is the canteen id, and the merge in GetRefeicoesSIGE
                        // rebuilds entries with TipoRefeicaoID in that same position.
                        refeicoes.Add(new RefeicoesConsumidas(processo, consumidas, refeitorio, multa, marcadas));
                    }


                }

            }

            return refeicoes;
        }


        /// <summary>
        /// Builds a SOAP 1.2 POST to Endereco that accepts text/xml and carries a token header
        /// generated fresh for each request.
        /// </summary>
        private HttpWebRequest CreateSOAPWebRequest()
        {

            HttpWebRequest sigeRequest = (HttpWebRequest)WebRequest.Create(Endereco);
            sigeRequest.ContentType = "application/soap+xml; charset=\"utf-8\"";
            sigeRequest.Accept = "text/xml";
            sigeRequest.Method = "POST";

            string user = "sigeuser";
            string password = "<SIGE_PASSWORD>";

            // GenerateToken reads the tick count at this moment, so each request built gets its
            // own timestamp.
            sigeRequest.Headers.Add("token", SigeAutentication.GenerateToken(user, password));

            return sigeRequest;

        }


        /// <summary>
        /// Builds the token header from a user name and password using HMAC with the _alg algorithm
        /// and a fixed salt. GenerateToken takes its key from GetHashedPassword.
        /// </summary>
        public class SigeAutentication
        {
            const string _alg = "HmacSHA256";

            const string _salt = "<SIGE_SALT>";

            public static string GenerateToken(string username, string password)
            {
                // Environment.TickCount counts milliseconds since system start, not wall-clock
                // time, and its text is sent as the timestamp.
                string timeStamp = Environment.TickCount.ToString();

                // The signed text is user:timestamp, for example user:123456 at a tick count of
                // 123456. The returned token is base64 of signature:user:timestamp, so the same
                // text follows the signature.
                string concatHash = String.Join(":", username, timeStamp);
                string signature = "";
                string payloadString;

                // Get a HMAC object
                using (System.Security.Cryptography.HMAC hmac = System.Security.Cryptography.HMAC.Create(_alg))
                {
                    // hash the concatenation of the username and timestamp with the hashed password as the key
                    hmac.Key = System.Text.Encoding.UTF8.GetBytes(GetHashedPassword(password));
                    // ComputeHash also stores the result in hmac.Hash, which is read next.
                    hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(concatHash));

                    // Convert the hash to a base64 string
                    signature = Convert.ToBase64String(hmac.Hash);

                    // Create a string in the format "username:timestamp"
                    payloadString = String.Join(":", username, timeStamp);
                }
                // Encode the signature and the user:timestamp string into a base64 string
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(String.Join(":", signature, payloadString)));
            }


            // Hash a password with the salt
            private static string GetHashedPassword(string password)
            {
                // The salt is used both as the HMAC key and as a suffix to the password, so a
                // given password always yields the same result.
                string alterPw = String.Join(":", password, _salt);
                using (System.Security.Cryptography.HMAC hmac = System.Security.Cryptography.HMAC.Create(_alg))
                {
                    hmac.Key = System.Text.Encoding.UTF8.GetBytes(_salt);
                    hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(alterPw));
                    // The base64 text of this hash, not its raw bytes, becomes the HMAC key in
                    // GenerateToken.
                    return Convert.ToBase64String(hmac.Hash);
                }
            }

        }


        /// <summary>
        /// Posts a GetAllRefeitorio request and maps the ID of each WSRefeitorio element in the
        /// reply to its Nome.
        /// </summary>
        public Dictionary<long, string> GetTipoRefeicoes() {

            Dictionary<long, string> refeicoes = new Dictionary<long, string>();

            HttpWebRequest request = CreateSOAPWebRequest();

            XmlDocument soapEnvelopeXml = new XmlDocument();
            soapEnvelopeXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>
            <soap12:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap12=""http://www.w3.org/2003/05/soap-envelope"">
            <soap12:Body>
            <GetAllRefeitorio xmlns=""http://tempuri.org/"" />
            </soap12:Body>
            </soap12:Envelope>");

            using (Stream stream = request.GetRequestStream())
            {
                soapEnvelopeXml.Save(stream);
            }

            // Get the response
            XmlDocument responseXML = new XmlDocument();

            using (WebResponse response = request.GetResponse())
            {
                using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                {
                    // Grab the response
                    string soapResult = rd.ReadToEnd();
                    responseXML.LoadXml(soapResult);


                    XmlNodeList nodeList = responseXML.GetElementsByTagName("WSRefeitorio");
                    foreach (XmlNode item in nodeList)
                    {
                        // The ID is parsed as a 32-bit int and widened to the long dictionary key.
                        int ident = Convert.ToInt32(item["ID"].InnerText);
                        string nome = item["Nome"].InnerText;
                        // Assigning through the indexer means a repeated ID keeps the last name,
                        // where Add would throw.
                        refeicoes[ident] = nome;
                    }


                }

            }

        return refeicoes;

        }



    }
     
}
