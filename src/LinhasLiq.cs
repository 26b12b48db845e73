/*
 * Holds one line of a settlement as a plain data object: the entity, the document's type, series,
 * number and date, and the document it originates from. It also carries original, received,
 * pending and discount amounts, a receipt value and string identifiers linking the line to its
 * header and to a history record. No property is derived from another, so callers must keep the
 * amounts consistent themselves.
 */
using System;

namespace Faturacao
{
    public class LinhasLiq
    {
        private string _Entidade;
        private string _TipoDoc;
        private int _NumDoc;
        private DateTime _DataDoc;
        /// <summary>
        /// Amounts are single-precision floats with about seven significant digits. A value such as
        /// 123456.78 cannot be held exactly, and sums of many lines can drift by small fractions.
        /// </summary>
        private float _ValorOrig;
        private float _ValorRec;
        /// <summary>
        /// Not computed from ValorOrig, ValorRec or ValorDesconto. Whatever is assigned is kept as
        /// is.
        /// </summary>
        private float _ValorPend;
        private float _ValorDesconto;
        private string _TipoDocOrig;
        private int _NumDocOrig;
        private string _Serie;
        private string _id;
        private string _idCabLiq;
        private string _SerieOrig;
        /// <summary>
        /// Kept separately from ValorRec and filled independently, so the two may differ.
        /// </summary>
        private float _valorDoRecibo;
        private string _IdHistorico;

        public string Entidade { get => _Entidade; set => _Entidade = value; }
        public string TipoDoc { get => _TipoDoc; set => _TipoDoc = value; }
        public int NumDoc { get => _NumDoc; set => _NumDoc = value; }
        public DateTime DataDoc { get => _DataDoc; set => _DataDoc = value; }
        public float ValorOrig { get => _ValorOrig; set => _ValorOrig = value; }
        public float ValorRec { get => _ValorRec; set => _ValorRec = value; }
        public float ValorPend { get => _ValorPend; set => _ValorPend = value; }
        public float ValorDesconto { get => _ValorDesconto; set => _ValorDesconto = value; }
        public string TipoDocOrig { get => _TipoDocOrig; set => _TipoDocOrig = value; }
        public int NumDocOrig { get => _NumDocOrig; set => _NumDocOrig = value; }
        public string Serie { get => _Serie; set => _Serie = value; }
        public string id { get => _id; set => _id = value; }
        public string idCabLiq { get => _idCabLiq; set => _idCabLiq = value; }
        public string SerieOrig { get => _SerieOrig; set => _SerieOrig = value; }
        public float valorDoRecibo { get => _valorDoRecibo; set => _valorDoRecibo = value; }
        public string IdHistorico { get => _IdHistorico; set => _IdHistorico = value; }

        /// <summary>
        /// Construtor vazio
        /// </summary>
        public LinhasLiq()
        {
            // Every string starts empty and every number at 0, so a fresh line can be read or
            // compared without null checks.
            this.Entidade = "";
            this.TipoDoc = "";
            this.NumDoc = 0;
            // Uses this fixed date instead of DateTime.MinValue. Code that tests for a line with
            // no real date must compare against this value.
            this.DataDoc = new DateTime(1900, 1, 1);
            this.ValorOrig = 0;
            this.ValorRec = 0;
            this.ValorPend = 0;
            this.ValorDesconto = 0;
            this.TipoDocOrig = "";
            this.NumDocOrig = 0;
            this.Serie = "";
            this.id = "";
            this.idCabLiq = "";
            this.SerieOrig = "";
            this.valorDoRecibo = 0;
            this.IdHistorico = "";
        }
        /// <summary>
        /// Coontrutor que preenche os campos todos
        /// </summary>
        /// <param name="_Entidade"></param>
        /// <param name="_TipoDoc"></param>
        /// <param name="_NumDoc"></param>
        /// <param name="_DataDoc"></param>
        /// <param name="_ValorOrig"></param>
        /// <param name="_ValorRec"></param>
        /// <param name="_ValorPend"></param>
        /// <param name="_ValorDesconto"></param>
        /// <param name="_TipoDocOrig"></param>
        /// <param name="_NumDocOrig"></param>
        /// <param name="_Serie"></param>
        /// <param name="_id"></param>
        /// <param name="_idCabLiq"></param>
        /// <param name="_SerieOrig"></param>
        /// <param name="_valorDoRecibo"></param>
        /// <param name="_IdHistorico"></param>
        public LinhasLiq(string _Entidade, string _TipoDoc, int _NumDoc, DateTime _DataDoc, float _ValorOrig, float _ValorRec, float _ValorPend, float _ValorDesconto, string _TipoDocOrig, int _NumDocOrig, string _Serie, string _id, string _idCabLiq,
            string _SerieOrig, float _valorDoRecibo, String _IdHistorico)
        {
            // The parameters reuse the private fields' names. Assigning through the this-qualified
            // properties is what writes the fields, since a bare _Entidade here refers to the
            // parameter. The id, idCabLiq, SerieOrig and IdHistorico arguments come last and are
            // strings, so keep their positions straight when calling.
            this.Entidade = _Entidade;
            this.TipoDoc = _TipoDoc;
            this.NumDoc = _NumDoc;
            this.DataDoc = _DataDoc;
            this.ValorOrig = _ValorOrig;
            this.ValorRec = _ValorRec;
            this.ValorPend = _ValorPend;
            this.ValorDesconto = _ValorDesconto;
            this.TipoDocOrig = _TipoDocOrig;
            this.NumDocOrig = _NumDocOrig;
            this.Serie = _Serie;
            this.id = _id;
            this.idCabLiq = _idCabLiq;
            this.SerieOrig = _SerieOrig;
            this.valorDoRecibo = _valorDoRecibo;
            this.IdHistorico = _IdHistorico;
        }

    }
}
