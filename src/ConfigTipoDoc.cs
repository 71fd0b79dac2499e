/*
 * Holds the configuration of one document type: code, type, description, default series, module,
 * type identifier, active flag and nature.
 */
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;

namespace Faturacao
{
    public class ConfigTipoDoc
    {
        public string CodTipoDoc { get; set; }
        public string Tipo { get; set; }
        public string Descr { get; set; }
        public string SeriePorDefeito { get; set; }
        public ModuloFaturacao Modulo { get; set; }
        public TipoDoc TipoIdent { get; set; }
        public bool Ativo { get; set; }
        public string Natureza { get; set; }



        /// <summary>
        /// The default state has empty strings, both enums at their undefined members and Ativo set
        /// to false.
        /// </summary>
        public ConfigTipoDoc()
        {
            CodTipoDoc = "";
            Tipo = "";
            Descr = "";
            SeriePorDefeito = "";
            Modulo = ModuloFaturacao.Indefenido;
            TipoIdent = TipoDoc.Indefinido;
            Ativo = false;
            Natureza = "";
        }

        /// <summary>
        /// Ativo is not a parameter here, so it keeps the bool default of false until it is set
        /// afterwards.
        /// </summary>
        public ConfigTipoDoc(string codigo, string tipoDoc, string descricao, string seriePorDefeito, ModuloFaturacao modulo, TipoDoc tipoIdent, string natureza)
        {
            CodTipoDoc = codigo;
            Tipo = tipoDoc;
            Descr = descricao;
            SeriePorDefeito = seriePorDefeito;
            TipoIdent = tipoIdent;
            Modulo = modulo;
            Natureza = natureza;
        }
    }
}
