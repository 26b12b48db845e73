/*
 * Carries the outcome of producing a document: its identifier, document text, a message, the file
 * bytes as a List<byte>, and success and exception flags, all exposed as plain get/set properties
 * over private fields.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class DadosDocumentoImpresso
    {
        private string m_Id;
        public String Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        private string m_Doc;
        public String Doc
        {
            get { return m_Doc; }
            set { m_Doc = value; }
        }
        private string m_Msg;
        public String Msg
        {
            get { return m_Msg; }
            set { m_Msg = value; }
        }
        private List<byte> m_byteArrayFich;
        public List<byte> Fich
        {
            get { return m_byteArrayFich; }
            set { m_byteArrayFich = value; }
        }
        private bool m_Success;
        public Boolean Success
        {
            get { return m_Success; }
            set { m_Success = value; }
        }

        private bool m_ErrorException;
        public Boolean ErrorException
        {
            get { return m_ErrorException; }
            set { m_ErrorException = value; }
        }

        /// <summary>
        /// Strings start empty rather than null, but Fich stays null and both flags stay false, so
        /// readers must check Fich before using it.
        /// </summary>
        public DadosDocumentoImpresso()
        {
            Id = "";
            Doc = "";
            Msg = "";
            Fich = null;
            Success = false;
            ErrorException = false;
        }

        /// <summary>
        /// Arguments are positional with Success before Fich, an order that differs from the
        /// property layout, so callers must pass them in this order.
        /// </summary>
        public DadosDocumentoImpresso(string Id, string Doc, string Msg, bool Success, List<byte> Fich, bool ErrorException)
        {
            this.Id = Id;
            this.Doc = Doc;
            this.Msg = Msg;
            this.Fich = Fich;
            this.Success = Success;
            this.ErrorException = ErrorException;
        }
    }
}
