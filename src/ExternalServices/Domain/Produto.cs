/*
 * Holds the core identifying data of an article: its numeric id, reference code, description,
 * family and subfamily.
 */
namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Representa a parte principal do artigo. Outros dados ficarão em tabelas diferentes
    /// </summary>
    public class Produto
    {        
        private int _idProduto;
        public int IdProduto
        {
            get { return _idProduto; }
            set { _idProduto = value; }
        }

        private string _codigoReferencia;
        public string CodigoReferencia
        {
            get { return _codigoReferencia; }
            set { _codigoReferencia = value; }
        }

        private string _descricao;
        public string Descricao
        {
            get { return _descricao; }
            set { _descricao = value; }
        }

        private string _familia;
        public string Familia
        {
            get { return _familia; }
            set { _familia = value; }
        }

        private string _subFamilia;
        public string SubFamilia
        {
            get { return _subFamilia; }
            set { _subFamilia = value; }
        }

        /// <summary>
        /// This is the only constructor, so every Produto must be created with all five values.
        /// They are copied unchanged with no checks, so null or empty strings are stored as given.
        /// The CodReferencia argument is stored in CodigoReferencia.
        /// </summary>
        public Produto(int IdProduto, string CodReferencia, string Descricao, string familia,string subFamilia)
        {
            this.IdProduto = IdProduto;
            this.CodigoReferencia = CodReferencia;
            this.Descricao = Descricao;
            this.Familia = familia;
            this.SubFamilia = subFamilia;
        }
    }
}
