/*
 * Maps a document record to the dbo.FATURACAO_DocumentoDeLiquidacao table through ServiceStack
 * OrmLite. It holds audit columns, fields copied from an external document (IDs, customer, type,
 * series, number, value, payment mode, external timestamps), an agenda id and two reversal
 * columns. Both constructors set IdEstornoGerado to an empty string. CheckDates turns
 * DateTime.MinValue into null for the three nullable dates, and the service calls it before every
 * save.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Documentos
{
    /// <summary>
    /// The table name comes from Alias, not from the class name, so renaming the class leaves the
    /// mapped table unchanged.
    /// </summary>
    [Alias("FATURACAO_DocumentoDeLiquidacao")]
    [Schema("dbo")]
    public class DocumentoDeLiquidacao : BaseModel
    {
        /// <summary>
        /// Each backing field is exposed by a plain get/set property with no validation, so any
        /// value, including null strings, reaches the database as set.
        /// </summary>
        private int _ID;
        private string _CreatedBy;
        private DateTime _CreatedOn;
        private string _ModifiedBy;
        private DateTime? _ModifiedOn;
        private string _DeletedBy;
        private DateTime? _DeletedOn;
        private bool _Deleted;
        private string _ExternalIDRecibo;
        private string _NomeCliente;
        private string _CodEntidade;
        private string _NIF;
        private DateTime? _DataDoc;
        private string _TipoDoc;
        private string _Serie;
        private int _NumDoc;
        private double _Valor;
        private string _ModoPag;
        private string _Obs;
        private DateTime? _CreatedOnExternal;
        private DateTime? _ModifiedOnExternal;
        private string _TipoDocExternal;
        private int _IdAgenda;
        private string _IdEstornoGerado;
        private bool _Estorno;

        /// <summary>
        /// The database generates ID on insert. The full constructor is always called with 0 here,
        /// and the ID of the saved object is what the line records receive in GravaReciboLinhas.
        /// </summary>
        [AutoIncrement]
        [PrimaryKey]
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public string CreatedBy
        {
            get { return _CreatedBy; }
            set { _CreatedBy = value; }
        }

        /// <summary>
        /// CreatedOn is non-nullable, unlike ModifiedOn and DeletedOn, and CheckDates does not
        /// touch it, so an unset value stays DateTime.MinValue.
        /// </summary>
        public DateTime CreatedOn
        {
            get { return _CreatedOn; }
            set { _CreatedOn = value; }
        }

        public string ModifiedBy
        {
            get { return _ModifiedBy; }
            set { _ModifiedBy = value; }
        }

        public DateTime? ModifiedOn
        {
            get { return _ModifiedOn; }
            set { _ModifiedOn = value; }
        }

        public string DeletedBy
        {
            get { return _DeletedBy; }
            set { _DeletedBy = value; }
        }

        public DateTime? DeletedOn
        {
            get { return _DeletedOn; }
            set { _DeletedOn = value; }
        }

        public bool Deleted
        {
            get { return _Deleted; }
            set { _Deleted = value; }
        }

        public string ExternalIDRecibo
        {
            get { return _ExternalIDRecibo; }
            set { _ExternalIDRecibo = value; }
        }

        public string NomeCliente
        {
            get { return _NomeCliente; }
            set { _NomeCliente = value; }
        }

        public string CodEntidade
        {
            get { return _CodEntidade; }
            set { _CodEntidade = value; }
        }

        public string NIF
        {
            get { return _NIF; }
            set { _NIF = value; }
        }

        /// <summary>
        /// DataDoc is nullable so that CheckDates can store a missing date as null instead of
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? DataDoc
        {
            get { return _DataDoc; }
            set { _DataDoc = value; }
        }

        public string TipoDoc
        {
            get { return _TipoDoc; }
            set { _TipoDoc = value; }
        }

        public string Serie
        {
            get { return _Serie; }
            set { _Serie = value; }
        }

        public int NumDoc
        {
            get { return _NumDoc; }
            set { _NumDoc = value; }
        }

        /// <summary>
        /// Valor is a double. AnulaDocumento sets it to 0 when it marks a record as annulled
        /// instead of deleting it.
        /// </summary>
        public double Valor
        {
            get { return _Valor; }
            set { _Valor = value; }
        }

        public string ModoPag
        {
            get { return _ModoPag; }
            set { _ModoPag = value; }
        }

        public string Obs
        {
            get { return _Obs; }
            set { _Obs = value; }
        }

        public DateTime? CreatedOnExternal
        {
            get { return _CreatedOnExternal; }
            set { _CreatedOnExternal = value; }
        }

        public DateTime? ModifiedOnExternal
        {
            get { return _ModifiedOnExternal; }
            set { _ModifiedOnExternal = value; }
        }

        public string TipoDocExternal
        {
            get { return _TipoDocExternal; }
            set { _TipoDocExternal = value; }
        }

        public int IdAgenda
        {
            get { return _IdAgenda; }
            set { _IdAgenda = value; }
        }

        /// <summary>
        /// Declares an empty-string column default. The constructors also assign "", so new objects
        /// never start with null here.
        /// </summary>
        [Default(typeof(string), "")]
        public string IdEstornoGerado
        {
            get { return _IdEstornoGerado; }
            set { _IdEstornoGerado = value; }
        }

        /// <summary>
        /// The column default is false. A new object is also false until the caller sets Estorno,
        /// as GravaReciboLinhas does after construction.
        /// </summary>
        [Default(typeof(bool), "0")]
        public bool Estorno
        {
            get { return _Estorno; }
            set { _Estorno = value; }
        }

        /// <summary>
        /// OrmLite needs a parameterless constructor to build objects from rows it reads.
        /// </summary>
        public DocumentoDeLiquidacao()
        {
            IdEstornoGerado = "";
        }

        /// <summary>
        /// Copies only the external document fields and IdAgenda. Audit fields, Deleted and Estorno
        /// keep their defaults and must be set by the caller or by the save path.
        /// </summary>
        public DocumentoDeLiquidacao(int ID, string ExternalIDRecibo, string NomeCliente, string CodEntidade, string NIF, DateTime? DataDoc,
            string TipoDoc, string TipoDocExternal, string Serie, int NumDoc, double Valor, string ModoPag, string Obs, DateTime? CreatedOnExternal,
            DateTime? ModifiedOnExternal, int IdAgenda)
        {
            this.ID = ID;
            this.ExternalIDRecibo = ExternalIDRecibo;
            this.NomeCliente = NomeCliente;
            this.CodEntidade = CodEntidade;
            this.NIF = NIF;
            this.DataDoc = DataDoc;
            this.TipoDoc = TipoDoc;
            this.TipoDocExternal = TipoDocExternal;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.Valor = Valor;
            this.ModoPag = ModoPag;
            this.Obs =Obs;
            this.CreatedOnExternal = CreatedOnExternal;
            this.ModifiedOnExternal = ModifiedOnExternal;
            this.IdAgenda = IdAgenda;
            IdEstornoGerado = "";
        }

        /// <summary>
        /// Builds a label from type, series and number. For example, "FT", "A" and 12 give "FT
        /// A/12". A null string concatenates as empty, giving " A/12".
        /// </summary>
        public string GetDescricaoDoc()
        {
            return TipoDocExternal + " " + Serie + "/" + NumDoc;
        }

        /// <summary>
        /// DateTime.MinValue is what an unset DateTime holds. Replacing it with null stops that
        /// sentinel from being stored as a real date in the three nullable columns.
        /// </summary>
        public void CheckDates()
        {
            if (DataDoc == DateTime.MinValue) DataDoc = null;
            if (CreatedOnExternal == DateTime.MinValue) CreatedOnExternal = null;
            if (ModifiedOnExternal == DateTime.MinValue) ModifiedOnExternal = null;
        }
    }
}
