using System;
using System.Linq;
using System.Runtime.Serialization;




namespace Faturacao.ExternalServices.Domain
{
    public class DocumentosHistorico
    {

        string _ID;
        string _Iddoc;
        string _Entidade;
        string _TipoDoc;
        int _NumDoc;
        DateTime _DataDoc;
        DateTime _DataVenc;
        DateTime _DataLiq;
        double _ValorTotal;
        double _ValorDesconto;
        string _ModoPag;
        string _CondPag;
        string _Serie;
        double _TotalIva;
        DateTime _DataUltimaActualizacao;
        DateTime _DataIntroducao;
        string _filial;
        bool _Anulado;
        string _NomeEnt;
        double _ValorPendente;
        string _NIF;
        string _Modulo;
        string _CAE;
        /// <summary>
        /// ReferenciaMB, _incobravel and _ValorAPagar have no constructor parameter, so they stay
        /// null, false or 0 until their properties are set.
        /// </summary>
        string _ReferenciaMB;
        bool _incobravel;
		double _ValorAPagar;




        /// <summary>
        /// Under DataContract only the properties marked DataMember are serialized; the private
        /// backing fields are not, and each DataMember Name sets the key used on the wire.
        /// </summary>
        [DataContract]
        public class SIGE
        {
            long _DocumentoID;
            string _DescricaoDocumento;
            string _CodigoTerceiro;
            string _CodigoTipoDocumento;
            int? _Num;
            DateTime? _Data;
            DateTime? _DataVencimento;
            double? _Total;
            string _SiglaSerie;
            DateTime? _UPD;
            DateTime? _DataCriacao;
            bool? _Anulado;
            string _NomeTerceiro;
            string _NIF;
            string _CAE;
            /// <summary>
            /// Unlike most members here, ValorPorPagar and DocumentoID are not nullable, so a
            /// payload that omits them leaves 0 instead of null.
            /// </summary>
            double _ValorPorPagar;
            string _ModoPagamento;
            long? _refModoPagamento;

  
            /// <summary>
            /// The wire key is "ID", not the property name, so renaming the property is safe but
            /// changing Name breaks the mapping.
            /// </summary>
            [DataMember(Name = "ID")]
            public long DocumentoID
            {
                get { return _DocumentoID; }
                set { _DocumentoID = value; }
            }

            [DataMember(Name = "DescricaoDocumento")]
            public string DescricaoDocumento
            {
                get { return _DescricaoDocumento; }
                set { _DescricaoDocumento = value; }
            }

            [DataMember(Name = "CodigoTerceiro")]
            public string CodigoTerceiro
            {
                get { return _CodigoTerceiro; }
                set { _CodigoTerceiro = value; }
            }

            [DataMember(Name = "CodigoTipoDocumento")]
            public string CodigoTipoDocumento
            {
                get { return _CodigoTipoDocumento; }
                set { _CodigoTipoDocumento = value; }
            }

            [DataMember(Name = "Num")]
            public int? Num
            {
                get { return _Num; }
                set { _Num = value; }
            }

            [DataMember(Name = "Data")]
            public DateTime? Data
            {
                get { return _Data; }
                set { _Data = value; }
            }

            [DataMember(Name = "DataVencimento")]
            public DateTime? DataVencimento
            {
                get { return _DataVencimento; }
                set { _DataVencimento = value; }
            }

            [DataMember(Name = "Total")]
            public double? Total
            {
                get { return _Total; }
                set { _Total = value; }
            }

            [DataMember(Name = "SiglaSerie")]
            public string SiglaSerie
            {
                get { return _SiglaSerie; }
                set { _SiglaSerie = value; }
            }


            [DataMember(Name = "UPD")]
            public DateTime? UPD
            {
                get { return _UPD; }
                set { _UPD = value; }
            }


            [DataMember(Name = "DataCriacao")]
            public DateTime? DataCriacao
            {
                get { return _DataCriacao; }
                set { _DataCriacao = value; }
            }


            [DataMember(Name = "Anulado")]
            public bool? Anulado
            {
                get { return _Anulado; }
                set { _Anulado = value; }
            }

            [DataMember(Name = "NomeTerceiro")]
            public string NomeTerceiro
            {
                get { return _NomeTerceiro; }
                set { _NomeTerceiro = value; }
            }

            [DataMember(Name = "NIF")]
            public string NIF
            {
                get { return _NIF; }
                set { _NIF = value; }
            }

            [DataMember(Name = "CAE")]
            public string CAE
            {
                get { return _CAE; }
                set { _CAE = value; }
            }

            [DataMember(Name = "ValorPorPagar")]
            public double ValorPorPagar
            {
                get { return _ValorPorPagar; }
                set { _ValorPorPagar = value; }
            }

            [DataMember(Name = "ModoPagamento")]
            public string ModoPagamento
            {
                get { return _ModoPagamento; }
                set { _ModoPagamento = value; }
            }

            /// <summary>
            /// The wire key keeps the lower-case spelling "refModoPagamento"; the payload must
            /// match it exactly.
            /// </summary>
            [DataMember(Name = "refModoPagamento")]
            public long? refModoPagamento
            {
                get { return _refModoPagamento; }
                set { _refModoPagamento = value; }
            }


            /// <summary>
            /// Copies the fields into the positional constructor. Num, Data, Total, DataCriacao and
            /// Anulado are read with .Value, so an instance missing any of them throws
            /// InvalidOperationException. Fields the source lacks are passed as "" or 0.
            /// </summary>
            public DocumentosHistorico ToDocumentoHistorico()
            {
                // A missing due date becomes DateTime.MinValue rather than null, because the
                // target property is a non-nullable DateTime.
                DateTime ddVenc = ((DataVencimento.HasValue) ? DataVencimento.Value : DateTime.MinValue);
                // ddLiq is passed in the DataUltimaActualizacao position of the constructor, so
                // UPD ends up as the last-update date. The DataLiq argument itself is
                // DateTime.MinValue.
                DateTime ddLiq = ((UPD.HasValue) ? UPD.Value : DateTime.MinValue);
                // The payment mode stored here is the numeric reference as text (for example 7
                // becomes "7"), or "" when it is absent. The ModoPagamento string is not used by
                // this method.
                string modoPag = ((refModoPagamento.HasValue) ? refModoPagamento.Value.ToString() : "");
                // Arguments are positional and must follow the constructor's parameter order: the
                // first argument is Id, which is left empty, and the second is Iddoc, which
                // receives DocumentoID.
                return new DocumentosHistorico("",
                                        this.DocumentoID.ToString(),
                                        this.CodigoTerceiro,
                                        this.CodigoTipoDocumento,
                                        this.Num.Value,
                                        this.Data.Value,
                                        ddVenc,
                                        DateTime.MinValue,
                                        this.Total.Value,
                                        (double)0,
                                        modoPag,
                                        "",
                                        this.SiglaSerie,
                                        (double)0,
                                        ddLiq,
                                        this.DataCriacao.Value,
                                        "",
                                        this.Anulado.Value,
                                        this.NomeTerceiro,
                                        this.ValorPorPagar,
                                        this.NIF,
                                        "",
                                        this.CAE);
            }

            /// <summary>
            /// Builds a pending-document row for the caller described by dadosAcesso. Total, Data
            /// and Num are read with .Value and throw if absent, and a null dadosAcesso fails when
            /// its Nif is read.
            /// </summary>
            public DocumentosPendentes ToDocumentoPendente(AcessoServico dadosAcesso)
            {
                // Normalizes a null NIF to "" on this instance itself, so the object keeps the
                // empty string after the call.
                if (string.IsNullOrEmpty(NIF)) NIF = "";
                string newCodigoTerceiro = this.CodigoTerceiro;
                // When the caller's access NIF is not in the shared hClientesVerPorCodigo
                // collection, the row's Nif holds the document's NIF. Otherwise it keeps the
                // third-party code.
                if (!Faturacao.Services.FaturacaoService.hClientesVerPorCodigo.Contains(dadosAcesso.Nif))
                    newCodigoTerceiro = NIF;

                DocumentosPendentes retDado = new DocumentosPendentes();
                retDado.IdDoc = this.DocumentoID.ToString();
                retDado.Documento = this.DescricaoDocumento;
                retDado.Total = this.Total.Value;
                // Pendente is assigned again at the end of the method, so the value that stands is
                // ValorPorPagar.
                retDado.Pendente = 0;
                retDado.DataDoc = this.Data.Value;
                // DataVenc gets MinValue when there is no due date, but DataVencStr below is "" in
                // that case, so the text field never shows MinValue.
                retDado.DataVenc = (!DataVencimento.HasValue) ? DateTime.MinValue : DataVencimento.Value;
                // The custom format uses literal hyphens with two-digit day and month, so day 5 of
                // month 3 prints as "05-03-" followed by the four-digit year.
                retDado.DataDocStr = retDado.DataDoc.ToString("dd-MM-yyyy");
                retDado.DataVencStr = ((!DataVencimento.HasValue) ? "" : retDado.DataVenc.ToString("dd-MM-yyyy"));
                // Nif holds whichever identifier was chosen above, while CodEntidade always keeps
                // the third-party code and NIFFaturacao always keeps the document NIF.
                retDado.Nif = newCodigoTerceiro;
                retDado.TipoDoc = this.CodigoTipoDocumento;
                retDado.Serie = this.SiglaSerie;
                retDado.Numero = this.Num.Value;
                retDado.ValorAPagar = 0;
                retDado.NomeCliente = this.NomeTerceiro;
                retDado.ModoPag = this.ModoPagamento;
                retDado.NomeEmpresa = "";
                retDado.CodEntidade = this.CodigoTerceiro;
                retDado.NIFFaturacao = this.NIF;
                // TemMultaPendente and Incobravel are always false here, and ValorAPagar and
                // NomeEmpresa are fixed at 0 and "". None of them comes from the SIGE payload.
                retDado.TemMultaPendente = false;
                retDado.Incobravel = false;
                retDado.Pendente = this.ValorPorPagar;
                return retDado;
            }
        }

        /// <summary>
        /// Leaves every field at its default: strings null, numbers 0, bools false, and dates equal
        /// to DateTime.MinValue, since that is default(DateTime).
        /// </summary>
        public DocumentosHistorico()
        {
        }

        /// <summary>
        /// Assigns every field through its property. ReferenciaMB, Incobravel and ValorAPagar are
        /// not parameters and keep their defaults.
        /// </summary>
        public DocumentosHistorico(string Id, string Iddoc, string Entidade, string TipoDoc, int NumDoc,
                                   DateTime DataDoc, DateTime DataVenc, DateTime DataLiq, double ValorTotal,
                                   double ValorDesconto, string ModoPag, string CondPag, string Serie,
                                   double TotalIva, DateTime DataUltimaActualizacao,
                                   DateTime DataIntroducao, string filial, bool Anulado, string NomeEnt,
                                   double ValorPendente, string NIF, string Modulo, string CAE)
        {
            this.ID = Id;
            this.Iddoc = Iddoc;
            this.Entidade = Entidade;
            this.TipoDoc = TipoDoc;
            this.NumDoc = NumDoc;
            this.DataDoc = DataDoc;
            this.DataVenc = DataVenc;
            this.DataLiq = DataLiq;
            this.ValorTotal = ValorTotal;
            this.ValorDesconto = ValorDesconto;
            this.ModoPag = ModoPag;
            this.CondPag = CondPag;
            this.Serie = Serie;
            this.TotalIva = TotalIva;
            this.DataUltimaActualizacao = DataUltimaActualizacao;
            this.DataIntroducao = DataIntroducao;
            this.filial = filial;
            this.Anulado = Anulado;
            this.NomeEnt = NomeEnt;
            this.ValorPendente = ValorPendente;
            this.NIF = NIF;
            this.Modulo = Modulo;
            this.CAE = CAE;
        }



        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public string Iddoc
        {
            get { return _Iddoc; }
            set { _Iddoc = value; }
        }

        public string Entidade
        {
            get { return _Entidade; }
            set { _Entidade = value; }
        }

        public string TipoDoc
        {
            get { return _TipoDoc; }
            set { _TipoDoc = value; }
        }

        public int NumDoc
        {
            get { return _NumDoc; }
            set { _NumDoc = value; }
        }

        public DateTime DataDoc
        {
            get { return _DataDoc; }
            set { _DataDoc = value; }
        }

        public DateTime DataVenc
        {
            get { return _DataVenc; }
            set { _DataVenc = value; }
        }

        public DateTime DataLiq
        {
            get { return _DataLiq; }
            set { _DataLiq = value; }
        }

        public double ValorTotal
        {
            get { return _ValorTotal; }
            set { _ValorTotal = value; }
        }

        public double ValorDesconto
        {
            get { return _ValorDesconto; }
            set { _ValorDesconto = value; }
        }

        public string ModoPag
        {
            get { return _ModoPag; }
            set { _ModoPag = value; }
        }

        public string CondPag
        {
            get { return _CondPag; }
            set { _CondPag = value; }
        }

        public string Serie
        {
            get { return _Serie; }
            set { _Serie = value; }
        }

        public double TotalIva
        {
            get { return _TotalIva; }
            set { _TotalIva = value; }
        }

        public DateTime DataUltimaActualizacao
        {
            get { return _DataUltimaActualizacao; }
            set { _DataUltimaActualizacao = value; }
        }

        public DateTime DataIntroducao
        {
            get { return _DataIntroducao; }
            set { _DataIntroducao = value; }
        }

        public string filial
        {
            get { return _filial; }
            set { _filial = value; }
        }

        public bool Anulado
        {
            get { return _Anulado; }
            set { _Anulado = value; }
        }

        public string NomeEnt
        {
            get { return _NomeEnt; }
            set { _NomeEnt = value; }
        }

        public double ValorPendente
        {
            get { return _ValorPendente; }
            set { _ValorPendente = value; }
        }

        public string NIF
        {
            get { return _NIF; }
            set { _NIF = value; }
        }

        public string Modulo
        {
            get { return _Modulo; }
            set { _Modulo = value; }
        }

        public string CAE
        {
            get { return _CAE; }
            set { _CAE = value; }
        }


        public string ReferenciaMB
        {
            get { return _ReferenciaMB; }
            set { _ReferenciaMB = value; }
        }

        public bool Incobravel
        {
            get { return _incobravel; }
            set { _incobravel = value; }
        }

		public double ValorAPagar
        {
            get { return _ValorAPagar; }
            set { _ValorAPagar = value; }
        }


        /// <summary>
        /// Concatenates type, series and number, so TipoDoc "FT", Serie "A" and NumDoc 12 give "FT
        /// A/12". A null TipoDoc or Serie concatenates as empty text, so a null TipoDoc gives "
        /// A/12".
        /// </summary>
        public string GetNomeDoc()
        {
            return this.TipoDoc + " " + this.Serie + "/" + this.NumDoc;
        }



    }

}
