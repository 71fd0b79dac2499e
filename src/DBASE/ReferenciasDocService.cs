/*
 * Persists references generated for sales documents, opening a new OrmLite connection for each
 * call. Save first asks DaReferenciaMBDoDocumento for the document's existing code and writes only
 * when that comes back null or empty.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack.OrmLite;
using Faturacao.DBASE.Models;

namespace Faturacao.DBASE
{
    public partial class ReferenciasDocService : BaseService
    {
        #region Referencias para pagamentos mbway de documentos

        /// <summary>
        /// RETORNA TODAS AS REFERENCIAS
        /// </summary>
        /// <returns></returns>
        private IEnumerable<ReferenciaGeradaDocFat> ReadAll()
        {
            using (var cnn = DBFactory.Open())
            {
                return cnn.Select<ReferenciaGeradaDocFat>();
            }
        }


        /// <summary>
        /// GRAVA UMA REFERENCIA
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public ReferenciaGeradaDocFat Save(ReferenciaGeradaDocFat log, string Utilizador)
        {
            var cod = DaReferenciaMBDoDocumento(log.IDDoc);
            // A non-empty code for log.IDDoc returns log as passed and writes nothing, so a
            // repeated save for the same document stores nothing new.
            if (!string.IsNullOrEmpty(cod))
            {
                return log;
            }

            using (var cnn = DBFactory.Open())
            {
                return cnn.Save<ReferenciaGeradaDocFat>(log, Utilizador);
            }
        }

        #endregion
        
    }
}
