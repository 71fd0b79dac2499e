/*
 * Contract for families and subfamilies. Save methods return nothing and report only through Msg,
 * while delete methods return a string as well as Msg.
 */
namespace Faturacao.ExternalServices.WebServiceFaturacao.Familias{
	public interface IFamilias
	{
		System.Collections.Generic.List<Domain.Familias> GetFamilias(out string Msg);
		void SaveFamilias(Domain.Familias familia, out string Msg);
		System.Collections.Generic.List<Domain.SubFamilias> GetSubFamilias(out string Msg);
		void SaveSubFamilias(Domain.SubFamilias subfamilia, out string Msg);
		string ApagarSubFamilias(Domain.SubFamilias subfamilia, out string Msg);
		string ApagarFamilias(Domain.Familias familia, out string Msg);
	}
}
