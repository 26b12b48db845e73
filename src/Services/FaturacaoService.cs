/*
 * Builds the grouped agenda lines used for invoicing an agenda, and holds NIF constants and static
 * NIF membership checks. DevLinhasAgendaAgrupada loads every line of the agenda and fetches the
 * sales documents they refer to. It fills in document and credit-note descriptions, then groups
 * the lines by plan, product and expected billing date. Credit-note lines are rebuilt as
 * negative-valued lines, grouped by the same key and appended after the ordinary groups, so
 * callers receive one list with the credit notes last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.DBASE.Services;
using Faturacao.DBASE.Models;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using Faturacao.ExternalServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Faturacao.Services {
public partial class FaturacaoService {

        public const string NIFDorbezo = "5417187526";
        public const string NIFMocambique = "600063500";
        public const string NIFGalnozo1 = "999999001";
        public const string NIFGalnozo = "5417150738";

        /// <summary>
        /// Returns true only when the NIF is in the hClientesVerPorCodigo collection; the result
        /// depends entirely on that collection's contents.
        /// </summary>
        public static bool IsNIF_NumProcessoCodigoCliente(string Nif) {
            return hClientesVerPorCodigo.Contains(Nif);
        }
        private object VERIFICAR_ISTO_SEMPRE_QUE_HOUVER_ESCOLA_NOVA;
        /// <summary>
        /// Indica se a empresa utiliza o módulo inovarsige
        /// </summary>
        public static bool UsaInovarSIGE(string nif) {
            // Same membership test against nifsUsamSIGE, so an unknown or null NIF yields whatever
            // Contains returns for that collection.
            return nifsUsamSIGE.Contains(nif);
        }

        public const string NIFSaoTome = "600087000";

        public const string NIFSaoTomeTeste1 = "600087001";
        public const string NIFSaoTomeTeste2 = "600087002";
        public const string NIFSaoTomeTeste3 = "600087003";

        public const string NIFIxbeTor = "5417331058";
        public const string NIFRalvoVan = "500224226";
        public const string NIFJalsaRa = "501670084";
        public const string NIFLanriRex = "506692663";
        public const string NIFWelteDex = "517392445";
        public const string NIFWelnoVex = "507358023";

        public const string NIFTalroMex = "511214758";

        public const string NIFPeldera = "509765238";
        public const string NIFLandaLor = "501354700";
        public const string NIFBralaTor = "508958393";
        public const string NIFColLordeTix = "5417120529";
        public const string NIFColLordeTix1 = "541712052";

        public const string CODPRODUTO_MULTAS = "PR0006";

private System.Collections.Generic.List<LinhaAgendaAgrupada> DevLinhasAgendaAgrupadaSemNC(Faturacao.DBASE.Models.Agenda.Agenda Agenda, List<LinhaAgenda> LinhasAgenda) {
System.Collections.Generic.List<LinhaAgendaAgrupada> lResult = new System.Collections.Generic.List<LinhaAgendaAgrupada>();



    // The grouping key joins plan, product and expected date with "#", e.g. plan 12, product 7 and
    // a date give "12#7#" followed by the date text; Distinct keeps one entry per key.
    List<string> lIdsChave = LinhasAgenda.Select(x => x.IdPlano + "#" + x.IdProduto + "#" + x.DataFaturacaoEsperada).Distinct().ToList();
using (System.Collections.Generic.List<string>.Enumerator enumChaves = lIdsChave.GetEnumerator()) { 
    while (enumChaves.MoveNext()) {
        string Chave = enumChaves.Current;
LinhaAgendaAgrupada linha = new LinhaAgendaAgrupada();
List<LinhaAgenda> lLinhasCurr = LinhasAgenda.FindAll(delegate(LinhaAgenda lAgenda) {
                    // Lines whose plan or expected date renders as an empty string are excluded
                    // here even though their key was listed, which is why a key can end up with no
                    // lines.
                    return !string.IsNullOrEmpty(lAgenda.IdPlano.ToString()) && !string.IsNullOrEmpty(lAgenda.DataFaturacaoEsperada.ToString()) && (lAgenda.IdPlano + "#" + lAgenda.IdProduto + "#" + lAgenda.DataFaturacaoEsperada) == Chave;
                });

                // Skips keys whose every line was excluded, so no empty group is added.
                if (lLinhasCurr.Count == 0) {
                    continue;
                }
                // Ordering by IdResponsavel makes the principal line the one with the lowest
                // responsible id, e.g. ids 3 and 0 give the line with 0.
                lLinhasCurr = lLinhasCurr.OrderBy(x => x.IdResponsavel).ToList();
                linha.LinhaPrincipal = lLinhasCurr.FirstOrDefault();

                // Linhas is filled only when there are several lines or any line has a
                // responsible; a single line with IdResponsavel 0 leaves Linhas unset and only
                // LinhaPrincipal is used.
                if (lLinhasCurr.Count > 1 || lLinhasCurr.Exists(x => x.IdResponsavel != 0))
                    linha.Linhas = lLinhasCurr;
lResult.Add(linha);
}
}

    return lResult;
}

/// <summary>
/// Obtem as LinhasAgenda agrupadas por plano , produto e data. Dentro de um plano , um produto pode estar associado 
/// a um ou mais responsáveis . Podia ser os dez responsáveis, ficamos com o Principal
/// </summary>
public List<LinhaAgendaAgrupada> DevLinhasAgendaAgrupada(Faturacao.DBASE.Models.Agenda.Agenda Agenda, string CnnIdent, bool Mocambique) {

   List<string> IdDocsToAdd = new List<string>();
    AgendaService srvAgenda = new AgendaService();
    List<LinhaAgenda> lLinhasAgendaAll = srvAgenda.GetLinhasAgendas(Agenda.ID);        
    // For Mocambique every referenced invoice and credit-note document is fetched; otherwise only
    // documents whose description is still empty are fetched.
    if (Mocambique) {
        IdDocsToAdd.AddRange(lLinhasAgendaAll.FindAll(x => !string.IsNullOrEmpty(x.IDdoc)).Select(y => y.IDdoc));
        IdDocsToAdd.AddRange(lLinhasAgendaAll.FindAll(x => !string.IsNullOrEmpty(x.IdDocNC)).Select(y => y.IdDocNC));
    }
	else {
        List<LinhaAgenda> lLinhasNaoCaptadas = lLinhasAgendaAll.FindAll(x=>string.IsNullOrEmpty(x.DescricaoDocumento) && !string.IsNullOrEmpty(x.IDdoc));
        List<LinhaAgenda> lLinhasNCNaoCaptadas = lLinhasAgendaAll.FindAll(x => string.IsNullOrEmpty(x.DescrNC) && !string.IsNullOrEmpty(x.IdDocNC));
        IdDocsToAdd.AddRange(lLinhasNaoCaptadas.Select(y => y.IDdoc));
        IdDocsToAdd.AddRange(lLinhasNCNaoCaptadas.Select(y => y.IdDocNC));
	}
    // Duplicate ids are removed before the lookup because many lines can share one document.
    IdDocsToAdd = IdDocsToAdd.Distinct().ToList();
    Dictionary<string, DocumentoDeVenda> lDocs = new Dictionary<string, DocumentoDeVenda>();
    // The document service is called only when there is at least one id; otherwise the dictionary
    // stays empty and no description is changed.
    if (IdDocsToAdd.Count > 0) {
        DocumentosGeralService SrvDocs = new DocumentosGeralService();
        lDocs = SrvDocs.GetDicIdDocumentoVenda(IdDocsToAdd);
    }
    // Descriptions are overwritten only for ids found in the dictionary, so lines whose document
    // was not returned keep their stored text.
    foreach (LinhaAgenda lCurr in lLinhasAgendaAll) {
		if (!string.IsNullOrEmpty(lCurr.IdDocNC) && lDocs.ContainsKey(lCurr.IdDocNC)) {
			lCurr.DescrNC = lDocs[lCurr.IdDocNC].GetDescricaoDoc();
		}
		if (!string.IsNullOrEmpty(lCurr.IDdoc) && lDocs.ContainsKey(lCurr.IDdoc)) {
			lCurr.DescricaoDocumento = lDocs[lCurr.IDdoc].GetDescricaoDoc();
		}
    }

    // All lines, including those flagged as credit notes, are grouped here as ordinary lines; the
    // credit-note groups are appended afterwards.
    List<LinhaAgendaAgrupada> lRes = DevLinhasAgendaAgrupadaSemNC(Agenda, lLinhasAgendaAll);
	

	lRes.AddRange(DevLinhasAgendaAgrupadaNC(Agenda, lLinhasAgendaAll, lDocs));
    return lRes;

}

/// <summary>
/// Agrupa as linhas NC de modo a que tenha um documento só para as NCs
/// </summary>
private List<LinhaAgendaAgrupada> DevLinhasAgendaAgrupadaNC(Faturacao.DBASE.Models.Agenda.Agenda Agenda, List<LinhaAgenda> LinhasAgenda, Dictionary<string, DocumentoDeVenda> DcIdDoc) {
    Faturacao.DBASE.Models.Agenda.Agenda lAgenda = new Faturacao.DBASE.Models.Agenda.Agenda(Agenda.ID, Agenda.AnoLetivo, Agenda.IdAluno, Agenda.NIF);

    // Only lines flagged NC are turned into credit-note lines.
    List<LinhaAgenda> lNcsCurr = LinhasAgenda.FindAll(x => x.NC);
    List<LinhaAgenda> lLinhasNC = new List<LinhaAgenda>();
foreach (LinhaAgenda ncCurr in lNcsCurr) {
    // Each credit-note line gets id 0, a new Guid and the credit-note date as its dates, with
    // ValorNC negated for the values; a ValorNC of 25 becomes -25.
    LinhaAgenda lCurr = new LinhaAgenda(0, ncCurr.AgendaID, ncCurr.IdPlano, ncCurr.IdProduto, ncCurr.NomeProd, ncCurr.Descricao, ncCurr.Referencia, ncCurr.Iva,
		ncCurr.DataPrevNC, -ncCurr.ValorNC, ncCurr.IdResponsavel, ncCurr.DataPrevNC, ncCurr.Desconto, "", ncCurr.PrSD, ncCurr.Quantidade, ncCurr.NC,
		-ncCurr.ValorNC, "", ncCurr.DataPrevNC, ncCurr.NC, "", ncCurr.DescrNC, ncCurr.TxDescontoNC,
		false, "", "", "", Guid.NewGuid().ToString(),
		ncCurr.DescrNC, "", ncCurr.PrecoUnitario, ncCurr.QuantVariavel);
    // IDdoc points at the credit-note document so the group refers to the note, not the original
    // invoice.
    lCurr.IDdoc = ncCurr.IdDocNC;
    lCurr.DescrNC = ncCurr.DescrNC;
    lCurr.DescricaoDocumento = ncCurr.DescrNC;
	// When the credit-note document was loaded, its current description replaces the stored
	// DescrNC.
	if (!string.IsNullOrEmpty(ncCurr.IdDocNC) && DcIdDoc.ContainsKey(ncCurr.IdDocNC)) {
		lCurr.DescrNC = DcIdDoc[ncCurr.IdDocNC].GetDescricaoDoc();
		lCurr.DescricaoDocumento = ncCurr.DescrNC;
	}
    lLinhasNC.Add(lCurr);
}
    // Grouping reuses the ordinary routine, so the key now uses the credit-note date instead of
    // the original expected date.
    List<LinhaAgendaAgrupada> lRes = DevLinhasAgendaAgrupadaSemNC(lAgenda, lLinhasNC);
// The flag lets consumers tell these groups apart from the ordinary groups in the combined list.
foreach (LinhaAgendaAgrupada lCurr in lRes) lCurr.SaoNotasDeCredito = true;
    return lRes;
}
  }
}
