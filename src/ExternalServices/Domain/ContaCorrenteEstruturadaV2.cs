/*
 * Flattens account statements grouped per client into one flat list of ContaCorrente rows. Both
 * overloads walk every header and every detail line in order and create a new row per line. Each
 * row copies the line's document fields and takes the tax number and client name from its header.
 * The V2 overload also casts credit, debit and balance to double. An empty input list gives an
 * empty result.
 */
using System.Collections.Generic;


namespace Faturacao.ExternalServices.Domain
{
    public class ContaCorrenteEstruturadaV2
    {
        public LinhaPrincipalContaCorrente LinhaCabecalho { get; set; }
        public List<LinhaContaCorrente> LinhasDetalhe { get; set; }

        /// <summary>
        /// Starts with an empty header and an empty detail list, so callers can add lines without
        /// null checks.
        /// </summary>
        public ContaCorrenteEstruturadaV2()
        {
            this.LinhaCabecalho = new LinhaPrincipalContaCorrente();
            this.LinhasDetalhe = new List<LinhaContaCorrente>();
        }

        /// <summary>
        /// Example: two clients with three and two lines yield five rows, and the first three carry
        /// the first client's NifCliente and NomeCliente.
        /// </summary>
        public static List<ContaCorrente> ToListaContaCorrente(List<ContaCorrenteEstruturada> LstContaCorrente)
        {
            List<ContaCorrente> lt = new List<ContaCorrente>();
            ContaCorrente cCorrente;
            foreach (ContaCorrenteEstruturada x1 in LstContaCorrente)
            {
                foreach (ContaCorrente x in x1.LinhasDetalhe)
                {
                    cCorrente = new ContaCorrente();
                    cCorrente.Documento = x.Documento;
                    cCorrente.DataDoc = x.DataDoc;
                    cCorrente.Credito = x.Credito;
                    cCorrente.Debito = x.Debito;
                    cCorrente.IdDoc = x.IdDoc;
                    cCorrente.NifCliente = x1.LinhaCabecalho.NifCliente;
                    cCorrente.Numero = x.Numero;
                    cCorrente.Saldo = x.Saldo;
                    cCorrente.Serie = x.Serie;
                    cCorrente.TipoDoc = x.TipoDoc;
                    cCorrente.NomeCliente = x1.LinhaCabecalho.NomeCliente;
                    lt.Add(cCorrente);
                }
            }
            return lt;
        }

        public static List<ContaCorrente> ToListaContaCorrente(List<ContaCorrenteEstruturadaV2> LstContaCorrente)
        {
            List<ContaCorrente> lt = new List<ContaCorrente>();
            ContaCorrente cCorrente;
            foreach (ContaCorrenteEstruturadaV2 x1 in LstContaCorrente)
            {
                foreach (LinhaContaCorrente x in x1.LinhasDetalhe)
                {
                    cCorrente = new ContaCorrente();
                    cCorrente.Documento = x.Documento;
                    cCorrente.DataDoc = x.DataDoc;
                    // Credit, debit and balance are cast to double here, whereas the first
                    // overload copies them directly.
                    cCorrente.Credito = (double)x.Credito;
                    cCorrente.Debito = (double)x.Debito;
                    cCorrente.IdDoc = x.IdDoc;
                    cCorrente.NifCliente = x1.LinhaCabecalho.NifCliente;
                    cCorrente.Numero = x.Numero;
                    cCorrente.Saldo = (double)x.Saldo;
                    cCorrente.Serie = x.Serie;
                    cCorrente.TipoDoc = x.TipoDoc;
                    cCorrente.NomeCliente = x1.LinhaCabecalho.NomeCliente;
                    lt.Add(cCorrente);
                }
            }
            return lt;
        }
    }
}
