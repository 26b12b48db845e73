using System;
using System.Collections.Generic;
using System.IO;
using Faturacao.API.V1;
using Faturacao.DBASE;
using Faturacao.ExternalServices.Domain;
using Faturacao.Services;
using Microsoft.Data.Sqlite;

namespace Faturacao.Example
{
    /// <summary>The host's part: makes a database, sets the connections, starts the invoicing stand-in, calls a few jobs.</summary>
    public static class Program
    {
        const string Nif = "509000001", Secret = "exemplo";

        public static void Main()
        {
            // a new SQLite database made from src/DAL/Schema.sql
            string schema = AcimaDe(Directory.GetCurrentDirectory()) ?? AcimaDe(AppContext.BaseDirectory)
                ?? throw new FileNotFoundException("src/DAL/Schema.sql não encontrado");
            string ficheiro = Path.Combine(Path.GetTempPath(), "faturacao-exemplo-" + Guid.NewGuid().ToString("N") + ".db");
            string cnn = "Data Source=" + ficheiro;
            using (var db = new SqliteConnection(cnn))
            {
                db.Open();
                var cmd = db.CreateCommand();
                cmd.CommandText = File.ReadAllText(schema);
                cmd.ExecuteNonQuery();
            }
            Console.WriteLine("Base de dados: " + ficheiro);

            // the connection strings: every BdItem, the DBASE services, and an API constructor (runs the migrations)
            foreach (InovarMais.Core.Shared.BdItem bd in Enum.GetValues(typeof(InovarMais.Core.Shared.BdItem)))
                InovarMais.Core.SQL.SetConnectionString(bd, cnn);
            BaseService.CheckConnection(cnn);
            var acessos = new AcessoAoServico(cnn);

            // the invoicing services' stand-in, with the school's account, and the access settings pointed at it
            using (var servico = new Stubs.InvoicingServer())
            {
                servico.SetAcesso(Nif, Secret);
                Properties.Settings.Default["UrlAcessoPrimavera"] = servico.Url;
                Properties.Settings.Default["UrlAcessoSIGE"] = servico.Url;

                // access settings saved and read back (the default document types are added on the first read)
                acessos.Save(new AcessoServico(0, Nif, Secret, servico.Url, false, false) { EmailEscola = "secretaria@escola.example" });
                var acesso = acessos.Get(1);
                Console.WriteLine("Acesso 1: NIF " + acesso.Nif + ", " + acesso.WsUrl + ", " + acesso.TipoDocs.Count + " tipos de documento ("
                    + string.Join(" ", acesso.TipoDocs.ConvertAll(t => t.CodTipoDoc)) + ")");

                // a family and a subfamily, first in the invoicing service, then locally
                var familias = new FamiliasService(cnn);
                string erro = familias.GravaFamilia(new Familias { Familia = "PROP", Descricao = "Propinas" })
                    + familias.GravaSubFamilia(new SubFamilias { Familia = "PROP", SubFamilia = "MENS", Descricao = "Mensalidades" });
                Console.WriteLine("Famílias: " + string.Join(", ", familias.GetFamilias().ConvertAll(f => f.Familia + " " + f.Descricao))
                    + "; subfamílias de PROP: " + string.Join(", ", familias.GetSubFamilias("PROP").ConvertAll(s => s.SubFamilia + " " + s.Descricao))
                    + (erro == "" ? "" : " (erro: " + erro + ")"));

                // a product saved, read back by reference, pushed to the ERP
                var artigos = new ArtigosServicos(cnn);
                int idProduto = artigos.Save(new Artigos { Referencia = "MENS", Descricao = "Mensalidade", Preco = 120, Familia = "PROP", SubFamilia = "MENS" });
                var produto = artigos.Get("MENS");
                List<string> recusas = new ProdutosService(cnn).CriaProdutosNoPrimavera();
                var noErp = new ExternalServices.WebServiceFaturacao.Produtos.ProdutosBase(acesso).GetProduto("MENS", out _);
                Console.WriteLine("Produto " + produto.Id + ": " + produto.Referencia + " " + produto.Descricao + " " + produto.Preco + " EUR; no ERP: "
                    + (recusas.Count == 0 ? noErp.Referencia + " " + noErp.Descricao + " " + noErp.Preco + " EUR" : string.Join("; ", recusas)));

                // a payment plan with the product, read back
                var planos = new PlanosDePagamento(cnn);
                int idPlano = planos.Save(new PlanoPagamento(0, "Plano 2024/25", 2024, new List<LinhasPlano>
                    { new LinhasPlano { IdProduto = idProduto, Descricao = "Mensalidade de setembro", Valor = 120, DataFaturacaoEsperada = new DateTime(2024, 9, 1) } }));
                var plano = planos.Get(idPlano);
                Console.WriteLine("Plano " + plano.Id + ": " + plano.Nome + ", " + plano.LinhasPlano.Count + " linha(s), produto " + idProduto
                    + (artigos.PodeApagar(idProduto) ? " pode" : " não pode") + " ser apagado");
            }
        }

        /// <summary>src/DAL/Schema.sql in the folder or one of its parents.</summary>
        static string AcimaDe(string pasta)
        {
            for (; pasta != null; pasta = Path.GetDirectoryName(pasta))
                if (File.Exists(Path.Combine(pasta, "src", "DAL", "Schema.sql")))
                    return Path.Combine(pasta, "src", "DAL", "Schema.sql");
            return null;
        }
    }
}
