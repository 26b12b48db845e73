/*
 * Holds the outcome of emailing one document: its id, the number of sends and the collected error
 * messages.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class DetalhesEnvioDocEmail
    {
        public string IdDoc { get; set; }
        public int NumEnvios { get; set; }
        public List<string> Erros { get; set; }

        public DetalhesEnvioDocEmail(string IdDoc,int NumEnvios,List<string> Erros)
        {
            this.IdDoc = IdDoc;
            this.NumEnvios = NumEnvios;
            this.Erros = Erros;
        }

        /// <summary>
        /// Reads Erros.Count, so a null list throws, while an empty one gives false.
        /// </summary>
        public bool TemErros { get { return Erros.Count > 0; } }
    }
}
