/*
 * Stores and reads one IFTHENPAY configuration record, opening a session from the base class's DB
 * for each call. Save inserts or updates by Id and then re-reads through Get, which returns the
 * first stored record, or null when none exists.
 */
using System.Linq;
using Faturacao.API;
using Faturacao.DAL;
using SisoDb;

namespace Faturacao.API.V2
{
    public class IFTHENPAYConfigAPI: API
    {
        string CnnStr;

        public IFTHENPAYConfigAPI(string identCnn) : base(identCnn)
        {
            CnnStr = identCnn;
        }

        /// <summary>
        /// Permite gravar dados das configuração do IFTHENPAY
        /// </summary>
        /// <param name="Dados"></param>
        /// <returns></returns>
        public IFTHENPAYConfig Save(IFTHENPAYConfig Dados)
        {
            using (ISession session = DB.GetSession())
            {
                // Exists on Dados.Id decides between update and insert. The object returned is
                // whatever Get reads first, not necessarily Dados.
                if (session.Exists<IFTHENPAYConfig>(Dados.Id))
                {
                    session.Update<IFTHENPAYConfig>(Dados);
                }
                else
                {
                    session.Insert<IFTHENPAYConfig>(Dados);
                }
            }

            return Get();
        }

        /// <summary>
        /// RETORNA A CONFIGURAÇÃO DO IFTHENPAY
        /// </summary>
        /// <returns></returns>
        public IFTHENPAYConfig Get()
        {
            using (ISession session = DB.GetSession())
            {
                // FirstOrDefault yields null when no configuration has been stored.
                return session.Query<IFTHENPAYConfig>().FirstOrDefault();
            }
        }
    }
}
