/*
 * Holds one pending current-account document, mapped by OrmLite to table
 * FATURACAO_DocumentoPendenteCC in schema dbo. Callers fill it either through the full constructor
 * or property by property. GetDescricaoDoc builds a short label, and CheckDates turns
 * DateTime.MinValue placeholders in the nullable dates into null.
 */
using System;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using ServiceStack.Common;
using ServiceStack.DataAnnotations;

namespace Faturacao.DBASE.Models.Documentos
{
    [Alias("FATURACAO_DocumentoPendenteCC")]
    [Schema("dbo")]
    public class DocumentoPendenteCC : BaseModel
    {
        /// <summary>
        /// Generated by the database on insert, so a new object keeps 0 here until it is saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Audit fields; the full constructor does not set them, so they stay null,
        /// DateTime.MinValue or false unless the caller assigns them.
        /// </summary>
        public String CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public String ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public String DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }

        public string ExternalIDdoc { get; set; }
        public string CodEntidade { get; set; }
        public string NomeEntidade { get; set; }
        public string NIFEntidade { get; set; }

        public string TipoDoc {get; set;}
        public string TipoDocExternal { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public DateTime? DataDocumento { get; set; }
        public DateTime? DataVencimento { get; set; }
        public Double ValorTotal { get; set; }
        public Boolean Anulado { get; set; }
        public string CAE { get; set; }
        public string LinhaGuid { get; set; }
        public string ModoPag { get; set; }
        public string CondPag { get; set; }
        public DateTime? ModifiedOnExternal { get; set; }
        public DateTime? CreatedOnExternal { get; set; }
        public int IdAgenda { get; set; }

        public DocumentoPendenteCC() {}

        /// <summary>
        /// Copies each argument into the property of the same name. CreatedOnExternal comes before
        /// ModifiedOnExternal in the parameter list, so positional callers must keep that order.
        /// </summary>
        public DocumentoPendenteCC(int ID, string ExternalIDdoc, string CodEntidade, string NomeEntidade, string NIFEntidade, 
            string TipoDoc, string TipoDocExternal, string Serie, int Numero, DateTime? DataDocumento, DateTime?DataVencimento, 
            Double ValorTotal, Boolean Anulado, string CAE, string LinhaGuid, string ModoPag, string CondPag, 
            DateTime? CreatedOnExternal, DateTime? ModifiedOnExternal,int IdAgenda)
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
        }

        /// <summary>
        /// Joins the external type, series and number: TipoDocExternal "FT", Serie "A" and Numero
        /// 12 give "FT A/12". A null string part shows as empty text.
        /// </summary>
        public string GetDescricaoDoc()
        {
            return this.TipoDocExternal + " " + this.Serie + "/" + this.Numero;
        }

        /// <summary>
        /// Corrige as datas dos documentos, pois nos SP neste campos estão sempre NULL... Os defaults estão a DateTime.Min e temos
        /// de converter para NULL pois o OrmLite "exigue" que esses campos sejam nulos no construtor por defeito da classe e no 
        /// web service tb...
        /// </summary>
        public void CheckDates()
        {
            // Only these four dates are checked; ModifiedOn and DeletedOn keep whatever they hold,
            // and a date that is already null or holds any other value is left as it is.
            if(this.DataDocumento.HasValue && this.DataDocumento.Value == DateTime.MinValue)
                this.DataDocumento = null;

            if (this.DataVencimento.HasValue && this.DataVencimento.Value == DateTime.MinValue)
                this.DataVencimento = null;

            if (this.CreatedOnExternal.HasValue && this.CreatedOnExternal.Value == DateTime.MinValue)
                this.CreatedOnExternal = null;

            if (this.ModifiedOnExternal.HasValue && this.ModifiedOnExternal.Value == DateTime.MinValue)
                this.ModifiedOnExternal = null;

        }
    }
}
