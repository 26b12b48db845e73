/*
 * Reads and saves product families through the invoicing web API, building a new WsService for
 * each call from the shared access data. GetFamilias maps each returned named item to a Familias,
 * with its numeric ID stored as text. SaveFamilias first asks the API for the IRS sector id, then
 * posts the family with that sector and writes the returned id back into the caller's object. The
 * subfamily methods and the delete methods make no remote call and return empty results.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Familias;
using Faturacao.Helpers;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;


namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    public class FamiliasService : IFamilias
    {
        public const string FAMILIA_GERAL = "Geral";


        /// <summary>
        /// Access data whose URL, NIF and secret every WsService built here uses to reach and
        /// authenticate with the API.
        /// </summary>
        private AcessoServico _dadosAcesso;

        public FamiliasService( AcessoServico dadosAcesso )
        {
            this._dadosAcesso = dadosAcesso;
        }


        ////****** Familia ***********
        public List<Domain.Familias> GetFamilias( out string Msg )
        {
            var API = new WsService( _dadosAcesso, @"FaturacaoAPI/Produtos/GetFamilia" );
            // The response type is the whole body wrapper, so a failed request leaves Dados empty
            // and the method returns an empty list, with Msg carrying the error text.
            var Resp = API.GET_GeralV2<SIGEResponse<List<NamedItem>>>();

            Msg = Resp.Message;

            var Familias = new List<Domain.Familias>();
            if (Resp.Dados == null)
                return Familias;

            // Value is the list inside the wrapper; a wrapper without it also yields an empty list
            // rather than null.
            if (Resp.Dados.Value == null)
                return Familias;
            
            foreach (var Familia in Resp.Dados.Value)
            {
                var Fam = new Domain.Familias();
                // The numeric id becomes the family code as text, so ID 12 becomes "12".
                Fam.Familia = Familia.ID.ToString();
                Fam.Descricao = Familia.Name;
                Familias.Add( Fam );
            }
            return Familias;
        }

        /// <summary>
        /// Every family is saved under the IRS sector returned by GetIDSectorIRSOutros; when that
        /// lookup fails, it returns without saving and Msg says so.
        /// </summary>
        public void SaveFamilias( ExternalServices.Domain.Familias familia, out string Msg )
        {
            Msg = "";

            var IDSectorIRSOutros = GetIDSectorIRSOutros();
            if (IDSectorIRSOutros == null)
            {
                Msg = "Não foi possível obter o setor de IRS Outros";
                return;
            }
            
            var API = new WsService( _dadosAcesso, @"FaturacaoAPI/Produtos/SaveOrUpdateFamilia" );
            var FamiliaSIGE = familia.ToSIGE();
            // The sector id is set on the converted object just before posting, so every saved
            // family carries the sector looked up above.
            FamiliaSIGE.refSectorIRS = IDSectorIRSOutros;
            var Resp = API.POST_DadosV2<SIGEResponse<long?>>( FamiliaSIGE );
            Msg = Resp.Message;

            // The id returned by the API is written back into the caller's object; when the reply
            // has no id the code becomes an empty string, which callers can test to tell that
            // nothing was saved.
            familia.Familia = Resp.Dados != null && Resp.Dados.Value != null ? Resp.Dados.Value.ToString() : "";
        }

        /// <summary>
        /// Returns an empty list without contacting the API.
        /// </summary>
        public List<Domain.SubFamilias> GetSubFamilias( out string Msg )
        {
            Msg = "";
            return new List<Domain.SubFamilias>();
        }

        /// <summary>
        /// Does nothing beyond clearing Msg.
        /// </summary>
        public void SaveSubFamilias( Domain.SubFamilias subfamilia, out string Msg )
        {
            Msg = "";
        }

        public string ApagarSubFamilias( Domain.SubFamilias subfamilia, out string Msg )
        {
            Msg = "";
            return "";
        }

        public string ApagarFamilias( Domain.Familias familia, out string Msg )
        {
            Msg = "";
            return "";
        }

        /// <summary>
        /// Returns null when the request fails or the body cannot be read; otherwise it returns the
        /// value inside the wrapper, which can itself be null.
        /// </summary>
        public int? GetIDSectorIRSOutros()
        {
            var API = new WsService( _dadosAcesso, @"FaturacaoAPI/Produtos/GetIDSectorIRSOutros" );
            var Resp = API.GET_GeralV2<SIGEResponse<int?>>();

            if (Resp.Dados == null)
                return null;

            return Resp.Dados.Value;
        }
    }
}
