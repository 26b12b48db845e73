namespace Faturacao.DBASE.Models.Agenda
{
    #region << Uses >>

    using ServiceStack.DataAnnotations;
    using System;
    using ServiceStack.OrmLite;

    #endregion

    /// <summary>
    /// One billing record per student and school year, holding the tax number, payment frequency
    /// and discount used for that year.
    /// </summary>
    [Schema("dbo")]
    [Alias("FATURACAO_Agenda")]
    public class Agenda : BaseModel
    {
        [AutoIncrement]
        [PrimaryKey]
        public int ID { get; set; }          
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }
        public int AnoLetivo { get; set; }
        public string NIF { get; set; }
        public int IdAluno { get; set; }
        public string ConcurrencyToken { get; set; }
        /// <summary>
        /// Default 0 is applied by the database when the column is omitted, so a zero means no
        /// frequency set.
        /// </summary>
        [Default(typeof(int), "0")]
        public int Periodicidade { get; set; }
        [Default(typeof(int), "0")]
        public int IdDesconto { get; set; }

        public Agenda()
        {
            // Every new instance gets a fresh token, so two objects built for the same row never
            // share one.
            ConcurrencyToken = Guid.NewGuid().ToString();
        }
        public Agenda(int ID, int AnoLetivo, int IdAluno, string NIF)
        {
            this.ID = ID;
            this.AnoLetivo = AnoLetivo;
            this.NIF = NIF;
            this.IdAluno = IdAluno;
            ConcurrencyToken = Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Verifica se o aluno já tem documentos e alterou o NIF, retorna
        /// True se tem que apagar, false caso contrário
        /// </summary>
        public bool VerificaAlterouNifAlunoComDocumentos(string Nif, string CnnIdent, bool TemDocumentos)
        {
            //É true se foi adicionado documentos para o NIF antigo, no entanto editou-se o aluno e meteu-se um NIF diferente
            if (!TemDocumentos) return false;  //Se não existe nenhum documento não apaga nada
            // The comparison is exact and case-sensitive, so a NIF differing only in spacing or
            // null versus empty still counts as changed.
            if (NIF != Nif) return true;          //Aqui já existe documentos mas a NIF é diferente            
            return false;
        }

    }
}
