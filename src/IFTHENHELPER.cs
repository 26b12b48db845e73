/*
 * Generates a payment reference for a document and saves it. The penalty rate comes from
 * MultasServices and gives a surcharged amount. The reference is built with ERVMZHelper from the
 * entity, the process number, the month and the amount in cents. A nine-character reference is
 * spaced into three groups before ReferenciasDocService saves the record under Utilizador.
 */
using Faturacao.DBASE;
using Faturacao.Helpers;
using Faturacao.Services;
using System;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.DBASE.Models;

namespace Faturacao
{
    public class IFTHENHELPER
    {
        public static void GeraReferenciaMZ(string conIdent, string idDoc, string numeroDoc, decimal totalDoc, DateTime dataDoc, string serieDoc, decimal taxaCambioEuroMetical, string Utilizador, decimal? ValorPagar, string processo)
        {

            var backend = new MultasServices(conIdent);
            var multas = backend.GetMultas();
            // Only the multa whose DiaDe is 11 is used. Without one the rate stays 0 and no
            // surcharge applies.
            var taxa = multas.FirstOrDefault(x => x.DiaDe == 11);
            decimal taxaMulta = 0;
            if(taxa != null)
                taxaMulta = taxa.Taxa;
            DateTime dataa = dataDoc;
            int mes = dataa.Month;
            string entidade = ERVMZHelper.EntidadeDaData1();
            string entidade2 = ERVMZHelper.EntidadeDaData2();
            decimal valorAPagar = totalDoc;


            // A supplied ValorPagar replaces totalDoc as the base amount.
            if (ValorPagar != null)
                valorAPagar = ValorPagar.Value;

            // With a rate of 10 and a base of 1000, the amount is (10/100 + 1) * 1000 = 1100.
            decimal totalDocAuxUm = taxaMulta == new decimal(0) ? valorAPagar : (taxaMulta / new decimal(100) + 1) * valorAPagar;

            // Rounds to cents with midpoints away from zero, so 1100.055 becomes 1100.06.
            totalDocAuxUm = Math.Round(totalDocAuxUm, 2, MidpointRounding.AwayFromZero);
            string smontantePrincipal = valorAPagar.ToString();
            string smontanteAlt = totalDocAuxUm.ToString();

            // The value is formatted with exactly two decimals in the invariant culture and the
            // separator is stripped to get whole cents. "1000.5" becomes 100050 and "1000"
            // becomes 100000.
            string spmontantePrincipal = valorAPagar.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "");
            string spmontanteAlt = totalDocAuxUm.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "");
            
            // processo is left-padded with zeros to four characters, so "7" gives "20220007". The
            // month is passed unpadded, so March gives "3", and only the base amount in cents goes
            // into the reference.
            string refer = ERVMZHelper.ReferenciaMB(entidade, "2022" + processo.PadLeft(4, '0'), mes.ToString(), spmontantePrincipal);
            string refmultibanco;
            string refmultibanco1;
            string refmultibanco2;
            // A nine-character reference like "123456789" is stored as "123 456 789". References
            // of any other length are saved unchanged.
            if(refer.Length == 9)
            {
                refmultibanco = String.Concat(refer.Take(3));
                refmultibanco1 = String.Concat(refer.Skip(3).Take(3));
                refmultibanco2 = String.Concat(refer.Skip(6).Take(3));
                refer = $"{refmultibanco} {refmultibanco1} {refmultibanco2}";
            }
            


            var svc = new ReferenciasDocService();
            // The record stores the base and surcharged amounts and the first entity.
            svc.Save(new ReferenciaGeradaDocFat
            {
                Data = dataDoc,
                IDDoc = idDoc,
                ReferenciaGerada = refer,
                ReferenciaGeradaAuxUm = "",
                TaxaDeCambio = taxaCambioEuroMetical,
                ValorTotalReferenciaGerada = valorAPagar,
                ValorTotalReferenciaGeradaAuxUm = totalDocAuxUm,
                CreatedOn = DateTime.Now,
                Serie = serieDoc,
                Numero = numeroDoc,
                ValorTotalReferenciaGeradaAuxDois = 0,
                Deleted = false,
                ReferenciaGeradaAuxDois = "",
                IdExterno = "",
                Servico = 2,
                Entidade = entidade

            }, Utilizador);



        }
    }
}
