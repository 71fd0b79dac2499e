
/*
 * Holds one article or product record as a plain mutable object that can be built three ways:
 * empty with defaults, from a full set of positional values, or by copying an Artigos instance.
 * Both Clone methods go through the positional constructor, so any field added to the class must
 * also be added to that constructor and to both Clone calls, or copies will lose it.
 */
namespace Faturacao
{
    public class ArtigoExterno
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string MotivoIsencao { get; set; }
        public string IvaTexto { get; set; }
        public int Iva { get; set; }
        public string Referencia { get; set; }
        public double Preco { get; set; }
        public string Unidade { get; set; }
        public bool IvaIncluido { get; set; }
        public bool EmUso { get; set; }
        public string Familia { get; set; }
        public string SubFamilia { get; set; }
        public bool Anulado { get; set; }


        public string CodIva { get; set; }

        public double TaxaIva { get; set; }


        /// <summary>
        /// Familia and SubFamilia stay null while the other text fields start empty. IvaIncluido
        /// starts true, so an untouched instance reads as a VAT-inclusive price of 0.
        /// </summary>
        public ArtigoExterno()
        {
            Descricao = "";
            MotivoIsencao = "";
            IvaTexto = "";
            Referencia = "";
            Unidade = "";
            IvaIncluido = true;
            CodIva = "";
        }

        public ArtigoExterno(int IdProduto, string Descricao, string Referencia, double Preco, int Iva, string MotivoIse, string Unidade, bool IvaIncluido,bool EmUso,string familia,string subFamilia,bool Anulado,string CodIva,double TaxaIva)
        {
            this.Id = IdProduto;
            this.Descricao = Descricao;
            this.Referencia = Referencia;
            this.Preco = Preco;
            this.Iva = Iva;
            // IvaTexto is derived from the integer rate rather than passed in, e.g. Iva 23 gives
            // "23".
            this.IvaTexto = Iva.ToString();
            this.MotivoIsencao = MotivoIse;
            this.Unidade = Unidade;
            this.IvaIncluido = IvaIncluido;
            this.EmUso = EmUso;
            this.Familia = familia;
            this.SubFamilia = subFamilia;
            this.Anulado = Anulado;
            this.CodIva = CodIva;
            this.TaxaIva = TaxaIva;
        }

        public ArtigoExterno(Artigos _artigo)
        {
            this.Id = _artigo.Id;
            this.Descricao = _artigo.Descricao;
            this.Referencia = _artigo.Referencia;
            this.Preco = _artigo.Preco;
            this.Iva = _artigo.Iva;
            this.IvaTexto = _artigo.IvaTexto;
            this.MotivoIsencao = _artigo.MotivoIsencao;
            this.Unidade = _artigo.Unidade;
            this.IvaIncluido = _artigo.IvaIncluido;
            // EmUso is always set to false here rather than copied from the source article.
            this.EmUso = false;
            this.SubFamilia = _artigo.SubFamilia;
            this.Familia = _artigo.Familia;
            this.Anulado = _artigo.Anulado;
            this.CodIva = _artigo.CodIva;
            this.TaxaIva = _artigo.TaxaIva;
        }

        public ArtigoExterno Clone()
        {
            // Because IvaTexto is rebuilt from Iva by the positional constructor, a clone does not
            // keep an IvaTexto that was set to something other than the rate's text.
            return new ArtigoExterno(this.Id, this.Descricao, this.Referencia, this.Preco, this.Iva, this.MotivoIsencao, this.Unidade, this.IvaIncluido, this.EmUso, this.Familia, this.SubFamilia, this.Anulado, this.CodIva, this.TaxaIva);
        }

        public static ArtigoExterno Clone(ArtigoExterno Artigo)
        {
            // Same copy as the instance Clone, for a given article; a null Artigo throws
            // NullReferenceException.
            return new ArtigoExterno(Artigo.Id, Artigo.Descricao, Artigo.Referencia, Artigo.Preco, Artigo.Iva, Artigo.MotivoIsencao, Artigo.Unidade, Artigo.IvaIncluido, Artigo.EmUso, Artigo.Familia, Artigo.SubFamilia, Artigo.Anulado, Artigo.CodIva, Artigo.TaxaIva);
        }
                
    }
}
