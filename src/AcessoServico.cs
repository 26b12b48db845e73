/*
 * Holds one service access and billing configuration record: connection credentials, email texts
 * and options, payment flags and the list of configured document types. The static helpers open an
 * AcessoAoServico for a connection identifier, fetch the record stored under
 * TipoUtilizadorSite.FaturacaoGeral and read one email or subject field from it. The instance
 * helpers filter TipoDocs by kind, module or nature. They return either the distinct document-type
 * codes as a HashSet<string>, or the code of the first active match. The constructors start the
 * three lists empty rather than null, which the TipoDocs filters need, since FindAll and Select on
 * a null list would throw.
 */
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Faturacao
{
    public class AcessoServico
    {
        /// <summary>
        /// Ids of the settings rows, by the kind of connection they hold.
        /// </summary>
        public enum TiposLigacao
        {
            AreaFinanceira = 1
        }

        public int Id { get; set; }
        public string Secret { get; set; }
        public string WsUrl { get; set; }

        public string Nif { get; set; }
        public List<ConfigTipoDoc> TipoDocs { get; set; }

        public bool UsaProdutosExternos { get; set; }
        public bool UsaFaturacaoPublica { get; set; }

        public string EmailSMTP { get; set; }
        public string EmailPass { get; set; }
        public int EmailPorta { get; set; }
        public bool EmailSSL { get; set; }

        public string EmailLogin { get; set; }
        public string MsgEmailCC { get; set; }
        public string MsgEmaiDocsVenda { get; set; }
        public string EmailEscola { get; set; }

        public string AssuntoDocsVenda { get; set; }
        public string AssuntoContaCorrente { get; set; }
        public List<TipoDocNatureza> TipoDocsCC { get; set; }

        public bool UtilizaIBANdedicado { get; set; }
        public string IBANdedicado { get; set; }
        public bool OcultarTipoFAC_RGC { get; set; }
        public bool EnviaEmailRespDoc { get; set; }

        public string AssuntoDocsPend { get; set; }
        public string MsgEmaiDocsPend { get; set; }
        public string SIGE3Url { get; set; }

        public bool MostraNumProcDocs { get; set; }

        public string AssuntoDocsRecib { get; set; }
        public string MsgEmaiDocsRecib { get; set; }
        public bool UsarProcessoCodCliente { get; set; }
        public string AssuntoAvisosFat { get; set; }
        public string MsgAvisosFat { get; set; }
        public bool UsaDocsAdiantamentos { get; set; }
        public bool GeraCobrancaDD { get; set; }
        public string MBwayKey { get; set; }
        public bool MBWayAtivo { get; set; }
        public string ATserieUser { get; set; }
        public string ATseriePass { get; set; }
        public bool NaoIncluirObsRespNoDoc { get; set; }
        public string OutrasNotasAvisosFat { get; set; }
        public List<ConfigTipoDocEmail> TipoConfEmail { get; set; }
        public string EmailCopia { get; set; }
        public bool SincRefeiMarcadasSIGE { get; set; }
        /// <summary>
        /// The initializer sets Plano, and every constructor sets Plano again, so a new record
        /// always starts with that discount application.
        /// </summary>
        public TipoDescontoAplicacao TipoDescAplic { get; set; } = TipoDescontoAplicacao.Plano;

        /// <summary>
        /// Returns the stored school email and fills it in on first use. If there is no record,
        /// Email is returned unchanged and nothing is saved. If the record exists but EmailEscola
        /// is null, Email is written into it and saved, and later calls return that stored value.
        /// For example, with a stored null and Email "X", the record is saved with "X" and "X" is
        /// returned. A stored empty string is not null, so it is kept and returned as it is.
        /// </summary>
        public static string CheckMail(string CnnIdent, string Email)
        {
            Faturacao.API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);
            var item = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);

            if (item == null)
            {
                return Email;
            }
            else
            {
                if (item.EmailEscola == null)
                {
                    item.EmailEscola = Email;
                    acesso.Save(item);
                }
                return item.EmailEscola;
            }

        }
        /// <summary>
        /// Reads the same record as CheckMail but never writes to it, so a null EmailEscola comes
        /// back as null.
        /// </summary>
        public static string GetMail(string CnnIdent)
        {
            Faturacao.API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);
            var item = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);

            return item.EmailEscola;
        }
        /// <summary>
        /// Each of these getters opens a new AcessoAoServico and reads the record again, with no
        /// caching. This one returns the subject used for sales documents.
        /// </summary>
        public static string GetAssuntoDacumentosDeVenda(string CnnIdent)
        {
            Faturacao.API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);
            var item = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);

            return item.AssuntoDocsVenda;
        }
        /// <summary>
        /// Same lookup as the previous getter, returning the subject used for current-account
        /// documents.
        /// </summary>
        public static string GetAssuntoDacumentosContaCorrente(string CnnIdent)
        {
            Faturacao.API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);
            var item = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);

            return item.AssuntoContaCorrente;
        }




        /// <summary>
        /// Sets only the given fields, plus empty lists and an empty EmailCopia. EnviaEmailRespDoc
        /// and GeraCobrancaDD keep their default false here, so new AcessoServico(5) has both false
        /// while new AcessoServico() has both true.
        /// </summary>
        public AcessoServico(int Id, string Nif, string Secret, string WsUrl, bool _usaProdutosExternos, bool _usaFaturacaoPublica)
        {
            this.Id = Id;
            this.Nif = Nif;
            this.Secret = Secret;
            this.WsUrl = WsUrl;
            this.TipoDocs = new List<ConfigTipoDoc>();
            this.UsaProdutosExternos = _usaProdutosExternos;
            this.UsaFaturacaoPublica = _usaFaturacaoPublica;
            this.TipoDocsCC = new List<TipoDocNatureza>();
            this.TipoConfEmail = new List<ConfigTipoDocEmail>();
            this.EmailCopia = "";
            this.TipoDescAplic = TipoDescontoAplicacao.Plano;
        }

        /// <summary>
        /// A record with only its id, every text empty (as the constructor below with empty values).
        /// </summary>
        public AcessoServico(int Id) : this(Id, "", "", "", false, false)
        {
        }

        /// <summary>
        /// Same empty defaults as the constructor with parameters, except that EnviaEmailRespDoc
        /// and GeraCobrancaDD are switched on.
        /// </summary>
        public AcessoServico()
        {
            this.Id = 0;
            this.Nif = "";
            this.Secret = "";
            this.WsUrl = "";
            this.TipoDocs = new List<ConfigTipoDoc>();
            this.UsaProdutosExternos = false;
            this.UsaFaturacaoPublica = false;
            this.TipoDocsCC = new List<TipoDocNatureza>();
            EnviaEmailRespDoc = true;
            GeraCobrancaDD = true;
            this.TipoConfEmail = new List<ConfigTipoDocEmail>();
            this.EmailCopia = "";
            this.TipoDescAplic = TipoDescontoAplicacao.Plano;
        }

        /// <summary>
        /// Merges the codes of TipoDocs entries whose kind is DocInterno with every Documento in
        /// TipoDocsCC; a null or empty TipoDocsCC adds nothing. For example, internal codes {A,B}
        /// and TipoDocsCC documents {B,C} give {A,B,C}.
        /// </summary>
        public HashSet<string> GetTiposDocInternos()
        {
            var tipos = this.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.DocInterno);
            var ret = new HashSet<string>( tipos.Select(x => x.CodTipoDoc) );
            if( this.TipoDocsCC != null && this.TipoDocsCC.Count > 0 )
            {
                var ret2 = new HashSet<string>(TipoDocsCC.Select(x => x.Documento));
                ret.UnionWith(ret2);
            }

            return ret;
        }

        /// <summary>
        /// Filters by Modulo rather than by TipoIdent, so an entry of any kind counts as long as
        /// its module is Vendas.
        /// </summary>
        public HashSet<string> GetTiposDocsVendas()
        {
            var tipos = this.TipoDocs.FindAll(x => x.Modulo == ModuloFaturacao.Vendas);
            var ret = new HashSet<string>(tipos.Select(x => x.CodTipoDoc));
            return ret;
        }

        public HashSet<string> GetTiposDocsRecibos()
        {
            var tipos = this.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.Recibo);
            var ret = new HashSet<string>(tipos.Select(x => x.CodTipoDoc));
            return ret;
        }

        /// <summary>
        /// Returns the matching ConfigTipoDoc entries themselves, in TipoDocs order, and an empty
        /// tipos list gives an empty result; GetTiposDocs with a list reduces these entries to
        /// distinct codes.
        /// </summary>
        public List<ConfigTipoDoc> GetTiposDocsInfo(List<TipoDoc> tipos)
        {
            var ret = this.TipoDocs.FindAll(x => tipos.Contains(x.TipoIdent) );
            
            return ret;
        }

        public HashSet<string> GetTiposDocs(List<TipoDoc> tipos)
        {
            var docs = GetTiposDocsInfo(tipos);
            var ret = new HashSet<string>(docs.Select(x => x.CodTipoDoc));
            return ret;
        }
        /// <summary>
        /// Every configured code, whatever its kind, module or active flag.
        /// </summary>
        public HashSet<string> GetTiposDocs()
        {
            var ret = new HashSet<string>(this.TipoDocs.Select(x => x.CodTipoDoc));
            return ret;
        }

        /// <summary>
        /// Like the other per-kind getters, this one includes inactive entries; only the two
        /// GetPrimeiroTipoDoc overloads check Ativo.
        /// </summary>
        public HashSet<string> GetTiposDocsNotaDebito()
        {
            var tipos = this.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.NotaDebito);
            var ret = new HashSet<string>(tipos.Select(x => x.CodTipoDoc));
            return ret;
        }
        public HashSet<string> GetTiposDocsNotaCredito()
        {
            var tipos = this.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.NotaCredito);
            var ret = new HashSet<string>(tipos.Select(x => x.CodTipoDoc));
            return ret;
        }
        public HashSet<string> GetTiposDocsFaturas()
        {
            var tipos = this.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.Fatura);
            var ret = new HashSet<string>(tipos.Select(x => x.CodTipoDoc));
            return ret;
        }

        public HashSet<string> GetTiposDocsFaturasRecibo()
        {
            var tipos = this.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.FaturaRecibo);
            var ret = new HashSet<string>(tipos.Select(x => x.CodTipoDoc));
            return ret;
        }

        public HashSet<string> GetTiposDocsProformas()
        {
            var tipos = this.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.Proforma);
            var ret = new HashSet<string>(tipos.Select(x => x.CodTipoDoc));
            return ret;
        }

        /// <summary>
        /// Takes the first entry in list order that has the requested kind and is active, without
        /// checking its module. When none matches it returns "", so callers test for an empty
        /// string rather than null.
        /// </summary>
        public string GetPrimeiroTipoDoc(TipoDoc tipo)
        {
            //tirei o modulo porque nem todos tem modulo associado
            ConfigTipoDoc td = TipoDocs.FirstOrDefault(x => x.TipoIdent == tipo && x.Ativo);
            return ( td == null ) ? "" : td.CodTipoDoc;
        }  
        public HashSet<string> GetTiposDocsFaturasAdiantamento()
        {
            var tipos = this.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.FaturaAdiantamento);
            var ret = new HashSet<string>(tipos.Select(x => x.CodTipoDoc));
            return ret;
        }

        /// <summary>
        /// Adds an exact, case-sensitive match on Natureza to the rules of the overload above; a
        /// null natureza matches only entries whose Natureza is also null.
        /// </summary>
        public string GetPrimeiroTipoDoc(TipoDoc tipo, string natureza)
        {
            //tirei o modulo porque nem todos tem modulo associado
            ConfigTipoDoc td = TipoDocs.FirstOrDefault(x => x.TipoIdent == tipo && x.Ativo && x.Natureza == natureza);
            return (td == null) ? "" : td.CodTipoDoc;
        }        

        /// <summary>
        /// Whether the record has enough access data is decided entirely by
        /// Helpers.Utils.TemDadosAcesso, which receives this whole record.
        /// </summary>
        public bool TemDadosAcesso()
        {
            return Faturacao.Helpers.Utils.TemDadosAcesso(this);
        }

    }
}
