using Faturacao.DBASE.Models.Cliente;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.DBASE.Services.Cliente
{
    public partial class ClienteService
    {
        /// <summary>
        /// get registos AlunoCliente dos alunos da lista
        /// </summary>
        public List<AlunoCliente> GetClientesLstIdsAlunos(List<int> LstIdsAlunos)
        {
            return Get<AlunoCliente>(x => LstIdsAlunos.Contains(x.IdAluno));
        }

        /// <summary>
        /// get registo AlunoCliente do aluno, ou null
        /// </summary>
        public AlunoCliente GetClienteIdAluno(int IdAluno)
        {
            return Get<AlunoCliente>(x => x.IdAluno == IdAluno).FirstOrDefault();
        }

        /// <summary>
        /// Stores the customer code the invoicing service gave the student; a student with no link is left as is.
        /// </summary>
        public AlunoCliente AtualizaCodigoClienteAluno(int IdAluno, string Codigo, string Utilizador)
        {
            var aluno = GetClienteIdAluno(IdAluno);
            if (aluno == null)
                return null;
            aluno.Codigo = Codigo;
            return SaveClienteAluno(aluno, Utilizador);
        }

        public AlunoEmailInstitucional GetAlunoEmailInstitucionalIdAluno(int IdAluno)
        {
            return Get<AlunoEmailInstitucional>(x => x.IdAluno == IdAluno).FirstOrDefault();
        }

        /// <summary>
        /// As GetAlunosEmailInstitucional(), for the students of the list.
        /// </summary>
        public List<AlunoEmailInstitucional> GetAlunosEmailInstitucional(List<int> LstIdsAluno)
        {
            return GetAlunosEmailInstitucional().FindAll(x => LstIdsAluno.Contains(x.IdAluno));
        }

        /// <summary>
        /// get clienteContacto por codigoEntidade, ou null
        /// </summary>
        public ClienteContacto GetClienteContacto(string entidade)
        {
            return Get<ClienteContacto>(x => x.CodEntidade == entidade).FirstOrDefault();
        }

        public List<ClienteContacto> GetClientesContactos(List<string> lstEntidades)
        {
            return Get<ClienteContacto>(x => lstEntidades.Contains(x.CodEntidade));
        }
    }
}
