/*
 * Request<T> wraps a payload with a Nif, a Secret and a TipoRequest kind. InfoIban pairs a bank
 * name with an IBAN.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class Request<T>
    {
        private T _Dados;
        private string _Nif;
        private string _Secret;
        /// <summary>
        /// Tipo selects which kind of output is being asked for. A default-constructed request is
        /// Invalido until it is set.
        /// </summary>
        private TipoRequest _Tipo;

        public T Dados
        {
            get { return _Dados; }
            set { _Dados = value; }
        }

        public string Nif
        {
            get { return _Nif; }
            set { _Nif = value; }
        }

        public string Secret
        {
            get { return _Secret; }
            set { _Secret = value; }
        }

        public TipoRequest Tipo
        {
            get { return _Tipo; }
            set { _Tipo = value; }
        }

        /// <summary>
        /// Because the enum is nested in a generic class, Request&lt;A&gt;.TipoRequest and
        /// Request&lt;B&gt;.TipoRequest are distinct types. Invalido is first, so its value is 0,
        /// the enum default.
        /// </summary>
        public enum TipoRequest
        {
            Invalido,
            PDF_vendas_em_Massa,
            PDF_Recibos_em_Massa,
            PDF_Recibo,
            PDF_Venda,
            PDF_OutrosDocsCC,
            PDF_Estatistica,
            PDF_VendasEmitidos,
            PDF_AnaliseLiquidacoesVendas,
            PDF_DocumentosEmitidosContaCorrente,
        }


        /// <summary>
        /// Strings start empty instead of null, and Dados stays default(T).
        /// </summary>
        public Request()
        {
            _Nif = "";
            _Secret = "";
            _Tipo = TipoRequest.Invalido;
        }

        public Request(T Dados, string Nif, string Secret, TipoRequest Tipo)
        {
            _Dados = Dados;
            _Nif = Nif;
            _Secret = Secret;
            _Tipo = Tipo;
        }
    }

    public class InfoIban
    {
        private string _Banco;
        private string _Iban;

        public string Banco
        {
            get { return _Banco; }
            set { _Banco = value; }
        }

        public string Iban
        {
            get { return _Iban; }
            set { _Iban = value; }
        }

        public InfoIban(string banco, string iban)
        {
            Banco = banco;
            Iban = iban;
        }

        /// <summary>
        /// The parameterless constructor leaves Banco and Iban null.
        /// </summary>
        public InfoIban()
        { }
    }
}
