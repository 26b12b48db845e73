/*
 * Describes a list of column names, each wrapped in an Info object; both constructors avoid nulls,
 * starting with an empty list and an empty name.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ColunasLinhas
    {
        public List<Info> Colunas { get; set; }

        public ColunasLinhas()
        {
            Colunas = new List<Info>();
        }

        public class Info
        {
            public string Coluna { get; set; }

            public Info()
            {
                Coluna = "";
            }

            public Info(string nome)
            {
                Coluna = nome;
            }
        }
    }
}
