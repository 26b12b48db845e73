/*
 * Plain holder for an integer key, a name and an email, as auto-properties without validation or
 * defaults.
 */
using MilaLia.Core;
using ServiceStack.DataAnnotations;
using ServiceStack.Text;

namespace Faturacao.ExternalServices.Domain
{
    public class Funcionario
    {
        #region Getters/Setters

        public int PK_Funcionario
        {
            get;
            set;
        }
        public string Nome
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
        #endregion
    }
}
