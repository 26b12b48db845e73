/*
 * Extends the Documento log with an agenda id and a message, adding both as two extra lines under
 * the inherited document lines.
 */
namespace Faturacao.Logs.Models
{
    public class AuxInseriuDocAgenda : Documento, IDesc
    {
        public int IdAgenda { get; set; }
        public string Mensagem { get; set; }

        /// <summary>
        /// Both members use new to hide Documento's members rather than override them, so code
        /// holding a Documento-typed reference still gets Documento's name and text.
        /// </summary>
        new public string HumanName { get { return "Auxilio Inseriu documento na agenda"; } }

        new public string GetDescricaoParaLog()
        {
            // Reuses Documento's four lines so the document fields stay formatted the same way in
            // both logs.
            var str = base.GetDescricaoParaLog();
            return $"{str}{System.Environment.NewLine}IdAgenda: {IdAgenda}{System.Environment.NewLine}Mensagem: {Mensagem}";
        }
    }
}
