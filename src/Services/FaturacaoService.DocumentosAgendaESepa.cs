/*
 * Turns agenda lines into billing documents, builds a bank remittance from the invoice-type
 * documents, and produces SEPA direct-debit data for a remittance, either written to a file under
 * FICHEIROS_SEPA or returned as an XML string. Separate methods check the creditor data, the
 * client mandates and the collection dates before a file is built. The documents from
 * GeraListaDocumentosAgendaIndividual are the kind of list that CriaRemessaComBaseDocumentos
 * filters by invoice type. No state is shared between calls: each method opens its own database
 * accessors from the CnnIdent connection identifier.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.ExternalServices.Domain;
using static Faturacao.ExternalServices.Domain.DadosFicheiroBanco;
using Faturacao.Helpers;
using Faturacao.CEPA;

namespace Faturacao.Services
{
    public partial class FaturacaoService
    {

        /// <summary>
        /// Builds one single-line Documento for each line whose IdAgenda matches and whose product
        /// is in DcProdutos, so three matching lines give three documents. The client is either the
        /// student or the payment responsible. This may also change the lines themselves, because
        /// their reference and Iva are overwritten and the new reference is saved.
        /// </summary>
        public List<Documento> GeraListaDocumentosAgendaIndividual(int IdAgenda,int Ano,DadosCliente DadosClienteAluno, string TipoDocumento, 
            DateTime DataDocumento, DateTime DataVencimento, Dictionary<int, Artigos> DcProdutos, Dictionary<int, Responsavel> DcResponsaveis, 
            List<LinhaAgenda> Linhas,bool SetorPublico,string CnnIdent,bool Angola)
        {
            // A document date later than the due date is pulled back to the due date, so a
            // document never falls due before it is issued.
            if (DataDocumento > DataVencimento)
                DataDocumento = DataVencimento;
            var linHasAgendaCorretas = Linhas.FindAll(x => x.IdAgenda == IdAgenda);
            var ListaDocs = new List<Documento>();

            // Plans are loaded for every line passed in, not only the filtered ones, so the
            // dictionary may hold more plans than the loop needs.
            var IdsPlanos = Linhas.Select(x => x.IdPlano).Distinct().ToList();
            var DbPlanos = new PlanosDePagamento(CnnIdent);
            var ListaPlanos = DbPlanos.GetPorIds(IdsPlanos);
            var DcPlanos = ListaPlanos.ToDictionary(x => x.Id,y=>y);
            

            var TipoDoc = TipoDocumento;
            var DbAcesso = new AcessoAoServico(CnnIdent);
            // The access settings for the general billing user type supply the invoice document
            // types (used for the credit-note rule below), the default series and the flags that
            // shape the observation text.
            var Acesso = DbAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            var TiposDocs = Acesso.GetTiposDocsFaturas();
            var Serie = GetSeriePorDefeito(Acesso, TipoDocumento);
            var DbAgendaService = new AgendaService();
            foreach (var Lin in linHasAgendaCorretas)
            {
                // A line whose product is not in DcProdutos produces no document and is skipped
                // without any message.
                if (!DcProdutos.ContainsKey(Lin.IdProduto))
                    continue;
                var DadosClienteCorreto = new DadosCliente();
                var ArtigoCorreto = DcProdutos[Lin.IdProduto];
                string nifResponsavel = "";
                string nomeResponsavel = "";
                int PessoaIdResponsavel = 0;
                string Obs = "";
                string LinhaObs = "";

                // The default series applies unless the line's payment plan is found, in which
                // case the plan chooses the series for this document type.
                var SerieCorr = Serie;
                if (DcPlanos.ContainsKey(Lin.IdPlano))
                {
                    var Plano = DcPlanos[Lin.IdPlano];
                    SerieCorr = Plano.EscolheSeriePlano(TipoDoc, Serie);
                }

                // With no known responsible, the document's client is the DadosClienteAluno
                // instance itself, not a copy, so every such document shares one client object.
                if (!DcResponsaveis.ContainsKey(Lin.IdResponsavel))
                {
                    DadosClienteCorreto = DadosClienteAluno;
                }
                else
                {
                    var Resp = DcResponsaveis[Lin.IdResponsavel];
                    nifResponsavel = Resp.Nif;
                    nomeResponsavel = Resp.NomeResponsavel;
                    PessoaIdResponsavel = Resp.Id;
                    // The observation names the responsible. The Angola form uses "Nome/Cliente".
                    // The other form uses "NIF", or "Ent" when SetorPublico is true. Both the
                    // header and the line observation get the same text.
                    if (!Acesso.NaoIncluirObsRespNoDoc)
                    {
                        if (Angola)
                        {
                            Obs = "Nome: " + nomeResponsavel + ", Cliente: " + Resp.Nif;
                            LinhaObs = Obs;
                        }
                        else
                        {
                            Obs = "Responsável pelo Pagamento NIF: " + Resp.Nif + ", " + nomeResponsavel;
                            if (SetorPublico)
                                Obs = "Responsável pelo Pagamento Ent: " + Resp.Nif + ", " + nomeResponsavel;
                            LinhaObs = Obs;
                        }
                    }
                    // When the responsible is billed, the client fields come from the responsible
                    // and the observation is replaced by the student's name and Nif, even if
                    // NaoIncluirObsRespNoDoc is set. Otherwise the student data is copied so that
                    // setting IdResponsavel below does not change the caller's shared student
                    // object.
                    if (!Resp.FaturarEmNomeAluno)
                    {
                        DadosClienteCorreto.Nome = Resp.NomeResponsavel;
                        DadosClienteCorreto.Nif = Resp.Nif;
                        DadosClienteCorreto.CodPostal = Resp.CodPostal;
                        DadosClienteCorreto.Localidade = Resp.Localidade;
                        DadosClienteCorreto.Moeda = Resp.Moeda;
                        DadosClienteCorreto.Morada = Resp.Morada;
                        DadosClienteCorreto.Country = Resp.Country;
                        DadosClienteCorreto.NIFFaturacao = Resp.NIFfaturacao;
                        DadosClienteCorreto.CodEntidade = Resp.CodEntidade;

                        Obs = "Nome: " + DadosClienteAluno.Nome + ", Processo: " + DadosClienteAluno.Nif;
                        LinhaObs = Obs;
                    }
                    else
                        DadosClienteCorreto = CopiaDadosClienteAluno(DadosClienteAluno);
                    DadosClienteCorreto.IdResponsavel = Resp.Id;

                    // This runs after both observation assignments above, so for this access NIF
                    // it overrides them: only a responsible with Parentesco "Outro" keeps the
                    // text.
                    if (Acesso.Nif == NIFDorbezo)
                    {
                        // se o tipo de parentesco for dif de outro tira os textos obs e linhaObs do doc
                        if (Resp.Parentesco != "Outro")
                        {
                            Obs = "";
                            LinhaObs = "";
                        }
                    }

                }

                // The agenda line is kept in step with the product's current reference, both in
                // memory and in storage, before the line is converted.
                if (Lin.Referencia != ArtigoCorreto.Referencia)
                {
                    Lin.Referencia = ArtigoCorreto.Referencia;
                    DbAgendaService.AtualizaReferenciaProdutoLinhasAgenda(Lin.Referencia, Lin.ID, "G.Lista.Ag.Agrupado");
                }

                var Doc = new Documento();
                Doc.AnoEconomico = Ano.ToString();
                Doc.RefIdAgenda = IdAgenda;
                Doc.NifResponsavel = nifResponsavel;
                Doc.RefIdResponsavel = PessoaIdResponsavel;
                Doc.Obs = Obs;
                Doc.LinhaObs = LinhaObs;
                Doc.DataDoc = DataDocumento;
                Doc.DataVencimento = DataVencimento;
                Doc.LinhasDoc = new List<LinhasDocumento>();
                Doc.TipoDocumento = TipoDoc;
                Doc.Serie = SerieCorr;
                // Iva is set on the agenda line before ConvertLinhaDocumento so that the
                // conversion starts from the product's VAT. The converted line's VAT fields are
                // then set from the product again.
                Lin.Iva = ArtigoCorreto.Iva; //para ter o iva da agenda
                var LinhaDoc = Lin.ConvertLinhaDocumento(ArtigoCorreto.Referencia, false);
                LinhaDoc.Iva = ArtigoCorreto.Iva;
                LinhaDoc.TaxaIva = ArtigoCorreto.TaxaIva;
                LinhaDoc.RefLinhaAgenda = Lin;
                LinhaDoc.CodigoIva = ArtigoCorreto.MotivoIsencao;
                Doc.Cliente = DadosClienteCorreto;
                // The line value is forced positive, so -25.00 becomes 25.00. The total is then
                // the sum of this single line.
                LinhaDoc.Valor=Math.Abs(LinhaDoc.Valor);
                LinhaDoc.PrecoUnitario = Lin.PrecoUnitario;
                LinhaDoc.QuantVariavel = Lin.QuantVariavel;
                LinhaDoc.Quantidade = Lin.Quantidade;
                Doc.LinhasDoc.Add(LinhaDoc);
                Doc.TotalDocumento = Doc.LinhasDoc.Sum(x => x.Valor);
                
                // For a credit-note line on an invoice type, the amount to pay is the total minus
                // ValorNC, rounded to 2 places away from zero. For example, 50.00 - 12.345 =
                // 37.655 gives 37.66.
                if (Lin.NC && TiposDocs.Contains(Doc.TipoDocumento))
                {
                    Doc.ValorPagar = Math.Round((decimal)Doc.TotalDocumento-(decimal)Lin.ValorNC,2,MidpointRounding.AwayFromZero);
                    Doc.NotaPagamento = true;
                }
                ListaDocs.Add(Doc);
            }
            return ListaDocs;
        }

        /// <summary>
        /// Makes a shallow copy by reflection. It copies public instance properties that can be
        /// read and written and have no index parameters, plus public fields that are not readonly.
        /// Reference-typed members end up shared by the copy and the original.
        /// </summary>
        private static DadosCliente CopiaDadosClienteAluno(DadosCliente origem)
        {
            var copia = new DadosCliente();
            foreach (var p in typeof(DadosCliente).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    p.SetValue(copia, p.GetValue(origem));
            }
            foreach (var f in typeof(DadosCliente).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!f.IsInitOnly)
                    f.SetValue(copia, f.GetValue(origem));
            }
            return copia;
        }

        /// <summary>
        /// Documents whose type is a proforma type are left unchanged. Every other document gets
        /// its verification data assigned.
        /// </summary>
        public void AtribuirGuidsDocumentosLinhaAgenda(List<Documento> listaDocs,AcessoServico acesso)
        {
            var TiposProformas = acesso.GetTiposDocsProformas();
            foreach (var Doc in listaDocs)
            {
                if (!TiposProformas.Contains(Doc.TipoDocumento))
                     Doc.AtribuiDadosDocumentoParaVerificacao();
            }

        }

        /// <summary>
        /// Any exception while checking or creating the folder is swallowed and reported as false,
        /// so callers must check the result.
        /// </summary>
        public bool CriaCaminhoSEPA(string PhysicalWebPath)
        {
            try
            {
                var dirPathPdf = Path.Combine(PhysicalWebPath, "FICHEIROS_SEPA");
                if (!Directory.Exists(dirPathPdf))
                    Directory.CreateDirectory(dirPathPdf);
                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Remessa is passed by ref because it is replaced by the updated remittance when a new
        /// file record is created. Returns null when no remittance is given.
        /// </summary>
        public FicheiroSEPA GerarSepaCobranca(ref RemessaBancaria Remessa, string PhysicalWebPath, string CnnIdent, string nifEscola)
        {
            if (Remessa == null)
                return null;
            var DataGeração = DateTime.Now;
             var CEPAservice = new CEPAservice();
           var dirPath = PhysicalWebPath;
            var dirPathPdf = System.IO.Path.Combine(dirPath, "FICHEIROS_SEPA");
            if (!Directory.Exists(dirPathPdf))
                Directory.CreateDirectory(dirPathPdf);
            var DbFicheirosSEPA = new API.V2.FichSEPA(CnnIdent);
            var DbRems = new API.V2.RemessasBanco(CnnIdent);
            var DbCredor = new API.V2.DadosDoCredor(CnnIdent);
            // A missing file record becomes a new FicheiroSEPA with Id 0, which sends it down the
            // creation branch below.
            var Ficheiro = DbFicheirosSEPA.Get(Remessa.IdFicheiro);
            if (Ficheiro == null)
                Ficheiro = new FicheiroSEPA();
            // This local named Path hides System.IO.Path for the rest of the method, which is why
            // the combine calls below are fully qualified.
            var Path = Ficheiro.PathFile;
            if (Ficheiro.Id==0)
            {
                // A new file name is a 14-digit timestamp followed by PAIN008.xml. The record is
                // saved first so that its Id can be linked to the remittance.
                var DataStr = DataGeração.ToString("yyyyMMddHHmmss");
                var nomeFich = DataStr + "PAIN008.xml";
                var FilePath = System.IO.Path.Combine(dirPathPdf, nomeFich);
                Ficheiro.DataCriacao = DataGeração;
                
                Ficheiro.NomeFicheiro = nomeFich;
                Ficheiro.PathFile = FilePath;
                Ficheiro = DbFicheirosSEPA.Save(Ficheiro);
                Path = FilePath;
                Remessa = DbRems.UpdateIdFicheiro(Remessa, Ficheiro.Id);
            }
            // The creditor is always read from the record with Id 1.
            var Credor = DbCredor.Get(1);
            var LstInfoPagamentos = new List<InformacaoPagamento>();
            var LstMovimentos = new List<InformacaoPagamento.Movimentos>();
            // Each remittance line becomes one movement, with its amount rounded to 2 places away
            // from zero.
            foreach (var LinhaRem in Remessa.LinhasRem)
            {
                var DataCobr = LinhaRem.DataAutorizacao.ToString("yyyy-MM-dd");
                var Mov = new InformacaoPagamento.Movimentos(LinhaRem.IBAN, LinhaRem.SwiftBIC,
                    Math.Round(LinhaRem.TotalDocumento,2,MidpointRounding.AwayFromZero), LinhaRem.Mandato,
                    LinhaRem.DataAutorizacao, LinhaRem.NomeCliente,LinhaRem.Referencia,LinhaRem.TipoCobranca,LinhaRem.EstadoCobranca);
                LstMovimentos.Add(Mov);
            }
            // Movements are grouped by collection state, for example FRST and RCUR, giving one
            // payment-information block per distinct state. Each block's id takes the form file
            // MsgId-state-remittance Id.
            var LstTipos = LstMovimentos.Select(x => x.EstadoCobranca).Distinct().ToList();
            foreach (var Tipo in LstTipos)
            {
                var MovTipos = LstMovimentos.FindAll(x => x.EstadoCobranca == Tipo);
                var MsgIdTipo = Ficheiro.MsgId+"-"+Tipo + "-" + Remessa.Id;
                var InfoPag = new InformacaoPagamento(Tipo, MsgIdTipo, Remessa.DataCobranca, Credor.NomeCredor, Credor.IBAN, Credor.BIC, Credor.NumSEPA,
                    MovTipos);
                LstInfoPagamentos.Add(InfoPag);
            }
            var DadosSEPA = new DadosFicheiroBanco(DataGeração,Ficheiro.MsgId,Credor.NomeCredor,LstInfoPagamentos);



            // The file is written to the path of the existing record or the newly created one, and
            // the stored record is returned.
            CEPAservice.GeraFicheiroSEPA(DadosSEPA, Path, nifEscola);
            return Ficheiro;
        }

        /// <summary>
        /// Builds the same SEPA structure as GerarSepaCobranca but saves nothing. A throwaway file
        /// record with Id 0 gets its own MsgId from SetMsgId, and the remittance is not updated.
        /// Returns an empty string for a null remittance.
        /// </summary>
        public string GerarSepaXMLCobrancaPrevisao(ref RemessaBancaria Remessa, string CnnIdent, string nifEscola)
        {
            if (Remessa == null)
                return "";
            var DataGeração = DateTime.Now;
            var CEPAservice = new CEPAservice();
            var DbCredor = new API.V2.DadosDoCredor(CnnIdent);
            var DataStr = DataGeração.ToString("yyyyMMddHHmmss");
            var Ficheiro = new FicheiroSEPA(0,"",DataGeração,"");
            Ficheiro.SetMsgId();
            var Credor = DbCredor.Get(1);
            var LstInfoPagamentos = new List<InformacaoPagamento>();
            var LstMovimentos = new List<InformacaoPagamento.Movimentos>();
            foreach (var LinhaRem in Remessa.LinhasRem)
            {
                var DataCobr = LinhaRem.DataAutorizacao.ToString("yyyy-MM-dd");
                var Mov = new InformacaoPagamento.Movimentos(LinhaRem.IBAN, LinhaRem.SwiftBIC,
                    Math.Round(LinhaRem.TotalDocumento, 2, MidpointRounding.AwayFromZero), LinhaRem.Mandato,
                    LinhaRem.DataAutorizacao, LinhaRem.NomeCliente, LinhaRem.Referencia, LinhaRem.TipoCobranca,
                    LinhaRem.EstadoCobranca);
                LstMovimentos.Add(Mov);
            }
            var LstTipos = LstMovimentos.Select(x => x.EstadoCobranca).Distinct().ToList();
            foreach (var Tipo in LstTipos)
            {
                var MovTipos = LstMovimentos.FindAll(x => x.EstadoCobranca == Tipo);
                var MsgIdTipo = Ficheiro.MsgId + "-" + Tipo + "-" + Remessa.Id;
                var InfoPag = new InformacaoPagamento(Tipo, MsgIdTipo, Remessa.DataCobranca, Credor.NomeCredor,
                    Credor.IBAN, Credor.BIC, Credor.NumSEPA,
                    MovTipos);
                LstInfoPagamentos.Add(InfoPag);
            }
            var DadosSEPA = new DadosFicheiroBanco(DataGeração, Ficheiro.MsgId, Credor.NomeCredor, LstInfoPagamentos);



            var string_xml = CEPAservice.GeraFicheiroSEPA_XML(DadosSEPA, nifEscola);
            return string_xml;
        }

        /// <summary>
        /// Returns an empty remittance when there are no documents or none of invoice type. The due
        /// date comes from the first document of the whole list, before filtering, so the documents
        /// are expected to share one due date.
        /// </summary>
        public RemessaBancaria CriaRemessaComBaseDocumentos(List<Documento> LstDocs, int Ano, string CnnIdent,AcessoServico acesso)
        {
            if (LstDocs.Count == 0)
                return new RemessaBancaria();
            var DataVenc = LstDocs.FirstOrDefault().DataVencimento;
            var tiposFatura = acesso.GetTiposDocsFaturas();
            var LstDocTipos = LstDocs.FindAll(x => tiposFatura.Contains(x.TipoDocumento));
            if (LstDocTipos.Count == 0)
                return new RemessaBancaria();

            var DbRems = new API.V2.RemessasBanco(CnnIdent);
            return DbRems.ProcessaRemBancariaAgendaDocs(Ano, LstDocTipos, DataVenc,acesso);

        }

        /// <summary>
        /// Returns human-readable error messages, and an empty list means nothing was found wrong.
        /// Only active mandates whose NIF is in the list are checked, so a NIF with no active
        /// mandate produces no message.
        /// </summary>
        public List<string> ValidaContasBancarias(List<string> LstNifs, string CnnIdent)
        {
            var ErroStrs = new List<string>();
            if (LstNifs.Count == 0)
            {
                ErroStrs.Add("Não há dados para validar.");
                return ErroStrs;
            }
            var DbMandatos = new API.V2.MandatosCliente(CnnIdent);
            var DbCredor = new API.V2.DadosDoCredor(CnnIdent);
            var LstMandatos = DbMandatos.GetAtivos().FindAll(x => LstNifs.Contains(x.NIF));
            var DadosCredor = DbCredor.Get(1);
            // Without creditor data no mandate checks run, and this single message is returned.
            if (DadosCredor == null)
            {
                ErroStrs.Add("Não há dados referentes ao Credor.");
                return ErroStrs;
            }
            if (string.IsNullOrWhiteSpace(DadosCredor.NumSEPA))
                ErroStrs.Add("O Nº de identificação de credor CEPA é inválido.");
            if (string.IsNullOrWhiteSpace(DadosCredor.NomeCredor))
                ErroStrs.Add("O Nome do Credor é inválido.");
            if (!Utils.IsValidateIBAN(DadosCredor.IBAN))
                ErroStrs.Add("O IBAN do Credor " + DadosCredor.NomeCredor + " é inválido.");
            if (!Utils.IsValidSwift(DadosCredor.BIC))
                ErroStrs.Add("O B.I.C do Credor " + DadosCredor.NomeCredor + " é inválido.");

            // Each mandate can add up to three messages: a missing authorisation number, an
            // invalid IBAN and an invalid BIC.
            foreach (var Mand in LstMandatos)
            {
                if (string.IsNullOrWhiteSpace(Mand.GetMandatoStr()))
                    ErroStrs.Add("O Cliente " + Mand.NomeCliente + ", NIF " + Mand.NIF+", Não tem nº autorizacao para débito direto.");
                if (!Utils.IsValidateIBAN(Mand.IBAN))
                    ErroStrs.Add("O Cliente " + Mand.NomeCliente + ", NIF " + Mand.NIF +", Nº Autorizacao " + Mand.GetMandatoStr()+ ", Tem o IBAN inválido.");
                if (!Utils.IsValidSwift(Mand.BIC))
                    ErroStrs.Add("O Cliente " + Mand.NomeCliente + ", NIF " + Mand.NIF +", Nº Autorizacao " + Mand.GetMandatoStr()+ ", Tem o B.I.C inválido.");
            }
            return ErroStrs;
        }

        /// <summary>
        /// Returns error messages and resets ListaErrosNifs. A NIF is added to that list for each
        /// message, so the two lists stay the same length and in the same order.
        /// </summary>
        public List<string> ValidaDataCobranca(RemessaBancaria Rem,string CnnIdent,ref List<string> ListaErrosNifs)
        {
            ListaErrosNifs=new List<string>();
            var ListaErrosStr = new List<string>();
            var DbRem = new API.V2.RemessasBanco(CnnIdent);
            var DicCobs = DbRem.GetInformacaoMandatosUltimaCobranca();
            var LstMandRem = new List<string>();
            var StrErroAux = "";
            // Finds repeated FRST lines for one mandate. The first occurrence is recorded, and
            // each later one adds a message, so three FRST lines for one mandate give two
            // messages.
            foreach (var LinRem in Rem.LinhasRem.FindAll(x=>x.EstadoCobranca=="FRST"))
            {
                if (LstMandRem.Contains(LinRem.Mandato))
                {
                    StrErroAux = "O Mandato Nº"+LinRem.Mandato+", tem mais que uma cobrança INICIAL para "+Rem.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                    StrErroAux += "Só pode enviar uma cobrança INICIAL nesta data para o Mandato Nº " + LinRem.Mandato;
                    ListaErrosStr.Add(StrErroAux);
                    ListaErrosNifs.Add(LinRem.NIF);
                }
                LstMandRem.Add(LinRem.Mandato);

            }
            // Lines whose mandate has no previous collection are skipped. For the others, the
            // rules below are tried in order, and each rule that fires ends the checks for that
            // line.
            foreach (var Li in Rem.LinhasRem)
            {
                if (!DicCobs.ContainsKey(Li.Mandato))
                    continue;
                var UltimaCobranca = DicCobs[Li.Mandato];
                
                // A last collection reversed with code RS01 rules out a further recurrent
                // collection on the same mandate.
                if (UltimaCobranca.CodigoReversao == "RS01" && Li.EstadoCobranca == "RCUR")
                {
                    ListaErrosStr.Add("O Mandato Nº" + Li.Mandato + ", estado da cobrança " + Li.EstadoCobranca + ", não será válido para ficheiro. Recomenda-se que se crie um novo mandato.");
                    ListaErrosNifs.Add(Li.NIF);
                    continue;
                }
                
                // A first collection cannot be repeated on the same date as a previous first
                // collection.
                if (Rem.DataCobranca == UltimaCobranca.DataCobranca && Li.EstadoCobranca == "FRST" && UltimaCobranca.EstadoTipoCobranca == "FRST")
                {
                    ListaErrosStr.Add("O Mandato Nº" + Li.Mandato + ", já tem uma cobrança inicial nesta data e não pode ser cobrado.");
                    ListaErrosNifs.Add(Li.NIF);
                    continue;
                }
                
                // A first collection after a recurrent one is reported whatever the dates are.
                if (Li.EstadoCobranca == "FRST" && UltimaCobranca.EstadoTipoCobranca == "RCUR")
                {
                    StrErroAux = "O Mandato Nº" + Li.Mandato + ", tem como ultima cobrança o estado " + UltimaCobranca.EstadoTipoCobranca + ", na data " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                    StrErroAux += "e foi alterado para FRST. Esta alteração irá dar origem a rejeição no CEPA.";
                    ListaErrosStr.Add(StrErroAux);
                    ListaErrosNifs.Add(Li.NIF);
                    continue;
                }
                // A mandate whose last collection was already FRST must switch to RCUR or use a
                // new mandate.
                if (Li.EstadoCobranca == "FRST" && UltimaCobranca.EstadoTipoCobranca == "FRST")
                {
                    StrErroAux = "O Mandato Nº" + Li.Mandato + ", tem como ultima cobrança o estado " + UltimaCobranca.EstadoTipoCobranca + ", na data " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + ".\r\n";
                    StrErroAux += "Deve alterar este estado para RCUR, ou criar um novo mandato.";
                    ListaErrosStr.Add(StrErroAux);
                    ListaErrosNifs.Add(Li.NIF);
                    continue;
                }
                // A recurrent collection needs at least 4 whole days after the first one. For
                // example, a FRST on day 10 and a remittance on day 12 give a difference of 2, so
                // the message suggests day 14.
                if (Li.EstadoCobranca == "RCUR" && UltimaCobranca.EstadoTipoCobranca == "FRST")
                {
                    var daysdiff = (Rem.DataCobranca - UltimaCobranca.DataCobranca).Days;
                    if (daysdiff < 4)
                    {
                        var DataProx = UltimaCobranca.DataCobranca.AddDays(4);
                        StrErroAux = "O Mandato Nº" + Li.Mandato + ", tem uma cobrança inicial em " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy");
                        StrErroAux+= " e está a tentar fazer uma cobrança recorrente em " + Rem.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                        StrErroAux += "Esta cobrança deve ser efetuada a partir de "+DataProx.ToString("dd-MM-yyyy");
                        ListaErrosStr.Add(StrErroAux);
                        ListaErrosNifs.Add(Li.NIF);
                        continue;
                    }
                    
                }
                // A recurrent collection may fall on the same date as the previous recurrent one
                // but not earlier: a difference of 0 passes, and -1 fails.
                if (Li.EstadoCobranca == "RCUR" && UltimaCobranca.EstadoTipoCobranca == "RCUR")
                {
                    var daysdiff = (Rem.DataCobranca - UltimaCobranca.DataCobranca).Days;
                    if (daysdiff < 0)
                    {
                        StrErroAux = "O Mandato Nº" + Li.Mandato + ", tem uma cobrança anterior em " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy")+"\r\n";
                        StrErroAux +="A data de cobrança deve ser superior ou igual a "+ UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy");
                        ListaErrosStr.Add(StrErroAux);
                        ListaErrosNifs.Add(Li.NIF);
                        continue;
                    }

                }
                if(Li.EstadoCobranca == "FRST" && UltimaCobranca.EstadoTipoCobranca == "RCUR")
                {
                    var daysdiff = (Rem.DataCobranca - UltimaCobranca.DataCobranca).Days;
                    if (daysdiff < 0)
                    {
                        StrErroAux = "O Mandato Nº" + Li.Mandato + ", tem uma cobrança anterior em " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                        StrErroAux += "A data de cobrança deve ser superior ou igual a " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy");
                        ListaErrosStr.Add(StrErroAux);
                        ListaErrosNifs.Add(Li.NIF);
                        continue;
                    }

                }
                // This counts every remittance line for the mandate, whatever its state, and
                // reports when there is more than one. The date in the message is the last
                // collection's date, not the remittance date.
                if (Li.EstadoCobranca == "FRST")
                {
                    var LinhaRemFirsts = Rem.LinhasRem.FindAll(x => x.Mandato == Li.Mandato);
                    if (LinhaRemFirsts.Count > 1)
                    {
                        StrErroAux = "O Mandato Nº" + Li.Mandato + ", tem mais que uma cobrança INICIAL para " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                        StrErroAux += "Só pode enviar uma cobrança INICIAL nesta data para o Mandato Nº " + Li.Mandato;
                        ListaErrosStr.Add(StrErroAux);
                        ListaErrosNifs.Add(Li.NIF);
                    }
                }
            }



            // The messages are returned to the caller, while the matching NIFs reach it through
            // the ref parameter.
            return ListaErrosStr;
        }


    }
}
