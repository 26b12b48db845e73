/*
 * Groups pending documents under one Responsavel. The outer class pairs that person with a list of
 * AlunoDocsPendentes, and each nested entry ties a student's id, name and process number to a
 * single DocumentosPendentes.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ResponsavelDocumentoPendente
    {
        Responsavel _Responsavel;
        List<AlunoDocsPendentes> _ListaAlunosDoc;

        public Responsavel Resp
        {
            get { return _Responsavel; }
            set { _Responsavel = value; }
        }

        public List<AlunoDocsPendentes> ListaAlunosDoc
        {
            get { return _ListaAlunosDoc; }
            set { _ListaAlunosDoc = value; }
        }

        /// <summary>
        /// Stores the given list reference itself, so later changes made to that list through
        /// either reference are seen by both.
        /// </summary>
        public ResponsavelDocumentoPendente(Responsavel resp, List<AlunoDocsPendentes> listaDocs)
        {
            Resp = resp;
            ListaAlunosDoc = listaDocs;
        }

        /// <summary>
        /// Each entry carries one Documento, so a student with several pending documents needs one
        /// entry per document.
        /// </summary>
        public class AlunoDocsPendentes
        {
            int _IdAluno;
            string _NomeAluno;
            int _NumProcAluno;
            DocumentosPendentes _Documento;

            public int IdAluno
            {
                get { return _IdAluno; }
                set { _IdAluno = value; }
            }

            public string NomeAluno
            {
                get { return _NomeAluno; }
                set { _NomeAluno = value; }
            }

            public int NumProcAluno
            {
                get { return _NumProcAluno; }
                set { _NumProcAluno = value; }
            }

            public DocumentosPendentes Documento
            {
                get { return _Documento; }
                set { _Documento = value; }
            }

            /// <summary>
            /// numProc fills NumProcAluno and doc fills Documento; no argument is checked for null.
            /// </summary>
            public AlunoDocsPendentes(int idAluno, string nomeAluno, int numProc, DocumentosPendentes doc)
            {
                IdAluno = idAluno;
                NomeAluno = nomeAluno;
                NumProcAluno = numProc;
                Documento = doc;
            }
        }

    }
}
