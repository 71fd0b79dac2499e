// Stand-in for the Primavera web API's clients (api/Primavera/Clientes/...): clients saved one by one or in a
// list, each under a client code, found by code and by NIF, listed in full and simplified, removed while they
// have no documents, and the documents pending of a client or up to a date, from the in-memory invoicing system.
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;

namespace Servers
{
    public static partial class Primavera
    {
        private static void RegistarClientes(Servidor s)
        {
            const string Clientes = "api/Primavera/Clientes/";
            s.Registar("POST", Clientes + "Get/Lista", p => { var codigos = p.Ler<List<string>>(); return Com(p, f => f.Clientes.Where(c => codigos.Contains(c.CodEntidade)).ToList()); });
            s.Registar("GET", Clientes + "{cod}", p => ProcurarCliente(p, c => c.CodEntidade == p["cod"], p["cod"]));
            s.Registar("GET", Clientes + "cf/{nif}", p => ProcurarCliente(p, c => c.Nif == p["nif"], p["nif"]));
            s.Registar("POST", Clientes + "Novo", p => { var cliente = p.Ler<DadosCliente>(); return Com(p, f => GravarCliente(f, cliente)); });
            s.Registar("POST", Clientes + "gravar/Lista", p => { var lista = p.Ler<List<DadosCliente>>(); return Com(p, f => lista.Select(c => GravarCliente(f, c)).ToList()); });
            s.Registar("DELETE", Clientes + "{nif}", p => RemoverCliente(p));
            s.Registar("GET", Clientes, p => Com(p, f => f.Clientes.ToList()));
            s.Registar("GET", Clientes + "simples", p => Com(p, f => f.Clientes.Select(c => new ClienteSimplificado(c.CodEntidade, c.Nome, c.Nif)).ToList()));
            s.Registar("GET", Clientes + "Pendentes/{nif}", p => Com(p, f => PendentesClientes(f, f.Documentos.Where(d => d.Cliente?.Nif == p["nif"]), true)));
            // The answer leaves out the document ids, which the client fills in from the history.
            s.Registar("GET", Clientes + "PendentesData/{ate}", p => Com(p, f => PendentesClientes(f, f.Documentos.Where(d => NoPeriodo(p, d.DataDoc)), false)));
        }

        private static Resposta ProcurarCliente(Pedido p, Func<DadosCliente, bool> procura, string chave)
        {
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var cliente = faturador.Clientes.FirstOrDefault(procura);
                return cliente == null ? Resposta.Envelope(null, false, "O cliente " + chave + " não existe") : Resposta.Envelope(cliente);
            }
        }

        /// <summary>
        /// Saves the client under the code asked for (CodCliAtribuir), else the one it had, else the next free
        /// C0001, C0002...; it takes the place of the client of that code and of the one it had.
        /// </summary>
        private static DadosCliente GravarCliente(Faturador f, DadosCliente cliente)
        {
            string codigo = string.IsNullOrEmpty(cliente.CodCliAtribuir) ? cliente.CodEntidade : cliente.CodCliAtribuir;
            for (int n = f.Clientes.Count + 1; string.IsNullOrEmpty(codigo); n++)
                if (!f.Clientes.Any(c => c.CodEntidade == "C" + n.ToString("0000")))
                    codigo = "C" + n.ToString("0000");
            f.Clientes.RemoveAll(c => c.CodEntidade == codigo || c.CodEntidade == cliente.CodEntidade);
            cliente.CodEntidade = codigo;
            f.Clientes.Add(cliente);
            return cliente;
        }

        /// <summary>Removes the clients of the NIF (or code) given, refused while a document is theirs.</summary>
        private static Resposta RemoverCliente(Pedido p)
        {
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var clientes = faturador.Clientes.Where(c => c.Nif == p["nif"] || c.CodEntidade == p["nif"]).ToList();
                if (clientes.Count == 0)
                    return Resposta.Envelope("", false, "O cliente " + p["nif"] + " não existe");
                if (faturador.Documentos.Any(d => clientes.Any(c => c.CodEntidade == d.Cliente?.CodEntidade)))
                    return Resposta.Envelope("", false, "O cliente " + p["nif"] + " tem documentos e não pode ser removido");
                faturador.Clientes.RemoveAll(clientes.Contains);
                return Resposta.Envelope("Cliente removido", true, "Cliente " + p["nif"] + " removido");
            }
        }

        /// <summary>
        /// The documents with an amount pending, by date, not cancelled, of a type with a nature: a credit
        /// one with its amounts negative; each with its lines.
        /// </summary>
        private static List<DocumentosPendentes> PendentesClientes(Faturador f, IEnumerable<Documento> docs, bool comIds)
        {
            var naturezas = f.Tabelas.Naturezas.Concat(f.Tabelas.TiposDocumentoCC).ToList();
            return docs.Where(d => !d.Anulado && d.ValorPendente != 0 && naturezas.Any(n => n.Documento == d.TipoDocumento)).OrderBy(d => d.DataDoc).Select(d =>
            {
                double sinal = naturezas.First(n => n.Documento == d.TipoDocumento).Natureza == "C" ? -1 : 1;
                return new DocumentosPendentes
                {
                    IdDoc = comIds ? d.IDdoc : null, Documento = d.DescricaoDoc, Total = sinal * d.TotalDocumento, Pendente = sinal * d.ValorPendente,
                    DataDoc = d.DataDoc, DataVenc = d.DataVencimento, DataDocStr = d.DataDoc.ToString("dd-MM-yyyy"), DataVencStr = d.DataVencimento.ToString("dd-MM-yyyy"),
                    Nif = d.Cliente?.Nif, TipoDoc = d.TipoDocumento, Serie = d.Serie, Numero = d.Numero, NomeCliente = d.Cliente?.Nome, ModoPag = d.ModoPag,
                    NomeEmpresa = f.Tabelas.Empresa.Nome, CodEntidade = d.Cliente?.CodEntidade, NIFFaturacao = d.Cliente?.NIFFaturacao, LinhasPendentes = Linhas(f, new[] { d })
                };
            }).ToList();
        }
    }
}
