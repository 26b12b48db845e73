/*
 * Log model that names a document by id, type, series and number. Each field goes on its own line,
 * with no newline after the last. AuxInseriuDocAgenda inherits this model and appends its own
 * lines to this description.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	public class Documento : IDesc
	{
		public string IDDoc { get; set; }
		public string TipoDoc { get; set; }
		public string Serie { get; set; }
		public string NumDoc { get; set; }
		/// <summary>
		/// IgnoreDataMember keeps the user id out of the serialized model.
		/// </summary>
		[IgnoreDataMember] public string IDUser { get; set; }
		public string HumanName { get { return "Documento"; } }
		public string GetDescricaoParaLog() { return $"IDDoc: {IDDoc}{System.Environment.NewLine}TipoDoc: {TipoDoc}{System.Environment.NewLine}Serie: {Serie}{System.Environment.NewLine}NumDoc: {NumDoc}"; }
	}
}
