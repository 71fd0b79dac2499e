/*
 * Contract for client operations on the billing web service. It covers lookup by code, tax number
 * or id list, single and batch saves, removal, and pending documents per client or date range.
 * Each method reports a text message through out Msg as well as its return value.
 */
using System;
using System.Collections.Generic;
namespace Faturacao.ExternalServices.WebServiceFaturacao.Clientes{
	public interface IClientes
	{
        List<Domain.DadosCliente> GetClientesListaIds(List<string> Lids, out string Msg);

		Domain.DadosCliente GetCliente(string Cod, out string Msg);
		
		Domain.DadosCliente GetClienteNif(string Nif, out string Msg);

		Domain.DadosCliente GuardarCliente(Domain.DadosCliente Cliente, out string Msg);
		
		/// <summary>
		/// Removal is keyed by tax number, while GetCliente looks clients up by code.
		/// </summary>
		bool RemoveCliente(string Nif, out string Msg);

		List<Domain.DocumentosPendentes> GetPendentesCliente(string Nif, out string Msg);

		List<Domain.DocumentosPendentes> GetPendentes(out string Msg, DateTime DataInicio, DateTime ate);

		List<Domain.DadosCliente> GetListaClientes(out string Msg);

		List<Domain.ClienteSimplificado> GetListaClientesSimples(out string Msg);

		List<Domain.DadosCliente> GuardarListaClientes(List<Domain.DadosCliente> LstClientes, out string Msg);
	}
}
