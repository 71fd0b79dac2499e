/*
 * Models a sale item with price and Iva fields and converts it to and from the nested SIGE shape:
 * ToSIGE maps it out with a given product ID, and SIGE.ToArtigo maps one back and tags it with an
 * external id. The full constructor derives IvaTexto from Iva and is reused by both Clone methods
 * and by ToArtigo, so fields it does not take, such as IdExterno, are missing from those copies
 * unless set afterwards.
 */
using ServiceStack.DataAnnotations;
using Faturacao.Helpers;

namespace Faturacao
{
    public class Artigos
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
        public string Familia { get; set; }
        public string SubFamilia { get; set; }
        public bool Anulado { get; set; }
        public string CodIva { get; set; }
        public double TaxaIva { get; set; }

        public string IdExterno { get; set; }

        /// <summary>
        /// Strings start as "" and IvaIncluido starts true. The numeric fields keep 0, and
        /// IdExterno stays null.
        /// </summary>
        public Artigos()
        {
            Descricao = "";
            MotivoIsencao = "";
            IvaTexto = "";
            Referencia = "";
            Unidade = "";

            IvaIncluido = true;

            Familia = "";
            SubFamilia = "";
            CodIva = "";
        }

        public Artigos(int IdProduto, string Descricao, string Referencia, double Preco, int Iva, string MotivoIse,
                       string Unidade, bool IvaIncluido, string familia, string subfamilia, bool Anulado, string CodIva,
                       double TaxaIva)
        {
            this.Id = IdProduto;
            this.Descricao = Descricao;
            this.Referencia = Referencia;
            this.Preco = Preco;
            this.Iva = Iva;
            // IvaTexto is derived from Iva here, for example Iva 23 gives "23". It is not taken as
            // a parameter.
            this.IvaTexto = Iva.ToString();
            this.MotivoIsencao = MotivoIse;
            this.Unidade = Unidade;
            this.IvaIncluido = IvaIncluido;
            this.Familia = familia;
            this.SubFamilia = subfamilia;
            this.Anulado = Anulado;
            this.CodIva = CodIva;
            this.TaxaIva = TaxaIva;

        }

        /// <summary>
        /// The copy does not carry IdExterno, because the constructor has no parameter for it.
        /// </summary>
        public Artigos Clone()
        {
            return new Artigos(this.Id, this.Descricao, this.Referencia, this.Preco, this.Iva, this.MotivoIsencao, this.Unidade, this.IvaIncluido,
                               this.Familia, this.SubFamilia, this.Anulado, this.CodIva, this.TaxaIva);
        }

        /// <summary>
        /// Builds an Artigos from an ArtigoExterno field by field. IdExterno is not set here
        /// either.
        /// </summary>
        public static Artigos Clone(ArtigoExterno Artigo)
        {
            return new Artigos(Artigo.Id, Artigo.Descricao, Artigo.Referencia, Artigo.Preco, Artigo.Iva, Artigo.MotivoIsencao, Artigo.Unidade,
                               Artigo.IvaIncluido, Artigo.Familia, Artigo.SubFamilia, Artigo.Anulado, Artigo.CodIva, Artigo.TaxaIva);
        }

        public SIGE ToSIGE(long produtoID)
        {
            // Every converted item is sent with Tipo 1, whatever it is.
            int tipo = 1;//servico
            // Descricao fills both descriptions. CodIva and Familia are converted with
            // TryLongNull, RefProdutoPlanoProfile is 0, Activo is the inverse of Anulado, and the
            // item's own Id is not passed, only produtoID.
            return new SIGE(this.Referencia, this.Descricao, this.Descricao,
                this.Unidade, tipo, Utils.TryLongNull(this.CodIva), Utils.TryLongNull(this.Familia), 0,
                                   this.Preco, !this.Anulado, this.IvaIncluido, produtoID, this.TaxaIva);
        }

        public class SIGE
        {
            public string Codigo { get; set; }
            public string DescricaoCompleta { get; set; }            
            public string Descricao { get; set; }
            public string Unidade { get; set; }
            public int Tipo { get; set; } //1-serviços, 0-produto
            public long? RefIva { get; set; }//ha -> plano s2 -> ivas
            public long? RefFamilia { get; set; }
            public long? RefProdutoPlanoProfile { get; set; }
            public double PrecoBase { get; set; }
            public bool IvaIncluido { get; set; }
            public bool Activo { get; set; }
            public long ProdutoID { get; set; }
            public double? Taxa { get; set; }
            public SIGE(string codigo, string descricaoCompleta, string descricao, string unidade, int tipo, long? refIva, long? refFamilia,
                        long? refProdutoPlanoProfile, double preco, bool ativo, bool ivaIncluido, 
                        long produtoId, double? taxa)
            {
                this.Codigo = codigo;
                this.DescricaoCompleta = descricaoCompleta;                
                this.Descricao = descricao;
                this.Unidade = unidade;
                this.Tipo = tipo;
                this.RefIva = refIva;
                this.RefFamilia = refFamilia;
                this.RefProdutoPlanoProfile = refProdutoPlanoProfile;
                this.IvaIncluido = ivaIncluido;
                this.Activo = ativo;
                this.PrecoBase = preco;
                this.ProdutoID = produtoId;
                this.Taxa = taxa;
            }

            public SIGE()
            {
            }

            //Atencao Id é o do artigo externo e codigo/referencia o Id do artigo
            public Artigos ToArtigo(string idExterno)
            {
                // A missing Taxa becomes 0. Iva is Taxa scaled by 100 and cast, which truncates
                // instead of rounding, so Taxa 0.5 gives Iva 50, while TaxaIva keeps the unscaled
                // 0.5.
                double taxa = Taxa.HasValue ? Taxa.Value : 0;
                int iva = (int)(taxa * 100);
                // Id is 0 and Codigo becomes Referencia. A null RefFamilia or RefIva turns into ""
                // through Nullable.ToString. Anulado is the inverse of Activo, and IdExterno is
                // set by the initializer.
                return new Artigos(0, this.Descricao, this.Codigo, this.PrecoBase, iva, "", this.Unidade, this.IvaIncluido,
                                   this.RefFamilia.ToString(), "", !this.Activo, this.RefIva.ToString(), taxa) { IdExterno = idExterno};
            }
        }
    }
}
