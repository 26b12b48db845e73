/*
 * Reads, saves and clears document headers and their lines through the BaseService Get, Save and
 * DeleteAll helpers. GravaReciboLinhas saves a document header from a web service Documento first,
 * then fetches that document's lines from the web service and saves each with the new header ID.
 * AnulaDocumento either deletes a document or keeps it with value 0 and Deleted set.
 */
using System.Collections.Generic;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosLiquidacaoService : BaseService
    {
        public List<DocumentoDeLiquidacao> GetDocumentos()
        {
            return Get<DocumentoDeLiquidacao>();
        }

        public List<LinhaDocumentoDeLiquidacao> GetLinhasDocumentos()
        {
            return Get<LinhaDocumentoDeLiquidacao>();
        }

        /// <summary>
        /// CheckDates runs first so MinValue dates are stored as null. The returned object is the
        /// one whose ID later code relies on.
        /// </summary>
        public DocumentoDeLiquidacao SaveDocumento(DocumentoDeLiquidacao p, string Utilizador)
        {
            p.CheckDates();
            return Save(p, Utilizador);
        }

        /// <summary>
        /// Lines are removed before headers so no line is left pointing at a header that no longer
        /// exists.
        /// </summary>
        public void RemoveAllDocumentosLiquidacao()
        {
            RemoveAllLinhasDocLiquidacao();
            DeleteAll<DocumentoDeLiquidacao>();
        }

        public LinhaDocumentoDeLiquidacao SaveLinhaDocumento(LinhaDocumentoDeLiquidacao p, string Utilizador)
        {
            return Save(p, Utilizador);
        }

        public void RemoveAllLinhasDocLiquidacao()
        {
            DeleteAll<LinhaDocumentoDeLiquidacao>();
        }

        /// <summary>
        /// Returns true when the record was deleted, updated or not found. Any exception is
        /// swallowed and reported only as false.
        /// </summary>
        public bool AnulaDocumento(string IdDoc, bool apagaDoc, string utilizadorLog)
        {
            try
            {
                if (apagaDoc)
                {
                    DeleteRecibo(IdDoc);
                }
                else
                {
                    //Marca o registo a anulado
                    DocumentoDeLiquidacao Rec = GetDocumento(IdDoc);
                    if (Rec != null)
                    {
                        // Annulling keeps the row but zeroes its value and flags it deleted, then
                        // saves through SaveDocumento so the date check also applies.
                        Rec.Valor = 0;
                        Rec.Deleted = true;
                        SaveDocumento(Rec, utilizadorLog);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Order matters here: the header must be saved first because each line stores
        /// _RecibosInserir.ID, which exists only after the insert.
        /// </summary>
        public ReciboLinhas GravaReciboLinhas(Documento Rec, int IdAgenda, bool Estorno, AcessoServico DadosAcesso, string Utilizador)
        {
            var wsDocInterno = new WsFaturacaoDocumentosV3(DadosAcesso);

            //Grava Recibo
            DocumentoDeLiquidacao _RecibosInserir = new DocumentoDeLiquidacao(0, Rec.IDdoc, Rec.Cliente.Nome, Rec.Cliente.CodEntidade, Rec.Cliente.Nif, Rec.DataDoc,
                Rec.TipoDocumento, Rec.TipoDocExterno, Rec.Serie, Rec.Numero, Rec.TotalDocumento, Rec.ModoPag, Rec.Obs, Rec.DataGravacao, Rec.DataAtualizacao, IdAgenda);
            //indicar se é um estorno
            _RecibosInserir.Estorno = Estorno;
            _RecibosInserir = SaveDocumento(_RecibosInserir, Utilizador);

            //Grava ReciboDetalhe
            string MsgFinal = "";
            // MsgFinal is passed by ref but not inspected afterwards. Only the lines for Rec.IDdoc
            // are requested.
            List<LinhasLiquidacao> LinhasLiquidacaoRec = wsDocInterno.GetLinhasLiquidacoes(ref MsgFinal, new List<string>() { Rec.IDdoc });
            List<LinhaDocumentoDeLiquidacao> ListaLinhasReciboAdicionados = new List<LinhaDocumentoDeLiquidacao>();
            foreach (var LinRec in LinhasLiquidacaoRec)
            {
                LinhaDocumentoDeLiquidacao LinhaL = new LinhaDocumentoDeLiquidacao(0, LinRec.IdLinha, LinRec.IdRecibo, _RecibosInserir.ID, LinRec.ValorRecebido, LinRec.ValorPendente, LinRec.TipoDocOrig, LinRec.SerieOrig, LinRec.NumDocOrig, LinRec.IdDoc);
                SaveLinhaDocumento(LinhaL, Utilizador);
                // The list gets the constructed LinhaL, not the value returned by
                // SaveLinhaDocumento.
                ListaLinhasReciboAdicionados.Add(LinhaL);
            }

            return new ReciboLinhas(_RecibosInserir, ListaLinhasReciboAdicionados);
        }
    }
}
