/*
 * Defines the filter used to select documents and converts it, through ToSige, into the nested
 * SIGE shape where dates become nullable and IDs numeric. Alongside it sit small transfer types: a
 * pending-amount record, plain and generic Ok/Message responses, and a per-document processing
 * report row. Callers build DadosFiltro through one of four constructors, which differ in which
 * criteria they leave active.
 */
using Faturacao.Helpers;
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
	/// <summary>
	/// Pendente and TotalDocumento belong to the document named by IdDoc.
	/// </summary>
	public class ValorPendente
	{
		public string IdDoc { get; set; }
		/// <summary>
		/// Valor que ainda não foi liquidado
		/// </summary>
		public double Pendente { get; set; }

		public double TotalDocumento { get; set; }
	}
	public class SIGEResponse
	{
		public bool Ok { get; set; }
		public string Message { get; set; }
	}
	/// <summary>
	/// Same as SIGEResponse, with a typed payload in Value.
	/// </summary>
	public class SIGEResponse<T>
	{
		public bool Ok { get; set; }
		public string Message { get; set; }
		public T Value { get; set; }
	}

    /// <summary>
    /// One row per processed document, filled entirely through the constructor; Sucesso and
    /// Mensagem hold the outcome.
    /// </summary>
    public class RelatorioProcessamentoDocs
    {
        public int IdAgenda { get; set; }
        public DateTime DataProcessamento { get; set; }
        public string GUIDProcessamento { get; set; }
        public string IDDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public string Mensagem { get; set; }
        public string NomeCli { get; set; }
        public string NIF { get; set; }
        public bool Sucesso { get; set; }
        public DateTime DataDoc { get; set; }
        public string IDUtilizador { get; set; }
        public double TotalDocumento { get; set; }

        /// <summary>
        /// Parameters map one-to-one to the same-named properties; DataDoc comes fourth, before
        /// IDDoc, unlike the property order.
        /// </summary>
        public RelatorioProcessamentoDocs(int IdAgenda, DateTime DataProcessamento, string GUIDProcessamento, DateTime DataDoc, string IDDoc, string TipoDoc, string Serie, int NumDoc, string Mensagem, string NomeCli, string NIF, bool Sucesso, string IDUtilizador, double TotalDocumento)
        {
            this.IdAgenda = IdAgenda;
            this.DataProcessamento = DataProcessamento;
            this.GUIDProcessamento = GUIDProcessamento;
            this.DataDoc = DataDoc;
            this.IDDoc = IDDoc;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.Mensagem = Mensagem;
            this.NomeCli = NomeCli;
            this.NIF = NIF;
            this.Sucesso = Sucesso;
            this.IDUtilizador = IDUtilizador;
            this.TotalDocumento = TotalDocumento;
        }

        /// <summary>
        /// TipoDoc, Serie and NumDoc give, for example, "FT A/12".
        /// </summary>
        public string GetNomeDoc()
        {
            return TipoDoc + " " + Serie + "/" + NumDoc;
        }
    }


	public class DadosFiltro
	{
		/// <summary>
		/// Nenhum is the value every constructor but the full one sets.
		/// </summary>
		public enum DataPesquisa
		{
			DataDoc = 0,
			DataLiquidacao = 1,
			Nenhum = 2
		}
		#region [Propriedades]
		/// <summary>
		/// A lista de códigos de entidades (Pode ser a lista de alunos ou a lista de entidades)
		/// </summary>
		public List<string> LstEntidades { get; set; }
		/// <summary>
		/// A data de inicio de leitura dos documentos
		/// </summary>
		public DateTime DataInicio { get; set; }
		/// <summary>
		/// A data de fim de leitura de documentos
		/// </summary>
		public DateTime DataFim { get; set; }
		/// <summary>
		/// Indica se a lista de LstEntidades deve ser colocada a true, se estiver a ser utilizada
		/// </summary>
		public bool IgnorarLstEntidades { get; set; }
		/// <summary>
		/// A lista dos tipos de documentos selecionados
		/// </summary>
		public List<string> TiposDoc { get; set; }
		/// <summary>
		/// Lista de Ids de documentos a serem processados
		/// </summary>
		public List<string> LstIdsDoc { get; set; }
		/// <summary>
		/// Indica a data que queremos tornar como filtro
		/// </summary>
		public DataPesquisa TipoDataFiltrar { get; set; }
		#endregion

		#region [Construtores]
		/// <summary>
		/// Leaves TiposDoc and LstIdsDoc null and ignores entities; DataFim is the last day of the
		/// year current at construction, not at use.
		/// </summary>
		public DadosFiltro()
		{
			TipoDataFiltrar = DataPesquisa.Nenhum;
			LstEntidades = new List<string>();
			this.IgnorarLstEntidades = true;
			DataInicio = new DateTime(2000, 1, 1);
			DataFim = new DateTime(DateTime.Today.Year, 12, 31);
		}
		public DadosFiltro(List<string> LstEntidades, DateTime DataInicio, DateTime DataFim, bool IgnorarLstEntidades, List<string> TiposDoc, List<string> LstIdsDoc, DataPesquisa TipoDataFiltrar)
		{
			this.LstEntidades = LstEntidades;
			this.DataInicio = DataInicio;
			this.DataFim = DataFim;
			this.IgnorarLstEntidades = IgnorarLstEntidades;
			this.TiposDoc = TiposDoc;
			this.LstIdsDoc = LstIdsDoc;
			this.TipoDataFiltrar =  TipoDataFiltrar;
        }

        /// <summary>
        /// Same fixed date range as the default constructor; LstIdsDoc stays null unless given.
        /// </summary>
        public DadosFiltro(List<string> LstEntidades, bool IgnorarLstEntidades, List<string> TiposDoc, List<string> LstIdsDoc = null)
        {
            this.LstEntidades = LstEntidades;
            this.DataInicio = new DateTime(2000, 1, 1);
            this.DataFim = new DateTime(DateTime.Today.Year, 12, 31);
            this.IgnorarLstEntidades = IgnorarLstEntidades;
            this.TiposDoc = TiposDoc;
            this.LstIdsDoc = LstIdsDoc;
            this.TipoDataFiltrar = DataPesquisa.Nenhum;
        }

        /// <summary>
        /// Filters by document IDs only: entities are ignored and TiposDoc is null.
        /// </summary>
        public DadosFiltro(List<string> LstIdsDoc)
        {
            this.LstEntidades = new List<string>();
            this.DataInicio = new DateTime(2000, 1, 1);
            this.DataFim = new DateTime(DateTime.Today.Year, 12, 31);
            this.IgnorarLstEntidades = true;
            this.LstIdsDoc = LstIdsDoc;
            this.TiposDoc = null;
            this.TipoDataFiltrar = DataPesquisa.Nenhum;
        }
		#endregion

		/// <summary>
		/// Builds the SIGE form: IDs become longs, clients are passed only when present and not
		/// ignored, and dates are dropped when IDs are given. TipoDataFiltrar is not carried over.
		/// </summary>
		public SIGE ToSige()
		{
			List<long> lstLongs = null;
			List<string> lstClientes = null;
			if (LstIdsDoc != null)
			{
				lstLongs = new List<long>();
				foreach (string id in LstIdsDoc)
				{
					// Entries whose TryLong result is 0 are skipped.
					long lng = id.TryLong();
					if (lng == 0)
						continue;
					lstLongs.Add(lng);
				}
			}
			// An empty or ignored list becomes null, not an empty list, in the result.
			if (LstEntidades != null && LstEntidades.Count > 0 && !IgnorarLstEntidades)
				lstClientes = LstEntidades;

			DateTime? dtInicio = DataInicio;
			DateTime? dtFim = DataFim;

			// Tested on the list, not its contents: a LstIdsDoc whose entries all give 0 still
			// clears both dates and yields an empty ID list.
			if (lstLongs != null)
			{
				dtInicio = null;
				dtFim = null;
			}
			return new SIGE(lstClientes, dtInicio, dtFim, TiposDoc, lstLongs);
		}
		/// <summary>
		/// Nullable dates let ToSige omit the range when IDs drive the query.
		/// </summary>
		public class SIGE
		{
			public List<string> LstClientes { get; set; }
			public DateTime? DataInicio { get; set; }
			public DateTime? DataFim { get; set; }
			public List<string> TiposDoc { get; set; }
			public List<long> LstIdsDoc { get; set; }

			public SIGE(List<string> lstClientes, DateTime? dataInicio, DateTime? dataFim, List<string> tiposDoc, List<long> lstIdsDoc)
			{
				LstClientes = lstClientes;
				DataInicio = dataInicio;
				DataFim = dataFim;
				TiposDoc = tiposDoc;
				LstIdsDoc = lstIdsDoc;
			}
			/// <summary>
			/// Leaves every property null.
			/// </summary>
			public SIGE()
			{

			}
		}
	}
}
