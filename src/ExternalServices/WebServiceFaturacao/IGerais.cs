/*
 * General service checks: a connection test with message, access checks by tax number, and
 * creation of user fields.
 */
namespace Faturacao.ExternalServices.WebServiceFaturacao{
	public interface IGerais
	{
		bool TesteLigacao(out string Msg);

		bool TemAcesso(string NIF);

		bool NifTemAcessoMenuFaturacao(string Nif);

		Domain.APIResponse<System.Collections.Generic.List<Domain.CamposUtilizador>> CriaCampoUtilizador(System.Collections.Generic.List<Domain.CamposUtilizador> LstCampos);
	}
}
