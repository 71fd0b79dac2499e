/*
 * Keeps the service-access configuration record: it loads the record through a DB session, caches
 * it in a static field shared by every instance, and saves it back. On load, the record's
 * document-type configurations are checked against a fixed set of fourteen document codes and
 * repaired where needed, and any change is written through Save, which also empties the cache. The
 * lookup helpers translate between document codes, external types and enum values, always reading
 * record 1. The series lists come from a web-service client built with that same record, and two
 * dictionaries supply display labels for modules and document kinds.
 */
using System;
using System.Collections.Generic;
using Faturacao.DAL;
namespace Faturacao.API.V1
{
    public class AcessoAoServico : API
    {
  
        /// <summary>
        /// Holds the connection identifier that is also handed to the base class.
        /// </summary>
        string CnnStr;

        public AcessoAoServico(string identCnn): base(identCnn)
        {
            CnnStr = identCnn;
        }
        /// <summary>
        /// Holds a single cached record. Being static, it is shared by all instances whatever
        /// connection identifier they were built with. Null means the next Get must reload; Get
        /// fills it and Save clears it.
        /// </summary>
        static AcessoServico Acess = null;
        /// <summary>
        /// Taken around loading and caching in Get and around saving and clearing in Save, so a Get
        /// that overlaps a Save never caches the record as it was before the Save.
        /// </summary>
        static object BloqueioAcess = new object();
        /// <summary>
        /// When a record is cached, returns it whatever id is asked for, so the cache holds one
        /// record; the lookups here all pass id 1. Otherwise it loads by id under the lock. A
        /// missing record returns null and is not cached, so the next call queries again.
        /// </summary>
        public AcessoServico Get(Int32 id)
        {
            if (Acess != null)
            {
                return Acess;
            }

            lock (BloqueioAcess)
            using (var db = DB.GetSession())
            {
                var item = db.GetById<AcessoServico>(id);
                if (item == null)
                {
                    
                    return null;
                }
                // Runs before the defaults and the caching. The verification may call Save, which
                // takes the same lock again (a C# lock is reentrant for the thread holding it) and
                // sets the cache to null. Caching afterwards keeps that reset from dropping the
                // record.
                VerificaExistenciaConfigTipoDocs(item);
                
                // These default subjects are set only on the in-memory and cached copy. They reach
                // the database only if a later Save writes this object.
                if (string.IsNullOrEmpty(item.AssuntoDocsVenda))
                {
                    item.AssuntoDocsVenda = "Documentos de venda";
                }

                if (string.IsNullOrEmpty(item.AssuntoContaCorrente))
                {
                    item.AssuntoContaCorrente = "Extrato da conta corrente relativo ao";
                }
                Acess = item;
                return item;
            }
        }

        /// <summary>
        /// Updates when a record with Dados.Id exists, otherwise inserts. It then clears the cache,
        /// so the next Get reloads from the database and runs the checks and defaults again. It
        /// holds the same lock as Get's load.
        /// </summary>
        public Int32 Save(AcessoServico Dados)
        {
            lock (BloqueioAcess)
            using (var db = DB.GetSession())
            {
                if (db.Exists<AcessoServico>(Dados.Id))
                {
                    db.Update<AcessoServico>(Dados);
                }
                else
                {
                    db.Insert(Dados);
                }
                Acess = null;
                return Dados.Id;
            }
        }

        /// <summary>
        /// Returns an empty list when no record exists for id. Otherwise it returns the record's
        /// TipoDocs list as returned by Get, which may be the cached record.
        /// </summary>
        public List<ConfigTipoDoc> GetConfiguracaoTipoDocs(Int32 id)
        {
            List<ConfigTipoDoc> LstConfig = new List<ConfigTipoDoc>();
            var item = Get(id);

            if (item == null)
            {
                return LstConfig;
            }
            return item.TipoDocs;
        }

        /// <summary>
        /// Makes sure each of fourteen standard document codes has a configuration entry with a
        /// known type and nature. A missing code is appended with defaults. An entry whose
        /// TipoIdent is Indefinido or whose Natureza is empty gets its Modulo, TipoIdent and
        /// Natureza reset, and its other fields stay. Find takes the first match, so only the first
        /// of any duplicate codes is checked. All changes are saved by one Save at the end.
        /// </summary>
        public void VerificaExistenciaConfigTipoDocs(AcessoServico Ac)
        {
            if (Ac == null)
            {
                return;
            }
            // A record with Id 0 is skipped, so this method never repairs or saves it.
            if (Ac.Id == 0)
            {
                return;
            }
            Boolean Alterou = false;
            // The codes are enum descriptions. This is the same text that CodTipoDoc holds and
            // that GetTipoDocumentoPeloTipoCodigo compares against.
            string CodTipoFatura = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.Fatura);
            string CodTipoFaturaRec = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.FaturaRecibo);
            string CodTipoFaturaProF = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.FaturaProForma);
            string CodTipoNC = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.NotaDeCredito);
            string CodTipoND= Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.NotaDeDebito);
            string CodTipoRec = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.Recibo);
            string CodTipoAul = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.AutoLiquidacao);
            string CodTipoFac = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.MovDebitoContaCorrenteFac);
            string CodTipoRGC = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.MovCreditoContaCorrenteRGC);
            string CodTipoNPC = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.PagamentoAClientes);
            string CodTipoRec2 = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.RecebimentoClientes2);
            string CodTipoRegulAdiantamentos = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.RegularizacaoDeAdiantamentos);
            string CodTipoReciboAdiantamentos = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.ReciboDeAdiantamentos);
            string CodTipoReciboExcesso = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.ReciboValorExcesso);

            var LstTiposDocs = Ac.TipoDocs;
            var ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoFatura);

            // Example: a stored Fatura entry with TipoIdent Indefinido and Natureza "D" passes the
            // else-if test on its first operand. It becomes Vendas, Fatura, "D", and Alterou turns
            // true, which triggers the Save at the end.
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoFatura, CodTipoFatura, "Fatura", "", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.Fatura, "D"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.Vendas;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.Fatura;
                ConfigTipo.Natureza = "D";
            }

            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoFaturaRec);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoFaturaRec, CodTipoFaturaRec, "Fatura Recibo", "", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.FaturaRecibo, "D"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.Vendas;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.FaturaRecibo;
                ConfigTipo.Natureza = "D";
            }

            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoFaturaProF);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoFaturaProF, CodTipoFaturaProF, "Fatura-Próforma", "", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.Proforma, "D"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.Vendas;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.Proforma;
                ConfigTipo.Natureza = "D";
            }

            // Credit notes take nature "C", while invoices, receipt invoices, pro-formas and debit
            // notes take "D". These five codes sit in the Vendas module; every later code sits in
            // ContaCorrente.
            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoNC);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoNC, CodTipoNC, "Nota de crédito", "", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.NotaCredito, "C"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.Vendas;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.NotaCredito;
                ConfigTipo.Natureza = "C";
            }
            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoND);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoND, CodTipoND, "Nota de débito", "", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.NotaDebito, "D"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.Vendas;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.NotaDebito;
                ConfigTipo.Natureza = "D";
            }

            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoRec);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoRec, CodTipoRec, "Recibo", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.Recibo, "C"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.ContaCorrente;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.Recibo;
                ConfigTipo.Natureza = "C";
            }

            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoAul);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoAul, CodTipoAul, "Auto-Liquidação", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.AutoLiquidacao, "C"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.ContaCorrente;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.AutoLiquidacao;
                ConfigTipo.Natureza = "C";
            }

            // This code and the next both map to DocInterno and differ only by nature: "D" here
            // and "C" for the credit adjustment.
            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoFac);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoFac, CodTipoFac, "Mov. a débito - Acertos CC", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.DocInterno, "D"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.ContaCorrente;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.DocInterno;
                ConfigTipo.Natureza = "D";
            }

            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoRGC);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoRGC, CodTipoRGC, "Mov. a crédito - Acertos CC", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.DocInterno, "C"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.ContaCorrente;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.DocInterno;
                ConfigTipo.Natureza = "C";
            }


            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoNPC);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoNPC, CodTipoNPC, "Pagamento a cliente", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.PagamentoCliente, "D"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.ContaCorrente;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.PagamentoCliente;
                ConfigTipo.Natureza = "D";
            }

            // Shares TipoDoc.Recibo and nature "C" with the earlier receipt code. The two entries
            // differ only in their code and description.
            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoRec2);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoRec2, CodTipoRec2, "REC - Recebimento", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.Recibo, "C"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.ContaCorrente;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.Recibo;
                ConfigTipo.Natureza = "C";
            }

            // Unlike the other codes, the repair test below fires whenever TipoIdent is anything
            // but RegularizacaoAdiantamento, not only when it is Indefinido. For instance, an
            // entry set to Recibo is forced back to RegularizacaoAdiantamento with nature "C", and
            // Alterou turns true.
            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoRegulAdiantamentos);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoRegulAdiantamentos, CodTipoRegulAdiantamentos, "Regularização de adiantamentos", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.RegularizacaoAdiantamento, "C"));
            }
            else if (ConfigTipo.TipoIdent != ExternalServices.TipoDoc.RegularizacaoAdiantamento || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.ContaCorrente;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.RegularizacaoAdiantamento;
                ConfigTipo.Natureza = "C";
            }

            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoReciboAdiantamentos);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoReciboAdiantamentos, CodTipoReciboAdiantamentos, "Recibo de Adiantamento", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.Adiantamento, "C"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.ContaCorrente;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.Adiantamento;
                ConfigTipo.Natureza = "C";
            }

            ConfigTipo = LstTiposDocs.Find(x => x.CodTipoDoc == CodTipoReciboExcesso);
            if (ConfigTipo == null)
            {
                Alterou = true;
                LstTiposDocs.Add(new ConfigTipoDoc(CodTipoReciboExcesso, CodTipoReciboExcesso, "Recibo de valor em excesso", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.ValorExcesso, "C"));
            }
            else if (ConfigTipo.TipoIdent == ExternalServices.TipoDoc.Indefinido || string.IsNullOrEmpty(ConfigTipo.Natureza))
            {
                Alterou = true;
                ConfigTipo.Modulo = ExternalServices.Domain.ModuloFaturacao.ContaCorrente;
                ConfigTipo.TipoIdent = ExternalServices.TipoDoc.ValorExcesso;
                ConfigTipo.Natureza = "C";
            }

            // Saving only when something changed avoids a write on every load. The Save also
            // clears the cache, which Get refills right after this method returns.
            if (Alterou)
            {
                Save(Ac);
            }

        }

        /// <summary>
        /// Maps an enum value to the configured Tipo of record 1 by comparing the value's
        /// description with CodTipoDoc. An unknown code yields an empty string rather than null.
        /// </summary>
        public string GetTipoDocumentoPeloTipoCodigo(ExternalServices.TipoDocumento CodigoTipo)
        {
            var lst = GetConfiguracaoTipoDocs(1);
            var cfg = lst.Find(x => x.CodTipoDoc == Helpers.Utils.GetEnumDescription(CodigoTipo));

            if (cfg == null)
            {
                return "";
            }
            else
            {
                return cfg.Tipo;

            }
        }
        /// <summary>
        /// Same lookup as above, but with the raw code text, so a caller passing an enum
        /// description directly gets the same result.
        /// </summary>
        public string GetTipoDocumentoPeloCodigo(string CodigoTipo)
        {
            var lst = GetConfiguracaoTipoDocs(1);
            var cfg = lst.Find(x => x.CodTipoDoc == CodigoTipo);

            if (cfg == null)
            {
                return "";
            }
            else
            {
                return cfg.Tipo;

            }
        }

        /// <summary>
        /// Reverse lookup: finds the first entry of record 1 whose Tipo equals the given text and
        /// turns its CodTipoDoc back into the enum through the description. No match throws
        /// ArgumentException, whereas the two lookups above return an empty string.
        /// </summary>
        public ExternalServices.TipoDocumento GetTipoDocumentoPeloTipo(string CodigoTipoExterno)
        {
            var lst = GetConfiguracaoTipoDocs(1);
            var cfg = lst.Find(x => x.Tipo == CodigoTipoExterno);

            if (cfg == null)
            {
                throw new ArgumentException();
                
            }
            else
            {
                return Helpers.Utils.GetEnumValueFromDescription<ExternalServices.TipoDocumento>(cfg.CodTipoDoc);
            }
        }

        /// <summary>
        /// Builds the web-service client from record 1 and returns its series list; the out message
        /// is discarded.
        /// </summary>
        public List<ExternalServices.Domain.SeriesDocs> GetListaSeries()
        {
            var cfg = Get(1);
            var service = new ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2(cfg);
            var msg = "";
            return service.GetSeriesTipoDOC(out msg);
        }

        public List<ExternalServices.Domain.SeriesDocs> GetListaSeries(int AnoInicial, int AnoFinal)
        {
            var cfg = Get(1);
            var service = new ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2(cfg);
            var msg = "";
            var lst = service.GetSeriesTipoDOC(out msg);
            // Keeps only series that lie wholly within the range: start year at or after
            // AnoInicial and end year at or before AnoFinal. With both bounds set to year Y, a
            // series starting in Y-1 and ending in Y is dropped because its start year is below Y.
            lst = lst.FindAll(x => x.DataInicial.Year >= AnoInicial && x.DataFinal.Year <= AnoFinal);
            return lst;
        }
        public List<ExternalServices.Domain.SeriesDocs> GetListaSeriesRecibos()
        {
            var cfg = Get(1);
            var service = new ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2(cfg);
            var msg = "";
            // Uses the same client as GetListaSeries but calls GetSeriesTipoDOCRE instead; any
            // message is discarded.
            return service.GetSeriesTipoDOCRE(out msg);
        }

        /// <summary>
        /// Regenerates the query indexes for AcessoServico through the session's maintenance API.
        /// It leaves the static cache as it is.
        /// </summary>
        public void Reindexar()
        {
            using (var s = DB.GetSession())
            {
                s.Db.Maintenance.RegenerateQueryIndexesFor<AcessoServico>();
            }
        }

        /// <summary>
        /// Builds a new dictionary on each call, with one label for each of the two modules the
        /// default configurations use.
        /// </summary>
        public Dictionary<ExternalServices.Domain.ModuloFaturacao, string> GetModulosFaturacao()
        {
            var dic = new Dictionary<ExternalServices.Domain.ModuloFaturacao, string>();
            dic[ExternalServices.Domain.ModuloFaturacao.Vendas] = "Vendas";
            dic[ExternalServices.Domain.ModuloFaturacao.ContaCorrente] = "Contas correntes";
            return dic;
        }

        /// <summary>
        /// Labels fourteen TipoDoc values for display. Indefinido has no entry, and
        /// FaturaAdiantamento and RegularizacaoContaCorrente are labelled although no default
        /// configuration above uses them. A new dictionary is built on each call.
        /// </summary>
        public Dictionary<ExternalServices.TipoDoc, string> GetTiposDocsFaturacao()
        {
            var dic = new Dictionary<ExternalServices.TipoDoc, string>();

            dic[ExternalServices.TipoDoc.Fatura] = "Fatura";
            dic[ExternalServices.TipoDoc.FaturaRecibo] = "Fatura/Recibo";
            dic[ExternalServices.TipoDoc.NotaCredito] = "Nota de crédito";
            dic[ExternalServices.TipoDoc.NotaDebito] = "Nota de débito";
            dic[ExternalServices.TipoDoc.Proforma] = "Pró-forma";
            dic[ExternalServices.TipoDoc.Recibo] = "Recibo";
            dic[ExternalServices.TipoDoc.ValorExcesso] = "Valor em excesso";
            dic[ExternalServices.TipoDoc.DocInterno] = "Documento interno";
            dic[ExternalServices.TipoDoc.Adiantamento] = "Recibo de adiantamento";
            dic[ExternalServices.TipoDoc.PagamentoCliente] = "Pagamento a cliente";
            dic[ExternalServices.TipoDoc.FaturaAdiantamento] = "Fatura de adiantamento";
            dic[ExternalServices.TipoDoc.AutoLiquidacao] = "Auto-Liquidação";
            dic[ExternalServices.TipoDoc.RegularizacaoAdiantamento] = "Regularização de adiantamento";
            dic[ExternalServices.TipoDoc.RegularizacaoContaCorrente] = "Regularização de conta corrente";

            return dic;
        }


    }
}
