#region

using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	/// <summary>
	/// Free-form log model whose human-readable name is the title given at construction. The
	/// description is just Descricao followed by a newline.
	/// </summary>
	public class Generalizado : IDesc
	{
		public string Descricao { get; set; }
		[IgnoreDataMember] public string IDUser { get; set; }
		/// <summary>
		/// The title is private and ignored for serialization, so it is available only through
		/// HumanName.
		/// </summary>
		[IgnoreDataMember] private string Titulo { get; set; }

		public Generalizado(string Titulo) { this.Titulo = Titulo; }
		/// <summary>
		/// Without a title, HumanName returns an empty string rather than null.
		/// </summary>
		public Generalizado() { Titulo = ""; }

		public string HumanName { get { return Titulo; } }

		public string GetDescricaoParaLog() { return $"Descricao: {Descricao}{System.Environment.NewLine}"; }
	}
}
