using System;
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Clientes
{
    /// <summary>
    /// Customer operations against the billing web service; each reports problems through the Msg
    /// output.
    /// </summary>
    public interface IClientes
    {
        /// <summary>
        /// Devolve lista de clientes pelo id
        /// </summary>
        /// <returns></returns>
        List<DadosCliente> GetClientesListaIds(List<string> Lids, out string Msg);

        /// <summary>
        /// Devolve listagem de todos os clientes com dada Cod
        /// </summary>
        /// <returns></returns>
        DadosCliente GetCliente(string Cod, out string Msg);

        /// <summary>
        /// Devolve listagem de todos os clientes com dada NIF
        /// </summary>
        /// <returns></returns>
        DadosCliente GetClienteNif(string Nif, out string Msg);

        /// <summary>
        /// Guarda informação do cliente
        /// </summary>
        /// <param name="Cliente"></param>
        /// <returns></returns>
        DadosCliente GuardarCliente(DadosCliente Cliente, out string Msg);

        /// <summary>
        /// Remove Cliente
        /// </summary>
        /// <param name="Nif"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        bool RemoveCliente(string Nif, out string Msg);

        /// <summary>
        /// Obtem os documentos pendentes de um cliente
        /// </summary>
        /// <returns></returns>
        List<DocumentosPendentes> GetPendentesCliente(string Nif, string codigoCli, out string Msg);

        /// <summary>
        /// Obtem os documentos pendentes
        /// </summary>
        /// <returns></returns>
        List<DocumentosPendentes> GetPendentes(out string Msg, DateTime DataInicio, DateTime ate);

        /// <summary>
        /// Obtem a listagem de clientes
        /// </summary>
        /// <returns></returns>
        List<DadosCliente> GetListaClientes(out string Msg);

        /// <summary>
        /// Obtem a listagem de clientes
        /// </summary>
        /// <returns></returns>
        List<ClienteSimplificado> GetListaClientesSimples(out string Msg);

        /// <summary>
        /// Grava Lista de clientes
        /// </summary>
        /// <param name="LstClientes"></param>
        /// <returns></returns>
        List<DadosCliente> GuardarListaClientes(List<DadosCliente> LstClientes, out string Msg);


        /// <summary>
        /// Altera código de cliente em BD
        /// </summary>
        APIResponse<String> AlteraCodigoCliente(string codigoAntigo, string codigoNovo);
    }
}
