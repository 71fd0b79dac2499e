/*
 * Persists a sales document header mirrored from an external source, with its entity, type,
 * series, number, dates and totals. GetDescricaoDoc builds the display name and prefers the
 * external type code, while CheckDates turns unset dates into nulls.
 */
using System;

using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Documentos
{
    /// <summary>
    /// OrmLite maps the class to table FATURACAO_DocumentoDeVenda in schema dbo.
    /// </summary>
    [Schema("dbo"), Alias("FATURACAO_DocumentoDeVenda")]
    public class DocumentoDeVenda : BaseModel
    {
        //basemodel
		[PrimaryKey, AutoIncrement]
        public int ID { get; set; }
		public string CreatedBy { get; set; }
		public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
		public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
		public DateTime? DeletedOn { get; set; }
		public bool Deleted { get; set; }
		//documentodevenda
		public string ExternalIDdoc { get; set; }
		public string CodEntidade { get; set; }
		public string NomeEntidade { get; set; }
		public string NIFEntidade { get; set; }
		public string TipoDoc { get; set; }
		public string TipoDocExternal { get; set; }
		public string Serie { get; set; }
		public int Numero { get; set; }
		public DateTime? DataDocumento { get; set; }
		public DateTime? DataVencimento { get; set; }
        public double ValorTotal { get; set; }
		public bool Anulado { get; set; }
		public string CAE { get; set; }
		public string LinhaGuid { get; set; }
		public string ModoPag { get; set; }
		public string CondPag { get; set; }
		public DateTime? ModifiedOnExternal { get; set; }
		public DateTime? CreatedOnExternal { get; set; }
        /// <summary>
        /// Caso esta nota de credito esteja associada a alguma agenda, este atributo vem preenchido
        /// caso contrário, vem a 0
        /// </summary>
        public int IdAgenda { get; set; }
		/// <summary>
		/// Ano escolar que foi associado a este documento no momento do processamento
		/// </summary>
		public string AnoEscolar { get; set; }
		/// <summary>
		/// Turma que foi associado a este documento no momento do processamento
		/// </summary>
		public string Turma { get; set; }

		/// <summary>
		/// The column is created with a database default of false.
		/// </summary>
		[Default(typeof(bool), "0")]
		public bool NotaPagamento { get; set; }

		/// <summary>
		/// Leaves every field at its default.
		/// </summary>
		public DocumentoDeVenda()
        {
        
        }
		
		/// <summary>
		/// Sets every business field; ID is taken as given and the audit fields keep their
		/// defaults. CreatedOnExternal comes before ModifiedOnExternal in the parameters, and each
		/// goes to its own property.
		/// </summary>
		public DocumentoDeVenda(int ID, string ExternalIDdoc, string CodEntidade, string NomeEntidade, string NIFEntidade, string TipoDoc, string TipoDocExternal, string Serie, int Numero, DateTime? DataDocumento, DateTime? DataVencimento, double ValorTotal, bool Anulado, string CAE, string LinhaGuid, string ModoPag, string CondPag, DateTime? CreatedOnExternal, DateTime? ModifiedOnExternal, int IdAgenda, string AnoEscolar, string Turma, bool NotaPagamento)
		{
			this.ID = ID;
			this.ExternalIDdoc = ExternalIDdoc;
			this.CodEntidade = CodEntidade;
			this.NomeEntidade = NomeEntidade;
			this.NIFEntidade = NIFEntidade;
			this.TipoDoc = TipoDoc;
			this.TipoDocExternal = TipoDocExternal;
			this.Serie = Serie;
			this.Numero = Numero;
			this.DataDocumento = DataDocumento;
			this.DataVencimento = DataVencimento;
			this.ValorTotal = ValorTotal;
			this.Anulado = Anulado;
			this.CAE = CAE;
			this.LinhaGuid = LinhaGuid;
			this.ModoPag = ModoPag;
			this.CondPag = CondPag;
			this.ModifiedOnExternal = ModifiedOnExternal;
			this.CreatedOnExternal = CreatedOnExternal;
            this.IdAgenda = IdAgenda;
			this.AnoEscolar = AnoEscolar;
			this.Turma = Turma;
			this.NotaPagamento = NotaPagamento;
		}

        /// <summary>
        /// Formats "type series/number", using TipoDocExternal when it is non-empty and TipoDoc
        /// otherwise. Example: TipoDoc "T1", TipoDocExternal null, Serie "S" and Numero 12 give "T1
        /// S/12"; with TipoDocExternal "E1" the result is "E1 S/12". A null Serie adds nothing,
        /// giving "T1 /12".
        /// </summary>
        public string GetDescricaoDoc()
        {
            if (string.IsNullOrEmpty(TipoDocExternal))
                return TipoDoc + " " + Serie + "/" + Numero;
            else
                return TipoDocExternal + " " + Serie + "/" + Numero;
        }

		/// <summary>
		/// In the four nullable dates, replaces DateTime.MinValue (the value of an unset DateTime)
		/// with null. It acts only when called, and nothing in this class calls it.
		/// </summary>
		public void CheckDates()
        {
            if (DataDocumento != null && DataDocumento == DateTime.MinValue)
                DataDocumento = null;

            if (DataVencimento != null && DataVencimento == DateTime.MinValue)
                DataVencimento = null;

            if (CreatedOnExternal != null && CreatedOnExternal == DateTime.MinValue)
                CreatedOnExternal = null;

            if (ModifiedOnExternal != null && ModifiedOnExternal == DateTime.MinValue)
                ModifiedOnExternal = null;
        }
    }
}
