/*
 * Records whether employee FK_Func may use one functionality. Built without arguments, it denies
 * AnularFA with id and employee both 0; the second constructor sets all four values.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class PermissaoFuncionario
    {    
        public int Id { get; set; }
        public int FK_Func { get; set; }
        public TipoFuncionalidade Funcionalidade { get; set; }
        public bool Permite { get; set; }

        public PermissaoFuncionario()
        {
            this.Id = 0;
            this.FK_Func = 0;
            this.Permite = false;
            this.Funcionalidade = TipoFuncionalidade.AnularFA;
        }

        public PermissaoFuncionario(int id, int fkFunc, TipoFuncionalidade tipo, bool permite)
        {
            this.Id = id;
            this.FK_Func = fkFunc;
            this.Permite = permite;
            this.Funcionalidade = tipo;
        }
    }
}
