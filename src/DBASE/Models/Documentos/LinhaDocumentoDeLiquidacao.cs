using System;
#if UCGERAL
using Faturacao.DAL;
#elif APPSERVICE
#endif
using Newtonsoft.Json;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;


namespace Faturacao.DBASE.Models.Documentos
{
    [Schema("dbo")]
    [Alias("FATURACAO_LinhaDocumentoDeLiquidacao")]
    public class LinhaDocumentoDeLiquidacao : BaseModel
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
        public int DocumentoDeLiquidacaoID { get; set; }
        public string ExternalID { get; set; }
        public string ExternalIDRecibo { get; set; }
        public double ValorRecebido { get; set; }
        public double ValorPendente { get; set; }
        public string TipoDocOrig { get; set; }
        public string SerieOrig { get; set; }
        public int NumDocOrig { get; set; }
        public string IdDocOrig { get; set; }

        public LinhaDocumentoDeLiquidacao()
        {
        }

        public LinhaDocumentoDeLiquidacao(int ID, string ExternalID, string ExternalIDRecibo, int DocumentoDeLiquidacaoID, double ValorRecebido, double ValorPendente, string TipoDocOrig, string SerieOrig, int NumDocOrig, string IdDocOrig)
        {
            this.ID = ID;
            this.ExternalID = ExternalID;
            this.ExternalIDRecibo = ExternalIDRecibo;
            this.DocumentoDeLiquidacaoID = DocumentoDeLiquidacaoID;
            this.ValorRecebido = ValorRecebido;
            this.ValorPendente = ValorPendente;
            this.TipoDocOrig = TipoDocOrig;
            this.SerieOrig = SerieOrig;
            this.NumDocOrig = NumDocOrig;
            this.IdDocOrig = IdDocOrig;
        }
    }
}
