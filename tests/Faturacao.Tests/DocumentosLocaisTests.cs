/*
 * Exercises the local document services against the shared school database. It covers sale
 * documents with lines and cancellation, pending current-account documents that are deleted or
 * zeroed when cancelled, uncollectable marking looked up by type, series and number, and the audit
 * log. Each test builds its own service, saves records under a user name and reads them back
 * through the same service. The save and cancel calls must come before the reads that check them.
 */
using System;
using System.Linq;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Documentos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>
    /// Joins the "Escola" collection, so the database object passed to the constructor is the same
    /// instance for every class in it, and xUnit does not run those classes in parallel.
    /// </summary>
    [Collection("Escola")]
    public class DocumentosLocaisTests
    {
        private readonly BaseDados bd;

        public DocumentosLocaisTests(BaseDados bd)
        {
            this.bd = bd;
        }

        [Fact]
        public void DocumentoDeVendaGuardaComLinhasEAnula()
        {
            var srv = new DocumentosVendaService();
            // DateTime.MinValue is given as the due date and is read back as null.
            var doc = srv.SaveDocumento(new DocumentoDeVenda(0, "V.FA.1", "C001", "Ana Silva", "245879641", "FA", "FT", "A", 1, new DateTime(2026, 9, 1), DateTime.MinValue, 120.5, false, "", "", "NUM", "", null, null, 4, "2026/2027", "5A", false), "ana");
            srv.SaveLinhaDocumento(new LinhaDocumentoDeVenda() { DocumentoDeVendaID = doc.ID, ExternalIDdoc = "V.FA.1", Descricao = "Propina", Valor = 120.5, Quantidade = 1 }, "ana");

            var lido = srv.GetDocumentos().Single(x => x.ID == doc.ID);
            // The description is built from the document type FT rather than the code FA, followed
            // by series A and number 1.
            Assert.Equal("FT A/1", lido.GetDescricaoDoc());
            Assert.Null(lido.DataVencimento);
            Assert.Equal("ana", lido.CreatedBy);
            Assert.Single(srv.GetLinhasDocumentos(), x => x.DocumentoDeVendaID == doc.ID && x.Valor == 120.5);

            // Cancelling by external ID records the cancelling user as modifier and leaves the
            // creator unchanged. An ID with no document returns false.
            Assert.True(srv.AnulaDocumento("V.FA.1", "rui"));
            lido = srv.GetDocumento("V.FA.1");
            Assert.True(lido.Anulado);
            Assert.Equal("rui", lido.ModifiedBy);
            Assert.Equal("ana", lido.CreatedBy);
            Assert.False(srv.AnulaDocumento("V.FA.99", "rui"));
        }

        [Fact]
        public void PendenteAnuladoApagaOuFicaAZero()
        {
            var srv = new DocumentosPendentesCCService();
            // Both documents belong to the same client. Only the first gets a line, so the test
            // can check that its lines are deleted with it.
            var apagar = srv.SaveDocumento(new DocumentoPendenteCC(0, "P.RGC.1", "C001", "Ana", "245879641", "RGC", "RGC", "A", 1, DateTime.Today, null, 30, false, "", "", "", "", null, null, 0), "ana");
            var manter = srv.SaveDocumento(new DocumentoPendenteCC(0, "P.RGC.2", "C001", "Ana", "245879641", "RGC", "RGC", "A", 2, DateTime.Today, null, 40, false, "", "", "", "", null, null, 0), "ana");
            srv.SaveLinhaDocumento(new LinhaDocumentoPendenteCC() { DocumentoPendenteCCID = apagar.ID, ExternalIDDoc = "P.RGC.1", Total = 30 }, "ana");

            // Passing true removes the document and its lines. Passing false keeps the row under
            // the same ID with its total set to 0, as the checks after show.
            Assert.True(srv.AnulaDocumento("P.RGC.1", true, "rui"));
            Assert.True(srv.AnulaDocumento("P.RGC.2", false, "rui"));

            Assert.DoesNotContain(srv.GetDocumentos(), x => x.ID == apagar.ID);
            Assert.DoesNotContain(srv.GetLinhasDocumentos(), x => x.DocumentoPendenteCCID == apagar.ID);
            Assert.Equal(0, srv.GetDocumento("P.RGC.2").ValorTotal);
            Assert.Equal(manter.ID, srv.GetDocumento("P.RGC.2").ID);
        }

        [Fact]
        public void DocumentoIncobravelMarcadoPorTipoSerieENumero()
        {
            new DocumentosVendaService().SaveDocumento(new DocumentoDeVenda(0, "V.FA.40", "C040", "Rita", "245879641", "FA", "FT", "B", 40, DateTime.Today, null, 60, false, "", "", "", "", null, null, 0, "", "", false), "ana");
            var srv = new DocumentosGeralService();

            // Code FA, series B and number 40 match the sale document saved above, so a record is
            // returned. Number 41 matches nothing and gives null. The names list uses the FT type
            // in its description.
            Assert.NotNull(srv.SaveDocumentoIncobravel("FA", "B", 40, "ana"));
            Assert.Null(srv.SaveDocumentoIncobravel("FA", "B", 41, "ana"));
            Assert.Contains("V.FA.40", srv.GetIdsDocsIncobraveis());
            Assert.Contains("FT B/40", srv.GetNomesDocsIncobraveis());
        }

        [Fact]
        public void RegistoDeAuditoria()
        {
            var srv = new LogDBService();
            srv.Save(new LogFat() { ClassName = "AplicarPlano", IDUtilizador = "71", Data = DateTime.Now, DataMember = "{}" }, "71");
            srv.Save(new LogFat() { ClassName = "AnularDocumento", IDUtilizador = "71", Data = DateTime.Now, DataMember = "{}" }, "71");

            // The same user saved two entries but appears once, so Users returns distinct IDs.
            // Logs returns the class names of the entries.
            Assert.Single(srv.Users(), x => x == "71");
            Assert.Contains("AplicarPlano", srv.Logs());
            Assert.Contains("AnularDocumento", srv.Logs());
        }
    }
}
