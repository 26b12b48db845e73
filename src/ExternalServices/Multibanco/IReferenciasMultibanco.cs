using System;
using System.Collections.Generic;
using Faturacao.Services;
using Faturacao.DBASE.Models;
using InovarMais.Core.Shared;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.ExternalServices.Multibanco
{
    /// <summary>
    /// Interface Referências de Pagamento/Multibanco
    /// </summary>
    public interface IReferenciasMultibanco
    {
        /// <summary>
        /// Devolve o Nome do interface que está a ser utilizado
        /// </summary>
        /// <returns></returns>
        string GetServiceName();

        /// <summary>
        /// Cria referência de Pagamento
        /// </summary>
        /// <param name="dataDoc">DataDoc</param>
        /// <param name="idDoc">IdDoc</param>
        /// <param name="serieDoc">serieDoc</param>
        /// <param name="valorDoc">valorDoc</param>
        /// <param name="numeroDoc">numeroDoc</param>
        /// <param name="tipoDoc">tipoDoc</param>
        /// <param name="utilizadorLog">utilizadorLog</param>
        /// <returns></returns>
        APIResponse<string> CriarReferencia(DateTime dataDoc, string idDoc, string serieDoc, double valorDoc, int numeroDoc, string tipoDoc, string utilizadorLog, decimal? valorPagar, string processo);


        /// <summary>
        /// Grava referencia gerada
        /// </summary>
        /// <param name="referenciaGerada">referenciaGerada</param>
        /// <param name="idExterno">idExterno</param>
        /// <param name="dataDoc">dataDoc</param>
        /// <param name="idDoc">idDoc</param>
        /// <param name="serieDoc">serieDoc</param>
        /// <param name="valorDoc">valorDoc</param>
        /// <param name="numeroDoc">numeroDoc</param>
        /// <param name="entidade">entidade</param>
        /// <param name="utilizadorLog">utilizadorLog</param>
        /// <returns></returns>
        ReferenciaGeradaDocFat SaveReferencia(string referenciaGerada, string idExterno, DateTime dataDoc, string idDoc, string serieDoc, double valorDoc, int numeroDoc, string entidade, string utilizadorLog);

        /// <summary>
        /// Cancela referência gerada
        /// </summary>
        /// <param name="idDoc">idDoc</param>
        /// <returns></returns>
        APIResponse<string> CancelaReferenciaIdDoc(string idDoc);

        /// <summary>
        /// Verifica se configuração está correta
        /// </summary>
        /// <returns></returns>
        bool ConfiguracaoValida();

        /// <summary>
        /// OBJECTO QUE DEVE RETORNAR A ESTRUTURA DAS CONFIGURAÇÕES DE MB E PODE SER CASTED
        /// </summary>
        /// <returns></returns>
        object GetObjectConfigStruct();

        /// <summary>
        /// Cria Referências for many
        /// </summary>
        /// <param name="lst"></param>
        /// <param name="utilizadorLog"></param>
        /// <param name="pBar"></param>
        /// <returns></returns>
        APIResponse<List<string>> CriaReferencias(List<DocumentosHistorico> lst, string utilizadorLog, ProgressReporter pBar);

        /// <summary>
        /// Lista de pagamentos para gerar recibos
        /// </summary>
        /// <param name="de"></param>
        /// <param name="ate"></param>
        /// <param name="acesso"></param>
        /// <returns></returns>
        List<DadosMB> GetListaPagamentosParaRecibo(DateTime de, DateTime ate, AcessoServico acesso);

        /// <summary>
        /// Devolve a Entidade do Interface
        /// </summary>
        /// <returns></returns>
        string GetEntidade();
    }

    /// <summary>
    /// Serviço a utilizar
    /// </summary>
    public enum TipoServico
    {
        /// <summary>
        /// Value 0, the default when no provider is configured; real providers start at 1 and the
        /// rest follow in order, so keep new providers at the end.
        /// </summary>
        Indefenido,
        /// <summary>
        /// If then pay
        /// </summary>
        IfThenPay = 1,
        /// <summary>
        /// Refer de Mocambique
        /// </summary>
        ReferMocambique,
        /// <summary>
        /// Izipay
        /// </summary>
        IZIPay,
        /// <summary>
        /// EuPago
        /// </summary>
        EuPago
    };
}
