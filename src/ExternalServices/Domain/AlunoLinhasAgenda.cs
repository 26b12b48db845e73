/*
 * Carries one student's details and agenda lines as an XML-serializable object, with a helper
 * listing the line IDs.
 */
using Faturacao.DBASE.Models.Agenda;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Faturacao.ExternalServices.Domain
{
	public class AlunoLinhasAgenda
	{
		/// <summary>
		/// Order values, not declaration order, fix the element sequence: NomeAluno (3) comes first
		/// and Linhas (8) sits between IdAluno and EmailEnvio.
		/// </summary>
		[XmlElement(Order = 8)]
		public List<LinhaAgenda> Linhas { get; set; }
		[XmlElement(Order = 4)]
		public int Processo { get; set; }
		[XmlElement(Order = 3)]
		public string NomeAluno { get; set; }
		[XmlElement(Order = 5)]
		public string AnoEscolar { get; set; }
		[XmlElement(Order = 6)]
		public string Turma { get; set; }
		[XmlElement(Order = 7)]
		public int IdAluno { get; set; }
		[XmlElement(Order = 10)]
		public string EmailEnvio { get; set; }
		[XmlElement(Order = 11)]
		public string NomeResponsavel { get; set; }

		/// <summary>
		/// XmlSerializer needs a parameterless constructor; it leaves every property unset.
		/// </summary>
		public AlunoLinhasAgenda()
		{
		}


		public AlunoLinhasAgenda(int idAluno, int processo, string nomeAluno, string anoEscolar, string turma, string emailEnvio, string nomeResponsavel, List<LinhaAgenda> linhas)
		{
			NomeAluno = nomeAluno;
			Processo = processo;
			Linhas = linhas;
			AnoEscolar = anoEscolar;
			Turma = turma;
			IdAluno = idAluno;
			EmailEnvio = emailEnvio;
			NomeResponsavel = nomeResponsavel;
		}

		/// <summary>
		/// Keeps line order; throws if Linhas is null.
		/// </summary>
		public List<int> GetIdsLinhas()
		{
			return Linhas.Select(x => x.ID).ToList();
		}
	}
}
