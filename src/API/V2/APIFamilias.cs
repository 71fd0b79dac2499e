/*
 * Reads, saves and deletes product families and their subfamilies. Each method opens and disposes
 * its own session from DB.GetSession, so there is no shared state between calls. Saves update when
 * the Id exists and insert otherwise. Deletes do nothing when the Id is absent. Subfamilies link
 * to a family only through their Familia string.
 */
using Faturacao.DAL;
using System.Collections.Generic;
using System.Linq;
namespace Faturacao.API.V2{
	public class APIFamilias:API
	{
        private string CnnStr = null;
        public APIFamilias(string identCnn)
            : base(identCnn) { CnnStr = identCnn;}

		public List<ExternalServices.Domain.Familias> GetFamilias()
		{
			using (var session = Faturacao.DAL.DB.GetSession())
			{
				// ToList runs the query while the session is still open, so the caller gets a
				// filled list rather than a query over a disposed session.
				return session.Query<ExternalServices.Domain.Familias>().ToList();
			}	
		}
		
		public List<ExternalServices.Domain.SubFamilias> GetSubFamilias(string familia)
		{
			using (var session = Faturacao.DAL.DB.GetSession())
			{
				// Matches the Familia value exactly and returns an empty list when no subfamily
				// belongs to it.
				return session.Query<ExternalServices.Domain.SubFamilias>().Where(x => x.Familia == familia).ToList();
			}
		}
		
		public List<ExternalServices.Domain.SubFamilias> GetSubFamilias()
		{
			using (var session = Faturacao.DAL.DB.GetSession())
			{
				return session.Query<ExternalServices.Domain.SubFamilias>().ToList();
			}
		}
		
		public ExternalServices.Domain.Familias SaveFamilia(ExternalServices.Domain.Familias familia)
		{
			using (var session = Faturacao.DAL.DB.GetSession())
			{
                // The record is updated when a row with this Id exists and inserted otherwise. The
                // same instance passed in is returned afterwards.
                if (session.Exists<ExternalServices.Domain.Familias>(familia.Id))
                    session.Update<ExternalServices.Domain.Familias>(familia);
                else
                    session.Insert<ExternalServices.Domain.Familias>(familia);
			}
			return familia;
		}

		public ExternalServices.Domain.SubFamilias SaveSubFamilia(ExternalServices.Domain.SubFamilias subfamilia)
		{
			using (var session = Faturacao.DAL.DB.GetSession())
			{
                if (session.Exists<ExternalServices.Domain.SubFamilias>(subfamilia.Id))
                    session.Update<ExternalServices.Domain.SubFamilias>(subfamilia);
                else
                    session.Insert<ExternalServices.Domain.SubFamilias>(subfamilia);
			}
			return subfamilia;
		}
		
		public void ApagaSubFamilia(ExternalServices.Domain.SubFamilias subfamilia)
		{
			using (var session = Faturacao.DAL.DB.GetSession())
			{
				// The existence check makes deleting an already missing subfamily a silent no-op.
				if(session.Exists<ExternalServices.Domain.SubFamilias>(subfamilia.Id))
					session.DeleteById<ExternalServices.Domain.SubFamilias>(subfamilia.Id);
			}
		}
		
		public void ApagaFamilia(ExternalServices.Domain.Familias familia)
		{
			using (var session = Faturacao.DAL.DB.GetSession())
			{
				// Only the family row is removed. Subfamilies that name it in Familia are left
				// untouched by this method.
				if(session.Exists<ExternalServices.Domain.Familias>(familia.Id))
					session.DeleteById<ExternalServices.Domain.Familias>(familia.Id);
			}
		}
	}
}
