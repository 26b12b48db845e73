/*
 * Holds one document record as mutable properties: the document's id, number, series and type, its
 * Total, Pendente and ValorDesconto amounts, its DataDoc, DataVenc and DataLiq dates, customer
 * identifiers, a payment mode, flags and a list of dates. Each property reads and writes its own
 * private field with no checks, except IdSerie, which reads the same field as Serie. The
 * parameterless constructor only creates an empty LstDataRec. The long constructor fills every
 * property except IdUtilizador and Incobravel, so those two start as null and false.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ExtratoDocumentosContaCorrente
    {
        private string _id;
        private string _documento;
        private double _total;
        private double _pendente;
        private DateTime _dataDoc;

        private DateTime _dataVenc;
        private DateTime _dataLiq;
        private string _nif;
        private string _tipodoc;
        private string _serie;
        
        private int _numero; 
        private string _nomeCliente;
        private string _modoPag; 
        private string _filial; 

        private double _valorDesconto;
        private bool _anulado;
        private List<DateTime> _lstDataRec;
        private string _strIdUtilizador;
        private string _refMB;
        private string _codEntidade;
        private string _NIFFaturacao;
        private bool _incobravel;

        public string IdDoc { get => _id; set => _id = value; }
        public string Documento { get => _documento; set => _documento = value; }
        public double Total { get => _total; set => _total = value; }
        public double Pendente { get => _pendente; set => _pendente = value; }
        public DateTime DataDoc { get => _dataDoc; set => _dataDoc = value; }
        public DateTime DataVenc { get => _dataVenc; set => _dataVenc = value; }
        public DateTime DataLiq { get => _dataLiq; set => _dataLiq = value; }
        public string Nif { get => _nif; set => _nif = value; }
        public string TipoDoc { get => _tipodoc; set => _tipodoc = value; }
        
        public string Serie { get => _serie; set => _serie = value; }
        /// <summary>
        /// Read-only alias of _serie: it always returns whatever Serie was last set to, so it
        /// cannot differ from Serie.
        /// </summary>
        public string IdSerie { get => _serie; }
        public int Numero { get => _numero; set => _numero = value; }
        public string NomeCliente { get => _nomeCliente; set => _nomeCliente = value; }
        public string ModoPag { get => _modoPag; set => _modoPag = value; }
        public string Filial { get => _filial; set => _filial = value; }
        public double ValorDesconto { get => _valorDesconto; set => _valorDesconto = value; }
        public bool Anulado { get => _anulado; set => _anulado = value; }
        /// <summary>
        /// The long constructor stores the caller's list itself, so later changes through either
        /// reference are seen by both, and passing null leaves this property null.
        /// </summary>
        public List<DateTime> LstDataRec { get => _lstDataRec; set => _lstDataRec = value; }
        public string IdUtilizador { get => _strIdUtilizador; set => _strIdUtilizador = value; }
        public string ReferenciaMB { get => _refMB; set => _refMB = value; }
        public string CodEntidade { get => _codEntidade; set => _codEntidade = value; }
        public string NIFFaturacao { get => _NIFFaturacao; set => _NIFFaturacao = value; }
        public bool Incobravel { get => _incobravel; set => _incobravel = value; }

        /// <summary>
        /// Apart from the list, every field keeps its default: strings and ReferenciaMB are null,
        /// amounts are 0, dates are DateTime.MinValue and both flags are false.
        /// </summary>
        public ExtratoDocumentosContaCorrente()
        {
            LstDataRec = new List<DateTime>();
        }

        public ExtratoDocumentosContaCorrente(string Id, DateTime DataDoc, DateTime DataVenc, DateTime DataLiq, string Documento, double Total, double Pendente, string Nif, int Numero, string TipoDoc, string Serie,
            string NomeCliente, string ModoPag, string Filial, double ValorDesconto, bool Anulado, List<DateTime> LstDataRec, string CodEntidade, string NIFFaturacao)
        {
            this.IdDoc = Id;
            this.DataDoc = DataDoc;
            this.DataVenc = DataVenc;
            this.DataLiq = DataLiq;
            this.Documento = Documento;
            this.Total = Total;
            this.Pendente = Pendente;
            this.Nif = Nif;
            this.Numero = Numero;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NomeCliente = NomeCliente;
            this.ModoPag = ModoPag;
            this.Filial = Filial;
            this.ValorDesconto = ValorDesconto;
            this.Anulado = Anulado;
            this.LstDataRec = LstDataRec;
            this.CodEntidade = CodEntidade;
            this.NIFFaturacao = NIFFaturacao;
            // ReferenciaMB is not a parameter. It is set to an empty string here, while the
            // parameterless constructor leaves it null, so callers may see either value.
            this.ReferenciaMB = "";
        }
    }
    
}
