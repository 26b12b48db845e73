/*
 * Log model for voiding a document. The description writes IDDoc, TipoDoc, Serie, NumDoc and
 * Resultado one per line, with no newline after the last one.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	public class AnularDocumento : IDesc
	{
		public string IDDoc { get; set; }
		public string TipoDoc { get; set; }
		public string Serie { get; set; }
		public string NumDoc { get; set; }
		public string Resultado { get; set; }
		/// <summary>
		/// IgnoreDataMember keeps the user id out of the serialized model.
		/// </summary>
		[IgnoreDataMember] public string IDUser { get; set; }
		public string HumanName { get { return "Anulação de documento"; } }

		public string GetDescricaoParaLog()
		{
			// Unlike Documento, this adds Resultado as a fifth line.
			return
				$"IDDoc: {IDDoc}{System.Environment.NewLine}TipoDoc: {TipoDoc}{System.Environment.NewLine}Serie: {Serie}{System.Environment.NewLine}NumDoc: {NumDoc}{System.Environment.NewLine}Resultado: {Resultado}";
		}
	}
}
