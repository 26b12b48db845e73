/*
 * Log model for confirming that a product was saved with a date outside the agenda's school year.
 * The description puts IdTabela, Descricao and Tipo on separate lines, and each line, including
 * the last, ends with Environment.NewLine.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	public class AfirmouGravarProdutoAnoLetivoDiferente : IDesc
	{
		public int IdTabela { get; set; }
		public string Descricao { get; set; }
		public string Tipo { get; set; }
		[IgnoreDataMember] public string IDUser { get; set; }

		public string HumanName { get { return "Afirmou adicionar produto com data fora do ano letivo da agenda"; } }

		public string GetDescricaoParaLog()
		{
			return
				$"IdTabela: {IdTabela}{System.Environment.NewLine}Descricao: {Descricao}{System.Environment.NewLine}Tipo: {Tipo}{System.Environment.NewLine}";
		}
	}
}
