/*
 * Keeps EmissaoFaturaRecibo's fields and description and only hides HumanName with a different
 * label.
 */
#region

#endregion

namespace Faturacao.Logs.Models
{
	public class EmissaoRecibo : EmissaoFaturaRecibo, IDesc
	{
		new public string HumanName { get { return "Emissão de recibo"; } }
	}
}
