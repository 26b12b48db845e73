using System.Collections.Generic;
using Newtonsoft.Json;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// General settings stored as a single row identified by Id.
    /// </summary>
    public class ConfiguracoesGerais
    {
        /// <summary>
        /// id da tabela na bd
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Indica se apenas é para permitir anular FA apenas no mes em que e criada
        /// </summary>
        public bool PermitirAnularFASoNoMes { get; set; }
        /// <summary>
        /// Modo de Pagamento por defeito nas contas correntes
        /// </summary>
        public string ModoPagPorDefeito { get; set; }

        /// <summary>
        /// The order of the payment modes. It starts as an empty list, not null.
        /// </summary>
        public List<string> OrdModoPag { get; set; }

        /// <summary>
        /// Número de casas decimais de arredondamento
        /// </summary>
        public int? DecArred { get; set; }    // nullable

        /// <summary>
        /// Lista das descrições dos movimentos bancários para apresentar na CC
        /// </summary>
        public List<MovimentoBancConta> MovsBanc { get; set; }

        /// <summary>
        /// Lista dos IBAN's para incluir nos documentos/pdf
        /// </summary>
        public List<InfoIban> LstIBANs { get; set; }

        /// <summary>
        /// The lists start empty so callers can add to them without a null check. DecArred stays
        /// null when no rounding has been set.
        /// </summary>
        public ConfiguracoesGerais() : base()
        {
            this.Id = 0;
            this.PermitirAnularFASoNoMes = false;
            this.OrdModoPag = new List<string>();
            this.MovsBanc = new List<MovimentoBancConta>();
            this.LstIBANs = new List<InfoIban>();
        }
    }
}
