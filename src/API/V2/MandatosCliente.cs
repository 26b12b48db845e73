/*
 * Reads and writes client mandates stored as Mandatos documents, each read or write in its own
 * session from DB. The lookups return every mandate, the active ones or those of one NIF, and
 * three methods index these lists into dictionaries where the first entry for each key wins.
 * SetAtivo makes one mandate the only active one for its NIF by first deactivating every mandate
 * with that NIF. MudaEstadoTipoCobranca then moves chosen mandates out of the first-collection
 * state by copying TipoCobranca into EstadoEnvio.
 */
using Faturacao.API.V2;
using Faturacao.DAL;
using SisoDb;
using SisoDb.Querying;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace Faturacao.API.V2
{
    public class MandatosCliente : API
    {
        private string CnnStr;
        public MandatosCliente(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;
        }
        /// <summary>
        /// Returns whatever GetById gives for an Id with no stored mandate.
        /// </summary>
        public Mandatos Get(int id)
        {

            using (var session = DB.GetSession())
            {
                return session.GetById<Mandatos>(id);
            }
        }
        /// <summary>
        /// Loads every stored mandate with no filter.
        /// </summary>
        public List<Mandatos> Get()
        {
            using (var session = DB.GetSession())
            {
                return session.Query<Mandatos>().ToList().ToList();
            }
        }
        /// <summary>
        /// On a repeated Id only the first mandate returned is kept.
        /// </summary>
        public Dictionary<int, Mandatos> GetDcIdMandato()
        {
            Dictionary<int, Mandatos> _dcIdMand = new Dictionary<int, Mandatos>();
            List<Mandatos> Lst = Get();
            foreach (Mandatos Mand in Lst)
            {
                if (!_dcIdMand.ContainsKey(Mand.Id))
                    _dcIdMand.Add(Mand.Id, Mand);
            }

            return _dcIdMand;
        }
        /// <summary>
        /// Keys come from GetMandatoStr, and when two mandates produce the same key the first one
        /// wins.
        /// </summary>
        public Dictionary<string, Mandatos> GetDcIdStrMandato()
        {
            Dictionary<string, Mandatos> _dcIdMand = new Dictionary<string, Mandatos>();
            List<Mandatos> Lst = Get();
            string key = "";
            foreach (Mandatos Mand in Lst)
            {
                key = Mand.GetMandatoStr();
                if (!_dcIdMand.ContainsKey(key))
                    _dcIdMand.Add(key, Mand);
            }

            return _dcIdMand;
        }


        /// <summary>
        /// Only active mandates are used; if a NIF has more than one, the first returned is kept.
        /// </summary>
        public Dictionary<string, Mandatos> GetDcNifsAtivos()
        {
            Dictionary<string, Mandatos> _dcNifMand = new Dictionary<string, Mandatos>();
            List<Mandatos> Lst = GetAtivos();
            foreach (Mandatos Mand in Lst)
            {
                if (!_dcNifMand.ContainsKey(Mand.NIF))
                    _dcNifMand.Add(Mand.NIF, Mand);
            }

            return _dcNifMand;
        }



        public List<Mandatos> GetNIF(string NIF)
        {
            using (var session = DB.GetSession())
            {
                return session.Query<Mandatos>().Where(x => x.NIF == NIF).ToList().ToList();
            }
        }

        public List<Mandatos> GetAtivos()
        {
            List<Mandatos> l;
            using (var session = DB.GetSession())
            {
                l = session.Query<Mandatos>().Where(x => x.AutorizacaoAtiva == true).ToList().ToList();
            }
            return l;

        }
        public List<Mandatos> GetAtivosPrimeiraCobranca()
        {
            using (var session = DB.GetSession())
            {
                // First-collection state means active with EstadoEnvio either empty or "FRST".
                return session.Query<Mandatos>().Where(x => (x.AutorizacaoAtiva == true) && (x.EstadoEnvio == "" || x.EstadoEnvio == "FRST")).ToList().ToList();
            }

        }


        /// <summary>
        /// Returns null when the NIF has no active mandate, and only the first match when it has
        /// several.
        /// </summary>
        public Mandatos GetNIFAtivo(string NIF)
        {
            using (var session = DB.GetSession())
            {
                return session.Query<Mandatos>().Where(x => x.NIF == NIF && x.AutorizacaoAtiva == true).FirstOrDefault();
            }
        }
        public void Delete(int Id)
        {
            using (var session = DB.GetSession())
            {
                session.DeleteById<Mandatos>(Id);
            }
        }


        /// <summary>
        /// The loop also deactivates the chosen mandate, since it has the same NIF, so it must be
        /// reactivated after the loop; in the other order it would end inactive. Every mandate of
        /// that NIF ends with EstadoEnvio "FRST".
        /// </summary>
        public Mandatos SetAtivo(int Id)
        {

            Mandatos MandatoDados = this.Get(Id);

            List<Mandatos> l = GetNIF(MandatoDados.NIF);

            foreach (Mandatos Mand in l)
            {
                Mand.EstadoEnvio = "FRST";
                Mand.AutorizacaoAtiva = false;
                this.Save(Mand);
            }

            MandatoDados.EstadoEnvio = "FRST";
            MandatoDados.AutorizacaoAtiva = true;
            this.Save(MandatoDados);

            return MandatoDados;
        }

        /// <summary>
        /// An empty list returns at once. Only ids that are still in the first-collection state get
        /// EstadoEnvio set to their TipoCobranca, which removes them from that state unless
        /// TipoCobranca is empty or "FRST".
        /// </summary>
        public void MudaEstadoTipoCobranca(List<int> ListaIdsMand)
        {
            if (ListaIdsMand.Count == 0)
                return;
            List<Mandatos> l = GetAtivosPrimeiraCobranca();

            l = l.FindAll(x => ListaIdsMand.Contains(x.Id));
            foreach (Mandatos Mand in l)
            {
                Mand.EstadoEnvio = Mand.TipoCobranca;
                this.Save(Mand);
            }

        }


        /// <summary>
        /// Upsert by Id; returns the object it was given.
        /// </summary>
        public Mandatos Save(Mandatos Dados)
        {
            using (var session = DB.GetSession())
            {
                if (session.Exists<Mandatos>(Dados.Id))
                    session.Update<Mandatos>(Dados);
                else
                {
                    session.Insert<Mandatos>(Dados);
                }
                return Dados;
            }
        }



    }
}
