/*
 * Static helper that caches NIFEscola after its first lookup. CheckNIFEscola reads access
 * configuration id 1, falls back to a blank AcessoServico when none exists, and stores its Nif.
 */
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;

namespace Faturacao.Helpers
{
    public static class TipoDocumentosHelper
    {
        static object Semaforo = new object();
        static string NIFEscola = null;
        static string NIFMocambique = "600063500";
        static string NIFTestes = "123456789";
        static Dictionary<string, string> DcIdsDocTipoDoc;



        /// <summary>
        /// The null check makes only the first call query the service. After NIFEscola is set, even
        /// to a non-null empty value, no later call refreshes it.
        /// </summary>
        static void CheckNIFEscola(string CnnIdent)
        {
            if (NIFEscola != null)
                return;

            var wsDocInterno = new API.V1.AcessoAoServico(CnnIdent);
            var Conf = wsDocInterno.Get(1);
            if (Conf == null)
                Conf = new AcessoServico(0, "", "", "", false, false);

            NIFEscola = Conf.Nif;
        }
    }
}
