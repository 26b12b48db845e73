/*
 * Records a document's status: its description, header id, state text and whether it is annulled,
 * held as plain get/set properties.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class EstadoDocumento
    {
        private string m_documento;
        public String Documento
        {
            get { return m_documento; }
            set { m_documento = value; }
        }
        private string m_IdCabecDoc;
        public String IdCabecDoc
        {
            get { return m_IdCabecDoc; }
            set { m_IdCabecDoc = value; }
        }
        private string m_Estado;
        public String Estado
        {
            get { return m_Estado; }
            set { m_Estado = value; }
        }
        private bool m_Anulado;
        public Boolean Anulado
        {
            get { return m_Anulado; }
            set { m_Anulado = value; }
        }
        /// <summary>
        /// Strings start empty instead of null; Anulado is left at its default of false.
        /// </summary>
        public EstadoDocumento()
        {
            Documento = "";
            IdCabecDoc = "";
            Estado = "";
        }

        /// <summary>
        /// Doc fills Documento and Id fills IdCabecDoc; the other two arguments map by name.
        /// </summary>
        public EstadoDocumento(string Doc, string Id, string Estado, bool Anulado)
        {
            Documento = Doc;
            IdCabecDoc = Id;
            this.Estado = Estado;
            this.Anulado = Anulado;
        }
    }
}
