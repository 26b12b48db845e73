/*
 * Holds plain data records with no behaviour beyond construction and one conversion. DadosAluno
 * carries a person's identity, address, school and billing fields. ContasBancarias pairs an
 * account code with a description. Its nested SIGE type holds a numeric bank id and a name, and
 * can turn itself into a ContasBancarias. Both DadosAluno constructors start IBAN, SWIFT,
 * Telefone, Email and SituacaoAbr as empty strings and DataSituacao as null.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    #region DadosAluno
    public class DadosAluno
    {
        public int IdAluno { get; set; }
        public string Nome { get; set; }
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string CodPostal { get; set; }
        public string SubZona { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string Nif { get; set; }
        public int NumProcesso { get; set; }
        public string Turma { get; set; }
        public string AnoEscolar { get; set; }
        public string IBAN { get; set; }
        public string SWIFT { get; set; }
        public string AnoEscolarDescricao { get; set; }
        
        /// <summary>
        /// Neither constructor sets Pai, Mae or UltimoAnoLetivoMatricula, so they stay null unless
        /// assigned after construction.
        /// </summary>
        public string Pai { get; set; }
        public string Mae { get; set; }

        public string Obs { get; set; }
        public string TipoDocIdent { get; set; }
        public string Sexo { get; set; }
        public string NISS { get; set; }
        public DateTime Nascimento { get; set; }
        public string NDocIdent { get; set; }
        public int AnoLetivo { get; set; }
        public string SistemaSaude { get; set; }
        public string Nacionalidade { get; set; }
        public string NIFFaturacao { get; set; }
        public string SituacaoAbr { get; set; }
        public DateTime? DataSituacao { get;set; }
        public int? UltimoAnoLetivoMatricula { get; set; }

        /// <summary>
        /// This shorter constructor leaves AnoEscolarDescricao, Obs, TipoDocIdent, Sexo, NISS,
        /// NDocIdent, SistemaSaude and Nacionalidade null. It also leaves Nascimento at
        /// DateTime.MinValue and AnoLetivo at 0. The NumProc argument is stored in NumProcesso.
        /// </summary>
        public DadosAluno(int IdAluno, string Nome, string Morada, string Localidade, string CodPostal, string SubZona,
                    string Nif, int NumProc, string Turma, string AnoEscolar, string NIFFaturacao)
        {
            this.IdAluno = IdAluno;
            this.Nome = Nome;
            this.Morada = Morada;
            this.Localidade = Localidade;
            this.CodPostal = CodPostal;
            this.SubZona = SubZona;
            this.Nif = Nif;
            this.NumProcesso = NumProc;
            this.Turma = Turma;
            this.AnoEscolar = AnoEscolar;
            // These fields get empty strings rather than null, so code reading a freshly built
            // instance can use them without null checks.
            this.IBAN = "";
            this.SWIFT = "";
            this.Telefone = "";
            this.Email = "";
            this.NIFFaturacao = NIFFaturacao;

            this.SituacaoAbr = "";
            this.DataSituacao = null;
        }

        /// <summary>
        /// This constructor takes everything the shorter one does, plus the description,
        /// observations, identity document, birth date, health system, nationality and AnoLetivo.
        /// It still defaults the contact and bank fields to empty.
        /// </summary>
        public DadosAluno(int IdAluno, string Nome, string Morada, string Localidade, string CodPostal, string SubZona,
                    string Nif, int NumProc, string Turma, string AnoEscolar, string AnoEscolarDescricao, string Obs,
                    string TipoDocIdent, string Sexo, string NISS, DateTime Nascimento, string NDocIdent, string SistemaSaude, string Nacionalidade, int AnoLetivo, string NIFFaturacao)
        {
            this.IdAluno = IdAluno;
            this.Nome = Nome;
            this.Morada = Morada;
            this.Localidade = Localidade;
            this.CodPostal = CodPostal;
            this.SubZona = SubZona;
            this.Nif = Nif;
            this.NumProcesso = NumProc;
            this.Turma = Turma;
            this.AnoEscolar = AnoEscolar;
            this.IBAN = "";
            this.SWIFT = "";
            this.AnoEscolarDescricao = AnoEscolarDescricao;
            this.Telefone = "";
            this.Email = "";

            this.Obs = Obs;
            this.TipoDocIdent = TipoDocIdent;
            this.Sexo = Sexo;
            this.NISS = NISS;
            this.Nascimento = Nascimento;
            this.NDocIdent = NDocIdent;
            this.SistemaSaude = SistemaSaude;
            this.Nacionalidade = Nacionalidade;
            this.AnoLetivo = AnoLetivo;
            this.NIFFaturacao = NIFFaturacao;

            this.SituacaoAbr = "";
            this.DataSituacao = null;
        }
    }
    #endregion
    #region ContasBancarias
    public class ContasBancarias
    {
        public string Conta { get; set; }
        public string Descr { get; set; }
        /// <summary>
        /// With no arguments, Conta and Descr are empty strings rather than null.
        /// </summary>
        public ContasBancarias()
        {
            this.Conta = "";
            this.Descr = "";
        }
        public ContasBancarias(string Conta, string Descricao)
        {
            this.Conta = Conta;
            this.Descr = Descricao;
        }

        /// <summary>
        /// This nested type keeps the bank id as a number, while ContasBancarias keeps its account
        /// as text.
        /// </summary>
        public class SIGE
        {
            public long BancoID { get; set; }
            public string Nome { get; set; }
            /// <summary>
            /// BancoID is left at 0 here and only Nome is given an empty string.
            /// </summary>
            public SIGE()
            {
                this.Nome = "";
            }
            public SIGE(long id, string nome)
            {
                this.BancoID = id;
                this.Nome = nome;
            }
            /// <summary>
            /// The conversion writes BancoID's decimal text into Conta and Nome into Descr. For
            /// example, BancoID 12 with Nome "X" gives Conta "12" and Descr "X".
            /// </summary>
            public ContasBancarias ToContaBancaria()
            {
                return new ContasBancarias(this.BancoID.ToString(), this.Nome);
            }
        }
    }
    #endregion
}
