// Stand-in for the invoicing web services (see InvoicingServer.cs): the routes the library calls, each tied to the
// collection it keeps or the reference table it reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public partial class InvoicingServer
    {
        const string P = "api/Primavera/", D2 = "api/Primavera/Documentosv2/", D4 = "api/Primavera/Documentosv4/", M = "api/Primavera/Mapasv2/";
        const string SC = "FaturacaoAPI/Clientes/", SD = "FaturacaoAPI/Documentos/", SP = "FaturacaoAPI/Produtos/";

        void DefineRotas()
        {
            // ---- access and connection ----
            R("GET", "api/Testes/1", Env.ServerRequest, p => "OK");
            R("GET", "api/acesso/nif/{}", Env.ServerRequest, p => acessos.ContainsKey(p.A[0]), publica: true);
            R("GET", "api/acesso/appPoolname", Env.ServerRequest, p => new Uri(Url).Authority, publica: true);
            R("GET", "api/acesso/recycleMe", Env.ServerRequest, p => "", publica: true);
            R("GET", D4 + "download/PrimaveraDLLs", Env.Ficheiro, p => Ref("PrimaveraDLLs").ToObject<byte[]>());
            R("POST", "api/TestesBD/consulta", Env.ServerRequest, p => Ref("consultaBD"));
            R("POST", P + "Configuracoes/CamposUtilizador/Criar", Env.ServerRequest,
                p => Lista(p.Body.OfType<JObject>().Select(c => Guarda("camposUtilizador", (JObject)c.DeepClone(), "Tabela", "NomeCampo"))));

            // ---- customers (ERP) ----
            R("POST", P + "Clientes/Get/Lista", Env.ServerRequest, p => Lista(Linhas("clientes").Where(c => Textos(p.Body).Contains(S(c, "CodEntidade")))));
            R("GET", P + "Clientes", Env.ServerRequest, p => Lista(Linhas("clientes")));
            R("GET", P + "Clientes/simples", Env.ServerRequest, p => new JArray(Linhas("clientes").Select(c =>
                new JObject { ["CodigoCliente"] = S(c, "CodEntidade"), ["Nome"] = S(c, "Nome"), ["Nif"] = S(c, "Nif") })));
            R("GET", P + "Clientes/{}", Env.ServerRequest, p => Linhas("clientes").FirstOrDefault(c => Igual(c, "CodEntidade", p.A[0]))?.DeepClone());
            R("GET", P + "Clientes/cf/{}", Env.ServerRequest, p => Linhas("clientes").FirstOrDefault(c => Igual(c, "Nif", p.A[0]))?.DeepClone());
            R("POST", P + "Clientes/Novo", Env.ServerRequest, p => GuardaCliente((JObject)p.Body).DeepClone());
            R("POST", P + "Clientes/gravar/Lista", Env.ServerRequest, p => Lista(p.Body.OfType<JObject>().Select(GuardaCliente)));
            R("DELETE", P + "Clientes/{}", Env.ServerRequest, p =>
            {
                if (Apaga("clientes", c => Igual(c, "Nif", p.A[0])) == 0) throw new Falha("Cliente " + p.A[0] + " não existe");
                return "";
            });
            R("POST", P + "Clientes/gravar/AlteraCodigoCliente", Env.ServerRequest, p =>
            {
                var c = Linhas("clientes").FirstOrDefault(x => Igual(x, "CodEntidade", S(p.Body, "Value1"))) ?? throw new Falha("Cliente não existe");
                c["CodEntidade"] = S(p.Body, "Value2");
                return S(p.Body, "Value2");
            });
            R("GET", P + "Clientes/Pendentes/{}", Env.ServerRequest, p => Pendentes(d => Igual(d, "Cliente.Nif", p.A[0])));
            R("GET", P + "Clientes/Pendentes/codigo/{}", Env.ServerRequest, p => Pendentes(d => Igual(d, "Cliente.CodEntidade", p.A[0])));
            R("GET", P + "Clientes/PendentesData/{}", Env.ServerRequest, p => Pendentes(d => NoPeriodo(d, p.H("datainicio"), p.H("datafim"))));

            // ---- families, subfamilies, products (ERP) ----
            R("GET", P + "Familias", Env.ServerRequest, p => Lista(Linhas("familias")));
            R("POST", P + "SetFamilia", Env.ServerRequest, p => Guarda("familias", (JObject)p.Body, "Familia").DeepClone(), sucesso: "");
            R("POST", P + "ApagarFamilia", Env.ServerRequest, p =>
            {
                if (Linhas("subfamilias").Any(s => Igual(s, "Familia", S(p.Body, "Familia")))) throw new Falha("A família tem subfamílias");
                return Apaga("familias", f => Igual(f, "Familia", S(p.Body, "Familia"))) + " família(s) apagada(s)";
            }, sucesso: "");
            R("GET", P + "SubFamilias", Env.ServerRequest, p => Lista(Linhas("subfamilias")));
            R("POST", P + "SetSubFamilia", Env.ServerRequest, p =>
            {
                if (!Linhas("familias").Any(f => Igual(f, "Familia", S(p.Body, "Familia")))) throw new Falha("Família " + S(p.Body, "Familia") + " não existe");
                return Guarda("subfamilias", (JObject)p.Body, "Familia", "SubFamilia").DeepClone();
            }, sucesso: "");
            R("POST", P + "ApagarSubFamilia", Env.ServerRequest, p =>
                Apaga("subfamilias", s => Igual(s, "Familia", S(p.Body, "Familia")) && Igual(s, "SubFamilia", S(p.Body, "SubFamilia"))) + " subfamília(s) apagada(s)", sucesso: "");
            R("POST", P + "Produtos/Get/Lista", Env.ServerRequest, p => Lista(Linhas("produtos").Where(x => Textos(p.Body).Contains(S(x, "Referencia")))));
            R("GET", P + "Produtos/GetLista", Env.ServerRequest, p => Lista(Linhas("produtos")));
            R("GET", P + "Produtos/Get/Todos", Env.ServerRequest, p => Lista(Linhas("produtos")));
            R("GET", P + "Produtos/{}", Env.ServerRequest, p => Linhas("produtos").FirstOrDefault(x => Igual(x, "Referencia", De64(p.A[0])))?.DeepClone());
            R("POST", P + "Produtos/Novo", Env.ServerRequest, p =>
            {
                var prod = (JObject)p.Body;
                if (S(prod, "Referencia") == "") throw new Falha("Produto sem referência");
                if (S(prod, "IdExterno") == "") prod["IdExterno"] = NovoId().ToString();
                return Guarda("produtos", prod, "Referencia").DeepClone();
            });
            R("DELETE", P + "Produtos/{}", Env.ServerRequest, p =>
            {
                string cod = De64(p.A[0]);
                if (ArtigoEmDocumentos(cod)) throw new Falha("O produto " + cod + " tem documentos certificados");
                if (Apaga("produtos", x => Igual(x, "Referencia", cod)) == 0) throw new Falha("Produto " + cod + " não existe");
                return "";
            });
            R("GET", P + "Produtos/ExistemDocumentosCertificadosArtigo/{}", Env.ServerRequest, p => ArtigoEmDocumentos(De64(p.A[0])));

            // ---- reports (ERP) ----
            R("GET", M + "Estatistica/{}", Env.ServerRequest, p => Bytes(Relatorio("Estatística " + p.Q("map"),
                Docs(d => Data(d, "DataDoc").Year.ToString() == p.A[0] && Data(d, "DataDoc").Month >= Int(p.Q("mesinicial")) && Data(d, "DataDoc").Month <= Int(p.Q("mesfinal")) && Inclui(d, p.Q("ia"))))));
            R("GET", M + "EstatisticaDatas", Env.ServerRequest, p => Bytes(Relatorio("Estatística " + p.H("map"),
                Docs(d => NoPeriodo(d, p.H("di"), p.H("df")) && Inclui(d, p.H("ia")) && (p.H("lstTipos") == "" || p.H("lstTipos").Contains("\"" + S(d, "TipoDocumento") + "\""))))));
            R("GET", M + "DocumentosVenda/Emitidos/{}", Env.ServerRequest, p => Bytes(Relatorio("Documentos de venda emitidos " + p.A[0],
                Docs(d => Data(d, "DataDoc").Year.ToString() == p.A[0] && DoCliente(d, p.Q("NifCliente")) && NoPeriodo(d, p.Q("di"), p.Q("df")) && Inclui(d, p.Q("ia"))))));
            R("GET", M + "AnaliseLiquidacoes/{}", Env.ServerRequest, p => Bytes(Relatorio("Análise de liquidações " + p.A[0],
                Docs(d => Data(d, "DataDoc").Year.ToString() == p.A[0] && DoCliente(d, p.Q("NifCliente")) && S(d, "Liquida") != ""))));
            R("GET", M + "DocumentosCC/Emitidos/{}", Env.ServerRequest, p => Bytes(Relatorio("Documentos de conta corrente " + p.A[0],
                Docs(d => Data(d, "DataDoc").Year.ToString() == p.A[0] && DoCliente(d, p.Q("NifCliente")) && NoPeriodo(d, p.Q("di"), p.Q("df"))))));
            R("GET", M + "Empresa", Env.ServerRequest, p => S(Ref("empresa"), "Nome"));
            R("GET", M + "Empresa/Dados", Env.ServerRequest, p => Ref("empresa"));
            R("GET", M + "Receitas", Env.ServerRequest, p => new JArray(Docs(d => Data(d, "DataDoc").Year == Int(p.H("Ano")) && Data(d, "DataDoc").Month == Int(p.H("Mes"))).Select(d =>
                new JObject { ["Referencia"] = S(d, "DescricaoDoc"), ["Descricao"] = S(d, "Cliente.Nome"), ["ValorOrig"] = Num(d, "TotalDocumento"),
                    ["ValorRecebido"] = Num(d, "TotalDocumento") - Num(d, "ValorPendente"), ["ValorPendente"] = Num(d, "ValorPendente"),
                    ["NumContribuinte"] = S(d, "Cliente.Nif"), ["Entidade"] = S(d, "Cliente.CodEntidade"), ["Iddoc"] = S(d, "IDdoc") })));
            R("GET", M + "MapaIVA", Env.ServerRequest, p => MapaIva(Docs(d => NoPeriodo(d, p.H("DataInicio"), p.H("DataFim")) && d.Value<bool?>("Anulado") != true && d["Liquida"] == null)));

            // ---- documents (ERP) ----
            foreach (var tipo in new[] { "FA", "FR", "NC", "ND", "FP" })
            {
                string t = tipo;
                R("POST", D2 + t, Env.ServerRequest, p => NovoDocumento((JObject)p.Body, t).DeepClone());
            }
            R("POST", D2 + "Pendentes", Env.ServerRequest, p => NovoDocumento((JObject)p.Body, "").DeepClone());
            R("POST", D4 + "DocumentosTesouraria", Env.ServerRequest, p => NovoDocumento((JObject)p.Body, "").DeepClone());
            R("POST", D2 + "Recibos", Env.ServerRequest, p => NovoRecibo(p.Body.OfType<JObject>().ToList(), p.H("tipodoc"), p.H("serie"), p.H("modopag"), DataTexto(p.H("datadoc"), DateTime.Today)).DeepClone());
            R("GET", D2 + "Dados/{}/{}/{}", Env.ServerRequest, p => Docs(d => Igual(d, "TipoDocumento", p.A[0]) && Igual(d, "Serie", p.A[1]) && Igual(d, "Numero", p.A[2])).FirstOrDefault()?.DeepClone());
            foreach (var imp in new[] { "{}", "FaturaRecibo/{}", "Pendentes/{}", "Recibos/{}", "ifthenpay/{}/{}/{}" })
                R("GET", D2 + imp, Env.ServerRequest, p => Bytes(Imprime(p.A[0])));
            foreach (var imp in new[] { "imprimir", "imprimirv2", "imprimirv2/FaturaRecibo", "imprimirv2/Pendentes" })
                R("POST", D2 + imp, Env.ServerRequest, p => Bytes(Imprime(S(p.Body, "IDDoc"))));
            R("POST", D2 + "Documentos/Anula", Env.ServerRequest, p => Anula(p.H("IdDoc")));
            R("POST", D2 + "Documentos/AnulaNotaLancamento", Env.ServerRequest, p => Anula(p.H("IdDoc")));
            R("POST", D2 + "Recibos/Anular", Env.ServerRequest, p => Anula(S(p.Body, "IDdoc")));
            R("POST", D2 + "Recibos/estornar", Env.ServerRequest, p => { Anula(S(p.Body, "IDdoc")); return Doc(S(p.Body, "IDdoc"))?.DeepClone(); });
            R("POST", D2 + "recuperar/AUL/FR", Env.ServerRequest, p => Doc(S(p.Body, "IDdoc"))?["DocLiquidacao"]?.DeepClone() ?? p.Body);
            R("POST", D2 + "verificar", Env.ServerRequest, p => new JArray(p.Body.OfType<JObject>().Select(g => Docs(d => Igual(d, "DocGuid", S(g, "Guid"))).FirstOrDefault())
                .Where(d => d != null).Select(d => new JObject { ["LinhaAgGuid"] = S(d, "DocGuid"), ["TipoDoc"] = S(d, "TipoDocumento"), ["Serie"] = S(d, "Serie"), ["Numero"] = Int(S(d, "Numero")),
                    ["IDdoc"] = S(d, "IDdoc"), ["Sucesso"] = true, ["Valor"] = Num(d, "TotalDocumento") })));
            R("GET", D2 + "ExtratoCC", Env.ServerRequest, p => Extrato(d => (p.Q("NIF") == "" || Igual(d, "Cliente.Nif", p.Q("NIF"))) && NoPeriodo(d, p.H("datainicio"), p.H("datafim"))));
            R("GET", D2 + "ExtratoCCGeral/{}", Env.ServerRequest, p => ExtratoPorCliente(d => Igual(d, "Cliente.Nif", p.A[0])));
            R("POST", D2 + "ExtratoCCGeral/v2", Env.ServerRequest, p => Extrato(d => Filtra(d, p.Body)));
            R("POST", D2 + "Historico", Env.ServerRequest, p => new JArray(Docs(d => Filtra(d, p.Body)).Select(Historico)));
            R("GET", D2 + "Agendas/Anoletivo/{}", Env.ServerRequest, p => new JArray(Docs(d => Int(S(d, "RefIdAgenda")) > 0 && S(d, "CDU_ANO") == p.A[0]).Select(Historico)));
            R("GET", D2 + "Pendentes/LinhasDocPendentes", Env.ServerRequest, p => LinhasDe(Docs(d => Num(d, "ValorPendente") > 0)));
            R("GET", D2 + "Pendentes/LinhasDocPendentes/{}", Env.ServerRequest, p => LinhasDe(Docs(d => Num(d, "ValorPendente") > 0 && Igual(d, "Cliente.Nif", p.A[0]))));
            R("GET", D2 + "LinhasDocumentos", Env.ServerRequest, p => LinhasDe(Docs(d => NoPeriodo(d, p.H("datainicio"), p.H("datafim")))));
            R("POST", D2 + "LinhasDocumentos/idsdoc", Env.ServerRequest, p => LinhasDe(Docs(d => Textos(p.Body).Contains(S(d, "IDdoc")))));
            R("GET", D2 + "Recibos/LinhasSemValores", Env.ServerRequest, p => LinhasLiquidacao(d => NoPeriodo(d, p.H("datainicio"), p.H("datafim"))));
            R("GET", D2 + "Liquidacoes", Env.ServerRequest, p => Liquidacoes(d => true));
            R("GET", D2 + "Liquidacoes/entidade/{}", Env.ServerRequest, p => Liquidacoes(d => Igual(d, "Cliente.CodEntidade", p.A[0])));
            R("GET", D2 + "LinhasLiquidacoes", Env.ServerRequest, p => LinhasLiquidacao(d => true));
            R("GET", D2 + "LinhasLiquidacoes/entidade/{}", Env.ServerRequest, p => LinhasLiquidacao(d => Igual(d, "Cliente.CodEntidade", p.A[0])));
            R("POST", D4 + "LinhasLiquidacoes/recibos", Env.ServerRequest, p => LinhasLiquidacao(d => Textos(p.Body).Contains(S(d, "IDdoc"))));
            R("POST", D4 + "LinhasLiquidacoes/documentos", Env.ServerRequest, p => LinhasLiquidacao(d => d["Liquida"] is JArray l && l.Any(x => Textos(p.Body).Contains((string)x))));
            R("POST", D4 + "Liquidacoes/documentos", Env.ServerRequest, p => new JArray(Liquidacoes(d => d["Liquida"] is JArray l && l.Any(x => Textos(p.Body).Contains((string)x)))
                .Select(r => new JObject { ["Recibo"] = r, ["LinhaRecibo"] = LinhasLiquidacao(d => Igual(d, "IDdoc", S(r, "IdRecibo"))) })));
            R("GET", D2 + "EstadoDocumentos", Env.ServerRequest, p => Estados(Docs(d => d.Value<bool>("Anulado"))));
            R("POST", D4 + "EstadoDocumentos", Env.ServerRequest, p => Estados(Docs(d => Textos(p.Body).Contains(S(d, "IDdoc")) && (d.Value<bool?>("Anulado") == true || Num(d, "ValorPendente") == 0))));
            R("POST", D2 + "GetValorPendente", Env.ServerRequest, p => new JArray(Docs(d => Textos(p.Body).Contains(S(d, "IDdoc"))).Select(d =>
                new JObject { ["IdDoc"] = S(d, "IDdoc"), ["Pendente"] = Num(d, "ValorPendente"), ["TotalDocumento"] = Num(d, "TotalDocumento") })));
            R("GET", D2 + "PendentesParaMultas", Env.ServerRequest, p => Pendentes(d => NoPeriodo(d, p.H("datainicio"), p.H("datafim")) && Data(d, "DataVencimento") < DateTime.Today));
            R("POST", D2 + "DataUtltimodocumentoPorSerie", Env.ServerRequest, p => new JArray(p.Body.OfType<JObject>().Select(s => new JObject
            {
                ["TipoDoc"] = S(s, "TipoDoc"), ["Serie"] = S(s, "Serie"),
                ["Data"] = Docs(d => Igual(d, "TipoDocumento", S(s, "TipoDoc")) && Igual(d, "Serie", S(s, "Serie"))).Select(d => Data(d, "DataDoc")).DefaultIfEmpty(new DateTime(1900, 1, 1)).Max()
            })));
            R("GET", D2 + "exp/saft", Env.ServerRequest, p => Bytes(Saft(Docs(d => NoPeriodo(d, p.Q("sdi"), p.Q("sdf")) && S(d, "Liquida") == ""))));
            R("GET", D2 + "exp/saftrecibos", Env.ServerRequest, p => Bytes(Saft(Docs(d => NoPeriodo(d, p.Q("sdi"), p.Q("sdf")) && S(d, "Liquida") != ""))));
            R("GET", D2 + "SAFT/DocumentoExportado/{}", Env.ServerRequest, p => Doc(p.A[0])?.Value<bool?>("ExportadoSAFT") ?? false);
            R("GET", D4 + "Vendas/TipoAutoLiquidacao//{}", Env.ServerRequest, p => Docs(d => Igual(d, "TipoDocumento", p.A[0])).Select(d => Data(d, "DataDoc")).DefaultIfEmpty().Max().ToString("yyyy-MM-dd"));
            R("GET", D4 + "Verificar/Vendas/emprocesso", Env.Bare, p => false);
            R("POST", D4 + "linhas/transformadas", Env.ServerRequest, p => LinhasDe(Docs(d => Textos(p.Body).Contains(S(d, "NumDocOriginal")))));
            R("POST", D4 + "DeclaracaoRendimentosAnual", Env.ServerRequest, p => Ref("declaracaoRendimentos"));
            R("POST", D4 + "requisicoes/lista", Env.ServerRequest, p => Ref("requisicoes"));

            // ---- series, document types, payment modes, VAT, banks, CAE, countries (ERP) ----
            R("GET", D2 + "Series/Lista", Env.ServerRequest, p => Lista(Linhas("series").Where(s => Igual(s, "Modulo", "V"))));
            R("GET", D2 + "SeriesRecibos/Lista", Env.ServerRequest, p => Lista(Linhas("series").Where(s => Igual(s, "Modulo", "R"))));
            R("GET", D4 + "SeriesTesouraria/Lista/{}", Env.ServerRequest, p => Lista(Linhas("series").Where(s => Igual(s, "TipoDoc", p.A[0]))));
            R("POST", D2 + "SeriesVendas/gravar", Env.ServerRequest, p => GuardaSerie((JObject)p.Body, "V"));
            R("POST", D2 + "SeriesRecibos/gravar", Env.ServerRequest, p => GuardaSerie((JObject)p.Body, "R"));
            R("POST", D2 + "SeriesPendentes/gravar", Env.ServerRequest, p => GuardaSerie((JObject)p.Body, "P"));
            R("POST", D4 + "credencial/comunicaoserie", Env.ServerRequest, p => { Guarda("credenciais", (JObject)p.Body); return "Credenciais gravadas"; });
            R("POST", D4 + "comunicaoserie/gravar", Env.ServerRequest, p => new JArray(p.Body.OfType<JObject>().Select(ComunicaSerie).Where(s => s != null)));
            R("POST", D4 + "comunicaoserie/lista", Env.ServerRequest, p => Lista(Linhas("series").Where(s => Int(S(s, "EstadoCom")) > 0
                && Data(s, "DataInicial") <= DataTexto(p.H("datafim"), DateTime.MaxValue) && Data(s, "DataFinal") >= DataTexto(p.H("datainicio"), DateTime.MinValue))));
            R("GET", D2 + "TipoDocNatureza", Env.ServerRequest, p => Lista(Linhas("tiposDocumento")));
            R("POST", D4 + "editar/tiposDocumentoCC", Env.ServerRequest, p => Guarda("tiposDocumento", (JObject)p.Body, "Documento").DeepClone());
            R("GET", D4 + "tiposDocumentoCC/getTipo/{}", Env.ServerRequest, p => Linhas("tiposDocumento").FirstOrDefault(t => Igual(t, "Documento", p.A[0]))?.DeepClone());
            R("GET", D4 + "tiposDocumentoCC/listaTipos", Env.ServerRequest, p => Ref("tiposDocumentoCC"));
            R("GET", D2 + "ModosPagamento", Env.ServerRequest, p => Lista(Linhas("modosPagamento")));
            R("POST", D4 + "movimentos/gravaModoPagamento", Env.ServerRequest, p => Guarda("modosPagamento", (JObject)p.Body, "CodMov").DeepClone());
            R("GET", D2 + "codigosIVA", Env.ServerRequest, p => Ref("iva"));
            R("GET", D2 + "ContasBancarias", Env.ServerRequest, p => Ref("bancos"));
            R("GET", D2 + "CAE", Env.ServerRequest, p => new JArray(Linhas("cae").Select(c => S(c, "Codigo"))));
            R("GET", D4 + "paises", Env.ServerRequest, p => Ref("paises"));
            R("GET", D4 + "Vendas/motivosEstorno", Env.ServerRequest, p => Ref("motivosEstorno"));
            R("GET", D4 + "moeda/arredondamento", Env.ServerRequest, p => Ref("casasDecimais"));

            // ---- SIGE ----
            R("GET", SC + "GetClientes", Env.Bare, p => Sige(Lista(Linhas("sige.clientes").Where(c => p.Q("value") == "" || Igual(c, "Codigo", p.Q("value"))))));
            R("GET", SC + "GetClientesByCodigo", Env.Bare, p => Sige(Lista(Linhas("sige.clientes").Where(c => Igual(c, "Codigo", p.Q("value"))))));
            R("GET", SC + "GetClientesByNIF", Env.Bare, p => Sige(Lista(Linhas("sige.clientes").Where(c => Igual(c, "NIF", p.Q("value"))))));
            R("POST", SC + "SaveUtilizador", Env.SIGE, p => new JArray(p.Body.OfType<JObject>().Select<JObject, JObject>(c =>
            {
                var velho = Linhas("sige.clientes").FirstOrDefault(x => Igual(x, "Codigo", S(c, "Codigo")));
                c["TerceiroID"] = velho != null ? velho["TerceiroID"] : NovoId();
                Guarda("sige.clientes", c, "Codigo");
                return null;
            }).Where(x => x != null)));
            R("POST", SC + "Delete", Env.SIGE, p => new JArray(Textos(p.Body).Where(id => Apaga("sige.clientes", c => Igual(c, "TerceiroID", id)) == 0).Select(id => "Cliente " + id + " não existe")));
            R("GET", SP + "GetProdutos", Env.Bare, p => Sige(Lista(Linhas("sige.produtos").Where(x => p.Q("codigo") == "" || Igual(x, "Codigo", p.Q("codigo"))))));
            R("POST", SP + "SaveProduto", Env.SIGE, p => new JArray(p.Body.OfType<JObject>().Select<JObject, JObject>(x =>
            {
                var velho = Linhas("sige.produtos").FirstOrDefault(v => Igual(v, "Codigo", S(x, "Codigo")));
                x["ProdutoID"] = velho != null ? velho["ProdutoID"] : NovoId();
                Guarda("sige.produtos", x, "Codigo");
                return null;
            }).Where(x => x != null)));
            R("POST", SP + "DeleteProduto", Env.SIGE, p =>
            {
                if (Apaga("sige.produtos", x => Igual(x, "ProdutoID", S(p.Body, "Value"))) == 0) throw new Falha("Produto não existe");
                return p.Body["Value"];
            });
            R("POST", SP + "GetPerfilFinanceiro", Env.SIGE, p => new JArray(Ref("perfisFinanceiros").OfType<JObject>().Where(x => Textos(p.Body).Contains(S(x, "Name")))));
            R("GET", SP + "GetFamilia", Env.Bare, p => Sige(new JArray(Linhas("sige.familias").Select(f => new JObject { ["ID"] = f["ID"], ["Name"] = f["Nome"] }))));
            R("POST", SP + "SaveOrUpdateFamilia", Env.SIGE, p =>
            {
                var f = (JObject)p.Body;
                if (Int(S(f, "ID")) == 0) f["ID"] = NovoId();
                return Guarda("sige.familias", f, "ID")["ID"];
            });
            R("GET", SP + "GetIDSectorIRSOutros", Env.Bare, p => Sige(Ref("sectorIRSOutros")));
            R("GET", SP + "GetIva", Env.Bare, p => Sige(Ref("iva")));
            R("GET", SD + "ExisteProdutoEmDocumentos", Env.Bare, p => Sige(Linhas("sige.documentos").Any(d => d["ProdutoList"] is JArray l && l.Any(x => Igual(x, "Codigo", p.Q("referenciaDoProduto"))))));
            R("GET", SD + "GetSeries", Env.Bare, p => Sige(new JArray(Linhas("sige.series").Where(s => Igual(s, "TiposDocumento", p.Q("TipoDocumento"))).Select(s => new JObject
            {
                ["Id"] = s["TipoDocumentoSerieID"], ["Nome"] = s["Nome"], ["Sigla"] = s["Sigla"], ["Codigo"] = s["CodigoDocumento"], ["DataInicio"] = s["DataInicio"],
                ["DataFim"] = s["DataFim"], ["TipoDocumento"] = s["CodigoDocumento"], ["refTipoDocumento"] = s["refTipoDocumento"],
                ["CodigoValidacao"] = s["CodigoValidacao"], ["EstadoComunicacaoAT"] = s["EstadoComunicacaoAT"]
            }))));
            R("GET", SD + "GetIDSerieBySiglaCodigoTipo", Env.Bare, p => Sige(Linhas("sige.series").Where(s => Igual(s, "Sigla", p.Q("sigla")) && Igual(s, "CodigoDocumento", p.Q("codigoDocumento"))
                && Igual(s, "TiposDocumento", p.Q("tipoDocumento"))).Select(s => s["TipoDocumentoSerieID"]).FirstOrDefault()));
            R("POST", SD + "SaveSerie", Env.SIGE, p =>
            {
                var s = (JObject)p.Body;
                if (Int(S(s, "TipoDocumentoSerieID")) == 0) s["TipoDocumentoSerieID"] = NovoId();
                return Guarda("sige.series", s, "TipoDocumentoSerieID")["TipoDocumentoSerieID"];
            });
            R("GET", SD + "GetIDTipoDocumentoByTipo", Env.Bare, p => Sige(new JArray(Ref("tiposDocumento").OfType<JObject>().Where(t => Igual(t, "Tipo", p.Q("tipoDocumento"))))));
            R("GET", SD + "GetTiposDocumento", Env.Bare, p => Sige(Ref("tiposDocumento")));
            R("GET", SD + "GetCAEs", Env.Bare, p => Sige(Lista(Linhas("cae"))));
            R("POST", SD + "SaveCAE", Env.SIGE, p =>
            {
                var c = (JObject)p.Body;
                if (Int(S(c, "ID")) == 0) c["ID"] = NovoId();
                return Guarda("cae", c, "Codigo")["ID"];
            });
            R("GET", SD + "GetModosPagamento", Env.Bare, p => Sige(Lista(Linhas("sige.modosPagamento"))));
            R("POST", SD + "SaveModoPagamento", Env.SIGE, p =>
            {
                long id = 0;
                foreach (var m in p.Body.OfType<JObject>())
                {
                    var velho = Linhas("sige.modosPagamento").FirstOrDefault(x => Igual(x, "Codigo", S(m, "Codigo")));
                    m["ModoPagamentoID"] = velho != null ? velho["ModoPagamentoID"] : NovoId();
                    id = (long)Guarda("sige.modosPagamento", m, "Codigo")["ModoPagamentoID"];
                }
                return id;
            });
            R("GET", SD + "GetBancos", Env.Bare, p => Sige(Ref("bancos")));
            R("POST", SD + "CriarDocumento", Env.SIGE, p => NovoDocumentoSige((JObject)p.Body).DeepClone());
            R("POST", SD + "CriarRecibo", Env.SIGE, p => NovoDocumentoSige((JObject)p.Body).DeepClone());
            R("POST", SD + "CriarRestituicao", Env.SIGE, p => NovoDocumentoSige((JObject)p.Body).DeepClone());
            R("POST", SD + "CancelarDocumento", Env.SIGE, p =>
            {
                var d = Linhas("sige.documentos").FirstOrDefault(x => Igual(x, "DocumentoID", S(p.Body, "DocumentoID") != "" ? S(p.Body, "DocumentoID") : S(p.Body, "ID")))
                    ?? throw new Falha("Documento não existe");
                d["Anulado"] = true;
                return d.DeepClone();
            });
            R("POST", SD + "DocToPDF", Env.Ficheiro, p =>
            {
                var d = Linhas("sige.documentos").FirstOrDefault(x => Igual(x, "DocumentoID", p.Q("ID")));
                return d == null ? null : Pdf(new[] { "Documento " + S(d, "Numero"), "Data: " + Data(d, "DataDoc").ToString("yyyy-MM-dd"), "Total: " + Num(d, "Total").ToString("0.00") });
            });
            R("POST", SD + "GerarSAFT", Env.SIGE, p => Url + SD + "SAFT?di=" + Data(p.Body, "DataInicial").ToString("yyyyMMdd") + "&df=" + Data(p.Body, "DataFinal").ToString("yyyyMMdd"));
            R("GET", SD + "SAFT", Env.Ficheiro, p => Saft(Linhas("sige.documentos").Where(d => Data(d, "DataDoc") >= DataTexto(p.Q("di"), DateTime.MinValue) && Data(d, "DataDoc") <= DataTexto(p.Q("df"), DateTime.MaxValue))));
            R("POST", SD + "GetDCGuidIdDocumentoRecuperacao", Env.SIGE, p =>
            {
                var r = new JObject();
                foreach (var d in Linhas("sige.documentos").Where(d => Textos(p.Body).Contains(S(d, "GuidRecuperacao")))) r[S(d, "GuidRecuperacao")] = d["DocumentoID"];
                return r;
            });
            R("POST", SD + "GetHistoricoDocumentos", Env.SIGE, p => new JArray(Linhas("sige.documentos").Where(d => Data(d, "DataDoc") >= Data(p.Body, "DataInicio")
                && (Data(p.Body, "DataFim") == DateTime.MinValue || Data(d, "DataDoc") <= Data(p.Body, "DataFim"))).Select(HistoricoSige)));
            R("POST", SD + "GetDocumentosPorPagarClientes", Env.SIGE, p => new JArray(Linhas("sige.documentos").Where(d => Num(d, "ValorPorPagar") > 0
                && (p.Body.Type != JTokenType.Array || Textos(p.Body).Contains(S(d, "ClienteId")))).Select(HistoricoSige)));
            R("POST", SD + "GetDocumentosPorPagarDocumentos", Env.SIGE, p => new JArray(Linhas("sige.documentos").Where(d => Num(d, "ValorPorPagar") > 0
                && Textos(p.Body).Contains(S(d, "DocumentoID"))).Select(HistoricoSige)));
            R("POST", SD + "GetDetalhes", Env.SIGE, p => new JArray(Linhas("sige.documentos").Where(d => p.Body.ToString().Contains(S(d, "DocumentoID")))
                .SelectMany(d => ((d["ProdutoList"] as JArray) ?? new JArray()).OfType<JObject>().Select(l => { var c = (JObject)l.DeepClone(); c["DocumentoID"] = d["DocumentoID"]; return c; }))));
            R("POST", SD + "GetDetalhesRecibo", Env.SIGE, p => new JArray(Linhas("sige.documentos").Where(d => Textos(p.Body).Contains(S(d, "DocumentoID")))
                .SelectMany(d => ((d["LinhasCC"] as JArray) ?? new JArray()).Select(l => l.DeepClone()))));
            R("POST", SD + "GetDetalhesReciboByDocumento", Env.SIGE, p => new JArray(Linhas("sige.documentos")
                .SelectMany(d => ((d["LinhasCC"] as JArray) ?? new JArray()).OfType<JObject>()).Where(l => Textos(p.Body).Contains(S(l, "refDocumento"))).Select(l => l.DeepClone())));
            R("POST", SD + "ComunicarSeries", Env.SIGE, p =>
            {
                var s = Linhas("sige.series").FirstOrDefault(x => p.Body.ToString().Contains("\"" + S(x, "TipoDocumentoSerieID") + "\"") || Igual(x, "TipoDocumentoSerieID", S(p.Body, "id")))
                    ?? throw new Falha("Série não existe");
                s["EstadoComunicacaoAT"] = 1;
                s["CodigoValidacao"] = "AT" + S(s, "TipoDocumentoSerieID");
                return S(s, "CodigoValidacao");
            });
            R("POST", SD + "GetSeriesComunicar", Env.SIGE, p => new JArray(Linhas("sige.series").Select(s => new JObject
            {
                ["ID"] = s["TipoDocumentoSerieID"], ["TipoDocumento"] = s["CodigoDocumento"], ["Serie"] = s["Sigla"], ["Descricao"] = s["Nome"],
                ["DataInicial"] = s["DataInicio"], ["DataFinal"] = s["DataFim"], ["Activa"] = s["Activa"], ["CodigoFiscal"] = s["CodigoValidacao"]
            })));
            R("POST", "FaturacaoAPI/Relatorios/Download", Env.Ficheiro, p => Relatorio(S(p.Body, "Value1"), Linhas("sige.documentos")
                .Where(d => Data(d, "DataDoc") >= Data(p.Body, "Value2.DataInicio") && (Data(p.Body, "Value2.DataFim") == DateTime.MinValue || Data(d, "DataDoc") <= Data(p.Body, "Value2.DataFim")))
                .Select(d => new JObject { ["DescricaoDoc"] = "Documento " + S(d, "Numero"), ["DataDoc"] = d["DataDoc"], ["TotalDocumento"] = d["Total"] })));
            R("GET", "FaturacaoAPI/Relatorios/GetDadosCabecalho", Env.Bare, p => Sige(Ref("empresa")));
        }

        static JObject Sige(JToken valor) => new JObject { ["Ok"] = true, ["Message"] = "Sucesso", ["Value"] = valor };

        static int Int(string s) => int.TryParse(s, out int i) ? i : 0;

        static double Num(JToken o, string campo) => double.TryParse(S(o, campo), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : 0;

        static string De64(string s)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }
            catch (FormatException) { return s; }
        }

        // ---- customers ----

        JObject GuardaCliente(JObject c)
        {
            if (S(c, "CodCliAtribuir") != "" && S(c, "CodEntidade") == "") c["CodEntidade"] = S(c, "CodCliAtribuir");
            if (S(c, "CodEntidade") == "")
            {
                var mesmo = Linhas("clientes").FirstOrDefault(x => S(c, "Nif") != "" && Igual(x, "Nif", S(c, "Nif")));
                c["CodEntidade"] = mesmo != null ? S(mesmo, "CodEntidade") : "C" + NovoId().ToString("D5");
            }
            return Guarda("clientes", c, "CodEntidade");
        }

        // ---- documents ----

        IEnumerable<JObject> Docs(Func<JObject, bool> cond) => Linhas("documentos").Where(cond);

        JObject Doc(string id) => Docs(d => Igual(d, "IDdoc", id)).FirstOrDefault();

        JObject NovoDocumento(JObject d, string tipo)
        {
            if (S(d, "TipoDocumento") == "") d["TipoDocumento"] = tipo;
            string tipoDoc = S(d, "TipoDocumento"), serie = S(d, "Serie");
            if (tipoDoc == "") throw new Falha("Tipo de documento inválido");
            if (d["LinhasDoc"] is JArray linhas && Num(d, "TotalDocumento") == 0)
                d["TotalDocumento"] = linhas.Sum(l => Num(l, "Valor"));
            d["IDdoc"] = Guid.NewGuid().ToString();
            d["Numero"] = Docs(x => Igual(x, "TipoDocumento", tipoDoc) && Igual(x, "Serie", serie)).Select(x => Int(S(x, "Numero"))).DefaultIfEmpty(0).Max() + 1;
            d["DescricaoDoc"] = tipoDoc + " " + serie + "/" + S(d, "Numero");
            d["DataGravacao"] = DateTime.Now;
            d["ValorPendente"] = tipo == "FR" || tipo == "FP" || d["Liquida"] != null ? 0 : Num(d, "TotalDocumento");
            if (tipo == "FR")
                d["DocLiquidacao"] = new JObject { ["TipoDocumento"] = "AUL", ["Serie"] = serie, ["Numero"] = d["Numero"], ["DataDoc"] = d["DataDoc"],
                    ["IDdoc"] = d["IDdoc"], ["DescricaoDoc"] = "AUL " + serie + "/" + S(d, "Numero"), ["TotalDocumento"] = d["TotalDocumento"] };
            T("documentos").Add(d);
            return d;
        }

        JObject NovoRecibo(List<JObject> liquidados, string tipoDoc, string serie, string modoPag, DateTime data)
        {
            var docs = liquidados.Select(x => Doc(S(x, "IDdoc")) ?? throw new Falha("Documento " + S(x, "IDdoc") + " não existe")).ToList();
            if (docs.Count == 0) throw new Falha("Sem documentos a liquidar");
            var rec = new JObject
            {
                ["TipoDocumento"] = tipoDoc, ["Serie"] = serie, ["ModoPag"] = modoPag, ["DataDoc"] = data, ["Cliente"] = docs[0]["Cliente"]?.DeepClone(),
                ["TotalDocumento"] = docs.Sum(x => Num(x, "ValorPendente")), ["Liquida"] = new JArray(docs.Select(x => S(x, "IDdoc")))
            };
            rec["LinhasDoc"] = new JArray(docs.Select(x => new JObject { ["Descricao"] = S(x, "DescricaoDoc"), ["Valor"] = Num(x, "ValorPendente"), ["IDDoc"] = S(x, "IDdoc") }));
            foreach (var x in docs) x["ValorPendente"] = 0;
            return NovoDocumento(rec, tipoDoc);
        }

        object Anula(string id)
        {
            var d = Doc(id) ?? throw new Falha("Documento " + id + " não existe");
            d["Anulado"] = true;
            return "Documento " + S(d, "DescricaoDoc") + " anulado";
        }

        byte[] Imprime(string id)
        {
            var d = Doc(id) ?? throw new Falha("Documento " + id + " não existe");
            var l = new List<string> { S(d, "DescricaoDoc") + (d.Value<bool?>("Anulado") == true ? " (ANULADO)" : ""), "Data: " + Data(d, "DataDoc").ToString("yyyy-MM-dd"),
                "Cliente: " + S(d, "Cliente.Nome") + " NIF " + S(d, "Cliente.Nif"), "" };
            foreach (var x in (d["LinhasDoc"] as JArray ?? new JArray()))
                l.Add(S(x, "Descricao") + "  " + Num(x, "Quantidade") + " x " + Num(x, "PrecoUnitario").ToString("0.00") + "  " + Num(x, "Valor").ToString("0.00"));
            l.Add("Total: " + Num(d, "TotalDocumento").ToString("0.00"));
            return Pdf(l);
        }

        byte[] Relatorio(string titulo, IEnumerable<JObject> docs) =>
            Pdf(new[] { titulo, "" }.Concat(docs.Select(d => S(d, "DescricaoDoc") + "  " + Data(d, "DataDoc").ToString("yyyy-MM-dd") + "  " + S(d, "Cliente.Nif") + "  " + Num(d, "TotalDocumento").ToString("0.00"))));

        static byte[] Saft(IEnumerable<JObject> docs) => Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><AuditFile><SourceDocuments>"
            + string.Concat(docs.Select(d => "<Invoice><InvoiceNo>" + S(d, "DescricaoDoc") + "</InvoiceNo><GrossTotal>" + Num(d, "TotalDocumento").ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "</GrossTotal></Invoice>"))
            + "</SourceDocuments></AuditFile>");

        static bool NoPeriodo(JObject d, string de, string ate) =>
            Data(d, "DataDoc") >= DataTexto(de, DateTime.MinValue) && Data(d, "DataDoc") <= DataTexto(ate, DateTime.MaxValue).Date.AddDays(1).AddTicks(-1);

        static bool DoCliente(JObject d, string nif) => string.IsNullOrEmpty(nif) || Igual(d, "Cliente.Nif", nif);

        static bool Inclui(JObject d, string anulados) => anulados == "1" || anulados.Equals("true", StringComparison.OrdinalIgnoreCase) || d.Value<bool?>("Anulado") != true;

        /// <summary>DadosFiltro: dates, entities, document types and ids.</summary>
        static bool Filtra(JObject d, JToken f)
        {
            if (Data(f, "DataInicio") != DateTime.MinValue && Data(d, "DataDoc") < Data(f, "DataInicio")) return false;
            if (Data(f, "DataFim") != DateTime.MinValue && Data(d, "DataDoc") > Data(f, "DataFim")) return false;
            if (f["IgnorarLstEntidades"]?.Value<bool>() != true && f["LstEntidades"] is JArray e && e.Count > 0 && !Textos(e).Contains(S(d, "Cliente.CodEntidade"))) return false;
            if (f["TiposDoc"] is JArray t && t.Count > 0 && !Textos(t).Contains(S(d, "TipoDocumento"))) return false;
            return !(f["LstIdsDoc"] is JArray i && i.Count > 0 && !Textos(i).Contains(S(d, "IDdoc")));
        }

        JArray Pendentes(Func<JObject, bool> cond) => new JArray(Docs(d => Num(d, "ValorPendente") > 0 && d.Value<bool?>("Anulado") != true && cond(d)).Select(d => new JObject
        {
            ["IdDoc"] = S(d, "IDdoc"), ["Documento"] = S(d, "DescricaoDoc"), ["Total"] = Num(d, "TotalDocumento"), ["Pendente"] = Num(d, "ValorPendente"),
            ["DataDoc"] = d["DataDoc"], ["DataVenc"] = d["DataVencimento"], ["Nif"] = S(d, "Cliente.Nif"), ["TipoDoc"] = S(d, "TipoDocumento"), ["Serie"] = S(d, "Serie"),
            ["Numero"] = Int(S(d, "Numero")), ["ValorAPagar"] = Num(d, "ValorPendente"), ["NomeCliente"] = S(d, "Cliente.Nome"), ["ModoPag"] = S(d, "ModoPag"),
            ["CodEntidade"] = S(d, "Cliente.CodEntidade"), ["NIFFaturacao"] = S(d, "Cliente.NIFFaturacao")
        }));

        /// <summary>-1 for a credit-nature document type (tiposDocumento, Natureza "C"): the ERP's statement signs those totals negative.</summary>
        double Sinal(JObject d) => Linhas("tiposDocumento").Any(t => Igual(t, "Documento", S(d, "TipoDocumento")) && Igual(t, "Natureza", "C")) ? -1 : 1;

        JArray Extrato(Func<JObject, bool> cond) => new JArray(Docs(cond).Select(d => new JObject
        {
            ["IdDoc"] = S(d, "IDdoc"), ["Documento"] = S(d, "DescricaoDoc"), ["Total"] = Sinal(d) * Num(d, "TotalDocumento"), ["Pendente"] = Num(d, "ValorPendente"),
            ["DataDoc"] = d["DataDoc"], ["DataVenc"] = d["DataVencimento"], ["Nif"] = S(d, "Cliente.Nif"), ["TipoDoc"] = S(d, "TipoDocumento"), ["Serie"] = S(d, "Serie"),
            ["Numero"] = Int(S(d, "Numero")), ["NomeCliente"] = S(d, "Cliente.Nome"), ["ModoPag"] = S(d, "ModoPag"), ["Anulado"] = d.Value<bool?>("Anulado") == true,
            ["CodEntidade"] = S(d, "Cliente.CodEntidade"), ["NIFFaturacao"] = S(d, "Cliente.NIFFaturacao")
        }));

        /// <summary>ContaCorrenteEstruturada: per customer NIF a header with the totals and one line per document with its running balance.</summary>
        JArray ExtratoPorCliente(Func<JObject, bool> cond) => new JArray(Docs(cond).GroupBy(d => S(d, "Cliente.Nif")).Select(g =>
        {
            double saldo = 0;
            var linhas = new JArray(g.Select(d =>
            {
                double v = d.Value<bool?>("Anulado") == true ? 0 : Sinal(d) * Num(d, "TotalDocumento");
                saldo += v;
                return new JObject { ["IdDoc"] = S(d, "IDdoc"), ["Documento"] = S(d, "DescricaoDoc"), ["TipoDoc"] = S(d, "TipoDocumento"), ["Serie"] = S(d, "Serie"),
                    ["Numero"] = Int(S(d, "Numero")), ["DataDoc"] = d["DataDoc"], ["Debito"] = Math.Max(v, 0), ["Credito"] = Math.Max(-v, 0), ["Saldo"] = saldo,
                    ["Pendente"] = Num(d, "ValorPendente"), ["NifCliente"] = g.Key, ["NomeCliente"] = S(d, "Cliente.Nome"), ["CodEntidade"] = S(d, "Cliente.CodEntidade") };
            }).ToList());
            return new JObject { ["LinhaCabecalho"] = new JObject { ["NifCliente"] = g.Key, ["NomeCliente"] = S(g.First(), "Cliente.Nome"), ["CodEntidade"] = S(g.First(), "Cliente.CodEntidade"),
                ["Debito"] = linhas.Sum(l => (double)l["Debito"]), ["Credito"] = linhas.Sum(l => (double)l["Credito"]), ["Saldo"] = saldo }, ["LinhasDetalhe"] = linhas };
        }));

        static JObject Historico(JObject d) => new JObject
        {
            ["Iddoc"] = S(d, "IDdoc"), ["Entidade"] = S(d, "Cliente.CodEntidade"), ["TipoDoc"] = S(d, "TipoDocumento"), ["NumDoc"] = Int(S(d, "Numero")), ["DataDoc"] = d["DataDoc"],
            ["DataVenc"] = d["DataVencimento"], ["ValorTotal"] = Num(d, "TotalDocumento"), ["ModoPag"] = S(d, "ModoPag"), ["Serie"] = S(d, "Serie"), ["TotalIva"] = Num(d, "TotalIva"),
            ["Anulado"] = d.Value<bool?>("Anulado") == true, ["NomeEnt"] = S(d, "Cliente.Nome"), ["ValorPendente"] = Num(d, "ValorPendente"),
            ["NIF"] = S(d, "Cliente.Nif")
        };

        JObject HistoricoSige(JObject d)
        {
            var cli = Linhas("sige.clientes").FirstOrDefault(c => Igual(c, "TerceiroID", S(d, "ClienteId")));
            var serie = Linhas("sige.series").FirstOrDefault(s => Igual(s, "TipoDocumentoSerieID", S(d, "refSerie")));
            return new JObject
            {
                ["DocumentoID"] = d["DocumentoID"], ["DescricaoDocumento"] = S(serie, "CodigoDocumento") + " " + S(serie, "Sigla") + "/" + S(d, "Numero"),
                ["CodigoTerceiro"] = S(cli, "Codigo"), ["CodigoTipoDocumento"] = S(serie, "CodigoDocumento"), ["Num"] = d["Numero"], ["Data"] = d["DataDoc"],
                ["DataVencimento"] = d["DataVencimento"], ["Total"] = d["Total"], ["SiglaSerie"] = S(serie, "Sigla"), ["Anulado"] = d.Value<bool?>("Anulado") == true,
                ["DataCriacao"] = d["DataCriacao"], ["UPD"] = d["DataCriacao"],
                ["NomeTerceiro"] = S(cli, "Nome"), ["NIF"] = S(cli, "NIF"), ["CAE"] = S(d, "CAE"), ["ValorPorPagar"] = Num(d, "ValorPorPagar")
            };
        }

        JObject NovoDocumentoSige(JObject d)
        {
            if (S(d, "refSerie") == "" || !Linhas("sige.series").Any(s => Igual(s, "TipoDocumentoSerieID", S(d, "refSerie")))) throw new Falha("Série inválida");
            d["DocumentoID"] = NovoId();
            d["DataCriacao"] = DateTime.Now;
            d["Numero"] = Linhas("sige.documentos").Where(x => Igual(x, "refSerie", S(d, "refSerie"))).Select(x => Int(S(x, "Numero"))).DefaultIfEmpty(0).Max() + 1;
            if (Num(d, "Total") == 0 && d["ProdutoList"] is JArray l) d["Total"] = l.Sum(x => Num(x, "Price") * Num(x, "Quantity"));
            d["ValorPorPagar"] = d.Value<bool?>("IsFaturaRecibo") == true || d["LinhasCC"] is JArray cc && cc.Count > 0 ? 0 : Num(d, "Total");
            foreach (var liq in (d["LinhasCC"] as JArray ?? new JArray()))
            {
                var orig = Linhas("sige.documentos").FirstOrDefault(x => Igual(x, "DocumentoID", S(liq, "refDocumento")));
                if (orig != null) orig["ValorPorPagar"] = Math.Max(0, Num(orig, "ValorPorPagar") - Num(liq, "Valor"));
            }
            T("sige.documentos").Add(d);
            return d;
        }

        JArray LinhasDe(IEnumerable<JObject> docs) => new JArray(docs.SelectMany(d => (d["LinhasDoc"] as JArray ?? new JArray()).OfType<JObject>().Select((l, i) => new JObject
        {
            ["Descricao"] = S(l, "Descricao"), ["TotalLinha"] = Num(l, "Valor"), ["TipoDoc"] = S(d, "TipoDocumento"), ["Serie"] = S(d, "Serie"), ["NumDoc"] = Int(S(d, "Numero")),
            ["ValorTotal"] = Num(d, "TotalDocumento"), ["Entidade"] = S(d, "Cliente.CodEntidade"), ["IdDoc"] = S(d, "IDdoc"), ["NIF"] = S(d, "Cliente.Nif"),
            ["Referencia"] = S(l, "Referencia"), ["RefProduto"] = S(l, "Referencia"), ["TaxaIva"] = Num(l, "TaxaIva"), ["IdLinha"] = S(d, "IDdoc") + "#" + i,
            ["Quantidade"] = Num(l, "Quantidade"), ["Desconto"] = Num(l, "Desconto"), ["Tag"] = S(l, "RefLinhaAgenda")
        })));

        JArray Liquidacoes(Func<JObject, bool> cond) => new JArray(Docs(d => S(d, "Liquida") != "" && cond(d)).Select(d => new JObject
        {
            ["NomeCli"] = S(d, "Cliente.Nome"), ["IdRecibo"] = S(d, "IDdoc"), ["Entidade"] = S(d, "Cliente.CodEntidade"), ["DataDoc"] = d["DataDoc"], ["TipoDoc"] = S(d, "TipoDocumento"),
            ["Serie"] = S(d, "Serie"), ["NumDoc"] = Int(S(d, "Numero")), ["Valor"] = Num(d, "TotalDocumento"), ["ModoPag"] = S(d, "ModoPag"), ["NIF"] = S(d, "Cliente.Nif")
        }));

        JArray LinhasLiquidacao(Func<JObject, bool> cond) => new JArray(Docs(d => S(d, "Liquida") != "" && cond(d)).SelectMany(r => (r["LinhasDoc"] as JArray ?? new JArray()).OfType<JObject>().Select(l =>
        {
            var orig = Doc(S(l, "IDDoc"));
            return new JObject
            {
                ["IdRecibo"] = S(r, "IDdoc"), ["id"] = S(r, "IDdoc"), ["Entidade"] = S(r, "Cliente.CodEntidade"), ["TipoDoc"] = S(r, "TipoDocumento"), ["Serie"] = S(r, "Serie"), ["NumDoc"] = Int(S(r, "Numero")),
                ["DataRecibo"] = r["DataDoc"], ["ValorRecibo"] = Num(r, "TotalDocumento"), ["ValorRecebido"] = Num(l, "Valor"), ["ValorPendente"] = Num(orig, "ValorPendente"),
                ["TipoDocOrig"] = S(orig, "TipoDocumento"), ["SerieOrig"] = S(orig, "Serie"), ["NumDocOrig"] = Int(S(orig, "Numero")), ["IdDoc"] = S(l, "IDDoc")
            };
        })));

        static JArray Estados(IEnumerable<JObject> docs) => new JArray(docs.Select(d => new JObject
        {
            ["Documento"] = S(d, "DescricaoDoc"), ["IdCabecDoc"] = S(d, "IDdoc"), ["Anulado"] = d.Value<bool?>("Anulado") == true,
            ["Estado"] = d.Value<bool?>("Anulado") == true ? "A" : Num(d, "ValorPendente") > 0 ? "P" : "T"
        }));

        static JArray MapaIva(IEnumerable<JObject> docs) => new JArray(docs.SelectMany(d => (d["LinhasDoc"] as JArray ?? new JArray()).OfType<JObject>().Select(l => new { d, l }))
            .GroupBy(x => S(x.d, "TipoDocumento") + "#" + Num(x.l, "TaxaIva")).Select(g => new JObject
            {
                ["TipoDoc"] = S(g.First().d, "TipoDocumento"), ["CodIva"] = S(g.First().l, "CodigoIva"), ["TaxaIva"] = Num(g.First().l, "TaxaIva"),
                ["Incidencia"] = g.Sum(x => Num(x.l, "Valor")), ["ValorIva"] = Math.Round(g.Sum(x => Num(x.l, "Valor") * Num(x.l, "TaxaIva") / 100), 2),
                ["Vendas"] = g.Sum(x => Num(x.l, "Valor"))
            }));

        bool ArtigoEmDocumentos(string cod) => Docs(d => d["LinhasDoc"] is JArray l && l.Any(x => Igual(x, "Referencia", cod))).Any();

        JObject GuardaSerie(JObject s, string modulo)
        {
            if (S(s, "TipoDoc") == "" || S(s, "Serie") == "") throw new Falha("Série sem tipo de documento ou código");
            s["Modulo"] = modulo;
            if (S(s, "IdExterno") == "") s["IdExterno"] = NovoId().ToString();
            return (JObject)Guarda("series", s, "TipoDoc", "Serie").DeepClone();
        }

        JObject ComunicaSerie(JObject docSerie)
        {
            var s = Linhas("series").FirstOrDefault(x => Igual(x, "TipoDoc", S(docSerie, "TipoDoc")) && Igual(x, "Serie", S(docSerie, "Serie")));
            if (s == null) return null;
            s["EstadoCom"] = 1;
            s["CodigoAT"] = "AT" + S(s, "IdExterno");
            return (JObject)s.DeepClone();
        }
    }
}
