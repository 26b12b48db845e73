/*
 * Holds the observation text attached to one document; the constructor starts with id 0 and empty
 * strings instead of nulls.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class DocumentoObservacoes
    {
        public int Id { get; set; }
        public string IdDoc { get; set; }
        public string Observacao { get; set; }

        public DocumentoObservacoes()
        {
            this.Id = 0;
            this.IdDoc = "";
            this.Observacao = "";
        }
    }
}
