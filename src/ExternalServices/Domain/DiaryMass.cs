/*
 * Defines plain data holders for an invoicing flow: document types, per-document invoicing
 * results, receipts with their lines, company details and login credentials. None of these types
 * calls another type's methods. Data moves between them only through the two nested SIGE classes,
 * which copy their fields into the outer type through ToTipoDocNatureza and ToDadosEmpresa. Fields
 * not carried over by those conversions are lost in the result. Every property is a read-write
 * wrapper over a private field, so no object guards its own consistency.
 */
using System;
using System.Collections.Generic;
using Faturacao.Helpers;

namespace Faturacao.ExternalServices.Domain
{
    public class TipoDocNatureza
    {
        private string documento;
        private string descricao;
        private string natureza;
        private string tipoDocumento;
        private bool clientes;
        private bool outrosDevedores;



        public string Documento { get => documento; set => documento = value; }
        public string Descricao { get => descricao; set => descricao = value; }
        public string Natureza { get => natureza; set => natureza = value; }
        public string TipoDocumento { get => tipoDocumento; set => tipoDocumento = value; }
        public bool Clientes { get => clientes; set => clientes = value; }
        public bool OutrosDevedores { get => outrosDevedores; set => outrosDevedores = value; }

        /// <summary>
        /// Starts from empty strings rather than nulls for the three text fields, so callers can
        /// concatenate or compare them without null checks. TipoDocumento is "1" and both flags are
        /// true.
        /// </summary>
        public TipoDocNatureza()
        {
            this.Documento = "";
            Descricao = "";
            Natureza = "";
            TipoDocumento = "1";
            Clientes = true;
            OutrosDevedores = true;
        }
        /// <summary>
        /// Sets only the three given values and applies the same TipoDocumento and flag defaults as
        /// the parameterless constructor. Passing null here stores null, unlike that constructor.
        /// </summary>
        public TipoDocNatureza(string TipoDoc, string Desc, string Natureza)
        {
            this.Documento = TipoDoc;
            Descricao = Desc;
            this.Natureza = Natureza;
            TipoDocumento = "1";
            Clientes = true;
            OutrosDevedores = true;
        }
        #region SIGE
        /// <summary>
        /// Nested record whose only behaviour is conversion to the outer TipoDocNatureza. It starts
        /// with every field at its default.
        /// </summary>
        public class SIGE
        {
            private long id;
            private string codigo;
            private string nome;
            private SeriesDocs.SIGE.TiposDoc tipo;


            public long ID { get => id; set => id = value; }
            public string Codigo { get => codigo; set => codigo = value; }
            public string Nome { get => nome; set => nome = value; }
            public SeriesDocs.SIGE.TiposDoc Tipo { get => tipo; set => tipo = value; }

            /// <summary>
            /// Codigo becomes Documento, Nome becomes Descricao and Natureza is left empty. ID and
            /// Tipo have no counterpart and are dropped, so a round trip back to SIGE cannot
            /// recover them.
            /// </summary>
            public TipoDocNatureza ToTipoDocNatureza()
            {
                return new TipoDocNatureza(Codigo, Nome, "");
            }
        }
        #endregion




    }

    /// <summary>
    /// One result row per processed document: whether it succeeded, the message, and the entity,
    /// document and product it refers to.
    /// </summary>
    public class ResultadosFaturacao
    {
        private string idDoc;
        private string produto;
        private string descricaoProduto;
        private bool sucesso;
        private string mensagem;
        private string entidade;
        private string nif;
        private string documento;
        private string tipoDoc;
        private string serie;
        private int numero;
        private double valor;
        private int numeroProcesso;
        private double taxaIVA;
        private string codEntidade;
        private string tipoDocExtenal;



        public string IdDoc { get => idDoc; set => idDoc = value; }
        public string Produto { get => produto; set => produto = value; }
        public string DescricaoProd { get => descricaoProduto; set => descricaoProduto = value; }
        public bool Sucesso { get => sucesso; set => sucesso = value; }
        public string Mensagem { get => mensagem; set => mensagem = value; }
        public string Entidade { get => entidade; set => entidade = value; }
        public string Nif { get => nif; set => nif = value; }
        public string Documento { get => documento; set => documento = value; }
        public string TipoDoc { get => tipoDoc; set => tipoDoc = value; }
        public string Serie { get => serie; set => serie = value; }
        public int Numero { get => numero; set => numero = value; }
        public double Valor { get => valor; set => valor = value; }
        public int NumeroProcesso { get => numeroProcesso; set => numeroProcesso = value; }
        public double TaxaIVA { get => taxaIVA; set => taxaIVA = value; }
        public string CodEntidade { get => codEntidade; set => codEntidade = value; }
        public string TipoDocExtenal { get => tipoDocExtenal; set => tipoDocExtenal = value; }

        /// <summary>
        /// Sets 13 of the 16 properties. Valor, NumeroProcesso and TaxaIVA stay at 0 until assigned
        /// afterwards. The argument order does not follow the property order: IdDoc comes after
        /// Documento, and Numero comes before Serie. Swapped strings will still compile, so check
        /// positions when calling.
        /// </summary>
        public ResultadosFaturacao(string Prod, string DescricaoProd, bool Sucesso, string Mensagem, string Entidade, string Nif, string Documento, string IdDoc, string TipoDoc, int Numero, string Serie, string CodEntidade, string TipoDocExtenal)
        {
            this.Produto = Prod;
            this.DescricaoProd = DescricaoProd;
            this.Sucesso = Sucesso;
            this.Mensagem = Mensagem;
            this.Entidade = Entidade;
            this.Nif = Nif;
            this.Documento = Documento;
            this.IdDoc = IdDoc;
            this.TipoDoc = TipoDoc;
            this.Numero = Numero;
            this.Serie = Serie;
            this.CodEntidade = CodEntidade;
            this.TipoDocExtenal = TipoDocExtenal;
        }

    }

    /// <summary>
    /// Pairs a receipt header with its lines.
    /// </summary>
    public class DocumentoRecibo
    {
        private Liquidacao recibo;
        private List<LinhasLiquidacao> linhaRecibo;

        public Liquidacao Recibo { get => recibo; set => recibo = value; }
        public List<LinhasLiquidacao> LinhaRecibo { get => linhaRecibo; set => linhaRecibo = value; }

        /// <summary>
        /// Creates an empty header and an empty list so lines can be added straight away without
        /// null checks.
        /// </summary>
        public DocumentoRecibo()
        {
            Recibo = new Liquidacao();
            LinhaRecibo = new List<LinhasLiquidacao>();
        }

        /// <summary>
        /// Stores both references as given. The list is not copied, so later changes through either
        /// reference are seen by the other, and null arguments stay null.
        /// </summary>
        public DocumentoRecibo(Liquidacao Recibo, List<LinhasLiquidacao> LinhaRecibo)
        {
            this.Recibo = Recibo;
            this.LinhaRecibo = LinhaRecibo;
        }
    }

    /// <summary>
    /// Company identification data. Logotipo holds the logo as a list of bytes.
    /// </summary>
    public class DadosEmpresa
    {
        private string nome;
        private string morada;
        private string localidade;
        private string codpostal;
        private string telefone;
        private string fax;
        private string contribuinte;
        private decimal capitalSocial;
        private string conservatoria;
        private string matricula;
        private string moedaCapitalSocial;
        private List<byte> logotipo;

        public string Nome { get => nome; set => nome = value; }
        public string Morada { get => morada; set => morada = value; }
        public string Localidade { get => localidade; set => localidade = value; }
        public string CodPostal { get => codpostal; set => codpostal = value; }
        public string Telefone { get => telefone; set => telefone = value; }
        public string Fax { get => fax; set => fax = value; }
        public string Contribuinte { get => contribuinte; set => contribuinte = value; }
        public decimal CapitalSocial { get => capitalSocial; set => capitalSocial = value; }
        public string Conservatoria { get => conservatoria; set => conservatoria = value; }
        public string Matricula { get => matricula; set => matricula = value; }
        public string MoedaCapitalSocial { get => moedaCapitalSocial; set => moedaCapitalSocial = value; }
        public List<byte> Logotipo { get => logotipo; set => logotipo = value; }


        /// <summary>
        /// Leaves every string and Logotipo null and CapitalSocial at 0.
        /// </summary>
        public DadosEmpresa()
        { }

        /// <summary>
        /// Sets everything except Logotipo, which stays null until assigned separately.
        /// </summary>
        public DadosEmpresa(string Nome, string Morada, string Localidade, string CodPostal, string Telefone, string Fax, string Contribuinte, decimal CapitalSocial, string Conservatoria, string Matricula, string MoedaCapitalSocial)
        {
            this.Nome = Nome;
            this.Morada = Morada;
            this.Localidade = Localidade;
            this.CodPostal = CodPostal;
            this.Telefone = Telefone;
            this.Fax = Fax;
            this.Contribuinte = Contribuinte;
            this.CapitalSocial = CapitalSocial;
            this.Conservatoria = Conservatoria;
            this.Matricula = Matricula;
            this.MoedaCapitalSocial = MoedaCapitalSocial;
        }

        #region Class SIGE

        /// <summary>
        /// Nested form of the company data in which capital and logo are kept as strings. It adds
        /// Email, which the outer type has no field for.
        /// </summary>
        public class SIGE
        {
            private string nome;
            private string morada;
            private string localidade;
            private string codigoPostal;
            private string telefone;
            private string fax;
            private string email;
            private string nif;
            private string capitalSocial;
            private string logo;

            public string Nome { get => nome; set => nome = value; }
            public string Morada { get => morada; set => morada = value; }
            public string Localidade { get => localidade; set => localidade = value; }
            public string CodigoPostal { get => codigoPostal; set => codigoPostal = value; }
            public string Telefone { get => telefone; set => telefone = value; }
            public string Fax { get => fax; set => fax = value; }
            public string Email { get => email; set => email = value; }
            public string NIF { get => nif; set => nif = value; }
            public string CapitalSocial { get => capitalSocial; set => capitalSocial = value; }
            public string Logo { get => logo; set => logo = value; }

            public SIGE(string nome, string morada, string localidade, string codigoPostal, string telefone, string fax, string email, string nif, string capitalSocial, string logo)
            {
                Nome = nome;
                Morada = morada;
                Localidade = localidade;
                CodigoPostal = codigoPostal;
                Telefone = telefone;
                Fax = fax;
                Email = email;
                NIF = nif;
                CapitalSocial = capitalSocial;
                Logo = logo;
            }
            public SIGE()
            {
            }

            /// <summary>
            /// Email and Logo are not passed on, so the result has no e-mail and a null Logotipo.
            /// Conservatoria, Matricula and MoedaCapitalSocial come out as empty strings.
            /// </summary>
            public DadosEmpresa ToDadosEmpresa()
            {
                // Text that Utils.IsNumeric rejects gives 0 instead of throwing. Accepted text is
                // parsed by Convert.ToDecimal, which uses the current culture's number format.
                var capitalSocial = Utils.IsNumeric(CapitalSocial) ? Convert.ToDecimal(CapitalSocial) : 0;

                // NIF is placed in the Contribuinte position of the outer constructor.
                return new DadosEmpresa(Nome, Morada, Localidade, CodigoPostal, Telefone, Fax, NIF, capitalSocial, "", "", "");
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds a user name and password pair as plain strings.
    /// </summary>
    public class Credenciais
    {
        private string username;
        private string password;

        public string Username { get => username; set => username = value; }
        public string Password { get => password; set => password = value; }

        /// <summary>
        /// Leaves both values null.
        /// </summary>
        public Credenciais()
        { }

        /// <summary>
        /// Stores the two values as passed, without checking them.
        /// </summary>
        public Credenciais(string user, string pass)
        {
            Username = user;
            Password = pass;
        }
    }
}
