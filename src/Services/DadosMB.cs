/*
 * Plain data holder for a record with process, client name and NIF, document and its id, amount
 * and reference as text, a payment date both as text and as a DateTime, and a linked Documento
 * object.
 */
using Faturacao.API.V1;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.SIGE;
using Faturacao.Helpers;
using System;
using System.Security.Cryptography;
using System.Web;

namespace Faturacao.Services
{
    public class DadosMB
    {
        public string Processo { get; set; }
        public string NomeCliente { get; set; }
        public string NIF { get; set; }
        public string Documento { get; set; }
        public string Valor { get; set; }
        public string Referencia { get; set; }
        public string IDDocumento { get; set; }
        public string DataPagamento { get; set; }
        public DateTime Data { get; set; }

        public Documento DocumentoPrimavera { get; set; }
    }
}
