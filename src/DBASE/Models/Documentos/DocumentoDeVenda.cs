using System;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Documentos
{
    /// <summary>
    /// Documento de venda da tabela do Primavera DocVendas
    /// </summary>
    [Schema("dbo")]
    [Alias("FATURACAO_DocumentoDeVenda")]
    public class DocumentoDeVenda: BaseModel
    {
        [AutoIncrement]
        [PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// Utilizador que criou
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Esta data serve para assinalar a data em que o documento foi criado no sistema local
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Utilizador que modificou
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Esta data serve para assinalar a data em que o documento foi modificado no sistema local
        /// </summary>
        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Utilizador que eliminou
        /// </summary>
        public string DeletedBy { get; set; }

        /// <summary>
        /// Esta data serve para assinalar a data em que o documento foi eliminado no sistema local
        /// </summary>
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Esta variavel serve para assinalar se o documento foi eliminado no sistema local
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Indica o ID do registo na BD externa
        /// </summary>
        public string ExternalIDdoc { get; set; }

        public string CodEntidade { get; set; }

        public string NomeEntidade { get; set; }

        public string NIFEntidade { get; set; }

        public string TipoDoc { get; set; }

        public string TipoDocExternal { get; set; }

        public string Serie { get; set; }

        public int Numero { get; set; }

        public DateTime? DataDocumento { get; set; }

        public DateTime? DataVencimento { get; set; }

        /// <summary>
        /// ValorTotal is a double, so totals carry binary rounding and are not exact decimal
        /// amounts.
        /// </summary>
        public double ValorTotal { get; set; }

        /// <summary>
        /// Indica se o documento esta anulado (1-true O-false)
        /// </summary>
        public bool Anulado { get; set; }

        public string CAE { get; set; }

        /// <summary>
        /// Guuid necessario para criar o PDF deste documento  
        /// </summary>
        public string LinhaGuid { get; set; }

        public string ModoPag { get; set; }

        public string CondPag { get; set; }

        public DateTime? ModifiedOnExternal { get; set; }

        public DateTime? CreatedOnExternal { get; set; }

        public DocumentoDeVenda() { }

        /// <summary>
        /// Every persisted column except the audit fields is set from its parameter, including ID.
        /// A caller that passes 0 lets the database assign the key.
        /// </summary>
        public DocumentoDeVenda(int ID, string ExternalIDdoc, string CodEntidade, string NomeEntidade,
            string NIFEntidade, string TipoDoc, string TipoDocExternal, string Serie,
            int Numero, DateTime? DataDocumento, DateTime? DataVencimento, double ValorTotal, bool Anulado, string CAE, string LinhaGuid, string ModoPag, string CondPag, DateTime? CreatedOnExternal, DateTime? ModifiedOnExternal, int IdAgenda, string AnoEscolar, string Turma, bool NotaPagamento)
        {
            this.ID = ID;
            this.ExternalIDdoc = ExternalIDdoc;
            this.CodEntidade = CodEntidade;
            this.NomeEntidade = NomeEntidade;
            this.NIFEntidade = NIFEntidade;
            this.TipoDoc = TipoDoc;
            this.TipoDocExternal = TipoDocExternal;
            this.Serie = Serie;
            this.Numero = Numero;
            this.DataDocumento = DataDocumento;
            this.DataVencimento = DataVencimento;
            this.ValorTotal = ValorTotal;
            this.Anulado = Anulado;
            this.CAE = CAE;
            this.LinhaGuid = LinhaGuid;
            this.ModoPag = ModoPag;
            this.CondPag = CondPag;
            this.ModifiedOnExternal = ModifiedOnExternal;
            this.CreatedOnExternal = CreatedOnExternal;
            this.IdAgenda = IdAgenda;
            this.AnoEscolar = AnoEscolar;
            this.Turma = Turma;
            this.NotaPagamento = NotaPagamento;
        }

        /// <summary>
        /// Builds a label such as TipoDoc "X", Serie "S", Numero 7 giving "X S/7". The external
        /// type wins whenever it is non-empty. A null Serie leaves the slot empty, giving "X /7".
        /// </summary>
        public string GetDescricaoDoc()
        {
            if (string.IsNullOrEmpty(TipoDocExternal))
            {
                return TipoDoc + " " + Serie + "/" + Numero;
            }
            else
                return TipoDocExternal + " " + Serie + "/" + Numero;
        }

        /// <summary>
        /// Este metodo serve para definir a data como null
        /// </summary>
        public void CheckDates()
        {
            // DateTime.MinValue is the value an unset DateTime holds, so it is treated as having
            // no date. For example, a DataDocumento of 0001-01-01 becomes null and is stored as
            // NULL. Call this before saving dates that come from the external system.
            if (DataDocumento ==null || DataDocumento== DateTime.MinValue)
            {
                DataDocumento = null;
            }
            if (DataVencimento == null || DataVencimento== DateTime.MinValue)
            {
                DataVencimento = null;
            }
            if (CreatedOnExternal == null || CreatedOnExternal == DateTime.MinValue)
            {
                CreatedOnExternal = null;
            }
            if (ModifiedOnExternal == null  || ModifiedOnExternal == DateTime.MinValue)
            {
                ModifiedOnExternal = null;
            }
        }

        /// <summary>
        /// Id da Agenda quando o documento e emitido para uma aula
        /// </summary>
        public int IdAgenda { get; set; }

        /// <summary>
        /// Ano escolar quando o documento é emitido para uma aula ou protocolo
        /// </summary>
        public string AnoEscolar { get; set; }

        /// <summary>
        /// Turma quando o documento e emitido para uma aula ou protocolo
        /// </summary>
        public string Turma { get; set; }

        /// <summary>
        /// The column default of 0 applies to rows inserted without this column, such as rows that
        /// existed before the column was added. Objects built in code still default to false.
        /// </summary>
        [Default(typeof(bool), "0")]
        public bool NotaPagamento { get; set; }

       

    }

}
