/*
 * Command-line example that works on the SQLite database named by the first argument. It saves a
 * creditor and a debtor's SEPA mandate, activates the mandate, then reads both back and prints
 * them. With a second argument it also runs a round trip with the invoicing system at that
 * address: it stores the access data, registers the invoice and receipt series for the current
 * year, issues an invoice, settles it with a receipt, reads the amount still pending and writes
 * the invoice PDF to the temp folder. Every step uses the one connection string built from
 * args[0].
 */
using System;
using System.Collections.Generic;
using System.IO;
using Faturacao;
using Faturacao.API.V2;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;

namespace Exemplo
{
    /// <summary>
    /// The back office's part: given the school's SQLite database, it saves the creditor data and a
    /// debtor's SEPA mandate, activates the mandate and prints what it reads back. Given the address of the
    /// invoicing system (the stand-in in stubs/Servers), it also issues an invoice there, pays it and prints it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Accepts only one or two arguments; any other count prints the usage line and exits
            // with code 2.
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("uso: Example <ficheiro.db> [endereço do sistema de faturação]");
                return 2;
            }
            string cnn = "Data Source=" + args[0];

            var credores = new DadosDoCredor(cnn);
            // Id 0 is passed in, and later lookups use the Id of the record that Save returns.
            var credor = credores.Save(new DadosCredor(0, "Escola Básica do Exemplo", "PT12ZZZ123456", "PT50000201231234567890154", "CGDIPTPL"));

            var mandatos = new MandatosCliente(cnn);
            var mandato = mandatos.Save(new Mandatos(0, "PT50003506514782365478963", "CGDIPTPL", DateTime.Today, 101, 7, false, "Propinas", "245879641", "Rita Marques", "RCUR"));
            // Activation happens before the lookup below, which reads the mandate back by the NIF
            // 245879641 given here.
            mandatos.SetAtivo(mandato.Id);

            var c = credores.Get(credor.Id);
            Console.WriteLine("Credor {0}: {1}, {2}, {3}", c.Id, c.NomeCredor, c.NumSEPA, c.IBAN);
            var m = mandatos.GetNIFAtivo("245879641");
            Console.WriteLine("Mandato {0} ({1}) de {2}, NIF {3}, IBAN {4}, ativo: {5}, estado: {6}", m.Id, m.GetMandatoStr(), m.NomeCliente, m.NIF, m.IBAN, m.AutorizacaoAtiva, m.EstadoEnvio);
            // Invoicing runs only when the address of the invoicing system is given.
            if (args.Length == 2)
                Faturar(cnn, args[1]);
            return 0;
        }

        /// <summary>Issues an invoice in the invoicing system, pays it with a receipt and prints it.</summary>
        private static void Faturar(string cnn, string url)
        {
            // The access record is saved with Id 1 and read back with that same Id, so the two
            // calls must agree on it.
            new Faturacao.API.V1.AcessoAoServico(cnn).Save(new AcessoServico(1, "509999990", "segredo", url, false, false));
            var acesso = new Faturacao.API.V1.AcessoAoServico(cnn).Get(1);
            var docs = new WsFaturacaoDocumentosV2(acesso);
            string msg;
            // Both series, EX for invoices and EXR for receipts, run from 1 January to 31 December
            // of the current year, so the documents dated today below fall inside them; msg is
            // overwritten by each call.
            docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs("FA", "FA", "Fatura", "EX", new DateTime(DateTime.Today.Year, 1, 1), new DateTime(DateTime.Today.Year, 12, 31), "Exemplo", ""));
            docs.GravaSerieDocumentoRecibo(out msg, new SeriesDocs("RE", "RE", "Recibo", "EXR", new DateTime(DateTime.Today.Year, 1, 1), new DateTime(DateTime.Today.Year, 12, 31), "Exemplo", ""));

            // The invoice has two lines, 120 and 15.5, and uses the EX series registered above.
            var fatura = docs.CriaDocumento(new Documento
            {
                TipoDocumento = "FA", Serie = "EX", DataDoc = DateTime.Today, Cliente = new DadosCliente { Nif = "245879641", Nome = "Rita Marques" },
                LinhasDoc = new List<LinhasDocumento> { new LinhasDocumento("PROP", "Propina", 120, 0, 0, 1, true, 120), new LinhasDocumento("SEG", "Seguro", 15.5, 23, 0, 1, true, 15.5) }
            }, cnn, "exemplo");
            // A refused invoice stops here, before any receipt, pending query or PDF.
            if (!fatura.Success)
            {
                Console.WriteLine("Fatura recusada: " + fatura.Message);
                return;
            }
            // The receipt settles a list that holds only this invoice.
            var recibo = docs.CriaRecibo(new List<Documento> { fatura.Dados }, "NUM", "EXR", "RE", out msg, "", DateTime.Today, "exemplo", "");
            // The query takes the first entry of the result, the one for the single IDdoc asked
            // for.
            var pendente = docs.ValorPendente(new List<string> { fatura.Dados.IDdoc }, true, out msg)[0].Pendente;
            var pdf = docs.ImprimirDocumentos(fatura.Dados.IDdoc, "FA", false, true, "", cnn, 1, 0, ref msg);
            var ficheiro = Path.Combine(Path.GetTempPath(), "fatura-exemplo.pdf");
            // Each run overwrites the same file in the temp folder.
            File.WriteAllBytes(ficheiro, pdf);
            Console.WriteLine("Fatura {0} n.º {1}, total {2:0.00}, paga pelo recibo {3}, pendente {4:0.00}; PDF em {5}", fatura.Dados.DescricaoDoc, fatura.Dados.Numero, fatura.Dados.TotalDocumento, recibo.DescricaoDoc, pendente, ficheiro);
        }
    }
}
