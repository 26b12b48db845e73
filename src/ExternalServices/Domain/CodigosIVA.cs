using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// VAT code with rate, exemption reason and its code, used when documents are created and
    /// exported.
    /// </summary>
    public class CodigosIVA
    {
        /// <summary>
        /// Shape of a VAT entry from another source; only rate, id and name carry over, and
        /// exemption fields are left empty.
        /// </summary>
        public class SIGE
        {
            public double Value { get; set; }
            public long ID { get; set; }
            public string Name { get; set; }

            public CodigosIVA ToCodigosIVA()
            {
                // The numeric ID becomes the code text, e.g. ID 23 gives CodIva "23".
                return new CodigosIVA(this.ID.ToString(), this.Name, this.Value, "", "", "");
            }

            /// <summary>
            /// A null list yields an empty list, never null; each element is converted in order.
            /// </summary>
            public static List<CodigosIVA> ToCodigosIVA(List<SIGE> lst)
            {
                List<CodigosIVA> outLst = new List<CodigosIVA>();

                if (lst == null) return outLst;

                foreach (SIGE sg in lst)
                    outLst.Add(sg.ToCodigosIVA());

                return outLst;
            }
        }

        /// <summary>
        /// Ident do iva (todos os codigos de 2 chars REN, IS, TD, RE, ISE, UEX aceites ficaram a mostrar o mesmo iva tipo 0)
        /// </summary>
        private string _CodIva;
        /// <summary>
        /// Descrição do Iva
        /// </summary>
        private string _Descricao;
        /// <summary>
        /// Valor Taxa iva
        /// </summary>
        private double _Taxa;
        /// <summary>
        /// Congigurar motivo de isenção para iva = 0 (caso nao esteja confietado não é possivel ser selecionada quando é feito o tratamento e envio do sft para a AT)
        /// </summary>
        private string _MotivoIsencao;
        /// <summary>
        /// IVA(Do campo Tipo do cad de iva)
        /// </summary>
        private string _TipoTaxa;
        /// <summary>
        /// Codigo do Motivo de isenção
        /// </summary>
        private string _CodigoMotivoIsencao;

        public string CodIva
        {
            get { return _CodIva; }
            set { _CodIva = value; }
        }

        public string Descricao
        {
            get { return _Descricao; }
            set { _Descricao = value; }
        }

        public double Taxa
        {
            get { return _Taxa; }
            set { _Taxa = value; }
        }

        public string MotivoIsencao
        {
            get { return _MotivoIsencao; }
            set { _MotivoIsencao = value; }
        }

        public string TipoTaxa
        {
            get { return _TipoTaxa; }
            set { _TipoTaxa = value; }
        }

        public string CodigoMotivoIsencao
        {
            get { return _CodigoMotivoIsencao; }
            set { _CodigoMotivoIsencao = value; }
        }

        /// <summary>
        /// CodigosIVA constructor class
        /// </summary>
        public CodigosIVA()
        {
            // All strings start empty and the rate at zero, so a new instance reads as a zero-rate
            // code with no exemption reason.
            CodIva = "";
            Descricao = "";
            Taxa = 0;
            MotivoIsencao = "";
            TipoTaxa="";
            CodigoMotivoIsencao="";
        }

        /// <summary>
        /// Define novo CodIVA com os valores da class
        /// </summary>
        /// <param name="CodIVA"> Ident do iva (todos os codigos de 2 chars REN, IS, TD, RE, ISE, UEX aceites ficaram a mostrar o mesmo iva tipo 0)</param>
        /// <param name="Descricao">Descrição do Iva</param>
        /// <param name="Taxa">Valor Taxa</param>
        /// <param name="MotivoIsencao">Congigurar motivo de isenção para iva = 0 (caso nao esteja confietado não é possivel ser selecionada quando é feito o tratamento e envio do sft para a AT)</param>
        /// <param name="TipoTaxa">IVA(Do campo Tipo do cad de iva)</param>
        /// <param name="CodigoMotivoIsencao">Codigo do Motivo de isenção</param>
        public CodigosIVA(string CodIVA, string Descricao, double Taxa, string MotivoIsencao, string TipoTaxa, string CodigoMotivoIsencao)
        {
            this.CodIva = CodIVA;
            this.Descricao = Descricao;
            this.Taxa = Taxa;
            this.MotivoIsencao = MotivoIsencao;
            this.TipoTaxa = TipoTaxa;
            this.CodigoMotivoIsencao = CodigoMotivoIsencao;
        }
    }
}
