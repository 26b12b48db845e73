/*
 * Holds one flat result record as settable properties. Every value except DataHoraReport is kept
 * as a string, so counts, totals and dates such as GrpNumeroTansacoes, GrpTotal, TotalLotePagto,
 * CreDtTm and DataCobranca are never parsed here, and callers must convert them before doing
 * arithmetic or comparing them. There is no constructor, so every string starts null and
 * DataHoraReport starts at DateTime.MinValue. Codes and their descriptions, such as
 * CodigoCabecalho and DescricaoCodigoCabecalho, sit in separate fields, and setting one does not
 * change the other.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class ResultadosDD
    {
        private string _CreDtTm;
        private string _GrpMsgId;
        /// <summary>
        /// This is kept as text, so ordinal comparison ranks "10" before "9". Parse it before
        /// comparing or summing.
        /// </summary>
        private string _GrpNumeroTansacoes;
        /// <summary>
        /// Totals are strings, so the decimal separator and precision are whatever the setter
        /// supplied. Nothing here normalises them.
        /// </summary>
        private string _GrpTotal;
        private string _CodigoCabecalho;
        private string _DescricaoCodigoCabecalho;
        private string _CodigoLotePagamento;
        private string _DescricaoCodigoLotePagamento;
        private string _ReferenciaDoc;
        private string _CodigoMensagemServico;
        private string _MensagemCodigoMensagemServico;
        /// <summary>
        /// Each reason code and its message are independent fields. Either one can be null while
        /// the other is set.
        /// </summary>
        private string _CodigoMotivoReversao;
        private string _MensagemCodigoMotivoReversao;
        private string _TotalLotePagto;   
        private string _DataCobranca;
        private string _TipoCobranca;
        private string _Mandato;
        private string _NomeDevedor;
        private string _IBANDev;
        /// <summary>
        /// IBANDev and BICDev hold the raw text assigned to them, with no format check in this
        /// class.
        /// </summary>
        private string _BICDev;
        /// <summary>
        /// This is the only field typed as DateTime, so it is the only one that can be compared
        /// directly without parsing.
        /// </summary>
        private DateTime _DataHoraReport;

        
        public string CreDtTm { get => _CreDtTm; set => _CreDtTm = value; }
        public string GrpMsgId { get => _GrpMsgId; set => _GrpMsgId = value; }
        public string GrpNumeroTansacoes { get => _GrpNumeroTansacoes; set => _GrpNumeroTansacoes = value; }
        public string GrpTotal { get => _GrpTotal; set => _GrpTotal = value; }
        public string CodigoCabecalho { get => _CodigoCabecalho; set => _CodigoCabecalho = value; }
        public string DescricaoCodigoCabecalho { get => _DescricaoCodigoCabecalho; set => _DescricaoCodigoCabecalho = value; }
        public string CodigoLotePagamento { get => _CodigoLotePagamento; set => _CodigoLotePagamento = value; }
        public string DescricaoCodigoLotePagamento { get => _DescricaoCodigoLotePagamento; set => _DescricaoCodigoLotePagamento = value; }
        public string ReferenciaDoc { get => _ReferenciaDoc; set => _ReferenciaDoc = value; }
        public string CodigoMensagemServico { get => _CodigoMensagemServico; set => _CodigoMensagemServico = value; }
        public string MensagemCodigoMensagemServico { get => _MensagemCodigoMensagemServico; set => _MensagemCodigoMensagemServico = value; }
        public string CodigoMotivoReversao { get => _CodigoMotivoReversao; set => _CodigoMotivoReversao = value; }
        public string MensagemCodigoMotivoReversao { get => _MensagemCodigoMotivoReversao; set => _MensagemCodigoMotivoReversao = value; }
        public string TotalLotePagto { get => _TotalLotePagto; set => _TotalLotePagto = value; }
        public string DataCobranca { get => _DataCobranca; set => _DataCobranca = value; }
        public string TipoCobranca { get => _TipoCobranca; set => _TipoCobranca = value; }
        public string Mandato { get => _Mandato; set => _Mandato = value; }        
        public string NomeDevedor { get => _NomeDevedor; set => _NomeDevedor = value; }
        public string IBANDev { get => _IBANDev; set => _IBANDev = value; }
        public string BICDev { get => _BICDev; set => _BICDev = value; }
        public DateTime DataHoraReport { get => _DataHoraReport; set => _DataHoraReport = value; }


    }
}
