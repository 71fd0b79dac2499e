/*
 * Pairs a long identifier with a display name. The parameterless constructor leaves Name null.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class NamedItem
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public NamedItem(long id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public NamedItem()
        {

        }
    }
}
