/*
 * Holds the invoicing service configuration: web service access, document type mapping, email
 * texts and payment settings. The static helpers build an AcessoAoServico for the given
 * connection, load the record with Id 1 and return one of its fields. CheckMail may also store an
 * email into that record. The instance methods translate in both directions between internal
 * document type codes and external type strings through the TipoDocs list. Both constructors set
 * that list to an empty list, so lookups never start on null.
 */
using Faturacao.ExternalServices;
using Faturacao.Helpers;
using System.Collections.Generic;
using InovarMais.Core.Extensions.Data;

namespace Faturacao
{
    using Faturacao.API.V1;
    using Faturacao.ExternalServices.Domain;

    public class AcessoServico
    {
        public int Id { get; set; }
        public string Secret { get; set; }
        public string WsUrl { get; set; }
        public string Nif { get; set; }
        public List<ConfigTipoDoc> TipoDocs { get; set; }
        public bool UsaProdutosExternos { get; set; }
        public bool UsaFaturacaoPublica { get; set; }
        public string EmailSMTP { get; set; }
        public string EmailPass { get; set; }
        public int EmailPorta { get; set; }
        public bool EmailSSL { get; set; }
        public string EmailLogin { get; set; }
        public string MsgEmailCC { get; set; }
        public string MsgEmaiDocsVenda { get; set; }
        public string EmailEscola { get; set; }        
        public string AssuntoDocsVenda { get; set; }
        public string AssuntoContaCorrente { get; set; }
        public List<TipoDocNatureza> TipoDocsCC { get; set; }
        public bool UtilizaIBANdedicado { get; set; }
        public string IBANdedicado { get; set; }
        public bool OcultarTipoFAC_RGC { get; set; }
        public bool EnviaEmailRespDoc { get; set; }
        public string AssuntoDocsPend { get; set; }
        public string MsgEmaiDocsPend { get; set; }
        public string SIGE3Url { get; set; }
        public bool MostraNumProcDocs { get; set; }
        public string AssuntoDocsRecib { get; set; }
        public string MsgEmaiDocsRecib { get; set; }
        public bool UsarProcessoCodCliente { get; set; }
        public string AssuntoAvisosFat { get; set; }
        public string MsgAvisosFat { get; set; }
        public bool UsaDocsAdiantamentos { get; set; }
        public bool GeraCobrancaDD { get; set; }
        public string MBwayKey { get; set; }
        public bool MBWayAtivo { get; set; }
        public string ATserieUser { get; set; }
        public string ATseriePass { get; set; }

        public string IZIappId { get; set; }
        public string IZIappSecret { get; set; }
        public bool IZIativo { get; set; }
        public string IZIentidade { get; set; }
        public string IZIsubEntidade { get; set; }

        /// <summary>
        /// If no record with Id 1 exists, the given Email is returned and nothing is saved. If the
        /// record's EmailEscola is null, the given Email is stored and saved. After that, later
        /// calls get the stored value back whatever Email they pass. An empty string counts as set
        /// and is not replaced.
        /// </summary>
        public static string CheckMail(string CnnIdent, string Email)
        {
            var Manager = new AcessoAoServico(CnnIdent);
            AcessoServico p = Manager.Get(1);
            if (p == null)
            {
                return Email;
            }
            if (p.EmailEscola == null)
            {
                p.EmailEscola = Email;
                Manager.Save(p);
            }
            return p.EmailEscola;
        }
        /// <summary>
        /// Unlike CheckMail, this method and the two getters below expect the record with Id 1 to
        /// exist and read its field directly.
        /// </summary>
        public static string GetMail(string CnnIdent)
        {
            var Manager = new AcessoAoServico(CnnIdent);
            AcessoServico p = Manager.Get(1);
            return p.EmailEscola;
        }
        public static string GetAssuntoDacumentosDeVenda(string CnnIdent)
        {
            var Manager = new AcessoAoServico(CnnIdent);
            AcessoServico p = Manager.Get(1);
            return p.AssuntoDocsVenda;
        }
        public static string GetAssuntoDacumentosContaCorrente(string CnnIdent)
        {
            var Manager = new AcessoAoServico(CnnIdent);
            AcessoServico p = Manager.Get(1);
            return p.AssuntoContaCorrente;
        }
        public AcessoServico()
        {
            this.Id = 0;
            this.Nif = "";
            this.Secret = "";
            this.WsUrl = "";
            this.TipoDocs = new List<ConfigTipoDoc>();
            this.UsaProdutosExternos = false;
            this.UsaFaturacaoPublica = false;
            TipoDocsCC = new List<TipoDocNatureza>();
            // Only the parameterless constructor turns these two flags on; the other constructor
            // leaves them false.
            EnviaEmailRespDoc = true;
            GeraCobrancaDD = true;
        }
        public AcessoServico(int Id, string Nif, string Secret, string WsUrl, bool _usaProdutosExternos, bool _usaFaturacaoPublica)
        {
            this.Id = Id;
            this.Nif = Nif;
            this.Secret = Secret;
            this.WsUrl = WsUrl;
            this.TipoDocs = new List<ConfigTipoDoc>();
            UsaProdutosExternos = _usaProdutosExternos;
            UsaFaturacaoPublica = _usaFaturacaoPublica;
            TipoDocsCC = new List<TipoDocNatureza>();
        }
        /// <summary>
        /// Returns the external Tipo of the first mapping whose CodTipoDoc matches, or an empty
        /// string when none does. For example, a mapping with CodTipoDoc "FT" and Tipo "F1" turns
        /// "FT" into "F1".
        /// </summary>
        public string GetTipoDocumentoPeloCodigo(string CodigoTipo)
        {
            var p = TipoDocs.Find(x => x.CodTipoDoc == CodigoTipo);
            if(p == null)
            {
                return "";
            }
            return p.Tipo;
        }
        /// <summary>
        /// Does the reverse lookup: it finds the first mapping by its external Tipo and converts
        /// its CodTipoDoc into a TipoDocumento value through Utils.GetEnumValueFromDescription. An
        /// unmapped Tipo throws ArgumentException instead of returning a default.
        /// </summary>
        public TipoDocumento GetTipoDocumentoPeloTipo(string CodigoTipoExterno)
        {
            var p = TipoDocs.Find(x => x.Tipo == CodigoTipoExterno);
            if (p == null)
                throw new System.ArgumentException();
            
            return Utils.GetEnumValueFromDescription<TipoDocumento>(p.CodTipoDoc);
        }
    }
}
