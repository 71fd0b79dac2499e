/*
 * Log entry for a billing notice e-mail. Its description reports the process number, student,
 * responsible person, e-mail, details and error, one per line. It leaves out IdAluno, IdsLinhaAg
 * and the creation fields.
 */
using Faturacao.Logs.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class AvisosFaturacaoEmail : IDesc
    {
        public List<int> IdsLinhaAg { get; set; }
        public string Detalhes { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }

        /// <summary>
        /// Starts every string as "" and IdsLinhaAg as an empty list, so the description and any
        /// caller adding line ids never meet null.
        /// </summary>
        public AvisosFaturacaoEmail()
        {
            Responsavel = "";
            NomeAluno = "";
            Detalhes = "";
            CriadoPor = "";
            Erro = "";
            Email = "";
            IdsLinhaAg = new List<int>();
        }

        public string Email { get; set; }

        public int IdAluno { get; set; }
        public string Responsavel { get; set; }
        public string NomeAluno { get; set; }

        public int NumProcesso { get; set; }

        public string Erro { get; set; }

        /// <summary>
        /// CriadoEm and CriadoPor, like IDUser, are excluded from data-contract serialization.
        /// </summary>
        [IgnoreDataMember]
        public DateTime CriadoEm { get; set; }
        [IgnoreDataMember]
        public string CriadoPor { get; set; }

        public string HumanName { get { return "Avisos de faturação"; } }

        public string GetDescricaoParaLog()
        {
            return "Processo: " + NumProcesso + Environment.NewLine +
                   "Aluno: " + NomeAluno + Environment.NewLine +
                    "Responsável: " + Responsavel + Environment.NewLine +
                   "E-mail: " + Email + Environment.NewLine +
                   "Detalhes: " + Detalhes + Environment.NewLine +
                   "Erro: " + Erro;
        }
    }
}
