/*
 * Holds the data of one payment note and the list of documents tied to it. The stored values are
 * plain properties. NomeDoc, DescricaoTipoDoc, TipoDocumento and IDReferencia have no backing
 * field: each read recomputes its value from stored fields through the static helpers further
 * down. Those helpers need no instance, so other code can build the same identifiers and names
 * from raw values. The nested DocumentoAssociado holds the values of each associated document.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class NotaPagamento
    {
        private string refIDdoc;
        private DateTime dataNota;
        private decimal valorPagar;
        private string nomeCliente;
        private string refDocumento;
        private string codigoCli;
        private string nifFaturacao;
        private DateTime createdOn;
        private string entidade;
        private string referencia;
        private string refSerieDoc;
        private int refNumDoc;
        private string refTipoDoc;
        /// <summary>
        /// Stays null after the parameterless constructor, since nothing here creates a list. The
        /// full constructor keeps the caller's list reference itself, so later changes to that list
        /// show through Documentos.
        /// </summary>
        private List<DocumentoAssociado> documentos;

        public string RefIDdoc { get => refIDdoc; set => refIDdoc = value; }
        public DateTime DataNota { get => dataNota; set => dataNota = value; }
        public decimal ValorPagar { get => valorPagar; set => valorPagar = value; }
        public string NomeCliente { get => nomeCliente; set => nomeCliente = value; }
        public string RefDocumento { get => refDocumento; set => refDocumento = value; }
        public string CodigoCli { get => codigoCli; set => codigoCli = value; }
        public string NifFaturacao { get => nifFaturacao; set => nifFaturacao = value; }
        public DateTime CreatedOn { get => createdOn; set => createdOn = value; }
        public string Entidade { get => entidade; set => entidade = value; }
        public string Referencia { get => referencia; set => referencia = value; }

        /// <summary>
        /// Recomputed on every read from RefDocumento. RefDocumento must be non-null, because
        /// GetNomeDoc calls StartsWith on it.
        /// </summary>
        public string NomeDoc
        {
            get
            {
                return GetNomeDoc(RefDocumento);
            }
        }

        public string DescricaoTipoDoc
        {
            get
            {
                return GetDescricaoTipoDoc();
            }
        }

        public string TipoDocumento
        {
            get
            {
                return GetTipoDocumento();
            }
        }

        /// <summary>
        /// Built from RefIDdoc on each read. For example, a RefIDdoc of "123" gives "NP_123".
        /// </summary>
        public string IDReferencia
        {
            get
            {
                return GetId(RefIDdoc);
            }
        }

        public string RefSerieDoc { get => refSerieDoc; set => refSerieDoc = value; }
        public int RefNumDoc { get => refNumDoc; set => refNumDoc = value; }
        public string RefTipoDoc { get => refTipoDoc; set => refTipoDoc = value; }
        public List<DocumentoAssociado> Documentos { get => documentos; set => documentos = value; }

        public NotaPagamento() { }
        /// <summary>
        /// Parameter order differs from the property order: RefTipoDoc comes before RefSerieDoc,
        /// and both are strings, so swapping them at a call site still compiles. The parameters
        /// share the property names, which is why each assignment uses this.
        /// </summary>
        public NotaPagamento(string RefIDdoc, DateTime DataNota, decimal ValorPagar, string NomeCliente, string RefDocumento, string CodigoCli, string RefTipoDoc, string RefSerieDoc, int RefNumDoc, string NifFaturacao, DateTime CreatedOn, string Entidade, string Referencia, List<DocumentoAssociado> Documentos)
        {
            this.RefIDdoc = RefIDdoc;
            this.DataNota = DataNota;
            this.ValorPagar = ValorPagar;
            this.NomeCliente = NomeCliente;
            this.RefDocumento = RefDocumento;
            this.CodigoCli = CodigoCli;
            this.RefSerieDoc = RefSerieDoc;
            this.RefTipoDoc = RefTipoDoc;
            this.RefNumDoc = RefNumDoc;
            this.NifFaturacao = NifFaturacao;
            this.CreatedOn = CreatedOn;
            this.Entidade = Entidade;
            this.Referencia = Referencia;
            this.Documentos = Documentos;
        }

        /// <summary>
        /// This fixed type code feeds both TipoDocumento and GetId, so changing it changes every
        /// IDReferencia produced.
        /// </summary>
        public static string GetTipoDocumento()
        {
            return "NP";
        }

        /// <summary>
        /// String concatenation treats null as empty, so a null IdDocumento yields "NP_" instead of
        /// throwing.
        /// </summary>
        public static string GetId(string IdDocumento)
        {
            return GetTipoDocumento() + "_" + IdDocumento;
        }

        /// <summary>
        /// Strips one leading "FAC " (with its space) and then prefixes the description. For
        /// example, "FAC A/15" becomes "A/15" and then "Nota de pagamento A/15". "NC 7" has no
        /// prefix and gives "Nota de pagamento NC 7". "FAC" without the space is kept as is. A null
        /// argument throws NullReferenceException at StartsWith.
        /// </summary>
        public static string GetNomeDoc(string RefDocumento)
        {
            string itemNome = RefDocumento;
            if (itemNome.StartsWith("FAC "))
                itemNome = itemNome.Remove(0, 4);

            return GetDescricaoTipoDoc() + " " + itemNome;
        }

        /// <summary>
        /// The same text is returned by DescricaoTipoDoc and used as the prefix in GetNomeDoc.
        /// </summary>
        public static string GetDescricaoTipoDoc()
        {
            return "Nota de pagamento";
        }

        /// <summary>
        /// Has only the ten-argument constructor and no parameterless one, so every instance must
        /// be given all its values at creation.
        /// </summary>
        public class DocumentoAssociado
        {
            private string nomeDocumento;
            private decimal valor;
            private string idDoc;
            private string entidade;
            private string tipoDoc;
            private string tipoDocExt;
            private string serie;
            private int numero;
            private string nIFEntidade;
            private string nomeEntidade;

            public string NomeDocumento { get => nomeDocumento; set => nomeDocumento = value; }
            public decimal Valor { get => valor; set => valor = value; }
            public string IdDoc { get => idDoc; set => idDoc = value; }
            public string Entidade { get => entidade; set => entidade = value; }
            public string TipoDoc { get => tipoDoc; set => tipoDoc = value; }
            public string TipoDocExt { get => tipoDocExt; set => tipoDocExt = value; }
            public string Serie { get => serie; set => serie = value; }
            public int Numero { get => numero; set => numero = value; }
            public string NIFEntidade { get => nIFEntidade; set => nIFEntidade = value; }
            public string NomeEntidade { get => nomeEntidade; set => nomeEntidade = value; }

            /// <summary>
            /// The argument order does not follow the field order: nifEntidade is fifth, ahead of
            /// tipoDoc, and numDoc sets Numero. Several neighbouring parameters are strings, so a
            /// misordered call still compiles.
            /// </summary>
            public DocumentoAssociado(string nomeDocumento, decimal valor, string idDoc, string entidade, string nifEntidade, string tipoDoc, string tipoDocExt, string serie, int numDoc, string nomeEntidade)
            {
                this.NomeDocumento = nomeDocumento;
                this.Valor = valor;
                this.IdDoc = idDoc;
                this.Entidade = entidade;
                this.NIFEntidade = nifEntidade;
                this.TipoDoc = tipoDoc;
                this.TipoDocExt = tipoDocExt;
                this.Serie = serie;
                this.Numero = numDoc;
                this.NomeEntidade = nomeEntidade;
            }
        }
    }
}
