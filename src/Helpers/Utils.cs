using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Faturacao.Helpers
{
    /// <summary>
    /// Small helpers shared by the services: access data, rounding, id parsing, IN lists, bank codes, PDFs.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// True when the service access settings carry an address and a secret to call the web service with.
        /// </summary>
        public static bool TemDadosAcesso(AcessoServico DadosAcesso)
        {
            return DadosAcesso != null && !string.IsNullOrWhiteSpace(DadosAcesso.WsUrl) && !string.IsNullOrWhiteSpace(DadosAcesso.Secret);
        }

        /// <summary>
        /// Rounds to the given decimal places, halves away from zero (10.005 gives 10.01).
        /// </summary>
        public static double Arredonda(double Valor, int CasasDecimais)
        {
            return (double)Math.Round((decimal)Valor, CasasDecimais, MidpointRounding.AwayFromZero);
        }

        public static decimal Arredonda(decimal Valor, int CasasDecimais)
        {
            return Math.Round(Valor, CasasDecimais, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The number the text holds, or 0 when it holds none.
        /// </summary>
        public static long TryLong(string Valor)
        {
            long ret;
            return long.TryParse((Valor ?? "").Trim(), out ret) ? ret : 0;
        }

        /// <summary>
        /// The number the text holds, or null when it holds none.
        /// </summary>
        public static long? TryLongNull(string Valor)
        {
            long ret;
            return long.TryParse((Valor ?? "").Trim(), out ret) ? ret : (long?)null;
        }

        /// <summary>
        /// Cuts the list into blocks of at most Tamanho items, in order (4500 items by 2000 give 2000, 2000 and 500).
        /// </summary>
        public static List<List<T>> GetSplittedList<T>(List<T> Lista, int Tamanho)
        {
            var ret = new List<List<T>>();
            for (int i = 0; i < Lista.Count; i += Tamanho)
                ret.Add(Lista.GetRange(i, Math.Min(Tamanho, Lista.Count - i)));
            return ret;
        }

        public static bool IsNumeric(string Valor)
        {
            decimal d;
            return !string.IsNullOrWhiteSpace(Valor) && decimal.TryParse(Valor, NumberStyles.Number, CultureInfo.CurrentCulture, out d);
        }

        public static string ToBase64(string Texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Texto ?? ""));
        }

        /// <summary>
        /// An SQL IN list, "(1,2,3)". Texts are quoted ('a','b') unless Aspas says otherwise ("" for none).
        /// </summary>
        public static string BuildIN<T>(IEnumerable<T> Lista, string Aspas = null)
        {
            var itens = Lista.Select(x =>
            {
                var q = Aspas ?? (x is string ? "'" : "");
                var s = Convert.ToString(x, CultureInfo.InvariantCulture) ?? "";
                return q + (q == "'" ? s.Replace("'", "''") : s) + q;
            });
            return "(" + string.Join(",", itens) + ")";
        }

        public static string BuildIn<T>(IEnumerable<T> Lista, string Aspas = null)
        {
            return BuildIN(Lista, Aspas);
        }

        public static bool IsValidEmail(string Email)
        {
            if (string.IsNullOrWhiteSpace(Email))
                return false;
            return Regex.IsMatch(Email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// IBAN check: country letters, two check digits, the account; moved and read as a number it leaves 1 modulo 97.
        /// </summary>
        public static bool IsValidateIBAN(string IBAN)
        {
            if (string.IsNullOrWhiteSpace(IBAN))
                return false;
            var iban = IBAN.Replace(" ", "").ToUpperInvariant();
            if (iban.Length < 15 || iban.Length > 34 || !Regex.IsMatch(iban, @"^[A-Z]{2}[0-9]{2}[A-Z0-9]+$"))
                return false;
            return Mod97(iban.Substring(4) + iban.Substring(0, 4)) == 1;
        }

        /// <summary>
        /// BIC/SWIFT: bank (4 letters), country (2 letters), place (2), optional branch (3).
        /// </summary>
        public static bool IsValidSwift(string Swift)
        {
            if (string.IsNullOrWhiteSpace(Swift))
                return false;
            return Regex.IsMatch(Swift.Replace(" ", "").ToUpperInvariant(), @"^[A-Z]{4}[A-Z]{2}[A-Z0-9]{2}([A-Z0-9]{3})?$");
        }

        /// <summary>
        /// The student's own Portuguese IBAN: the school's dedicated account base (bank, branch and the start of the
        /// account number, with or without "PT50"), then the student's record number filling the rest of the 11-digit
        /// account, then the NIB check digits and the IBAN check digits. Empty when the two do not fit.
        /// </summary>
        public static string CalculaIBAN_Dedicado(string CpDedicado, string NumProcesso)
        {
            var cp = (CpDedicado ?? "").Replace(" ", "").ToUpperInvariant();
            if (cp.StartsWith("PT") && cp.Length >= 4)
                cp = cp.Substring(4);
            var num = (NumProcesso ?? "").Trim();
            if (!Regex.IsMatch(cp, "^[0-9]+$") || !Regex.IsMatch(num, "^[0-9]+$") || cp.Length + num.Length > 19)
                return "";
            var nib = cp + num.PadLeft(19 - cp.Length, '0');
            nib += (98 - Mod97(nib + "00")).ToString("00");
            var check = 98 - Mod97(nib + "PT00");
            return "PT" + check.ToString("00") + nib;
        }

        /// <summary>
        /// A dedicated IBAN is valid when it is a whole Portuguese IBAN (25 characters) that passes the IBAN check.
        /// </summary>
        public static bool IBAN_Dedicado_Valido(string IBAN)
        {
            return !string.IsNullOrEmpty(IBAN) && IBAN.Length == 25 && IBAN.StartsWith("PT") && IsValidateIBAN(IBAN);
        }

        static int Mod97(string Texto)
        {
            var sb = new StringBuilder();
            foreach (var c in Texto)
                sb.Append(char.IsLetter(c) ? (c - 'A' + 10).ToString() : c.ToString());
            return (int)(BigInteger.Parse(sb.ToString()) % 97);
        }

        /// <summary>
        /// Text of a resource embedded in this assembly, found by its file name (resource names carry the folder as prefix).
        /// Null when there is none.
        /// </summary>
        public static string LoadEmbeddedText(string Nome, Encoding Codificacao)
        {
            var asm = typeof(Utils).Assembly;
            var res = asm.GetManifestResourceNames().FirstOrDefault(x => x == Nome || x.EndsWith("." + Nome));
            if (res == null)
                return null;
            using (var stream = asm.GetManifestResourceStream(res))
            using (var reader = new StreamReader(stream, Codificacao))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Joins the PDFs, in order, into one PDF.
        /// </summary>
        public static byte[] JuntarVariosPDFsNumSo(List<Stream> LstPDFs)
        {
            using (var final = new PdfDocument())
            {
                foreach (var stream in LstPDFs)
                {
                    if (stream.CanSeek)
                        stream.Position = 0;
                    using (var doc = PdfReader.Open(stream, PdfDocumentOpenMode.Import))
                    {
                        foreach (var page in doc.Pages)
                            final.AddPage(page);
                    }
                }
                using (var ms = new MemoryStream())
                {
                    final.Save(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}
