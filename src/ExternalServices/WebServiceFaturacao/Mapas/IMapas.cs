/*
 * Contract for reports. It prints statistics and document listings as byte arrays, and returns
 * revenue statistics, VAT map rows, the company name and company data. The incluirAnulados and
 * IncluirAnulados flags control whether annulled documents are included.
 */
using System;
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;
namespace Faturacao.ExternalServices.WebServiceFaturacao.Mapas{
	public interface IMapas
	{
		byte[] ImprimirEstatisticas(int Ano, int MesInicial, int MesFinal, int Mapa,bool incluirAnulados);
		
		byte[] ImprimirDocumentosEmitidos(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim,bool IncluirAnulados);
		
		byte[] ImprimirAnaliseLiquidacoesVendas(int Ano, string NifCliente);
		
		byte[] ImprimirDocumentosEmitidosContaCorrente(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim);

		string GetNomeEmpresaFaturacao();

		/// <summary>
		/// Unlike the other members, this one reports problems through a ref Msg, which the caller
		/// must assign first.
		/// </summary>
		List<EstatReceitas> GetEstatisticaReceitas(int Ano, int Mes, ref string Msg);

		List<MapaIva> GetListaMapaIva(DateTime DataInicio, DateTime DataFim);

		APIResponse<DadosEmpresa> GetDadosEmpresa();
	}
}
