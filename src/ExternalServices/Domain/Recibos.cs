/*
 * Holds a receipt's header data and its lines, and can recompute the total from the line values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.Domain
{
    public class Recibos
    {
        public string Id { get; set; }
        public string DescricaoDoc { get; set; }
        public DateTime DataDoc { get; set; }
        public double Total { get; set; }
        public string NifEntidade { get; set; }
        public List<LinhaRecibo> Linhas { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public string TipoDoc { get; set; }

        /// <summary>
        /// With no line list it returns 0 and leaves Total as it was. Otherwise it overwrites Total
        /// with the sum of the lines' Valor, so an empty list sets Total to 0.
        /// </summary>
        public double GetTotal()
        {
            if (Linhas == null) return 0;

            Total = Linhas.Sum(x => x.Valor);
            return Total;
        }
    }
}
