using System;
using System.Configuration;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Faturacao.Tests
{
    /// <summary>
    /// One SQLite file for the whole test run, as the back office's database: the library keeps
    /// process-wide state (connection strings, the migrations flag).
    /// </summary>
    public class BaseDados : IDisposable
    {
        public string Ficheiro { get; private set; }
        public string Cnn { get; private set; }
        /// <summary>The stand-ins of the remote services, on a free port of this machine.</summary>
        public Servers.Servidor Servidor { get; private set; }

        public BaseDados()
        {
            Ficheiro = Path.Combine(Path.GetTempPath(), "faturacao-testes-" + Guid.NewGuid().ToString("N") + ".db");
            Cnn = "Data Source=" + Ficheiro;
            // The back office's own tables, then what it does at start: the billing connection and
            // a facade, which runs the migrations.
            foreach (var sql in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "escola.sql")).Split(';'))
                if (sql.Trim().Length > 0)
                    Escalar(sql);
            DBASE.BaseService.CheckConnection(Cnn);
            // The host program's settings point the written-in addresses at the stand-ins.
            Servidor = Servers.Servidor.Iniciar(Servers.Servidor.PortaLivre());
            var definicoes = (ApplicationSettingsBase)typeof(API.API).Assembly.GetType("Faturacao.Properties.Settings").GetProperty("Default").GetValue(null);
            definicoes["PrimaveraAcessoUrl"] = Servidor.Url;
            definicoes["SIGEAcessoUrl"] = Servidor.Url;
            definicoes["MBWayUrl"] = Servidor.Url + "ifthenpaymbw.asmx";
            definicoes["MultibancoPagamentosUrl"] = Servidor.Url + "IfmbWS/IfmbWS.asmx/getPaymentsJson";
            definicoes["IZIPayUrl"] = Servidor.Url + "izipay/";
            new API.V2.APIMultas(Cnn);
        }

        /// <summary>Runs a scalar query on the test database; the values go as @p0, @p1, ...</summary>
        public object Escalar(string sql, params object[] valores)
        {
            using (var cnn = Stubs.SqlServerNoSqlite.Open(Cnn))
            using (var cmd = cnn.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < valores.Length; i++)
                {
                    var p = cmd.CreateParameter();
                    p.ParameterName = "@p" + i;
                    p.Value = valores[i];
                    cmd.Parameters.Add(p);
                }
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// The school's settings record (Id 1) pointing at the invoicing stand-in of the company nif, read
        /// back as the back office does.
        /// </summary>
        public AcessoServico Acesso(string nif)
        {
            new API.V1.AcessoAoServico(Cnn).Save(new AcessoServico(1, nif, "segredo", Servidor.Url, false, false));
            return new API.V1.AcessoAoServico(Cnn).Get(1);
        }

        /// <summary>
        /// The documents facade on the invoicing stand-in of the access data, with the 2026 series: sales (FA, FR,
        /// NC) "2026", postings (FAC, RGC, DI, DIC) "C26" and receipts (RE, RAD) "R26".
        /// </summary>
        public static ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2 ComSeries(AcessoServico acesso)
        {
            var docs = new ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2(acesso);
            string msg;
            DateTime inicio = new DateTime(2026, 1, 1), fim = new DateTime(2026, 12, 31);
            foreach (var tipo in new[] { "FA", "FR", "NC" })
                docs.GravaSerieDocumentoVenda(out msg, new ExternalServices.Domain.SeriesDocs(tipo, tipo, tipo, "2026", inicio, fim, "Série 2026", ""));
            foreach (var tipo in new[] { "FAC", "RGC", "DI", "DIC" })
                docs.GravaSerieDocumentoPendente(out msg, new ExternalServices.Domain.SeriesDocs(tipo, tipo, tipo, "C26", inicio, fim, "Pendentes 2026", ""));
            foreach (var tipo in new[] { "RE", "RAD" })
                docs.GravaSerieDocumentoRecibo(out msg, new ExternalServices.Domain.SeriesDocs(tipo, tipo, tipo, "R26", inicio, fim, "Recibos 2026", ""));
            return docs;
        }

        /// <summary>The document issued through the library, which must succeed.</summary>
        public ExternalServices.Domain.Documento Emitir(ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2 docs, ExternalServices.Domain.Documento doc)
        {
            var r = docs.CriaDocumento(doc, Cnn, "ana");
            Assert.True(r.Success, r.Message);
            return r.Dados;
        }

        public void Dispose()
        {
            Servidor.Dispose();
            if (File.Exists(Ficheiro))
                File.Delete(Ficheiro);
        }
    }

    [CollectionDefinition("Escola")]
    public class EscolaCollection : ICollectionFixture<BaseDados> { }
}
