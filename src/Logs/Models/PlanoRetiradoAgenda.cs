#region

using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	/// <summary>
	/// Log model for removing a plan from an agenda. The description has three labelled lines: plan
	/// id, agenda id and plan name, with no newline at the end.
	/// </summary>
	public class PlanoRetiradoAgenda : IDesc
	{
		public int IDPlano { get; set; }
		public int IdAgenda { get; set; }
		public string NomePlano { get; set; }
		/// <summary>
		/// IgnoreDataMember keeps the user id out of the serialized model.
		/// </summary>
		[IgnoreDataMember] public string IDUser { get; set; }
		public string HumanName { get { return "Plano retirado da agenda"; } }

		public string GetDescricaoParaLog() { return $"ID Plano: {IDPlano}{System.Environment.NewLine}ID Agenda: {IdAgenda}{System.Environment.NewLine}Nome Plano: {NomePlano}"; }
	}
}
