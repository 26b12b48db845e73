/*
 * Holds a numeric ID and a name, set through the two-argument constructor or, after the empty
 * constructor, through the properties.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class NamedItem
    {
        private long id;
        private string name;

        public long ID { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }

        public NamedItem(long id, string name)
        {
            ID = id;
            Name = name;
        }

        public NamedItem()
        {
        }
    }
}
