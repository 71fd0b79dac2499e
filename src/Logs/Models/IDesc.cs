/*
 * Exposes a readable name and a log description for an object.
 */
namespace Faturacao.Logs.Models
{
    public interface IDesc
    {
        string HumanName
        {
            get;
        }
        
        string GetDescricaoParaLog();


    }
}
