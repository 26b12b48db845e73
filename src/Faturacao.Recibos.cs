/*
 * Holds a receipt together with its associated document, with the paid amount, date, series,
 * number and type.
 */
using System;

namespace Faturacao
{
    /// <summary>
    /// Mostra os recibos com o respetivo documento associado
    /// </summary>
    public class Recibos
    {
        private string _recibo;

        public string Recibo
        {
            get { return _recibo; }
            set { _recibo = value; }
        }

        private string _id;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private double _valorPago;

        public double ValorPago
        {
            get { return _valorPago; }
            set { _valorPago = value; }
        }

        private DateTime _data;

        public DateTime Data
        {
            get { return _data; }
            set { _data = value; }
        }

        private string _serie;

        public string Serie
        {
            get { return _serie; }
            set { _serie = value; }
        }
        
        private int _numero;

        public int Numero
        {
            get { return _numero; }
            set { _numero = value; }
        }

        private string _tipoDoc;

        public string TipoDoc
        {
            get { return _tipoDoc; }
            set { _tipoDoc = value; }
        }

        /// <summary>
        /// Id, Recibo, Serie and TipoDoc start empty rather than null, and ValorPago and Numero
        /// stay 0. The date starts at new DateTime(1900, 1, 1) instead of DateTime.MinValue.
        /// </summary>
        public Recibos()
        {
            Id = "";
            Data = new DateTime (1900, 1, 1);
            Recibo = "";
            Serie = "";
            TipoDoc = "";
        }
        public Recibos(string Id, string Recibo, double ValorPago, DateTime Data, string TipoDoc, string Serie, int Numero)
        {
            // An unset date (DateTime.MinValue) is replaced by 1900-01-01, so neither constructor
            // leaves MinValue in Data; assigning the Data property directly bypasses this.
            if (Data==DateTime.MinValue)
                Data= new DateTime(1900, 1, 1);

            this.Id = Id;
            this.Recibo = Recibo;
            this.ValorPago = ValorPago;
            this.Data = Data;
            this.Serie = Serie;
            this.TipoDoc = TipoDoc;
            this.Numero = Numero;
        }

        /// <summary>
        /// Builds the copy through the full constructor with the same seven values. A Data set to
        /// MinValue through the property therefore comes back as 1900-01-01 in the clone, while
        /// null strings stay null.
        /// </summary>
        public Recibos Clone()
        {
            return new Recibos(Id, Recibo, ValorPago, Data, TipoDoc,Serie,Numero);
        }
    }
    
}
