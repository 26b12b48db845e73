/*
 * Log model for issuing a document. It has the same four document fields and the same description
 * format as Documento, and differs from it only in HumanName.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	public class EmissaoDocumento : IDesc
	{
		public string IDDoc { get; set; }
		public string TipoDoc { get; set; }
		public string Serie { get; set; }
		public string NumDoc { get; set; }
		/// <summary>
		/// IgnoreDataMember keeps the user id out of the serialized model.
		/// </summary>
		[IgnoreDataMember] public string IDUser { get; set; }
		public string HumanName { get { return "Emissão de documento"; } }
		public string GetDescricaoParaLog() { return $"IDDoc: {IDDoc}{System.Environment.NewLine}TipoDoc: {TipoDoc}{System.Environment.NewLine}Serie: {Serie}{System.Environment.NewLine}NumDoc: {NumDoc}"; }
	}
}
