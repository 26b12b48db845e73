using System.Collections.Generic;
using System.Linq;
using SisoDb.Querying;

namespace Faturacao.API.V1
{
    public partial class ResponsaveisFinanceiros
    {
        /// <summary>
        /// The responsibles of the students of the list.
        /// </summary>
        public List<Responsavel> GetResponsaveisAlunos(List<int> LstIdsAlunos)
        {
            int[] ids = LstIdsAlunos.ToArray();
            using (var db = DAL.DB.GetSession())
            {
                return db.Query<Responsavel>().Where(x => x.IdAluno.QxIn(ids)).ToList();
            }
        }

        /// <summary>
        /// As GetDc(), for the responsibles of the list.
        /// </summary>
        public Dictionary<int, Responsavel> GetDc(List<int> LstIdsResponsaveis)
        {
            return GetDc().Where(x => LstIdsResponsaveis.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
