/*
 * SubFamilias holds an int Id plus Familia, SubFamilia and Descricao strings. The constructor sets
 * Id to 0 and each string to empty, so none of them starts null, the same way Familias does.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class SubFamilias
    {
        private int _id;
        private string _familia;
        private string _subFamilia;
        private string _descricao;

        public int Id { get => _id; set => _id = value; }
        /// <summary>
        /// This is a plain string with no reference to any Familias instance. Nothing in this class
        /// checks that a matching family exists.
        /// </summary>
        public string Familia { get => _familia; set => _familia = value; }
        public string SubFamilia { get => _subFamilia; set => _subFamilia = value; }
        public string Descricao { get => _descricao; set => _descricao = value; }

        public SubFamilias()
        {
            Id = 0;
            Familia = "";
            SubFamilia = "";
            Descricao = "";
        }
    }
}
