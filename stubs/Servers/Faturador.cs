// Stand-in for the school's remote invoicing system: a plain in-memory one per NIF, which keeps the documents,
// receipts, series and requests posted to it and computes numbers, totals and pending amounts from them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Newtonsoft.Json;

namespace Servers
{
    /// <summary>The invoicing system's own configuration tables, read from tabelas.json beside the server.</summary>
    public class Tabelas
    {
        public List<CodigosIVA> CodigosIVA = new List<CodigosIVA>();
        public List<ModosPagamento> ModosPagamento = new List<ModosPagamento>();
        public List<ContasBancarias> ContasBancarias = new List<ContasBancarias>();
        public List<string> CAE = new List<string>();
        public Dictionary<string, string> Paises = new Dictionary<string, string>();
        public Dictionary<string, string> MotivosEstorno = new Dictionary<string, string>();
        public List<TipoDocNatureza> TiposDocumentoCC = new List<TipoDocNatureza>();
        /// <summary>The nature (D debit, C credit) of the sales and receipt types.</summary>
        public List<TipoDocNatureza> Naturezas = new List<TipoDocNatureza>();
        public int CasasDecimais = 2;
        /// <summary>The company that issues the documents; its NIF is the system's.</summary>
        public DadosEmpresa Empresa = new DadosEmpresa();
        /// <summary>SIGE's financial profiles of products, and its id of the IRS sector "others".</summary>
        public List<NamedItem> PerfisFinanceiros = new List<NamedItem>();
        public int? SectorIRSOutros;

        public static string Ficheiro = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tabelas.json");

        public static Tabelas Ler()
        {
            return JsonConvert.DeserializeObject<Tabelas>(File.ReadAllText(Ficheiro));
        }
    }

    public class Faturador
    {
        private static readonly ConcurrentDictionary<string, Faturador> sistemas = new ConcurrentDictionary<string, Faturador>();

        /// <summary>The invoicing system of the company with this NIF, made empty on first use.</summary>
        public static Faturador De(string nif)
        {
            return sistemas.GetOrAdd(nif ?? "", _ => { var f = new Faturador(); f.Tabelas.Empresa.Contribuinte = nif; return f; });
        }

        public readonly object Bloqueio = new object();
        public readonly Tabelas Tabelas = Tabelas.Ler();
        /// <summary>Every document issued: sales documents, postings, treasury documents and receipts.</summary>
        public readonly List<Documento> Documentos = new List<Documento>();
        /// <summary>What each receipt settled.</summary>
        public readonly List<LinhasLiquidacao> Liquidacoes = new List<LinhasLiquidacao>();
        public readonly List<SeriesDocs> Series = new List<SeriesDocs>();
        /// <summary>Request GUID (Documento.DocGuid) → id of the document it produced.</summary>
        public readonly Dictionary<string, string> Pedidos = new Dictionary<string, string>();
        /// <summary>Ids of the documents already exported in a SAF-T file.</summary>
        public readonly HashSet<string> ExportadosSAFT = new HashSet<string>();
        public readonly List<Faturacao.Artigos> Produtos = new List<Faturacao.Artigos>();
        public readonly List<Familias> Familias = new List<Familias>();
        public readonly List<SubFamilias> SubFamilias = new List<SubFamilias>();
        public readonly List<DadosCliente> Clientes = new List<DadosCliente>();
        public readonly List<CamposUtilizador> CamposUtilizador = new List<CamposUtilizador>();

        public Documento Documento(string id)
        {
            return Documentos.FirstOrDefault(d => d.IDdoc == id);
        }

        public bool ExisteSerie(string tipo, string serie)
        {
            return Series.Any(s => s.TipoDoc == tipo && s.Serie == serie && !s.Inativa);
        }

        /// <summary>
        /// Issues the document in its series: the next number of that type and series, the totals from its
        /// lines (quantity × price, less the discount %, plus VAT unless the price includes it), and all of it
        /// pending. Gives the error instead when the series does not exist, or when a document other than a
        /// receipt has only comment lines.
        /// </summary>
        public Documento Emitir(Documento doc, out string erro, bool recibo = false)
        {
            erro = null;
            if (!ExisteSerie(doc.TipoDocumento, doc.Serie))
            {
                erro = "A série " + doc.Serie + " não existe para o tipo de documento " + doc.TipoDocumento;
                return null;
            }
            var linhas = doc.LinhasDoc ?? new List<LinhasDocumento>();
            if (!recibo && linhas.All(l => l.LinhaComentario))
            {
                erro = "O documento não tem linhas";
                return null;
            }
            double total = 0, iva = 0;
            foreach (var l in linhas)
            {
                if (l.LinhaComentario)
                    continue;
                double liquido = l.Valor * l.Quantidade * (1 - l.Desconto / 100);
                double taxa = l.Iva / 100.0;
                double totalLinha = l.IvaIncluido ? liquido : liquido * (1 + taxa);
                total += totalLinha;
                iva += totalLinha - totalLinha / (1 + taxa);
            }
            doc.Numero = Documentos.Where(d => d.TipoDocumento == doc.TipoDocumento && d.Serie == doc.Serie).Select(d => d.Numero).DefaultIfEmpty(0).Max() + 1;
            doc.IDdoc = Guid.NewGuid().ToString();
            doc.DescricaoDoc = doc.TipoDocumento + " " + doc.Serie + "/" + doc.Numero;
            doc.TotalDocumento = Math.Round(total, Tabelas.CasasDecimais, MidpointRounding.AwayFromZero);
            doc.TotalIva = Math.Round(iva, Tabelas.CasasDecimais, MidpointRounding.AwayFromZero);
            doc.ValorPendente = doc.TotalDocumento;
            doc.DataGravacao = DateTime.Now;
            doc.Assinatura = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Substring(0, 4);
            if (doc.DataDoc == DateTime.MinValue)
                doc.DataDoc = DateTime.Today;
            Documentos.Add(doc);
            if (!string.IsNullOrEmpty(doc.DocGuid))
                Pedidos[doc.DocGuid] = doc.IDdoc;
            return doc;
        }

        /// <summary>
        /// Issues a receipt of type tipo in the series that settles each document by its ValorPagar, or by all
        /// that is pending on it. Gives the error instead when the series or a document does not exist, or a
        /// document has nothing pending.
        /// </summary>
        public Documento Liquidar(List<Documento> docs, string tipo, string serie, string modoPag, DateTime data, out string erro)
        {
            erro = null;
            var originais = docs.Select(d => Documento(d.IDdoc)).ToList();
            if (originais.Any(o => o == null || o.Anulado))
            {
                erro = "Documento a liquidar inexistente ou anulado";
                return null;
            }
            if (originais.Any(o => o.ValorPendente <= 0))
            {
                erro = "Documento a liquidar sem valor pendente";
                return null;
            }
            var recibo = Emitir(new Documento { TipoDocumento = tipo, Serie = serie, DataDoc = data, ModoPag = modoPag, Cliente = originais[0].Cliente }, out erro, true);
            if (recibo == null)
                return null;
            for (int i = 0; i < docs.Count; i++)
            {
                var original = originais[i];
                double valor = docs[i].ValorPagar.HasValue ? (double)docs[i].ValorPagar.Value : original.ValorPendente;
                original.ValorPendente = Math.Round(original.ValorPendente - valor, Tabelas.CasasDecimais, MidpointRounding.AwayFromZero);
                recibo.TotalDocumento += valor;
                Liquidacoes.Add(new LinhasLiquidacao
                {
                    IdLinha = Guid.NewGuid().ToString(), IdRecibo = recibo.IDdoc, IdHistorico = recibo.IDdoc, Entidade = original.Cliente?.CodEntidade,
                    TipoDoc = recibo.TipoDocumento, Serie = recibo.Serie, NumDoc = recibo.Numero, DataRecibo = recibo.DataDoc,
                    ValorRecibo = original.TotalDocumento, ValorRecebido = valor, ValorPendente = original.ValorPendente,
                    TipoDocOrig = original.TipoDocumento, SerieOrig = original.Serie, NumDocOrig = original.Numero, IdDoc = original.IDdoc, DataActualizacao = DateTime.Now
                });
            }
            recibo.ValorPendente = 0;
            return recibo;
        }

        /// <summary>Cancels a document; a receipt gives back to each document what it settled.</summary>
        public bool Anular(string id)
        {
            var doc = Documento(id);
            if (doc == null || doc.Anulado)
                return false;
            doc.Anulado = true;
            doc.ValorPendente = 0;
            foreach (var l in Liquidacoes.Where(x => x.IdRecibo == id).ToList())
            {
                var original = Documento(l.IdDoc);
                if (original != null && !original.Anulado)
                    original.ValorPendente += l.ValorRecebido;
                Liquidacoes.Remove(l);
            }
            return true;
        }
    }
}
