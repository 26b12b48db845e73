/*
 * Log model for issuing an invoice-receipt, with four document fields written one per line.
 * EmissaoRecibo inherits this model and reuses these fields and this description.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	public class EmissaoFaturaRecibo : IDesc
	{
		public string IDDoc { get; set; }
		public string TipoDoc { get; set; }
		public string Serie { get; set; }
		public string NumDoc { get; set; }
		/// <summary>
		/// IgnoreDataMember keeps the user id out of the serialized model.
		/// </summary>
		[IgnoreDataMember] public string IDUser { get; set; }

		public string HumanName { get { return "Emissão de fatura recibo"; } }

		public string GetDescricaoParaLog() { return $"IDDoc: {IDDoc}{System.Environment.NewLine}TipoDoc: {TipoDoc}{System.Environment.NewLine}Serie: {Serie}{System.Environment.NewLine}NumDoc: {NumDoc}"; }
	}
}
