/*
 * Reads and stores DocumentoObservacoes records, and each method opens its own database session
 * and disposes it before returning. Save inserts or updates by Id, the Get overloads fetch one
 * record by IdDoc or all records, and GetIdsDocComObservacoes returns the set of document ids that
 * carry a non-empty observation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DAL;
using Faturacao.ExternalServices.Domain;
using Faturacao.Services;

namespace Faturacao.API.V1
{
    public class APIDocumentoObservacoes : API
    {
        private string CnnStr;
        public APIDocumentoObservacoes(string identCnn):base(identCnn)
        {
            CnnStr = identCnn;
        }

        /// <summary>
        /// Grava ou actualiza o documento recebido por parametro.
        /// </summary>
        /// <param name="docObs">documento a gravar</param>
        /// <returns>Documento gravado.</returns>
        public DocumentoObservacoes Save(DocumentoObservacoes docObs)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                // An existing Id means update, otherwise the record is inserted, and the same
                // instance is returned either way.
                if (session.Exists<DocumentoObservacoes>(docObs.Id))
                {
                    session.Update(docObs);
                }
                else
                {
                    session.Insert(docObs);
                }
                return docObs;
            }
        }

        public DocumentoObservacoes Get(string IdDoc)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                // When no row matches IdDoc the result is null, and if several match, the first
                // one read is returned.
                return session.Query<DocumentoObservacoes>().Where(x => x.IdDoc == IdDoc).ToList().DefaultIfEmpty().FirstOrDefault();
            }

        }

        public List<DocumentoObservacoes> Get()
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                return session.Query<DocumentoObservacoes>().ToList().ToList();
            }

        }


        /// <summary>
        /// Devolve um HashSets com todos os ids dos 
        /// DocumentoObservacoes que possuem observações
        /// </summary>
        /// <returns>Hashet com os Ids dos Docs com observações</returns>
        public HashSet<string> GetIdsDocComObservacoes()
        {
            List<DocumentoObservacoes> listaDocsObs;
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                // Results are materialized inside the using block so the set can be built after
                // the session is disposed, and whitespace-only observations still count as
                // present.
                listaDocsObs = session.Query<DocumentoObservacoes>()
                    .Where(x => x.Observacao != null && x.Observacao != String.Empty).ToList().ToList();
            }
            // Duplicate IdDoc values collapse into one entry.
            return new HashSet<string>(listaDocsObs.Select(x => x.IdDoc));
        }

    }
}
