/*
 * Records one billing-notice e-mail for a student's guardian, with the linked line ids, details
 * and any error. It supplies a display name and a multi-line text for logging through IDesc.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class AvisosFaturacaoEmail : IDesc
    {
        public List<int> IdsLinhaAg { get; set; }

        public string Detalhes { get; set; }

        /// <summary>
        /// Excluded from data-contract serialization, as are CriadoEm and CriadoPor below.
        /// </summary>
        [IgnoreDataMember]
        public string IDUser { get; set; }

        public string Email { get; set; }

        public int IdAluno { get; set; }

        public string Responsavel { get; set; }
        public string NomeAluno { get; set; }
        public int NumProcesso { get; set; }

        public string Erro { get; set; }

        [IgnoreDataMember]
        public DateTime CriadoEm { get; set; }
        [IgnoreDataMember]
        public string CriadoPor { get; set; }

        /// <summary>
        /// IdsLinhaAg starts as an empty list so ids can be added directly.
        /// </summary>
        public AvisosFaturacaoEmail()
        {
            this.Responsavel = "";
            NomeAluno = "";
            Detalhes = "";
            CriadoPor = "";
            Erro = "";
            Email = "";
            IdsLinhaAg = new List<int>();
        }

        public string HumanName
        {
            get
            {
                return "Avisos de faturação";
            }
        }

        /// <summary>
        /// Joins six labelled lines with Environment.NewLine and no trailing break; for NumProcesso
        /// 42 the first line is "Processo: 42".
        /// </summary>
        public string GetDescricaoParaLog()
        {
            return "Processo: " + NumProcesso + Environment.NewLine
                + "Aluno: " + NomeAluno + Environment.NewLine
                + "Responsável: " + this.Responsavel + Environment.NewLine
                + "E-mail: " + Email + Environment.NewLine
                + "Detalhes: " + Detalhes + Environment.NewLine
                + "Erro: " + Erro;
        }
    }
}
