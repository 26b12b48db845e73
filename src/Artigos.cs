/*
 * Models a sales article with price, unit, VAT and family fields, and converts it to and from the
 * nested SIGE shape, which holds the codes as nullable numbers. Both Clone methods go through the
 * full constructor, so each copy carries only the fields that constructor takes, plus
 * IdPerfilFinanc in the static one. ToSIGE maps outward, parsing the string codes and inverting
 * Anulado into Activo; SIGE.ToArtigo maps back, turning the numbers into strings and deriving Iva
 * from Taxa.
 */
namespace Faturacao
{
    public class Artigos
    {
        public enum TipoDesconto
        {
            Nenhum,
            Alimentacao,               // 1
            Mensalidade                // 2
        }

        public int Id { get; set; }

        public string Descricao { get; set; }

        public string MotivoIsencao { get; set; }

        public string IvaTexto { get; set; }

        public int Iva { get; set; }

        public string Referencia { get; set; }

        public double Preco { get; set; }

        public string Unidade { get; set; }

        public bool IvaIncluido { get; set; }

        public string Familia { get; set; }

        public string SubFamilia { get; set; }

        public bool Anulado { get; set; }

        public string CodIva { get; set; }

        public double TaxaIva { get; set; }

        public string IdExterno { get; set; }

        public string IdPerfilFinanc { get; set; }

        public TipoDesconto TipoDesc { get; set; }

        /// <summary>
        /// Construtor do Artigo
        /// </summary>
        public Artigos()
        {
            // Text fields start as empty strings rather than null, IvaIncluido starts true and
            // TipoDesc starts as Nenhum; numeric fields keep zero, and IdExterno and
            // IdPerfilFinanc stay null.
            Descricao = "";
            MotivoIsencao = "";
            IvaTexto = "";
            Referencia = "";
            Unidade = "";
            IvaIncluido = true;
            Familia = "";
            SubFamilia = "";
            CodIva = "";
            TipoDesc = TipoDesconto.Nenhum;
        }

        public Artigos(int IdProduto, string Descricao, string Referencia, double Preco, int Iva, 
            string MotivoIse, string Unidade, bool IvaIncluido, string familia, string subfamilia, bool Anulado,
            string CodIva, double TaxaIva)
        {
            Id = IdProduto;
            this.Descricao = Descricao;
            this.Referencia = Referencia;
            this.Preco = Preco;
            this.Iva = Iva;
            // IvaTexto is the decimal text of Iva here, so 23 gives "23"; this constructor does
            // not set IdExterno, IdPerfilFinanc or TipoDesc.
            this.IvaTexto = Iva.ToString();
            this.MotivoIsencao = MotivoIse;
            this.Unidade = Unidade;
            this.IvaIncluido = IvaIncluido;
            this.Familia = familia;
            this.SubFamilia = subfamilia;
            this.Anulado = Anulado;
            this.CodIva = CodIva;
            this.TaxaIva = TaxaIva;
        }

        /// <summary>
        /// Cria um clone do objeto 
        /// </summary>
        /// <returns>
        /// Clone do Artigo
        /// </returns>
        public Artigos Clone()
        {
            // IdExterno, IdPerfilFinanc and TipoDesc are not copied, so the clone has them as
            // null, null and Nenhum; IvaTexto is rebuilt from Iva rather than copied.
            return new Artigos(this.Id, this.Descricao, this.Referencia, this.Preco, this.Iva, this.MotivoIsencao,
            this.Unidade, this.IvaIncluido, this.Familia, this.SubFamilia, this.Anulado, this.CodIva, this.TaxaIva);
        }

        /// <summary>
        /// Cria um clone do objeto passado por ArtigoExterno 
        /// </summary>
        /// <returns>
        /// Clone do ArtigoExterno
        /// </returns>
        public static Artigos Clone(ArtigoExterno Artigo)
        {
            // Copies IdPerfilFinanc from the external article too, but not IdExterno or TipoDesc.
            return new Artigos(Artigo.Id, Artigo.Descricao, Artigo.Referencia, Artigo.Preco, Artigo.Iva, Artigo.MotivoIsencao,
            Artigo.Unidade, Artigo.IvaIncluido, Artigo.Familia, Artigo.SubFamilia, Artigo.Anulado, Artigo.CodIva, Artigo.TaxaIva)
            { IdPerfilFinanc = Artigo.IdPerfilFinanc };
        }


        public SIGE ToSIGE(long produtoID)
        {
            int tipo = 1; //produto stockavel
            // Referencia becomes Codigo and Descricao fills both description fields. CodIva,
            // Familia and IdPerfilFinanc go through TryLongNull into nullable references, Activo
            // is the inverse of Anulado, and TaxaIva rather than Iva is passed as the rate.
            return new SIGE(Referencia, Descricao, Descricao, Unidade, tipo, Helpers.Utils.TryLongNull(CodIva), Helpers.Utils.TryLongNull(Familia),
                              Helpers.Utils.TryLongNull(IdPerfilFinanc), Preco, !Anulado, IvaIncluido, produtoID, this.TaxaIva);
        }

        public class SIGE
        {
            public string Codigo { get; set; }
            public string DescricaoCompleta { get; set; }
            public string Descricao { get; set; }
            public string Unidade { get; set; }
            public int Tipo { get; set; }
            public long? RefIva { get; set; }
            public long? RefFamilia { get; set; }
            public long? RefProdutoPlanoProfile { get; set; }
            public double PrecoBase { get; set; }
            public bool IvaIncluido { get; set; }
            public bool Activo { get; set; }
            public long ProdutoID { get; set; }
            public double? Taxa { get; set; }

            public SIGE(string codigo, string descricaoCompleta, string descricao,
                string unidade, int tipo, long? refIva, long? refFamilia, long? refProdutoPlanoProfile, double preco,
                bool ativo, bool ivaIncluido, long produtoId, double? taxa)
            {
                this.Codigo = codigo;
                this.DescricaoCompleta = descricaoCompleta;
                this.Descricao = descricao;
                this.Unidade = unidade;
                this.Tipo = tipo;
                this.RefIva = refIva;
                this.RefFamilia = refFamilia;
                this.RefProdutoPlanoProfile = refProdutoPlanoProfile;
                this.IvaIncluido = ivaIncluido;
                this.Activo = ativo;
                this.PrecoBase = preco;
                this.ProdutoID = produtoId;
                this.Taxa = taxa;
            }

            public SIGE()
            {

            }

            public Artigos ToArtigo(string idExterno)
            {
                // A missing Taxa counts as 0. Iva is the rate times 100 cast to int, which
                // truncates, so a Taxa of 0.25 gives 25 and a null Taxa gives 0.
                double taxa = Taxa.HasValue ? Taxa.Value : 0;
                int iva = (int) (taxa * 100);
                // Id is 0, and MotivoIsencao and SubFamilia are empty. A null RefFamilia or RefIva
                // becomes an empty string through Nullable ToString, and Anulado is the inverse of
                // Activo.
                var art = new Artigos(0, Descricao, Codigo, PrecoBase,
                    iva, "", Unidade, IvaIncluido, RefFamilia.ToString(), "", !Activo,
                    RefIva.ToString(), taxa)
                {
                    IdExterno = idExterno
                };
                // Without a plan profile reference, IdPerfilFinanc stays null.
                if (RefProdutoPlanoProfile.HasValue) art.IdPerfilFinanc = RefProdutoPlanoProfile.ToString();
                return art;
            }

        }

    }
}
