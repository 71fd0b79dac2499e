/*
 * Represents one line of an outstanding document, with document-level data (entity, tax number,
 * type, series, number, total) repeated on each line and extra fields for an associated credit
 * note. The nested SIGE class is a narrower shape with numeric ids, and ToSIGE and
 * ToLinhaPendendes convert between the two. A round trip keeps only line-level data: the ids,
 * description, line total, product reference and VAT, while the document-level text comes back
 * empty.
 */
using Faturacao.Helpers;

namespace Faturacao.ExternalServices.Domain
{
    public class LinhaPendentes
    {
        public string Descricao { get; set; }
        public double TotalLinha { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public string NumDoc { get; set; }
        public double ValorTotal { get; set; }
        public string Entidade { get; set; }
        public string IdDoc { get; set; }
        public string NIF { get; set; }
        public string Referencia { get; set; }

        public bool TemNotaDeCreditoAssociada { get; set; }
        public double TotalLinhaNotaDeCredito { get; set; }
        public bool CabecalhoNotaDeCreditoAtiva { get; set; }
        public string IdDocCabecalhoNC { get; set; }

        public double TaxaIva { get; set; }
        public double ValorIva { get; set; }

        public string IdLinha { get; set; }

        public LinhaPendentes()
        {

        }
        /// <summary>
        /// The credit-note fields are not set here, so they keep their defaults of false, 0 and
        /// null.
        /// </summary>
        public LinhaPendentes(string Entidade, string NIF, string IdDoc, string TipoDoc, string Serie, string NumDoc, double ValorTotal, string DescricaoLinha, double TotalLinha, string Referencia, double TaxaIva, double ValorIva,string IdLinha)
        {
            this.Entidade = Entidade;
            this.IdDoc = IdDoc;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.ValorTotal = ValorTotal;
            this.TotalLinha = TotalLinha;
            this.Descricao = DescricaoLinha;
            this.NIF = NIF;
            this.Referencia = Referencia;
            this.TaxaIva = TaxaIva;
            this.ValorIva = ValorIva;
            this.IdLinha = IdLinha;
        }

        public SIGE ToSIGE()
        {
            // IdLinha and IdDoc are parsed from text with Utils.TryLong, and Referencia maps to
            // CodigoProduto.
            return new SIGE(Utils.TryLong(this.IdLinha),this.Descricao,this.TotalLinha,Utils.TryLong(this.IdDoc),this.Referencia,this.TaxaIva,this.ValorIva);
        }

        public class SIGE
        {
            public long DocumentoLinhaID { get; set; }
            public string Descricao { get; set; }
            public double TotalLinha { get; set; }
            public long DocumentoID { get; set; }
            public string CodigoProduto { get; set; }
            public double IvaTaxa { get; set; }
            public double TotalIva { get; set; }


            public SIGE(long documentoLinhaID, string descricao, double totalLinha, long documentoID, string codigoProduto, double ivaTaxa, double totalIva)
            {
                DocumentoLinhaID = documentoLinhaID;
                Descricao = descricao;
                TotalLinha = totalLinha;
                DocumentoID = documentoID;
                CodigoProduto = codigoProduto;
                IvaTaxa = ivaTaxa;
                TotalIva = totalIva;
            }

            public SIGE()
            {

            }

            public LinhaPendentes ToLinhaPendendes()
            {
                // Fields that SIGE does not have are filled with empty strings, and ValorTotal is
                // set to 0. The long ids become strings again, e.g. DocumentoID 42 gives IdDoc
                // "42".
                return new LinhaPendentes("", "", this.DocumentoID.ToString(),""  ,"" , "", 0, this.Descricao, this.TotalLinha,this.CodigoProduto,this.IvaTaxa,this.TotalIva,this.DocumentoLinhaID.ToString());
            }
        }
    }
}
