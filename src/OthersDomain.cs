using System;

namespace Faturacao
{
	/// <summary>
	/// Classe para mapear os motivos de isenção de iva.
	/// </summary>
    public class MotivosIsencaoIVA
    {
        /// <summary>
        /// Identificador do motivo
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Descrição do motivo
        /// </summary>
        public string Descricao { get; set; }

        /// <summary>
        /// Empty strings rather than null, so a motivo built without arguments can be read without
        /// null checks.
        /// </summary>
        public MotivosIsencaoIVA()
        {
            ID = "";
            Descricao = "";
        }

        /// <summary>
        /// Values are stored as given, with no check for null or empty.
        /// </summary>
        public MotivosIsencaoIVA(String _id, string _descricao)
        {
            ID = _id;
            Descricao = _descricao;
        }
    }

	/// <summary>
	/// Classe para mapear as taxas de iva possiveis.
	/// </summary>
    public class TaxaIVA
    {
        /// <summary>
        /// Identificador da taxa.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Descrição do texto de apresentação para o público.
        /// </summary>
        public string Descricao { get; set; }

        /// <summary>
        /// An ID of 0 and an empty description stand for a rate that has not been set.
        /// </summary>
        public TaxaIVA()
        {
            ID = 0;
            Descricao = "";
        }

        /// <summary>
        /// The ID and description are stored as given, with no range check on the ID.
        /// </summary>
        public TaxaIVA(int _id, string _descricao)
        {
            ID = _id;
            Descricao = _descricao;
        }
    }
}
