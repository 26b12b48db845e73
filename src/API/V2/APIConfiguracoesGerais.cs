/*
 * Reads and saves the general settings records, opening a session per call and disposing it when
 * the call ends; saving updates the record when its Id already exists and inserts it otherwise.
 */
using System.Linq;
using Faturacao.ExternalServices.Domain;
using SisoDb;
using Faturacao.DAL;
using Newtonsoft.Json;

namespace Faturacao.API.V2
{
    public class APIConfiguracoesGerais : API
    {
        private string CnnStr = "";
        public APIConfiguracoesGerais(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;
        }
        /// <summary>
        /// Devolve as configurações gerais
        /// </summary>
        /// <returns></returns>
        public ConfiguracoesGerais Get()
        {
            using (var db = DB.GetSession())
            {
                // All rows are loaded, and whichever the query yields last is returned; with no
                // rows the result is null.
                var res = db.Query<ConfiguracoesGerais>().ToList();
                return res.LastOrDefault();
            }
        }

        public ConfiguracoesGerais Save(ConfiguracoesGerais Dados)
        {
            using (var db = DB.GetSession())
            {
                // The same instance that was passed in is returned.
                if (db.Exists<ConfiguracoesGerais>(Dados.Id))
                    db.Update(Dados);
                else
                    db.Insert(Dados);

                return Dados;
            }
        }

    }

}
