// Stand-in for the payment gateways that can't be reached here: the IFThenPay payments service (getPaymentsJson),
// the MB WAY service (SetPedidoJSON, EstadoPedidosJSON), Eupago (token, multibanco/create, references/info) and
// IZIpay (token, references created, cancelled, listed). One HttpListener on 127.0.0.1 answers all of them; it keeps
// the references and MB WAY requests it is sent and reports a payment only after the test's own call marks it paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Gateways
{
    public class ReferenciaGateway
    {
        public string Gateway { get; set; }      // IFThenPay, Eupago, IZIpay
        public string Id { get; set; }
        public string Entidade { get; set; }
        public string Referencia { get; set; }
        public decimal Valor { get; set; }
        public string IdExterno { get; set; }
        public DateTime Criada { get; set; }
        public DateTime? PagaEm { get; set; }
        public bool Cancelada { get; set; }
    }

    public class PedidoMBWay
    {
        public string IdPedido { get; set; }
        public string MbWayKey { get; set; }
        public string Referencia { get; set; }
        public string Valor { get; set; }
        public string Telemovel { get; set; }
        public DateTime Registado { get; set; }
        public DateTime? PagoEm { get; set; }
    }

    public class GatewaysServer : LoopbackServer
    {
        private const string DataHora = "dd-MM-yyyy HH:mm:ss";
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private int _seq;

        public string UrlIfthenpayPagamentos => Url + "IfmbWS/IfmbWS.asmx/getPaymentsJson";
        public string UrlMBWay => Url + "ifthenpaymbw.asmx";
        public string UrlEupago => Url + "eupago";
        public string UrlIZIpay => Url + "izipay";

        /// <summary>Entity under which the Eupago stand-in issues its references (the test hands it).</summary>
        public string EntidadeEupago { get; set; } = "";

        public List<ReferenciaGateway> Referencias { get; } = new List<ReferenciaGateway>();
        public List<PedidoMBWay> PedidosMBWay { get; } = new List<PedidoMBWay>();

        /// <summary>A reference the gateway issued (Eupago, IZIpay) or an MB WAY request id, paid now.</summary>
        public void MarcaPago(string referenciaOuPedido)
        {
            lock (_lock)
            {
                var r = Referencias.FirstOrDefault(x => x.Referencia == referenciaOuPedido && !x.Cancelada);
                var p = PedidosMBWay.FirstOrDefault(x => x.IdPedido == referenciaOuPedido);
                if (r != null) r.PagaEm = DateTime.Now;
                else if (p != null) p.PagoEm = DateTime.Now;
                else throw new ArgumentException("Referência ou pedido desconhecido: " + referenciaOuPedido);
            }
        }

        /// <summary>A payment at an ATM of a reference made locally for IFThenPay (the gateway is not told of those).</summary>
        public void MarcaPagoIfthenpay(string entidade, string referencia, decimal valor, DateTime data)
        {
            lock (_lock)
                Referencias.Add(new ReferenciaGateway { Gateway = "IFThenPay", Id = (++_seq).ToString(), Entidade = entidade, Referencia = referencia.Replace(" ", ""), Valor = valor, Criada = data, PagaEm = data });
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath;
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            JObject json = body.TrimStart().StartsWith("{") ? JObject.Parse(body) : new JObject();
            lock (_lock)
            {
                if (path.EndsWith("/getPaymentsJson")) IfthenpayPagamentos(ctx);
                else if (path.EndsWith("/SetPedidoJSON")) MBWaySetPedido(ctx, json);
                else if (path.EndsWith("/EstadoPedidosJSON")) MBWayEstados(ctx, json);
                else if (path == "/eupago/api/auth/token" || path == "/izipay/oauth/token") Token(ctx, json);
                else if (path == "/eupago/clientes/rest_api/multibanco/create") EupagoCria(ctx, json);
                else if (path == "/eupago/api/management/v1.02/references/info") EupagoLista(ctx);
                else if (path.StartsWith("/izipay/api/referencias")) IZIpay(ctx, json, path.Substring("/izipay/api/referencias".Length).Trim('/'));
                else Envia(ctx, 404, "text/plain", "Rota desconhecida: " + path);
            }
        }

        private void IfthenpayPagamentos(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            var lst = new List<object>();
            // Any non-empty backoffice key is accepted here, whereas the real IFThenPay payments
            // service accepts only the backoffice key of an existing account.
            if (string.IsNullOrEmpty(q["chavebackoffice"]))
                lst.Add(new { CodigoErro = "1", MensagemErro = "Chave de backoffice inválida" });
            else
            {
                DateTime de = DateTime.ParseExact(q["dtHrInicio"], DataHora, CultureInfo.InvariantCulture);
                DateTime ate = DateTime.ParseExact(q["dtHrFim"], DataHora, CultureInfo.InvariantCulture);
                foreach (var r in Referencias.Where(x => x.Gateway == "IFThenPay" && x.Entidade == q["entidade"] && x.PagaEm >= de && x.PagaEm <= ate))
                    lst.Add(new { Entidade = r.Entidade, SubEntidade = q["subentidade"], Referencia = r.Referencia, Valor = Dinheiro(r.Valor), Id = r.Id, DtHrPagamento = r.PagaEm.Value.ToString(DataHora), Processamento = r.PagaEm.Value.ToString(DataHora), Terminal = "0", Tarifa = "0.00", ValorLiquido = Dinheiro(r.Valor), CodigoErro = "", MensagemErro = "" });
            }
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"https://www.ifthensoftware.com/\">" + JsonConvert.SerializeObject(lst) + "</string>";
            Envia(ctx, 200, "text/xml", xml);
        }

        private void MBWaySetPedido(HttpListenerContext ctx, JObject b)
        {
            string tel = (string)b["nrTelemovel"] ?? "";
            string agora = DateTime.Now.ToString(DataHora);
            // Any non-empty MB WAY key is accepted here; only the phone number's format is
            // checked. The real MB WAY service rejects keys it has not issued.
            if (string.IsNullOrEmpty((string)b["mbWayKey"]) || tel.Length != 9 || !tel.All(char.IsDigit))
            {
                Json(ctx, 200, new { IdPedido = "", Valor = (string)b["valor"], CodigoMoeda = "EUR", Estado = "999", DataHora = agora, MsgDescricao = "Chave MB WAY ou número de telemóvel inválido" });
                return;
            }
            var p = new PedidoMBWay { IdPedido = "MBW" + (++_seq), MbWayKey = (string)b["mbWayKey"], Referencia = (string)b["referencia"], Valor = (string)b["valor"], Telemovel = tel, Registado = DateTime.Now };
            PedidosMBWay.Add(p);
            Json(ctx, 200, new { IdPedido = p.IdPedido, Valor = p.Valor, CodigoMoeda = "EUR", Estado = "000", DataHora = agora, MsgDescricao = "Pedido registado" });
        }

        private void MBWayEstados(HttpListenerContext ctx, JObject b)
        {
            string key = (string)b["mbWayKey"];
            var estados = new List<object>();
            foreach (var id in (b["idspagamento"] as JArray ?? new JArray()).Select(x => (string)x))
            {
                var p = PedidosMBWay.FirstOrDefault(x => x.IdPedido == id && x.MbWayKey == key);
                if (p == null)
                    estados.Add(new { IdPedido = id, Estado = "NAO_EXISTE", MsgDescricao = "Pedido inexistente" });
                else
                    estados.Add(new { IdPedido = id, Estado = p.PagoEm.HasValue ? "PAGO" : "PENDENTE", DataHoraPedidoRegistado = p.Registado.ToString(DataHora), DataHoraPedidoAtualizado = (p.PagoEm ?? p.Registado).ToString(DataHora), MsgDescricao = p.PagoEm.HasValue ? "Pago" : "A aguardar pagamento" });
            }
            Json(ctx, 200, new { Estado = "000", DataHora = DateTime.Now.ToString(DataHora), MsgDescricao = "", EstadoPedidos = estados });
        }

        private void Token(HttpListenerContext ctx, JObject b)
        {
            string id = (string)b["client_id"], secret = (string)b["client_secret"];
            // Any non-empty client_id and client_secret get a token here, whereas the real Eupago
            // and IZIpay token endpoints check the credentials against a registered client.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(secret))
            {
                Json(ctx, 401, new { transactionStatus = "Rejected", code = "401", text = "Credenciais inválidas" });
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = id;
            Json(ctx, 200, new { transactionStatus = "Success", access_token = token });
        }

        private bool Autenticado(HttpListenerContext ctx)
        {
            string auth = ctx.Request.Headers["authorization"] ?? "";
            if (auth.StartsWith("Bearer ") && _tokens.ContainsKey(auth.Substring(7))) return true;
            Json(ctx, 401, new { transactionStatus = "Rejected", code = "401", text = "Token inválido" });
            return false;
        }

        private ReferenciaGateway Emite(string gateway, string entidade, string subentidade, decimal valor, string idExterno, out string erro)
        {
            string id = (++_seq).ToString();
            var g = new IFTHENPAY.Generator().Generate(entidade, subentidade, id, valor);
            erro = g.Message;
            if (!g.Success) return null;
            var r = new ReferenciaGateway { Gateway = gateway, Id = id, Entidade = entidade, Referencia = g.Result, Valor = valor, IdExterno = idExterno, Criada = DateTime.Now };
            Referencias.Add(r);
            return r;
        }

        private void EupagoCria(HttpListenerContext ctx, JObject b)
        {
            string erro = "Chave inválida";
            // Any non-empty key creates a reference here, whereas the real Eupago API accepts only
            // a key issued to an account.
            var r = string.IsNullOrEmpty((string)b["chave"]) ? null : Emite("Eupago", EntidadeEupago, "1", (decimal)b["valor"], (string)b["idExterna"], out erro);
            if (r == null)
                Json(ctx, 200, new { sucesso = false, estado = -1, resposta = erro });
            else
                Json(ctx, 200, new { sucesso = true, estado = 0, resposta = "OK", referencia = r.Referencia, valor = Dinheiro(r.Valor), entidade = r.Entidade });
        }

        private void EupagoLista(HttpListenerContext ctx)
        {
            if (!Autenticado(ctx)) return;
            string inicio = ctx.Request.QueryString["start_date"];
            DateTime de = inicio == null ? DateTime.MinValue : DateTime.ParseExact(inicio, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var lst = Referencias.Where(x => x.Gateway == "Eupago" && (x.PagaEm ?? x.Criada) >= de)
                .Select(x => new { reference = x.Referencia, amount = Dinheiro(x.Valor), datetime = (x.PagaEm ?? x.Criada).ToString("yyyy-MM-dd HH:mm:ss"), status = x.PagaEm.HasValue ? "paga" : "pendente", identifier = x.IdExterno, entity = x.Entidade });
            Json(ctx, 200, new { transactionStatus = "Success", code = "", text = "", referenceList = lst });
        }

        private void IZIpay(HttpListenerContext ctx, JObject b, string id)
        {
            if (!Autenticado(ctx)) return;
            string metodo = ctx.Request.HttpMethod;
            if (metodo == "POST")
            {
                var r = Emite("IZIpay", (string)b["entidade"], (string)b["subEntidade"], (decimal)b["valor"], (string)b["idExterno"], out string erro);
                if (r == null) Json(ctx, 400, new { mensagem = erro });
                else Json(ctx, 200, IZIpayItem(r));
            }
            else if (metodo == "DELETE")
            {
                var r = Referencias.FirstOrDefault(x => x.Gateway == "IZIpay" && x.Id == id);
                if (r == null || r.PagaEm.HasValue) { Json(ctx, r == null ? 404 : 409, new { mensagem = r == null ? "Referência inexistente" : "Referência já paga" }); return; }
                r.Cancelada = true;
                Json(ctx, 200, IZIpayItem(r));
            }
            else
            {
                var q = ctx.Request.QueryString;
                DateTime de = DateTime.ParseExact(q["de"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime ate = DateTime.ParseExact(q["ate"], "yyyy-MM-dd", CultureInfo.InvariantCulture).AddDays(1);
                var lst = Referencias.Where(x => x.Gateway == "IZIpay" && x.PagaEm >= de && x.PagaEm < ate).Select(IZIpayItem);
                Json(ctx, 200, new { referencias = lst });
            }
        }

        private static object IZIpayItem(ReferenciaGateway r)
        {
            return new { id = r.Id, entidade = r.Entidade, referencia = r.Referencia, valor = r.Valor, idExterno = r.IdExterno, estado = r.Cancelada ? "cancelada" : r.PagaEm.HasValue ? "paga" : "pendente", dataPagamento = r.PagaEm?.ToString("yyyy-MM-dd HH:mm:ss") };
        }

        private static string Dinheiro(decimal v) => v.ToString("0.00", CultureInfo.InvariantCulture);

        private static void Json(HttpListenerContext ctx, int status, object o) => Envia(ctx, status, "application/json", JsonConvert.SerializeObject(o));

        private static void Envia(HttpListenerContext ctx, int status, string tipo, string texto) => Write(ctx, status, tipo + "; charset=utf-8", Encoding.UTF8.GetBytes(texto));

    }
}
