/*
 * Groups one IdAluno, NomeAluno and NumProcAluno with a list of IrmaoDocsPendentes entries and a
 * list of email strings. Each entry pairs an IdAlunoIrmao, NomeIrmao and NumProcIrmao with exactly
 * one DocumentosPendentes. Both classes are plain containers that are filled through their
 * constructors and have no parameterless form, so every instance needs all arguments, even if some
 * are null.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class PendestesPorFamilia
    {
        /// <summary>
        /// Because each entry holds a single DocumentosPendentes, two documents for the same
        /// IdAlunoIrmao need two separate entries in ListaAlunosDoc.
        /// </summary>
        public class IrmaoDocsPendentes
        {
            private int _idAlunoIrmao;       
            private string _nomeIrmao;
            private int _numProcIrmao;
            private DocumentosPendentes _doc;
            
            
            public int IdAlunoIrmao { get => _idAlunoIrmao; set => _idAlunoIrmao = value; }
            public string NomeIrmao { get => _nomeIrmao; set => _nomeIrmao = value; }
            public int NumProcIrmao { get => _numProcIrmao; set => _numProcIrmao = value; }
            public DocumentosPendentes Documento { get => _doc; set => _doc = value; }
            
            /// <summary>
            /// The parameter nome fills NomeIrmao and numProc fills NumProcIrmao. The document is
            /// stored as the same reference that was passed in.
            /// </summary>
            public IrmaoDocsPendentes(int idAlunoIrmao, string nome, int numProc, DocumentosPendentes doc)
            {
                this.IdAlunoIrmao = idAlunoIrmao;
                this.NomeIrmao = nome;
                NumProcIrmao = numProc;
                this.Documento = doc;
            }
        }
        
        private int _idAluno;
        private string _nomeAluno;
        private int _numProcAluno;
        private List<IrmaoDocsPendentes> _lstIrmAluDoc;
        private List<string> _lstEmails;
        public int IdAluno { get => _idAluno; set => _idAluno = value; }
        public string NomeAluno { get => _nomeAluno; set => _nomeAluno = value; }
        public int NumProcAluno { get => _numProcAluno; set => _numProcAluno = value; }
        public List<IrmaoDocsPendentes> ListaAlunosDoc { get => _lstIrmAluDoc; set => _lstIrmAluDoc = value; }
        public List<string> LstEmails { get => _lstEmails; set => _lstEmails = value; }

        /// <summary>
        /// listaDocs and emails are stored as given, not copied, so a null argument stays null and
        /// a caller's later edits to either list show up here.
        /// </summary>
        public PendestesPorFamilia(int idAluno, string nomeAluno, int numProc, List<IrmaoDocsPendentes> listaDocs, List<string> emails)
        {
            IdAluno = idAluno;
            NomeAluno = nomeAluno;
            NumProcAluno = numProc;
            ListaAlunosDoc = listaDocs;
            LstEmails = emails;
        }
    }
    
}
