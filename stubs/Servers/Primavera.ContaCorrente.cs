// Stand-in for the Primavera web API's current account: treasury documents, the statement of each client's
// account with its running balance, the settlements of the receipts and the auto-settlement of the
// invoice-receipts, from the in-memory invoicing system.
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;

namespace Servers
{
    public static partial class Primavera
    {
        private static void RegistarContaCorrente(Servidor s)
        {
            const string DocsV4 = "api/Primavera/Documentosv4/";
            s.Registar("POST", DocsV4 + "DocumentosTesouraria", p => Emitir(p));
            // Refused when the period ends before it starts (the dates are yyyyMMdd).
            s.Registar("GET", Docs + "ExtratoCC", p => string.CompareOrdinal(p.Cabecalhos["datainicio"], p.Cabecalhos["datafim"]) > 0 ? Resposta.Envelope(null, false, "A data final é anterior à data inicial")
                : Com(p, f => MovimentosCC(f).Where(m => (string.IsNullOrEmpty(p.Query["NIF"]) || m.Nif == p.Query["NIF"]) && NoPeriodo(p, m.DataDoc)).ToList()));
            s.Registar("GET", Docs + "ExtratoCCGeral/{nif}", p => Com(p, f => ContasCorrentes(MovimentosCC(f).Where(m => m.Nif == p["nif"]))));
            s.Registar("POST", Docs + "ExtratoCCGeral/v2", p =>
            {
                var filtro = p.Ler<DadosFiltro>();
                return Com(p, f => ContasCorrentes(MovimentosCC(f).Where(m => FiltroCC(m, filtro))).Select(c => new ContaCorrenteEstruturadaV2
                {
                    LinhaCabecalho = new LinhaPrincipalContaCorrente((decimal)c.LinhaCabecalho.Credito, (decimal)c.LinhaCabecalho.Debito, (decimal)c.LinhaCabecalho.Saldo, c.LinhaCabecalho.NifCliente, c.LinhaCabecalho.NomeCliente),
                    LinhasDetalhe = c.LinhasDetalhe.Select(l => new LinhaContaCorrente((decimal)l.Credito, (decimal)l.Debito, (decimal)l.Saldo, l.Documento, l.DataDoc.Value, l.TipoDoc, l.Serie, l.Numero, l.IdDoc, l.Pendente, false)).ToList()
                }).ToList());
            });
            s.Registar("GET", Docs + "Liquidacoes", p => Com(p, f => RecibosComLinhas(f).Select(CabecalhoRecibo).ToList()));
            s.Registar("GET", Docs + "Liquidacoes/entidade/{cod}", p => Com(p, f => RecibosComLinhas(f).Where(r => r.Cliente?.CodEntidade == p["cod"]).Select(CabecalhoRecibo).ToList()));
            s.Registar("GET", Docs + "LinhasLiquidacoes", p => Com(p, f => f.Liquidacoes.ToList()));
            s.Registar("GET", Docs + "LinhasLiquidacoes/entidade/{cod}", p => Com(p, f => f.Liquidacoes.Where(l => l.Entidade == p["cod"]).ToList()));
            s.Registar("POST", DocsV4 + "LinhasLiquidacoes/recibos", p => { var ids = p.Ler<List<string>>(); return Com(p, f => f.Liquidacoes.Where(l => ids.Contains(l.IdRecibo)).ToList()); });
            s.Registar("POST", DocsV4 + "LinhasLiquidacoes/documentos", p => { var ids = p.Ler<List<string>>(); return Com(p, f => f.Liquidacoes.Where(l => ids.Contains(l.IdDoc)).ToList()); });
            s.Registar("POST", DocsV4 + "Liquidacoes/documentos", p =>
            {
                var ids = p.Ler<List<string>>();
                return Com(p, f => RecibosComLinhas(f).Where(r => f.Liquidacoes.Any(l => l.IdRecibo == r.IDdoc && ids.Contains(l.IdDoc)))
                    .Select(r => new DocumentoRecibo(CabecalhoRecibo(r), f.Liquidacoes.Where(l => l.IdRecibo == r.IDdoc).ToList())).ToList());
            });
            s.Registar("POST", Docs + "recuperar/AUL/FR", p => RecuperarAUL(p));
            s.Registar("GET", DocsV4 + "Vendas/TipoAutoLiquidacao//{tipo}", p => TipoAutoLiquidacao(p));
        }

        /// <summary>
        /// The current-account movements by date, then as issued: each document of a type with a nature (a credit
        /// with its amounts negative), and after an invoice-receipt its auto-settlement.
        /// </summary>
        private static List<ExtratoDocumentosContaCorrente> MovimentosCC(Faturador f)
        {
            var naturezas = f.Tabelas.Naturezas.Concat(f.Tabelas.TiposDocumentoCC).ToList();
            var movimentos = new List<ExtratoDocumentosContaCorrente>();
            foreach (var d in f.Documentos.OrderBy(x => x.DataDoc))
            {
                var natureza = naturezas.FirstOrDefault(n => n.Documento == d.TipoDocumento);
                if (natureza != null)
                {
                    double sinal = natureza.Natureza == "C" ? -1 : 1;
                    double desconto = (d.LinhasDoc ?? new List<LinhasDocumento>()).Sum(l => l.Valor * l.Quantidade * l.Desconto / 100);
                    movimentos.Add(new ExtratoDocumentosContaCorrente(d.IDdoc, d.DataDoc, d.DataVencimento, DataLiquidacao(f, d), d.DescricaoDoc, sinal * d.TotalDocumento, sinal * d.ValorPendente,
                        d.Cliente?.Nif, d.Numero, d.TipoDocumento, d.Serie, d.Cliente?.Nome, d.ModoPag, "", desconto, d.Anulado, Recebimentos(f, d), d.Cliente?.CodEntidade, d.Cliente?.NIFFaturacao));
                }
                var aul = d.DocLiquidacao;
                natureza = naturezas.FirstOrDefault(n => n.Documento == aul?.TipoDocumento);
                if (natureza != null && !string.IsNullOrEmpty(aul.IDdoc))
                    movimentos.Add(new ExtratoDocumentosContaCorrente(aul.IDdoc, aul.DataDoc, aul.DataDoc, aul.DataDoc, aul.TipoDocumento + " " + aul.Serie + "/" + aul.Numero,
                        (natureza.Natureza == "C" ? -1 : 1) * aul.TotalDocumento, 0, d.Cliente?.Nif, aul.Numero, aul.TipoDocumento, aul.Serie, d.Cliente?.Nome, d.ModoPag, "", 0, d.Anulado,
                        new List<DateTime>(), d.Cliente?.CodEntidade, d.Cliente?.NIFFaturacao));
            }
            return movimentos;
        }

        /// <summary>
        /// The statement filter: the entities (client code or NIF) unless ignored, the types and ids when given,
        /// the dates on the movement's date or on its last settlement's.
        /// </summary>
        private static bool FiltroCC(ExtratoDocumentosContaCorrente m, DadosFiltro filtro)
        {
            if (!filtro.IgnorarLstEntidades && !(filtro.LstEntidades ?? new List<string>()).Any(e => e == m.CodEntidade || e == m.Nif))
                return false;
            if (filtro.TiposDoc != null && !filtro.TiposDoc.Contains(m.TipoDoc))
                return false;
            if (filtro.LstIdsDoc != null && !filtro.LstIdsDoc.Contains(m.IdDoc))
                return false;
            if (filtro.TipoDataFiltrar == DadosFiltro.DataPesquisa.Nenhum)
                return true;
            var data = filtro.TipoDataFiltrar == DadosFiltro.DataPesquisa.DataDoc ? m.DataDoc : m.DataLiq;
            return data.Date >= filtro.DataInicio.Date && data.Date <= filtro.DataFim.Date;
        }

        /// <summary>
        /// One account per client NIF: each movement a debit (positive) or a credit (negative), a cancelled one
        /// neither, with the balance after it; the header with the totals and the final balance.
        /// </summary>
        private static List<ContaCorrenteEstruturada> ContasCorrentes(IEnumerable<ExtratoDocumentosContaCorrente> movimentos)
        {
            var contas = new List<ContaCorrenteEstruturada>();
            foreach (var doCliente in movimentos.GroupBy(m => m.Nif))
            {
                var conta = new ContaCorrenteEstruturada();
                var cabecalho = conta.LinhaCabecalho;
                cabecalho.NifCliente = doCliente.Key;
                cabecalho.NomeCliente = doCliente.First().NomeCliente;
                cabecalho.CodEntidade = doCliente.First().CodEntidade;
                foreach (var m in doCliente)
                {
                    double valor = m.Anulado ? 0 : m.Total;
                    cabecalho.Debito += Math.Max(valor, 0);
                    cabecalho.Credito += Math.Max(-valor, 0);
                    cabecalho.Saldo = Math.Round(cabecalho.Debito - cabecalho.Credito, 2);
                    conta.LinhasDetalhe.Add(new ContaCorrente
                    {
                        Documento = m.Documento, DataDoc = m.DataDoc, TipoDoc = m.TipoDoc, Serie = m.Serie, Numero = m.Numero, IdDoc = m.IdDoc, Pendente = m.Pendente,
                        NifCliente = m.Nif, NomeCliente = m.NomeCliente, CodEntidade = m.CodEntidade, Debito = Math.Max(valor, 0), Credito = Math.Max(-valor, 0), Saldo = cabecalho.Saldo
                    });
                }
                contas.Add(conta);
            }
            return contas;
        }

        /// <summary>The receipts that settle something (a cancelled one gave back what it settled).</summary>
        private static IEnumerable<Documento> RecibosComLinhas(Faturador f)
        {
            return f.Documentos.Where(d => f.Liquidacoes.Any(l => l.IdRecibo == d.IDdoc));
        }

        private static Liquidacao CabecalhoRecibo(Documento r)
        {
            return new Liquidacao(r.Cliente?.Nome, r.Cliente?.Nif, r.IDdoc, r.Cliente?.CodEntidade, r.DataDoc, r.TipoDocumento, r.Serie, r.Numero, r.TotalDocumento, r.DataGravacao, r.ModoPag, r.Obs, r.DataGravacao);
        }

        /// <summary>
        /// The auto-settlement of an invoice-receipt, found by its id, or by series and number with the type of
        /// the invoice-receipt or of its settlement.
        /// </summary>
        private static Resposta RecuperarAUL(Pedido p)
        {
            var liq = p.Ler<DocumentoLiquidacao>();
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var fr = faturador.Documentos.FirstOrDefault(d => !string.IsNullOrEmpty(d.DocLiquidacao?.IDdoc) && (d.IDdoc == liq.IDdoc || d.DocLiquidacao.IDdoc == liq.IDdoc
                    || d.Serie == liq.Serie && d.Numero == liq.Numero && (d.TipoDocumento == liq.TipoDocumento || d.DocLiquidacao.TipoDocumento == liq.TipoDocumento)));
                return fr == null ? Resposta.Envelope(null, false, "Fatura-recibo inexistente") : Resposta.Envelope(fr.DocLiquidacao, true, "Liquidação da " + fr.DescricaoDoc);
            }
        }

        /// <summary>The type of the settlement made when a document of the sales type is issued, as last posted with one.</summary>
        private static Resposta TipoAutoLiquidacao(Pedido p)
        {
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var tipo = faturador.Documentos.Where(d => d.TipoDocumento == p["tipo"] && !string.IsNullOrEmpty(d.DocLiquidacao?.TipoDocumento)).Select(d => d.DocLiquidacao.TipoDocumento).LastOrDefault();
                return tipo == null ? Resposta.Envelope(null, false, "O tipo de documento " + p["tipo"] + " não é liquidado na emissão") : Resposta.Envelope(tipo);
            }
        }
    }
}
