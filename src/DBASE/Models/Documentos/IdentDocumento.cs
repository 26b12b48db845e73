/*
 * Holds a document's identity: its id, internal and external type, series and number. It builds a
 * display name from the external type, series and number, either on an instance or through a
 * static helper given an instance.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Faturacao.DBASE.Models.Documentos
{
    public class IdentDocumento
    {
        public enum Natureza {Debito, Credito};
        private string _IDdoc;
        private string _TipoDoc;
        private string _TipoDocExternal;
        private string _Serie;
        private int _Numero;

        public string IDdoc
        {
            get { return _IDdoc; }
            set { _IDdoc = value; }
        }

        public string TipoDoc
        {
            get { return _TipoDoc; }
            set { _TipoDoc = value; }
        }

        public string TipoDocExternal
        {
            get { return _TipoDocExternal; }
            set { _TipoDocExternal = value; }
        }

        public string Serie
        {
            get { return _Serie; }
            set { _Serie = value; }
        }

        public int Numero
        {
            get { return _Numero; }
            set { _Numero = value; }
        }

        public IdentDocumento(string IDdoc, string TipoDoc, string TipoDocExternal, string Serie, int Numero)
        {
            this.IDdoc = IDdoc;
            this.TipoDoc = TipoDoc;
            this.TipoDocExternal = TipoDocExternal;
            this.Serie = Serie;
            this.Numero = Numero;
        }

        /// <summary>
        /// For TipoDocExternal "FT", Serie "A" and Numero 12 the result is "FT A/12"; null strings
        /// add nothing, giving " A/12" when the type is null.
        /// </summary>
        public string GetNomeDoc()
        {
            return "" + TipoDocExternal + " " + Serie + "/" + Numero + "";
        }

        /// <summary>
        /// Same text as the instance method, but a null Doc throws a NullReferenceException.
        /// </summary>
        public static string GetNomeDoc(IdentDocumento Doc)
        {
            return Doc.TipoDocExternal + " " + Doc.Serie + "/" + Doc.Numero + "";
        }
    }
}
