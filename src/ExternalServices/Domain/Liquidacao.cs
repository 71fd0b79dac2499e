/*
 * Holds one settlement record: client, receipt and entity ids, document type, series and number,
 * amount, payment mode, notes and several dates. GetNomeDoc turns the type, series and number into
 * a display name.
 */
using System;
using System.Linq;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.Helpers;

namespace Faturacao.ExternalServices.Domain
{
    public class Liquidacao
    {
        public string NomeCli { get; set; }
        public string IdRecibo { get; set; }
        public string Entidade { get; set; }
        public DateTime DataDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public double Valor { get; set; }
        public DateTime DataAtualizacao { get; set; }
        public string ModoPag { get; set; }
        public string Obs { get; set; }
        public DateTime DataIntro { get; set; }
        public String NIF { get; set; }

        /// <summary>
        /// Sets the text fields to empty strings so they start out non-null. NIF is not set here
        /// and stays null.
        /// </summary>
        public Liquidacao() {
            NomeCli = "";
            IdRecibo = "";
            Entidade = "";
            this.TipoDoc = "";
            Serie = "";
            ModoPag = "";
            Obs = "";
        }

        public Liquidacao(string NomeCli, string NIF, string IdRecibo, string Entidade, DateTime DataDoc, String TipoDoc, string Serie, int NumDoc, double Valor, DateTime DataAtualizacao, String ModoPag, string Obs, DateTime DataIntro)
        {
            this.NomeCli = NomeCli;
            this.NIF = NIF;
            this.IdRecibo = IdRecibo;
            this.Entidade = Entidade;
            this.DataDoc = DataDoc;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.Valor = Valor;
            this.DataAtualizacao = DataAtualizacao;
            this.ModoPag = ModoPag;
            this.Obs = Obs;
            this.DataIntro = DataIntro;
        }

        /// <summary>
        /// Joins the type, a space, the series, a slash and the number. For example, TipoDoc "FT",
        /// Serie "A" and NumDoc 12 give "FT A/12". string.Concat treats a null part as empty.
        /// </summary>
        public String GetNomeDoc()
        {
            return string.Concat(this.TipoDoc," " , Serie  ,"/", NumDoc); 
        }
    }
}
