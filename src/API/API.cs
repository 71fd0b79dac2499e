/*
 * Runs setup once for every derived service: the first construction registers identCnn and runs
 * migrations under a lock; later constructions skip it, even with another identCnn, until
 * ResetInitialization clears the flag.
 */
using Faturacao.API.V2;
using InovarMais.Core;
using System.Linq.Expressions;

namespace Faturacao.API {
    public class API {

        protected API(string identCnn) {
            if (initialized) {
                return;
            }

            lock (gate) {
                if (initialized) {
                    return;
                }
                InovarMais.Core.SQL.SetConnectionString(InovarMais.Core.Shared.BdItem.BDMais, identCnn);

                //para os projetos de backoffice chamá-lo diretamente do app_start
                DAL.Migrations.UpdateBase.RunMigrations();
                // Set last, so if migrations throw, the flag stays false and the next construction
                // retries the whole setup.
                initialized = true;
            }
        }


        private static object gate = new object();
        private static bool initialized;

        public static void ResetInitialization() {
            initialized = false;
        }
    }
}
