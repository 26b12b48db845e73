/*
 * Validates SEPA direct-debit XML against the pain.008.001.02 schema embedded in the assembly,
 * taking either a file path or an XML string. Each call clears Mensagem and streams the whole
 * document through a validating reader, whose handler appends every warning and error with its
 * line. It then raises MostraResultados, passing the collected text as the sender. An empty
 * message means the schema reported nothing, while XML that is not well formed throws instead of
 * being reported.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.IO;
using Faturacao.Helpers;
namespace Faturacao.Services
{
    public class SEPAValidator
    {
        #region Events

        public event EventHandler MostraResultados;
        private ISynchronizeInvoke EventSyncInvoke
        {
            get { return eventSyncInvoke; }
            set { eventSyncInvoke = value; }
        }
        /// <summary>
        /// With no subscriber nothing happens. When EventSyncInvoke is set, the handler runs
        /// through its Invoke; otherwise it runs directly on the calling thread.
        /// </summary>
        private void RaiseEvent(EventArgs e)
        {
            if (MostraResultados != null)
            {
                if (EventSyncInvoke == null)
                MostraResultados(Mensagem, e);
                else
                EventSyncInvoke.Invoke(MostraResultados, new object[] { Mensagem, e });
            }
        }
        string Mensagem;

        #endregion

        #region Members
        private ISynchronizeInvoke eventSyncInvoke;

        #endregion

        public SEPAValidator()
        {

            Mensagem = "";
        }

        public void ValidarSEPA(String XmlPath)
        {
            // The schema is read and parsed again on every call.
            string xs = Utils.LoadEmbeddedText("pain.008.001.02.xsd", System.Text.Encoding.Default);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xs);
            XmlReader XsdReader = new XmlNodeReader(doc);

            Mensagem = "";

            XmlReaderSettings settings = new XmlReaderSettings();
            // Only elements in this target namespace are checked against the schema.
            settings.Schemas.Add("urn:iso:std:iso:20022:tech:xsd:pain.008.001.02", XsdReader);
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(SettingsValidationEventHandler);

            // Validation runs only as the reader advances, so the empty loop below is what pushes
            // the whole file through it.
            XmlReader reader = XmlReader.Create(XmlPath, settings);
            while (reader.Read()) ;

            RaiseEvent(new EventArgs());
        }

        public void ValidarSEPA_XML(String Xml)
        {
            string xs = Utils.LoadEmbeddedText("pain.008.001.02.xsd", System.Text.Encoding.Default);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xs);
            XmlReader XsdReader = new XmlNodeReader(doc);

            Mensagem = "";

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas.Add("urn:iso:std:iso:20022:tech:xsd:pain.008.001.02", XsdReader);
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(SettingsValidationEventHandler);

            XmlDocument doc2 = new XmlDocument();
            // With no resolver, external resources such as DTDs referenced by the string are not
            // fetched while parsing.
            doc2.XmlResolver = null;
            doc2.LoadXml(Xml);
            XmlReader reader = new XmlNodeReader(doc2);

            XmlReader reader1 = XmlReader.Create(reader, settings);

            while (reader1.Read()) ;

            RaiseEvent(new EventArgs());
        }
        private void SettingsValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            if (e.Severity == System.Xml.Schema.XmlSeverityType.Warning)
            {
                Mensagem += "Aviso: " + e.Message + "\r\n";
                Mensagem += "Linha: " + e.Exception.LineNumber + "\r\n";
            }
            else if (e.Severity == System.Xml.Schema.XmlSeverityType.Error)
            {
                Mensagem += "Erro: " + e.Message + "\r\n";
                Mensagem += "Linha: " + e.Exception.LineNumber + "\r\n";
            }
        }
    }
}
