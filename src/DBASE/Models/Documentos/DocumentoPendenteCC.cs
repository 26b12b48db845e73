using System;
#if UCGERAL
#elif APPSERVICE
#endif
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Documentos
{
    /// <summary>
    /// Esta tabela contem todos os documentos em divida no sistema à conta corrente. Não se destina a conter a lista de pagamentos efetuados.
    /// </summary>
    [Schema("dbo")]
    [Alias("FATURACAO_DocumentoPendenteCC")]
    public class DocumentoPendenteCC : BaseModel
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
        public double ValorTotal { get; set; }
        public bool Anulado { get; set; }
        public string CAE { get; set; }
        public string LinhaGuid { get; set; }
        public string ModoPag { get; set; }
        public string CondPag { get; set; }
        public DateTime? ModifiedOnExternal { get; set; }
        public DateTime? CreatedOnExternal { get; set; }
        public int IdAgenda { get; set; }

        public DocumentoPendenteCC()
        {
        }

        public DocumentoPendenteCC(int ID, string ExternalIDdoc, string CodEntidade, string NomeEntidade, string NIFEntidade, string TipoDoc,
                                   string TipoDocExternal, string Serie, int Numero, DateTime? DataDocumento, DateTime? DataVencimento,
                                   double ValorTotal, bool Anulado, string CAE, string LinhaGuid, string ModoPag, string CondPag, DateTime? CreatedOnExternal,
                                   DateTime? ModifiedOnExternal, int IdAgenda)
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
        }

        public string GetDescricaoDoc()
        {
            return TipoDocExternal + " " + Serie + "/" + Numero;
        }

        public void CheckDates()
        {
            if (DataDocumento != null && DataDocumento == DateTime.MinValue)
                DataDocumento = null;

            if (DataVencimento != null && DataVencimento ==DateTime.MinValue)
                DataVencimento = null;

            if (CreatedOnExternal != null && CreatedOnExternal == DateTime.MinValue)
                CreatedOnExternal = null;

            if (ModifiedOnExternal != null && ModifiedOnExternal == DateTime.MinValue)
                ModifiedOnExternal = null;
        }

    }
}
