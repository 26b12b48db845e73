/*
 * Log model for applying a plan to a list of student ids. The description gives the plan id on one
 * line and the ids joined by ", " on the next.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	public class AplicarPlano : IDesc
	{
		public int IDPlano { get; set; }
		public List<int> IdsAlunos { get; set; }
		[IgnoreDataMember] public string IDUser { get; set; }
		public string HumanName { get { return "Aplicar plano"; } }

		public string GetDescricaoParaLog()
		{
			string IdsStr = "";
			// A null or empty list leaves "IdsAlunos: " with nothing after it. The ids 3 and 7
			// give "IdsAlunos: 3, 7".
			if (IdsAlunos != null && IdsAlunos.Count > 0)
				IdsStr = string.Join(", ", IdsAlunos);

			return $"IDPlano: {IDPlano}{System.Environment.NewLine}IdsAlunos: {IdsStr}";
		}
	}
}
