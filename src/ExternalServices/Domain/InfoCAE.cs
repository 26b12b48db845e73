/*
 * Pairs an id with a code and a name; the parameterless constructor leaves Codigo and Nome null.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class InfoCAE
    {
        public long ID { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public InfoCAE()
        {

        }
        public InfoCAE(long id, string codigo, string nome)
        {
            this.ID = id;
            this.Codigo = codigo;
            this.Nome = nome;
        }
    }
}
