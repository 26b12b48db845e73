/*
 * Log model for a pending document issue. It has the same four document fields and the same
 * description format as the other document-issue logs, and only HumanName differs.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	public class EmissaoPendente : IDesc
	{
		public string IDDoc { get; set; }
		public string TipoDoc { get; set; }
		public string Serie { get; set; }
		public string NumDoc { get; set; }
		/// <summary>
		/// IgnoreDataMember keeps the user id out of the serialized model.
		/// </summary>
		[IgnoreDataMember] public string IDUser { get; set; }

		public string HumanName { get { return "Emissão de documento pend"; } }

		public string GetDescricaoParaLog() { return $"IDDoc: {IDDoc}{System.Environment.NewLine}TipoDoc: {TipoDoc}{System.Environment.NewLine}Serie: {Serie}{System.Environment.NewLine}NumDoc: {NumDoc}"; }
	}
}
