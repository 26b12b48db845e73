/*
 * Stores the link between an aluno id and a Codigo. OrmLite maps it to dbo.FATURACAO_AlunoCliente,
 * with an auto-increment ID and audit columns.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Cliente
{
    /// <summary>
    /// classe para gerir a informaçao dos alunos e encarregados de educação
    /// </summary>
    [Alias("FATURACAO_AlunoCliente")]
    [Schema("dbo")]
    public class AlunoCliente : BaseModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// ModifiedOn and DeletedOn are nullable and stay null until set. CreatedOn falls back to
        /// DateTime.MinValue when it is not assigned.
        /// </summary>
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }


        public string Codigo { get; set; }
        public int IdAluno { get; set; }


        public AlunoCliente() : base()
        {

    }

        /// <summary>
        /// Sets only the three key fields. The audit fields and Deleted keep their defaults of
        /// null, MinValue and false.
        /// </summary>
        public AlunoCliente(
            int ID,
            int IdAluno,
            string Codigo
            ) : base()
        {
            this.ID = ID;
            this.Codigo = Codigo;
            this.IdAluno = IdAluno;
        }
    }
}
