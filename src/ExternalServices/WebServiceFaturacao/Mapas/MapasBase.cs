/*
 * Offers catalogues of available report maps and forwards report and data requests to another
 * IMapas implementation. The constructor gets that implementation from WsGerais.GetService using
 * the access data. Each interface method passes its arguments straight through and returns the
 * service's result unchanged. The catalogue methods build fresh InfoMapas lists on every call,
 * each entry pairing a code, a label and a TipoMapa value. The combined catalogue joins the
 * current-account and sales lists. WsFaturacaoMapasV2 adds only a stored copy of the access data
 * and inherits all behaviour.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Mapas
{
    public class MapasBase : IMapas
    {
        /// <summary>
        /// Set only in the constructor. Every forwarding method below calls it with no null check.
        /// </summary>
        IMapas Service = null;

        /// <summary>
        /// Every member has an explicit int value, so reordering the members does not change their
        /// numbers. Catalogue entries are tagged with these values.
        /// </summary>
        public enum TipoMapa : int
        {
            EstatisticaVendas = 0,
            PendentesCliente = 1,
            DocsVendaEmitidos = 2,
            AnaliseLiquidacoesVendas = 3,
            DocsEmitidosContaCorrente = 4,
            ExtratoContaCorrente = 5,
            RecebimentosFormaPag = 6,
            PlanosPagamentosPorAluno = 7,
            RelDocumentosProcessados = 8,
            AlunosAssocPlano = 9,
            ProdutosPorAluno = 10,
            MapaIva = 11,
            ResponsaveisFinaceiros = 12,
            DeclaracaoRendimentos = 13
        }

        public MapasBase(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IMapas>(acesso);
        }

        /// <summary>
        /// Seven entries, returned in a new list each call, so callers may change it without
        /// affecting later calls.
        /// </summary>
        public List<InfoMapas> GetListaMapasCCDisponiveis()
        {
            return new List<InfoMapas>()
            {
                new InfoMapas("DOCS_EMITIDOS_CC","Documentos emitidos de conta corrente",TipoMapa.DocsEmitidosContaCorrente),
                new InfoMapas("EXTRATO_CC","Extrato de conta corrente",TipoMapa.ExtratoContaCorrente),
                new InfoMapas("REC_FORMAPAG","Recebimentos por forma de pagamento",TipoMapa.RecebimentosFormaPag),
                new InfoMapas("PLANOPAG_ALUNO","Planos de pagamento por Aluno",TipoMapa.PlanosPagamentosPorAluno),
                new InfoMapas("REL_DOC_PROCESS","Relação de documentos processados",TipoMapa.RelDocumentosProcessados),
                new InfoMapas("ALUNS_ASSOC_PLANO","Alunos associados a cada plano (Excel)",TipoMapa.AlunosAssocPlano),
                new InfoMapas("PROD_POR_ALUNO","Produtos associados a cada aluno (Excel)",TipoMapa.ProdutosPorAluno)
            };
        }

        /// <summary>
        /// Seven entries, none of whose codes appear in the current-account list, so the combined
        /// catalogue has no duplicate codes.
        /// </summary>
        public List<InfoMapas> GetListaMapasVendasDisponiveis()
        {
            return new List<InfoMapas>()
            {
                new InfoMapas("ESTAT_VENDAS","Estatisticas de vendas",TipoMapa.EstatisticaVendas),
                new InfoMapas("PEND_CLI","Pendentes de Cliente",TipoMapa.PendentesCliente),
                new InfoMapas("DOCS_EMITIDOS","Documentos de Venda Emitidos",TipoMapa.DocsVendaEmitidos),
                new InfoMapas("AN_LIQ_VENDAS","Análise de liquidações de vendas",TipoMapa.AnaliseLiquidacoesVendas),
                new InfoMapas("MAPA_IVA","Mapa de IVA",TipoMapa.MapaIva),
                new InfoMapas("RESP_FINANCEIROS","Responsáves financeiros",TipoMapa.ResponsaveisFinaceiros),
                new InfoMapas("DECLA_RENDIMENTOS","Declaração de rendimentos",TipoMapa.DeclaracaoRendimentos)
            };
        }

        /// <summary>
        /// Draws its entries from both other catalogues, such as PEND_CLI and DECLA_RENDIMENTOS
        /// from the sales list. It leaves out REC_FORMAPAG, ALUNS_ASSOC_PLANO and PROD_POR_ALUNO.
        /// </summary>
        public List<InfoMapas> GetListaMapasAlunosDisponiveis()
        {
            return new List<InfoMapas>()
            {
                new InfoMapas("DOCS_EMITIDOS_CC","Documentos emitidos de conta corrente",TipoMapa.DocsEmitidosContaCorrente),
                new InfoMapas("EXTRATO_CC","Extrato de conta corrente",TipoMapa.ExtratoContaCorrente),
                new InfoMapas("PLANOPAG_ALUNO","Planos de pagamento por Aluno",TipoMapa.PlanosPagamentosPorAluno),
                new InfoMapas("REL_DOC_PROCESS","Relação de documentos processados",TipoMapa.RelDocumentosProcessados),
                new InfoMapas("PEND_CLI","Pendentes de Cliente",TipoMapa.PendentesCliente),
                new InfoMapas("DECLA_RENDIMENTOS","Declaração de rendimentos",TipoMapa.DeclaracaoRendimentos)
            };
        }

        /// <summary>
        /// Yields 14 entries, current-account first and then sales. The student list is not
        /// included.
        /// </summary>
        public List<InfoMapas> GetListaMapasDisponiveis()
        {
            List<InfoMapas> lstRes = new List<InfoMapas>();
            lstRes.AddRange(GetListaMapasCCDisponiveis());
            lstRes.AddRange(GetListaMapasVendasDisponiveis());
            return lstRes;
        }

        /// <summary>
        /// Overload that selects a year and a month range; the report bytes come back exactly as
        /// the service returns them.
        /// </summary>
        public byte[] ImprimirEstatisticas(int Ano, int MesInicial, int MesFinal, string Mapa, bool incluirAnulados)
        {
            return Service.ImprimirEstatisticas(Ano, MesInicial, MesFinal, Mapa, incluirAnulados);
        }

        public byte[] ImprimirDocumentosEmitidos(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim, bool IncluirAnulados, bool formatoExcel)
        {
            return Service.ImprimirDocumentosEmitidos(Ano, NifCliente, DataInicio, DataFim, IncluirAnulados, formatoExcel);
        }

        public byte[] ImprimirAnaliseLiquidacoesVendas(int Ano, string NifCliente)
        {
            return Service.ImprimirAnaliseLiquidacoesVendas(Ano, NifCliente);
        }

        public byte[] ImprimirDocumentosEmitidosContaCorrente(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim, bool formatoExcel)
        {
            return Service.ImprimirDocumentosEmitidosContaCorrente(Ano, NifCliente, DataInicio, DataFim, formatoExcel);
        }

        public string GetNomeEmpresaFaturacao()
        {
            return Service.GetNomeEmpresaFaturacao();
        }

        /// <summary>
        /// Msg is passed by reference, so any message the service writes reaches the caller.
        /// </summary>
        public List<ExternalServices.Domain.EstatReceitas> GetEstatisticaReceitas(int Ano, int Mes, ref string Msg)
        {
            return Service.GetEstatisticaReceitas(Ano, Mes, ref Msg);
        }

        public List<ExternalServices.Domain.MapaIva> GetListaMapaIva(DateTime DataInicio, DateTime DataFim)
        {
            return Service.GetListaMapaIva(DataInicio,DataFim);
        }

        public ExternalServices.Domain.APIResponse<ExternalServices.Domain.DadosEmpresa> GetDadosEmpresa()
        {
            return Service.GetDadosEmpresa();
        }

        /// <summary>
        /// Overload that selects a date range and a list of document types instead of a year and
        /// months.
        /// </summary>
        public byte[] ImprimirEstatisticas(DateTime dataInicial, DateTime dataFinal, string mapa, bool incluirAnulados, List<string> tiposDoc)
        {
            return Service.ImprimirEstatisticas(dataInicial, dataFinal, mapa, incluirAnulados, tiposDoc);
        }

        /// <summary>
        /// One catalogue entry, linking a code and a display label to a TipoMapa value.
        /// </summary>
        public class InfoMapas
        {

            string _codigo;
            string _descrição;
            TipoMapa _tipo;
            public string Codigo { get => _codigo; set => _codigo = value; }
            public string Descricao { get => _descrição; set => _descrição = value; }
            public TipoMapa Tipo { get => _tipo; set => _tipo = value; }

            /// <summary>
            /// Tipo is not set here, so it takes the enum default 0, which is EstatisticaVendas.
            /// </summary>
            public InfoMapas()
            {
                Codigo = "";
                Descricao = "";
            }

            public InfoMapas(string Codigo, string Descricao, TipoMapa Tipo)
            {
                this.Codigo = Codigo;
                this.Descricao = Descricao;
                this.Tipo = Tipo;
            }



        }

    }


    /// <summary>
    /// Adds no members beyond its own copy of the access data.
    /// </summary>
    public class WsFaturacaoMapasV2 : MapasBase
    {
        AcessoServico DadosAcesso;

        /// <summary>
        /// The same access data goes to the base constructor, which creates the service, and is
        /// also kept in this instance.
        /// </summary>
        public WsFaturacaoMapasV2(AcessoServico DadosAcesso) : base(DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

    }

}
