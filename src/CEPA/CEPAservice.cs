/*
 * Builds a SEPA direct-debit XML document in memory with an XmlWriter and returns it as a string,
 * or saves it to a file. GeraFicheiroSEPA only wraps GeraFicheiroSEPA_XML, which writes the group
 * header from the totals in DadosFicheiroBanco, then each payment block with its movements nested
 * inside, in the order the lists give them. The helpers Valor, Conta and Agente write the amount
 * text and the account and bank sub-elements that creditor and debtor share. No state is kept
 * between calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.CEPA
{
    /// <summary>
    /// Writes a remittance as a SEPA direct-debit initiation (ISO 20022 pain.008.001.02): one payment-information
    /// block per InformacaoPagamento (sequence type and collection date) and one transaction per movement.
    /// </summary>
    public class CEPAservice
    {
        /// <summary>
        /// Given as the namespace of Document only; the child elements are written without a
        /// namespace, so they inherit it as the default and the whole tree is in pain.008.001.02.
        /// </summary>
        private const string NS = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02";

        /// <summary>
        /// Writes the file to Path (UTF-8), overwriting it.
        /// </summary>
        public void GeraFicheiroSEPA(DadosFicheiroBanco DadosSEPA, string Path, string nifEscola)
        {
            // The encoding has no byte-order mark, so the file holds exactly the returned text.
            File.WriteAllText(Path, GeraFicheiroSEPA_XML(DadosSEPA, nifEscola), new UTF8Encoding(false));
        }

        /// <summary>
        /// The file's text. The school's NIF identifies the initiating party; the creditor name goes in as its name.
        /// </summary>
        public string GeraFicheiroSEPA_XML(DadosFicheiroBanco DadosSEPA, string nifEscola)
        {
            // UTF-8 without a byte-order mark, so the bytes decoded at the end do not begin with a
            // U+FEFF character before the XML declaration.
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var ms = new MemoryStream())
            {
                // Disposing the writer at the end of this block flushes its buffered output into
                // ms; the stream is read only after that.
                using (var w = XmlWriter.Create(ms, settings))
                {
                    w.WriteStartDocument();
                    w.WriteStartElement("Document", NS);
                    w.WriteStartElement("CstmrDrctDbtInitn");

                    w.WriteStartElement("GrpHdr");
                    w.WriteElementString("MsgId", DadosSEPA.MensagemIdentificacao);
                    // Local time with no offset or fraction, e.g. 2024-09-01T10:05:00.
                    w.WriteElementString("CreDtTm", DadosSEPA.DataHoraCriacao.ToString("yyyy-MM-dd'T'HH:mm:ss"));
                    // The header count and control sum come from the totals stored in DadosSEPA,
                    // not from the blocks written below, so the caller must keep them in step with
                    // LinhasPagamento.
                    w.WriteElementString("NbOfTxs", ((long)DadosSEPA.NumTransacoes).ToString());
                    w.WriteElementString("CtrlSum", Valor(DadosSEPA.MontanteTotal));
                    w.WriteStartElement("InitgPty");
                    w.WriteElementString("Nm", DadosSEPA.Nome);
                    w.WriteStartElement("Id");
                    w.WriteStartElement("OrgId");
                    w.WriteStartElement("Othr");
                    w.WriteElementString("Id", nifEscola);
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();

                    // An empty LinhasPagamento gives a document with the group header only.
                    foreach (var Pag in DadosSEPA.LinhasPagamento)
                    {
                        w.WriteStartElement("PmtInf");
                        w.WriteElementString("PmtInfId", Pag.PagId);
                        w.WriteElementString("PmtMtd", "DD");
                        // Each block's count and sum come from Pag's own methods, so they agree
                        // with its movements only as far as those methods count them.
                        w.WriteElementString("NbOfTxs", Pag.GetTotalTransacoes().ToString());
                        w.WriteElementString("CtrlSum", Valor(Pag.GetTotal()));
                        w.WriteStartElement("PmtTpInf");
                        w.WriteStartElement("SvcLvl");
                        w.WriteElementString("Cd", "SEPA");
                        w.WriteEndElement();
                        w.WriteStartElement("LclInstrm");
                        w.WriteElementString("Cd", "CORE");
                        w.WriteEndElement();
                        // The sequence type is written as given, with no check against the SEPA
                        // codes.
                        w.WriteElementString("SeqTp", Pag.TipoCobranca);
                        w.WriteEndElement();
                        w.WriteElementString("ReqdColltnDt", Pag.DataCobranca.ToString("yyyy-MM-dd"));
                        w.WriteStartElement("Cdtr");
                        w.WriteElementString("Nm", Pag.NomeCredor);
                        w.WriteEndElement();
                        Conta(w, "CdtrAcct", Pag.IBANCredor);
                        Agente(w, "CdtrAgt", Pag.BICBancoCred);
                        // SLEV: charges follow the rules of the service level.
                        w.WriteElementString("ChrgBr", "SLEV");
                        w.WriteStartElement("CdtrSchmeId");
                        w.WriteStartElement("Id");
                        w.WriteStartElement("PrvtId");
                        w.WriteStartElement("Othr");
                        // The creditor identifier, with the proprietary scheme name SEPA.
                        w.WriteElementString("Id", Pag.NumCredorCEPA);
                        w.WriteStartElement("SchmeNm");
                        w.WriteElementString("Prtry", "SEPA");
                        w.WriteEndElement();
                        w.WriteEndElement();
                        w.WriteEndElement();
                        w.WriteEndElement();
                        w.WriteEndElement();

                        foreach (var Mov in Pag.LMovimentos)
                        {
                            w.WriteStartElement("DrctDbtTxInf");
                            w.WriteStartElement("PmtId");
                            // The movement reference serves both as the end-to-end id and as the
                            // unstructured remittance text below.
                            w.WriteElementString("EndToEndId", Mov.Referencia);
                            w.WriteEndElement();
                            w.WriteStartElement("InstdAmt");
                            w.WriteAttributeString("Ccy", "EUR");
                            // The amount goes in as element text, with the currency fixed as an
                            // attribute, e.g. 120 becomes "120.00".
                            w.WriteString(Valor(Mov.ValorCobranca));
                            w.WriteEndElement();
                            w.WriteStartElement("DrctDbtTx");
                            w.WriteStartElement("MndtRltdInf");
                            w.WriteElementString("MndtId", Mov.MandatoNumAutorizacao);
                            w.WriteElementString("DtOfSgntr", Mov.DataAssinaturaAutorizacao.ToString("yyyy-MM-dd"));
                            w.WriteEndElement();
                            w.WriteEndElement();
                            Agente(w, "DbtrAgt", Mov.SwiftBic);
                            w.WriteStartElement("Dbtr");
                            w.WriteElementString("Nm", Mov.NomeDevedor);
                            w.WriteEndElement();
                            Conta(w, "DbtrAcct", Mov.IBAN);
                            w.WriteStartElement("RmtInf");
                            w.WriteElementString("Ustrd", Mov.Referencia);
                            w.WriteEndElement();
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }

                    // Closes CstmrDrctDbtInitn and then Document.
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndDocument();
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static string Valor(double v)
        {
            // Always two decimals with a dot and no grouping, whatever the current culture: 1234.5
            // gives "1234.50", where pt-PT would give a comma.
            return v.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static void Conta(XmlWriter w, string Elemento, string IBAN)
        {
            // Writes Elemento/Id/IBAN; used for both the creditor and the debtor accounts.
            w.WriteStartElement(Elemento);
            w.WriteStartElement("Id");
            w.WriteElementString("IBAN", IBAN);
            w.WriteEndElement();
            w.WriteEndElement();
        }

        private static void Agente(XmlWriter w, string Elemento, string BIC)
        {
            // Writes Elemento/FinInstnId/BIC for the creditor's and the debtor's banks.
            w.WriteStartElement(Elemento);
            w.WriteStartElement("FinInstnId");
            w.WriteElementString("BIC", BIC);
            w.WriteEndElement();
            w.WriteEndElement();
        }
    }
}
