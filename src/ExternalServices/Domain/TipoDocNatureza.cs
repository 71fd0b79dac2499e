namespace Faturacao.ExternalServices.Domain
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    public class TipoDocNatureza
    {
        //[SIGE]
        #region SIGE
        public class SIGE
        {
            /// <summary>
            /// ID na base de dados do SIGE
            /// </summary>
            public long ID { get; set; }

            /// <summary>
            /// Código
            /// </summary>
            public string Codigo { get; set; }

            /// <summary>
            /// Nome
            /// </summary>
            public string Nome { get; set; }

            /// <summary>
            /// Tipo de documento
            /// </summary>
            public SeriesDocs.SIGE.TiposDoc Tipo { get; set; }

            /// <summary>
            /// Conversor para model Faturacao
            /// </summary>
            /// <returns></returns>
            public TipoDocNatureza ToTipoDocNatureza()
            {
                // A SIGE record has no nature, so Natureza is set to empty; the other fields take
                // the constructor defaults.
                return new TipoDocNatureza(Codigo, Nome, "");
            }
        }
        #endregion

        #region Propriedades
        public string Documento { get; set; }
        public string Descricao { get; set; }
        public string Natureza { get; set; }
        public string TipoDocumento { get; set; }
        /// <summary>
        /// Both flags default to true in both constructors, so a new type allows billing both
        /// groups until it is changed.
        /// </summary>
        public bool Clientes { get; set; } //recebimentos // permite faturacao de Clientes
        public bool OutrosDevedores { get; set; }//permite faturacao de OutrosDevedores
        #endregion

        #region Construtores
        public TipoDocNatureza()
        {
            Documento = "";
            Descricao = "";
            Natureza = "";
            // Always starts as "1" here; the SIGE Tipo is not carried over to this field.
            TipoDocumento = "1"; //1 - Fatura.. 2- Nota de Credito
            Clientes = true;
            OutrosDevedores = true;
        }
        public TipoDocNatureza(string TipoDoc, string Desc, string Natureza)
        {
            Documento = TipoDoc;
            Descricao = Desc;
            this.Natureza = Natureza;
            TipoDocumento = "1"; //1 - Fatura.. 2- Nota de Credito
            Clientes = true;
            OutrosDevedores = true;
        }
        #endregion
        
    }

}
