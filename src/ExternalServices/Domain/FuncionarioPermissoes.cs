/*
 * Pairs an integer key and a name with a list of PermissaoFuncionario. The constructor sets zero,
 * an empty string and an empty list, so callers can add permissions at once.
 */
using System.Collections.Generic;
using ServiceStack.DataAnnotations;
using ServiceStack.Text;
using MilaLia.Core;

namespace Faturacao.ExternalServices.Domain
{
    public class FuncionarioPermissoes
    {
        public int FK_Funcionario { get; set; }
        public string Nome { get; set; }
        public List<PermissaoFuncionario> Permissoes { get; set; }

        public FuncionarioPermissoes()
        {
            FK_Funcionario = 0;
            Nome = "";
            this.Permissoes = new List<PermissaoFuncionario>();
        }
    }
}
