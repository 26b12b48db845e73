/*
 * Holds one billing document with its client, lines and totals, and turns it into the SIGE object
 * that the code's own comments describe as sent to SIGE. Constructors build a document empty, from
 * a DocumentosHistorico record, from a client plus lines, or as a copy; Clone copies more fields
 * than the copy constructor. SetDadosGravacao and SetTotaisGravacao each fill a group of fields in
 * one call. AtribuiDadosDocumentoParaVerificacao stamps a new DocGuid on the document and its
 * lines, and ToSIGE passes that value on as GuidRecuperacao, so it should run first when the GUID
 * matters. ToSIGERecibo reuses ToSIGE and swaps the product lines for account and payment lines
 * built from a list of documents.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Plain mutable data holder: every property is a direct get/set over its field with no checks,
    /// so null strings and zero numbers are accepted as they come.
    /// </summary>
    public class Documento
    {
        /// <summary>
        /// Document type code; ToSIGE matches it against CodTipoDoc in the access settings to
        /// choose between invoice-receipt and credit note, and ToSIGERecibo uses it in its fallback
        /// description.
        /// </summary>
        string tipoDocumento;
        public string TipoDocumento
        {
            get { return tipoDocumento; }
            set { tipoDocumento = value; }
        }

        string exercicio;
        public string Exercicio
        {
            get { return exercicio; }
            set { exercicio = value; }
        }

        string serie;
        public string Serie
        {
            get { return serie; }
            set { serie = value; }
        }

        /// <summary>
        /// Passed unchanged to the SIGE object and used in ToSIGERecibo's fallback description.
        /// </summary>
        int numero;
        public int Numero
        {
            get { return numero; }
            set { numero = value; }
        }

        string tipoEntidade;
        public string TipoEntidade
        {
            get { return tipoEntidade; }
            set { tipoEntidade = value; }
        }

        /// <summary>
        /// Only the parameterless and history constructors create a client; the line-based
        /// constructor stores whatever it is given. Clone and the copy constructor call
        /// Cliente.Clone(), so both need a non-null Cliente.
        /// </summary>
        DadosCliente cliente;
        public DadosCliente Cliente
        {
            get { return cliente; }
            set { cliente = value; }
        }

        /// <summary>
        /// Constructors leave this as a list, never null, except the copy constructor given null;
        /// ToSIGE, Clone and AtribuiDadosDocumentoParaVerificacao loop over it without a null
        /// check.
        /// </summary>
        List<LinhasDocumento> linhasDoc;
        public List<LinhasDocumento> LinhasDoc
        {
            get { return linhasDoc; }
            set { linhasDoc = value; }
        }

        string paisFaturacao;
        public string PaisFaturacao
        {
            get { return paisFaturacao; }
            set { paisFaturacao = value; }
        }

        string numDocOriginal;
        public string NumDocOriginal
        {
            get { return numDocOriginal; }
            set { numDocOriginal = value; }
        }

        string condicoesPag;
        public string CondicoesPag
        {
            get { return condicoesPag; }
            set { condicoesPag = value; }
        }

        DateTime dataDoc;
        public DateTime DataDoc
        {
            get { return dataDoc; }
            set { dataDoc = value; }
        }

        /// <summary>
        /// Kept as a string; ToSIGE and ToSIGERecibo convert it with Utils.TryLong for the numeric
        /// ids the SIGE object holds.
        /// </summary>
        string iddoc;
        public string IDdoc
        {
            get { return iddoc; }
            set { iddoc = value; }
        }

        string descricaoDoc;
        public string DescricaoDoc
        {
            get { return descricaoDoc; }
            set { descricaoDoc = value; }
        }

        DateTime dataGravacao;
        public DateTime DataGravacao
        {
            get { return dataGravacao; }
            set { dataGravacao = value; }
        }

        string assinatura;
        public string Assinatura
        {
            get { return assinatura; }
            set { assinatura = value; }
        }

        //REFERENTE AO RESUMO DE TOTAIS - COMO É UM DOCUMENTO ÚNICO O RESUMO TEM O TOTAL DOCUMENTO SEM IVA
        double totalDocumento;
        /// <summary>
        /// ToSIGE sends it as SIGE Total; in ToSIGERecibo each listed document's value becomes its
        /// account line amount and adds into the receipt sum.
        /// </summary>
        public double TotalDocumento
        {
            get { return totalDocumento; }
            set { totalDocumento = value; }
        }

        double totalIva;
        public double TotalIva
        {
            get { return totalIva; }
            set { totalIva = value; }
        }

        double valorPendente;
        public double ValorPendente
        {
            get { return valorPendente; }
            set { valorPendente = value; }
        }

        /// <summary>
        /// SIGE takes a nullable due date, but this is a DateTime, so an unset value is sent as
        /// DateTime.MinValue rather than null.
        /// </summary>
        DateTime dataVencimento;
        public DateTime DataVencimento
        {
            get { return dataVencimento; }
            set { dataVencimento = value; }
        }

        int refIdAgenda;
        public int RefIdAgenda
        {
            get { return refIdAgenda; }
            set { refIdAgenda = value; }
        }

        string nifResponsavel;
        public string NifResponsavel
        {
            get { return nifResponsavel; }
            set { nifResponsavel = value; }
        }

        string obs;
        public string Obs
        {
            get { return obs; }
            set { obs = value; }
        }

        /// <summary>
        /// Set to a fresh GUID string by AtribuiDadosDocumentoParaVerificacao and sent as
        /// GuidRecuperacao by ToSIGE; the line-based constructor starts it as an empty string, the
        /// other constructors leave it null.
        /// </summary>
        string docGuid;
        public string DocGuid
        {
            get { return docGuid; }
            set { docGuid = value; }
        }

        string anoEconomico;
        public string AnoEconomico
        {
            get { return anoEconomico; }
            set { anoEconomico = value; }
        }

        /// <summary>
        /// All constructors but the copy constructor create a new DocumentoLiquidacao; Clone
        /// assigns this property directly instead of cloning it.
        /// </summary>
        DocumentoLiquidacao docLiquidacao;
        public DocumentoLiquidacao DocLiquidacao
        {
            get { return docLiquidacao; }
            set { docLiquidacao = value; }
        }

        string modoPag;
        public string ModoPag
        {
            get { return modoPag; }
            set { modoPag = value; }
        }

        int idCobrancaBancaria;
        public int IdCobrancaBancaria
        {
            get { return idCobrancaBancaria; }
            set { idCobrancaBancaria = value; }
        }

        int refIdResponsavel;
        public int RefIdResponsavel
        {
            get { return refIdResponsavel; }
            set { refIdResponsavel = value; }
        }

        string cdu_EntFinanceira;
        public string CDU_ENTFINANCEIRA
        {
            get { return cdu_EntFinanceira; }
            set { cdu_EntFinanceira = value; }
        }

        bool emitirNC;
        public bool EmitirNC
        {
            get { return emitirNC; }
            set { emitirNC = value; }
        }

        double percDescNC;
        public double PercDescNC
        {
            get { return percDescNC; }
            set { percDescNC = value; }
        }

        /// <summary>
        /// Sent to SIGE as CAE; the history and line-based constructors set it to an empty string,
        /// and both Clone and the copy constructor copy it.
        /// </summary>
        string cae;
        public string CAE
        {
            get { return cae; }
            set { cae = value; }
        }

        bool anulado;
        public bool Anulado
        {
            get { return anulado; }
            set { anulado = value; }
        }

        string cdu_Ano;
        public string CDU_ANO
        {
            get { return cdu_Ano; }
            set { cdu_Ano = value; }
        }

        string cdu_Turma;
        public string CDU_TURMA
        {
            get { return cdu_Turma; }
            set { cdu_Turma = value; }
        }

        string contaBanc;
        public string ContaBanc
        {
            get { return contaBanc; }
            set { contaBanc = value; }
        }

        string tipoDocExterno;
        public string TipoDocExterno
        {
            get
            {
                return tipoDocExterno;
            }
            set
            {
                tipoDocExterno = value;
            }
        }

        DateTime dataAtualizacao;
        public DateTime DataAtualizacao
        {
            get
            {
                return dataAtualizacao;
            }
            set
            {
                dataAtualizacao = value;
            }
        }

        string numeroOrdem;
        public string NumeroOrdem
        {
            get { return numeroOrdem; }
            set { numeroOrdem = value; }
        }

        double valorExcesso;
        public double ValorExcesso
        {
            get { return valorExcesso; }
            set { valorExcesso = value; }
        }

        string linhaObs;
        public string LinhaObs
        {
            get { return linhaObs; }
            set { linhaObs = value; }
        }

        string motivoEs;
        public string MotivoEs
        {
            get { return motivoEs; }
            set { motivoEs = value; }
        }

        string descMotivoEs;
        public string DescMotivoEs
        {
            get { return descMotivoEs; }
            set { descMotivoEs = value; }
        }

        /// <summary>
        /// A nullable decimal, unlike the double totals, so an unset value stays distinct from
        /// zero; Clone copies it and the constructors leave it null.
        /// </summary>
        decimal? valorPagar;
        public decimal? ValorPagar
        {
            get { return valorPagar; }
            set { valorPagar = value; }
        }

        bool notaPagamento;
        public bool NotaPagamento
        {
            get { return notaPagamento; }
            set { notaPagamento = value; }
        }

        string idNotaPagto;
        public string IdNotaPagto
        {
            get { return idNotaPagto; }
            set { idNotaPagto = value; }
        }

        string descricaoNotaPagto;
        public string DescricaoNotaPagto
        {
            get { return descricaoNotaPagto; }
            set { descricaoNotaPagto = value; }
        }
        /// <summary>
        /// TipoDocumento
        /// </summary>
        string refTipoDocOrig;
        public string RefTipoDocOrig
        {
            get { return refTipoDocOrig; }
            set { refTipoDocOrig = value; }
        }

        /// <summary>
        /// Série do Docuemento indicado como documento origem
        /// </summary>
        string refSerieDocOrig;
        public string RefSerieDocOrig
        {
            get { return refSerieDocOrig; }
            set { refSerieDocOrig = value; }
        }

        string refDocOrig;
        public string RefDocOrig
        {
            get { return refDocOrig; }
            set { refDocOrig = value; }
        }

        public bool HoraDefinida { get; set; }

        /// <summary>
        /// Starts with a new client, an empty line list and a new DocumentoLiquidacao; strings stay
        /// null and numbers zero. Clone builds on this constructor and then overwrites these.
        /// </summary>
        public Documento()
        {
            Cliente = new DadosCliente();
            LinhasDoc = new List<LinhasDocumento>();
            DocLiquidacao = new DocumentoLiquidacao();
        }

        /// <summary>
        /// Maps a DocumentosHistorico record into a document with no lines: the client gets only
        /// name and NIF, DescricaoDoc comes from GetNomeDoc, and fields not read here, such as
        /// Exercicio, DocGuid and Obs, stay null.
        /// </summary>
        public Documento(Faturacao.ExternalServices.Domain.DocumentosHistorico d)
        {
            this.TipoDocumento = d.TipoDoc;
            this.Serie = d.Serie;
            this.Cliente = new DadosCliente { Nome = d.NomeEnt, Nif = d.NIF };
            this.CondicoesPag = d.CondPag;
            this.Numero = d.NumDoc;
            this.IDdoc = d.Iddoc;
            this.DescricaoDoc = d.GetNomeDoc();
            this.DataDoc = d.DataDoc;
            this.TotalDocumento = d.ValorTotal;
            this.TotalIva = d.TotalIva;
            this.ValorPendente = d.ValorPendente;
            this.DocLiquidacao = new DocumentoLiquidacao();
            this.ModoPag = d.ModoPag;
            // The field is still null at this point in this constructor, so the check always
            // creates the empty list.
            if (this.LinhasDoc == null) this.LinhasDoc = new List<LinhasDocumento>();
            this.CAE = "";
            this.Anulado = d.Anulado;
            this.DataVencimento = d.DataVenc;
        }

        /// <summary>
        /// Sets every string field it touches to empty rather than null, while dates and numbers
        /// keep their defaults. The given list is stored by reference, so the caller's list and
        /// this document's lines are the same object.
        /// </summary>
        public Documento(
           DadosCliente Cliente,
           List<LinhasDocumento> LinhasDoc)
        {
            this.TipoDocumento = "";
            this.Exercicio = "";
            this.Serie = "";
            this.TipoEntidade = "";
            this.Cliente = Cliente;
            this.LinhasDoc = LinhasDoc;
            this.PaisFaturacao = "";
            this.CondicoesPag = "";
            this.NumDocOriginal = "";
            this.IDdoc = "";
            this.DescricaoDoc = "";
            this.Assinatura = "";
            this.Obs = "";
            this.NifResponsavel = "";
            this.DocGuid = "";
            this.AnoEconomico = "";
            this.DocLiquidacao = new DocumentoLiquidacao();
            this.ModoPag = "";
            // Replaces a null LinhasDoc argument with an empty list, so later loops over the lines
            // need no null check.
            if (this.LinhasDoc == null) this.LinhasDoc = new List<LinhasDocumento>();
            this.CAE = "";
        }

        /// <summary>
        /// Sets numbering, description, both dates and signature together; the parameters share the
        /// properties' names, so the this prefix is what makes each assignment reach the property.
        /// </summary>
        public void SetDadosGravacao(
                                     string IDDoc,
                                     int Numero,
                                     string DescricaoDoc,
                                     DateTime DataDoc,
                                     DateTime DataGravacao,
                                     string Assinatura)
        {
            this.IDdoc = IDDoc;
            this.DescricaoDoc = DescricaoDoc;
            this.DataGravacao = DataGravacao;
            this.Assinatura = Assinatura;
            this.Numero = Numero;
            this.DataDoc = DataDoc;
        }

        /// <summary>
        /// Overwrites both totals only; ValorPendente is not touched and must be set separately if
        /// it should follow.
        /// </summary>
        public void SetTotaisGravacao(
            double TotalDocumento,
            double TotalIva)
        {
            this.TotalDocumento = TotalDocumento;
            this.TotalIva = TotalIva;
        }

        /// <summary>
        /// Construtor da Class documento - Clone de um Documento
        /// </summary>
        /// <param name="Doc">Documento a devolver os dados</param>
        public Documento(Documento Doc)
        {
            // A null source returns at once, leaving every field at its default, including a null
            // Cliente, LinhasDoc and DocLiquidacao.
            if (Doc == null)
                return;

            // Copies only the header fields listed here plus client and lines; totals, DocGuid,
            // DocLiquidacao and the remaining fields keep their defaults, whereas Clone copies
            // them.
            this.TipoDocumento = Doc.TipoDocumento;
            this.Exercicio = Doc.Exercicio;
            this.Serie = Doc.Serie;
            this.Numero = Doc.Numero;
            this.TipoEntidade = Doc.TipoEntidade;
            this.DataDoc = Doc.DataDoc;
            this.IDdoc = Doc.IDdoc;
            this.DescricaoDoc = Doc.DescricaoDoc;
            this.DataGravacao = Doc.DataGravacao;
            this.Assinatura = Doc.Assinatura;
            this.PaisFaturacao = Doc.PaisFaturacao;
            this.NumDocOriginal = Doc.NumDocOriginal;
            this.CondicoesPag = Doc.CondicoesPag;
            this.DataVencimento = Doc.DataVencimento;
            this.Obs = Doc.Obs;
            this.NifResponsavel = Doc.NifResponsavel;
            this.Anulado = Doc.Anulado;
            this.CAE = Doc.CAE;

            // Client and each line go through their own Clone methods instead of sharing the
            // source's references; a null source Cliente throws a NullReferenceException here.
            this.Cliente = Doc.Cliente.Clone();
            this.LinhasDoc = new List<LinhasDocumento>();
            // A source without lines still yields an empty, non-null list, because the list is
            // created before this check.
            if (Doc.LinhasDoc == null) return;
            foreach (LinhasDocumento a in Doc.LinhasDoc)
            {
                this.LinhasDoc.Add(a.Clone());
            }
        }

        /// <summary>
        /// Each call makes a new GUID, so two calls give different values; every line gets the same
        /// value as the document, which ties them together. Needs a non-null LinhasDoc and a
        /// non-null RefLinhaAgenda on each line.
        /// </summary>
        public void AtribuiDadosDocumentoParaVerificacao()
        {
            //Creates docGUID and assigns it to linhadoc.RefLinhaAgenda.LinhaGuid
            this.DocGuid = Guid.NewGuid().ToString();
            foreach (LinhasDocumento a in this.LinhasDoc)
            {
                a.RefLinhaAgenda.LinhaGuid = this.DocGuid;
            }
        }

        /// <summary>
        /// Returns a clone of a Documento
        /// </summary>
        /// <returns>Return a Documento with the same content of this one.</returns>
        public Documento Clone()
        {
            // Starts from the parameterless constructor, whose new client and list are replaced
            // below.
            Documento Doc = new Documento();

            Doc.TipoDocumento = this.TipoDocumento;
            Doc.Exercicio = this.Exercicio;
            Doc.Serie = this.Serie;
            Doc.Numero = this.Numero;
            Doc.TipoEntidade = this.TipoEntidade;
            Doc.DataDoc = this.DataDoc;
            Doc.IDdoc = this.IDdoc;
            Doc.DescricaoDoc = this.DescricaoDoc;
            Doc.DataGravacao = this.DataGravacao;
            Doc.Assinatura = this.Assinatura;
            Doc.PaisFaturacao = this.PaisFaturacao;
            Doc.NumDocOriginal = this.NumDocOriginal;
            Doc.CondicoesPag = this.CondicoesPag;
            Doc.DataVencimento = this.DataVencimento;
            Doc.Obs = this.Obs;
            Doc.NifResponsavel = this.NifResponsavel;
            Doc.Anulado = this.Anulado;

            // Needs a non-null Cliente; the empty list created after it is filled at the end of
            // the method with a clone of each line.
            Doc.Cliente = this.Cliente.Clone();
            Doc.LinhasDoc = new List<LinhasDocumento>();
            Doc.RefIdAgenda = this.RefIdAgenda;
            Doc.CDU_ENTFINANCEIRA = this.CDU_ENTFINANCEIRA;
            Doc.CDU_ANO = this.CDU_ANO;
            Doc.CDU_TURMA = this.CDU_TURMA;
            Doc.EmitirNC = this.EmitirNC;
            Doc.PercDescNC = this.PercDescNC;
            Doc.TotalDocumento = this.TotalDocumento;
            Doc.TotalIva = this.TotalIva;
            Doc.ValorPendente = this.ValorPendente;
            Doc.DocGuid = this.DocGuid;
            Doc.AnoEconomico = this.AnoEconomico;
            // Assigned directly, not passed through a Clone call as Cliente and the lines are.
            Doc.DocLiquidacao = this.DocLiquidacao;
            Doc.ModoPag = this.ModoPag;
            Doc.IdCobrancaBancaria = this.IdCobrancaBancaria;
            Doc.RefIdResponsavel = this.RefIdResponsavel;
            Doc.ContaBanc = this.ContaBanc;
            Doc.TipoDocExterno = this.TipoDocExterno;
            Doc.DataAtualizacao = this.DataAtualizacao;
            Doc.NumeroOrdem = this.NumeroOrdem;
            Doc.ValorExcesso = this.ValorExcesso;
            Doc.LinhaObs = this.LinhaObs;
            Doc.MotivoEs = this.MotivoEs;
            Doc.DescMotivoEs = this.DescMotivoEs;
            Doc.ValorPagar = this.ValorPagar;
            Doc.NotaPagamento = this.NotaPagamento;
            Doc.IdNotaPagto = this.IdNotaPagto;
            Doc.DescricaoNotaPagto = this.DescricaoNotaPagto;
            Doc.RefTipoDocOrig = this.RefTipoDocOrig;
            Doc.RefSerieDocOrig = this.RefSerieDocOrig;
            Doc.RefDocOrig = this.RefDocOrig;
            Doc.HoraDefinida = this.HoraDefinida;
            Doc.CAE = this.CAE;

            // Needs a non-null LinhasDoc; line order is kept.
            foreach (LinhasDocumento Linha in this.LinhasDoc) Doc.LinhasDoc.Add(Linha.Clone());

            return Doc;
        }

        /// <summary>
        /// Builds the SIGE object: looks up the type settings to flag invoice-receipt or credit
        /// note, turns each line into a SIGE.Linhas with a percentage VAT rate and a discount rate,
        /// then wraps them with the document's header values. dadosAcesso.TipoDocs must not be
        /// null.
        /// </summary>
        public SIGE ToSIGE(long clienteID, long serieID, AcessoServico dadosAcesso)
        {
            //Create the Obj to send to SIGE
            bool isFatRec = false, isNotaCredito = false;
            //Verify if is Invoice or Credit Note
            Faturacao.ConfigTipoDoc tipoDoc = dadosAcesso.TipoDocs
                .Find(x => x.CodTipoDoc == this.TipoDocumento);
            // An unknown type code leaves both flags false, so the lines keep their discounts and
            // IsFaturaRecibo is false. FaturaRecibo is tested first, so at most one flag is true.
            if (tipoDoc != null)
            {
                if (tipoDoc.TipoIdent == Faturacao.ExternalServices.TipoDoc.FaturaRecibo)
                    isFatRec = true;
                else if (tipoDoc.TipoIdent == Faturacao.ExternalServices.TipoDoc.NotaCredito)
                    isNotaCredito = true;
            }

            //Build Linhas
            List<SIGE.Linhas> linhas = new List<SIGE.Linhas>();
            // Both are reused across lines; each iteration assigns them before use.
            double taxaIVA;
            double priceUnitCalc;

            //Loop em todas as linhas do documento
            foreach (Faturacao.ExternalServices.Domain.LinhasDocumento linhaDoc in this.LinhasDoc)
            {
                // Example with TaxaIva 0 and Iva 0.23: the fallback gives 0.23, which lies between
                // 0 and 1, so 0.23 * 100 goes to Utils.Arredonda with 0 as the second argument. A
                // rate already given as 23 skips both steps, and a negative Iva is never used as
                // the fallback.
                taxaIVA = linhaDoc.TaxaIva;
                //Verify if TaxaIva is set. If not assign the Iva Value to the TaxaIva
                if (taxaIVA == 0 && linhaDoc.Iva > 0)
                    taxaIVA = linhaDoc.Iva;
                //Verify Taxa
                if (taxaIVA > 0 && taxaIVA < 1)
                    taxaIVA = Faturacao.Helpers.Utils.Arredonda(taxaIVA * 100, 0);

                // Variable-quantity lines send PrecoUnitario and the discount as a percentage;
                // other lines choose between Valor and PrSD below.
                if (linhaDoc.QuantVariavel)
                {
                    //Se for quant variavel, envia o desconto em percentagem.
                    if (isNotaCredito)
                        //Não aceita desconto. No Desconto negativo do sige, não poderiamos pedir 100% de desconto. Para a Nota de Crédito não é necessário.
                        linhaDoc.Desconto = 0;

                    linhas.Add(new SIGE.Linhas(linhaDoc.Referencia, linhaDoc.Descricao, linhaDoc.PrecoUnitario, linhaDoc.Quantidade, taxaIVA, linhaDoc.Desconto, true));
                }
                else
                {
                    // Valor is the price sent when no discount remains; with Desconto above 0
                    // after the credit-note reset, PrSD replaces it and the discount rate travels
                    // in the same line, e.g. Desconto 10 sends PrSD with 10.
                    priceUnitCalc = linhaDoc.Valor;
                    // As in the other branch, zeroing Desconto writes to this document's own line,
                    // so later reads or a second call see 0.
                    if (isNotaCredito)
                        //Não aceita desconto. No Desconto negativo do sige, não poderiamos pedir 100% de desconto. Para a Nota de Crédito não é necessário.
                        linhaDoc.Desconto = 0;

                    //Has discount on item. Sends the price without discount.
                    if (linhaDoc.Desconto > 0)
                        priceUnitCalc = linhaDoc.PrSD;

                    // Quantidade passes through unchanged, and the final argument is true in both
                    // branches.
                    linhas.Add(new SIGE.Linhas(linhaDoc.Referencia, linhaDoc.Descricao, priceUnitCalc, linhaDoc.Quantidade, taxaIVA, linhaDoc.Desconto, true));

                }
            }

            //Create object to send to SIGE
            SIGE sigeObj = new SIGE(null, clienteID, serieID, Utils.TryLong(this.IDdoc), this.Numero, this.DataDoc, this.DataVencimento, this.TotalDocumento, this.Obs, linhas, this.DocGuid, isFatRec, this.CAE);
            // The header takes IDdoc through Utils.TryLong, DocGuid as GuidRecuperacao and
            // TotalDocumento as Total; refArmazem is passed as null, and LinhasCC,
            // LinhasTesouraria and LinhaValor stay null.
            return sigeObj;
        }

        /// <summary>
        /// Building Rcpts FinanceDocs: Generic And Faturato
        /// </summary>
        public SIGE ToSIGERecibo(long clienteID, long serieID, long idModoPag, List<Documento> lstDocs, AcessoServico dadosAcesso, long idBanco, string numCheque, bool pagamentoCliente)
        {
            // Runs ToSIGE for the header and flags, which also zeroes this document's line
            // discounts on a credit note; its product lines are then cleared, so the receipt
            // carries only account and treasury lines.
            SIGE FinDocRecibo = this.ToSIGE(clienteID, serieID, dadosAcesso);

            FinDocRecibo.ProdutoList.Clear();

            // Each listed document becomes an account line with its numeric id, unrounded total
            // and description; lstDocs must not be null, and an empty list gives no account lines
            // and no treasury line.
            FinDocRecibo.LinhasCC = new List<Faturacao.ExternalServices.Domain.SIGE.LinhaCC>();
            double totalReceber = 0;
            foreach (Documento documento in lstDocs)
            {
                // Fills a missing description on the listed document itself, e.g. TipoDocumento
                // FT, Serie A and Numero 12 give FT A/12.
                if (string.IsNullOrEmpty(documento.DescricaoDoc))
                    documento.DescricaoDoc = string.Format("{0} {1}/{2}", documento.TipoDocumento, documento.Serie, documento.Numero);
                FinDocRecibo.LinhasCC.Add(new Faturacao.ExternalServices.Domain.SIGE.LinhaCC(Faturacao.Helpers.Utils.TryLong(documento.IDdoc), (decimal)documento.TotalDocumento, documento.DescricaoDoc));
                totalReceber += documento.TotalDocumento;
            }
            // Rounds the sum once to cents with midpoints away from zero, e.g. 10.125 + 5 = 15.125
            // becomes 15.13; the account lines keep their unrounded values.
            totalReceber = Math.Round(totalReceber, 2, MidpointRounding.AwayFromZero);

            // Only a positive total adds a treasury line; zero or negative leaves LinhasTesouraria
            // as ToSIGE left it, null.
            if (totalReceber > 0)
            {
                // The sign flips only after the positive check, so a client payment of 15.13 still
                // gets its line, with -15.13.
                if (pagamentoCliente)
                    totalReceber = -totalReceber;

                FinDocRecibo.LinhasTesouraria = new List<Faturacao.ExternalServices.Domain.SIGE.LinhaTesouraria>();
                // One treasury line carries the payment mode, bank, cheque number and rounded
                // total; the second argument is always 0.
                FinDocRecibo.LinhasTesouraria.Add(new Faturacao.ExternalServices.Domain.SIGE.LinhaTesouraria(idModoPag, 0, idBanco, (decimal)totalReceber, numCheque));
            }

            return FinDocRecibo;
        }

        /// <summary>
        /// Object built by ToSIGE and ToSIGERecibo; its properties are plain get/set holders, with
        /// nullable ids and due date so an absent value can be represented.
        /// </summary>
        public class SIGE
        {
            long? armazemRef;
            public long? refArmazem
            {
                get { return armazemRef; }
                set { armazemRef = value; }
            }

            long? clienteID;
            public long? ClienteId
            {
                get { return clienteID; }
                set { clienteID = value; }
            }

            long serieRef;
            public long refSerie
            {
                get { return serieRef; }
                set { serieRef = value; }
            }

            List<SIGE.Linhas> prodList;
            public List<SIGE.Linhas> ProdutoList
            {
                get { return prodList; }
                set { prodList = value; }
            }

            long docId;
            public long DocumentoID
            {
                get { return docId; }
                set { docId = value; }
            }

            int numero;
            public int Numero
            {
                get { return numero; }
                set { numero = value; }
            }

            DateTime? dataVencimento;
            public DateTime? DataVencimento
            {
                get { return dataVencimento; }
                set { dataVencimento = value; }
            }

            DateTime dataDoc;
            public DateTime DataDoc
            {
                get { return dataDoc; }
                set { dataDoc = value; }
            }

            DateTime dataCriacao;
            public DateTime DataCriacao
            {
                get { return dataCriacao; }
                set { dataCriacao = value; }
            }

            double total;
            public double Total
            {
                get { return total; }
                set { total = value; }
            }

            string obs;
            public string Obs
            {
                get { return obs; }
                set { obs = value; }
            }

            /// <summary>
            /// The fully qualified name resolves to a SIGE in the Domain namespace, not to this
            /// nested class, so LinhaCC and LinhaTesouraria are not members of it.
            /// </summary>
            List<Faturacao.ExternalServices.Domain.SIGE.LinhaCC> linhasCC;
            public List<Faturacao.ExternalServices.Domain.SIGE.LinhaCC> LinhasCC
            {
                get { return linhasCC; }
                set { linhasCC = value; }
            }

            List<Faturacao.ExternalServices.Domain.SIGE.LinhaTesouraria> linhasTesouraria;
            public List<Faturacao.ExternalServices.Domain.SIGE.LinhaTesouraria> LinhasTesouraria
            {
                get { return linhasTesouraria; }
                set { linhasTesouraria = value; }
            }

            /// <summary>
            /// Carries the document's DocGuid, so it is empty or null unless
            /// AtribuiDadosDocumentoParaVerificacao or a caller set one.
            /// </summary>
            string guidRecuperacao;
            public string GuidRecuperacao
            {
                get { return guidRecuperacao; }
                set { guidRecuperacao = value; }
            }

            long? documentoRef;
            public long? refDocumento
            {
                get { return documentoRef; }
                set { documentoRef = value; }
            }

            LinhaValorDesc linhaValor;
            public LinhaValorDesc LinhaValor
            {
                get { return linhaValor; }
                set { linhaValor = value; }
            }

            /// <summary>
            /// Set from ToSIGE's lookup; true only when the type settings mark the document type as
            /// FaturaRecibo.
            /// </summary>
            bool isFaturaRecibo;
            public bool IsFaturaRecibo
            {
                get { return isFaturaRecibo; }
                set { isFaturaRecibo = value; }
            }

            string cae;
            public string CAE
            {
                get { return cae; }
                set { cae = value; }
            }

            /// <summary>
            /// Sets header values and product lines; the list is stored by reference, and LinhasCC,
            /// LinhasTesouraria, refDocumento, LinhaValor and DataCriacao keep their defaults for
            /// callers to set.
            /// </summary>
            public SIGE(long? refArmazem, long? clienteID, long refSerie, long docId, int numero, DateTime datadoc, DateTime? dataVenc, double total, string obs, List<SIGE.Linhas> linhas, string guidRecuperacao, bool isFaturaRecibo, string cae)
            {
                this.refArmazem = refArmazem;
                this.ClienteId = clienteID;
                this.refSerie = refSerie;
                this.ProdutoList = linhas;
                this.DocumentoID = docId;
                this.Numero = numero;
                this.DataDoc = datadoc;
                this.DataVencimento = dataVenc;
                this.Total = total;
                this.Obs = obs;
                this.GuidRecuperacao = guidRecuperacao;
                this.IsFaturaRecibo = isFaturaRecibo;
                this.CAE = cae;
            }

            /// <summary>
            /// Leaves every list and nullable id null and the numbers at zero.
            /// </summary>
            public SIGE() { }


            /// <summary>
            /// One product line: code, description, price, quantity, VAT rate as a whole percentage
            /// after ToSIGE's normalization, discount rate and the IvaIncluido flag.
            /// </summary>
            public class Linhas
            {
                string codigo;
                public string Codigo
                {
                    get { return codigo; }
                    set { codigo = value; }
                }

                string descricao;
                public string Descricao
                {
                    get { return descricao; }
                    set { descricao = value; }
                }

                double price;
                public double Price
                {
                    get { return price; }
                    set { price = value; }
                }

                double quantity;
                public double Quantity
                {
                    get { return quantity; }
                    set { quantity = value; }
                }

                double taxaIva;
                public double TaxaIva
                {
                    get { return taxaIva; }
                    set { taxaIva = value; }
                }

                double taxaDesconto;
                public double TaxaDesconto
                {
                    get { return taxaDesconto; }
                    set { taxaDesconto = value; }
                }

                bool ivaIncluido;
                public bool IvaIncluido
                {
                    get { return ivaIncluido; }
                    set { ivaIncluido = value; }
                }

                /// <summary>
                /// Copies each argument to its property with no checks.
                /// </summary>
                public Linhas(string codigo, string descricao, double price, double quantity, double taxaIva, double taxaDesconto, bool ivaIncluido)
                {
                    this.Codigo = codigo;
                    this.Descricao = descricao;
                    this.Price = price;
                    this.Quantity = quantity;
                    this.TaxaIva = taxaIva;
                    this.TaxaDesconto = taxaDesconto;
                    this.IvaIncluido = ivaIncluido;
                }
                public Linhas() { }
            }

            /// <summary>
            /// A description and amount pair held in SIGE's LinhaValor; the SIGE constructors leave
            /// that property null.
            /// </summary>
            public class LinhaValorDesc
            {
                string descricao;
                public string Descricao
                {
                    get { return descricao; }
                    set { descricao = value; }
                }

                double valor;
                public double Valor
                {
                    get { return valor; }
                    set { valor = value; }
                }

                public LinhaValorDesc(string descricao, double valor)
                {
                    this.Descricao = descricao;
                    this.Valor = valor;
                }
                public LinhaValorDesc() { }
            }

        }

    }
}
