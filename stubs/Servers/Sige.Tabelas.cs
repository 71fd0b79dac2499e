// Stand-in for the SIGE web API's catalogue and tables (FaturacaoAPI/Produtos/..., FaturacaoAPI/Documentos/...,
// FaturacaoAPI/Relatorios/GetDadosCabecalho): products with a stable numeric id, families, the financial profiles
// and the IRS sector of a product or family, VAT codes, payment modes, current-account document types and the
// company's header, over the same in-memory invoicing system as the Primavera routes.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Faturacao;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;

namespace Servers
{
    public static partial class Sige
    {
        /// <summary>The SIGE routes of families, products, their financial profiles and IRS sector, VAT codes, payment modes, current-account types and the company's header.</summary>
        static partial void RegistarTabelas(Servidor s)
        {
            const string Produtos = Api + "Produtos/", Docs = Api + "Documentos/";
            s.Registar("GET", Produtos + "GetFamilia", p => Com(p, f => f.Familias.Select(x => new NamedItem(x.Id, x.Descricao)).ToList()));
            s.Registar("POST", Produtos + "SaveOrUpdateFamilia", p => TabGravarFamilia(p));
            s.Registar("GET", Produtos + "GetIDSectorIRSOutros", p => Com(p, f => f.Tabelas.SectorIRSOutros));
            s.Registar("GET", Produtos + "GetProdutos", p => Com(p, f => f.Produtos.Where(a => p.Query["codigo"] == null || a.Referencia == p.Query["codigo"])
                .Select(a => TabProdutoSige(a)).ToList()));
            s.Registar("POST", Produtos + "GetPerfilFinanceiro", p => { var nomes = p.Ler<List<string>>(); return Com(p, f => f.Tabelas.PerfisFinanceiros.Where(x => nomes.Contains(x.Name)).ToList()); });
            s.Registar("POST", Produtos + "SaveProduto", p => TabGravarProdutos(p));
            s.Registar("POST", Produtos + "DeleteProduto", p => TabRemoverProduto(p));
            s.Registar("GET", Produtos + "GetIva", p => Com(p, f => f.Tabelas.CodigosIVA.Select((c, i) => new CodigosIVA.SIGE { ID = i + 1, Name = c.Descricao, Value = c.Taxa }).ToList()));
            s.Registar("GET", Docs + "GetModosPagamento", p => Com(p, f => f.Tabelas.ModosPagamento.Select(m => m.ToSige(ModosPagamento.SIGE.ModoPagamentoTipos.Outro)).ToList()));
            s.Registar("POST", Docs + "SaveModoPagamento", p => TabGravarModoPagamento(p));
            s.Registar("GET", Docs + "GetTiposDocumento", p => Com(p, f => f.Tabelas.TiposDocumentoCC.Select((t, i) => new TipoDocNatureza.SIGE
            {
                ID = i + 1, Codigo = t.Documento, Nome = t.Descricao,
                Tipo = t.Natureza == "C" ? SeriesDocs.SIGE.TiposDoc.DocumentoInternoEstorno : SeriesDocs.SIGE.TiposDoc.DocumentoInterno
            }).ToList()));
            s.Registar("GET", Api + "Relatorios/GetDadosCabecalho", p => Com(p, f =>
            {
                var e = f.Tabelas.Empresa;
                return new DadosEmpresa.SIGE(e.Nome, e.Morada, e.Localidade, e.CodPostal, e.Telefone, e.Fax, null, e.Contribuinte,
                    e.CapitalSocial.ToString(CultureInfo.InvariantCulture), e.Logotipo == null ? null : System.Convert.ToBase64String(e.Logotipo.ToArray()));
            }));
        }


        /// <summary>A product as SIGE gives it: its id, its family and VAT code as numbers, its rate as a fraction.</summary>
        private static Artigos.SIGE TabProdutoSige(Artigos a)
        {
            var sige = a.ToSIGE(Utils.TryLong(a.IdExterno));
            sige.Taxa = a.TaxaIva / 100;
            return sige;
        }

        /// <summary>
        /// Changes the product of the same id, or else of the same code, or adds it with the next id; its rate is
        /// that of the VAT code it refers to. Answers the errors, one per product refused: without a code, or with a
        /// family or VAT code that does not exist.
        /// </summary>
        private static Resposta TabGravarProdutos(Pedido p)
        {
            var produtos = p.Ler<List<Artigos.SIGE>>();
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var erros = new List<string>();
                var ivas = faturador.Tabelas.CodigosIVA;
                foreach (var sige in produtos)
                {
                    if (string.IsNullOrEmpty(sige.Codigo))
                        erros.Add("O produto " + sige.Descricao + " não tem código");
                    else if (sige.RefFamilia.HasValue && faturador.Familias.All(x => x.Id != sige.RefFamilia))
                        erros.Add("A família " + sige.RefFamilia + " do produto " + sige.Codigo + " não existe");
                    else if (!sige.RefIva.HasValue || sige.RefIva < 1 || sige.RefIva > ivas.Count)
                        erros.Add("A taxa de IVA " + sige.RefIva + " do produto " + sige.Codigo + " não existe");
                    else
                        TabGravarProduto(faturador, sige, ivas[(int)sige.RefIva.Value - 1]);
                }
                return Resposta.Json(new { Ok = erros.Count == 0, Message = string.Join("; ", erros), Value = erros });
            }
        }

        private static void TabGravarProduto(Faturador faturador, Artigos.SIGE sige, CodigosIVA iva)
        {
            int i = faturador.Produtos.FindIndex(a => sige.ProdutoID != 0 ? Utils.TryLong(a.IdExterno) == sige.ProdutoID : a.Referencia == sige.Codigo);
            long id = i >= 0 ? Utils.TryLong(faturador.Produtos[i].IdExterno) : faturador.Produtos.Select(a => Utils.TryLong(a.IdExterno)).DefaultIfEmpty(0).Max() + 1;
            var artigo = sige.ToArtigo(id.ToString());
            artigo.Iva = (int)iva.Taxa;
            artigo.IvaTexto = artigo.Iva.ToString();
            artigo.TaxaIva = iva.Taxa;
            artigo.MotivoIsencao = iva.MotivoIsencao;
            if (i >= 0)
                faturador.Produtos[i] = artigo;
            else
                faturador.Produtos.Add(artigo);
        }

        private class TabIdPedido { public long ID { get; set; } }

        /// <summary>Removes the product of the id, refused when it does not exist or a document issued uses it.</summary>
        private static Resposta TabRemoverProduto(Pedido p)
        {
            long id = p.Ler<TabIdPedido>().ID;
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var artigo = faturador.Produtos.FirstOrDefault(a => Utils.TryLong(a.IdExterno) == id);
                if (artigo == null)
                    return Erro("O produto " + id + " não existe");
                if (faturador.Documentos.Any(d => (d.LinhasDoc ?? new List<LinhasDocumento>()).Any(l => l.Referencia == artigo.Referencia)))
                    return Erro("O produto " + artigo.Referencia + " tem documentos emitidos e não pode ser removido");
                faturador.Produtos.Remove(artigo);
                return Ok(id, "Produto " + artigo.Referencia + " removido");
            }
        }

        /// <summary>Changes the name of the family of the id, or adds it with the next id (its code). Refused without a name or an IRS sector.</summary>
        private static Resposta TabGravarFamilia(Pedido p)
        {
            var sige = p.Ler<Familias.SIGE>();
            if (string.IsNullOrEmpty(sige.Nome) || !sige.refSectorIRS.HasValue)
                return Erro("A família tem de ter nome e sector de IRS");
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var familia = faturador.Familias.FirstOrDefault(x => x.Id == sige.ID);
                if (familia == null && sige.ID != 0)
                    return Erro("A família " + sige.ID + " não existe");
                if (familia == null)
                {
                    int id = faturador.Familias.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
                    familia = new Familias { Id = id, Familia = id.ToString() };
                    faturador.Familias.Add(familia);
                }
                familia.Descricao = sige.Nome;
                return Ok((long?)familia.Id);
            }
        }

        /// <summary>Changes the payment mode of the id, or else of the same code, or adds it with the next id. Refused without a code.</summary>
        private static Resposta TabGravarModoPagamento(Pedido p)
        {
            var sige = p.Ler<ModosPagamento.SIGE>();
            if (string.IsNullOrEmpty(sige.Codigo))
                return Erro("Modo de pagamento sem código");
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var lista = faturador.Tabelas.ModosPagamento;
                int i = lista.FindIndex(m => sige.ID != 0 ? Utils.TryLong(m.IdExterno) == sige.ID : m.CodMov == sige.Codigo);
                if (i < 0 && sige.ID != 0)
                    return Erro("O modo de pagamento " + sige.ID + " não existe");
                long id = i >= 0 ? Utils.TryLong(lista[i].IdExterno) : lista.Select(m => Utils.TryLong(m.IdExterno)).DefaultIfEmpty(0).Max() + 1;
                var modo = new ModosPagamento { CodMov = sige.Codigo, Desc = sige.Descricao, IdExterno = id.ToString() };
                if (i >= 0)
                    lista[i] = modo;
                else
                    lista.Add(modo);
                return Ok(id);
            }
        }
    }
}
