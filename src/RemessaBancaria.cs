using System;
using System.Collections.Generic;

namespace Faturacao
{
    /// <summary>
    /// A bank direct-debit remittance; LinhasRem holds its lines, and both constructors create that
    /// list empty so it is never null.
    /// </summary>
    public class RemessaBancaria
    {
        public int Id { get; set; }
        public int IdFicheiro { get; set; }
        public int Ano { get; set; }
        public DateTime DataRemessa { get; set; }
        public double ValorTotal { get; set; }
        public DateTime DataCobranca { get; set; }
        public List<LinhasRemessasBanc> LinhasRem { get; set; }

        public string RespMsgCabecalho { get; set; }
        public string RespCodigoMsgCabecalho { get; set; }
        public bool ReExportar { get; set; }
        /// <summary>
        /// Serve para ser utilizado no final da exportação da remessa para indicar qual a remessa inicial que foi usada na exportação de uma nova remessa (reexportar).
        /// Se tiver a TRUE significa que houve uma remessa de reexportação e este ficheiro já foi exportado uma nova versão
        /// </summary>
        public bool FoiReExportado { get; set; }
        public bool TotalmenteRejeitada { get; set; }

        public RemessaBancaria()
        {
            DataRemessa = DateTime.Today;
            // No collection date yet; 1 Jan 1900 marks it as unset.
            DataCobranca = new DateTime(1900, 1, 1);
            LinhasRem = new List<LinhasRemessasBanc>();

            // The header response fields start empty until a bank reply is stored.
            RespCodigoMsgCabecalho = "";
            RespMsgCabecalho = "";
        }

        /// <summary>
        /// Id, IdFicheiro and the re-export flags stay at their defaults, false and 0, and must be
        /// set later.
        /// </summary>
        public RemessaBancaria(int Ano, DateTime DataRemessa, double ValorTotal, DateTime DataCobranca)
        {
            this.Ano = Ano;
            this.DataRemessa = DataRemessa;
            LinhasRem = new List<LinhasRemessasBanc>();
            this.ValorTotal = ValorTotal;
            this.DataCobranca = DataCobranca;

            RespCodigoMsgCabecalho = "";
            RespMsgCabecalho = "";
        }
    }
}
