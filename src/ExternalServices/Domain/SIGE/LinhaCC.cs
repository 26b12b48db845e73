/*
 * Holds one line with a 64-bit document id, a decimal amount and a description, settable through
 * the constructor or the auto-properties.
 */
using System;
using Faturacao.DBASE;

namespace Faturacao.ExternalServices.Domain.SIGE
{
    public class LinhaCC
    {
        public Int64 DocumentoID { get; set; }
        public Decimal Valor { get; set; }
        public string Descricao { get; set; }

        public LinhaCC(Int64 docID, Decimal valor, string descricao)
        {
            DocumentoID = docID;
            Valor = valor;
            Descricao = descricao;
        }

        public LinhaCC()
        {

        }

    }
}
