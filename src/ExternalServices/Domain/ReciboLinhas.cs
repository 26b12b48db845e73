/*
 * Pairs one DocumentoDeLiquidacao with its list of LinhaDocumentoDeLiquidacao behind explicit
 * backing fields. The properties add no logic.
 */
using System.Collections.Generic;
using MilaLia.Core;
using ServiceStack.DataAnnotations;
using ServiceStack.Text;
using Faturacao.DBASE.Models.Documentos;

namespace Faturacao.ExternalServices.Domain
{
    public class ReciboLinhas
    {
        private DocumentoDeLiquidacao _recibo;
        private List<LinhaDocumentoDeLiquidacao> _lstLinhasRecibo;

        public DocumentoDeLiquidacao Recibo
        {
            get { return _recibo; }
            set { _recibo = value; }
        }
        public List<LinhaDocumentoDeLiquidacao> Linhas
        {
            get { return _lstLinhasRecibo; }
            set { _lstLinhasRecibo = value; }
        }

        /// <summary>
        /// Stores both references as given, with no copy and no null check, so later changes the
        /// caller makes to the list show through Linhas.
        /// </summary>
        public ReciboLinhas(DocumentoDeLiquidacao Recibo, List<LinhaDocumentoDeLiquidacao> Linhas)
        {
            this.Recibo = Recibo;
            this.Linhas = Linhas;
        }
    }
}
