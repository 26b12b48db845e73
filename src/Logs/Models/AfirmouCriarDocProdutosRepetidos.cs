/*
 * Log model for confirming creation of a document with repeated products. Its description joins
 * the Detalhes strings with ", " after a "Detalhes: " prefix. IDUser is marked IgnoreDataMember,
 * so serializers that honour that attribute leave it out.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	public class AfirmouCriarDocProdutosRepetidos : IDesc
	{
		public List<string> Detalhes { get; set; }
		[IgnoreDataMember] public string IDUser { get; set; }
		public string HumanName { get { return "Afirmou criar documento com produtos repetidos"; } }

		public string GetDescricaoParaLog()
		{
			string DetalhesStr = "";
			// A null or empty list leaves the text as just "Detalhes: ". A list of "A" and "B"
			// gives "Detalhes: A, B".
			if (Detalhes != null && Detalhes.Count > 0)
				DetalhesStr = string.Join(", ", Detalhes);

			return $"Detalhes: {DetalhesStr}";
		}
	}
}
