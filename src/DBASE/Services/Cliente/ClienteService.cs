using Faturacao.DBASE.Models.Cliente;
using Faturacao.Helpers;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Faturacao.DBASE.Services.Cliente
{
    public partial class ClienteService : BaseService
    {
        /// <summary>
        /// Static, so the lock is shared by every instance of the service.
        /// </summary>
        private static object sem = new object();
        private static object Semaforo = new object();

        /// <summary>
        /// get aluno configurado como Cliente 
        /// </summary>
        /// <returns></returns>
        public List<AlunoCliente> GetAlunosCliente()
        {
            return Get<AlunoCliente>();
        }

        /// <summary>
        /// get numero de alunos configurados como cliente
        /// </summary>
        /// <returns></returns>
        public long GetNumeroAlunosCliente()
        {
            using (var db = DBFactory.Open())
                return db.Count<AlunoCliente>();
        }

        /// <summary>
        /// get registo AlunoClinte pelo Id 
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public AlunoCliente GetAlunoCliente(int Id)
        {
            return Get<AlunoCliente>(Id);
        }

        /// <summary>
        /// get dictionary com Id e objecto AlunoCliente
        /// </summary>
        /// <param name="LstIdsAlunos"></param>
        /// <returns></returns>
        public Dictionary<int , AlunoCliente> GetDicIdAlunoCliente(List<int> LstIdsAlunos)
        {
            // Duplicate student ids keep only the first record returned; later ones are skipped
            // rather than overwriting it.
            var itens = new Dictionary<int, AlunoCliente>();
            var resultado = GetClientesLstIdsAlunos(LstIdsAlunos);            
            foreach (var item in resultado)
            {
                if (!itens.ContainsKey(item.IdAluno))
                    itens.Add(item.IdAluno, item);
            }
            return itens;
        }

        /// <summary>
        /// save aluno como cliente
        /// </summary>
        /// <param name="p"></param>
        /// <param name="Utilizador"></param>
        /// <returns></returns>
        public AlunoCliente SaveClienteAluno(AlunoCliente p, string Utilizador)
        {
            return Save(p, Utilizador);
        }

        /// <summary>
        /// remove registos de AlunoCliente pelo id 
        /// </summary>
        /// <param name="Id"></param>
        public void RemoveClienteAluno(int Id)
        {
            using (var db = DBFactory.Open())
                db.DeleteById<AlunoCliente>(Id);
        }

        /// <summary>
        /// remove todos os registos de alunos cliente
        /// </summary>
        public void RemoveAllClienteAluno()
        {
            DeleteAll<AlunoCliente>();
        }



        /// <summary>
        /// The lock makes the read then save one step, so two calls for the same student cannot
        /// both see no record and insert twice; this holds only within one process.
        /// </summary>
        public AlunoEmailInstitucional SaveAlunoEmailInstitucional(AlunoEmailInstitucional p, string Utilizador)
        {
            lock (Semaforo)
            {
                var pAlunoEmail = GetAlunoEmailInstitucionalIdAluno(p.IdAluno);
                // Reusing the stored ID turns the save into an update, keeping at most one row per
                // student.
                if (pAlunoEmail != null)
                    p.ID = pAlunoEmail.ID;
                return Save(p, Utilizador);
            }
        }

        /// <summary>
        /// get dados dos alunos com Email instutucional
        /// obs:
        /// 1. devlve completo os dados dos alunos
        /// </summary>
        /// <returns></returns>
        public List<AlunoEmailInstitucional> GetAlunosEmailInstitucional()
        {
            // Only the stored link records are read here; names, process numbers and e-mails are
            // filled in from I_IdentAluno below.
            var lst = Get<AlunoEmailInstitucional>();
            if (lst.Count == 0)
                return lst;

            var lstIdAlunos = lst.Select(x => x.IdAluno).Distinct().ToList();
            var dic = new Dictionary<int, AlunoEmailInstitucional>();
            // Ids go in chunks of 2000 so each IN list stays bounded; for example 4500 ids make
            // three queries of 2000, 2000 and 500.
            var lstResult = Helpers.Utils.GetSplittedList(lstIdAlunos, 2000);
            foreach (var item in lstResult)
            {
                var sql = "SELECT PK_IdentAluno, NumeroProcesso, NOME, EmailInstitucional FROM I_IdentAluno " +
                          "WHERE PK_IdentAluno IN " + Helpers.Utils.BuildIN(item, "");
                var dt = SQL.Q(DBFactory.ConnectionString, sql);
                foreach (DataRow dr in dt.Rows)
                {
                    // Missing or null columns fall back to 0 or an empty string instead of
                    // throwing.
                    var id = dr.Try("PK_IdentAluno", 0);
                    var nProc = dr.Try("NumeroProcesso", 0);
                    var Nome = dr.Try("NOME", "");
                    var email = dr.Try("EmailInstitucional", "");
                    // Only a lookup holder; its ID of 0 and the false flag are never copied back
                    // to the stored records.
                    dic[id] = new AlunoEmailInstitucional(0, id, false, nProc, Nome, email);
                }
            }

            foreach (var item in lst)
            {
                // Records whose student no longer exists in I_IdentAluno keep their stored values
                // and are still returned.
                if (dic.ContainsKey(item.IdAluno))
                {
                    var a = dic[item.IdAluno];
                    item.NomeAluno = a.NomeAluno;
                    item.NumProcesso = a.NumProcesso;
                    item.EmailInstitucional = a.EmailInstitucional;
                }
            }
            // Sorting by name happens after the fill-in, so the order reflects current student
            // names.
            return lst.OrderBy(x => x.NomeAluno).ToList();
        }

        /// <summary>
        /// get dicionario de dicId Aluno e objecto AlunoEmailInstitucional
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, AlunoEmailInstitucional> GetDicIdAlunosEmailInstitucional()
        {
            var dic = new Dictionary<int, AlunoEmailInstitucional>();
            var lst = GetAlunosEmailInstitucional();
            // A later record for the same student overwrites an earlier one.
            foreach (var item in lst)
                dic[item.IdAluno] = item;
            return dic;
        }

        /// <summary>
        /// get dicionario de dicId Aluno e objecto AlunoEmailInstitucional
        /// para o parametro de idsAluno 
        /// </summary>
        /// <param name="LstIdsAluno"></param>
        /// <returns></returns>
        public Dictionary<int, AlunoEmailInstitucional> GetDicIdAlunosEmailInstitucional(List<int> LstIdsAluno)
        {
            var dic = new Dictionary<int, AlunoEmailInstitucional>();
            var lst = GetAlunosEmailInstitucional(LstIdsAluno);
            foreach (var item in lst)
                dic[item.IdAluno] = item;
            return dic;
        }


        /// <summary>
        /// remove registos de AlunoEmailInstitucional pelo id 
        /// </summary>
        /// <param name="Id"></param>
        public void RemoveAlunoEmailInstitucional(int Id)
        {
            using (var db = DBFactory.Open())
                db.DeleteById<AlunoEmailInstitucional>(Id);
        }        

        /// <summary>
        /// get clienteContacto por id 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>

        public ClienteContacto GetClienteContacto(int id)
        {
            return Get<ClienteContacto>(id);
        }

        /// <summary>
        /// get pk do clienteContacto por codigoEntidade 
        /// </summary>
        /// <param name="entidade"></param>
        /// <returns></returns>
        public int GetPkClienteContacto(string entidade)
        {
            var obj = GetClienteContacto(entidade);
            // 0 means no contact exists for that entity code.
            if (obj == null)
                return 0;
            return obj.ID;
        }        

        /// <summary>
        /// save cliente contacto ,
        /// obs : se ja existe registo faz update do email 
        /// </summary>
        /// <param name="entidade"></param>
        /// <param name="email"></param>
        /// <param name="utilizador"></param>
        /// <returns></returns>
        public ClienteContacto SaveClienteContacto(string entidade, string email, string utilizador)
        {
            // Looking up by entity code first keeps a single contact per entity; an existing one
            // only has its e-mail replaced.
            var p = GetClienteContacto(entidade);
            if (p != null)
            {
                p.Email = email;
                p = Save(p, utilizador);
                return p;
            }
            else
            {
                // An ID of 0 marks a new record for the save.
                p = new ClienteContacto(0, entidade, email);
                return Save(p, utilizador);
            }
        }

        /// <summary>
        /// get todos os registos de clienteConctato
        /// </summary>
        /// <returns></returns>
        public List<ClienteContacto> GetAllClientesContactos()
        {
            return Get<ClienteContacto>();
        }

        /// <summary>
        /// get dicionario de ClienteConctato por codigoEntidade 
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, ClienteContacto> GetDictCodCliClientesContactos()
        {
            var dic = new Dictionary<string, ClienteContacto>();
            var lst = GetAllClientesContactos();
            foreach (var item in lst)
            {
                // Repeated entity codes keep the last record read.
                dic[item.CodEntidade] = item;
            }
            return dic;
        }

        /// <summary>
        /// get dicionario de codigoEntidade e modelo ClienteContacto 
        /// para lista de entidades
        /// </summary>
        /// <param name="lstEntidades"></param>
        /// <returns></returns>
        public Dictionary<string, ClienteContacto> GetDictCodCliClientesContactos(List<string> lstEntidades)        
        {
            var dic = new Dictionary<string, ClienteContacto>();
            // An empty list returns at once, with no query sent.
            if (lstEntidades.Count == 0)
                return dic;
            var lst = GetClientesContactos(lstEntidades);
            foreach (var item in lst)
            {
                dic[item.CodEntidade] = item;
            }
            return dic;
        }

        /// <summary>
        /// remove cliente contacto pelo Id
        /// </summary>
        /// <param name="id"></param>
        public void RemoveClienteContacto(int id)
        {
            using (var db = DBFactory.Open())
                db.DeleteById<ClienteContacto>(id);
        }
    }
}
