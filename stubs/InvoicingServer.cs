// Stand-in for the invoicing web services the library calls (not reachable here): SIGE (routes FaturacaoAPI/...),
// the ERP (routes api/Primavera/..., api/Testes, api/TestesBD) and the access service (api/acesso/...).
// An HttpListener on 127.0.0.1 (free port) that checks HTTP basic auth against the accounts a test or the example
// hands it (SetAcesso), keeps what the code posts (clients, products, families and subfamilies, documents with their
// lines and an assigned number, series, payment modes, user fields, CAE...) and answers reads from that and from the
// reference tables handed to it (SetReference: document types, VAT codes, banks, countries, company data...).
// Replies use the envelopes the code reads: ServerRequest (Dados/Success/Message/Details), SIGEResponse
// (Ok/Message/Value), the bare value, or the file bytes. Printing and report routes answer a one-page PDF written from
// the stored documents. The route table is in InvoicingServer.Rotas.cs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public partial class InvoicingServer : LoopbackServer
    {
        /// <summary>Envelope of a reply, as the calling code deserializes it.</summary>
        enum Env { ServerRequest, SIGE, Bare, Ficheiro }

        class Rota
        {
            public string Verbo;
            public string[] Partes;
            public Env Env;
            public bool Publica;
            /// <summary>The Message of a successful reply (the family writes answer an empty one: their callers take any text as an error).</summary>
            public string Sucesso;
            public Func<Pedido, object> Trata;
            public int Capturas => Partes.Count(x => x == "{}");
        }

        /// <summary>One request: the captured path parts, query, headers and JSON body.</summary>
        class Pedido
        {
            public List<string> A = new List<string>();
            public NameValueCollection Query, Headers;
            public JToken Body;
            public string Q(string nome) => Query[nome] ?? "";
            public string H(string nome) => Headers[nome] ?? "";
        }

        /// <summary>A refusal the route reports in its envelope (Success/Ok false and the message).</summary>
        class Falha : Exception
        {
            public Falha(string msg) : base(msg) { }
        }

        readonly Dictionary<string, string> acessos = new Dictionary<string, string>();
        readonly Dictionary<string, JToken> tabelas = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        readonly List<Rota> rotas = new List<Rota>();
        readonly object trinco = new object();
        long ultimoId;

        public InvoicingServer()
        {
            DefineRotas();
        }

        /// <summary>An account that may call the services (basic auth user = NIF, password = secret).</summary>
        public void SetAcesso(string nif, string secret)
        {
            lock (trinco) acessos[nif] = secret;
        }

        /// <summary>A read-only reference table (rows, a dictionary or a single value), e.g. "iva", "bancos", "paises".</summary>
        public void SetReference(string tabela, object linhas)
        {
            lock (trinco) tabelas[tabela] = linhas == null ? JValue.CreateNull() : JToken.FromObject(linhas);
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            var resp = ctx.Response;
            try
            {
                string caminho = ctx.Request.Url.AbsolutePath.Trim('/');
                string[] partes = caminho.Split('/').Select(Uri.UnescapeDataString).ToArray();
                Rota rota = null;
                var p = new Pedido { Query = ctx.Request.QueryString, Headers = ctx.Request.Headers };
                foreach (var r in rotas.Where(x => x.Verbo == ctx.Request.HttpMethod).OrderBy(x => x.Capturas))
                {
                    if (r.Partes.Length != partes.Length) continue;
                    var caps = new List<string>();
                    bool igual = true;
                    for (int i = 0; i < partes.Length && igual; i++)
                    {
                        if (r.Partes[i] == "{}") caps.Add(partes[i]);
                        else igual = string.Equals(r.Partes[i], partes[i], StringComparison.OrdinalIgnoreCase);
                    }
                    if (!igual) continue;
                    rota = r;
                    p.A = caps;
                    break;
                }
                if (rota == null)
                {
                    Write(ctx, (int)HttpStatusCode.NotFound, "text/plain", Encoding.UTF8.GetBytes("Rota desconhecida: " + caminho));
                    return;
                }
                if (!rota.Publica && !Autorizado(ctx.Request.Headers["Authorization"]))
                {
                    resp.AddHeader("WWW-Authenticate", "Basic");
                    Write(ctx, (int)HttpStatusCode.Unauthorized, "text/plain", Encoding.UTF8.GetBytes("Credenciais inválidas"));
                    return;
                }
                string corpo = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                p.Body = string.IsNullOrWhiteSpace(corpo) ? JValue.CreateNull() : JToken.Parse(corpo);

                object dados;
                bool ok = true;
                string msg = rota.Sucesso;
                lock (trinco)
                {
                    try { dados = rota.Trata(p); }
                    catch (Falha f) { dados = null; ok = false; msg = f.Message; }
                }
                if (rota.Env == Env.Ficheiro)
                {
                    Write(ctx, (int)HttpStatusCode.OK, "application/octet-stream", (byte[])dados ?? new byte[0]);
                    return;
                }
                JToken valor = dados == null ? JValue.CreateNull() : dados as JToken ?? JToken.FromObject(dados);
                JToken env = valor;
                if (rota.Env == Env.ServerRequest)
                    env = new JObject { ["Dados"] = valor, ["Success"] = ok, ["Message"] = msg, ["Details"] = ok ? "" : msg };
                else if (rota.Env == Env.SIGE)
                    env = new JObject { ["Ok"] = ok, ["Message"] = msg, ["Value"] = valor };
                Write(ctx, (int)HttpStatusCode.OK, "application/json", Encoding.UTF8.GetBytes(env.ToString(Formatting.None)));
            }
            catch (Exception e)
            {
                try { Write(ctx, (int)HttpStatusCode.InternalServerError, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch { }
            }
        }

        bool Autorizado(string cabecalho)
        {
            if (cabecalho == null || !cabecalho.StartsWith("Basic ")) return false;
            string par = Encoding.UTF8.GetString(Convert.FromBase64String(cabecalho.Substring(6)));
            int i = par.IndexOf(':');
            if (i < 0) return false;
            lock (trinco)
                return acessos.TryGetValue(par.Substring(0, i), out var s) && s == par.Substring(i + 1) && s != "";
        }

        void R(string verbo, string padrao, Env env, Func<Pedido, object> trata, bool publica = false, string sucesso = "Sucesso")
        {
            rotas.Add(new Rota { Verbo = verbo, Partes = padrao.Trim('/').Split('/'), Env = env, Trata = trata, Publica = publica, Sucesso = sucesso });
        }

        // ---- the kept collections and the reference tables ----

        JArray T(string nome)
        {
            if (!tabelas.TryGetValue(nome, out var t) || !(t is JArray))
                tabelas[nome] = t = new JArray();
            return (JArray)t;
        }

        JToken Ref(string nome) => tabelas.TryGetValue(nome, out var t) ? t.DeepClone() : JValue.CreateNull();

        IEnumerable<JObject> Linhas(string nome) => T(nome).OfType<JObject>();

        static string S(JToken o, string campo)
        {
            var t = o?.SelectToken(campo);
            return t == null || t.Type == JTokenType.Null ? "" : t is JValue ? (string)t : t.ToString(Formatting.None);
        }

        static bool Igual(JToken o, string campo, string valor) => string.Equals(S(o, campo), valor ?? "", StringComparison.OrdinalIgnoreCase);

        long NovoId() => ++ultimoId;

        /// <summary>Stores the row, replacing the one with the same key; returns the stored copy.</summary>
        JObject Guarda(string tabela, JObject linha, params string[] chave)
        {
            var t = T(tabela);
            var velha = t.OfType<JObject>().FirstOrDefault(x => chave.All(c => Igual(x, c, S(linha, c))));
            if (velha != null) t.Remove(velha);
            t.Add(linha);
            return linha;
        }

        int Apaga(string tabela, Func<JObject, bool> cond)
        {
            var fora = Linhas(tabela).Where(cond).ToList();
            foreach (var x in fora) T(tabela).Remove(x);
            return fora.Count;
        }

        static JArray Lista(IEnumerable<JToken> linhas) => new JArray(linhas.Select(x => x.DeepClone()));

        static List<string> Textos(JToken corpo) => corpo is JArray a ? a.Select(x => (string)x).ToList() : new List<string>();

        static DateTime Data(JToken o, string campo)
        {
            var t = o?.SelectToken(campo);
            return t != null && t.Type == JTokenType.Date ? (DateTime)t : DateTime.MinValue;
        }

        static DateTime DataTexto(string texto, DateTime vazio)
        {
            string[] formatos = { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss" };
            return DateTime.TryParseExact(texto, formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d
                : DateTime.TryParse(texto, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : vazio;
        }

        /// <summary>A PDF (one page, Helvetica) with the given lines; bytes as the code receives them.</summary>
        static byte[] Pdf(IEnumerable<string> linhas)
        {
            var texto = new StringBuilder("BT /F1 10 Tf 50 800 Td 14 TL\n");
            foreach (var l in linhas.Take(54))
                texto.Append('(').Append((l ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            texto.Append("ET");
            var enc = Encoding.Latin1;
            string conteudo = texto.ToString();
            var objs = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + enc.GetByteCount(conteudo) + " >>\nstream\n" + conteudo + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Length; i++)
            {
                offsets.Add(enc.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n");
            }
            int xref = enc.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objs.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objs.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return enc.GetBytes(pdf.ToString());
        }

        /// <summary>PDF bytes as a JSON list of numbers (ServerRequest&lt;List&lt;byte&gt;&gt;).</summary>
        static JArray Bytes(byte[] b) => new JArray(b.Select(x => (int)x));
    }
}
