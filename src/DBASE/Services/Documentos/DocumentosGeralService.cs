/*
 * Builds a customer current account from three sources: sales documents, settlement (receipt)
 * documents and pending documents. Each source has its own overload of CriaLinhasContaCorrente,
 * which sorts document types into debit or credit from the access configuration and then calls
 * CriaLinhaContaCorrente for the amounts. GetContaCorrente and GetContaCorrenteAgenda zero the
 * receipts tied to cancelled sales, flag uncollectable documents and sort the result by
 * modification date. The rest of the class handles the uncollectable-document records and the
 * per-series configuration (SerieConfig), which is stored through the BaseService Save/Get
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SisoDb;
using Faturacao.DBASE.Models;
using Faturacao.Helpers;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.DBASE.Models.Documentos;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosGeralService : BaseService
    {

        /// <summary>
        /// Returns every current-account line. Sales are built first, then settlements, then
        /// pending documents. Settlement values are adjusted after the sales are loaded, because
        /// that adjustment needs the list of cancelled sales.
        /// </summary>
        public List<ContaCorrente> GetContaCorrente(AcessoServico DadosAcesso)
        {
            // Vendas
            List<ContaCorrente> retorno = new List<ContaCorrente>();

            DocumentosVendaService dvs = new DocumentosVendaService();
            List<DocumentoDeVenda> lstDocsVendas = dvs.GetDocumentos();
            retorno.AddRange(CriaLinhasContaCorrente(lstDocsVendas, DadosAcesso));
       

            // Liquidacao
            DocumentosLiquidacaoService dls = new DocumentosLiquidacaoService();
            List<DocumentoDeLiquidacao> lstDocsLiquidacao = dls.GetDocumentos();

            // The adjustment only runs when both lists have entries. Otherwise the settlements are
            // used exactly as loaded.
            if (lstDocsLiquidacao.Count > 0 && lstDocsVendas.Count > 0)
            {
                List<DocumentoDeVenda> lstVendasAnuladas = lstDocsVendas.FindAll(x => x.Anulado);
                // The ExternalIDdoc values of cancelled sales are deduplicated before they are
                // used to look up the settlements linked to those documents.
                List<string> Idvendas = lstVendasAnuladas.Select(x => x.ExternalIDdoc).Distinct().ToList();
                HashSet<string> IdsLiqEmDocsFechados = dls.GetIdsLiquidacoesDocumento(Idvendas);
                foreach (DocumentoDeLiquidacao drec in lstDocsLiquidacao)
                {
                    // Matching receipts are changed in place to Valor 0 before their lines are
                    // built. Their debit, credit and balance then come out as 0, and they no
                    // longer count against a sale that was cancelled.
                    if (IdsLiqEmDocsFechados.Contains(drec.ExternalIDRecibo))
                        drec.Valor = 0;
                }
            }
            retorno.AddRange(CriaLinhasContaCorrente(lstDocsLiquidacao, DadosAcesso));


            // Pendentes
            DocumentosPendentesCCService dps = new DocumentosPendentesCCService();
            List<DocumentoPendenteCC> lstDocPendentes = dps.GetDocumentos();
            retorno.AddRange(CriaLinhasContaCorrente(lstDocPendentes, DadosAcesso));

            // Uncollectable marking is done on the finished lines and matched by IdentDoc.IDdoc.
            // This covers lines from all three sources.
            if (retorno.Count > 0)
            {
                DocumentosGeralService dgs = new DocumentosGeralService();
                HashSet<string> LstDocsIncobraveis = dgs.GetIdsDocsIncobraveis();

                foreach (ContaCorrente linha in retorno)
                    if (LstDocsIncobraveis.Contains(linha.IdentDoc.IDdoc))
                        linha.Incobravel = true;
            }
            // OrderBy is a stable sort. Lines with the same DataModificacao keep their build
            // order: sales, then settlements, then pending.
            List<ContaCorrente> CC = retorno.OrderBy(x => x.DataModificacao).ToList();
                    
            return CC;
        }

        /// <summary>
        /// Does the same work as GetContaCorrente, but each of the three sources is loaded through
        /// its GetDocumentosAgenda(IdAgenda) method. Only documents of that agenda take part,
        /// including the cancelled sales used to zero receipts.
        /// </summary>
        public List<ContaCorrente> GetContaCorrenteAgenda(int IdAgenda, AcessoServico DadosAcesso)
        {

            // Vendas
            List<ContaCorrente> retorno = new List<ContaCorrente>();

            DocumentosVendaService dvs = new DocumentosVendaService();
            List<DocumentoDeVenda> lstDocsVendas = dvs.GetDocumentosAgenda(IdAgenda);
            retorno.AddRange(CriaLinhasContaCorrente(lstDocsVendas, DadosAcesso));


            // Liquidacao
            DocumentosLiquidacaoService dls = new DocumentosLiquidacaoService();
            List<DocumentoDeLiquidacao> lstDocsLiquidacao = dls.GetDocumentosAgenda(IdAgenda);


            // The cancelled sales are taken from this agenda only. A receipt in the agenda that is
            // linked to a cancelled sale loaded for another agenda is not zeroed here.
            if (lstDocsLiquidacao.Count > 0 && lstDocsVendas.Count > 0)
            {
                List<DocumentoDeVenda> lstVendasAnuladas = lstDocsVendas.FindAll(x => x.Anulado);

                List<string> Idvendas = lstVendasAnuladas.Select(x => x.ExternalIDdoc).Distinct().ToList();
                HashSet<string> IdsLiqEmDocsFechados = dls.GetIdsLiquidacoesDocumento(Idvendas);
                foreach (DocumentoDeLiquidacao drec in lstDocsLiquidacao)
                {
                    if (IdsLiqEmDocsFechados.Contains(drec.ExternalIDRecibo))
                        drec.Valor = 0;
                }
            }
            retorno.AddRange(CriaLinhasContaCorrente(lstDocsLiquidacao, DadosAcesso));


            // Pendentes
            DocumentosPendentesCCService dps = new DocumentosPendentesCCService();
            List<DocumentoPendenteCC> lstDocPendentes = dps.GetDocumentosAgenda(IdAgenda);
            retorno.AddRange(CriaLinhasContaCorrente(lstDocPendentes, DadosAcesso));


            if (retorno.Count > 0)
            {
                DocumentosGeralService dgs = new DocumentosGeralService();
                HashSet<string> LstDocsIncobraveis = dgs.GetIdsDocsIncobraveis();

                foreach (ContaCorrente linha in retorno)
                    if (LstDocsIncobraveis.Contains(linha.IdentDoc.IDdoc))
                        linha.Incobravel = true;
            }
            List<ContaCorrente> CC = retorno.OrderBy(x => x.DataModificacao).ToList();

            return CC;
        }

        /// <summary>
        /// Turns one amount into debit, credit and balance. The type is checked against the debit
        /// list first, so a type found in both lists counts as a debit. A type found in neither
        /// list gives a line with every value 0. Example: with Valor -50 and a credit type, credit
        /// becomes 50 after Math.Abs, debit stays 0 and the balance is -50.
        /// </summary>
        private static ContaCorrente CriaLinhaContaCorrente(IdentDocumento IdentDoc, List<string> TiposDocDebito, List<string> TiposDocCredito,
                                                                 DateTime? DataDocumento, string CodEntidade,
                                                                  string NIFEntidade, string NomeEntidade,
                                                                   double Valor, DateTime? ModifiedOnExternal,
                                                                    bool Anulado, bool ValorNegativo)
        {
            double valordebito = 0, valorcredito = 0, saldo = 0;

            if (TiposDocDebito.Contains(IdentDoc.TipoDoc))
                valordebito = Valor;
            else if (TiposDocCredito.Contains(IdentDoc.TipoDoc))
                valorcredito = Valor;

            // Every caller here passes false, so both columns are always made positive. The sign
            // of the balance then depends only on which list the type is in.
            if (!ValorNegativo)
            {
                valorcredito = Math.Abs(valorcredito);
                valordebito = Math.Abs(valordebito);
            }

            saldo = valordebito - valorcredito;

            // Debit, credit and balance each go through Utils.Arredonda with 2. The balance is
            // computed from the values before that step.
            return new ContaCorrente(IdentDoc, DataDocumento, Utils.Arredonda(valordebito, 2),
                                         Utils.Arredonda(valorcredito, 2), CodEntidade, NIFEntidade,
                                          NomeEntidade, Utils.Arredonda(saldo, 2),
                                            ModifiedOnExternal);


        }

        /// <summary>
        /// Builds lines for sales documents using the Vendas-module type configuration. A null
        /// dadosAcesso gives an empty list rather than an exception.
        /// </summary>
        public static List<ContaCorrente> CriaLinhasContaCorrente(List<DocumentoDeVenda> LstDocs,
                                                                       AcessoServico dadosAcesso)
        {

            if (dadosAcesso == null)
                return new List<ContaCorrente>();

            // TIPOS DE DOC DA CONTA CORRENTE PARA VENDAS

            // Buscar os Tipos de Doc da Conta Corrente
            List<ConfigTipoDoc> lstTipoDocsConfig = dadosAcesso.TipoDocs
                .FindAll(x => x.Modulo == ModuloFaturacao.Vendas);

            // Tipos de Documentos de Débito
            List<string> LstTiposDocDebito = lstTipoDocsConfig
                .FindAll(x => x.Natureza == "C").Select(y => y.CodTipoDoc).ToList();/// Dividas ao cliente

            // Tipos de Documentos de Crédito
            List<string> LstTiposDocCredito = lstTipoDocsConfig
                .FindAll(x => x.Natureza == "D").Select(y => y.CodTipoDoc).ToList(); /// Dividas do cliente


            // Lista onde constarão os documentos de venda validos para conta corrente

            List<ContaCorrente> retorno = new List<ContaCorrente>();

            foreach (DocumentoDeVenda d in LstDocs)
            {
                // IDdoc of the line is the sale's ExternalIDdoc. GetContaCorrente uses that key to
                // match the document against the uncollectable IDs.
                IdentDocumento IdentDoc = new IdentDocumento(d.ExternalIDdoc, d.TipoDoc, d.TipoDocExternal, d.Serie, d.Numero);

                double ValorDoc = d.ValorTotal;
                // A cancelled sale keeps its line in the account, but with an amount of 0.
                if (d.Anulado)
                    ValorDoc = 0;

                // The date used for ordering is ModifiedOnExternal if it is set, else
                // CreatedOnExternal, else the local CreatedOn.
                DateTime ModifiedDate = d.CreatedOn;
                if (d.ModifiedOnExternal != null)
                    ModifiedDate = d.ModifiedOnExternal.Value;
                else if (d.CreatedOnExternal != null)
                    ModifiedDate = d.CreatedOnExternal.Value;

                // The two lists are passed in swapped positions. Natureza "D" codes therefore fill
                // the debit column and "C" codes the credit column, the same mapping as the
                // pending-document overload.
                ContaCorrente linha = CriaLinhaContaCorrente(IdentDoc, LstTiposDocCredito, LstTiposDocDebito,
                                            d.DataDocumento, d.CodEntidade, d.NIFEntidade, d.NomeEntidade, ValorDoc,
                                            ModifiedDate, d.Anulado, false);

                retorno.Add(linha);
            }

            return retorno;
        }


        /// <summary>
        /// Builds lines for settlement documents using the ContaCorrente-module type configuration.
        /// Values already zeroed by the caller for cancelled sales come through as 0.
        /// </summary>
        public static List<ContaCorrente> CriaLinhasContaCorrente(List<DocumentoDeLiquidacao> LstDocs,
                                                                      AcessoServico dadosAcesso)
        {

            if (dadosAcesso == null)
                return new List<ContaCorrente>();

            // TIPOS DE DOC DA CONTA CORRENTE PARA RECIBOS

            // Buscar os Tipos de Doc da Conta Corrente
            List<ConfigTipoDoc> lstTipoDocsConfig = dadosAcesso.TipoDocs
                                                        .FindAll(x => x.Modulo == ModuloFaturacao.ContaCorrente);

            // Tipos de Documentos de Débito
            List<string> LstTiposDocDebito = lstTipoDocsConfig
                                             .FindAll(x => x.Natureza == "C").Select(y => y.CodTipoDoc).ToList();/// Dividas ao cliente

            // Tipos de Documentos de Crédito
            List<string> LstTiposDocCredito = lstTipoDocsConfig
                                              .FindAll(x => x.Natureza == "D").Select(y => y.CodTipoDoc).ToList(); /// Dividas do cliente



            // Lista onde constarão os documentos de venda validos para conta corrente
            List<ContaCorrente> retorno = new List<ContaCorrente>();

            foreach (DocumentoDeLiquidacao d in LstDocs)
            {
                // The line identity uses ExternalIDRecibo and NumDoc, not the ExternalIDdoc and
                // Numero fields used by the sales and pending overloads.
                IdentDocumento doc = new IdentDocumento(d.ExternalIDRecibo, d.TipoDoc, d.TipoDocExternal, d.Serie, d.NumDoc);

                bool ValorNegativo = false;

                DateTime ModifiedDate = d.CreatedOn;
                if (d.ModifiedOnExternal != null)
                    ModifiedDate = d.ModifiedOnExternal.Value;
                else if (d.CreatedOnExternal != null)
                    ModifiedDate = d.CreatedOnExternal.Value;

                // Here too the lists are swapped at the call, so Natureza "D" becomes debit and
                // "C" becomes credit. Anulado is passed as false and the receipt value is used
                // unchanged.
                retorno.Add(CriaLinhaContaCorrente(doc, LstTiposDocCredito, LstTiposDocDebito, d.DataDoc,
                                                    d.CodEntidade, d.NIF, d.NomeCliente, d.Valor,
                                                    ModifiedDate, false, ValorNegativo));
            }

            return retorno;
        }


        /// <summary>
        /// Builds lines for pending documents. Only configured types of kind DocInterno,
        /// Adiantamento or ValorExcesso are placed as debit or credit. Codes from TipoDocsCC are
        /// added to those lists. Any other type gives a zero line.
        /// </summary>
        public static List<ContaCorrente> CriaLinhasContaCorrente(List<DocumentoPendenteCC> LstDocs,
                                                                           AcessoServico DadosAcesso)
        {
            List<ContaCorrente> retorno = new List<ContaCorrente>();
            if (DadosAcesso == null) return retorno;

            // TIPOS DE DOC DA CONTA CORRENTE

            // Buscar os Tipos de Doc da Conta Corrente
            List<ConfigTipoDoc> lstTipoDocsConfig = DadosAcesso.TipoDocs
                                                      .FindAll(x => x.Modulo == ModuloFaturacao.ContaCorrente);


            // Buscar os Tipos de Doc que fazem parte do DEVE e HAVER
            List<ConfigTipoDoc> lstTiposDocsDH = lstTipoDocsConfig
                   .FindAll(x => x.TipoIdent == TipoDoc.DocInterno || // estes documentos entram como vendas
                                  x.TipoIdent == TipoDoc.Adiantamento || // são usados como referencia nos recibos
                                  x.TipoIdent == TipoDoc.ValorExcesso); // usado na Conta Corrente

            // VE
            List<string> LstTiposDocDebito_ValorExcesso = lstTiposDocsDH.FindAll(x =>
                         x.TipoIdent == TipoDoc.ValorExcesso).Select(x => x.CodTipoDoc).ToList();

            // DEVE
            List<string> LstTiposDocDebito = lstTiposDocsDH
                .FindAll(x => x.Natureza == "D").Select(x => x.CodTipoDoc).ToList();/// Dividas ao cliente

            // HAVER
            List<string> LstTiposDocCredito = lstTiposDocsDH
                .FindAll(x => x.Natureza == "C").Select(x => x.CodTipoDoc).ToList();  /// Dividas do cliente

            // OUTROS TIPOS DOC

            // IN - D
            if (DadosAcesso.TipoDocsCC != null && DadosAcesso.TipoDocsCC.Count > 0)
            {
                // Extra codes from TipoDocsCC are appended by Natureza. The same code can then
                // appear twice in a list, and since the debit list is checked first, debit wins
                // when a code is on both sides.
                LstTiposDocDebito.AddRange(
                     DadosAcesso.TipoDocsCC
                            .FindAll(x => x.Natureza == "D")
                            .Select(y => y.Documento)); /// Dividas ao cliente
                
                // IN - C
                LstTiposDocCredito.AddRange(
                     DadosAcesso.TipoDocsCC
                            .FindAll(x => x.Natureza == "C")
                            .Select(y => y.Documento)); /// Dividas do cliente
            }
            


            foreach (DocumentoPendenteCC dpen in LstDocs)
            {

                // Os documentos de valor em excesso não são enviados para CC
                if (LstTiposDocDebito_ValorExcesso.Contains(dpen.TipoDoc))
                    continue;

                // Pode pertencer a uma lista de documentos de valor positivo
                // ou estar no recibo em que é negativa
                bool ValorNegativo = false;

                // Se existir uma data de modificação da agenda na vista, vai ser usada
                // senão é usada a da criação da agenda, para Extrair os ficheiros da semana certa
                if (dpen.ModifiedOnExternal < dpen.CreatedOnExternal)
                    dpen.ModifiedOnExternal = dpen.CreatedOnExternal; // corrigir esta data

                DateTime ModifiedDate = dpen.CreatedOn;
                if (dpen.ModifiedOnExternal != null)
                    ModifiedDate = dpen.ModifiedOnExternal.Value;
                else if (dpen.CreatedOnExternal != null)
                    ModifiedDate = dpen.CreatedOnExternal.Value;

                IdentDocumento doc0 = new IdentDocumento(dpen.ExternalIDdoc, dpen.TipoDoc, dpen.TipoDocExternal, dpen.Serie, dpen.Numero);

                // As with sales, a cancelled pending document gets a line with an amount of 0.
                double ValorDoc = dpen.ValorTotal;
                if (dpen.Anulado)
                    ValorDoc = 0;

                ContaCorrente linha = CriaLinhaContaCorrente(doc0, LstTiposDocDebito, LstTiposDocCredito, dpen.DataDocumento,
                                            dpen.CodEntidade, dpen.NIFEntidade, dpen.NomeEntidade, ValorDoc,
                                            ModifiedDate, dpen.Anulado, ValorNegativo);
                retorno.Add(linha);

            }
            return retorno;
        }

        /// <summary>
        /// Loads sales documents by external ID and maps each ID to its document. An empty list
        /// returns at once without a query. If an ID is returned more than once, the first document
        /// kept wins.
        /// </summary>
        public Dictionary<string, DocumentoDeVenda> GetDicIdDocumentoVenda(List<string> LstIdsDoc)
        {

            Dictionary<string, DocumentoDeVenda> DicDoc = new Dictionary<string, DocumentoDeVenda>();
            if (LstIdsDoc.Count == 0)
                return DicDoc;

            DocumentosVendaService dvs = new DocumentosVendaService();

            List<DocumentoDeVenda> lstDocs = dvs.GetDocumentosIds(LstIdsDoc);

            foreach (DocumentoDeVenda d in lstDocs)
            {
                if (!DicDoc.ContainsKey(d.ExternalIDdoc))
                    DicDoc.Add(d.ExternalIDdoc, d);
            }

            return DicDoc;
        }

        /// <summary>
        /// Converts the stored uncollectable IDs into sale descriptions using GetDescricaoDoc. IDs
        /// with no matching sales document are silently left out. Documents with the same
        /// description collapse into one entry in the set.
        /// </summary>
        public HashSet<string> GetNomesDocsIncobraveis()
        {
            HashSet<string> IdsDocsIncobraveis = this.GetIdsDocsIncobraveis();
            if (IdsDocsIncobraveis.Count == 0)
                return new HashSet<string>();

            Dictionary<string, DocumentoDeVenda> DicDocsventas = GetDicIdDocumentoVenda(IdsDocsIncobraveis.ToList());
            IEnumerable<string> retorno = DicDocsventas.Values.Select(x => x.GetDescricaoDoc());

            return new HashSet<string>(retorno);
        }

        /// <summary>
        /// Saves the given uncollectable record through BaseService.Save as it is.
        /// </summary>
        public DocumentoIncobravel SaveDocumentoIncobravel(DocumentoIncobravel d, string Utilizador)
        {
            return this.Save(d, Utilizador);

        }

        /// <summary>
        /// Finds the sale by type, series and number, then saves an uncollectable record keyed by
        /// its ExternalIDdoc. It returns null, without saving anything, when no such sale exists.
        /// </summary>
        public DocumentoIncobravel SaveDocumentoIncobravel(string tipoDoc, string serie, int numDoc, string Utilizador)
        {
            DocumentosVendaService dvs = new DocumentosVendaService();

            DocumentoDeVenda doc = dvs.GetDocumento(tipoDoc, serie, numDoc);

            if (doc == null)
                return null;

            DocumentoIncobravel docinc = new DocumentoIncobravel(doc.ExternalIDdoc);

     
            return this.Save(docinc, Utilizador);

        }

        /// <summary>
        /// Returns the ID of the series configuration for this type and series, or 0 when none
        /// exists. Callers cannot tell "not configured" apart from a stored ID of 0.
        /// </summary>
        public int GetPkSerieConfig(string tipoDoc, string serie)
        {
             SerieConfig sconfig = GetSerieConfig(tipoDoc, serie);
             if (sconfig == null)
                 return 0;

             return sconfig.ID;

        }

        /// <summary>
        /// Inserts or updates by the pair TipoDoc and Serie. When a record already exists, only
        /// PermiteEnvioPorEmail and MostrarNaContaCorrente are copied onto it. Every other value in
        /// d is ignored, and the saved existing record is returned.
        /// </summary>
        public SerieConfig SaveSerieConfig(SerieConfig d, string utilizador)
        {
            SerieConfig existe = this.GetSerieConfig(d.TipoDoc, d.Serie);
            if (existe != null)
            {
                existe.PermiteEnvioPorEmail = d.PermiteEnvioPorEmail;
                existe.MostrarNaContaCorrente = d.MostrarNaContaCorrente;

                d = this.Save(existe, utilizador);
                return d;
            }
            else
                return this.Save(d, utilizador);
        }

        /// <summary>
        /// Returns every stored SerieConfig without filtering.
        /// </summary>
        public List<SerieConfig> GetListaSerieConfig()
        {
            return this.Get<SerieConfig>();
        }

        /// <summary>
        /// Collects the GetChave keys of the series whose e-mail setting matches the argument.
        /// Series that share a key appear only once.
        /// </summary>
        public HashSet<string> GetHashSerieConfig(bool enviarPorEmail)
        {
            List<SerieConfig> lst = GetListaSerieConfig(enviarPorEmail);
            HashSet<string> retorno = new HashSet<string>();
            foreach (SerieConfig sc in lst)
                retorno.Add(sc.GetChave());

            return retorno;
        }

        /// <summary>
        /// Collects the GetChave keys of the series whose MostrarNaContaCorrente filter matches the
        /// argument, as a set for fast membership checks.
        /// </summary>
        public HashSet<string> GetHashSerieConfigMostrarNaContaCorrente(bool mostrar)
        {
            List<SerieConfig> lst = GetListaSerieConfigMostraContaCorrente(mostrar);
            HashSet<string> retorno = new HashSet<string>();
            foreach (SerieConfig sc in lst)
                retorno.Add(sc.GetChave());

            return retorno;
        }
    }
}
