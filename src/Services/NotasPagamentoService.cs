/*
 * Builds NotaPagamento records for given document ids by joining schedule lines with sales
 * documents and generated payment references from several services. Each note pairs a payment
 * document, found through a line's IDdoc, with an original document, found through its IdDocNC.
 * Lines missing either document are dropped. GetDocumento is the single-id form of
 * GetDocumentosIds.
 */
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices.Domain;
using System.Collections.Generic;
using System.Linq;


namespace Faturacao.Services
{
    public class NotasPagamentoService
    {


        /// <summary>
        /// Returns null when no note is built. If several notes come back, it returns the first.
        /// </summary>
        public NotaPagamento GetDocumento(string IdDoc)
        {
            List<NotaPagamento> Lst = GetDocumentosIds(new List<string> { IdDoc });

            if (Lst.Count == 0)
                return null;
            else
                return Lst.First();
        }


        public List<NotaPagamento> GetDocumentosIds(List<string> LstIdDocs)
        {
            List<NotaPagamento> LstRes = new List<NotaPagamento>();

            // An empty id list returns before any service is created.
            if (LstIdDocs.Count == 0)
                return LstRes;


            AgendaService agendaService = new AgendaService();
            var LinhaAgendaNotaPagamento = agendaService.GetLinhasAgendasComNotasCredito(LstIdDocs);

            // The IDdoc values of the matched lines identify the payment documents.
            List<string> LidsDocsNC = LinhaAgendaNotaPagamento.Select(x => x.IDdoc).Distinct().ToList();

            ReferenciasDocService referenciasDocService = new ReferenciasDocService();
            // The references are keyed by payment document id and are looked up per line below.
            Dictionary<string, ReferenciaGeradaDocFat> DcReferenciasPga = referenciasDocService.DaDicIdDocMBDoDocumento(LidsDocsNC);

            DocumentosVendaService documentosVendaService = new DocumentosVendaService();


            var DocumentosNCPagamento = documentosVendaService.GetDocumentosIdsNotasPagamento(LidsDocsNC);
            var DcDocsAssociados = new Dictionary<string, DocumentoDeVenda>();

            // The indexer keeps the last document for a repeated ExternalIDdoc instead of
            // throwing.
            foreach (var docNcPga in DocumentosNCPagamento)
            {
                DcDocsAssociados[docNcPga.ExternalIDdoc] = docNcPga;
            }

            // Keeps only lines whose payment document was found, so the next query fetches
            // originals just for these lines.
            LinhaAgendaNotaPagamento = LinhaAgendaNotaPagamento.FindAll(x => DcDocsAssociados.ContainsKey(x.IDdoc));




            // The IdDocNC values identify the original documents.
            var LidsDocsNCRaw = LinhaAgendaNotaPagamento.Select(x => x.IdDocNC).Distinct().ToList();

            var LstDocNCRaw = documentosVendaService.GetDocumentosIds(LidsDocsNCRaw);
            var dcDocsIdNcPgamentoRaw = new Dictionary<string, DocumentoDeVenda>();

            foreach (var dociD in LstDocNCRaw)
            {
                dcDocsIdNcPgamentoRaw[dociD.ExternalIDdoc] = dociD;
            }






            foreach (var linha in LinhaAgendaNotaPagamento)
            {

                // The payment check already holds after the filter. The original document may
                // still be missing, and then the line is skipped.
                if (DcDocsAssociados.ContainsKey(linha.IDdoc) && dcDocsIdNcPgamentoRaw.ContainsKey(linha.IdDocNC))
                {
                    string Mb_Referencia = "";
                    decimal Valor = 0;

                    var DocFaturaRaw = dcDocsIdNcPgamentoRaw[linha.IdDocNC];


                    // A generated reference supplies both the reference text and the amount.
                    // Without one, the reference stays "" and the amount is the original
                    // document's total, for example a total of 99.9 becomes 99.9m.
                    if (DcReferenciasPga.ContainsKey(linha.IDdoc))
                    {
                        ReferenciaGeradaDocFat referencia = DcReferenciasPga[linha.IDdoc];
                        Mb_Referencia = referencia.ReferenciaGerada;
                        Valor = referencia.ValorTotalReferenciaGerada.Value;

                    }
                    else
                    {
                        Valor = (decimal)DocFaturaRaw.ValorTotal;
                    }


                    var DocPagamentoRaw = DcDocsAssociados[linha.IDdoc];


                    // The payment document comes first in the list and the original document
                    // second.
                    var LstAssociados = new List<NotaPagamento.DocumentoAssociado>();
                    LstAssociados.Add(new NotaPagamento.DocumentoAssociado(DocPagamentoRaw.GetDescricaoDoc(), (decimal)DocPagamentoRaw.ValorTotal, DocPagamentoRaw.ExternalIDdoc, DocPagamentoRaw.CodEntidade, DocPagamentoRaw.NIFEntidade, DocPagamentoRaw.TipoDoc, DocPagamentoRaw.TipoDocExternal, DocPagamentoRaw.Serie, DocPagamentoRaw.Numero, DocPagamentoRaw.NomeEntidade));
                    LstAssociados.Add(new NotaPagamento.DocumentoAssociado(DocFaturaRaw.GetDescricaoDoc(), (decimal)DocFaturaRaw.ValorTotal, DocFaturaRaw.ExternalIDdoc, DocFaturaRaw.CodEntidade, DocFaturaRaw.NIFEntidade, DocFaturaRaw.TipoDoc, DocFaturaRaw.TipoDocExternal, DocFaturaRaw.Serie, DocFaturaRaw.Numero, DocFaturaRaw.NomeEntidade));

                    // The note takes the payment document's identity and entity but the original
                    // document's date.
                    NotaPagamento nota = new NotaPagamento(DocPagamentoRaw.ExternalIDdoc, DocFaturaRaw.DataDocumento.Value, Valor, DocPagamentoRaw.NomeEntidade, DocPagamentoRaw.GetDescricaoDoc(), DocPagamentoRaw.CodEntidade, DocPagamentoRaw.TipoDocExternal, DocPagamentoRaw.Serie, DocPagamentoRaw.Numero, DocPagamentoRaw.NIFEntidade, DocPagamentoRaw.CreatedOn, BRARATIXHelper.EntidadeDaData1(), Mb_Referencia, LstAssociados);

                    LstRes.Add(nota);
                }

            }



            // Holds one note per surviving line, so lines sharing a payment document produce
            // several notes.
            return LstRes;
        }







    }




}
