/*
 * Builds a customer account statement as ContaCorrente lines from three sources (sales documents,
 * settlement receipts and pending account documents) and records sales documents as uncollectable.
 * Each source has its own CriaLinhasContaCorrente overload, which picks the debit and credit
 * document types and hands every document to CriaLinhaContaCorrente to split its value into debit,
 * credit and balance. GetContaCorrente and GetContaCorrenteAgenda run the same pipeline, over all
 * documents or over one agenda. They zero receipts linked to cancelled sales documents, flag lines
 * whose id is uncollectable, then sort by DataModificacao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosGeralService : BaseService
    {
        /// <summary>
        /// Builds the statement over every document each source service returns.
        /// GetContaCorrenteAgenda repeats these steps for one agenda, so a change here usually
        /// belongs there too.
        /// </summary>
        public List<ContaCorrente> GetContaCorrente(AcessoServico DadosAcesso)
        {
            var lst = new List<ContaCorrente>();

            //DOCUMENTOS DE VENDA
            var service = new DocumentosVendaService();
            var LstDocsVenda = service.GetDocumentos();
            lst.AddRange(CriaLinhasContaCorrente(LstDocsVenda, DadosAcesso));

            //DOCUMENTOS DE LIQUIDAÇÃO

            var serviceLiquidacao = new DocumentosLiquidacaoService();
            var LstDocsLiquidacao = serviceLiquidacao.GetDocumentos();

            // Aponta documentos anulados a 0.00
            if (LstDocsLiquidacao.Count > 0 && LstDocsVenda.Count > 0)
            {
                // Receipts tied to cancelled sales documents are zeroed here, before their lines
                // are built, because CriaLinhaContaCorrente copies Valor when the line is created.
                // Zeroing them later would leave the old amount on the statement.
                var LstDocsVendaAnuladosIds = LstDocsVenda.FindAll(x => x.Anulado == true);
                var LstIdsDocs = (LstDocsVendaAnuladosIds.Select(x => x.ExternalIDdoc).Distinct()).ToList();
                // Returns the receipt ids linked to the given document ids. A receipt whose
                // ExternalIDRecibo is in this set keeps its line but shows 0.00.
                var HashIdsLiquidacoes = serviceLiquidacao.GetIdsLiquidacoesDocumento(LstIdsDocs);

                foreach (var rec in LstDocsLiquidacao)
                {
                    if (HashIdsLiquidacoes.Contains(rec.ExternalIDRecibo))
                        rec.Valor = 0;

                }
            }

            lst.AddRange(CriaLinhasContaCorrente(LstDocsLiquidacao, DadosAcesso));


            //DOCUMENTOS PENDENTES CC
            var servicePendentesCC = new DocumentosPendentesCCService();
            var LstDocsPendentesCC = servicePendentesCC.GetDocumentos();
            lst.AddRange(CriaLinhasContaCorrente(LstDocsPendentesCC, DadosAcesso));

            // Marcação dos Docs Incobraveis
            if (lst.Count > 0)
            {
                var ServiceDocsGerais = new DocumentosGeralService();
                var HashIdsDocsIncobraveis = ServiceDocsGerais.GetIdsDocsIncobraveis();
                foreach (var rec in lst)
                {
                    // Lines from all three sources are matched by IdentDoc.IDdoc, which holds
                    // ExternalIDdoc for sales and pending documents and ExternalIDRecibo for
                    // receipts.
                    if (HashIdsDocsIncobraveis.Contains(rec.IdentDoc.IDdoc))
                        rec.Incobravel = true;
                }
            }

            // OrderBy is stable, so lines with equal DataModificacao keep insertion order: sales
            // first, then receipts, then pending documents.
            return lst.OrderBy(x => x.DataModificacao).ToList();
        }

        /// <summary>
        /// Runs the same steps as GetContaCorrente, with each source narrowed to IdAgenda through
        /// its GetDocumentosAgenda method.
        /// </summary>
        public List<ContaCorrente> GetContaCorrenteAgenda(int IdAgenda,AcessoServico DadosAcesso)
        {
            var lst = new List<ContaCorrente>();

            //DOCUMENTOS DE VENDA
            var service = new DocumentosVendaService();
            var LstDocsVenda = service.GetDocumentosAgenda(IdAgenda);
            lst.AddRange(CriaLinhasContaCorrente(LstDocsVenda, DadosAcesso));

            //DOCUMENTOS DE LIQUIDAÇÃO

            var serviceLiquidacao = new DocumentosLiquidacaoService();
            var LstDocsLiquidacao = serviceLiquidacao.GetDocumentosAgenda(IdAgenda);

            // Aponta documentos anulados a 0.00
            if (LstDocsLiquidacao.Count > 0 && LstDocsVenda.Count > 0)
            {
                var LstDocsVendaAnuladosIds = LstDocsVenda.FindAll(x => x.Anulado == true);
                var LstIdsDocs = (LstDocsVendaAnuladosIds.Select(x => x.ExternalIDdoc).Distinct()).ToList();
                var HashIdsLiquidacoes = serviceLiquidacao.GetIdsLiquidacoesDocumento(LstIdsDocs);

                foreach (var rec in LstDocsLiquidacao)
                {
                    if (HashIdsLiquidacoes.Contains(rec.ExternalIDRecibo))
                        rec.Valor = 0;

                }
            }

            lst.AddRange(CriaLinhasContaCorrente(LstDocsLiquidacao, DadosAcesso));


            //DOCUMENTOS PENDENTES CC
            var servicePendentesCC = new DocumentosPendentesCCService();
            var LstDocsPendentesCC = servicePendentesCC.GetDocumentosAgenda(IdAgenda);
            lst.AddRange(CriaLinhasContaCorrente(LstDocsPendentesCC, DadosAcesso));

            // Marcação dos Docs Incobraveis
            if (lst.Count > 0)
            {
                var ServiceDocsGerais = new DocumentosGeralService();
                var HashIdsDocsIncobraveis = ServiceDocsGerais.GetIdsDocsIncobraveis();
                foreach (var rec in lst)
                {
                    if (HashIdsDocsIncobraveis.Contains(rec.IdentDoc.IDdoc))
                        rec.Incobravel = true;
                }
            }

            return lst.OrderBy(x => x.DataModificacao).ToList();
        }

        /// <summary>
        /// Classifies the document by TipoDoc. The debit list is checked first, so a type in both
        /// lists counts as a debit, and a type in neither yields a line with 0 debit, 0 credit and
        /// 0 balance.
        /// </summary>
        private static ContaCorrente CriaLinhaContaCorrente(IdentDocumento IdentDoc,
            List<string> TiposDocDebito, List<string> TiposDocCredito, DateTime? DataDocumento, string CodEntidade, string NIFEntidade,
            string NomeEntidade, double Valor, DateTime? ModifiedOnExternal, bool Anulado,
            bool ValorNegativo)
        {
            double ValorDebitar = 0;
            double ValorCreditar = 0;
            double SaldoCC = 0;
            if (TiposDocDebito.Contains(IdentDoc.TipoDoc))
                ValorDebitar = Valor;
            else if (TiposDocCredito.Contains(IdentDoc.TipoDoc))
                ValorCreditar = Valor;

            // Unless ValorNegativo is set, the sign of Valor is dropped. For example, a
            // credit-type document with Valor -40 gives credit 40 and balance -40, and with
            // ValorNegativo true it gives credit -40 and balance 40.
            if (ValorNegativo == false)
            {
                ValorCreditar = Math.Abs(ValorCreditar);
                ValorDebitar = Math.Abs(ValorDebitar);
            }

            // The balance uses the unrounded values, and all three amounts are then rounded to 2
            // decimals with midpoint values going away from zero.
            SaldoCC = ValorDebitar - ValorCreditar;

            return new ContaCorrente(
                IdentDoc,
                 DataDocumento,
                 Math.Round(ValorDebitar, 2, MidpointRounding.AwayFromZero),
                 Math.Round(ValorCreditar, 2, MidpointRounding.AwayFromZero),
                 CodEntidade,
                 NIFEntidade,
                 NomeEntidade,
                 Math.Round(SaldoCC, 2, MidpointRounding.AwayFromZero),
                 ModifiedOnExternal);
        }

        public static List<ContaCorrente> CriaLinhasContaCorrente(List<DocumentoDeVenda> LstDocs, AcessoServico dadosAcesso)
        {
            // Sales documents take their debit and credit types from the access data's
            // Vendas-module types with Natureza "D" or "C".
            var LstTipoDoc = dadosAcesso.TipoDocs.FindAll(x => x.Modulo == ModuloFaturacao.Vendas);
            var creditoNatTipoDoc = LstTipoDoc.FindAll(x => x.Natureza == "C").Select(y => y.CodTipoDoc).ToList();
            var debitoNatTipoDoc = LstTipoDoc.FindAll(x => x.Natureza == "D").Select(y => y.CodTipoDoc).ToList();

            var LstLinhas = new List<ContaCorrente>();
            foreach (var doc in LstDocs)
            {
                var IdentDoc = new IdentDocumento(doc.ExternalIDdoc, doc.TipoDoc, doc.TipoDocExternal, doc.Serie, doc.Numero);
                var ValorDebitar = doc.ValorTotal;

                // A cancelled document still gets a line, with value 0, so it stays visible on the
                // statement.
                if (doc.Anulado == true)
                    ValorDebitar = 0;

                // ValorNegativo is false, so negative totals are taken as absolute amounts.
                var LinhaContaCorrente = CriaLinhaContaCorrente(
                 IdentDoc,
                 debitoNatTipoDoc,
                 creditoNatTipoDoc,
                 doc.DataDocumento,
                 doc.CodEntidade,
                 doc.NIFEntidade,
                 doc.NomeEntidade,
                 ValorDebitar,
                 doc.ModifiedOnExternal,
                 doc.Anulado,
                 false);

                LstLinhas.Add(LinhaContaCorrente);
            }

            return LstLinhas;
        }


        public static List<ContaCorrente> CriaLinhasContaCorrente(List<DocumentoDeLiquidacao> LstDocs, AcessoServico dadosAcesso)
        {
            // Receipts use the types of the ContaCorrente module instead of Vendas.
            var LstTipoDoc = dadosAcesso.TipoDocs.FindAll(x => x.Modulo == ModuloFaturacao.ContaCorrente);
            var creditoNatTipoDoc = LstTipoDoc.FindAll(x => x.Natureza == "C").Select(y => y.CodTipoDoc).ToList();
            var debitoNatTipoDoc = LstTipoDoc.FindAll(x => x.Natureza == "D").Select(y => y.CodTipoDoc).ToList();

            var LstLinhas = new List<ContaCorrente>();
            foreach (var doc in LstDocs)
            {
                // Receipts are identified by ExternalIDRecibo and NumDoc, and Valor may already be
                // 0 if the receipt belongs to a cancelled sales document.
                var IdentDoc = new IdentDocumento(doc.ExternalIDRecibo, doc.TipoDoc, doc.TipoDocExternal, doc.Serie, doc.NumDoc);
                var ValorNegativo = false;

                LstLinhas.Add(
                    CriaLinhaContaCorrente(IdentDoc,
                 debitoNatTipoDoc,
                 creditoNatTipoDoc,
                 doc.DataDoc,
                 doc.CodEntidade,
                 doc.NIF,
                 doc.NomeCliente,
                 doc.Valor,
                 doc.ModifiedOnExternal,
                 false,
                 ValorNegativo));


            }

            return LstLinhas;
        }

        public static List<ContaCorrente> CriaLinhasContaCorrente(
            List<DocumentoPendenteCC> LstDocs, AcessoServico DadosAcesso)
        {
            var LstLinhas = new List<ContaCorrente>();

            // Pending documents start from a fixed set of debit and credit types, extended with
            // the access data's TipoDocsCC entries, by Documento and Natureza, when any exist.
            var TipoDocDebito = new List<string>() { "RGC", "FAC" };
            var TipoDocCredito = new List<string>() { "RAD", "VEC" };

            var ListRCDefault = new List<string>() { "RGC" };

            if (DadosAcesso.TipoDocsCC != null && DadosAcesso.TipoDocsCC.Count > 0)
            {
                TipoDocDebito.AddRange(DadosAcesso.TipoDocsCC.FindAll(x => x.Natureza == "D").Select(y => y.Documento));
                TipoDocCredito.AddRange(DadosAcesso.TipoDocsCC.FindAll(x => x.Natureza == "C").Select(y => y.Documento));
            }

            foreach (var doc in LstDocs)
            {
                // VEC documents get no line at all.
                if (doc.TipoDoc == "VEC")
                    continue;

                // Raises ModifiedOnExternal to CreatedOnExternal when it is earlier, changing the
                // caller's document object as well as the line built from it.
                if (doc.ModifiedOnExternal < doc.CreatedOnExternal)
                    doc.ModifiedOnExternal = doc.CreatedOnExternal;


                // Only RGC keeps the sign of its value. An RGC with ValorTotal -25 debits -25 and
                // has a balance of -25, while a FAC with -25 debits 25.
                var InvValor = ListRCDefault.Contains(doc.TipoDoc);

                var IdentDoc = new IdentDocumento(doc.ExternalIDdoc, doc.TipoDoc, doc.TipoDocExternal, doc.Serie, doc.Numero);
                var ValorDebitar = doc.ValorTotal;

                if (doc.Anulado == true)
                    ValorDebitar = 0;

                LstLinhas.Add(
                    CriaLinhaContaCorrente(IdentDoc,
                 TipoDocDebito,
                 TipoDocCredito,
                 doc.DataDocumento,
                 doc.CodEntidade,
                 doc.NIFEntidade,
                 doc.NomeEntidade,
                 ValorDebitar,
                 doc.ModifiedOnExternal,
                 doc.Anulado,
                 InvValor));

            }

            return LstLinhas;

        }

        public Dictionary<string, DocumentoDeVenda> GetDicIdDocumentoVenda(List<string> LstIdsDoc)
        {
            var dic = new Dictionary<string, DocumentoDeVenda>();

            // An empty id list returns an empty dictionary without querying.
            if (LstIdsDoc.Count == 0)
                return dic;

            var Service = new DocumentosVendaService();
            var LstDocs = Service.GetDocumentosIds(LstIdsDoc);
            foreach (var doc in LstDocs)
            {
                // If several documents share an ExternalIDdoc, the first one returned is kept.
                if (!dic.ContainsKey(doc.ExternalIDdoc))
                    dic.Add(doc.ExternalIDdoc, doc);
            }

            return dic;
        }

        /// <summary>
        /// Turns the uncollectable ids into sales-document descriptions from GetDescricaoDoc. Ids
        /// with no matching sales document are dropped, and equal descriptions collapse into one
        /// entry.
        /// </summary>
        public HashSet<string> GetNomesDocsIncobraveis()
        {
            var HashIdsDocsInc = GetIdsDocsIncobraveis();
            if (HashIdsDocsInc.Count == 0)
                return new HashSet<string>();

            var DicDocVenda = GetDicIdDocumentoVenda(HashIdsDocsInc.ToList());
            var ListNomes = DicDocVenda.Values.Select(x => x.GetDescricaoDoc());

            return new HashSet<string>(ListNomes);
        }

        public DocumentoIncobravel SaveDocumentoIncobravel(DocumentoIncobravel d, string Utilizador)
        {
            return Save(d, Utilizador);
        }

        /// <summary>
        /// Finds the sales document by type, series and number. When none exists, nothing is saved
        /// and null is returned; otherwise a row with its ExternalIDdoc is saved for Utilizador.
        /// </summary>
        public DocumentoIncobravel SaveDocumentoIncobravel(string tipoDoc, string serie, int numDoc, string Utilizador)
        {
            var service = new DocumentosVendaService();
            var doc = service.GetDocumento(tipoDoc, serie, numDoc);

            if (doc == null)
                return null;

            var incob = new DocumentoIncobravel(doc.ExternalIDdoc);
            return Save(incob, Utilizador);
        }




    }
}
