/*
 * Groups one header entry with a list of detail entries, both of type ContaCorrente; the
 * constructor creates an empty header and an empty list, so neither property starts out null
 * unless a caller reassigns it.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ContaCorrenteEstruturada
    {
        private ContaCorrente _linhaCabecalho;

        public ContaCorrente LinhaCabecalho
        {
            get { return _linhaCabecalho; }
            set { _linhaCabecalho = value; }
        }

        private List<ContaCorrente> _linhasDetalhe;

        public List<ContaCorrente> LinhasDetalhe
        {
            get { return _linhasDetalhe; }
            set { _linhasDetalhe = value; }
        }

        public ContaCorrenteEstruturada()
        {
            LinhaCabecalho = new ContaCorrente();
            LinhasDetalhe = new List<ContaCorrente>();
        }
    }
}
