/*
 * Holds one row of revenue statistics, with seven category columns, a general total, a reference,
 * a description, a flag and a pending value. The total is not kept in step with the columns on its
 * own. AtualizaTotalGeral recomputes it from the seven columns. The static summing helper fills a
 * target row with the column sums of a list and then calls it, so a totals row can be built from
 * detail rows.
 */
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.Domain
{
    public class EstatReceitasTipoEnsino
    {
        string _referencia;
        string _descricao;
        decimal _totalGeral;
        decimal _infantis;
        decimal _ciclo1;
        decimal _ciclo2;
        decimal _ciclo3;
        decimal _secundario;
        decimal _recorrente;
        decimal _outros;
        bool _linhaPagPorConta;
        decimal _valorPendente;

        public string Referencia { get => _referencia; set => _referencia = value; }
        public string Descricao { get => _descricao; set => _descricao = value; }
        public decimal TotalGeral { get => _totalGeral; set => _totalGeral = value; }
        public decimal Infantis { get => _infantis; set => _infantis = value; }
        public decimal Ciclo1 { get => _ciclo1; set => _ciclo1 = value; }
        public decimal Ciclo2 { get => _ciclo2; set => _ciclo2 = value; }
        public decimal Ciclo3 { get => _ciclo3; set => _ciclo3 = value; }
        public decimal Secundario { get => _secundario; set => _secundario = value; }
        public decimal Recorrente { get => _recorrente; set => _recorrente = value; }
        public decimal Outros { get => _outros; set => _outros = value; }
        public bool LinhaPagPorConta { get => _linhaPagPorConta; set => _linhaPagPorConta = value; }
        public decimal ValorPendente { get => _valorPendente; set => _valorPendente = value; }

        /// <summary>
        /// Text fields start as empty strings. The decimals start at 0 and the flag at false by
        /// language default.
        /// </summary>
        public EstatReceitasTipoEnsino()
        {
            Referencia = "";
            Descricao = "";
        }

        /// <summary>
        /// Copies every value as given. TotalGeral is stored as passed and is not checked against
        /// the category columns.
        /// </summary>
        public EstatReceitasTipoEnsino(string Referencia, string Descr, decimal TotalGeral, decimal Infantis, decimal Ciclo1,
            decimal Ciclo2, decimal Ciclo3, decimal Secund, decimal Recorrente, decimal Outros, bool LinhaPagPorConta, decimal ValorPendente)
        {
            this.Referencia = Referencia;
            this.Descricao = Descr;
            this.TotalGeral = TotalGeral;
            this.Infantis = Infantis;
            this.Ciclo1 = Ciclo1;
            this.Ciclo2 = Ciclo2;
            this.Ciclo3 = Ciclo3;
            this.Secundario = Secund;
            this.Recorrente = Recorrente;
            this.Outros = Outros;
            this.LinhaPagPorConta = LinhaPagPorConta;
            this.ValorPendente = ValorPendente;
        }


        public void AtualizaTotalGeral()
        {
            // ValorPendente is not part of the sum. For example, Infantis 10, Ciclo1 5 and every
            // other column 0 give TotalGeral 15.
            TotalGeral = Infantis + Ciclo1 + Ciclo2 + Ciclo3 + Secundario + Recorrente + Outros;
        }


        /// <summary>
        /// Overwrites only the seven category columns of Reg with their sums over Lista, and leaves
        /// Referencia, Descricao, LinhaPagPorConta and ValorPendente as they were. An empty list
        /// gives zeros. Reg is changed in place, never reassigned.
        /// </summary>
        public static void SomaColunasEstatisticasReceitas(ref EstatReceitasTipoEnsino Reg, List<EstatReceitasTipoEnsino> Lista)
        {
            Reg.Infantis = Lista.Sum(x => x.Infantis);
            Reg.Ciclo1 = Lista.Sum(x => x.Ciclo1);
            Reg.Ciclo2 = Lista.Sum(x => x.Ciclo2);
            Reg.Ciclo3 = Lista.Sum(x => x.Ciclo3);
            Reg.Secundario = Lista.Sum(x => x.Secundario);
            Reg.Recorrente = Lista.Sum(x => x.Recorrente);
            Reg.Outros = Lista.Sum(x => x.Outros);
            // Runs after the columns are summed, so the total reflects the new column values.
            Reg.AtualizaTotalGeral();
        }

    }
}
