/*
 * Exposes the client operations of IClientes by forwarding each call to a service instance
 * obtained once from WsGerais.GetService with the given access data. No method adds logic.
 * Arguments pass through unchanged, and the return value and the out message come straight from
 * that service, so error reporting depends on what the service puts in Msg. WsFaturacaoClientes
 * derives from this base and also keeps the access data it was created with.
 */
using System;
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Clientes
{
    public class ClientesBase : IClientes
    {
        /// <summary>
        /// Set once in the constructor and used by every method; if GetService yields null, each
        /// call throws a NullReferenceException.
        /// </summary>
        IClientes Service = null;

        public ClientesBase(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IClientes>(acesso);
        }


        public List<Faturacao.ExternalServices.Domain.DadosCliente> GetClientesListaIds(List<string> Lids, out string Msg)
        {
            return Service.GetClientesListaIds(Lids, out Msg);
        }

        public DadosCliente GetCliente(string Cod, out string Msg)
        {
            return Service.GetCliente(Cod, out Msg);
        }

        public DadosCliente GetClienteNif(string Nif, out string Msg)
        {
            return Service.GetClienteNif(Nif, out Msg);
        }

        public DadosCliente GuardarCliente(DadosCliente Cliente, out string Msg)
        {
            return Service.GuardarCliente(Cliente, out Msg);
        }

        public bool RemoveCliente(string Nif, out string Msg)
        {
            return Service.RemoveCliente(Nif, out Msg);
        }

        public List<Faturacao.ExternalServices.Domain.DocumentosPendentes> GetPendentesCliente(string Nif, string codigoCli, out string Msg)
        {
            return Service.GetPendentesCliente(Nif, codigoCli, out Msg);
        }

        /// <summary>
        /// Here the out message comes before the date range, matching the order in the service
        /// call.
        /// </summary>
        public List<Faturacao.ExternalServices.Domain.DocumentosPendentes> GetPendentes(out string Msg, DateTime DataInicio, DateTime ate)
        {
            return Service.GetPendentes(out Msg, DataInicio, ate);
        }

        public List<DadosCliente> GetListaClientes(out string Msg)
        {
            return Service.GetListaClientes(out Msg);
        }
        public List<ClienteSimplificado> GetListaClientesSimples(out string Msg)
        {
            return Service.GetListaClientesSimples(out Msg);
        }
        
        public List<DadosCliente> GuardarListaClientes(List<DadosCliente> LstClientes, out string Msg)
        {
            return Service.GuardarListaClientes(LstClientes, out Msg);
        }

        /// <summary>
        /// Unlike the other members, this one has no out message; the outcome comes back inside the
        /// APIResponse.
        /// </summary>
        public APIResponse<string> AlteraCodigoCliente(string codigoAntigo, string codigoNovo)
        {
            return Service.AlteraCodigoCliente(codigoAntigo, codigoNovo);
        }

    }
    public class WsFaturacaoClientes : ClientesBase
    {
        AcessoServico DadosAcesso;

        public WsFaturacaoClientes(AcessoServico DadosAcesso)
            : base(DadosAcesso)
        {
            // Kept in addition to the copy passed to the base constructor, which uses it only to
            // obtain the service.
            this.DadosAcesso = DadosAcesso;
        }
    }
}
