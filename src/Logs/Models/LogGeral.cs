/*
 * Pairs a LogFat database record with its detail text. The constructor only stores the two values
 * it is given.
 */
namespace Faturacao.Logs.Models
{
    public class LogGeral
    {
        public Faturacao.DBASE.Models.LogFat Log { get; set; }
        public string DetalhesLog { get; set; }

        public LogGeral(Faturacao.DBASE.Models.LogFat Log, string DetalhesLog)
        {
            this.Log = Log;
            this.DetalhesLog = DetalhesLog;
        }
    }
}
