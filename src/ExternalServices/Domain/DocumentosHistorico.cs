/*
 * Holds one document record as flat properties and turns the nullable SIGE shape into either a
 * DocumentosHistorico or a DocumentosPendentes. SIGE's two conversion methods read its fields and
 * substitute defaults for a missing due date, update time and payment reference. They call .Value
 * on the other nullable fields they use, so those fields must be set first. GetNomeDoc is the only
 * member that derives a value on the record itself.
 */
namespace Faturacao.ExternalServices.Domain
{
    using System;

    /// <summary>
    /// Plain data holder; apart from GetNomeDoc it has no behaviour, and both constructors leave
    /// any validation to the caller.
    /// </summary>
    public class DocumentosHistorico
    {
        public string ID { get; set; }

        public string Iddoc { get; set; }

        public string Entidade { get; set; }

        public string TipoDoc { get; set; }

        public int NumDoc { get; set; }

        public DateTime DataDoc { get; set; }

        public DateTime DataVenc { get; set; }

        public DateTime DataLiq { get; set; }

        public double ValorTotal { get; set; }

        public double ValorDesconto { get; set; }

        public string ModoPag { get; set; }

        public string CondPag { get; set; }

        public string Serie { get; set; }

        public double TotalIva { get; set; }

        public DateTime DataUltimaActualizacao { get; set; }

        public DateTime DataIntroducao { get; set; }

        public string filial { get; set; }

        public bool Anulado { get; set; }

        public string NomeEnt { get; set; }

        public double ValorPendente { get; set; }

        public string NIF { get; set; }

        public string Modulo { get; set; }

        public string CAE { get; set; }
        public string ReferenciaMB { get; set; }
        public bool Incobravel { get; set; }

        public DocumentosHistorico()
        {

        }

        /// <summary>
        /// Copies each argument into the property of the same position; nothing is checked or
        /// defaulted, so null strings stay null.
        /// </summary>
        public DocumentosHistorico(string Id, string Iddoc, string Entidade, string TipoDoc, int NumDoc, DateTime DataDoc, DateTime DataVenc, DateTime DataLiq, double ValorTotal, double ValorDesconto, string ModoPag, string CondPag, string Serie, double TotalIva, DateTime DataUltimaActualizacao, DateTime DataIntroducao, string filial, bool Anulado, string NomeEnt, double ValorPendente, string NIF, string Modulo, string CAE)
        {
            this.ID = Id;
            this.Iddoc = Iddoc;
            this.Entidade = Entidade;
            this.TipoDoc = TipoDoc;
            this.NumDoc = NumDoc;
            this.DataDoc = DataDoc;
            this.DataVenc = DataVenc;
            this.DataLiq = DataLiq;
            this.ValorTotal = ValorTotal;
            this.ValorDesconto = ValorDesconto;
            this.ModoPag = ModoPag;
            this.CondPag = CondPag;
            this.Serie = Serie;
            this.TotalIva = TotalIva;
            this.DataUltimaActualizacao = DataUltimaActualizacao;
            this.DataIntroducao = DataIntroducao;
            this.filial = filial;
            this.Anulado = Anulado;
            this.NomeEnt = NomeEnt;
            this.ValorPendente = ValorPendente;
            this.NIF = NIF;
            this.Modulo = Modulo;
            this.CAE = CAE;
        }

        /// <summary>
        /// Retorna o Nome do documento para compor o "Tipo de Documento"
        /// Ex: FT UTC/1
        /// </summary>
        public string GetNomeDoc()
        {
            // Null parts concatenate as empty text: TipoDoc "NC", Serie null and NumDoc 12 give
            // "NC /12".
            return TipoDoc + " " + Serie + "/" + NumDoc;
        }

        public class SIGE
        {
            public long DocumentoID { get; set; }
            public string DescricaoDocumento { get; set; }
            public string CodigoTerceiro { get; set; }
            public string CodigoTipoDocumento { get; set; }
            public int? Num { get; set; }
            public DateTime? Data { get; set; }
            public DateTime? DataVencimento { get; set; }
            public double? Total { get; set; }
            public string SiglaSerie { get; set; }
            public DateTime? UPD { get; set; }
            public DateTime? DataCriacao { get; set; }
            public bool? Anulado { get; set; }
            public string NomeTerceiro { get; set; }
            public string NIF { get; set; }
            public string CAE { get; set; }
            public double ValorPorPagar { get; set; }
            public string ModoPagamento { get; set; }
            public long? refModoPagamento { get; set; }
            public DocumentosHistorico ToDocumentoHistorico()
            {
                // A missing due date becomes DateTime.MinValue rather than throwing; UPD is
                // handled the same way and lands in DataUltimaActualizacao.
                DateTime DataVencimentoTemp = DataVencimento.HasValue ? DataVencimento.Value : DateTime.MinValue;
                DateTime DataMovTesM = UPD.HasValue ? UPD.Value : DateTime.MinValue;
                string modPagamento;
                // The numeric refModoPagamento, not the ModoPagamento text, becomes ModoPag here,
                // e.g. 4 gives "4"; a null reference gives an empty string.
                if (refModoPagamento != null)
                    modPagamento = refModoPagamento.Value.ToString();
                else
                    modPagamento = "";

                // Num, Data, Total, DataCriacao and Anulado must have values; if any is null,
                // .Value throws. The settlement date is always MinValue, discount and VAT are
                // always 0, and the pending amount is ValorPorPagar.
                return new DocumentosHistorico("", DocumentoID.ToString(), CodigoTerceiro, CodigoTipoDocumento, Num.Value, Data.Value, DataVencimentoTemp, DateTime.MinValue, Total.Value, 0, modPagamento, "", SiglaSerie, 0, DataMovTesM, DataCriacao.Value, "", Anulado.Value, NomeTerceiro, ValorPorPagar, NIF, "", CAE);
            }

            public DocumentosPendentes ToDocumentoPendente()
            {
                // This changes the SIGE instance itself, so after the call its NIF is never null;
                // the normalised value ends up in NIFFaturacao.
                if (string.IsNullOrEmpty(NIF))
                {
                    NIF = "";
                }
                DocumentosPendentes doc = new DocumentosPendentes();
                doc.IdDoc = DocumentoID.ToString();
                doc.Documento = DescricaoDocumento;
                doc.Total = Total.Value;
                doc.Pendente = 0;
                doc.DataDoc = Data.Value;
                doc.DataVenc = !DataVencimento.HasValue ? DateTime.MinValue : DataVencimento.Value;
                // Both strings use day-month-year with dashes and are formatted from the already
                // defaulted dates, so a missing due date prints as DateTime.MinValue in that
                // format.
                doc.DataDocStr = doc.DataDoc.ToString("dd-MM-yyyy");
                doc.DataVencStr = doc.DataVenc.ToString("dd-MM-yyyy");
                // CodigoTerceiro fills both Nif and CodEntidade, while the NIF property goes to
                // NIFFaturacao.
                doc.Nif = CodigoTerceiro;
                doc.TipoDoc = CodigoTipoDocumento;
                doc.Serie = SiglaSerie;
                doc.Numero = Num.Value;
                doc.ValorAPagar = 0;
                doc.NomeCliente = NomeTerceiro;
                doc.ModoPag = ModoPagamento;
                doc.NomeEmpresa = "";
                doc.CodEntidade = CodigoTerceiro;
                doc.NIFFaturacao = NIF;
                doc.TemMultaPendente = false;
                doc.Incobravel = false;
                // This is the final pending amount and replaces the 0 set above, so Pendente
                // equals ValorPorPagar.
                doc.Pendente = ValorPorPagar;
                return doc;
            }
        }
    }
}
