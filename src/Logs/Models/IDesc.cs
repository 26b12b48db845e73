namespace Faturacao.Logs.Models
{
	/// <summary>
	/// What a logged action tells about itself: its title, its description lines and the user who did it.
	/// </summary>
	public interface IDesc
	{
		string HumanName { get; }
		string IDUser { get; set; }
		string GetDescricaoParaLog();
	}
}
