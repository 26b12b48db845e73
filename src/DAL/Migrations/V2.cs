
/*
 * Declares migration step 2 for UpdateBase, described as creating the structure for SEPA file
 * sending.
 */
namespace Faturacao.DAL.Migrations
{
    class V2 : UpdateBase
    {
        protected override string Description 
        { 
            get { return "Cria a estrutura para envio do ficheiro SEPA"; } 
        }
        protected override int VersionNumber
        { 
            get { return 2; } 
        }

        /// <summary>
        /// The override body is empty, so this step runs nothing itself.
        /// </summary>
        protected override void Run()
        {
            
        }        
    }
}
