/*
 * Reads and saves the general settings through APIConfiguracoesGerais for one connection identity,
 * and orders payment modes by a preferred code list. The constructor also loads the access data
 * for TipoUtilizadorSite.FaturacaoGeral. A missing record is replaced with an empty one, and a
 * null WsUrl with an empty string.
 */
using Faturacao.API.V1;
using Faturacao.API.V2;
using Faturacao.ExternalServices.Domain;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.Services
{
    public class ConfiguracoesGeraisService
    {
        private APIConfiguracoesGerais APIConfiguracoesGerais;
        private AcessoAoServico ApiAcesso;
        private AcessoServico DadosAcesso;
        private string CnnIdent;

        public ConfiguracoesGeraisService(string cnnIdent)
        {
            this.CnnIdent = cnnIdent;
            APIConfiguracoesGerais = new APIConfiguracoesGerais(CnnIdent);
            ApiAcesso = new AcessoAoServico(CnnIdent);
            DadosAcesso = ApiAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (DadosAcesso == null)
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            if (DadosAcesso.WsUrl == null)
                DadosAcesso.WsUrl = "";
        }

        public ConfiguracoesGerais GetConfiguracoesGerais()
        {
            ConfiguracoesGerais result = APIConfiguracoesGerais.Get();

            // A missing record yields a fresh default ConfiguracoesGerais, so callers never get
            // null here.
            if (result == null)
                return new ConfiguracoesGerais();
            else
                return result;
        }

        public ConfiguracoesGerais SaveConfiguracoesGerais(ConfiguracoesGerais conf)
        {
            return APIConfiguracoesGerais.Save(conf);
        }

        /// <summary>
        /// Modes named in OrdemUsar come first, in that order, matched by CodMov, and unknown codes
        /// are skipped. The rest follow via Except, which drops items already placed and any
        /// repeats. Example: order [MB, NU] over [NU, CC, MB] gives [MB, NU, CC].
        /// </summary>
        public static List<ModosPagamento> OrdenaModoPagamento(List<string> OrdemUsar, List<ModosPagamento> ListaModos)
        {
            List<ModosPagamento> lt = new List<ModosPagamento>();

            foreach (var item in OrdemUsar)
            {
                var i = ListaModos.Find(x => x.CodMov == item);
                if (i != null)
                    lt.Add(i);
            }

            var resto = ListaModos.Except(lt);
            lt.AddRange(resto);
            return lt;
        }
    }
}
