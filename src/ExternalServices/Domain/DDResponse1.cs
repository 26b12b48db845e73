/*
 * Data classes for Newtonsoft.Json to deserialize a nested payment status report, from RootObject
 * down through Document, CstmrPmtStsRpt and the group, payment and per-transaction status blocks.
 * They hold no logic. Binding depends only on property names matching JSON keys. Any key missing
 * from the JSON leaves its property null, so callers reading deep paths must null-check each
 * level.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Holds no members of its own and serves only as a container for the nested types. Deserialize
    /// into DDResponse1.RootObject to get the whole tree.
    /// </summary>
    public class DDResponse1
    {
        /// <summary>
        /// Has no properties, so Newtonsoft skips whatever the "xml" key holds. RootObject.xml
        /// comes back as an empty instance, or null when the key is absent.
        /// </summary>
        public class Xml
        {
        }

        public class GrpHdr
        {
            public string MsgId { get; set; }
            /// <summary>
            /// Date-times here and in the other types stay as raw strings. Nothing parses them, so
            /// format checks fall to the caller.
            /// </summary>
            public string CreDtTm { get; set; }
        }

        public class Rsn
        {
            public string Prtry { get; set; }
        }

        public class StsRsnInf
        {
            public Rsn Rsn { get; set; }
        }

        public class NbOfTxsPerSts
        {
            /// <summary>
            /// Counts and control sums are typed as string. Newtonsoft stores a JSON number such as
            /// 3 as "3", and callers parse it before doing arithmetic.
            /// </summary>
            public string DtldNbOfTxs { get; set; }
            public string DtldSts { get; set; }
            public string DtldCtrlSum { get; set; }
        }

        public class OrgnlGrpInfAndSts
        {
            public string OrgnlMsgId { get; set; }
            public string OrgnlMsgNmId { get; set; }
            public string OrgnlCreDtTm { get; set; }
            public string OrgnlNbOfTxs { get; set; }
            public string OrgnlCtrlSum { get; set; }
            public StsRsnInf StsRsnInf { get; set; }
            public NbOfTxsPerSts NbOfTxsPerSts { get; set; }
        }

        /// <summary>
        /// Rsn, Rsn2 and Rsn3 are separate types even where their shapes match. A change to one
        /// affects only the level that uses it. Rsn3 alone carries Cd as well as Prtry.
        /// </summary>
        public class Rsn2
        {
            public string Prtry { get; set; }
        }

        public class StsRsnInf2
        {
            public Rsn2 Rsn { get; set; }
        }

        public class NbOfTxsPerSts2
        {
            public string DtldNbOfTxs { get; set; }
            public string DtldSts { get; set; }
            public string DtldCtrlSum { get; set; }
        }

        public class Rsn3
        {
            public string Cd { get; set; }
            public string Prtry { get; set; }
        }

        public class StsRsnInf3
        {
            public Rsn3 Rsn { get; set; }
        }

        public class Amt
        {
            /// <summary>
            /// Typed as object because its JSON shape is not fixed. A plain number or string
            /// arrives as a primitive such as long, double or string. A JSON object arrives as a
            /// JObject, which holds any nested value and attributes, so readers must handle both
            /// forms.
            /// </summary>
            public object InstdAmt { get; set; }
        }

        public class Othr
        {
            public string Id { get; set; }
        }

        public class PrvtId
        {
            public Othr Othr { get; set; }
        }

        public class Id
        {
            public PrvtId PrvtId { get; set; }
        }

        public class CdtrSchmeId
        {
            public Id Id { get; set; }
        }

        public class SvcLvl
        {
            public string Cd { get; set; }
        }

        public class LclInstrm
        {
            public string Cd { get; set; }
        }

        public class PmtTpInf
        {
            public SvcLvl SvcLvl { get; set; }
            public LclInstrm LclInstrm { get; set; }
            public string SeqTp { get; set; }
        }

        public class MndtRltdInf
        {
            public string MndtId { get; set; }
            public string DtOfSgntr { get; set; }
            public string AmdmntInd { get; set; }
        }

        public class Dbtr
        {
            public string Nm { get; set; }
        }

        public class Id2
        {
            public string IBAN { get; set; }
        }

        public class DbtrAcct
        {
            public Id2 Id { get; set; }
        }

        public class FinInstnId
        {
            public string BIC { get; set; }
        }

        public class DbtrAgt
        {
            public FinInstnId FinInstnId { get; set; }
        }

        public class FinInstnId2
        {
            public string BIC { get; set; }
        }

        public class CdtrAgt
        {
            public FinInstnId2 FinInstnId { get; set; }
        }

        public class PstlAdr
        {
            public string Ctry { get; set; }
        }

        public class Cdtr
        {
            public string Nm { get; set; }
            public PstlAdr PstlAdr { get; set; }
        }

        public class Id3
        {
            public string IBAN { get; set; }
        }

        public class CdtrAcct
        {
            public Id3 Id { get; set; }
        }

        public class OrgnlTxRef
        {
            public Amt Amt { get; set; }
            public string ReqdColltnDt { get; set; }
            public CdtrSchmeId CdtrSchmeId { get; set; }
            public PmtTpInf PmtTpInf { get; set; }
            public string PmtMtd { get; set; }
            public MndtRltdInf MndtRltdInf { get; set; }
            public Dbtr Dbtr { get; set; }
            public DbtrAcct DbtrAcct { get; set; }
            public DbtrAgt DbtrAgt { get; set; }
            public CdtrAgt CdtrAgt { get; set; }
            public Cdtr Cdtr { get; set; }
            public CdtrAcct CdtrAcct { get; set; }
        }

        public class TxInfAndSt
        {
            public string StsId { get; set; }
            public string OrgnlEndToEndId { get; set; }
            /// <summary>
            /// Uses StsRsnInf3 rather than StsRsnInf. A transaction-level reason can therefore
            /// carry Cd as well as Prtry.
            /// </summary>
            public StsRsnInf3 StsRsnInf { get; set; }
            public string AcctSvcrRef { get; set; }
            public OrgnlTxRef OrgnlTxRef { get; set; }
        }

        public class OrgnlPmtInfAndSts
        {
            public string OrgnlPmtInfId { get; set; }
            public string OrgnlNbOfTxs { get; set; }
            public string OrgnlCtrlSum { get; set; }
            public StsRsnInf2 StsRsnInf { get; set; }
            public NbOfTxsPerSts2 NbOfTxsPerSts { get; set; }
            /// <summary>
            /// Newtonsoft needs a JSON array here. A single transaction written as a bare object
            /// fails to deserialize, and an absent key leaves the list null rather than empty.
            /// </summary>
            public List<TxInfAndSt> TxInfAndSts { get; set; }
        }
        public class CstmrPmtStsRpt
        {
            public GrpHdr GrpHdr { get; set; }
            public OrgnlGrpInfAndSts OrgnlGrpInfAndSts { get; set; }
            public OrgnlPmtInfAndSts OrgnlPmtInfAndSts { get; set; }
        }

        public class Document
        {
            public CstmrPmtStsRpt CstmrPmtStsRpt { get; set; }
        }

        public class RootObject
        {
            /// <summary>
            /// Lower-case name still binds, because Newtonsoft matches property names to keys
            /// without regard to case.
            /// </summary>
            public Xml xml { get; set; }
            public Document Document { get; set; }
        }
    }

}
