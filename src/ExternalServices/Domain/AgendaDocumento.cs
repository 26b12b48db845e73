/*
 * Pairs an agenda id with a DocumentosHistorico document so the two can be passed around as one
 * value.
 */
using Faturacao.DBASE.Models;

namespace Faturacao.ExternalServices.Domain
{
    public class AgendaDocumento
    {
        public int IdAgenda { get; set; }
        public DocumentosHistorico Doc { get; set; }

        public AgendaDocumento(int IdAgenda, DocumentosHistorico Doc)
        {
            this.IdAgenda = IdAgenda;
            this.Doc = Doc;
        }
    }
}
