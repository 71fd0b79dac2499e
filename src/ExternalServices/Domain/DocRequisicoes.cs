/*
 * Carries one line of a requisition document, with its header and line data, and encodes the line
 * into a log name of the form REQ_NomeDoc_IdLinha that the two static methods parse back.
 */
using Faturacao.ExternalServices.Domain;
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class DocRequisicoes
    {
        public const string PREFIX_LOG = "REQ_";
        public string IdDoc { get; set; }
        public string Entidade { get; set; }
        public string Nome { get; set; }
        public string NIF { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public string Artigo { get; set; }
        public string NomeArtigo { get; set; }
        public string NomeDoc { get; set; }
        public double TotalLinha { get; set; }
        public double TotalDoc { get; set; }
        public DateTime DataDoc { get; set; }
        public string IdLinha { get; set; }

        public DocRequisicoes(string idDoc, string entidade, string nome, string nif, string tipoDoc, string serie, int numDoc, string artigo, string nomeArtigo, string nomeDoc, double totalLinha, double totalDoc, DateTime dataDoc, string idLinha)
        {
            this.Entidade = entidade;
            this.Nome = nome;
            this.NIF = nif;
            this.TipoDoc = tipoDoc;
            this.Serie = serie;
            this.NumDoc = numDoc;
            this.Artigo = artigo;
            this.NomeArtigo = nomeArtigo;
            this.NomeDoc = nomeDoc;
            this.TotalLinha = totalLinha;
            this.TotalDoc = totalDoc;
            this.DataDoc = dataDoc;
            this.IdDoc = idDoc;
            this.IdLinha = idLinha;
        }

        public DocRequisicoes()
        {}

        // função para adicionar ao nome do documento o identificador da linha no código PRIMAVERA
        public String GetNomeParaLinhaLOG()
        {
            // With NomeDoc FA1 and IdLinha 7 this gives REQ_FA1_7; a null NomeDoc gives REQ__7,
            // which still parses to an empty name and id 7.
            return PREFIX_LOG + NomeDoc + "_" + this.IdLinha;
        }

        public static String GetIdLinhaFromNomeLOG(String nomeLog)
        {
            if (String.IsNullOrEmpty(nomeLog) || !nomeLog.StartsWith(PREFIX_LOG))
            {
                return "";
            }
            // The name splits into exactly three parts only when neither NomeDoc nor IdLinha
            // contains an underscore; REQ_A_B_7 gives four parts, so it is rejected and an empty
            // string comes back, as for null, empty or unprefixed input.
            string[] nomes = nomeLog.Split('_');
            if (nomes.Length != 3)
            {
                return "";
            }
            return nomes[2];
        }

        public static String GetNomeReqFromNomeLOG(String nomeLog)
        {
            if (String.IsNullOrEmpty(nomeLog) || !nomeLog.StartsWith(PREFIX_LOG))
            {
                return "";
            }
            // Same checks as GetIdLinhaFromNomeLOG, returning the middle part instead, so
            // REQ_FA1_7 yields FA1.
            string[] nomes = nomeLog.Split('_');
            if (nomes.Length != 3)
            {
                return "";
            }
            return nomes[1];
        }
    }
}
