namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Cálculo da data do ultimo documento emitido por tipo de documento e série
    /// </summary>
    public class DataUltimoDocumento
    {
        private string _data;

        public string Data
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

        private string _tipoDoc;

        public string TipoDoc
        {
            get { return _tipoDoc; }
            set { _tipoDoc = value; }
        }
                                        
        /// <summary>
        /// Data and Serie start as empty strings, but TipoDoc is left null until a caller sets it.
        /// </summary>
        public DataUltimoDocumento()
        {
            Data = "";
            Serie = "";
        }
    }
}
