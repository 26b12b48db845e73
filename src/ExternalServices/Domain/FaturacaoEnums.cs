using System.ComponentModel;
using System.Xml.Serialization;
using Faturacao.DBASE.Models;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Tipo de acesso à funcionalidade
    /// </summary>
    public enum TipoFuncionalidade
    {
        /// <summary>
        /// The Description text is the label shown for each access right; the numeric values start
        /// at 1 and may be persisted, so do not renumber.
        /// </summary>
        [Description("Criar notas de crédito")]
        CriarNC = 1,
        [Description("Criar faturas")]
        CriarFA = 2,
        [Description("Criar recibos")]
        CriarRE = 3,
        [Description("Anular notas de crédito")]
        AnularNC = 4,
        [Description("Anular FAC")]
        AnularFAC = 5,
        [Description("Anular faturas")]
        AnularFA = 6,
        [Description("Anular recibos")]
        AnularRE = 7,
    }

    /// <summary>
    /// Define o módulo de faturação
    /// </summary>
    public enum ModuloFaturacao
    {
        /// <summary>
        /// Implicit value 0, the default for an unset field; the real modules are 1 and 2.
        /// </summary>
        Indefenido,
        Vendas = 1,
        ContaCorrente = 2
    }

    public enum Periodicidade
    {
        /// <summary>
        /// Value 0, so an unset field means every period.
        /// </summary>
        Todos,
        Mensal,
        Trimestral
    }


    public enum TipoDescontoAplicacao
    {
        /// <summary>
        /// Value 0 marks that no discount source was chosen.
        /// </summary>
        Indefinido,
        Plano,
        TabelaDesconto
    }

    /// <summary>
    /// The kind of site user, whose value is the id of the service access settings it works with.
    /// </summary>
    public enum TipoUtilizadorSite
    {
        FaturacaoGeral = 1
    }
}
