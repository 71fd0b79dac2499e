// Stand-in for the Primavera web API of the invoicing system (api/Primavera/..., answers in ServerRequest<T>):
// the routes of documents issued, settled, cancelled and printed, over the in-memory invoicing system.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Faturacao.ExternalServices.Domain;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Servers
{
    public static partial class Primavera
    {
        private const string Docs = "api/Primavera/Documentosv2/";

        public static void Registar(Servidor s)
        {
            s.Registar("GET", "api/Testes/1", p => Resposta.Envelope("OK", true, "Serviço disponível"));
            s.Registar("POST", Docs + "{tipo}", p => Emitir(p));
            s.Registar("POST", Docs + "Pendentes", p => Emitir(p));
            s.Registar("POST", Docs + "Recibos", p => Liquidar(p));
            s.Registar("POST", Docs + "Recibos/Anular", p => AnularRecibo(p));
            s.Registar("POST", Docs + "Recibos/estornar", p => EstornarRecibo(p));
            s.Registar("POST", Docs + "Documentos/Anula", p => Anular(p));
            s.Registar("POST", Docs + "Documentos/AnulaNotaLancamento", p => Anular(p));
            s.Registar("POST", Docs + "GetValorPendente", p => { var ids = p.Ler<List<string>>(); return Com(p, f => f.Documentos.Where(d => ids.Contains(d.IDdoc))
                .Select(d => new ValorPendente { IdDoc = d.IDdoc, Pendente = d.ValorPendente, TotalDocumento = d.TotalDocumento }).ToList()); });
            s.Registar("GET", Docs + "Dados/{tipo}/{serie}/{numero}", p => Com(p, f => f.Documentos.FirstOrDefault(d => d.TipoDocumento == p["tipo"] && d.Serie == p["serie"] && d.Numero.ToString() == p["numero"])));
            foreach (var rota in new[] { "FaturaRecibo/{id}", "Pendentes/{id}", "{id}", "ifthenpay/{id}/{entidade}/{referencia}", "Recibos/{id}" })
                s.Registar("GET", Docs + rota, p => Imprimir(p, p["id"], p.Parametros.ContainsKey("referencia") ? "Referência Multibanco " + p["entidade"] + " " + p["referencia"] : null));
            s.Registar("POST", Docs + "imprimir", p => Imprimir(p, p.Ler<ConfigPrintHelperPedido>().IDDoc, null));
            foreach (var modulo in new[] { "Vendas", "Recibos", "Pendentes" })
                s.Registar("POST", Docs + "Series" + modulo + "/gravar", p => GravarSerie(p, modulo));
            s.Registar("GET", Docs + "Series/Lista", p => Com(p, f => f.Series.Where(x => x.Modulo == "Vendas").ToList()));
            s.Registar("GET", Docs + "SeriesRecibos/Lista", p => Com(p, f => f.Series.Where(x => x.Modulo == "Recibos").ToList()));
            RegistarConsultas(s);
            RegistarTabelas(s);
            RegistarSAFT(s);
            RegistarContaCorrente(s);
            RegistarCatalogo(s);
            RegistarClientes(s);
            RegistarMapas(s);
            RegistarMultas(s);
        }

        static partial void RegistarConsultas(Servidor s);
        static partial void RegistarTabelas(Servidor s);

        private class ConfigPrintHelperPedido { public string IDDoc { get; set; } }

        /// <summary>Answers what f gives from the caller's invoicing system, in the envelope.</summary>
        public static Resposta Com(Pedido p, Func<Faturador, object> f)
        {
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
                return Resposta.Envelope(f(faturador));
        }

        /// <summary>Creates the series of the module, or changes the one of the same type and code.</summary>
        private static Resposta GravarSerie(Pedido p, string modulo)
        {
            var serie = p.Ler<SeriesDocs>();
            serie.Modulo = modulo;
            return Com(p, f =>
            {
                f.Series.RemoveAll(x => x.TipoDoc == serie.TipoDoc && x.Serie == serie.Serie);
                f.Series.Add(serie);
                return serie;
            });
        }

        private static Resposta Emitir(Pedido p)
        {
            var doc = p.Ler<Documento>();
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                string erro;
                var emitido = faturador.Emitir(doc, out erro);
                if (emitido == null)
                    return Resposta.Envelope(null, false, erro);
                if (p.Parametros.ContainsKey("tipo") && p["tipo"] == "FR")
                {
                    // An invoice-receipt is paid when issued: its settlement is the receipt of type tipoaul.
                    emitido.ValorPendente = 0;
                    emitido.DocLiquidacao = new DocumentoLiquidacao { TipoDocumento = p.Cabecalhos["tipoaul"], Serie = emitido.Serie, Numero = emitido.Numero,
                        DataDoc = emitido.DataDoc, IDdoc = emitido.IDdoc, DescricaoDoc = emitido.DescricaoDoc, TotalDocumento = emitido.TotalDocumento };
                }
                return Resposta.Envelope(emitido, true, "Documento " + emitido.DescricaoDoc + " criado");
            }
        }

        private static Resposta Liquidar(Pedido p)
        {
            var docs = p.Ler<List<Documento>>();
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                string erro;
                var data = DateTime.ParseExact(p.Cabecalhos["datadoc"], "yyyyMMdd", CultureInfo.InvariantCulture);
                var recibo = faturador.Liquidar(docs, p.Cabecalhos["tipodoc"], p.Cabecalhos["serie"], p.Cabecalhos["modopag"], data, out erro);
                return recibo == null ? Resposta.Envelope(null, false, erro) : Resposta.Envelope(recibo, true, "Recibo " + recibo.DescricaoDoc + " criado");
            }
        }

        private static Resposta AnularRecibo(Pedido p)
        {
            var liq = p.Ler<DocumentoLiquidacao>();
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var recibo = faturador.Documentos.FirstOrDefault(d => d.IDdoc == liq.IDdoc)
                    ?? faturador.Documentos.FirstOrDefault(d => d.TipoDocumento == liq.TipoDocumento && d.Serie == liq.Serie && d.Numero == liq.Numero);
                bool anulado = recibo != null && faturador.Anular(recibo.IDdoc);
                return Resposta.Envelope(anulado ? "Recibo anulado" : "", anulado, anulado ? "Recibo anulado" : "Recibo inexistente ou já anulado");
            }
        }

        /// <summary>A reversal gives back what the receipt settled and answers the receipt reversed.</summary>
        private static Resposta EstornarRecibo(Pedido p)
        {
            var liq = p.Ler<DocumentoLiquidacao>();
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var recibo = faturador.Documento(liq.IDdoc);
                if (recibo == null || !faturador.Anular(recibo.IDdoc))
                    return Resposta.Envelope(null, false, "Recibo inexistente ou já estornado");
                return Resposta.Envelope(recibo, true, "Recibo estornado");
            }
        }

        private static Resposta Anular(Pedido p)
        {
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                bool anulado = faturador.Liquidacoes.All(l => l.IdDoc != p.Cabecalhos["IdDoc"]) && faturador.Anular(p.Cabecalhos["IdDoc"]);
                return Resposta.Envelope(anulado ? "Documento anulado" : "", anulado, anulado ? "Documento anulado" : "Documento inexistente, já anulado ou com recibos");
            }
        }

        private static Resposta Imprimir(Pedido p, string id, string extra)
        {
            var faturador = Faturador.De(p.Utilizador);
            Documento doc;
            lock (faturador.Bloqueio)
                doc = faturador.Documento(id);
            if (doc == null)
                return Resposta.Envelope(null, false, "Documento inexistente");
            var linhas = new List<string> { doc.DescricaoDoc, "Total: " + doc.TotalDocumento.ToString("0.00", CultureInfo.InvariantCulture), "Pendente: " + doc.ValorPendente.ToString("0.00", CultureInfo.InvariantCulture) };
            if (doc.Anulado)
                linhas.Add("ANULADO");
            if (extra != null)
                linhas.Add(extra);
            return Resposta.Envelope(Pdf(linhas).Select(b => (int)b).ToList());
        }

        /// <summary>A one-page PDF with the lines in Helvetica, its content stream left plain so the text can be read.</summary>
        public static byte[] Pdf(IEnumerable<string> linhas)
        {
            using (var pdf = new PdfDocument())
            {
                var pagina = pdf.AddPage();
                var fonte = new PdfDictionary(pdf);
                fonte.Elements["/Type"] = new PdfName("/Font");
                fonte.Elements["/Subtype"] = new PdfName("/Type1");
                fonte.Elements["/BaseFont"] = new PdfName("/Helvetica");
                fonte.Elements["/Encoding"] = new PdfName("/WinAnsiEncoding");
                pdf.Internals.AddObject(fonte);
                var fontes = new PdfDictionary(pdf);
                fontes.Elements["/F1"] = fonte.Reference;
                pagina.Resources.Elements["/Font"] = fontes;
                var texto = new StringBuilder("BT /F1 14 Tf 50 780 Td 18 TL\n");
                foreach (var l in linhas)
                    texto.Append("(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
                texto.Append("ET");
                pagina.Contents.AppendContent().CreateStream(Encoding.GetEncoding(1252).GetBytes(texto.ToString()));
                pdf.Options.CompressContentStreams = false;
                using (var ms = new MemoryStream())
                {
                    pdf.Save(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}
