/*
 * Defines two OrmLite models with no Alias, so each maps to a table named after its class.
 * ReferenciaGeradaDocumento links a document id string to one reference string with audit columns.
 * ReferenciaGeradaDocFat stores, per document, its series, number and date, a main reference and
 * two auxiliary references each with its own nullable total, an exchange rate, and
 * provider-related fields (IdIZIPay, Servico, IdExterno, Entidade). All properties are plain
 * get/set with no logic.
 */
using System;
using ServiceStack.DataAnnotations;

namespace Faturacao.DBASE.Models
{
    /// <summary>
    /// No key or reference attribute ties IDDocumento to another table, so the schema does not
    /// enforce the link.
    /// </summary>
    public class ReferenciaGeradaDocumento : BaseModel
    {
        private int _ID;
        private string _IDDocumento;
        private string _Referencia;
        private DateTime _CreatedOn;
        private string _CreatedBy;
        private string _ModifiedBy;
        private DateTime? _ModifiedOn;
        private string _DeletedBy;
        private DateTime? _DeletedOn;
        private bool _Deleted;

        /// <summary>
        /// The database assigns ID on insert, and it is the only declared key in this class.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        /// <summary>
        /// IDDocumento is a string, not an int key, so it is matched by value and carries no
        /// foreign-key constraint here.
        /// </summary>
        public string IDDocumento
        {
            get { return _IDDocumento; }
            set { _IDDocumento = value; }
        }

        public string Referencia
        {
            get { return _Referencia; }
            set { _Referencia = value; }
        }

        /// <summary>
        /// CreatedOn is non-nullable, while the modified and deleted timestamps are nullable, so
        /// only creation is guaranteed a value.
        /// </summary>
        public DateTime CreatedOn
        {
            get { return _CreatedOn; }
            set { _CreatedOn = value; }
        }

        public string CreatedBy
        {
            get { return _CreatedBy; }
            set { _CreatedBy = value; }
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
    }

    /// <summary>
    /// Holds up to three generated references for one document: ReferenciaGerada plus the AuxUm and
    /// AuxDois slots. Each slot pairs with its own ValorTotal property.
    /// </summary>
    public class ReferenciaGeradaDocFat : BaseModel
    {
        private int _ID;
        private string _IDDoc;
        private string _Serie;
        /// <summary>
        /// Numero is stored as a string here, whereas DocumentoDeLiquidacao keeps its number as an
        /// int.
        /// </summary>
        private string _Numero;
        /// <summary>
        /// Data is non-nullable, so an unset value persists as DateTime.MinValue; no conversion to
        /// null is done in this class.
        /// </summary>
        private DateTime _Data;
        private string _ReferenciaGerada;
        private string _ReferenciaGeradaAuxUm;
        private string _ReferenciaGeradaAuxDois;
        /// <summary>
        /// The totals are nullable decimals, so an unused reference slot can hold null rather than
        /// 0, which keeps "not generated" apart from a zero amount.
        /// </summary>
        private decimal? _ValorTotalReferenciaGerada;
        private decimal? _ValorTotalReferenciaGeradaAuxUm;
        private decimal? _ValorTotalReferenciaGeradaAuxDois;
        /// <summary>
        /// TaxaDeCambio is nullable, and nothing in this class applies it to the totals.
        /// </summary>
        private decimal? _TaxaDeCambio;
        private DateTime _CreatedOn;
        private string _CreatedBy;
        private string _ModifiedBy;
        private DateTime? _ModifiedOn;
        private string _DeletedBy;
        private DateTime? _DeletedOn;
        private bool _Deleted;
        private string _IdIZIPay;
        /// <summary>
        /// Servico is nullable, so rows without a service number store null instead of 0.
        /// </summary>
        private int? _Servico;
        private string _IdExterno;
        private string _Entidade;

        [PrimaryKey]
        [AutoIncrement]
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public string IDDoc
        {
            get { return _IDDoc; }
            set { _IDDoc = value; }
        }

        public string Serie
        {
            get { return _Serie; }
            set { _Serie = value; }
        }

        public string Numero
        {
            get { return _Numero; }
            set { _Numero = value; }
        }

        public DateTime Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public string ReferenciaGerada
        {
            get { return _ReferenciaGerada; }
            set { _ReferenciaGerada = value; }
        }

        public string ReferenciaGeradaAuxUm
        {
            get { return _ReferenciaGeradaAuxUm; }
            set { _ReferenciaGeradaAuxUm = value; }
        }

        public string ReferenciaGeradaAuxDois
        {
            get { return _ReferenciaGeradaAuxDois; }
            set { _ReferenciaGeradaAuxDois = value; }
        }

        public decimal? ValorTotalReferenciaGerada
        {
            get { return _ValorTotalReferenciaGerada; }
            set { _ValorTotalReferenciaGerada = value; }
        }

        public decimal? ValorTotalReferenciaGeradaAuxUm
        {
            get { return _ValorTotalReferenciaGeradaAuxUm; }
            set { _ValorTotalReferenciaGeradaAuxUm = value; }
        }

        public decimal? ValorTotalReferenciaGeradaAuxDois
        {
            get { return _ValorTotalReferenciaGeradaAuxDois; }
            set { _ValorTotalReferenciaGeradaAuxDois = value; }
        }

        public decimal? TaxaDeCambio
        {
            get { return _TaxaDeCambio; }
            set { _TaxaDeCambio = value; }
        }

        public DateTime CreatedOn
        {
            get { return _CreatedOn; }
            set { _CreatedOn = value; }
        }

        public string CreatedBy
        {
            get { return _CreatedBy; }
            set { _CreatedBy = value; }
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
        //IZIPAY
        public string IdIZIPay
        {
            get { return _IdIZIPay; }
            set { _IdIZIPay = value; }
        }

        public int? Servico
        {
            get { return _Servico; }
            set { _Servico = value; }
        }
        /// <summary>
        /// Caps IdExterno at 60 characters. Other string properties in this class declare no
        /// length.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(60)]
        public string IdExterno
        {
            get { return _IdExterno; }
            set { _IdExterno = value; }
        }

        /// <summary>
        /// Caps Entidade at 50 characters.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Entidade
        {
            get { return _Entidade; }
            set { _Entidade = value; }
        }
    }
}
