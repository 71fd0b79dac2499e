using System;
using System.Collections.Generic;
using System.Data;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.API.V1;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.Services {
	/// <summary>
	/// Classe que contém todos os serviços relacionados com a informação sobre o IVA
	/// </summary>
	public class IvaService {

		/// <summary>
		/// Construtor da classe
		/// </summary>
		public IvaService() {
		}

		/// <summary>
		/// Retorna a lista dos motivos de isenção do IVA que não têm taxa associada 
		/// </summary>        
		/// <param name="LstTaxasIva">Lista das taxas de IVA, na qual é feita a extração dos motivos de isenção do IVA que não têm taxa associada</param>
		/// <returns>Lista dos Motivos de Isenção do IVA sem taxa associada</returns>
		public List<MotivosIsencaoIVA> GetListaMotivosIsencaoIva(List<CodigosIVA> LstTaxasIva) {

			List<MotivosIsencaoIVA> LstMotivosIsencaoIVA = new List<MotivosIsencaoIVA>();
			List<CodigosIVA> LstCodigosIVA = new List<CodigosIVA>();

			// Only exempt rates ("ISE") with a zero rate and a filled-in exemption code become
			// reasons. A code shared by several rates appears once per rate.
			LstCodigosIVA = LstTaxasIva.FindAll(x => x.TipoTaxa == "ISE" && x.Taxa == 0 && !string.IsNullOrEmpty(x.CodigoMotivoIsencao));

			foreach (CodigosIVA CodigoIVA in LstCodigosIVA) {
				// The description shows the code and the reason joined by " » ", so the user sees
				// both in one field.
				LstMotivosIsencaoIVA.Add(new MotivosIsencaoIVA(CodigoIVA.CodigoMotivoIsencao, CodigoIVA.CodigoMotivoIsencao + " » " + CodigoIVA.MotivoIsencao));
			}

			return LstMotivosIsencaoIVA;
		}

		/// <summary>
		/// Retorna a lista dos Motivos de Isenção do IVA com datatable associada 
		/// </summary>
		/// <param name="LstTaxasIva">Lista das taxas de IVA, na qual é feita a extração dos motivos de isenção do IVA que não têm taxa associada</param>
		public DataTable GetDTMotivosIsencaoIva(List<CodigosIVA> LstTaxasIva) {
			DataTable LTMotivosIsencaoIVA = new DataTable();
			LTMotivosIsencaoIVA.Columns.Add("ID", System.Type.GetType("System.String"));
			LTMotivosIsencaoIVA.Columns.Add("Descricao", System.Type.GetType("System.String"));
			LTMotivosIsencaoIVA.AcceptChanges();

			// An empty first row lets a bound list offer "no reason" as a choice.
			LTMotivosIsencaoIVA.Rows.Add("", "");

			List<MotivosIsencaoIVA> LstMotivosIsencaoIVA = GetListaMotivosIsencaoIva(LstTaxasIva);

			foreach (MotivosIsencaoIVA MotivoIsencaoIVA in LstMotivosIsencaoIVA) {
				LTMotivosIsencaoIVA.Rows.Add(MotivoIsencaoIVA.ID, MotivoIsencaoIVA.Descricao);
			}
			LTMotivosIsencaoIVA.AcceptChanges();

			return LTMotivosIsencaoIVA;
		}

		public DataTable GetDTTaxasIva(string CnnIdent) {
			System.Data.DataTable ltTaxaIva = new System.Data.DataTable();
			ltTaxaIva.Columns.Add("ID", typeof(int));
			ltTaxaIva.Columns.Add("Descricao", typeof(string));
			ltTaxaIva.AcceptChanges();

			List<CodigosIVA> ListaTaxasIva = GetListaTaxaIva(CnnIdent);

			List<double> LstTaxasIva = new List<double>();

			foreach (CodigosIVA taxaIva in ListaTaxasIva) {

				// Rates are deduplicated by their raw value, so the first code with each rate
				// supplies the type in the description.
				if (!LstTaxasIva.Contains(taxaIva.Taxa)) {
					double TaxaIva = taxaIva.Taxa;
					// Fractional rates are turned into whole percentages, e.g. 0.23 becomes 23,
					// while 23 and 0 are kept as they are. The description still shows the raw
					// value.
					if (TaxaIva > 0 && TaxaIva < 1) {
						TaxaIva = Math.Round(TaxaIva * 100, 0, MidpointRounding.AwayFromZero);
					}
					ltTaxaIva.Rows.Add(TaxaIva, taxaIva.Taxa + " - " + taxaIva.TipoTaxa);
					LstTaxasIva.Add(taxaIva.Taxa);
				}
			}


			ltTaxaIva.AcceptChanges();
			return ltTaxaIva;
		}

		public DataTable GetDTCodigoTaxasIva(List<CodigosIVA> ListaCodigos) {
			DataTable ltTaxaIvaCodigos = new DataTable();
			ltTaxaIvaCodigos.Columns.Add("ID", typeof(string));
			ltTaxaIvaCodigos.Columns.Add("Descricao", typeof(string));
			ltTaxaIvaCodigos.AcceptChanges();

			foreach (CodigosIVA taxaIvaCodigos in ListaCodigos) {
				string Motivo = "";
				// An exemption reason is added for exempt types or for a zero rate, even when the
				// code and reason are empty.
				if (taxaIvaCodigos.TipoTaxa == "ISE" || taxaIvaCodigos.Taxa == 0) {
					Motivo = ". Cód. isenção: (" + taxaIvaCodigos.CodigoMotivoIsencao + ") - " + taxaIvaCodigos.MotivoIsencao;
				}
				string DescricaoCompleta = taxaIvaCodigos.CodIva + " - " + taxaIvaCodigos.Taxa + "% " + taxaIvaCodigos.Descricao + " " + Motivo;
				ltTaxaIvaCodigos.Rows.Add(taxaIvaCodigos.CodIva, DescricaoCompleta);
			}
			ltTaxaIvaCodigos.AcceptChanges();
			return ltTaxaIvaCodigos;
		}

		public List<CodigosIVA> GetListaTaxaIva(string CnnIdent) {
			AcessoAoServico Ap = new AcessoAoServico(CnnIdent);
			// The web service is reached with the access settings that have Id 1. Any error text
			// returned through sError is not passed to the caller.
			AcessoServico DadosAcesso = Ap.Get(1);
			WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(DadosAcesso);
			string sError = "";
			return ws.GetCodigosIVA(ref sError);
		}




	}
}
