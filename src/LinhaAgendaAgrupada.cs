/*
 * Groups agenda lines: when Linhas is null the group is just LinhaPrincipal, otherwise
 * DevolveTotal, the line counts and the edit and on-hold checks use Linhas alone, while invoice
 * descriptions, DevolveTotalFaturado, document ids and the colour also take the principal. Methods
 * comparing DescricaoDocumento with "" first call AtualizaNulosFatura, which rewrites nulls on the
 * shared line objects. A line counts as invoiced when its description is non-empty and as on hold
 * when it has a LinhaGuid but no description. Several methods read LinhaPrincipal without a null
 * check, so it must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.ExternalServices.Domain;

namespace Faturacao
{
    public class LinhaAgendaAgrupada
    {
        public LinhaAgenda LinhaPrincipal { get; set; }
        public List<LinhaAgenda> Linhas { get; set; }
        public List<string> Faturas { get; set; }
        public bool SaoNotasDeCredito { get; set; }
        /// <summary>
        /// Only Faturas starts non-null; a null Linhas is the single-line case the other methods
        /// test for.
        /// </summary>
        public LinhaAgendaAgrupada() {
            Faturas = new List<string>();
        }
        /*Devolve TODAS as linhas que têm IDoc. Irá ser usado no cálculo da cor da linha do agrupamento na agenda*/
        private List<LinhaAgenda> TodasAsLinhaComDocumento()
        {
            // The principal is added without checking whether it is also in Linhas, so a line can
            // appear twice; Cor removes repeated ids with Distinct.
            List<LinhaAgenda> Tds = new List<LinhaAgenda>();
            /*Se estiver Faturada irá ter pelo menos uma linha e se estiver em espera são todas nulas*/
            if (Linhas != null)
                Tds.AddRange(Linhas.Where(x => !String.IsNullOrEmpty(x.IDdoc)));
            if (!String.IsNullOrEmpty(LinhaPrincipal.IDdoc))
                Tds.Add(LinhaPrincipal);

            return Tds;
        }

        /* Calcula a cor do agrupamento */
        public System.Drawing.Color Cor(IEnumerable<ValorPendente> docs, HashSet<string> IdDocsAnulados)
        {
            var linhasComDocumento = TodasAsLinhaComDocumento();
            if (!linhasComDocumento.Any())
                /*nenhuma está faturada*/
                return System.Drawing.Color.White;

            /*Todos os docs estão anulados*/
            var anulado = linhasComDocumento.All(x => IdDocsAnulados.Contains(x.IDdoc, StringComparer.OrdinalIgnoreCase));
            // Grey only when every invoiced line's id is in the set; the Contains overload with
            // OrdinalIgnoreCase matches ignoring case.
            if (anulado)
                return System.Drawing.Color.FromArgb(204, 204, 204);

            /*Recebe os dados dos docs*/
            var LidsDoc = linhasComDocumento.Select(x => x.IDdoc.ToLower()).Distinct();
            // Both sides are lower-cased so matching ignores case; a document listed twice in docs
            // is counted twice below.
            var docsTodos = docs
                .Where(x => LidsDoc.Contains(x.IdDoc.ToLower()))
                .ToList();

            /*Devolve se não encontrar os docs*/
            if (docsTodos.Count == 0) return System.Drawing.Color.White;


            var todosPagos = docsTodos.All(x => x.Pendente == 0);
            if (todosPagos) return System.Drawing.Color.FromArgb(51, 204, 51);

            /* Verificar se existem pendentes e pagos */
            if (docsTodos.Count >= 1)
            {
                // A partly paid document (Pendente neither 0 nor exactly TotalDocumento) adds to
                // both counters, so it alone gives the mixed colour: Pendente 40 of 100 gives
                // nPagos 1 and nNaoPagos 1. If every document is fully unpaid, nPagos stays 0 and
                // the result is white.
                var nPagos = 0; var nNaoPagos = 0;
                foreach (var d in docsTodos)
                {
                    if (d.Pendente == 0) { nPagos++; continue; }      //Pago
                    else if (d.Pendente != d.TotalDocumento) { nPagos++; nNaoPagos++; continue; } //Meio pago
                    else nNaoPagos++;                                 //Não pago

                }
                if (nPagos > 0 && nNaoPagos > 0)
                    return System.Drawing.Color.FromArgb(255, 230, 179);
            }


            return System.Drawing.Color.White;
        }

        /// <summary>
        /// Método que insere os dados das faturas, caso existam em formato de string
        /// </summary>
        public void AtualizaInfoFaturas()
        {
            Faturas.Clear();           

            AtualizaNulosFatura();

            if (Linhas == null)
            {
                if (LinhaPrincipal.DescricaoDocumento != "")
                    Faturas.Add(LinhaPrincipal.DescricaoDocumento);
            }
            else
            {
                // Replaces the list with the distinct non-empty descriptions of Linhas in
                // first-seen order, then appends the principal's if new: lines "A", "", "A" with
                // principal "B" give A, B.
                Faturas = Linhas.FindAll(x => x.DescricaoDocumento != "").Select(y => y.DescricaoDocumento).Distinct().ToList();

                if (LinhaPrincipal.DescricaoDocumento != "" && !Faturas.Contains(LinhaPrincipal.DescricaoDocumento))
                    Faturas.Add(LinhaPrincipal.DescricaoDocumento);
            }
        }

        /// <summary>
        /// Turns null descriptions into "" on the principal and each line so callers can test
        /// invoicing with != ""; with a null LinhaPrincipal it returns before touching Linhas.
        /// </summary>
        public void AtualizaNulosFatura()
        {
            if (LinhaPrincipal == null) return;

            if (LinhaPrincipal.DescricaoDocumento == null)
                LinhaPrincipal.DescricaoDocumento = "";

            if (Linhas == null)
                return;

            foreach (LinhaAgenda l in Linhas)
            {
                if (l.DescricaoDocumento == null)
                    l.DescricaoDocumento = "";
            }
        }

        public double DevolveTotalFaturado()
        {
            double soma = 0;          

            AtualizaNulosFatura();

            if (Linhas == null)
            {
                if (LinhaPrincipal.DescricaoDocumento != "")
                    soma = LinhaPrincipal.Valor;
            }
            else
            {
                // The principal's Valor is added only when its description matches no line's:
                // lines A=10 and ""=5 with principal B=7 give 17, with principal A they give 10.
                soma = Linhas.FindAll(x => x.DescricaoDocumento != "").Sum(x => x.Valor);

                if (LinhaPrincipal.DescricaoDocumento != "" && !Linhas.Exists(x=>x.DescricaoDocumento == LinhaPrincipal.DescricaoDocumento))
                    soma += LinhaPrincipal.Valor;
            }

            return soma;
        }

        public double DevolveTotal()
        {
            double soma = 0;
            AtualizaNulosFatura();

            // With Linhas set, the principal's Valor is left out.
            if (Linhas == null)                
                soma = LinhaPrincipal.Valor;      
            else                
                soma = Linhas.Sum(x=>x.Valor);
            
            return soma;
        }

        /// <summary>
        /// Método que retorna uma string com os dados das faturas separadas pelo caracter separador
        /// </summary>
        /// <param name="CaracterSeparador"></param>
        /// <returns></returns>
        public string DaDescricaoFaturas(string CaracterSeparador)
        {
            AtualizaInfoFaturas();

            return string.Join(CaracterSeparador,Faturas);
        }

        /// <summary>
        /// With Linhas set only they are counted and the principal is ignored;
        /// DevQuantasFaltamFaturar mirrors this for empty descriptions.
        /// </summary>
        public int DevNumeroLinhasFaturadas() {
            AtualizaNulosFatura();

            if (Linhas == null)
            {
                if (LinhaPrincipal.DescricaoDocumento != "")
                    return 1;
                else return 0;
            }
            else return Linhas.FindAll(x => x.DescricaoDocumento != "").Count;
        }

        public int DevQuantasFaltamFaturar() {
            AtualizaNulosFatura();

            if (Linhas == null)
            {
                if (LinhaPrincipal.DescricaoDocumento == "")
                    return 1;
                else return 0;
            }
            else return Linhas.FindAll(x => x.DescricaoDocumento == "").Count;
        }

        /// <summary>
        /// A whitespace-only description or LinhaGuid counts as absent here; the group is editable
        /// only when it is not credit notes and no considered line is invoiced or has a LinhaGuid.
        /// </summary>
        public bool PodeEditar() {
            if (SaoNotasDeCredito)
                return false;

            if (Linhas == null)            
                return string.IsNullOrWhiteSpace(LinhaPrincipal.DescricaoDocumento) && string.IsNullOrWhiteSpace(LinhaPrincipal.LinhaGuid);
            
            if (Linhas.Exists(x => !string.IsNullOrWhiteSpace(x.DescricaoDocumento)))
                return false;

            return !Linhas.Exists(x => !string.IsNullOrWhiteSpace(x.LinhaGuid));
        }

        /// <summary>
        /// IsNullOrEmpty is used here, unlike PodeEditar, so a whitespace value counts as present.
        /// </summary>
        public bool TemLinhasEmEspera() {
            if (Linhas == null) {
                return string.IsNullOrEmpty(LinhaPrincipal.DescricaoDocumento) && !string.IsNullOrEmpty(LinhaPrincipal.LinhaGuid);
            } else {
                return Linhas.Exists(x => !string.IsNullOrEmpty(x.LinhaGuid) && string.IsNullOrEmpty(x.DescricaoDocumento));
            }
        }

        /// <summary>
        /// Only NC-flagged lines contribute their IdDocNC; Distinct compares ids case-sensitively.
        /// </summary>
        public List<string> GetListaIdsNotaCredito() {
            List<string> lIds = new List<string>();
            if (LinhaPrincipal.NC && !String.IsNullOrEmpty(LinhaPrincipal.IdDocNC))
                lIds.Add(LinhaPrincipal.IdDocNC);
            if (Linhas != null)
                lIds.AddRange(Linhas.FindAll(x => x.NC && !String.IsNullOrEmpty(x.IdDocNC)).Select(y => y.IdDocNC));

            return lIds.Distinct().ToList();
        }

        /// <summary>
        /// Takes IdDocNC whatever the NC flag and also IDdoc, in the order principal NC id,
        /// principal id, line NC ids, line ids, before removing repeats.
        /// </summary>
        public List<string> GetListaIdsDocumento()
        {
            List<string> lIds = new List<string>();

            if (!String.IsNullOrEmpty(LinhaPrincipal.IdDocNC))
                lIds.Add(LinhaPrincipal.IdDocNC);

            if (!String.IsNullOrEmpty(LinhaPrincipal.IDdoc))
                lIds.Add(LinhaPrincipal.IDdoc);

            if (Linhas != null)
            {
                lIds.AddRange(Linhas.FindAll(x => !String.IsNullOrEmpty(x.IdDocNC)).Select(y => y.IdDocNC));
                lIds.AddRange(Linhas.FindAll(x => !String.IsNullOrEmpty(x.IDdoc)).Select(y => y.IDdoc));
            }

            return lIds.Distinct().ToList();
        }

        public List<LinhaAgenda> GetLinhasSeparadas()
        {
            // Returns a new list, so adding or removing entries leaves Linhas unchanged; the
            // principal is included only when Linhas is null.
            List<LinhaAgenda> results = new List<LinhaAgenda>();

            if (Linhas == null)
                results.Add(LinhaPrincipal);
            else
            {
                results.AddRange(Linhas);
            }
            return results;
        }
    }
}
