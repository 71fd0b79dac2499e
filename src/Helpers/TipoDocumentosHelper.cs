/*
 * Maps external document type codes to internal ones, but only when the NIF read from the service
 * access record equals NIFMocambique. FAC, FAR and FAP become FA, NCR becomes NC, REC becomes RE,
 * and anything else passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;

namespace Faturacao.Helpers
{
	public static class TipoDocumentosHelper
	{
		#region Para obter os tipos de documentos no formato do Moçambique

		private static object Semaforo = new object();
		private static string NIFEscola = null;
		private static string NIFMocambique = "600063500";
		private static string NIFTestes = "123456789";

		/// <summary>
		/// Loads record 1 once per process and caches its NIF in a static field, so the first
		/// CnnIdent decides for every later call. A missing record is replaced by a fallback
		/// object.
		/// </summary>
		private static void CheckNIFEscola(string CnnIdent)
		{
			if (NIFEscola != null)
				return;

			AcessoAoServico db = new AcessoAoServico(CnnIdent);
			var ds = db.Get(1);
			if (ds == null)
				ds = new AcessoServico(0, "", "", "", false, false);

			NIFEscola = ds.Nif;
		}

		public static string GetNossoTipoDoc(string TipoDocExterno, string CnnIdent)
		{
			CheckNIFEscola(CnnIdent);

			if (NIFEscola == NIFMocambique)
			{
				List<string> LFac = new List<string>() { "FAC", "FAR", "FAP" };
				List<string> LNC = new List<string>() { "NCR" };
				List<string> LRec = new List<string>() { "REC" };

				if (LFac.Contains(TipoDocExterno))
					return "FA";

				if (LNC.Contains(TipoDocExterno))
					return "NC";

				if (LRec.Contains(TipoDocExterno))
					return "RE";
			}

			return TipoDocExterno;
		}

		static Dictionary<string, string> DcIdsDocTipoDoc;

		#endregion
	}
}
