/*
 * Declares a tree of nested data classes rooted at RootObject. RootObject holds a CstmrPmtStsRpt,
 * which holds one GrpHdr, one OrgnlGrpInfAndSts and one OrgnlPmtInfAndSts. That last part holds a
 * list of TxInfAndSt, each with an OrgnlTxRef that fans out into eleven nested holders and two
 * strings. No class has a constructor or initializer, so every reference, string and list property
 * starts null until assigned, and reading a deep value needs a null check at each step. Leaf
 * values, including counts, sums and dates, are kept as strings, and the only amount is typed
 * object.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// The outer class has no members of its own and only groups the nested types, which outside
    /// code names as DDResponse.RootObject and so on.
    /// </summary>
    public class DDResponse
    {
        /// <summary>
        /// CreDtTm is a string, not a DateTime, so no format is checked when it is set, and
        /// comparing or sorting by time needs parsing first.
        /// </summary>
        public class GrpHdr
        {
            private string msgId;

            public string MsgId
            {
                get { return msgId; }
                set { msgId = value; }
            }
            private string creDtTm;

            public string CreDtTm
            {
                get { return creDtTm; }
                set { creDtTm = value; }
            }
        }

        /// <summary>
        /// Rsn and Rsn2 have the same single Prtry string but are separate types, so one cannot be
        /// assigned where the other is expected; StsRsnInf uses Rsn and StsRsnInf2 uses Rsn2.
        /// </summary>
        public class Rsn
        {
            private string prtry;

            public string Prtry
            {
                get { return prtry; }
                set { prtry = value; }
            }
        }

        public class StsRsnInf
        {
            private Rsn rsn;

            public Rsn Rsn
            {
                get { return rsn; }
                set { rsn = value; }
            }
        }

        /// <summary>
        /// OrgnlNbOfTxs and OrgnlCtrlSum are strings, so checking them against an actual list
        /// length or a sum of amounts means parsing them first, and a non-numeric or empty value is
        /// not rejected here.
        /// </summary>
        public class OrgnlGrpInfAndSts
        {
            private string orgnlMsgId;

            public string OrgnlMsgId
            {
                get { return orgnlMsgId; }
                set { orgnlMsgId = value; }
            }
            private string orgnlMsgNmId;

            public string OrgnlMsgNmId
            {
                get { return orgnlMsgNmId; }
                set { orgnlMsgNmId = value; }
            }
            private string orgnlNbOfTxs;

            public string OrgnlNbOfTxs
            {
                get { return orgnlNbOfTxs; }
                set { orgnlNbOfTxs = value; }
            }
            private string orgnlCtrlSum;

            public string OrgnlCtrlSum
            {
                get { return orgnlCtrlSum; }
                set { orgnlCtrlSum = value; }
            }
            private StsRsnInf stsRsnInf;

            public StsRsnInf StsRsnInf
            {
                get { return stsRsnInf; }
                set { stsRsnInf = value; }
            }
        }

        public class Rsn2
        {
            private string prtry;

            public string Prtry
            {
                get { return prtry; }
                set { prtry = value; }
            }
        }

        public class StsRsnInf2
        {
            private Rsn2 rsn;

            public Rsn2 Rsn
            {
                get { return rsn; }
                set { rsn = value; }
            }
        }

        /// <summary>
        /// Rsn3 carries a Cd string instead of Prtry and is the reason type reached from each
        /// TxInfAndSt. Reasons under a transaction are therefore read from Cd, while those under
        /// OrgnlGrpInfAndSts and OrgnlPmtInfAndSts are read from Prtry.
        /// </summary>
        public class Rsn3
        {
            private string cd;

            public string Cd
            {
                get { return cd; }
                set { cd = value; }
            }
        }

        public class StsRsnInf3
        {
            private Rsn3 rsn;

            public Rsn3 Rsn
            {
                get { return rsn; }
                set { rsn = value; }
            }
        }

        /// <summary>
        /// InstdAmt is typed object, so it may hold a number, a string or a nested object depending
        /// on what assigned it, and consumers must test its runtime type before using it as an
        /// amount.
        /// </summary>
        public class Amt
        {
            private object instdAmt;

            public object InstdAmt
            {
                get { return instdAmt; }
                set { instdAmt = value; }
            }
        }

        public class Othr
        {
            private string id;

            public string Id
            {
                get { return id; }
                set { id = value; }
            }
        }

        public class PrvtId
        {
            private Othr othr;

            public Othr Othr
            {
                get { return othr; }
                set { othr = value; }
            }
        }

        /// <summary>
        /// Id is the object form reached through CdtrSchmeId, going from Id to PrvtId to Othr to
        /// the Othr.Id string, while Id2 and Id3 are unrelated flat holders of a single IBAN
        /// string.
        /// </summary>
        public class Id
        {
            private PrvtId prvtId;

            public PrvtId PrvtId
            {
                get { return prvtId; }
                set { prvtId = value; }
            }
        }

        public class CdtrSchmeId
        {
            private Id id;

            public Id Id
            {
                get { return id; }
                set { id = value; }
            }
        }

        public class PmtTpInf
        {
            private string seqTp;

            public string SeqTp
            {
                get { return seqTp; }
                set { seqTp = value; }
            }
        }

        public class MndtRltdInf
        {
            private string mndtId;

            public string MndtId
            {
                get { return mndtId; }
                set { mndtId = value; }
            }
            /// <summary>
            /// Like ReqdColltnDt and CreDtTm, DtOfSgntr is a plain string, so its format is
            /// whatever the assigner supplied.
            /// </summary>
            private string dtOfSgntr;

            public string DtOfSgntr
            {
                get { return dtOfSgntr; }
                set { dtOfSgntr = value; }
            }
        }

        public class RmtInf
        {
            private string ustrd;

            public string Ustrd
            {
                get { return ustrd; }
                set { ustrd = value; }
            }
        }

        public class Dbtr
        {
            private string nm;

            public string Nm
            {
                get { return nm; }
                set { nm = value; }
            }
        }

        /// <summary>
        /// Id2 and Id3 are identical in shape, but DbtrAcct uses Id2 and CdtrAcct uses Id3, so
        /// values move between them only by copying the IBAN string.
        /// </summary>
        public class Id2
        {
            private string iBAN;

            public string IBAN
            {
                get { return iBAN; }
                set { iBAN = value; }
            }
        }

        public class DbtrAcct
        {
            private Id2 id;

            public Id2 Id
            {
                get { return id; }
                set { id = value; }
            }
        }

        public class FinInstnId
        {
            private string bIC;

            public string BIC
            {
                get { return bIC; }
                set { bIC = value; }
            }
        }

        public class DbtrAgt
        {
            private FinInstnId finInstnId;

            public FinInstnId FinInstnId
            {
                get { return finInstnId; }
                set { finInstnId = value; }
            }
        }

        /// <summary>
        /// Same shape as FinInstnId but a distinct type, used by CdtrAgt while DbtrAgt uses
        /// FinInstnId.
        /// </summary>
        public class FinInstnId2
        {
            private string bIC;

            public string BIC
            {
                get { return bIC; }
                set { bIC = value; }
            }
        }

        public class CdtrAgt
        {
            private FinInstnId2 finInstnId;

            public FinInstnId2 FinInstnId
            {
                get { return finInstnId; }
                set { finInstnId = value; }
            }
        }

        public class Cdtr
        {
            private string nm;

            public string Nm
            {
                get { return nm; }
                set { nm = value; }
            }
        }

        public class Id3
        {
            private string iBAN;

            public string IBAN
            {
                get { return iBAN; }
                set { iBAN = value; }
            }
        }

        public class CdtrAcct
        {
            private Id3 id;

            public Id3 Id
            {
                get { return id; }
                set { id = value; }
            }
        }

        /// <summary>
        /// Each of the thirteen properties is independent and may be null. Nothing links Dbtr,
        /// DbtrAcct and DbtrAgt or their Cdtr counterparts to each other, and ReqdColltnDt is a
        /// string with no date check.
        /// </summary>
        public class OrgnlTxRef
        {
            private Amt amt;

            public Amt Amt
            {
                get { return amt; }
                set { amt = value; }
            }
            private string reqdColltnDt;

            public string ReqdColltnDt
            {
                get { return reqdColltnDt; }
                set { reqdColltnDt = value; }
            }
            private CdtrSchmeId cdtrSchmeId;

            public CdtrSchmeId CdtrSchmeId
            {
                get { return cdtrSchmeId; }
                set { cdtrSchmeId = value; }
            }
            private PmtTpInf pmtTpInf;

            public PmtTpInf PmtTpInf
            {
                get { return pmtTpInf; }
                set { pmtTpInf = value; }
            }
            private string pmtMtd;

            public string PmtMtd
            {
                get { return pmtMtd; }
                set { pmtMtd = value; }
            }
            private MndtRltdInf mndtRltdInf;

            public MndtRltdInf MndtRltdInf
            {
                get { return mndtRltdInf; }
                set { mndtRltdInf = value; }
            }
            private RmtInf rmtInf;

            public RmtInf RmtInf
            {
                get { return rmtInf; }
                set { rmtInf = value; }
            }
            private Dbtr dbtr;

            public Dbtr Dbtr
            {
                get { return dbtr; }
                set { dbtr = value; }
            }
            private DbtrAcct dbtrAcct;

            public DbtrAcct DbtrAcct
            {
                get { return dbtrAcct; }
                set { dbtrAcct = value; }
            }
            private DbtrAgt dbtrAgt;

            public DbtrAgt DbtrAgt
            {
                get { return dbtrAgt; }
                set { dbtrAgt = value; }
            }
            private CdtrAgt cdtrAgt;

            public CdtrAgt CdtrAgt
            {
                get { return cdtrAgt; }
                set { cdtrAgt = value; }
            }
            private Cdtr cdtr;

            public Cdtr Cdtr
            {
                get { return cdtr; }
                set { cdtr = value; }
            }
            private CdtrAcct cdtrAcct;

            public CdtrAcct CdtrAcct
            {
                get { return cdtrAcct; }
                set { cdtrAcct = value; }
            }
        }

        /// <summary>
        /// StsRsnInf here is of type StsRsnInf3, not the StsRsnInf or StsRsnInf2 used by
        /// OrgnlGrpInfAndSts and OrgnlPmtInfAndSts, so code written for those reasons cannot be
        /// reused on it without change.
        /// </summary>
        public class TxInfAndSt
        {
            private string stsId;

            public string StsId
            {
                get { return stsId; }
                set { stsId = value; }
            }
            private string orgnlEndToEndId;

            public string OrgnlEndToEndId
            {
                get { return orgnlEndToEndId; }
                set { orgnlEndToEndId = value; }
            }
            private StsRsnInf3 stsRsnInf;

            public StsRsnInf3 StsRsnInf
            {
                get { return stsRsnInf; }
                set { stsRsnInf = value; }
            }
            private string acctSvcrRef;

            public string AcctSvcrRef
            {
                get { return acctSvcrRef; }
                set { acctSvcrRef = value; }
            }
            private OrgnlTxRef orgnlTxRef;

            public OrgnlTxRef OrgnlTxRef
            {
                get { return orgnlTxRef; }
                set { orgnlTxRef = value; }
            }
        }

        /// <summary>
        /// CstmrPmtStsRpt holds this as a single object, not a list. TxInfAndSts inside it is a
        /// list that is null, not empty, until assigned, so enumerating it needs a null check
        /// first.
        /// </summary>
        public class OrgnlPmtInfAndSts
        {
            private string orgnlPmtInfId;

            public string OrgnlPmtInfId
            {
                get { return orgnlPmtInfId; }
                set { orgnlPmtInfId = value; }
            }
            private string orgnlNbOfTxs;

            public string OrgnlNbOfTxs
            {
                get { return orgnlNbOfTxs; }
                set { orgnlNbOfTxs = value; }
            }
            private string orgnlCtrlSum;

            public string OrgnlCtrlSum
            {
                get { return orgnlCtrlSum; }
                set { orgnlCtrlSum = value; }
            }
            private StsRsnInf2 stsRsnInf;

            public StsRsnInf2 StsRsnInf
            {
                get { return stsRsnInf; }
                set { stsRsnInf = value; }
            }
            private List<TxInfAndSt> txInfAndSts;

            public List<TxInfAndSt> TxInfAndSts
            {
                get { return txInfAndSts; }
                set { txInfAndSts = value; }
            }
        }

        /// <summary>
        /// Its three parts are set independently, so a report object may have any of them null.
        /// </summary>
        public class CstmrPmtStsRpt
        {
            private GrpHdr grpHdr;

            public GrpHdr GrpHdr
            {
                get { return grpHdr; }
                set { grpHdr = value; }
            }
            private OrgnlGrpInfAndSts orgnlGrpInfAndSts;

            public OrgnlGrpInfAndSts OrgnlGrpInfAndSts
            {
                get { return orgnlGrpInfAndSts; }
                set { orgnlGrpInfAndSts = value; }
            }
            private OrgnlPmtInfAndSts orgnlPmtInfAndSts;

            public OrgnlPmtInfAndSts OrgnlPmtInfAndSts
            {
                get { return orgnlPmtInfAndSts; }
                set { orgnlPmtInfAndSts = value; }
            }
        }

        /// <summary>
        /// Top of the tree: a transaction's reason code is reached as
        /// RootObject.CstmrPmtStsRpt.OrgnlPmtInfAndSts.TxInfAndSts[0].StsRsnInf.Rsn.Cd. Any object
        /// step or the list itself may be null, or the list may be empty.
        /// </summary>
        public class RootObject
        {
            private CstmrPmtStsRpt cstmrPmtStsRpt;

            public CstmrPmtStsRpt CstmrPmtStsRpt
            {
                get { return cstmrPmtStsRpt; }
                set { cstmrPmtStsRpt = value; }
            }
        }
    }
}
