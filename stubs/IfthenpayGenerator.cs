// Stand-in for the IFTHENPAY reference library (not served): Generator.Generate builds a Multibanco payment
// reference with its check digits from entity, sub-entity, order number and amount, by the public Multibanco rules.
using System;
using System.Globalization;
using System.Linq;

namespace IFTHENPAY
{
    public class Generator
    {
        public class GeneratorResult
        {
            public bool Success { get; set; }
            public string Result { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Reference = sub-entity + order id (the order number's last digits, 7 digits with the sub-entity) + 2 check
        /// digits; the check digits are 98 - (entity, those 7 digits and the amount in cents over 8 digits, followed
        /// by "00") mod 97.
        /// </summary>
        public GeneratorResult Generate(string entidade, string subentidade, string numero, decimal valor)
        {
            entidade = (entidade ?? "").Trim();
            subentidade = (subentidade ?? "").Trim();
            numero = (numero ?? "").Trim();
            if (entidade.Length != 5 || !entidade.All(char.IsDigit))
                return Falha("Entidade inválida: tem de ter 5 dígitos");
            if (subentidade.Length < 1 || subentidade.Length > 3 || !subentidade.All(char.IsDigit))
                return Falha("Subentidade inválida: tem de ter de 1 a 3 dígitos");
            if (numero.Length == 0 || !numero.All(char.IsDigit))
                return Falha("Número inválido: só pode ter dígitos");
            if (valor <= 0 || valor >= 1000000)
                return Falha("Valor inválido: tem de estar entre 0,01 e 999999,99");

            int tamanhoId = 7 - subentidade.Length;
            string id = numero.Length > tamanhoId ? numero.Substring(numero.Length - tamanhoId) : numero.PadLeft(tamanhoId, '0');
            string cents = ((long)Math.Round(valor * 100, 0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture).PadLeft(8, '0');

            int resto = 0;
            foreach (char c in entidade + subentidade + id + cents + "00")
                resto = (resto * 10 + (c - '0')) % 97;
            string check = (98 - resto).ToString("00", CultureInfo.InvariantCulture);

            return new GeneratorResult { Success = true, Result = subentidade + id + check, Message = "" };
        }

        private static GeneratorResult Falha(string msg)
        {
            return new GeneratorResult { Success = false, Result = "", Message = msg };
        }
    }
}
