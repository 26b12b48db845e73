/*
 * Service class with only a parameterless constructor and no members of its own.
 */
using Faturacao.API.V1;
using Faturacao.API.V2;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.ExternalServices.WebServiceFaturacao.SIGE;
using Faturacao.Helpers;
using System.Web;


namespace Faturacao.Services
{
    public class PagamentosMBService
    {
    #region Construtor 
    public PagamentosMBService()
    {
    }
    #endregion
    }
}
