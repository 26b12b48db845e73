/*
 * Describes one generated document: entity code, tax number, client name, document type, series,
 * number, date, id, payment mode, total and cancelled flag. The constructor sets every string to
 * empty, so a new instance has no null text.
 */
using System;

namespace Faturacao
{
    public class InfoDocGerado
    {
        string _codigoEntidade;
        string _nifEntidade;
        double _totalDocumento;
        string _tipoDoc;
        string _serie;
        int _numero;
        DateTime _dataDoc;
        string _idDoc;
        string _nomeCliente;
        string _modoPag;
        bool _anulado;

        public string CodigoEntidade { get => _codigoEntidade; set => _codigoEntidade = value; }
        public string NifEntidade { get => _nifEntidade; set => _nifEntidade = value; }
        /// <summary>
        /// Kept as double, unlike the decimal amounts used elsewhere in these files.
        /// </summary>
        public double TotalDocumento { get => _totalDocumento; set => _totalDocumento = value; }
        public string TipoDoc { get => _tipoDoc; set => _tipoDoc = value; }
        public string Serie { get => _serie; set => _serie = value; }
        public int Numero { get => _numero; set => _numero = value; }
        public DateTime DataDoc { get => _dataDoc; set => _dataDoc = value; }
        public string IDdoc { get => _idDoc; set => _idDoc = value; }
        public string NomeCliente { get => _nomeCliente; set => _nomeCliente = value; }
        public string ModoPag { get => _modoPag; set => _modoPag = value; }
        public bool Anulado { get => _anulado; set => _anulado = value; }

        public InfoDocGerado()
        {
            TipoDoc = "";
            Serie = "";
            IDdoc = "";
            // Starts at 1 January 1900 rather than the DateTime default. Numero and TotalDocumento
            // stay at 0.
            DataDoc = new DateTime(1900, 01, 01);
            CodigoEntidade = "";
            NifEntidade = "";
            NomeCliente = "";
            ModoPag = "";
            Anulado = false;
        }

    }


}
