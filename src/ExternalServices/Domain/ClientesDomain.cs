/*
 * Defines the generic client record DadosCliente, its mapping to and from the nested SIGE client
 * format, and two small holders: GuidPedidos (year plus guid string) and ClienteSimplificado
 * (code, name, NIF). DadosCliente starts with empty strings and is filled through initializers or
 * the Set* methods. Clone copies it, and DadosDiferentes reports whether selected fields differ
 * between two instances. ToSIGE and SIGE.ToDadosCliente convert between the two models. Both
 * change the instance they are called on: ToSIGE can fill CodEntidade, and ToDadosCliente turns
 * null fields into empty strings.
 */
using Faturacao.Services;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Plain holder pairing a year string with a guid string; both stay null when built with the
    /// parameterless constructor.
    /// </summary>
    public class GuidPedidos
    {
        public string Ano { get; set; }
        public string Guid { get; set; }

        public GuidPedidos() { }
        public GuidPedidos(string Ano, string Guid)
        {
            this.Ano = Ano;
            this.Guid = Guid;
        }
    }

    /// <summary>
    /// Classe genérica para cliente para uso em diferentes serviços.
    /// </summary>
    public class DadosCliente
    {
        /// <summary>
        /// Nome do cliente
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Morada do cliente
        /// </summary>
        public string Morada { get; set; }

        /// <summary>
        /// Localidade do cliente
        /// </summary>
        public string Localidade { get; set; }

        /// <summary>
        /// Código Postal do cliente
        /// </summary>
        public string CodPostal { get; set; }

        /// <summary>
        /// Nome da sub-zona do cliente
        /// </summary>
        public string SubZona { get; set; }

        /// <summary>
        /// Email do cliente.
        /// Caso exista mais de 1 separar por '; '
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Lista de temails do cliente
        /// </summary>
        public List<string> ListaEmails { get; set; }

        /// <summary>
        /// Telefone do cliente
        /// </summary>
        public string Telefone { get; set; }

        

        /// <summary>
        /// NIF Do cliente para documentos
        /// </summary>
        public string Nif { get; set; }


        /// <summary>
        /// País do cliente
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Moeda a usar nos documentos
        /// </summary>
        public string Moeda { get; set; }

        /// <summary>
        /// Parentesco com o aluno
        /// </summary>
        public string Parentesco { get; set; }

        /// <summary>
        /// Parametro a dizer que este cliente é aluno
        /// </summary>
        public bool Aluno { get; set; }

        /// <summary>
        /// Numero de processo do aluno
        /// </summary>
        public int NumProcesso { get; set; }

        /// <summary>
        /// Codigo do cliente
        /// </summary>
        public string CodEntidade { get; set; }

        public List<CamposUtilizador> LstCamposUt { get; set; }

        /// <summary>
        /// NIF de Facturação, caso exista
        /// </summary>
        public string NIFFaturacao { get; set; }

        public int IdAluno { get; set; }

        public int IdResponsavel { get; set; }

        /// <summary>
        /// Código a atribuir ao cliente
        /// </summary>
        public string CodCliAtribuir { get; set; }
 
        public string IDclienteExterno { get; set; }
        /// <summary>
        /// Flag ConsumidorFinal, caso NIF seja 999999990
        /// </summary>
        public bool ConsumidorFinal { get; set; } = false;

        /// <summary>
        /// Strings start empty so comparisons and conversions see "" rather than null. NumProcesso,
        /// IdAluno and IdResponsavel stay 0, while LstCamposUt, CodCliAtribuir and IDclienteExterno
        /// stay null.
        /// </summary>
        public DadosCliente()
        {
            Nome = "";
            Morada = "";
            Localidade = "";
            CodPostal = "";
            SubZona = "";
            Email = "";
            Telefone = "";
            Nif = "";
            Country = "";
            Moeda = "";
            Parentesco = "";
            Aluno = false;
            
            CodEntidade = "";
            NIFFaturacao = "";
            ListaEmails = new List<string>();
        }

        /// <summary>
        /// Overwrites the four address fields as given; null arguments are stored as null, with no
        /// check.
        /// </summary>
        public void SetInfoMorada(string Country, string Morada, string Localidade, string CodPostal)
        {
            this.Morada = Morada;
            this.Localidade = Localidade;
            this.CodPostal = CodPostal;
            this.Country = Country;
        }
        public void SetContacto(string Telefone, string Email)
        {
            this.Email = Email;
            this.Telefone = Telefone;
        }
        /// <summary>
        /// CodigoCliente is stored in CodEntidade, the field DadosDiferentes compares first.
        /// </summary>
        public void SetIdentificacao(string Nome, string Nif, string CodigoCliente, string NIFFaturacao)
        {
            this.Nome = Nome;
            this.Nif = Nif;
            this.CodEntidade = CodigoCliente;
            this.NIFFaturacao = NIFFaturacao;
        }
        public void SetDadosComerciais(string Moeda)
        {
            this.Moeda = Moeda;
        }

        /// <summary>
        /// Only the listed fields are copied. The initializer runs after the constructor, so the
        /// copy gets an empty Moeda, a new empty ListaEmails, a null LstCamposUt, and null
        /// CodCliAtribuir and IDclienteExterno.
        /// </summary>
        public DadosCliente Clone()
        {
            return new DadosCliente()
            {
                Nome = this.Nome,
                Morada = this.Morada,
                Localidade = this.Localidade,
                CodPostal = this.CodPostal,
                SubZona = this.SubZona,
                Email = this.Email,
                Telefone = this.Telefone,
                Nif = this.Nif,
                Country = this.Country,
                Parentesco = this.Parentesco,
                Aluno = this.Aluno,
                NumProcesso = this.NumProcesso,
                CodEntidade = this.CodEntidade,
                NIFFaturacao = this.NIFFaturacao,
                IdAluno = this.IdAluno,
                IdResponsavel = this.IdResponsavel
            };
        }

        /// <summary>
        /// Any difference in code, name, address, country, postal code, locality or phone returns
        /// true. Email, Nif and Moeda are not compared. The NIFFaturacao test is one-sided: this
        /// "123" against cli "" returns true, but this "" against cli "123" returns false.
        /// </summary>
        public bool DadosDiferentes(DadosCliente cli)
        {
            if (CodEntidade != cli.CodEntidade) return true;
            else if (Nome != cli.Nome || Nome != cli.Nome || Morada != cli.Morada || Country != cli.Country) return true;
            else if (CodPostal != cli.CodPostal || Localidade != cli.Localidade || Telefone != cli.Telefone) return true;
            else if (string.IsNullOrEmpty(cli.NIFFaturacao) && !string.IsNullOrEmpty(NIFFaturacao)) return true;
            else return false;
        }

        /// <summary>
        /// Converte uma instancia do DadosCliente para SIGE.
        /// </summary>
        /// <param name="estado">Estado do cliente.</param>
        /// <returns>Cliente em modelo SIGE.</returns>
        public SIGE ToSIGE(SIGE.UtilizadorEstados estado)
        {
            // Changes this instance: an empty CodEntidade is replaced by Nif and stays that way
            // after the call.
            if (string.IsNullOrEmpty(CodEntidade)) CodEntidade = Nif;
            // TerceiroID is 0, and the SIGE NIF field is filled from NIFFaturacao, not from Nif.
            // Observacoes is "" and refCondicaoPagamento is null.
            return new SIGE(0, CodEntidade, Nome, Morada, NIFFaturacao, Telefone, Email, CodPostal, Localidade, Country, "", null)
            {
                Estado = estado
            };
        }

        /// <summary>
        /// Client record in the SIGE format, carrying its own numeric TerceiroID and an
        /// Activo/Inactivo state.
        /// </summary>
        public class SIGE
        {
            public long TerceiroID { get; set; }
            public string Codigo { get; set; }
            public string Nome { get; set; }
            public string Morada { get; set; }
            public string NIF { get; set; }
            public string Telefone { get; set; }
            public string email { get; set; }
            public string CodigoPostal { get; set; }
            public string Localidade { get; set; }
            public string Pais { get; set; }
            public string Observacoes { get; set; }
            public long? refCondicaoPagamento { get; set; }
            public UtilizadorEstados Estado { get; set; }

            public SIGE(long terceiroID, string codigo, string nome, string morada, string nif, string telefone, string email, string codigoPostal, string localidade, string pais, string observacoes, long? refCondicaoPagamento)
            {
                this.TerceiroID = terceiroID;
                this.Codigo = codigo;
                this.Nome = nome;
                this.Morada = morada;
                this.NIF = nif;
                this.Telefone = telefone;
                this.email = email;
                this.CodigoPostal = codigoPostal;
                this.Localidade = localidade;
                this.Pais = pais;
                this.Observacoes = observacoes;
                this.refCondicaoPagamento = refCondicaoPagamento;
            }
            /// <summary>
            /// Codigo and NIF are left null here; the other strings start empty, and Estado
            /// defaults to Activo.
            /// </summary>
            public SIGE()
            {
                Localidade =Telefone = Morada = CodigoPostal = email = Nome = Pais = Observacoes = "";
            }

            /// <summary>
            /// Converte um dado cliente no formato SIGE para o modelo Genérico de DadosCliente.
            /// </summary>
            /// <returns>Cliente no formato DadosCliente</returns>
            public DadosCliente ToDadosCliente(AcessoServico dadosAcesso)
            {
                string codigo = this.Codigo;
                // Nif in the result is Codigo when dadosAcesso.Nif is in
                // FaturacaoService.hClientesVerPorCodigo, and the SIGE NIF otherwise. For example,
                // Codigo "C01" with NIF "500" gives Nif "C01" for a listed access NIF and "500"
                // for any other.
                if (!FaturacaoService.hClientesVerPorCodigo.Contains(dadosAcesso.Nif)) codigo = NIF;
                // These lines replace nulls with "" on this SIGE object itself, not only in the
                // result. Nome is not normalized.
                if (Localidade == null) Localidade = "";
                if (Morada == null) Morada = "";
                if (Telefone == null) Telefone = "";
                if (CodigoPostal == null) CodigoPostal = "";
                if (email == null) email = "";
                if (Pais == null) Pais = "";
                // CodEntidade is always Codigo and NIFFaturacao is always NIF, whichever value Nif
                // received. TerceiroID is kept as text in IDclienteExterno.
                return new DadosCliente()
                {
                    Nome = this.Nome,
                    Morada = this.Morada,
                    Localidade = this.Localidade,
                    CodPostal=this.CodigoPostal,
                    Email=this.email,
                    Telefone=this.Telefone,
                    Nif=codigo,
                    Country=this.Pais,
                    CodEntidade = this.Codigo,
                    NIFFaturacao = this.NIF,
                    IDclienteExterno = this.TerceiroID.ToString()
                };
            }

            /// <summary>
            /// Enumerador para o estado do utilizador.
            /// </summary>
            public enum UtilizadorEstados
            {
                /// <summary>
                /// Activo is the first member, so it is the value Estado holds when nothing sets
                /// it.
                /// </summary>
                Activo,
                Inactivo
            }
        }
    }

    /// <summary>
    /// Minimal client view with code, name and NIF; the parameterless constructor leaves all three
    /// null.
    /// </summary>
    public class ClienteSimplificado
    {
        public string CodigoCliente { get; set; }
        public string Nome { get; set; }
        public string Nif { get; set; }

        public ClienteSimplificado()
        { }

        public ClienteSimplificado(string codigo, string nome, string nif)
        {
            this.CodigoCliente = codigo;
            this.Nome = nome;
            this.Nif = nif;
        }

    }

}
