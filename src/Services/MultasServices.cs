/*
 * Gives access to fines stored through APIMultas, which is created from a connection identifier
 * passed to the constructor. The constructor also loads the general invoicing access record and
 * makes sure it exists with a non-null URL. The reads never return null: a missing list or fine
 * comes back as an empty one.
 */
using System.Collections.Generic;
using Faturacao.Helpers;
using System.Web;
using Faturacao.API.V1;
using Faturacao.API.V2;

using Faturacao.ExternalServices.Domain;

namespace Faturacao.Services
{
    public class MultasServices
    {
        private APIMultas APIMultas;
        private AcessoAoServico ApiAcesso;

        private AcessoServico DadosAcesso;
        private string CnnIdent;

        public MultasServices( string cnnIdent)
        {
            CnnIdent = cnnIdent;

            APIMultas = new APIMultas( CnnIdent );
            ApiAcesso = new AcessoAoServico( CnnIdent );
            
            // When no access record exists, an empty one with a blank URL takes its place, so
            // DadosAcesso and WsUrl are never null after construction.
            DadosAcesso = ApiAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (DadosAcesso == null)
                DadosAcesso = new AcessoServico( 0, "", "", "", false, false );

            if (DadosAcesso.WsUrl == null)
                DadosAcesso.WsUrl = "";
        }

        public List<Multa> GetMultas()
        {
            List<Multa> Multas = APIMultas.GetAll();

            if (Multas == null)
                return new List<Multa>();

            return Multas;
        }

        public Multa GetMulta( int id )
        {
            Multa Multa = APIMultas.Get( id );

            // A missing fine yields a new default Multa rather than null, so callers have to tell
            // it apart from a stored fine by its contents.
            if (Multa == null)
                return new Multa();

            return Multa;
        }
        
        public Multa SaveMulta( Multa multa )
        {

            // Returns whatever APIMultas.Save returns, without the null replacement used by the
            // read methods.
            return APIMultas.Save( multa );
        }

        public void DeleteMulta( Multa multa )
        {
            // Only the fine's Id is passed on to the delete call.
            APIMultas.Delete( multa.Id );
        }

        public bool ExisteConfig()
        {
            try
            {
                // Any exception raised by the check is treated as meaning no configuration exists.
                return APIMultas.ExisteConfig();
            }
            catch
            {
                return false;
            }


        }
    }
}
