/*
 * Manages one stored access-service configuration and the catalogue of document types it carries,
 * and fetches document series from the billing web service with it. Get loads a record, makes sure
 * its list of base document types is complete through VerificaExistenciaConfigTipoDocs, fills
 * default email subjects and keeps the result in a static cache. That check may call Save, which
 * writes the record and clears both the local cache and the static one on SeriesDocs. The series
 * methods build their web-service client from the record with id 1, and the last two methods
 * return fixed label dictionaries for modules and document types.
 */
using Faturacao.API.V1;
using Faturacao.DAL;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Logs;
using Faturacao.Services;
using SisoDb;
using System.Collections.Generic;
using System.Web;

namespace Faturacao.API.V1
{
    /// <summary>
    /// All reads and writes go through the session from DB, which comes from the API base class
    /// built with the connection identifier.
    /// </summary>
    public class AcessoAoServico : API
    {


        private string CnnStr;

        public AcessoAoServico(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;
        }


        /// <summary>
        /// Static, so it is shared by every instance in the process; Get fills it and Save sets it
        /// back to null.
        /// </summary>
        private static AcessoServico Acess = null;
        public AcessoServico Get(int id)
        {
            // Once something is cached, Get returns it without opening a session, so the defaults
            // and the document-type check below run only on the first load after each Save.
            if (AcessoAoServico.Acess != null)
                return AcessoAoServico.Acess;
            using (var session = DB.GetSession())
            {
                // When no record has this id, Get returns null and caches nothing, so the next
                // call queries the database again.
                AcessoServico c = session.GetById<AcessoServico>(id);
                if (c == null)
                {
                    return null;
                }

                VerificaExistenciaConfigTipoDocs(c);

                // Empty subjects are filled only on the returned object; they reach the database
                // only if this object is later passed to Save.
                if (string.IsNullOrEmpty(c.AssuntoDocsVenda))
                {
                    c.AssuntoDocsVenda = "Documentos de venda";
                }
                if (string.IsNullOrEmpty(c.AssuntoContaCorrente))
                {
                    c.AssuntoContaCorrente = "Extrato da conta corrente relativo ao"; 
                }

                AcessoAoServico.Acess = c;
                return c;
            }


        }

        public int Save(AcessoServico Dados)
        {
            using (var session = DB.GetSession())
            {

                // Upsert by Id: update when a record with that Id exists, insert otherwise.
                if (session.Exists<AcessoServico>(Dados.Id))
                    session.Update<AcessoServico>(Dados);
                else
                    session.Insert<AcessoServico>(Dados);

                // Both caches are cleared after a write so neither one keeps the state from before
                // it.
                AcessoAoServico.Acess = null;
                SeriesDocs._tipoDocInovar_SIGE = null;
                return Dados.Id;
            }
        }



        public List<ConfigTipoDoc> GetConfiguracaoTipoDocs(int id)
        {
            List<ConfigTipoDoc> l = new List<ConfigTipoDoc>();
            AcessoServico ac = this.Get(id);
            return (ac == null) ? l : ac.TipoDocs;
        }

        /// <summary>
        /// Makes sure the record holds the eleven base document codes, adding any missing entry and
        /// repairing an existing entry whose type is unset or whose Natureza is empty, then saves
        /// once if anything changed.
        /// </summary>
        public void VerificaExistenciaConfigTipoDocs(AcessoServico Ac)
        {
            if (Ac == null)
                return;

            // A record with Id 0 is left untouched, so nothing is saved for it from here.
            if (Ac.Id == 0)
                return;

            if (FaturacaoService.UsaInovarSIGE(Ac.Nif) || Ac.Nif == "600063500")//utilizador com configuração própria: não cria as configurações
                return;

            var logServico = new LogsService();
            var codigoDocLog = "Inovar_ATv1";

            // If a generic log with this code exists, the whole check is skipped and the list
            // stays as it is.
            var Log = logServico.GetLogGenerico(codigoDocLog);
            if (Log != null)
                return;

            // Becomes true on any add or repair, so Save runs at most once however many entries
            // change.
            bool save = false;


            //confirma a configuração dos documentos base do sistema
            string CodTipoFatura = "FA";
            string CodTipoFaturaRec = "FR";
            string CodTipoFaturaProF = "FP";
            string CodTipoNC = "NC";
            string CodTipoND = "ND";
            string CodTipoRec = "RE";
            string CodTipoAul = "AUL";
            string CodTipoNPC = "NPC";
            string CodTipoRegulAdiantamentos = "RGA";
            string CodTipoReciboAdiantamentos = "RAD";
            string CodTipoReciboExcesso = "VEC";

            List<ConfigTipoDoc> l = Ac.TipoDocs;
            // Each code follows the same pattern. For example, an existing FA entry with TipoIdent
            // SemIdentificacao is kept, but its Modulo, TipoIdent and Natureza are set to Vendas,
            // Fatura and "D".
            ConfigTipoDoc doc = l.Find(x => x.CodTipoDoc == CodTipoFatura);
            if (doc == null)
            {
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoFatura, CodTipoFatura, "Fatura", "", ModuloFaturacao.Vendas, TipoDoc.Fatura, "D", true));
            }
            else
            {
                if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true;
                    doc.Modulo = ModuloFaturacao.Vendas;
                    doc.TipoIdent = TipoDoc.Fatura;
                    doc.Natureza = "D";
                }
            }

            doc = l.Find(x => x.CodTipoDoc == CodTipoFaturaRec);
            if (doc == null)
            {
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoFaturaRec, CodTipoFaturaRec, "Fatura Recibo", "", ModuloFaturacao.Vendas, TipoDoc.FaturaRecibo, "D", true));
            }
            else
            {
                if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true;
                    doc.Modulo = ModuloFaturacao.Vendas;
                    doc.TipoIdent = TipoDoc.FaturaRecibo;
                    doc.Natureza = "D";
                }
            }
            doc = l.Find(x => x.CodTipoDoc == CodTipoFaturaProF);
            if (doc == null)
            {
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoFaturaProF, CodTipoFaturaProF, "Fatura-Próforma", "", ModuloFaturacao.Vendas, TipoDoc.Proforma, "D", true));
            }
            else
            {
                if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true;
                    doc.Modulo = ModuloFaturacao.Vendas;
                    doc.TipoIdent = TipoDoc.Proforma;
                    doc.Natureza = "D";
                }
            }



            // Natureza is "C" for NC, RE, AUL, RGA, RAD and VEC, and "D" for FA, FR, FP, ND and
            // NPC.
            doc = l.Find(x => x.CodTipoDoc == CodTipoNC);
            if (doc == null)
            {                
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoNC, CodTipoNC, "Nota de crédito", "", ModuloFaturacao.Vendas, TipoDoc.NotaCredito, "C", true));
            }
            else
            {
                if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true; 
                    doc.Modulo = ModuloFaturacao.Vendas;
                    doc.TipoIdent = TipoDoc.NotaCredito;
                    doc.Natureza = "C";
                }
            }
            doc = l.Find(x => x.CodTipoDoc == CodTipoND);
            if (doc == null)
            {
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoND, CodTipoND, "Nota de débito", "", ModuloFaturacao.Vendas, TipoDoc.NotaDebito, "D", true));
            }
            else
            {
                if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true;
                    doc.Modulo = ModuloFaturacao.Vendas;
                    doc.TipoIdent = TipoDoc.NotaDebito;
                    doc.Natureza = "D";
                }
            }

            // From RE onwards the entries belong to the ContaCorrente module instead of Vendas.
            doc = l.Find(x => x.CodTipoDoc == CodTipoRec);
            if (doc == null)
            {
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoRec, CodTipoRec, "Recibo", "", ModuloFaturacao.ContaCorrente, TipoDoc.Recibo, "C", true));
            }
            else
            {
                if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true; 
                    doc.Modulo = ModuloFaturacao.ContaCorrente;
                    doc.TipoIdent = TipoDoc.Recibo;
                    doc.Natureza = "C";
                }
            }

            TipoDoc tdoc = TipoDoc.AutoLiquidacao;
            // Auto-liquidation is looked up by type first: any entry already typed AutoLiquidacao,
            // under any code, means the AUL code is neither added nor repaired.
            var ConfAutoLiq = l.Find(x => x.TipoIdent == tdoc);
            if (ConfAutoLiq == null)
            {
                doc = l.Find(x => x.CodTipoDoc == CodTipoAul);
                if (doc == null)
                {
                    save = true;
                    l.Add(new ConfigTipoDoc(CodTipoAul, CodTipoAul, "Auto-Liquidação", "", ModuloFaturacao.ContaCorrente, TipoDoc.AutoLiquidacao, "C", true));
                }
                else
                {
                    if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                    {
                        save = true;
                        doc.Modulo = ModuloFaturacao.ContaCorrente;
                        doc.TipoIdent = TipoDoc.AutoLiquidacao;
                        doc.Natureza = "C";
                    }
                }

            }
            doc = l.Find(x => x.CodTipoDoc == CodTipoNPC);
            if (doc == null)
            {
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoNPC, CodTipoNPC, "Pagamento a cliente", "", ModuloFaturacao.ContaCorrente, TipoDoc.PagamentoCliente, "D", true));
            }
            else
            {
                if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true;
                    doc.Modulo = ModuloFaturacao.ContaCorrente;
                    doc.TipoIdent = TipoDoc.PagamentoCliente;
                    doc.Natureza = "D";
                }
            }
            doc = l.Find(x => x.CodTipoDoc == CodTipoRegulAdiantamentos);
            if (doc == null)
            {
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoRegulAdiantamentos, CodTipoRegulAdiantamentos, "Regularização de adiantamentos", "", ModuloFaturacao.ContaCorrente, TipoDoc.RegularizacaoAdiantamento, "C", true));
            }
            else
            {
                // Unlike the other codes, an RGA entry is forced back to RegularizacaoAdiantamento
                // whenever its type differs, not only when it is unset.
                if (doc.TipoIdent != TipoDoc.RegularizacaoAdiantamento || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true;
                    doc.Modulo = ModuloFaturacao.ContaCorrente;
                    doc.TipoIdent = TipoDoc.RegularizacaoAdiantamento;
                    doc.Natureza = "C";
                }
            }

            doc = l.Find(x => x.CodTipoDoc == CodTipoReciboAdiantamentos);
            if (doc == null)
            {
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoReciboAdiantamentos, CodTipoReciboAdiantamentos, "Recibo de Adiantamento", "", ModuloFaturacao.ContaCorrente, TipoDoc.Adiantamento, "C", true));
            }
            else
            {
                if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true;
                    doc.Modulo = ModuloFaturacao.ContaCorrente;
                    doc.TipoIdent = TipoDoc.Adiantamento;
                    doc.Natureza = "C";
                }
            }
            doc = l.Find(x => x.CodTipoDoc == CodTipoReciboExcesso);
            if (doc == null)
            {
                save = true;
                l.Add(new ConfigTipoDoc(CodTipoReciboExcesso, CodTipoReciboExcesso, "Recibo de valor em excesso", "", ModuloFaturacao.ContaCorrente, TipoDoc.ValorExcesso, "C", true));
            }
            else
            {
                if (doc.TipoIdent == TipoDoc.SemIdentificacao || string.IsNullOrEmpty(doc.Natureza))
                {
                    save = true;
                    doc.Modulo = ModuloFaturacao.ContaCorrente;
                    doc.TipoIdent = TipoDoc.ValorExcesso;
                    doc.Natureza = "C";
                }
            }            


            // Save clears Acess; when this is called from Get, Get caches the object again right
            // after.
            if (save)
                this.Save(Ac);

        }


        /// <summary>
        /// Always builds the web-service client from the access record with id 1, taken from the
        /// cache when one is present.
        /// </summary>
        public List<SeriesDocs> GetListaSeries()
        {
            var acesso = this.Get(1);
            var docsWs = new WsFaturacaoDocumentosV2(acesso);
            string err = "";
            List<SeriesDocs> l = docsWs.GetSeriesTipoDOC(out err);
            return l;
        }

        public List<SeriesDocs> GetListaSeries(int AnoInicial, int AnoFinal)
        {
            var acesso = this.Get(1);
            var docsWs = new WsFaturacaoDocumentosV2(acesso);
            string err = "";
            List<SeriesDocs> l = docsWs.GetSeriesTipoDOC(out err);
            // Keeps a series only if its start year is at least AnoInicial and its end year is at
            // most AnoFinal. A series that starts in one year and ends in the next is dropped when
            // AnoFinal is its start year.
            l = l.FindAll(x => x.DataInicial.Year >= AnoInicial && x.DataFinal.Year <= AnoFinal);
            return l;
        }
        /// <summary>
        /// Same as GetListaSeries without arguments, but fetches the series through
        /// GetSeriesTipoDOCRE.
        /// </summary>
        public List<SeriesDocs> GetListaSeriesRecibos()
        {
            var acesso = this.Get(1);
            var docsWs = new WsFaturacaoDocumentosV2(acesso);
            string err = "";
            List<SeriesDocs> l = docsWs.GetSeriesTipoDOCRE(out err);
            return l;
        }

        /// <summary>
        /// Regenerates the query indexes stored for AcessoServico records.
        /// </summary>
        public void Reindexar()
        {
            using (var session = DB.GetSession())
            {
                session.Db.Maintenance.RegenerateQueryIndexesFor<AcessoServico>();
            }
        }

        /// <summary>
        /// Fixed labels for the two billing modules that VerificaExistenciaConfigTipoDocs assigns.
        /// </summary>
        public Dictionary<ModuloFaturacao, string> GetModulosFaturacao()
        {
            Dictionary<ModuloFaturacao, string> l = new Dictionary<ModuloFaturacao, string>();
            l[ModuloFaturacao.Vendas] = "Vendas";
            l[ModuloFaturacao.ContaCorrente] = "Contas correntes";
            return l;
        }

        /// <summary>
        /// Also lists types that the base check never adds, such as DocInterno, FaturaAdiantamento
        /// and RegularizacaoContaCorrente.
        /// </summary>
        public Dictionary<TipoDoc, string> GetTiposDocsFaturacao()
        {
            Dictionary<TipoDoc, string> l = new Dictionary<TipoDoc, string>();
            l[TipoDoc.Fatura] = "Fatura";
            l[TipoDoc.FaturaRecibo] = "Fatura/Recibo";
            l[TipoDoc.NotaCredito] = "Nota de crédito";
            l[TipoDoc.NotaDebito] = "Nota de débito";
            l[TipoDoc.Proforma] = "Pró-forma";
            l[TipoDoc.Recibo] = "Recibo";
            l[TipoDoc.ValorExcesso] = "Valor em excesso";
            l[TipoDoc.DocInterno] = "Documento interno";
            l[TipoDoc.Adiantamento] = "Recibo de adiantamento";
            l[TipoDoc.PagamentoCliente] = "Pagamento a cliente";
            l[TipoDoc.FaturaAdiantamento] = "Fatura de adiantamento";
            l[TipoDoc.AutoLiquidacao] = "Auto-Liquidação";
            l[TipoDoc.RegularizacaoAdiantamento] = "Regularização de adiantamento";
            l[TipoDoc.RegularizacaoContaCorrente] = "Regularização de conta corrente";  
            return l;
        }

    }
}
