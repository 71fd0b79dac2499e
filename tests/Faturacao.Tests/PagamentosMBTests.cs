/*
 * Checks payment references for invoices, and the Multibanco and IZIPay payment lists that
 * PagamentosMBService matches to pending invoices for receipts. Invoices are issued through each
 * company's documents client, and payments are registered on the Servers endpoints by reference
 * and date. The service returns only payments whose invoice is still pending and whose date is
 * inside the range asked. ConfiguraIFTHENPAY turns the shared payment settings on or off, so each
 * test sets the state it needs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.ExternalServices.Domain;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Payment references of invoices, and Multibanco and IZIPay payments matched to the invoices still pending.</summary>
    [Collection("Escola")]
    public class PagamentosMBTests
    {
        private readonly BaseDados bd;

        public PagamentosMBTests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static Documento Fatura(string codEntidade, double valor)
        {
            // A one-line FA dated 1 October at rate 0, so its total equals valor; codEntidade
            // differs per test.
            return new Documento
            {
                TipoDocumento = "FA", Serie = "2026", DataDoc = new DateTime(2026, 10, 1), Cliente = new DadosCliente { Nif = "218000111", Nome = "Rui Costa", CodEntidade = codEntidade },
                LinhasDoc = new List<LinhasDocumento> { new LinhasDocumento("PRP", "Propina", valor, 0, 0, 1, true, valor) }
            };
        }

        private void ConfiguraIFTHENPAY(bool ativo)
        {
            var api = new API.V2.IFTHENPAYConfigAPI(bd.Cnn);
            // The stored settings are updated when Get returns a record; otherwise a new record is
            // started.
            var conf = api.Get() ?? new IFTHENPAYConfig();
            // Entity 11604 and sub-entity 511 must match those the Multibanco payments are
            // registered under.
            conf.Enidade = "11604";
            conf.Subentidade = "511";
            conf.APIKEY = "chave-511";
            conf.Ativo = ativo;
            api.Save(conf);
        }

        [Fact]
        public void ReferenciaBancariaDeMocambiqueComAMultaDoDia11()
        {
            var multas = new API.V2.APIMultas(bd.Cnn);
            // An existing rule starting on day 11 is reused, or one for days 11 to 31 is created;
            // either way its rate becomes 10.
            var multa = multas.GetAll().FirstOrDefault(x => x.DiaDe == 11) ?? new Multa { DiaDe = 11, DiaAte = 31 };
            multa.Taxa = 10;
            multas.Save(multa);
            var docs = BaseDados.ComSeries(bd.Acesso("600063500"));

            var fa = docs.CriaDocumento(Fatura("42", 120), bd.Cnn, "ana").Dados;
            var parcial = Fatura("1207", 80);
            // Only 50.05 of this 80 invoice is to be paid.
            parcial.ValorPagar = 50.05m;
            var fa2 = docs.CriaDocumento(parcial, bd.Cnn, "ana").Dados;

            // "2022" + the process number in 4 digits + "1" + the mod-97 check digits of entity 19001; the amount to pay plus 10%.
            var refs = new ReferenciasDocService();
            var r1 = refs.DaInfoReferenciaMBDoDocumento(fa.IDdoc);
            var r2 = refs.DaInfoReferenciaMBDoDocumento(fa2.IDdoc);
            // Process number 42 is padded to 0042 and 1207 stays as is. Totals of 120 and 50.05
            // with 10% added give 132 and 55.06.
            Assert.Equal(new object[] { "20220042130", 120m, 132m }, new object[] { r1.ReferenciaGerada, r1.ValorTotalReferenciaGerada, r1.ValorTotalReferenciaGeradaAuxUm });
            Assert.Equal(new object[] { "20221207197", 50.05m, 55.06m }, new object[] { r2.ReferenciaGerada, r2.ValorTotalReferenciaGerada, r2.ValorTotalReferenciaGeradaAuxUm });
        }

        [Fact]
        public void PagamentosMultibancoDasFaturasPorPagar()
        {
            // The Multibanco list is read with the settings active.
            ConfiguraIFTHENPAY(true);
            var acesso = bd.Acesso("509000111");
            var docs = BaseDados.ComSeries(acesso);
            // fa1 (45.5) and fa2 (60) stay unpaid. paga is settled by a receipt and anulada is
            // cancelled, so neither of those two may be listed.
            var fa1 = docs.CriaDocumento(Fatura("C111", 45.5), bd.Cnn, "ana").Dados;
            var fa2 = docs.CriaDocumento(Fatura("C111", 60), bd.Cnn, "ana").Dados;
            var paga = docs.CriaDocumento(Fatura("C111", 70), bd.Cnn, "ana").Dados;
            var anulada = docs.CriaDocumento(Fatura("C111", 80), bd.Cnn, "ana").Dados;
            string msg;
            Assert.NotNull(docs.CriaRecibo(new List<Documento> { paga }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 2), "ana", ""));
            Assert.True(docs.AnulaDoc(anulada.IDdoc, out msg), msg);
            var refs = new ReferenciasDocService();
            // Every invoice, including the paid and cancelled ones, gets a payment of its full
            // total on 5 October.
            foreach (var fa in new[] { fa1, fa2, paga, anulada })
                Servers.Multibanco.RegistarPagamento("11604", "511", refs.DaReferenciaMBDoDocumento(fa.IDdoc), (decimal)fa.TotalDocumento, new DateTime(2026, 10, 5, 9, 30, 0));
            // A reference that no invoice carries, and a payment of fa1 outside the dates asked.
            Servers.Multibanco.RegistarPagamento("11604", "511", "511 999 999", 10, new DateTime(2026, 10, 6));
            Servers.Multibanco.RegistarPagamento("11604", "511", refs.DaReferenciaMBDoDocumento(fa1.IDdoc), 45.5m, new DateTime(2026, 11, 3));

            // Only October payments are asked for.
            var lista = new PagamentosMBService(acesso, bd.Cnn).GetListaPagamentosParaRecibo(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31));

            // Only the two still-pending invoices are listed, in the order they were issued.
            Assert.Equal(new[] { fa1.IDdoc, fa2.IDdoc }, lista.Select(x => x.IDDocumento).ToArray());
            // Each entry reads type, number/series, value with two decimals, and the date as
            // dd-MM-yyyy HH:mm:ss.
            Assert.Equal(new[] { "FA 1/2026 45.50 05-10-2026 09:30:00", "FA 2/2026 60.00 05-10-2026 09:30:00" }, lista.Select(x => x.Documento + " " + x.Valor + " " + x.DataPagamento).ToArray());
            Assert.Equal("511 000 232", lista[1].Referencia);
            // The matched document taken from the invoicing system carries payment mode MB.
            Assert.Equal("MB", lista[0].DocumentoPrimavera.ModoPag);
            // The invoicing system cannot be reached at the address set: reported, not taken as invoices settled.
            acesso.WsUrl = acesso.WsUrl + "sem-servico/";
            // The failure reaches the caller as a plain Exception whose message is the HTTP status
            // text.
            Assert.Equal("Not Found", Assert.Throws<Exception>(() => new PagamentosMBService(acesso, bd.Cnn).GetListaPagamentosParaRecibo(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31))).Message);
        }

        [Fact]
        public void PagamentosIZIPayDasFaturasPorPagar()
        {
            // The shared payment settings are switched off for this test.
            ConfiguraIFTHENPAY(false);
            var acesso = bd.Acesso("509000112");
            // These fields are set only on the object, which is passed to the documents client and
            // to GetListaPagamentosIZIPayParaRecibo; it is not saved here.
            acesso.IZIativo = true;
            acesso.IZIappId = "app-509000112";
            acesso.IZIappSecret = "segredo-izi";
            var docs = BaseDados.ComSeries(acesso);
            var fa1 = docs.CriaDocumento(Fatura("C112", 30), bd.Cnn, "ana").Dados;
            var fa2 = docs.CriaDocumento(Fatura("C112", 25.25), bd.Cnn, "ana").Dados;
            var paga = docs.CriaDocumento(Fatura("C112", 40), bd.Cnn, "ana").Dados;
            string msg;
            Assert.NotNull(docs.CriaRecibo(new List<Documento> { paga }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 2), "ana", ""));
            // The references IZIPay gave to each invoice, kept as the school keeps them.
            var refs = new ReferenciasDocService();
            // References 112000001 to 112000003 with ids izi-0 to izi-2 tie each payment below to
            // exactly one invoice.
            var numeros = new[] { 112000001L, 112000002L, 112000003L };
            var faturas = new[] { fa1, fa2, paga };
            for (int i = 0; i < 3; i++)
                refs.Save(new ReferenciaGeradaDocFat { IDDoc = faturas[i].IDdoc, ReferenciaGerada = numeros[i].ToString(), IdIZIPay = "izi-" + i, Data = faturas[i].DataDoc, ValorTotalReferenciaGerada = (decimal)faturas[i].TotalDocumento }, "ana");
            for (int i = 0; i < 3; i++)
                Servers.IZIPay.RegistarPagamento("app-509000112", numeros[i], "izi-" + i, new DateTime(2026, 10, 7, 18, 0, 0));
            // A payment for a reference that no invoice has is left out of the list.
            Servers.IZIPay.RegistarPagamento("app-509000112", 112999999, "izi-9", new DateTime(2026, 10, 7));

            var lista = new PagamentosMBService(acesso, bd.Cnn).GetListaPagamentosIZIPayParaRecibo(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31), acesso);

            Assert.Equal(new[] { fa1.IDdoc, fa2.IDdoc }, lista.Select(x => x.IDDocumento).ToArray());
            // Here the date reads yyyy-MM-dd, unlike the Multibanco list.
            Assert.Equal(new[] { "112000001 FA 1/2026 30.00 2026-10-07 18:00:00", "112000002 FA 2/2026 25.25 2026-10-07 18:00:00" },
                lista.Select(x => x.Referencia + " " + x.Documento + " " + x.Valor + " " + x.DataPagamento).ToArray());
        }
    }
}
