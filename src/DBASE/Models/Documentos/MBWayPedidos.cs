/*
 * Maps one MB WAY payment request per row to the dbo.FATURACAO_MBWayPedidos table through OrmLite
 * attributes, tying the request id and phone number to a sales document's id, type, series and
 * number.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;

namespace Faturacao.DBASE.Models.Documentos
{
    [Alias("FATURACAO_MBWayPedidos")]
    [Schema("dbo")]
    public class MBWayPedidos : BaseModel
    {
        /// <summary>
        /// Generated by the database on insert, so instances built with either constructor carry 0
        /// until saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }
        public string IDdoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public string IdPedido { get; set; }
        public string NumTelm { get; set; }
        public double Valor { get; set; }
        public string Referencia { get; set; }
        public MBWayPedidos() { }
        /// <summary>
        /// Fills only document and request fields; audit fields keep defaults, so CreatedOn is
        /// DateTime.MinValue and Deleted false until set. Note idPedido comes second and telem
        /// last.
        /// </summary>
        public MBWayPedidos(string idDoc, string idPedido, string tipoDoc, string serie, int numDoc, double valor, string referencia, string telem)
        {            
            IDdoc = idDoc;
            IdPedido = idPedido;          
            TipoDoc = tipoDoc;
            Serie = serie;
            NumDoc = numDoc;
            Valor = valor;
            Referencia = referencia;
            NumTelm = telem;
        }
    }
}
