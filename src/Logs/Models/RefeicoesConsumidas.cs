#region

using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	/// <summary>
	/// Log model for syncing consumed meals. Detalhes is a single preformatted string that is
	/// written after a "Detalhes: " prefix without any joining.
	/// </summary>
	public class RefeicoesConsumidas : IDesc
	{
		public string Detalhes { get; set; }
		[IgnoreDataMember] public string IDUser { get; set; }
		public string HumanName { get { return "Sinc. Refeicoes Consumidas SIGE"; } }

		public string GetDescricaoParaLog() { return $"Detalhes: {Detalhes}"; }
	}
}
