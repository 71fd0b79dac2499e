/*
 * Reads, saves and deletes settlement headers and lines through the BaseService helpers, and
 * imports a receipt from the billing web service. GravaReciboLinhas saves the header, asks the
 * service for the lines of the document's external id and saves each line pointing at the saved
 * header's ID. Headers saved through SaveDocumento always pass through CheckDates first.
 */
using Faturacao.DBASE.Models.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using System.Collections.Generic;
namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosLiquidacaoService : BaseService
    {
        #region Getts

		public List<DocumentoDeLiquidacao> GetDocumentos()
		{
			return Get<DocumentoDeLiquidacao>();
		}

		public List<LinhaDocumentoDeLiquidacao> GetLinhasDocumentos()
		{
			return Get<LinhaDocumentoDeLiquidacao>();
		}

		#endregion

		#region Saves

        public DocumentoDeLiquidacao SaveDocumento(DocumentoDeLiquidacao p, string Utilizador)
        {
			p.CheckDates();
            return Save(p, Utilizador);
        }
        public void RemoveAllDocumentosLiquidacao()
        {
            // Lines go before headers, so no line is left pointing at a header that has already
            // been deleted.
            RemoveAllLinhasDocLiquidacao();
            base.DeleteAll<DocumentoDeLiquidacao>();
        }

        public LinhaDocumentoDeLiquidacao SaveLinhaDocumento(LinhaDocumentoDeLiquidacao p, string Utilizador)
        {
			return Save(p, Utilizador);
        }
        public void RemoveAllLinhasDocLiquidacao()
        {
            base.DeleteAll<LinhaDocumentoDeLiquidacao>();
        }

		#endregion
        /// <summary>
        /// Any exception from either branch is caught and turned into false, so a caller can't tell
        /// which step failed. Without apagaDoc the header stays, saved again with Valor 0.
        /// </summary>
        public bool AnulaDocumento(string IdDoc, bool apagaDoc, string utilizadorLog)
        {
            try
            {
                if (apagaDoc)
                {
                    /* quando elimina o doc de liquid, só tem de eliminar o cabeçalho
                       as linhas por si não são eliminadas*/
                    this.DeleteRecibo(IdDoc);    
                }
                else
                {
                    DocumentoDeLiquidacao doc = this.GetDocumento(IdDoc);
                    doc.Valor = 0;
                    this.SaveDocumento(doc, utilizadorLog);
                }
                return true;
            }
            catch { return false; }
        }

		/// <summary>
		/// Saves the receipt header first because each line needs the ID generated for it. Lines
		/// come from the web service; if it reports an error instead of lines, the header is deleted
		/// again and the error is thrown with the service's message.
		/// </summary>
		public ReciboLinhas GravaReciboLinhas(Documento Rec, int IdAgenda, bool Estorno, AcessoServico DadosAcesso, string Utilizador)
		{
			WsFaturacaoDocumentosV3 wsFat = new WsFaturacaoDocumentosV3(DadosAcesso);

			DocumentoDeLiquidacao DRec = new DocumentoDeLiquidacao(0, Rec.IDdoc, Rec.Cliente.Nome, 
                                                    Rec.Cliente.CodEntidade, Rec.Cliente.Nif, 
													Rec.DataDoc, Rec.TipoDocumento, Rec.TipoDocExterno, 
                                                    Rec.Serie, Rec.Numero, Rec.TotalDocumento, 
                                                    Rec.ModoPag, 
													Rec.Obs, Rec.DataGravacao, Rec.DataAtualizacao, IdAgenda);
			DRec.Estorno = Estorno;
			// Later code reads DRec.ID from the object Save returns, both for the lines and for
			// the cleanup delete.
			DRec = SaveDocumento(DRec, Utilizador);

			string msg="";
			List<LinhasLiquidacao> LstLinRec = wsFat.GetLinhasLiquidacoes(ref msg, new List<string> {Rec.IDdoc});
			// There are three cases. A null list deletes the header and throws with msg, which may
			// be empty. An empty list with a message does the same. An empty list with no message
			// keeps the header and returns it with no lines.
			if (LstLinRec == null || (LstLinRec.Count == 0 && !string.IsNullOrEmpty(msg)))
			{
				Delete<DocumentoDeLiquidacao>(DRec.ID);
				throw new System.Exception(msg);
			}
			
			List<LinhaDocumentoDeLiquidacao> LDoc = new List<LinhaDocumentoDeLiquidacao>();
			LinhaDocumentoDeLiquidacao DL;
			foreach (LinhasLiquidacao l in LstLinRec)
			{
				DL = new LinhaDocumentoDeLiquidacao(0, l.IdLinha, l.IdRecibo, DRec.ID, l.ValorRecebido, l.ValorPendente,
													l.TipoDocOrig, l.SerieOrig, l.NumDocOrig, l.IdDoc);
				SaveLinhaDocumento(DL, Utilizador);
				// The list holds the objects built here; what SaveLinhaDocumento returns is not
				// used.
				LDoc.Add(DL);
			}
			
			return new ReciboLinhas(DRec, LDoc);
		}
    }
}
