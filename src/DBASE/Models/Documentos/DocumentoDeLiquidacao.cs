/*
 * Holds one settlement document header as an OrmLite row in the dbo table named by the Alias
 * attribute. The long constructor copies external document data into it. CheckDates must run
 * before a save so that any of the three nullable dates still at DateTime.MinValue is stored as
 * null, and the service's SaveDocumento does this on every save.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;


namespace Faturacao.DBASE.Models.Documentos
{
    [Schema("dbo")]
    [Alias("FATURACAO_DocumentoDeLiquidacao")]
    public class DocumentoDeLiquidacao : BaseModel
    {
        /// <summary>
        /// Generated by the database on insert; new headers are built with ID 0.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime? ModifiedOn { get; set; }

        public string DeletedBy { get; set; }

        public DateTime? DeletedOn { get; set; }

        public bool Deleted { get; set; }

        public string ExternalIDRecibo { get; set; }
        public string NomeCliente { get; set; }
        public string CodEntidade { get; set; }
        public string NIF { get; set; }
        public DateTime? DataDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public double Valor { get; set; }
        public string ModoPag { get; set; }
        public string Obs { get; set; }
        public DateTime? CreatedOnExternal { get; set; }
        public DateTime? ModifiedOnExternal { get; set; }

        // (para delegação) 
        public string TipoDocExternal { get; set; }

        public int IdAgenda { get; set; }

        /// <summary>
        /// Both constructors also set this to an empty string, so an object built in code starts
        /// with empty text rather than null, matching the column default.
        /// </summary>
        [Default(typeof(string), "")]
        public string IdEstornoGerado { get; set; }

        /// <summary>
        /// The parameter constructor leaves this false; callers that import a reversal set it
        /// afterwards, as GravaReciboLinhas does.
        /// </summary>
        [Default(typeof(bool), "0")]
        public bool Estorno { get; set; }

        public DocumentoDeLiquidacao()
        {
            IdEstornoGerado = "";
        }

        public DocumentoDeLiquidacao(int ID, string ExternalIDRecibo, string NomeCliente, string CodEntidade, string NIF, DateTime? DataDoc, 
									string TipoDoc, string TipoDocExternal, string Serie, int NumDoc, double Valor, string ModoPag, string Obs, 
									DateTime? CreatedOnExternal, DateTime? ModifiedOnExternal, int IdAgenda)
        {
            this.ID = ID;
            this.ExternalIDRecibo = ExternalIDRecibo;
            this.NomeCliente = NomeCliente;
            this.CodEntidade = CodEntidade;
            this.NIF = NIF;
            this.DataDoc = DataDoc;
            this.TipoDoc = TipoDoc;
            this.TipoDocExternal = TipoDocExternal;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.Valor = Valor;
            this.ModoPag = ModoPag;
            this.Obs = Obs;
            this.CreatedOnExternal = CreatedOnExternal;
            this.ModifiedOnExternal = ModifiedOnExternal;
            this.IdAgenda = IdAgenda;
            IdEstornoGerado = "";
        }

        /// <summary>
        /// Uses the external type, not TipoDoc: TipoDocExternal "FR", Serie "A" and NumDoc 12 give
        /// "FR A/12", and a null string part becomes empty text.
        /// </summary>
        public string GetDescricaoDoc()
        { 
            return TipoDocExternal + " " + Serie+"/"+NumDoc;
        }

		/// <summary>
		/// Verifica se as datas são -> 01/01/0001 para passar a null para não dar erro ao gravar na bd
		/// </summary>
		public void CheckDates()
		{
			// Only the nullable external dates are checked; CreatedOn and ModifiedOn are left as
			// they are.
			if (DataDoc != null && DataDoc == DateTime.MinValue)
				DataDoc = null;
			if (CreatedOnExternal != null && CreatedOnExternal == DateTime.MinValue)
				CreatedOnExternal = null;
			if (ModifiedOnExternal != null && ModifiedOnExternal == DateTime.MinValue)
				ModifiedOnExternal = null;
		}
    }
}
