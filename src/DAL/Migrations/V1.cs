
/*
 * Declares migration step 1 for the UpdateBase mechanism, with its description and version number.
 */
namespace Faturacao.DAL.Migrations
{
    class V1 : UpdateBase
    {
        protected override string Description
        { 
            get { return "Migração inicial, cria a estrutura da versão 1 do componente de faturacao."; }
	    }
        protected override int VersionNumber 
        { 
            get { return 1; } 
        }

        /// <summary>
        /// Run is empty, so this step does no work of its own.
        /// </summary>
        protected override void Run()
        { }
    }
}
