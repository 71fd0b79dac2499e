/*
 * Log entry whose label the caller chooses: the title passed to the constructor becomes HumanName,
 * and the description is a single Descricao line ending in a newline.
 */
using Faturacao.Logs.Models;
using System;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class Generalizado : IDesc
    {
        public string Descricao { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }
        /// <summary>
        /// Titulo is private and has no other writer, so the title is fixed once the object is
        /// built.
        /// </summary>
        [IgnoreDataMember]
        private string Titulo { get; set; }

        public Generalizado(string Titulo)
        {
            this.Titulo = Titulo;
        }

        public string HumanName { get { return Titulo; } }

        public string GetDescricaoParaLog()
        {
            return "Descricao: " + Descricao + Environment.NewLine;
        }
    }
    
}
