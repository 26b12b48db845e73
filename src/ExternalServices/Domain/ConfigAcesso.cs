/*
 * Holds a document series record (document type code, series, validity dates, AT code,
 * communication state) and converts it to and from two flatter SIGE series shapes. ToSIGECompleto
 * turns the series' type code into a SIGE document kind through a static dictionary, which is
 * built from an AcessoServico on the first call and returned unchanged after that.
 * ToSIGESimplificado and SIGEsimplificado.ToSerieDocs copy fields in each direction, passing the
 * communication state as its integer value. The file also defines a start/end date pair and a
 * document/order id pair.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
namespace Faturacao.ExternalServices.Domain
{
	[Serializable]
	public class SeriesDocs
	{
		/// <summary>
		/// Only these five strings start empty. CAEsugerido, IdExterno, CodigoAT, RespostaComAT and
		/// Modulo stay null, and both dates keep default(DateTime).
		/// </summary>
		public SeriesDocs()
		{
			this.TipoDoc = "";
			this.DescricaoFiscal = "";
			this.Descricao = "";
			this.Serie = "";
			this.DescricaoSerie = "";
		}
		/// <summary>
		/// IdExterno, RespostaComAT, Inativa and Modulo keep their defaults here, and EstadoCom
		/// starts as 0, which is NaoComunicada. Callers such as ToSerieDocs set them afterwards
		/// with an object initializer.
		/// </summary>
		public SeriesDocs(
		   string tipoDoc,
		   string descricaoFiscal,
		   string descricao,
		   string serie,
		   DateTime dataInicial,
		   DateTime dataFinal,
		   string descricaoSerie,
		   string caeSugerido,
		   string codigoAT
		)
		{
			this.TipoDoc = tipoDoc;
			this.DescricaoFiscal = descricaoFiscal;
			this.Descricao = descricao;
			this.Serie = serie;
			this.DataFinal = dataFinal;
			this.DataInicial=dataInicial;
			this.DescricaoSerie = descricaoSerie;
			this.CAEsugerido = caeSugerido;
			this.CodigoAT = codigoAT;
		}
		
		/// <summary>
		/// Tipo de documento do Invar
		/// EX: "FA"
		/// </summary>
		public string TipoDoc { get; set; }
		/// <summary>
		/// Descrição fiscal do tipo de documento
		/// EX:" Fatura / Factura" , neste caso seria para a FA
		/// </summary>
		public string DescricaoFiscal { get; set; }
		/// <summary>
		/// Descrição do tipo de documento
		/// EX:"Venda a Dinheiro" , neste caso seria para a FA
		/// </summary>
		public string Descricao { get; set; }
		/// <summary>
		/// Serie é
		/// EX: "A" 
		/// </summary>
		public string Serie { get; set; }
		public DateTime DataFinal { get; set; }
		
		
		public DateTime DataInicial { get; set; }
		
		public string DescricaoSerie { get; set; }
		public string CAEsugerido { get; set; }
		
		public string IdExterno { get; set; }
		
		public string CodigoAT { get; set; }
		
		public string RespostaComAT { get; set; }
		
		public bool Inativa { get; set; }
		
		/// <summary>
		/// Cast to and from int when crossing to SIGEsimplificado and SIGEcompleto.
		/// </summary>
		public EstadoComunicacao EstadoCom { get; set; }
		
		public string Modulo { get; set; }
		
		public enum EstadoComunicacao
		{
			Todos = -1,
			NaoComunicada = 0,
			Ativa = 1,
			Anulada = 2,
			Finalizada = 3,
			
		}
		public string GetDescricaoEstadoComunicacao()
		{
			return GetDescricaoEstadoComunicacao (this.EstadoCom);
		}
		
		public static string GetDescricaoEstadoComunicacao(EstadoComunicacao estado)
		{
			string ret="Todos";
			switch (estado) {
				case EstadoComunicacao.Todos:
					ret="Todos";
					break;
				case EstadoComunicacao.NaoComunicada:
					ret="Não comunicada";
					break;
				case EstadoComunicacao.Ativa:
					ret="Ativa";
					break;
				case EstadoComunicacao.Anulada:
					ret="Anulada";
					break;
				case EstadoComunicacao.Finalizada:
					ret="Finalizada";
					break;
			}
			return ret;
		}
		
		public static Dictionary<EstadoComunicacao, string> GetEstadosComunicacao()
		{
			Dictionary<EstadoComunicacao,string> ret = new Dictionary<EstadoComunicacao, string>();
			ret [EstadoComunicacao.Todos] = GetDescricaoEstadoComunicacao (EstadoComunicacao.Todos);
			ret [EstadoComunicacao.NaoComunicada] = GetDescricaoEstadoComunicacao (EstadoComunicacao.NaoComunicada);
			ret [EstadoComunicacao.Ativa] = GetDescricaoEstadoComunicacao (EstadoComunicacao.Ativa);
			ret [EstadoComunicacao.Anulada] = GetDescricaoEstadoComunicacao (EstadoComunicacao.Anulada);
			ret [EstadoComunicacao.Finalizada] = GetDescricaoEstadoComunicacao (EstadoComunicacao.Finalizada);
			return ret;
		}
		
		
		
		/// <summary>
		/// Null until the first GetTipoDocInovar_SIGE call. Setting it back to null makes the next
		/// call rebuild it.
		/// </summary>
		public static Dictionary<string, SIGE.TiposDoc> _tipoDocInovar_SIGE = null;
		/// <summary>
		/// After the first build, the AcessoServico passed in later is ignored and the same
		/// instance is returned. Keys are CodTipoDoc from TipoDocs and Documento from TipoDocsCC,
		/// all in one dictionary. The blocks run in order and each assignment overwrites, so a code
		/// found in several lists keeps the kind from the last block. For example, a code listed as
		/// Fatura in TipoDocs and with Natureza "D" in TipoDocsCC ends up as DocumentoInterno.
		/// </summary>
		public static Dictionary<string, SIGE.TiposDoc> GetTipoDocInovar_SIGE(AcessoServico acesso)
		{
			if (_tipoDocInovar_SIGE != null)
				return _tipoDocInovar_SIGE;
			_tipoDocInovar_SIGE = new Dictionary<string, SIGE.TiposDoc>();
			// Fatura here and FaturaRecibo below both map to Factura_a_Cliente.
			var tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.Fatura);
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.Factura_a_Cliente;
			}
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.NotaCredito);
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.Nota_de_Credito;
			}
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.NotaDebito);
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.Nota_de_Debito;
			}
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.Recibo);
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.Recibo;
			}
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.Adiantamento);
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.Reciboadiantamento;
			}
			// DocInterno types are split on Natureza: "D" becomes DocumentoInterno and "C" becomes
			// DocumentoInternoEstorno. Any other Natureza is left out of the map.
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.DocInterno && x.Natureza=="D");
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.DocumentoInterno;
			}
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.DocInterno && x.Natureza=="C");
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.DocumentoInternoEstorno;
			}
			// RegularizacaoAdiantamento maps to Recibo, the same kind as Recibo, not
			// Reciboadiantamento.
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.RegularizacaoAdiantamento);
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.Recibo;
			}
			
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.FaturaRecibo);
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.Factura_a_Cliente;
			}
			// TipoDocsCC entries are keyed by Documento and use the same Natureza split as
			// DocInterno.
			var tipoDocList = acesso.TipoDocsCC.FindAll(x=>x.Natureza=="D");
			foreach (var item in tipoDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.Documento] = SIGE.TiposDoc.DocumentoInterno;
			}
			tipoDocList = acesso.TipoDocsCC.FindAll(x=>x.Natureza=="C");
			foreach (var item in tipoDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.Documento] = SIGE.TiposDoc.DocumentoInternoEstorno;
			}
			
			
			//PagamentoCliente
			
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.PagamentoCliente);
			// PagamentoCliente types map to Restituicao.
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.Restituicao;
			}
			
			
			//Proforma
			tiposDocList = acesso.TipoDocs.FindAll(x => x.TipoIdent == Faturacao.ExternalServices.TipoDoc.Proforma);
			// Proforma types map to FaturaProforma.
			foreach (var item in tiposDocList) {
				var tipoDoc = item;
				_tipoDocInovar_SIGE [tipoDoc.CodTipoDoc] = SIGE.TiposDoc.FaturaProforma;
			}
			
			return _tipoDocInovar_SIGE;
		}
		
		/// <summary>
		/// The caller supplies the Id. Codigo is passed as "" and refTipoDocumento as null. A
		/// DataFinal of 1900-01-01 becomes DateTime.MaxValue in the SIGEsimplificado constructor.
		/// </summary>
		public SeriesDocs.SIGEsimplificado ToSIGESimplificado(long id)
		{
			var sigeSerie = new SIGEsimplificado (id, this.DescricaoSerie,
				this.Serie, "", this.DataInicial, this.DataFinal,
				this.TipoDoc, null, this.CodigoAT,(int)this.EstadoCom);
			return sigeSerie;
		}
		
		/// <summary>
		/// A TipoDoc not found in the map gives Indefinido (-1000), and a null TipoDoc makes
		/// ContainsKey throw ArgumentNullException. The other values are fixed: id 0, Demo false,
		/// Activa true, FimActivo true, Copias 1 and IsFaturaSimplificada false.
		/// </summary>
		public SIGEcompleto ToSIGECompleto(AcessoServico acesso)
		{
			
			
			var dic=GetTipoDocInovar_SIGE (acesso);
			
			
			SIGE.TiposDoc tipoDocumento=SIGE.TiposDoc.Indefinido; 
			if (dic.ContainsKey (this.TipoDoc))
				tipoDocumento = dic [this.TipoDoc];
			var sigeSerie = new SIGEcompleto (0, null, this.DescricaoSerie,
				this.Serie, false, true, null, null, this.DataInicial, this.DataFinal,
				true, null, null, 1, false, tipoDocumento, this.TipoDoc, this.CodigoAT,(int)this.EstadoCom);
			return sigeSerie;
		}
		
		public class SIGEsimplificado
		{
			public long Id { get; set; }
			public string Nome { get; set; }
			public string Sigla { get; set; }
			public string Codigo { get; set; }
			public DateTime? DataInicio { get; set; }
			public DateTime? DataFim { get; set; }
			public string TipoDocumento { get; set; }
			public long? refTipoDocumento { get; set; }
			
			public string CodigoValidacao { get; set; }
			
			public int EstadoComunicacaoAT { get; set; }
			public SIGEsimplificado(long id, string nome, string sigla, string codigo, DateTime? datainicio,
				DateTime? datafim, string tipoDocumento, long? refTipoDocumento,
				string codigoValidacao, int estadoComunicacao)
			{
				this.Id = id;
				this.Nome = nome;
				this.Sigla = sigla;
				this.Codigo = codigo;
				this.DataInicio = datainicio;
				this.DataFim = datafim;
				// Treats a missing end date or 1900-01-01 as open-ended. For example, datafim
				// 1900-01-01 becomes 9999-12-31 23:59:59.9999999.
				if (!DataFim.HasValue || DataFim.Value == new DateTime (1900,1,1) )
					DataFim = DateTime.MaxValue;
				this.TipoDocumento = tipoDocumento;
				this.CodigoValidacao = codigoValidacao;
				this.EstadoComunicacaoAT = estadoComunicacao;
			}
			
			/// <summary>
			/// DataFim is still null at this point, so it is always set to
			/// DateTime.MaxValue.Date.AddYears(-1), which is 9998-12-31. This differs from the
			/// other constructor's DateTime.MaxValue, and a later assignment to DataFim replaces
			/// it.
			/// </summary>
			public SIGEsimplificado()
			{
				if (!DataFim.HasValue || DataFim.Value == new DateTime (1900,1,1) )
					DataFim = DateTime.MaxValue.Date.AddYears (-1);
			}
			
			public SeriesDocs ToSerieDocs(string idExterno)
			{
				var ret = new SeriesDocs (TipoDocumento, Nome, Nome, Sigla, DataInicio.Value, DataFim.Value, Nome, "", CodigoValidacao)
				{IdExterno=idExterno,
				 EstadoCom=(SeriesDocs.EstadoComunicacao)this.EstadoComunicacaoAT
				};
				return ret;
			}
			
		}
		
		/// <summary>
		/// Full series record built by ToSIGECompleto. TiposDocumento holds the mapped SIGE kind,
		/// and CodigoDocumento keeps the original type code.
		/// </summary>
		public class SIGEcompleto
		{
			public long TipoDocumentoSerieID { get; set; }
			public long? refTipoDocumento { get; set; }
			public string Nome { get; set; }
			public string Sigla { get; set; }
			public bool? Demo { get; set; }
			public bool Activa { get; set; }
			public long? refEstablecimento { get; set; }
			public string NomeEstabelecimento { get; set; }
			public DateTime? DataInicio { get; set; }
			public DateTime? DataFim { get; set; }
			public bool FimActivo { get; set; }
			public long? refEntidade { get; set; }
			public long? refSerieNaoSimplificada { get; set; }
			public int? Copias { get; set; }
			public SIGE.TiposDoc TiposDocumento { get; set; }
			public string CodigoDocumento { get; set; }
			
			public bool IsFaturaSimplificada{ get; set; }
			
			public string CodigoValidacao{ get; set; }
			public int EstadoComunicacaoAT { get; set; }
			public SIGEcompleto()
			{
			}
			
			public SIGEcompleto(long tipoDocumentoSerieID, long? refTipoDocumento, string nome,
				string sigla, bool? demo, bool ativa, long? refEstablecimento,
				string nomeEstabelecimento, DateTime? dataInicio, DateTime? dataFim,
				bool fimActivo, long? refEntidade, long? refSerieNaoSimplificada,
				int? copias, bool isFaturaSimplificada, SIGE.TiposDoc tiposDocumentoEnum, 
                string codigoTipoDocumento, string codigoValidacao, int estadoAT)
			{
				this.TipoDocumentoSerieID = tipoDocumentoSerieID;
				this.refTipoDocumento = refTipoDocumento;
				this.Nome = nome;
				this.Sigla = sigla;
				this.Demo = demo;
				this.Activa = ativa;
				this.refEstablecimento = refEstablecimento;
				this.NomeEstabelecimento = nomeEstabelecimento;
				this.DataInicio = dataInicio;
				this.DataFim = dataFim;
				this.FimActivo = fimActivo;
				this.refEntidade = refEntidade;
				this.refSerieNaoSimplificada = refSerieNaoSimplificada;
				this.Copias = copias;
				this.IsFaturaSimplificada = isFaturaSimplificada;
				this.TiposDocumento = tiposDocumentoEnum;
				this.CodigoDocumento = codigoTipoDocumento;
				this.CodigoValidacao = codigoValidacao;
				this.EstadoComunicacaoAT = estadoAT;
			}
			
		}
		
		public class SIGE
		{
			public SIGE()
			{
			}
			
			/// <summary>
			/// These numbers are the SIGE document kinds. Indefinido marks type codes that
			/// GetTipoDocInovar_SIGE did not map.
			/// </summary>
			public enum TiposDoc
			{
				Factura_a_Cliente=2,
				FacturaSimplificada=3,
				Recibo=6,
				Nota_de_Credito=7,
				Nota_de_Debito=8,
				Restituicao=24,
				Reciboadiantamento=25,
				Indefinido=-1000,
				DocumentoInterno=26,
				DocumentoInternoEstorno=27,
				FaturaProforma=38
				
			}
		}
		
	}
	
	
	
	/// <summary>
	/// The constructor assigns both dates without checking that DataInicio comes before DataFim.
	/// </summary>
	public class PeriodoDatas
	{
		public DateTime DataInicio { get; set; }
		public DateTime DataFim { get; set; }
		public PeriodoDatas(DateTime DataInicio,DateTime DataFim)
		{
			this.DataInicio=DataInicio;
			this.DataFim=DataFim;
		}
	}
	
	/// <summary>
	/// Pairs a document id with an order id, both as strings. The parameterless constructor leaves
	/// both null.
	/// </summary>
	public class OrdemDocumentoVenda
	{
		public string IdDoc { get; set; }
		public string IdOrdem { get; set; }
		public OrdemDocumentoVenda()
		{
		}
		public OrdemDocumentoVenda(string IdDoc,string IdOrdem)
		{
			this.IdDoc=IdDoc;
			this.IdOrdem=IdOrdem;
		}
		
	}

}
