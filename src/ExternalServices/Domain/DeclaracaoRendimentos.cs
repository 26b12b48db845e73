/*
 * Carries the data for an income declaration: the company details plus one Detalhe per person.
 * Each Detalhe holds described amount lines and their rounded total. Only the Detalhe constructor
 * that takes a list computes Total. Code that changes Linhas afterwards has to call CalculaTotal
 * to refresh it.
 */
using Faturacao.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Classe que contém dados para preenchimento da declaração.
    /// </summary>
    public class DeclaracaoRendimentos
    {
        public DadosEmpresa Empresa { get; set; }
        public List<Detalhe> Dados { get; set; }

        public DeclaracaoRendimentos()
        {
            // Starts with an all-empty company record and an empty list, so callers can fill them
            // in without null checks.
            Empresa = new DadosEmpresa("", "", "", "", "", "", "", 0, "", "", "");
            Dados = new List<Detalhe>();
        }
        public DeclaracaoRendimentos(DadosEmpresa Empresa, List<Detalhe> Dados)
        {
            this.Empresa = Empresa;
            this.Dados = Dados;
        }
        public class Detalhe
        {
            public string Nome { get; set; }
            public string Entidade { get; set; }
            public string NIF { get; set; }
            public List<LinhasDetalhes> Linhas { get; set; }
            public decimal Total { get; set; }
            public Detalhe()
            {
                Linhas = new List<LinhasDetalhes>();
            }

            public Detalhe(string Nome, string Entidade, string NIF, List<LinhasDetalhes> Linhas)
            {
                this.Nome = Nome;
                this.Entidade = Entidade;
                this.NIF = NIF;
                this.Linhas = Linhas;
                // Linhas must not be null here, because Sum throws on a null list.
                CalculaTotal();
            }

            public void CalculaTotal()
            {
                // Sums Valor over all lines and rounds the result to 2 places through
                // Utils.Arredonda. An empty list gives 0.
                Total = Utils.Arredonda(Linhas.Sum(x => x.Valor), 2);
            }
        }

        public class LinhasDetalhes
        {
            public string Descricao { get; set; }
            public decimal Valor { get; set; }
            public decimal AcertoArred { get; set; }
            public decimal ValorOrigSemAcerto { get; set; }

            public LinhasDetalhes()
            {

            }
            public LinhasDetalhes(string Descricao, decimal Valor)
            {
                this.Descricao = Descricao;
                this.Valor = Valor;
                // Keeps the value first given, so Valor can be adjusted later while the original
                // is preserved. AcertoArred starts at 0.
                ValorOrigSemAcerto = Valor;
            }
        }
    }
}
