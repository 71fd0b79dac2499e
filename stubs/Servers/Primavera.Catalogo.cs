// Stand-in for the Primavera web API's catalogue: the products (their codes base64-encoded in the path), the
// families and the sub-families posted to the in-memory invoicing system, and whether documents issued use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Faturacao;
using Faturacao.ExternalServices.Domain;

namespace Servers
{
    public static partial class Primavera
    {
        private static void RegistarCatalogo(Servidor s)
        {
            const string Produtos = "api/Primavera/Produtos/";
            s.Registar("POST", Produtos + "Novo", p => GuardarArtigo(p));
            s.Registar("GET", Produtos + "Get/Todos", p => Com(p, f => f.Produtos.ToList()));
            s.Registar("POST", Produtos + "Get/Lista", p => { var codigos = p.Ler<List<string>>(); return Com(p, f => f.Produtos.Where(a => codigos.Contains(a.Referencia)).ToList()); });
            s.Registar("GET", Produtos + "GetLista", p => Com(p, f => f.Produtos.Select(a => new ArtigoExterno(a) { EmUso = ArtigoEmDocumentos(f, a.Referencia) }).ToList()));
            s.Registar("GET", Produtos + "ExistemDocumentosCertificadosArtigo/{*cod}", p => Com(p, f => ArtigoEmDocumentos(f, CodigoArtigo(p))));
            s.Registar("GET", Produtos + "{*cod}", p =>
            {
                string codigo = CodigoArtigo(p);
                var faturador = Faturador.De(p.Utilizador);
                lock (faturador.Bloqueio)
                {
                    var artigo = faturador.Produtos.FirstOrDefault(a => a.Referencia == codigo);
                    return artigo == null ? Resposta.Envelope(null, false, "O artigo " + codigo + " não existe") : Resposta.Envelope(artigo);
                }
            });
            s.Registar("DELETE", Produtos + "{*cod}", p => RemoverArtigo(p));
            s.Registar("GET", "api/Primavera/Familias", p => Com(p, f => f.Familias.ToList()));
            s.Registar("GET", "api/Primavera/SubFamilias", p => Com(p, f => f.SubFamilias.ToList()));
            s.Registar("POST", "api/Primavera/SetFamilia", p => GuardarFamilia(p));
            s.Registar("POST", "api/Primavera/SetSubFamilia", p => GuardarSubFamilia(p));
            s.Registar("POST", "api/Primavera/ApagarFamilia", p => ApagarFamilia(p));
            s.Registar("POST", "api/Primavera/ApagarSubFamilia", p => ApagarSubFamilia(p));
        }

        /// <summary>The product code of the path, which travels base64-encoded.</summary>
        private static string CodigoArtigo(Pedido p)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(p["cod"]));
        }

        /// <summary>Whether a document issued (cancelled or not, it stays certified) has a line with the product.</summary>
        private static bool ArtigoEmDocumentos(Faturador f, string codigo)
        {
            return f.Documentos.Any(d => (d.LinhasDoc ?? new List<LinhasDocumento>()).Any(l => l.Referencia == codigo));
        }

        /// <summary>Changes the product of the same reference, or adds it with its reference as external id. Refused without a reference.</summary>
        private static Resposta GuardarArtigo(Pedido p)
        {
            var artigo = p.Ler<Artigos>();
            if (string.IsNullOrEmpty(artigo.Referencia))
                return Resposta.Envelope(null, false, "O artigo " + artigo.Descricao + " não tem referência");
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                artigo.IdExterno = artigo.Referencia;
                int i = faturador.Produtos.FindIndex(a => a.Referencia == artigo.Referencia);
                if (i >= 0)
                    faturador.Produtos[i] = artigo;
                else
                    faturador.Produtos.Add(artigo);
                return Resposta.Envelope(artigo, true, "Artigo " + artigo.Referencia + " gravado");
            }
        }

        /// <summary>Removes the product, refused when it does not exist or a document issued uses it.</summary>
        private static Resposta RemoverArtigo(Pedido p)
        {
            string codigo = CodigoArtigo(p);
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                if (ArtigoEmDocumentos(faturador, codigo))
                    return Resposta.Envelope("", false, "O artigo " + codigo + " tem documentos emitidos e não pode ser removido");
                bool removido = faturador.Produtos.RemoveAll(a => a.Referencia == codigo) > 0;
                return Resposta.Envelope("", removido, removido ? "Artigo " + codigo + " removido" : "O artigo " + codigo + " não existe");
            }
        }

        /// <summary>Changes the family of the same code, or adds it with the next id. Refused without a code.</summary>
        private static Resposta GuardarFamilia(Pedido p)
        {
            var familia = p.Ler<Familias>();
            if (string.IsNullOrEmpty(familia.Familia))
                return Resposta.Envelope(null, false, "A família não tem código");
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                int i = faturador.Familias.FindIndex(x => x.Familia == familia.Familia);
                familia.Id = i >= 0 ? faturador.Familias[i].Id : faturador.Familias.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
                if (i >= 0)
                    faturador.Familias[i] = familia;
                else
                    faturador.Familias.Add(familia);
                return Resposta.Envelope(familia, true, "Família " + familia.Familia + " gravada");
            }
        }

        /// <summary>Changes the sub-family of the same family and code, or adds it with the next id. Refused when its family does not exist.</summary>
        private static Resposta GuardarSubFamilia(Pedido p)
        {
            var sub = p.Ler<SubFamilias>();
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                if (faturador.Familias.All(x => x.Familia != sub.Familia))
                    return Resposta.Envelope(null, false, "A família " + sub.Familia + " não existe");
                int i = faturador.SubFamilias.FindIndex(x => x.Familia == sub.Familia && x.SubFamilia == sub.SubFamilia);
                sub.Id = i >= 0 ? faturador.SubFamilias[i].Id : faturador.SubFamilias.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
                if (i >= 0)
                    faturador.SubFamilias[i] = sub;
                else
                    faturador.SubFamilias.Add(sub);
                return Resposta.Envelope(sub, true, "Subfamília " + sub.Familia + "/" + sub.SubFamilia + " gravada");
            }
        }

        /// <summary>Deletes the family, refused when it does not exist or still has sub-families.</summary>
        private static Resposta ApagarFamilia(Pedido p)
        {
            var familia = p.Ler<Familias>();
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                if (faturador.SubFamilias.Any(x => x.Familia == familia.Familia))
                    return Resposta.Envelope("", false, "A família " + familia.Familia + " tem subfamílias e não pode ser apagada");
                bool apagada = faturador.Familias.RemoveAll(x => x.Familia == familia.Familia) > 0;
                return Resposta.Envelope("", apagada, apagada ? "Família " + familia.Familia + " apagada" : "A família " + familia.Familia + " não existe");
            }
        }

        /// <summary>Deletes the sub-family, refused when it does not exist.</summary>
        private static Resposta ApagarSubFamilia(Pedido p)
        {
            var sub = p.Ler<SubFamilias>();
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                bool apagada = faturador.SubFamilias.RemoveAll(x => x.Familia == sub.Familia && x.SubFamilia == sub.SubFamilia) > 0;
                string nome = sub.Familia + "/" + sub.SubFamilia;
                return Resposta.Envelope("", apagada, apagada ? "Subfamília " + nome + " apagada" : "A subfamília " + nome + " não existe");
            }
        }
    }
}
