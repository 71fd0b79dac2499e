/*
 * Holds a document's entity data and type, series and number, and builds its display description
 * from them. If TipoDocExternal is set it is used in place of TipoDoc, and the text has the form
 * "type series/number". When the NotaPagmento flag is set, that text is passed through
 * NotaPagamento.GetNomeDoc, and its return becomes the description.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class DocumentoGeral
    {
        public string ExternalIDdoc { get; set; }
        public string CodEntidade { get; set; }
        public string NomeEntidade { get; set; }
        public string NIFEntidade { get; set; }
        public string TipoDoc { get; set; }
        public string TipoDocExternal { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public bool NotaPagmento { get; set; }

     


        public DocumentoGeral(string externalIDdoc, string codEntidade, string nomeEntidade, string nifEntidade,
            string tipoDoc, string tipoDocExternal, string serie, int numero, bool notaPagamento)
        {
            ExternalIDdoc = externalIDdoc;
            CodEntidade = codEntidade;
            NomeEntidade = nomeEntidade;
            NIFEntidade = nifEntidade;
            TipoDoc = tipoDoc;
            TipoDocExternal = tipoDocExternal;
            Serie = serie;
            Numero = numero;
            NotaPagmento = notaPagamento;
        }


        /// <summary>
        /// Example: TipoDoc "FT", TipoDocExternal empty, Serie "A", Numero 12 gives "FT A/12". With
        /// TipoDocExternal "FR" it gives "FR A/12" instead.
        /// </summary>
        public string GetDescricaoDoc()
        {
            string sDocumento = "";

            if (string.IsNullOrEmpty(TipoDocExternal))
            {
                sDocumento = this.TipoDoc + " " + Serie + "/" + Numero;
            }
            else
            {
                sDocumento = TipoDocExternal + " " + Serie + "/" + Numero;
            }

            if (NotaPagmento)
            {
                // The formatted text is replaced by whatever GetNomeDoc returns for it, so the
                // plain "type series/number" form is not kept in this case.
                sDocumento = NotaPagamento.GetNomeDoc(sDocumento);
            }

            return sDocumento;
        }


    }
}
