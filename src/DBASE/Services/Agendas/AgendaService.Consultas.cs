using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Services.Agendas
{
    public partial class AgendaService
    {
        /// <summary>
        /// Obtem a Agenda do aluno no ano letivo, ou null
        /// </summary>
        public Agenda GetAgenda(int IdAluno, int AnoLetivo)
        {
            return Get<Agenda>(x => x.IdAluno == IdAluno && x.AnoLetivo == AnoLetivo).FirstOrDefault();
        }

        public List<Agenda> GetAgendasLstIds(List<int> LstIdsAgendas)
        {
            return Get<Agenda>(x => LstIdsAgendas.Contains(x.ID));
        }

        public List<Agenda> GetAgendasLstIdsAlunos(List<int> LstIdsAlunos)
        {
            return Get<Agenda>(x => LstIdsAlunos.Contains(x.IdAluno));
        }

        public List<Agenda> GetAgendasAnoLetivo(int AnoLetivo)
        {
            return Get<Agenda>(x => x.AnoLetivo == AnoLetivo);
        }

        /// <summary>
        /// Obtem as agendas que têm linhas do plano
        /// </summary>
        public List<Agenda> GetAgendasComPlano(int IdPlano)
        {
            List<int> idsAgendas = Get<LinhaAgenda>(x => x.IdPlano == IdPlano).Select(x => x.AgendaID).Distinct().ToList();
            if (idsAgendas.Count == 0) return new List<Agenda>();
            return GetAgendasLstIds(idsAgendas);
        }

        /// <summary>
        /// Os ids dos planos que têm linhas nas agendas (sem o 0 das linhas avulsas)
        /// </summary>
        public List<int> GetIdsPlanoEmAgendas(List<int> LstIdsAgendas)
        {
            return GetLinhasAgendas(LstIdsAgendas).Select(x => x.IdPlano).Where(x => x > 0).Distinct().ToList();
        }

        public List<LinhaAgenda> GetLinhasAgendas(List<int> LstIdsAgendas)
        {
            return Get<LinhaAgenda>(x => LstIdsAgendas.Contains(x.AgendaID));
        }

        /// <summary>
        /// Linhas com data de faturação esperada no período (datas incluídas)
        /// </summary>
        public List<LinhaAgenda> GetLinhasAgendasPeriodo(DateTime DataInicio, DateTime DataFim)
        {
            return Get<LinhaAgenda>(x => x.DataFaturacaoEsperada >= DataInicio && x.DataFaturacaoEsperada <= DataFim);
        }

        /// <summary>
        /// Linhas das agendas por faturar no período: sem documento e sem pedido de documento em curso
        /// </summary>
        public List<LinhaAgenda> GetLinhasAgendasParaFaturar(List<int> LstIdsAgendas, DateTime inicio, DateTime fim)
        {
            return Get<LinhaAgenda>(x => LstIdsAgendas.Contains(x.AgendaID) &&
                                         x.DataFaturacaoEsperada >= inicio && x.DataFaturacaoEsperada <= fim &&
                                         string.IsNullOrEmpty(x.IDdoc) && string.IsNullOrEmpty(x.DescricaoDocumento) &&
                                         string.IsNullOrEmpty(x.LinhaGuid));
        }

        /// <summary>
        /// As linhas faturadas nos documentos que já têm a nota de crédito emitida
        /// </summary>
        public List<LinhaAgenda> GetLinhasAgendasComNotasCredito(List<string> LstIdsDocs)
        {
            return Get<LinhaAgenda>(x => x.NC && !string.IsNullOrEmpty(x.IdDocNC) && LstIdsDocs.Contains(x.IDdoc));
        }

        /// <summary>
        /// Remove da agenda as linhas sem documento (nem pedido de documento) que não estão na lista
        /// </summary>
        public void RemoveLinhasSemDocumentoQueNaoEstaoNaLista(int IdAgenda, List<LinhaAgenda> LinhasAgenda)
        {
            HashSet<int> idsManter = new HashSet<int>(LinhasAgenda.Select(x => x.ID));
            List<LinhaAgenda> remover = GetLinhasAgendas(IdAgenda).FindAll(x => !idsManter.Contains(x.ID) &&
                                                                          string.IsNullOrEmpty(x.DescricaoDocumento) &&
                                                                          string.IsNullOrEmpty(x.IDdoc) &&
                                                                          string.IsNullOrEmpty(x.LinhaGuid));
            foreach (var linha in remover)
                RemoveLinhaAgenda(linha.ID);
        }

        /// <summary>
        /// Indica se algumas linha das agendas é paga pelo responsável
        /// </summary>
        public bool ExisteResponsavelAgendas(int IdResponsavel)
        {
            return Get<LinhaAgenda>(x => x.IdResponsavel == IdResponsavel).Count > 0;
        }

        /// <summary>
        /// Acerta a referência do produto numa linha da agenda
        /// </summary>
        public void AtualizaReferenciaProdutoLinhasAgenda(string Referencia, int IdLinha, string Utilizador)
        {
            LinhaAgenda linha = GetLinhaAgenda(IdLinha);
            if (linha == null) return;
            linha.Referencia = Referencia;
            SaveLinhaAgenda(linha, Utilizador);
        }

        /// <summary>
        /// O responsável financeiro das linhas da agenda faturadas no documento, ou null
        /// </summary>
        public Responsavel GeResponsavelDoDocumento(string IdDoc)
        {
            var dc = GetResponsaveisDosDocumentos(new List<string> { IdDoc });
            return dc.ContainsKey(IdDoc) ? dc[IdDoc] : null;
        }

        /// <summary>
        /// Por documento, o responsável financeiro da primeira linha da agenda faturada nele que tem responsável
        /// </summary>
        public Dictionary<string, Responsavel> GetResponsaveisDosDocumentos(List<string> LstIdsDocs)
        {
            Dictionary<string, Responsavel> dcRetorno = new Dictionary<string, Responsavel>();
            List<LinhaAgenda> linhas = Get<LinhaAgenda>(x => x.IdResponsavel > 0 && LstIdsDocs.Contains(x.IDdoc));
            if (linhas.Count == 0) return dcRetorno;
            ResponsaveisFinanceiros apiResp = new ResponsaveisFinanceiros(DBFactory.ConnectionString);
            var dc = apiResp.GetDc(linhas.Select(x => x.IdResponsavel).Distinct().ToList());
            foreach (var linha in linhas)
            {
                if (!dcRetorno.ContainsKey(linha.IDdoc) && dc.ContainsKey(linha.IdResponsavel))
                    dcRetorno.Add(linha.IDdoc, dc[linha.IdResponsavel]);
            }
            return dcRetorno;
        }

        /// <summary>
        /// Para os documentos do tipo dado, os responsáveis e alunos das linhas das agendas onde foram emitidos: as
        /// faturas pelo IDdoc das linhas (o tipo do documento gravado tem de ser deste tipo; um documento não gravado
        /// conta como fatura), as notas de crédito e de débito pelos seus ids nas linhas, e os recibos pelos documentos
        /// que liquidam. Uma entrada por documento, responsável e aluno.
        /// </summary>
        private List<DocumentosEmail> GetDocsResponsaveisAlunos(List<string> lstIdsDocs, TipoDoc tipoDoc, AcessoServico acesso)
        {
            List<DocumentosEmail> retorno = new List<DocumentosEmail>();
            if (lstIdsDocs.Count == 0) return retorno;
            // pares linha da agenda - id do documento pedido
            var pares = new List<KeyValuePair<LinhaAgenda, string>>();
            if (tipoDoc == TipoDoc.NotaCredito)
            {
                foreach (var l in Get<LinhaAgenda>(x => lstIdsDocs.Contains(x.IdDocNC)))
                    pares.Add(new KeyValuePair<LinhaAgenda, string>(l, l.IdDocNC));
            }
            else if (tipoDoc == TipoDoc.NotaDebito)
            {
                foreach (var l in Get<LinhaAgenda>(x => lstIdsDocs.Contains(x.IdDocND)))
                    pares.Add(new KeyValuePair<LinhaAgenda, string>(l, l.IdDocND));
            }
            else if (tipoDoc == TipoDoc.Recibo)
            {
                var recibos = new DocumentosLiquidacaoService().GetLinhasDocumentos().FindAll(x => lstIdsDocs.Contains(x.ExternalIDRecibo));
                var idsOrig = recibos.Select(x => x.IdDocOrig).Distinct().ToList();
                var linhasOrig = Get<LinhaAgenda>(x => idsOrig.Contains(x.IDdoc));
                foreach (var rec in recibos)
                    foreach (var l in linhasOrig.FindAll(x => x.IDdoc == rec.IdDocOrig))
                        pares.Add(new KeyValuePair<LinhaAgenda, string>(l, rec.ExternalIDRecibo));
            }
            else
            {
                HashSet<string> tipos = acesso.GetTiposDocs(new List<TipoDoc> { tipoDoc });
                var docs = new DocumentosVendaService().GetDocumentosIds(lstIdsDocs);
                foreach (var l in Get<LinhaAgenda>(x => lstIdsDocs.Contains(x.IDdoc)))
                {
                    var doc = docs.Find(x => x.ExternalIDdoc == l.IDdoc);
                    bool doTipo = doc == null ? tipoDoc == TipoDoc.Fatura : tipos.Contains(doc.TipoDoc);
                    if (doTipo)
                        pares.Add(new KeyValuePair<LinhaAgenda, string>(l, l.IDdoc));
                }
            }
            if (pares.Count == 0) return retorno;

            Dictionary<int, Agenda> dcAgendas = GetAgendasLstIds(pares.Select(x => x.Key.AgendaID).Distinct().ToList()).ToDictionary(x => x.ID);
            HashSet<string> vistos = new HashSet<string>();
            foreach (var par in pares)
            {
                if (!dcAgendas.ContainsKey(par.Key.AgendaID)) continue;
                int idAluno = dcAgendas[par.Key.AgendaID].IdAluno;
                if (!vistos.Add(par.Value + "|" + par.Key.IdResponsavel + "|" + idAluno)) continue;
                retorno.Add(new DocumentosEmail
                {
                    IdResponsavel = par.Key.IdResponsavel,
                    IDdoc = par.Value,
                    AgendaID = par.Key.AgendaID,
                    IdAluno = idAluno
                });
            }
            return retorno;
        }
    }
}
