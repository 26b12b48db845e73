/*
 * Holds one line of a document, with price, discount, quantity and VAT fields, an optional link to
 * the agenda line it came from, and a Clone that copies every property into a new instance.
 */
using Faturacao.DBASE.Models.Agenda;

namespace Faturacao.ExternalServices.Domain
{
	public class LinhasDocumento
	{
		public string Referencia { get; set; }
		public string Descricao { get; set; }
		public double Valor { get; set; }
		public int Iva { get; set; }
		public double Desconto { get; set; }
		public double Quantidade { get; set; }
		public bool IvaIncluido { get; set; }
		public string IDDoc { get; set; }
		public LinhaAgenda RefLinhaAgenda { get; set; }
		public string CodigoIva { get; set; }
		/// <summary>
		/// Preço sem desconto
		/// </summary>
		public double PrSD { get; set; }
		/// <summary>
		/// Se a linha é apenas um comentário, Qt = 0 PU = 0;
		/// </summary>
		public bool LinhaComentario { get; set; }
		public double TaxaIva { get; set; }
		public double PrecoUnitario { get; set; }
		public bool QuantVariavel { get; set; }
		
		/// <summary>
		/// IvaIncluido defaults to true and the string fields other than Referencia start empty, so
		/// Referencia stays null.
		/// </summary>
		public LinhasDocumento()
		{
			this.IvaIncluido = true;
			this.IDDoc = "";
			this.CodigoIva = "";
			this.Descricao = "";
		}
		/// <summary>
		/// Quantidade arrives as float and widens to double, and PrecoSemDesconto fills PrSD.
		/// LinhaComentario, TaxaIva, PrecoUnitario, QuantVariavel and RefLinhaAgenda keep their
		/// defaults.
		/// </summary>
		public LinhasDocumento(string Referencia, string Descricao, double Valor, int Iva, double Desconto, float Quantidade, bool IvaIncluido, double PrecoSemDesconto)
		{
			this.Referencia = Referencia;
			this.Descricao = Descricao;
			this.Valor = Valor;
			this.Iva = Iva;
			this.Desconto = Desconto;
			this.Quantidade = Quantidade;
			this.IvaIncluido = IvaIncluido;
			this.IDDoc = "";
			this.CodigoIva = "";
			this.PrSD = PrecoSemDesconto;
		}
		/// <summary>
		///	Clona a Linha do documento
		/// </summary>
		/// <returns>Retorna a linha clonada</returns>
		public LinhasDocumento Clone()
		{
			// All fifteen properties are copied one by one; RefLinhaAgenda is assigned as is
			// rather than cloned.
			LinhasDocumento linhaClone = new LinhasDocumento()
			{
				Referencia = this.Referencia,
				Descricao = this.Descricao,
				Valor = this.Valor,
				Iva = this.Iva,
				Desconto = this.Desconto,
				Quantidade = this.Quantidade,
				IvaIncluido = this.IvaIncluido,
				CodigoIva = this.CodigoIva,
				PrSD = this.PrSD,
				IDDoc = this.IDDoc,
				RefLinhaAgenda = this.RefLinhaAgenda,
				LinhaComentario = this.LinhaComentario,
				TaxaIva = this.TaxaIva,
				PrecoUnitario = this.PrecoUnitario,
				QuantVariavel = this.QuantVariavel
			};
			return linhaClone;
		}
	}
}
