namespace Faturacao.DBASE.Models.Cliente
{
    #region <<Uses>>
    using ServiceStack.DataAnnotations;
    using System;
    using ServiceStack.OrmLite;
    #endregion

    [Schema("dbo")]
    [Alias("FATURACAO_AlunoEmailInstitucional")]
    public class AlunoEmailInstitucional : BaseModel
    {
        #region << Prop >> 

        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// Email institucional do aluno
        /// </summary>
        [Ignore]
        public string EmailInstitucional { get; set; }
        /// <summary>
        /// Nome aluno
        /// </summary>
        [Ignore]
        public string NomeAluno { get; set; }
        /// <summary>
        /// Num DE Processo
        /// </summary>
        [Ignore]
        public int NumProcesso { get; set; }
        /// <summary>
        /// identificador do aluno no ERP-Secundário
        /// </summary>
        public int IdAluno { get; set; }
        /// <summary>
        /// Flag para indicar ser envio do email institucional do aluno e encarregado de educação
        /// </summary>
        public bool EnvAmbos { get; set; }
        #endregion


        public AlunoEmailInstitucional()
        {

        }

        /// <summary>
        /// Sets both stored and non-stored fields, so an instance built here and saved keeps only
        /// ID, IdAluno and EnvAmbos.
        /// </summary>
        public AlunoEmailInstitucional(int ID, int IdAluno, bool EnvAmbos, int NumProcesso, string NomeAluno, string EmailInstitucional)
        {
            this.ID = ID;
            this.EnvAmbos = EnvAmbos;
            this.IdAluno = IdAluno;
            this.NomeAluno = NomeAluno;
            this.EmailInstitucional = EmailInstitucional;
            this.NumProcesso = NumProcesso;
        }

    }

}
