/*
 * Lists the document kinds. Indefinido comes first, so it has the value 0 and is the default of
 * any unset TipoDoc.
 */
namespace Faturacao.ExternalServices
{
    public enum TipoDoc 
    {
        Indefinido,
        Fatura,
        FaturaRecibo,
        NotaCredito,
        NotaDebito,
        Proforma,
        Recibo,
        ValorExcesso,
        DocInterno,
        Adiantamento,
        PagamentoCliente,
        FaturaAdiantamento,
        AutoLiquidacao,
        RegularizacaoContaCorrente,
        RegularizacaoAdiantamento,
        SemIdentificacao
    }

}
