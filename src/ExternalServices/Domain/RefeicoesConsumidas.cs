/*
 * Groups a processo number and a TipoRefeicaoID with two counts, consumidas and Marcadas, and a
 * ComMulta flag. Values come from the five-argument constructor or, after the empty one, from the
 * setters, which apply no checks.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class RefeicoesConsumidas
    {
        private long _processo;
        private int _consumidas;
        private long _TipoRefeicaoID;
        private bool comMulta;

        private int _Marcadas;

        public long processo { get => _processo; set => _processo = value; }

        public int consumidas { get => _consumidas; set => _consumidas = value; }

        public long TipoRefeicaoID { get => _TipoRefeicaoID; set => _TipoRefeicaoID = value; }

        public bool ComMulta { get => comMulta; set => comMulta = value; }

        public int Marcadas { get => _Marcadas; set => _Marcadas = value; }

        public RefeicoesConsumidas() { }

        /// <summary>
        /// consumidas comes before marcadas. Both are int, so passing them in the wrong order
        /// compiles without error.
        /// </summary>
        public RefeicoesConsumidas(long processo, int consumidas, long TipoRefeicaoID, bool comMulta, int marcadas)
        {
            this.processo = processo;
            this.consumidas = consumidas;
            this.TipoRefeicaoID = TipoRefeicaoID;
            this.ComMulta = comMulta;
            this.Marcadas = marcadas;
        }
    }
}
