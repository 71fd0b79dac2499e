/*
 * Creates, on one connection from the shared BaseService factory, every table of the first billing
 * schema version: agenda and its lines, student clients and institutional emails, product-cycle
 * configuration, sales, pending, settlement and uncollectable documents with their lines, payment
 * requests, generated references and the log. VersionNumber 1 identifies this step, and each later
 * file takes the next number.
 */
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Cliente;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services;
using ServiceStack.OrmLite;
using System.Data.SqlClient;

namespace Faturacao.DAL.Migrations
{
    class V1 : UpdateBase
    {
        protected override string Description { get { return "Migração inicial, cria a estrutura da versão 1 do componente de faturacao."; } }

        // número deste ficheiro (tem de ser incrementado por cada ficheiro criado)
        protected override int VersionNumber { get { return 1; } }

        protected override void Run()
        {
            using (var db = BaseService.DBFactory.Open())
            {
                // Each call creates its table only when it is missing, so rerunning the step
                // leaves existing tables and their data untouched; it also adds no columns to an
                // existing table whose model has since changed.
                db.CreateTableIfNotExists<Agenda>();
                db.CreateTableIfNotExists<LinhaAgenda>();
                db.CreateTableIfNotExists<AlunoCliente>();
                db.CreateTableIfNotExists<AlunoEmailInstitucional>();
                db.CreateTableIfNotExists<ConfProdutoCiclo>();
                db.CreateTableIfNotExists<DocumentoDeVenda>();
                db.CreateTableIfNotExists<LinhaDocumentoDeVenda>();
                db.CreateTableIfNotExists<DocumentoPendenteCC>();
                db.CreateTableIfNotExists<LinhaDocumentoPendenteCC>();
                db.CreateTableIfNotExists<DocumentoDeLiquidacao>();
                db.CreateTableIfNotExists<LinhaDocumentoDeLiquidacao>();
                db.CreateTableIfNotExists<DocumentoIncobravel>();
                db.CreateTableIfNotExists<MBWayPedidos>();
                db.CreateTableIfNotExists<ReferenciaGeradaDocFat>();
                db.CreateTableIfNotExists<LogFat>();
            }
        }
    }
}
