using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.Logs.Models;
using ServiceStack.OrmLite;
using ServiceStack.Text;

namespace Faturacao.Logs
{
    /// <summary>
    /// Writes and reads the user action log (table LogFat): one row per action, with the model's class name and
    /// title, who did it, when, from which menu, and the model itself as JSON in DataMember.
    /// </summary>
    public class LogsService : BaseService
    {
        #region Gravar

        /// <summary>
        /// Logs a free-form action under the given title. A title used as a key (e.g. an update run once) is what
        /// GetLogGenerico looks up.
        /// </summary>
        public LogFat GravaLogGeneralizado(string IDUtilizador, string FromMenu, string Titulo, string Descricao, string Utilizador)
        {
            var model = new Generalizado(Titulo) { Descricao = Descricao };
            return GravaLog(model, IDUtilizador, FromMenu, Utilizador);
        }

        public LogFat GravaLogAplicarPlano(int IdPlano, string IDUtilizador, string FromMenu, List<int> IdsAlunos, string Utilizador)
        {
            var model = new AplicarPlano { IDPlano = IdPlano, IdsAlunos = IdsAlunos };
            return GravaLog(model, IDUtilizador, FromMenu, Utilizador);
        }

        private LogFat GravaLog<T>(T Model, string IDUtilizador, string FromMenu, string Utilizador) where T : IDesc
        {
            Model.IDUser = IDUtilizador;
            var log = new GenericLog<T> { IDUtilizador = IDUtilizador, Data = DateTime.Now, FromMenu = FromMenu, Model = Model };
            var row = new LogFat
            {
                ClassName = log.ClassName,
                IDUtilizador = log.IDUtilizador,
                Data = log.Data,
                ActionDetailsDescription = log.ActionDetailsDescription,
                DataMember = JsonSerializer.SerializeToString(Model),
                FromMenu = log.FromMenu
            };
            return Save(row, Utilizador);
        }

        #endregion

        #region Ler

        /// <summary>
        /// The free-form entry logged under this title, or null when there is none.
        /// </summary>
        public LogFat GetLogGenerico(string Titulo)
        {
            var className = typeof(Generalizado).Name;
            using (IDbConnection db = DBFactory.Open())
            {
                return db.Select<LogFat>(x => x.ClassName == className && x.ActionDetailsDescription == Titulo).FirstOrDefault();
            }
        }

        /// <summary>
        /// Every logged invoice-receipt and receipt issue (EmissaoRecibo is an EmissaoFaturaRecibo).
        /// </summary>
        public IEnumerable<EmissaoFaturaRecibo> ReadAll()
        {
            return Ler<EmissaoFaturaRecibo>(typeof(EmissaoFaturaRecibo).Name, typeof(EmissaoRecibo).Name);
        }

        public IEnumerable<EmissaoPendente> GetEmissaoPendentes()
        {
            return Ler<EmissaoPendente>(typeof(EmissaoPendente).Name);
        }

        public IEnumerable<EnvioDeEmail> ReadAllEnvioDeEmail()
        {
            return Ler<EnvioDeEmail>(typeof(EnvioDeEmail).Name);
        }

        /// <summary>
        /// The models of the rows logged under the given class names, each with its user back in IDUser (which the
        /// JSON leaves out).
        /// </summary>
        private List<T> Ler<T>(params string[] ClassNames) where T : IDesc
        {
            List<LogFat> rows;
            using (IDbConnection db = DBFactory.Open())
            {
                rows = db.Select<LogFat>(x => ClassNames.Contains(x.ClassName));
            }
            var ret = new List<T>();
            foreach (var row in rows)
            {
                var model = JsonSerializer.DeserializeFromString<T>(row.DataMember);
                if (model == null)
                    continue;
                model.IDUser = row.IDUtilizador;
                ret.Add(model);
            }
            return ret;
        }

        #endregion
    }
}
