// Stand-in for the SIGE meals SOAP 1.2 web service (namespace http://tempuri.org/) that Services/SIGEservice calls:
// operations GetTotaisRefeicoesByDia and GetAllRefeitorio, with the HMAC "token" header checked. HttpListener on
// 127.0.0.1 on a free port; it answers from the canteens and daily meal totals that a test or the example hands it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Stubs
{
    public class SigeSoapServer : LoopbackServer
    {
        public class Refeitorio
        {
            public long ID { get; set; }
            public string Nome { get; set; }
        }

        /// <summary>Meals of one student (process) in one canteen on one day. IsMulta null: no IsMulta element is sent.</summary>
        public class TotalRefeicao
        {
            public DateTime Data { get; set; }
            public long Processo { get; set; }
            public long RefeitorioID { get; set; }
            public int Consumidas { get; set; }
            public int Marcadas { get; set; }
            public bool? IsMulta { get; set; }
        }

        static readonly XNamespace Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        readonly string _user, _password, _salt;
        readonly List<Refeitorio> _refeitorios;
        readonly List<TotalRefeicao> _totais;

        /// <summary>user, password and salt are those the client signs its token with.</summary>
        public SigeSoapServer(string user, string password, string salt, IEnumerable<Refeitorio> refeitorios, IEnumerable<TotalRefeicao> totais)
            : base("SIGE/WSRefeicoes.asmx/")
        {
            _user = user;
            _password = password;
            _salt = salt;
            _refeitorios = refeitorios.ToList();
            _totais = totais.ToList();
        }

        protected override void Fail(HttpListenerContext ctx, Exception ex) => Write(ctx, 500, Fault("soap12:Receiver", ex.Message));

        protected override void Handle(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST")
            {
                Write(ctx, 405, Fault("soap12:Sender", "Only POST is served"));
                return;
            }
            if (!TokenValido(ctx.Request.Headers["token"]))
            {
                Write(ctx, 401, Fault("soap12:Sender", "Invalid token"));
                return;
            }

            XDocument pedido;
            using (var rd = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                pedido = XDocument.Parse(rd.ReadToEnd());
            XElement operacao = pedido.Root?.Element(Soap12 + "Body")?.Elements().FirstOrDefault();
            if (operacao == null || operacao.Name.Namespace != Tempuri)
            {
                Write(ctx, 400, Fault("soap12:Sender", "No operation in the SOAP body"));
                return;
            }

            XElement resultado;
            switch (operacao.Name.LocalName)
            {
                case "GetTotaisRefeicoesByDia":
                    DateTime dia = DateTime.ParseExact(((string)operacao.Element(Tempuri + "Data") ?? "").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    resultado = new XElement(Tempuri + "GetTotaisRefeicoesByDiaResult",
                        _totais.Where(t => t.Data.Date == dia).Select(t => new XElement(Tempuri + "WSTotaisRefeicao",
                            new XElement(Tempuri + "Processo", t.Processo),
                            new XElement(Tempuri + "RefeitorioID", t.RefeitorioID),
                            new XElement(Tempuri + "Consumidas", t.Consumidas),
                            new XElement(Tempuri + "Marcadas", t.Marcadas),
                            t.IsMulta == null ? null : new XElement(Tempuri + "IsMulta", t.IsMulta.Value ? "true" : "false"))));
                    break;
                case "GetAllRefeitorio":
                    resultado = new XElement(Tempuri + "GetAllRefeitorioResult",
                        _refeitorios.Select(r => new XElement(Tempuri + "WSRefeitorio",
                            new XElement(Tempuri + "ID", r.ID),
                            new XElement(Tempuri + "Nome", r.Nome))));
                    break;
                default:
                    Write(ctx, 500, Fault("soap12:Sender", "Unknown operation " + operacao.Name.LocalName));
                    return;
            }

            Write(ctx, 200, Envelope(new XElement(Tempuri + (operacao.Name.LocalName + "Response"), resultado)));
        }

        /// <summary>The token is base64("signature:user:timestamp"), signature = HMAC-SHA256 of "user:timestamp"
        /// keyed with the salted password hash.</summary>
        bool TokenValido(string token)
        {
            if (string.IsNullOrEmpty(token))
                return false;
            string[] partes;
            try { partes = Encoding.UTF8.GetString(Convert.FromBase64String(token)).Split(':'); }
            catch (FormatException) { return false; }
            if (partes.Length != 3 || partes[1] != _user)
                return false;

            string hashPassword;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_salt)))
                hashPassword = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(_password + ":" + _salt)));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(hashPassword)))
                return partes[0] == Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(partes[1] + ":" + partes[2])));
        }

        static XDocument Envelope(XElement conteudo)
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(Soap12 + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap12", Soap12),
                    new XElement(Soap12 + "Body", conteudo)));
        }

        static XDocument Fault(string codigo, string texto)
        {
            return Envelope(new XElement(Soap12 + "Fault",
                new XElement(Soap12 + "Code", new XElement(Soap12 + "Value", codigo)),
                new XElement(Soap12 + "Reason", new XElement(Soap12 + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), texto))));
        }

        static void Write(HttpListenerContext ctx, int status, XDocument doc)
        {
            byte[] corpo;
            using (var ms = new MemoryStream())
            {
                using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    doc.Save(w);
                corpo = ms.ToArray();
            }
            Write(ctx, status, "application/soap+xml; charset=utf-8", corpo);
        }

    }
}
