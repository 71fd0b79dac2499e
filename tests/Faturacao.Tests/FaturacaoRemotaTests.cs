using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Documents issued, paid, cancelled and printed through the Primavera routes of the invoicing stand-in.</summary>
    [Collection("Escola")]
    public class FaturacaoRemotaTests
    {
        private readonly BaseDados bd;

        public FaturacaoRemotaTests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static Documento Fatura(string tipo, string serie, params double[] valores)
        {
            return new Documento
            {
                TipoDocumento = tipo, Serie = serie, DataDoc = new DateTime(2026, 10, 1), Cliente = new DadosCliente { Nif = "245879641", Nome = "Ana Silva", CodEntidade = "C001" },
                LinhasDoc = valores.Select((v, i) => new LinhasDocumento("P" + i, "Propina " + i, v, 23, 0, 2, true, v)).ToList()
            };
        }

        private static WsFaturacaoDocumentosV2 ComSeries(AcessoServico acesso)
        {
            var docs = new WsFaturacaoDocumentosV2(acesso);
            string msg;
            foreach (var tipo in new[] { "FA", "FR", "NC" })
                docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs(tipo, tipo, tipo, "2026", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Série 2026", ""));
            docs.GravaSerieDocumentoRecibo(out msg, new SeriesDocs("RE", "RE", "Recibo", "R26", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Recibos 2026", ""));
            return docs;
        }

        [Fact]
        public void FaturaEmitidaPagaEImpressa()
        {
            var docs = ComSeries(bd.Acesso("509000011"));

            var fa = docs.CriaDocumento(Fatura("FA", "2026", 100, 20.5), bd.Cnn, "ana");
            Assert.True(fa.Success, fa.Message);
            Assert.Equal(1, fa.Dados.Numero);
            Assert.Equal(241, fa.Dados.TotalDocumento);
            Assert.Equal(2, docs.CriaDocumento(Fatura("FA", "2026", 10), bd.Cnn, "ana").Dados.Numero);

            string msg;
            var recibo = docs.CriaRecibo(new List<Documento> { fa.Dados }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 2), "ana", "");
            Assert.NotNull(recibo);
            Assert.Equal(241, recibo.TotalDocumento);
            Assert.Equal(0, docs.ValorPendente(new List<string> { fa.Dados.IDdoc }, true, out msg).Single().Pendente);

            var pdf = docs.ImprimirDocumentos(fa.Dados.IDdoc, "FA", false, true, "", bd.Cnn, 1, 0, ref msg);
            Assert.True(pdf != null, msg);
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            Assert.Contains("(FA 2026/1)", Encoding.ASCII.GetString(pdf));
        }
    }
}
