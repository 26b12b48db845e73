/*
 * Holds one article record with its price, VAT data, family and status flags, kept in private
 * fields behind pass-through properties. An instance can be built empty, from explicit values, or
 * from a domain Artigos object. Both Clone methods go through the explicit-value constructor, so
 * each copy gets its IvaTexto rebuilt from Iva rather than copied from the source.
 */
using Faturacao.ExternalServices.Domain;

namespace Faturacao
{
    public class ArtigoExterno
    {
        int _Id;
        string _Descricao;
        string _MotivoIsencao;
        string _IvaTexto;
        int _Iva;
        string _Referencia;
        double _Preco;
        string _Unidade;
        bool _IvaIncluido;
        bool _EmUso;
        string _Familia;
        string _SubFamilia;
        bool _Anulado;
        string _CodIva;
        double _TaxaIva;
        string _IdPerfilFinanc;

        public int Id { get => _Id; set => _Id = value; }
        public string Descricao { get => _Descricao; set => _Descricao = value; }
        public string MotivoIsencao { get => _MotivoIsencao; set => _MotivoIsencao = value; }
        public string IvaTexto { get => _IvaTexto; set => _IvaTexto = value; }
        public int Iva { get => _Iva; set => _Iva = value; }
        public string Referencia { get => _Referencia; set => _Referencia = value; }
        public double Preco { get => _Preco; set => _Preco = value; }
        public string Unidade { get => _Unidade; set => _Unidade = value; }
        public bool IvaIncluido { get => _IvaIncluido; set => _IvaIncluido = value; }
        public bool EmUso { get => _EmUso; set => _EmUso = value; }
        public string Familia { get => _Familia; set => _Familia = value; }
        public string SubFamilia { get => _SubFamilia; set => _SubFamilia = value; }
        public bool Anulado { get => _Anulado; set => _Anulado = value; }
        public string CodIva { get => _CodIva; set => _CodIva = value; }
        public double TaxaIva { get => _TaxaIva; set => _TaxaIva = value; }
        public string IdPerfilFinanc { get => _IdPerfilFinanc; set => _IdPerfilFinanc = value; }

        /// <summary>
        /// Every string except Familia, SubFamilia and IdPerfilFinanc starts empty rather than
        /// null, and IvaIncluido starts true. The numbers and the other flags keep their zero or
        /// false defaults.
        /// </summary>
        public ArtigoExterno()
        {
            Descricao = "";
            MotivoIsencao = "";
            IvaTexto = "";
            Referencia = "";
            Unidade = "";
            IvaIncluido = true;
            CodIva = "";
        }

        /// <summary>
        /// Sets every field except IvaTexto and IdPerfilFinanc from its arguments, storing the
        /// MotivoIse argument as MotivoIsencao.
        /// </summary>
        public ArtigoExterno(int IdProduto, string Descricao, string Referencia, double Preco, int Iva, string MotivoIse, string Unidade,
                                bool IvaIncluido, bool EmUso, string familia, string subFamilia, bool Anulado, string CodIva,
                                double TaxaIva)
        {
            this.Id = IdProduto;
            this.Descricao = Descricao;
            this.Referencia = Referencia;
            this.Preco = Preco;
            this.Iva = Iva;
            // IvaTexto is derived from the integer rate, so an Iva of 23 gives "23". A text that
            // differs from the number cannot be passed through this constructor.
            this.IvaTexto = Iva.ToString();
            this.MotivoIsencao = MotivoIse;
            this.Unidade = Unidade;
            this.IvaIncluido = IvaIncluido;
            this.EmUso = EmUso;
            this.Familia = familia;
            this.SubFamilia = subFamilia;
            this.Anulado = Anulado;
            this.CodIva = CodIva;
            this.TaxaIva = TaxaIva;
        }

        /// <summary>
        /// Copies the domain article field by field and takes its IvaTexto as given rather than
        /// rebuilding it. The argument must not be null, since its properties are read without a
        /// check.
        /// </summary>
        public ArtigoExterno(Artigos _artigo)
        {
            this.Id = _artigo.Id;
            this.Descricao = _artigo.Descricao;
            this.Referencia = _artigo.Referencia;
            this.Preco = _artigo.Preco;
            this.Iva = _artigo.Iva;
            this.IvaTexto = _artigo.IvaTexto;
            this.MotivoIsencao = _artigo.MotivoIsencao;
            this.Unidade = _artigo.Unidade;
            this.IvaIncluido = _artigo.IvaIncluido;
            // EmUso is not read from the source: an article built this way always starts as not in
            // use.
            this.EmUso = false;
            this.SubFamilia = _artigo.SubFamilia;
            this.Familia = _artigo.Familia;
            this.Anulado = _artigo.Anulado;
            this.CodIva = _artigo.CodIva;
            this.TaxaIva = _artigo.TaxaIva;
            this.IdPerfilFinanc = _artigo.IdPerfilFinanc;
        }

        /// <summary>
        /// Returns a new instance through the explicit-value constructor, so the copy shares no
        /// reference with this one except the strings themselves.
        /// </summary>
        public ArtigoExterno Clone()
        {
            return new ArtigoExterno(Id, Descricao, Referencia, Preco, Iva, MotivoIsencao, Unidade,
                                    IvaIncluido, EmUso, Familia, SubFamilia, Anulado, CodIva, TaxaIva);
        }

        /// <summary>
        /// Static form of Clone that copies the given article. A null argument throws on the first
        /// property read.
        /// </summary>
        public static ArtigoExterno Clone(ArtigoExterno Artigo)
        {
            return new ArtigoExterno(Artigo.Id, Artigo.Descricao, Artigo.Referencia, Artigo.Preco, Artigo.Iva, Artigo.MotivoIsencao, Artigo.Unidade,
                                    Artigo.IvaIncluido, Artigo.EmUso, Artigo.Familia, Artigo.SubFamilia, Artigo.Anulado, Artigo.CodIva, Artigo.TaxaIva);
        }
    }
}
