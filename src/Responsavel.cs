using System;
using System.Collections.Generic;
#if UCGERAL
using Faturacao.DAL;
using Faturacao.DAL;

#elif APPSERVICE
#endif

using Newtonsoft.Json;
using Faturacao.ExternalServices.Domain;

namespace Faturacao
{
    public class Responsavel
    {
        public int Id { get; set; }
        public int IdAluno { get; set; }
        public string Nif { get; set; }
        public string NomeResponsavel { get; set; }
        public double ContribuicaoPerc { get; set; }
        public bool FaturarEmNomeAluno { get; set; }
        public string Parentesco { get; set; }
        public string Morada { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string CodPostal { get; set; }
        public string Localidade { get; set; }
        public string DescParentesco { get; set; }
        public string Country { get; set; }
        public string Moeda { get; set; }
        public string EntRef { get; set; }
        public bool Inativo { get; set; }
        public string NIFfaturacao { get; set; }
        public string CodEntidade { get; set; }
        public bool RecebeMailDocPartilhado { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string CreatetBy { get; set; }
        public string ModifiedBy { get; set; }
        public List<int> IdsProdutos { get; set; }
        public bool? PagtmoDD { get; set; }



        #region Constructors
        public Responsavel()
        {
            this.Id = 0;
            this.IdAluno = 0;
            this.NomeResponsavel = "";
            this.Nif = "";
            this.ContribuicaoPerc = 0.00d;
            this.FaturarEmNomeAluno = true;
            this.Parentesco = "";
            this.Email = "";
            this.Telefone = "";
            this.CodPostal = "";
            this.Morada = "";
            this.Localidade = "";
            this.DescParentesco = "";
            this.Country = "";
            this.Moeda = "";
            this.EntRef = "";
            this.Inativo = false;
            this.RecebeMailDocPartilhado = false;
            this.IdsProdutos = new List<int>();
            this.PagtmoDD = null;
        }

        public Responsavel(int Id, int IdAluno, string Nome, string Nif, double ContribPerc, bool FaturarEmNomeAluno, string Parentesco, string Morada, string Email, string CodPostal, string Localidade,
                           string Telefone, string DescParentesco, bool Inativo, string NIFfaturacao, string CodEntidade)
        {
            this.Id = Id;
            this.IdAluno = IdAluno;
            this.NomeResponsavel = Nome;
            this.Nif = Nif;
            this.ContribuicaoPerc = ContribPerc;
            this.FaturarEmNomeAluno = FaturarEmNomeAluno;
            this.Parentesco = Parentesco;
            this.Morada = Morada;
            this.Email = Email;
            this.Localidade = Localidade;
            this.CodPostal = CodPostal;
            this.Telefone = Telefone;
            this.DescParentesco = DescParentesco;
            this.Country = "";
            this.Moeda = "";
            this.EntRef = "";
            this.Inativo = Inativo;
            this.NIFfaturacao = NIFfaturacao;
            this.CodEntidade = CodEntidade;
            this.IdsProdutos = new List<int>();
        }
        #endregion

        public Responsavel Clone()
        {
            Responsavel resp = new Responsavel(Id, IdAluno, NomeResponsavel, Nif, ContribuicaoPerc, FaturarEmNomeAluno, Parentesco, Morada, Email,
                                                CodPostal, Localidade, Telefone, DescParentesco, Inativo, NIFfaturacao, CodEntidade);
            resp.Country = this.Country;
            resp.Moeda = this.Moeda;
            resp.EntRef = this.EntRef;
            resp.IdsProdutos = this.IdsProdutos == null ? null : new List<int>(this.IdsProdutos);
            resp.PagtmoDD = this.PagtmoDD;
            resp.RecebeMailDocPartilhado = this.RecebeMailDocPartilhado;
            return resp;
        }

        public DadosCliente ConvertParaCliente()
        {
            DadosCliente cliente = new DadosCliente();

            cliente.SetIdentificacao(this.NomeResponsavel, this.Nif, this.CodEntidade, this.NIFfaturacao);
            cliente.SetContacto(Telefone, Email);
            cliente.SetDadosComerciais(Moeda);
            cliente.SetInfoMorada(Country, Morada, Localidade, CodPostal);
            cliente.NIFFaturacao = this.NIFfaturacao;
            cliente.CodEntidade = this.CodEntidade;

            cliente.IdResponsavel = Id;


            if (cliente.NIFFaturacao == "0")
                cliente.NIFFaturacao = "";


            return cliente;
        }


    }

}
