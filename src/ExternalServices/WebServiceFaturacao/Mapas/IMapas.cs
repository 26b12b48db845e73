/*
 * A contract for the billing web service's statistics and listings; WsGerais.GetService picks the
 * SIGE or ERP implementation. Printed maps come back as file bytes, and other members return data
 * lists or company details.
 */
using Faturacao.ExternalServices.Domain;
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Mapas
{
    /// <summary>
    /// Reports of the billing web service: printed maps come back as file bytes, the rest as data.
    /// </summary>
    public interface IMapas
    {
        /// <summary>
        /// Covers a month range within one year; the overload below takes exact dates and a list of
        /// document types.
        /// </summary>
        byte[] ImprimirEstatisticas(int Ano, int MesInicial, int MesFinal, string Mapa, bool incluirAnulados);

        byte[] ImprimirEstatisticas(DateTime dataInicial, DateTime dataFinal, string mapa, bool incluirAnulados, List<string> tiposDoc);

        /// <summary>
        /// formatoExcel asks for a spreadsheet instead of the printed map.
        /// </summary>
        byte[] ImprimirDocumentosEmitidos(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim, bool IncluirAnulados, bool formatoExcel);

        byte[] ImprimirAnaliseLiquidacoesVendas(int Ano, string NifCliente);

        byte[] ImprimirDocumentosEmitidosContaCorrente(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim, bool formatoExcel);

        string GetNomeEmpresaFaturacao();

        /// <summary>
        /// Problems are reported through the ref Msg, since the list return has no room for them.
        /// </summary>
        List<EstatReceitas> GetEstatisticaReceitas(int Ano, int Mes, ref string Msg);

        List<MapaIva> GetListaMapaIva(DateTime DataInicio, DateTime DataFim);

        APIResponse<DadosEmpresa> GetDadosEmpresa();
    }
}
