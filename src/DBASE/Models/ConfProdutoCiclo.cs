/*
 * Maps a row of the dbo.FATURACAO_ConfProdutoCiclo table through OrmLite: an auto-increment ID,
 * audit and soft-delete columns, IdProduto, IdNivel, a maximum value and an optional fine. Both
 * key methods build the same text key from IdNivel and TipoRefeicaoID, so rows can be grouped or
 * looked up by that pair.
 */
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;

namespace Faturacao.DBASE.Models
{
    [Alias("FATURACAO_ConfProdutoCiclo"), Schema("dbo")]
    public class ConfProdutoCiclo : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }
        public int IdProduto { get; set; }
        public int IdNivel { get; set; }
        public double ValorMaximo { get; set; }
        /// <summary>
        /// These Default attributes give the columns a database default of 0, which is false for
        /// ComMulta, for rows inserted without these values.
        /// </summary>
        [Default(typeof(long),"0")]
        public long TipoRefeicaoID { get; set; }
        [Default(typeof(bool), "0")]
        public bool ComMulta { get; set; }
        [Default(typeof(double), "0")]
        public double ValorMulta { get; set; }

        public ConfProdutoCiclo() { }
        /// <summary>
        /// Sets only the business fields; the audit and soft-delete fields keep their type
        /// defaults.
        /// </summary>
        public ConfProdutoCiclo(int ID, int IdProduto, int IdNivel, double ValorMaximo, long TipoRefeicaoID, bool comMulta, double valorMulta)
        {
            this.ID = ID;
            this.IdProduto = IdProduto;
            this.IdNivel = IdNivel;
            this.ValorMaximo = ValorMaximo;
            this.TipoRefeicaoID = TipoRefeicaoID;
            this.ComMulta = comMulta;
            this.ValorMulta = valorMulta;
        }
        public string SetKeyCicloTipoRefeicao()
        {
            return GetKeyCicloTipoRefeicao(this.IdNivel, this.TipoRefeicaoID);
        }
        /// <summary>
        /// Joins both values with a comma, so IdNivel 3 and TipoRefeicaoID 12 give "3,12".
        /// </summary>
        public static string GetKeyCicloTipoRefeicao(int IdNivel, long TipoRefeicaoID)
        {
            return IdNivel + "," + TipoRefeicaoID;
        }
    }
}
