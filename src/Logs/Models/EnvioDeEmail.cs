/*
 * Log model for sending an email to a client. It records the recipient, tax number, name, status,
 * error, date and the documents attached. Besides the log text, it exposes set checks over the
 * attached document ids. A caller can take GetIdsDocs from one log and pass it to ExisteAlgum or
 * ExisteTodos on another to compare the two. Those checks return false when either side is empty.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

#endregion

namespace Faturacao.Logs.Models
{
	public class EnvioDeEmail : IDesc
	{
		public string EmailPara { get; set; }
		public string NIF { get; set; }
		public string NomeCliente { get; set; }
		public string Estado { get; set; }
		public string Erro { get; set; }
		public DateTime Data { get; set; }
		public List<DocsEmail> Documentos { get; set; }
		[IgnoreDataMember] public string IDUser { get; set; }

		public string HumanName { get { return "Envio de email"; } }

		public string GetDescricaoParaLog()
		{
			string DocsStr = "";
			// With no documents the line reads "Documentos: ". Otherwise each entry is written as
			// "IDDoc: x, NumDoc: y", and the entries are separated by ", ".
			if (Documentos != null && Documentos.Count > 0)
				DocsStr =
					string.Join(", ", Documentos.Select(x => $"IDDoc: {x.IDDoc}, NumDoc: {x.NumDoc}"));

			return
				$"Email Para:{EmailPara}{System.Environment.NewLine}NIF: {NIF}{System.Environment.NewLine}Nome Cliente: {NomeCliente}{System.Environment.NewLine}Estado: {Estado}{System.Environment.NewLine}Erro: {Erro}{System.Environment.NewLine}Data: {Data}{System.Environment.NewLine}Documentos: {DocsStr}";
		}

		/// <summary>
		/// Documents with a null or empty IDDoc are skipped, and repeated ids collapse into one
		/// entry in the set.
		/// </summary>
		public HashSet<string> GetIdsDocs()
		{
			if (Documentos == null || Documentos.Count == 0)
				return new HashSet<string>();
			else
				return new HashSet<string>(Documentos.FindAll(x => !string.IsNullOrEmpty(x.IDDoc)).Select(x => x.IDDoc));
		}

		public bool ExisteAlgum(HashSet<string> ids)
		{
			// An empty id set or an email with no documents gives false, not a vacuous answer.
			if (ids.Count == 0 || Documentos == null || Documentos.Count == 0) return false;
			return Documentos.Any(x => ids.Contains(x.IDDoc));
		}

		public bool ExisteTodos(HashSet<string> ids)
		{
			if (ids.Count == 0 || Documentos == null || Documentos.Count == 0) return false;
			// This is true only if every attached document's IDDoc is in ids. For documents A and
			// B and ids {A}, ExisteAlgum is true but ExisteTodos is false.
			return Documentos.All(x => ids.Contains(x.IDDoc));
		}

		#region Nested type: DocsEmail

		public class DocsEmail
		{
			public string IDDoc { get; set; }
			public string NumDoc { get; set; }
		}

		#endregion
	}
}
