/*
 * Reads and updates the notes for a document through the V1 API. GetObservacoes returns an empty
 * notes object carrying the id when none exists. AtualizaObservacoes appends a note on a new line
 * unless that text is already contained, then saves. The constructor also loads access record 1
 * and fills missing values with empty ones.
 */
using System;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.API.V1;

namespace Faturacao.Services
{
    public class DocumentosObservacoesService
    {
        private API.V1.APIDocumentoObservacoes APIDocsObs;
        private AcessoAoServico ApiAcesso;
        AcessoServico DadosAcesso;
        string CnnIdent;

        public DocumentosObservacoesService(string cnnIdent)
        {
            CnnIdent = cnnIdent;
            APIDocsObs = new APIDocumentoObservacoes(CnnIdent);
            ApiAcesso = new AcessoAoServico(CnnIdent);
            DadosAcesso = ApiAcesso.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            if (DadosAcesso.WsUrl == null)
            {
                DadosAcesso.WsUrl = "";
            }
        }

        public Faturacao.ExternalServices.Domain.DocumentoObservacoes GetObservacoes(string IdDoc)
        {
            var res = APIDocsObs.Get(IdDoc);
            if (res == null)
            {
                return new ExternalServices.Domain.DocumentoObservacoes() { IdDoc = IdDoc };
            }

            return res;
        }

        public void AtualizaObservacoes(string IdDoc, string Observ)
        {
            var res = APIDocsObs.Get(IdDoc);
            if (res == null)
            {
                // A first note is stored with no leading newline.
                res = new ExternalServices.Domain.DocumentoObservacoes() { IdDoc = IdDoc, Observacao = Observ };
            }
            else
            {
                // This is a substring check, so text already inside a longer note, or an empty
                // Observ, counts as present and nothing is saved.
                if ((res.Observacao ?? "").Contains(Observ))
                {
                    return;
                }
                // Example: stored A plus new B saves A, a newline, then B.
                res.Observacao += Environment.NewLine + Observ;
            }

            SaveObservacao(res);
        }

        public DocumentoObservacoes SaveObservacao(DocumentoObservacoes obsDoc)
        {
            return APIDocsObs.Save(obsDoc);
        }
    }
}
