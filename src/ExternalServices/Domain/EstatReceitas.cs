/*
 * One row of revenue statistics for a reference: its description, the original, received and
 * pending amounts, the taxpayer number and the entity. The two constructors fill the same fields,
 * but neither sets Iddoc, which is set only through its property.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class EstatReceitas
    {
        private string _Referencia;
        private string _Descricao;
        private double _ValorOrig;
        private double _ValorRecebido;
        private double _ValorPendente;
        private string _NIF;
        private string _Entidade;

        public string Referencia
        {
            get { return _Referencia; }
            set { _Referencia = value; }
        }

        public string Descricao
        {
            get { return _Descricao; }
            set { _Descricao = value; }
        }

        public double ValorOrig
        {
            get { return _ValorOrig; }
            set { _ValorOrig = value; }
        }

        public double ValorRecebido
        {
            get { return _ValorRecebido; }
            set { _ValorRecebido = value; }
        }

        public double ValorPendente
        {
            get { return _ValorPendente; }
            set { _ValorPendente = value; }
        }

        /// <summary>
        /// The property name differs from the backing field _NIF and from the constructor parameter
        /// NIF; all three refer to the same value.
        /// </summary>
        public string NumContribuinte
        {
            get { return _NIF; }
            set { _NIF = value; }
        }

        public string Entidade
        {
            get { return _Entidade; }
            set { _Entidade = value; }
        }
        public string Iddoc
        {
            get { return _Iddoc; }
            set { _Iddoc = value; }
        }
        private string _Iddoc;


        /// <summary>
        /// Strings start empty and amounts at zero, but Iddoc stays null.
        /// </summary>
        public EstatReceitas()
        {
            Referencia = "";
            Descricao = "";
            ValorOrig = 0;
            ValorRecebido = 0;
            ValorPendente = 0;
            NumContribuinte = "";
            Entidade = "";
        }

        /// <summary>
        /// CodEntidade is stored in Entidade and NIF in NumContribuinte. ValorPendente is stored as
        /// passed and is not computed from the other two amounts. For example, passing 100, 40 and
        /// 70 keeps 70 as the pending amount rather than 60.
        /// </summary>
        public EstatReceitas(string Referencia, string Descricao, string CodEntidade, string NIF, double ValorOrig, double ValorRecebido, double ValorPendente)
        {
            this.Referencia = Referencia;
            this.Descricao = Descricao;
            this.ValorOrig = ValorOrig;
            this.ValorRecebido = ValorRecebido;
            this.ValorPendente = ValorPendente;
            this.NumContribuinte = NIF;
            this.Entidade = CodEntidade;
        }
    }
}
