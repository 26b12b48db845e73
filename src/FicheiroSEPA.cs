/*
 * Describes a SEPA file record whose MsgId is rebuilt from DataCriacao and Id by SetMsgId, which
 * both constructors call last.
 */
using System;

namespace Faturacao
{
	public class FicheiroSEPA
	{
		public int Id { get; set; }
		public string NomeFicheiro { get; set; }
		public DateTime DataCriacao { get; set; }
		public string MsgId { get; set; }
		public string PathFile { get; set; }

		public FicheiroSEPA()
		{
			NomeFicheiro = "";
			DataCriacao = new DateTime(1900, 1, 1);
			MsgId = "";
			PathFile = "";
			Id = 0;
			SetMsgId();
		}

		public FicheiroSEPA(int Id, string NomeFicheiro, DateTime DataCriacao, string PathFile)
		{
			this.Id = Id;
			this.NomeFicheiro = NomeFicheiro;
			this.DataCriacao = DataCriacao;
			this.MsgId = MsgId;
			this.PathFile = PathFile;
			SetMsgId();
		}
		/// <summary>
		/// The format is 14 timestamp digits, a hyphen and Id; later changes to DataCriacao or Id
		/// need another call.
		/// </summary>
		public void SetMsgId()
		{
			MsgId = DataCriacao.ToString("yyyyMMddHHmmss") + "-" + Id;
		}
	}
}
