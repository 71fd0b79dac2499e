/*
 * Log entry for a sent e-mail. It describes recipient, NIF, client name, state, error and date on
 * separate lines, and ends with a summary of the documents sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class EnvioDeEmail : IDesc
    {
        public string EmailPara { get; set; }
        public string NIF { get; set; }
        public string NomeCliente { get; set; }
        public string Estado { get; set; }
        public string Erro { get; set; }
        public DateTime Data { get; set; }
        public List<DocsEmail> Documentos { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }
        public string HumanName { get { return "Envio de email"; } }

        public string GetDescricaoParaLog()
        {
            var lstDocs ="";
            if (Documentos != null && Documentos.Count > 0)
            {
                    // Each document becomes "IDDoc: x, NumDoc: y", and entries are joined with the
                    // same ", ", so two documents read "IDDoc: 1, NumDoc: 10, IDDoc: 2, NumDoc:
                    // 11". A null or empty list leaves the line blank.
                    lstDocs = String.Join(", ", Documentos.Select(x => "IDDoc: " + x.IDDoc + ", NumDoc: " + x.NumDoc).ToList());
            }

            // Data uses DateTime's default ToString, so its format follows the current culture.
            return  "Email Para:" + EmailPara + Environment.NewLine +
                    "NIF: " + NIF + Environment.NewLine +
                    "Nome Cliente: " + NomeCliente + Environment.NewLine +
                    "Estado: " + Estado + Environment.NewLine +
                    "Erro: " + Erro + Environment.NewLine +
                    "Data: " + Data + Environment.NewLine +
                    "Documentos: " + lstDocs;
        }

        /// <summary>
        /// Only IDDoc and NumDoc of each sent document are recorded.
        /// </summary>
        public class DocsEmail
        {
            public string IDDoc { get; set; }
            public string NumDoc { get; set; }
        }
    }
}
