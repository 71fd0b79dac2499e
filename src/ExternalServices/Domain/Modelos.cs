/*
 * Plain data carriers for the invoicing module: an invoicing result line, a receipt made of a
 * header and its lines, company details, login credentials and a settlement line. Apart from the
 * constructors, the only logic is in the nested DadosEmpresa.SIGE class, which converts a company
 * record shaped like the SIGE data into a DadosEmpresa. That conversion renames fields, parses the
 * share capital from text and leaves several target fields empty. The types share no state, and
 * none of them needs its members called in any particular order.
 */
using System.Collections.Generic;
using System;


namespace Faturacao.ExternalServices.Domain
{

    #region ResultadosFaturacao
    /// <summary>
    /// Classe para retorno na faturação
    /// </summary>
    public class ResultadosFaturacao
    {
        #region Propriedades
        public string IdDoc { get; set; }
        public string Produto { get; set; }// CodArtigo 
        public string DescricaoProd { get; set; }
        public bool Sucesso { get; set; }
        public string Mensagem { get; set; }
        public string Entidade { get; set; }
        public string Nif { get; set; }
        public string Documento { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public double Valor { get; set; }
        public int NumeroProcesso { get; set; }
        public double TaxaIVA { get; set; }
        public string CodEntidade { get; set; }
        public string TipoDocExtenal { get; set; }
        #endregion

        #region Construtores
        /// <summary>
        /// The Prod parameter fills Produto. Valor, NumeroProcesso and TaxaIVA are not parameters,
        /// so they stay at 0 until a caller assigns them after construction.
        /// </summary>
        public ResultadosFaturacao(string Prod,string DescricaoProd, bool Sucesso,string Mensagem, string Entidade, string Nif, string Documento, string IdDoc,
                                   string TipoDoc, int Numero, string Serie,string CodEntidade,string TipoDocExtenal)
        {
            this.Produto = Prod;
            this.DescricaoProd = DescricaoProd;
            this.Sucesso = Sucesso;
            this.Mensagem = Mensagem;
            this.Entidade = Entidade;
            this.Nif = Nif;
            this.Documento = Documento;
            this.IdDoc = IdDoc;
            this.TipoDoc = TipoDoc;
            this.Numero = Numero;
            this.Serie = Serie;
            this.CodEntidade = CodEntidade;
            this.TipoDocExtenal = TipoDocExtenal;
        }
        #endregion

    }
    #endregion

    #region DocumentoRecibo
    /// <summary>
    /// Holds one receipt header (Recibo) together with its list of lines (LinhaRecibo).
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long")]
    public class DocumentoRecibo
    {
        #region Propriedades
        public Liquidacao Recibo { get; set; }
        public List<LinhasLiquidacao> LinhaRecibo { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an empty header and an empty line list, so callers can add lines straight
        /// away without checking for null.
        /// </summary>
        public DocumentoRecibo()
        {
            this.Recibo = new Liquidacao();
            this.LinhaRecibo = new List<LinhasLiquidacao>();
        }

        /// <summary>
        /// Stores the references it is given without copying them, so the receipt shares the header
        /// and list with the caller. Null arguments are stored as null.
        /// </summary>
        public DocumentoRecibo(Liquidacao Recibo, List<LinhasLiquidacao> LinhaRecibo)
        {
            this.Recibo = Recibo;
            this.LinhaRecibo = LinhaRecibo;
        }
        #endregion

    }
    #endregion

    #region DadosEmpresa
    /// <summary>
    /// Company identification data. The nested SIGE class holds the same details as they arrive
    /// from SIGE.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long")]
    public class DadosEmpresa
    {
        /// <summary>
        /// [SIGE] Dados retornados do SIGE
        /// </summary>
        #region SIGE
        public class SIGE
        {
            public string Nome { get; set; }
            public string Morada { get; set; }
            public string Localidade { get; set; }
            public string CodigoPostal { get; set; }
            public string Telefone { get; set; }
            public string Fax { get; set; }
            public string Email { get; set; }
            public string NIF { get; set; }
            public string CapitalSocial { get; set; }
            public string Logo { get; set; }
            /// <summary>
            /// Assigns each argument to the property with the matching name. The parameterless
            /// constructor below leaves every property null.
            /// </summary>
            public SIGE(string nome, string morada, string localidade, string codigoPostal,
                string telefone, string fax, string email, string nif, string capitalSocial, string logo)
            {
                Nome = nome;
                Morada = morada;
                Localidade = localidade;
                CodigoPostal = codigoPostal;
                Telefone = telefone;
                Fax = fax;
                Email = email;
                NIF = nif;
                CapitalSocial = capitalSocial;
                Logo = logo;
            }
            public SIGE()
            {

            }

            /// <summary>
            /// Converts to DadosEmpresa. CodigoPostal becomes CodPostal and NIF becomes
            /// Contribuinte. Email and Logo are not carried over. Conservatoria, Matricula and
            /// MoedaCapitalSocial are set to "", and Logotipo stays null.
            /// </summary>
            public DadosEmpresa ToDadosEmpresa()
            {
                // The capital is converted with Convert.ToDecimal only when
                // Helpers.Utils.IsNumeric accepts the text. Otherwise it becomes 0; for example,
                // CapitalSocial "n/a" gives a CapitalSocial of 0 in the result.
                var capitalsocial = Helpers.Utils.IsNumeric(CapitalSocial) ? Convert.ToDecimal(CapitalSocial) : 0;
                return new DadosEmpresa(Nome, Morada, Localidade, CodigoPostal, Telefone, Fax, NIF, capitalsocial, "", "", "");
            }
        }
        #endregion

        #region Propriedades
        public string Nome { get; set; }
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string CodPostal { get; set; }
        public string Telefone { get; set; }
        public string Fax { get; set; }
        public string Contribuinte { get; set; }
        public decimal CapitalSocial { get; set; }
        public string Conservatoria { get; set; }
        public string Matricula { get; set; }
        public string MoedaCapitalSocial { get; set; }
        /// <summary>
        /// The logo is a list of bytes. Neither constructor fills it, so it is null unless it is
        /// assigned afterwards.
        /// </summary>
        public List<Byte> Logotipo { get; set; }
        #endregion

        #region Constructores
        public DadosEmpresa() { }
        /// <summary>
        /// Sets every property except Logotipo. Parameters and properties correspond one to one, in
        /// the same order.
        /// </summary>
        public DadosEmpresa(string Nome, string Morada, string Localidade, string CodPostal, string Telefone, string Fax, string Contribuinte,
            decimal CapitalSocial, string Conservatoria, string Matricula, string MoedaCapitalSocial)
        {
            this.Nome = Nome;
            this.Morada = Morada;
            this.Localidade = Localidade;
            this.CodPostal = CodPostal;
            this.Telefone = Telefone;
            this.Fax = Fax;
            this.Contribuinte = Contribuinte;
            this.CapitalSocial = CapitalSocial;
            this.Conservatoria = Conservatoria;
            this.Matricula = Matricula;
            this.MoedaCapitalSocial = MoedaCapitalSocial;
        }
        #endregion
    }
    #endregion

    #region Credenciais
    /// <summary>
    /// A username and password pair. The parameterless constructor leaves both null.
    /// </summary>
    public class Credenciais
    {

        #region Propriedades
        public string Username { get; set; }
        public string Password { get; set; }
        #endregion

        #region Constructores
        public Credenciais() { }
        public Credenciais(string user, string pass)
        {
            this.Username = user;
            this.Password = pass;
        }
        #endregion
    }

    #endregion
}

namespace Faturacao
{
    #region LinhasLiq
    /// <summary>
    /// One line of a settlement. It links a document (Serie, TipoDoc, NumDoc) to the original
    /// document it settles (SerieOrig, TipoDocOrig, NumDocOrig), with float amounts for the
    /// original, received, pending and discount values.
    /// </summary>
    public class LinhasLiq
    {

        #region Propriedades
        public string Entidade { get; set; }
        public string TipoDoc { get; set; }
        public int NumDoc { get; set; }
        public DateTime DataDoc { get; set; }
        public float ValorOrig { get; set; }
        public float ValorRec { get; set; }
        public float ValorPend { get; set; }
        public float ValorDesconto { get; set; }
        public string TipoDocOrig { get; set; }
        public int NumDocOrig { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// id and idCabLiq are kept as strings. The default constructor sets them to "", not null.
        /// </summary>
        public string id { get; set; }
        public string idCabLiq { get; set; }
        public string SerieOrig { get; set; }
        public float valorDoRecibo { get; set; }
        public string IdHistorico { get; set; }


        #endregion

        #region Construtores
        /// <summary>
        /// Fills every string with "" and every number with 0, so no property is null. DataDoc gets
        /// the fixed date 1 January 1900 rather than DateTime.MinValue.
        /// </summary>
        public LinhasLiq()
        {
            Entidade = "";
            TipoDoc = "";
            NumDoc = 0;
            DataDoc = new DateTime(1900, 1, 1);
            ValorOrig = 0;
            ValorRec = 0;
            ValorPend = 0;
            ValorDesconto = 0;
            TipoDocOrig = "";
            NumDocOrig = 0;
            Serie = "";
            id = "";
            idCabLiq = "";
            SerieOrig = "";
            valorDoRecibo = 0;
            IdHistorico = "";
        }

        /// <summary>
        /// Each underscore-prefixed argument is assigned to the property of the same name, with no
        /// checks or conversions.
        /// </summary>
        public LinhasLiq(string _Entidade, string _TipoDoc, int _NumDoc, DateTime _DataDoc,
                         float _ValorOrig, float _ValorRec, float _ValorPend, float _ValorDesconto,
                         string _TipoDocOrig, int _NumDocOrig, string _Serie, string _id, string _idCabLiq,
                         string _SerieOrig, float _valorDoRecibo, string _IdHistorico)
        {
            Entidade = _Entidade;
            TipoDoc = _TipoDoc;
            NumDoc = _NumDoc;
            DataDoc = _DataDoc;
            ValorOrig = _ValorOrig;
            ValorRec = _ValorRec;
            ValorPend = _ValorPend;
            ValorDesconto = _ValorDesconto;
            TipoDocOrig = _TipoDocOrig;
            NumDocOrig = _NumDocOrig;
            Serie = _Serie;
            id = _id;
            idCabLiq = _idCabLiq;
            SerieOrig = _SerieOrig;
            valorDoRecibo = _valorDoRecibo;
            IdHistorico = _IdHistorico;
        }
        #endregion

    }
    #endregion

}
