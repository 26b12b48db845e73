/*
 * Pairs a document type with the subject and message text of its e-mail. The parameterless
 * constructor starts with TipoDoc.Indefinido and empty strings, so none of the three properties is
 * null.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class ConfigTipoDocEmail
    {
        private TipoDoc _TipoDoc;
        private string _Assunto;
        private string _Mensagem;

        public TipoDoc TipoDoc
        {
            get { return _TipoDoc; }
            set { _TipoDoc = value; }
        }

        public string Assunto
        {
            get { return _Assunto; }
            set { _Assunto = value; }
        }

        public string Mensagem
        {
            get { return _Mensagem; }
            set { _Mensagem = value; }
        }

        public ConfigTipoDocEmail()
        {
            this.TipoDoc = TipoDoc.Indefinido;
            this.Assunto = "";
            this.Mensagem = "";
        }

        /// <summary>
        /// Values are stored as given; nulls are not replaced.
        /// </summary>
        public ConfigTipoDocEmail(TipoDoc tipodoc, string assunto, string mensagem)
        {
            this.TipoDoc = tipodoc;
            this.Assunto = assunto;
            this.Mensagem = mensagem;
        }
    }
}
