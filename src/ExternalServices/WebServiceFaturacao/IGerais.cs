using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
    /// <summary>
    /// General calls to the billing web service: connection test, access checks and user fields.
    /// </summary>
    public interface IGerais
    {
        /// <summary>
        /// Teste ligação ao web service
        /// </summary>
        /// <param name="Msg">Msg</param>
        /// <returns></returns>
        bool TesteLigacao(out string Msg);

        /// <summary>
        /// Tem Acesso
        /// </summary>
        /// <param name="NIF">NIF</param>
        /// <returns></returns>
        bool TemAcesso(string NIF);

        /// <summary>
        /// Nif tem acesso a faturação
        /// </summary>
        /// <param name="Nif">Nif</param>
        /// <returns></returns>
        bool NifTemAcessoMenuFaturacao(string Nif);

        /// <summary>
        /// Grava Campos do utilizador no sqlserver
        /// </summary>
        /// <param name="LstCampos">LstCampos</param>
        /// <returns></returns>
        APIResponse<List<CamposUtilizador>> CriaCampoUtilizador(List<CamposUtilizador> LstCampos);
    }
}
