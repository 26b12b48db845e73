/*
 * Pairs one historical document with its list of pending lines, both supplied together through the
 * constructor and stored as given.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class DocLinhaDocumento
    {
        public DocumentosHistorico Doc { get; set; }
        public List<LinhaPendentes> LinhasDoc { get; set; }
        public DocLinhaDocumento(DocumentosHistorico Doc, List<LinhaPendentes> LinhasDoc)
        {
            this.Doc = Doc;
            this.LinhasDoc = LinhasDoc;
        }
    }
}
