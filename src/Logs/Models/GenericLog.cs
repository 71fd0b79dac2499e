using Faturacao.DBASE.Models;
using Faturacao.Logs.Models;
using System;

namespace Faturacao.Logs.Models
{
    public class GenericLog<T> where T : IDesc
    {       
        /// <summary>
        /// Reads the runtime type of Model, so a subclass such as EmissaoRecibo reports its own
        /// name; a null Model throws here.
        /// </summary>
        public string ClassName { get { return this.Model.GetType().Name; } }
        public string IDUtilizador { get; set; }

        public DateTime Data { get; set; }
        public string FromMenu { get; set; }//Origem da alteração
        /// <summary>
        /// Bound through the IDesc constraint, so a subclass that overrides HumanName gives its own
        /// text here.
        /// </summary>
        public string ActionDetailsDescription { get { return Model.HumanName; } }//Descrição da alteração
        public T Model { get; set; }

    }
}
