/*
 * Familias holds an int Id with a string family code and description, and the nested SIGE class
 * holds a long ID, a name and an optional refSectorIRS. ToSIGE and ToFamilia convert one into the
 * other, but the int Id and refSectorIRS do not survive a round trip.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class Familias
    {
        public class SIGE
        {
            public SIGE(long id, string nome, long? refSectorIRS)
            {
                ID = id;
                Nome = nome;
                this.refSectorIRS = refSectorIRS;
            }

            public SIGE()
            {
            }

            /// <summary>
            /// The numeric ID becomes the Familia text, so ID 42 gives Familia "42". Id stays 0
            /// from the Familias constructor.
            /// </summary>
            public Familias ToFamilia()
            {
                return new Familias
                {
                    Familia = ID.ToString(),
                    Descricao = Nome
                };
            }

            private long _id;
            private string _nome;
            private long? _refSectorIRS;

            public long ID { get => _id; set => _id = value; }
            public string Nome { get => _nome; set => _nome = value; }
            public long? refSectorIRS { get => _refSectorIRS; set => _refSectorIRS = value; }
        }

        private int _id;
        private string _familia;
        private string _descricao;

        public int Id { get => _id; set => _id = value; }
        public string Familia { get => _familia; set => _familia = value; }
        public string Descricao { get => _descricao; set => _descricao = value; }

        public Familias()
        {
            Id = 0;
            Familia = "";
            Descricao = "";
        }

        public SIGE ToSIGE()
        {
            // The Familia text is turned into the long ID through Helpers.Utils.TryLong.
            // refSectorIRS is always null here, and Id is not carried over.
            return new SIGE(Helpers.Utils.TryLong(Familia), Descricao, null);
        }
    }
}
