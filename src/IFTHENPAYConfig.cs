/*
 * Holds one configuration record: two identifier strings, an API key and an active flag.
 */
namespace Faturacao
{
    public class IFTHENPAYConfig
    {
        public int Id { get; set; }
        public string Enidade { get; set; }
        public string Subentidade { get; set; }
        public string APIKEY { get; set; }
        public bool Ativo { get; set; }
    }
}
