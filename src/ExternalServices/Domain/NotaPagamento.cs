/*
 * Describes a payment note: the referenced document, the amount to pay, the client and a list of
 * associated documents. NomeDoc and IDReferencia are computed from the stored references on every
 * read, while TipoDocumento and DescricaoTipoDoc return fixed text. The static helpers build the
 * same identifiers and names without needing an instance.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class NotaPagamento
    {
        public string RefIDdoc { get; set; }
        public DateTime DataNota { get; set; }
        public decimal ValorPagar { get; set; }
        public string NomeCliente { get; set; }
        public string RefDocumento { get; set; }
        public string CodigoCli { get; set; }
        /// <summary>
        /// Reading this property throws when RefDocumento is null, because GetNomeDoc calls
        /// StartsWith on it.
        /// </summary>
        public string NomeDoc { get { return GetNomeDoc(RefDocumento); } }
        public string DescricaoTipoDoc { get { return GetDescricaoTipoDoc(); } }
        public string TipoDocumento { get { return GetTipoDocumento(); } }
        /// <summary>
        /// For example, RefIDdoc "15" gives "NP_15". A null RefIDdoc gives "NP_", since string
        /// concatenation treats null as empty.
        /// </summary>
        public string IDReferencia { get { return GetId(RefIDdoc); } }
        public string RefSerieDoc { get; set; }
        public int RefNumDoc { get; set; }
        public string RefTipoDoc { get; set; }
        public string NifFaturacao { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Entidade { get; set; }
        public string Referencia { get; set; }

        /// <summary>
        /// One document tied to the note. It has only the full constructor, so every instance is
        /// built with all ten values.
        /// </summary>
        public class DocumentoAssociado
        {
            public string NomeDocumento { get; set; }
            public decimal Valor { get; set; }
            public string IdDoc { get; set; }
            public string Entidade { get; set; }
            public string TipoDoc { get; set; }
            public string TipoDocExt { get; set; }
            public string Serie { get; set; }
            public int Numero { get; set; }
            public string NIFEntidade { get; set; }
            public string NomeEntidade { get; set; }

            public DocumentoAssociado(string nomeDocumento, decimal valor, string idDoc, string entidade, string nifEntidade, string tipoDoc, string tipoDocExt, string serie, int numDoc,string nomeEntidade)
            {
                NomeDocumento = nomeDocumento;
                Valor = valor;
                IdDoc = idDoc;
                Entidade = entidade;
                NIFEntidade = nifEntidade;
                TipoDoc = tipoDoc;
                TipoDocExt = tipoDocExt;
                Serie = serie;
                Numero = numDoc;
                NomeEntidade = nomeEntidade;
            }
        }
        public List<DocumentoAssociado> Documentos { get; set; }

        /// <summary>
        /// Leaves Documentos null, so callers must create the list before adding to it.
        /// </summary>
        public NotaPagamento()
        {

        }

        public NotaPagamento(string RefIDdoc, DateTime DataNota, decimal ValorPagar, string NomeCliente, string RefDocumento, string CodigoCli, string RefTipoDoc, string RefSerieDoc, int RefNumDoc, string NifFaturacao, DateTime CreatedOn, string Entidade,string Referencia,List<DocumentoAssociado> Documentos)
        {
            this.RefIDdoc = RefIDdoc;
            this.DataNota = DataNota;
            this.ValorPagar = ValorPagar;
            this.NomeCliente = NomeCliente;
            this.RefDocumento = RefDocumento;
            this.CodigoCli = CodigoCli;
            this.RefSerieDoc = RefSerieDoc;
            this.RefTipoDoc = RefTipoDoc;
            this.RefNumDoc = RefNumDoc;
            this.NifFaturacao = NifFaturacao;
            this.CreatedOn = CreatedOn;
            this.Entidade = Entidade;
            this.Referencia = Referencia;
            this.Documentos = Documentos;
        }

        public static string GetTipoDocumento()
        {
            return "NP";
        }

        public static string GetId(string IdDocumento)
        {
            return GetTipoDocumento() + "_" + IdDocumento;
        }

        public static string GetNomeDoc(string RefDocumento)
        {
            string NomeDoc = RefDocumento;

            // Only a leading "FAC " including the space is removed, and the match is
            // case-sensitive. For example, "FAC A/10" gives "Nota de pagamento A/10", while "FT
            // 10" is kept whole and gives "Nota de pagamento FT 10".
            if (NomeDoc.StartsWith("FAC "))
            {
                NomeDoc = NomeDoc.Remove(0, 4);
            }
            return GetDescricaoTipoDoc() + " " + NomeDoc;
        }

        public static string GetDescricaoTipoDoc()
        {
            return "Nota de pagamento";
        }
    }
}
