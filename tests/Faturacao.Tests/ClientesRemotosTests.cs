/*
 * Drives the client service that WsGerais.GetService<IClientes> returns for an access. The tests
 * save responsible adults and students, then read them back by code, by NIF, by id list and as
 * full and simple lists. They also remove a client and list pending documents per client and per
 * period. The BaseDados fixture of the "Escola" collection supplies each access and the
 * connection. Student-to-client links are written and read through ClienteService alongside the
 * remote calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Cliente;
using Faturacao.DBASE.Services.Cliente;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.ExternalServices.WebServiceFaturacao.Clientes;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Clients saved, found, listed and removed, and their pending documents, through the Primavera routes of the invoicing stand-in.</summary>
    [Collection("Escola")]
    public class ClientesRemotosTests
    {
        /// <summary>
        /// Fixture shared by the "Escola" collection; it supplies Acesso(key) for each test and the
        /// connection string Cnn.
        /// </summary>
        private readonly BaseDados bd;

        public ClientesRemotosTests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static DadosCliente Responsavel(string nome, string nif, string codigo)
        {
            return new Responsavel(0, 0, nome, nif, 100, false, "PAI", "Rua A", nome.Split(' ')[0].ToLower() + "@example.pt", "1000-001", "Lisboa", "", "Pai", false, "0", codigo).ConvertParaCliente();
        }

        /// <summary>
        /// Student client carrying only a name, student id and process number; a process number of
        /// 0 is how Carla has none in the second test.
        /// </summary>
        private static DadosCliente Aluno(int idAluno, int numProcesso, string nome)
        {
            return new DadosCliente { Nome = nome, Aluno = true, IdAluno = idAluno, NumProcesso = numProcesso };
        }

        /// <summary>
        /// Document with a single line whose value is the document's amount: in the last test a 100
        /// invoice with 30 paid is left with 70 pending.
        /// </summary>
        private static Documento Documento(string tipo, string serie, DateTime data, DadosCliente cliente, double valor)
        {
            return new Documento { TipoDocumento = tipo, Serie = serie, DataDoc = data, Cliente = cliente, LinhasDoc = new List<LinhasDocumento> { new LinhasDocumento("P1", "Propina", valor, 23, 0, 1, true, valor) } };
        }

        [Fact]
        public void ResponsaveisGuardadosEProcuradosPorCodigoENif()
        {
            var clientes = WsGerais.GetService<IClientes>(bd.Acesso("509000081"));
            string msg;

            // With no code given the service assigns C0001, while a given code such as R12 is kept
            // as it stands.
            var ana = clientes.GuardarCliente(Responsavel("Ana Rocha", "218100011", null), out msg);
            var rui = clientes.GuardarCliente(Responsavel("Rui Rocha", "218100012", "R12"), out msg);

            Assert.Equal(new[] { "C0001", "R12" }, new[] { ana.CodEntidade, rui.CodEntidade });
            Assert.Equal("Ana Rocha", clientes.GetCliente("C0001", out msg).Nome);
            Assert.Equal("R12", clientes.GetClienteNif("218100012", out msg).CodEntidade);
            // R99 was never saved, so only two clients come back; sorting by NIF makes the check
            // independent of the order returned.
            Assert.Equal(new[] { "218100011", "218100012" }, clientes.GetClientesListaIds(new List<string> { "C0001", "R12", "R99" }, out msg).Select(c => c.Nif).OrderBy(x => x));
        }

        [Fact]
        public void AlunosGuardadosComONumeroDeProcessoLigadosAoCodigo()
        {
            var acesso = bd.Acesso("509000082");
            // The flag is saved and the access read back with Get(1) before the service is built,
            // so the service works from the stored setting.
            acesso.UsarProcessoCodCliente = true;
            new API.V1.AcessoAoServico(bd.Cnn).Save(acesso);
            var clientes = WsGerais.GetService<IClientes>(new API.V1.AcessoAoServico(bd.Cnn).Get(1));
            var ligacoes = new ClienteService();
            // Bruno is already linked to A1182; with the flag on, his process number replaces that
            // link, as the later 1182:4182 check shows.
            ligacoes.SaveClienteAluno(new AlunoCliente(0, 1182, "A1182"), "ana");
            string msg;

            // Bruno's code becomes his process number; Carla has none, so the system gives her one.
            var codigos = new[] { Aluno(1181, 4181, "Alice Dias"), Aluno(1182, 4182, "Bruno Dias"), Aluno(1183, 0, "Carla Dias") }
                .Select(a => clientes.GuardarCliente(a, out msg).CodEntidade).ToList();

            Assert.Equal(new[] { "4181", "4182", "C0003" }, codigos);
            var dic = ligacoes.GetDicIdAlunoCliente(new List<int> { 1181, 1182, 1183 });
            Assert.Equal(new[] { "1181:4181", "1182:4182", "1183:C0003" }, dic.Select(x => x.Key + ":" + x.Value.Codigo).OrderBy(x => x));
        }

        [Fact]
        public void ListaDeClientesGravadaELida()
        {
            var clientes = WsGerais.GetService<IClientes>(bd.Acesso("509000083"));
            var ligacoes = new ClienteService();
            // Same kind of prior link but without the flag: here the existing A1184 wins over
            // process number 4184, and Eva, who has no link, gets a generated code.
            ligacoes.SaveClienteAluno(new AlunoCliente(0, 1184, "A1184"), "ana");
            string msg;

            var gravados = clientes.GuardarListaClientes(new List<DadosCliente> { Aluno(1184, 4184, "Diogo Lima"), Aluno(1185, 4185, "Eva Lima"), Responsavel("Luís Lima", "218100013", null) }, out msg);

            Assert.Equal(new[] { "A1184", "C0002", "C0003" }, gravados.Select(c => c.CodEntidade));
            var dic = ligacoes.GetDicIdAlunoCliente(new List<int> { 1184, 1185 });
            Assert.Equal(new[] { "1184:A1184", "1185:C0002" }, dic.Select(x => x.Key + ":" + x.Value.Codigo).OrderBy(x => x));
            Assert.Equal(new[] { "Diogo Lima", "Eva Lima", "Luís Lima" }, clientes.GetListaClientes(out msg).Select(c => c.Nome));
            // The simple list carries the NIF; the students were saved without one, so their NIF
            // is empty.
            Assert.Equal(new[] { "A1184:", "C0002:", "C0003:218100013" }, clientes.GetListaClientesSimples(out msg).Select(c => c.CodigoCliente + ":" + c.Nif));
        }

        [Fact]
        public void ClienteRemovido()
        {
            var clientes = WsGerais.GetService<IClientes>(bd.Acesso("509000084"));
            string msg;
            clientes.GuardarCliente(Responsavel("Ana Sousa", "218100014", null), out msg);
            clientes.GuardarCliente(Responsavel("Rui Sousa", "218100015", null), out msg);

            // Removal is by NIF, and msg explains a false result.
            Assert.True(clientes.RemoveCliente("218100015", out msg), msg);
            Assert.Equal(new[] { "Ana Sousa" }, clientes.GetListaClientes(out msg).Select(c => c.Nome));
        }

        [Fact]
        public void PendentesDoClienteEAteUmaData()
        {
            var acesso = bd.Acesso("509000086");
            var docs = new WsFaturacaoDocumentosV2(acesso);
            string msg;
            // FA and NC sales series and the R26 receipt series must exist before the documents
            // and the receipt can be created.
            foreach (var tipo in new[] { "FA", "NC" })
                docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs(tipo, tipo, tipo, "2026", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Série 2026", ""));
            docs.GravaSerieDocumentoRecibo(out msg, new SeriesDocs("RE", "RE", "Recibo", "R26", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Recibos 2026", ""));
            var clientes = WsGerais.GetService<IClientes>(acesso);
            var ana = clientes.GuardarCliente(Responsavel("Ana Matos", "218100017", null), out msg);
            var rui = clientes.GuardarCliente(Responsavel("Rui Matos", "218100018", null), out msg);
            var fa1 = docs.CriaDocumento(Documento("FA", "2026", new DateTime(2026, 10, 1), ana, 100), bd.Cnn, "ana").Dados;
            var nc = docs.CriaDocumento(Documento("NC", "2026", new DateTime(2026, 10, 5), ana, 20), bd.Cnn, "ana").Dados;
            var fa2 = docs.CriaDocumento(Documento("FA", "2026", new DateTime(2026, 10, 9), rui, 80), bd.Cnn, "ana").Dados;
            docs.CriaDocumento(Documento("FA", "2026", new DateTime(2026, 11, 2), ana, 50), bd.Cnn, "ana");
            // Only 30 of the 100 is paid, so FA 2026/1 stays pending with 70.
            fa1.ValorPagar = 30;
            docs.CriaRecibo(new List<Documento> { fa1 }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 20), "ana", "");

            var daAna = clientes.GetPendentesCliente("218100017", out msg);
            // Ana's pending documents are the partly paid invoice, the credit note as a negative
            // amount, and her November invoice; Rui's FA 2026/2 is not among them.
            Assert.Equal(new[] { "FA 2026/1:70", "NC 2026/1:-20", "FA 2026/3:50" }, daAna.Select(d => d.Documento + ":" + d.Pendente));
            Assert.Equal("01-10-2026", daAna[0].DataDocStr);

            // Pending documents of every client within October: the November invoice falls
            // outside, and Rui's invoice appears under his own name.
            var outubro = clientes.GetPendentes(out msg, new DateTime(2026, 10, 1), new DateTime(2026, 10, 31));
            Assert.Equal(new[] { "FA 2026/1", "NC 2026/1", "FA 2026/2" }, outubro.Select(d => d.Documento));
            Assert.Equal(new[] { fa1.IDdoc, nc.IDdoc, fa2.IDdoc }, outubro.Select(d => d.IdDoc));
            Assert.Equal(new[] { "Ana Matos", "Ana Matos", "Rui Matos" }, outubro.Select(d => d.NomeCliente));
        }
    }
}
