/*
 * Reads and saves the single general-settings record of
 * ExternalServices.Domain.ConfiguracoesGerais. Each call opens its own session from
 * Faturacao.DAL.DB.GetSession and disposes it before returning.
 */
using System.Linq;
using Faturacao.DAL;
namespace Faturacao.API.V2{
	public class APIConfiguracoesGerais:API
	{
        private string CnnStr = null;
        public APIConfiguracoesGerais(string identCnn)
            : base(identCnn) { CnnStr = identCnn; }

		public ExternalServices.Domain.ConfiguracoesGerais Get()
		{
			using (var session = Faturacao.DAL.DB.GetSession())
			{
				// All rows are loaded into memory and the last one in query order is returned, or
				// null when the table is empty.
				return session.Query<ExternalServices.Domain.ConfiguracoesGerais>().ToList().LastOrDefault();
			}	
		}

		public ExternalServices.Domain.ConfiguracoesGerais Save(ExternalServices.Domain.ConfiguracoesGerais Dados)
		{
			using (var session = Faturacao.DAL.DB.GetSession())
			{
                // Records whose Id already exists are updated; any other record is inserted. The
                // same instance passed in is returned.
                if (session.Exists<ExternalServices.Domain.ConfiguracoesGerais>(Dados.Id))
                    session.Update<ExternalServices.Domain.ConfiguracoesGerais>(Dados);
                else
                    session.Insert<ExternalServices.Domain.ConfiguracoesGerais>(Dados);
			}
			return Dados;
		}

		
	}
}
