/*
 * Holds SMTP mail settings: server, login, password, port and whether SSL is used, with no
 * defaults or checks.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.Text;
using MilaLia.Core;

namespace Faturacao.ExternalServices.Domain
{
    public class DadosEmailAlunos
    {
        #region Getters/Setters

        public string SMTP { get; set; }
        public string PassWord { get; set; }
        public int Porta { get; set; }
        public string Login { get; set; }
        public bool SSL { get; set; }

        #endregion
    }
}
