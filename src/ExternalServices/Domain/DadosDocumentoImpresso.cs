/*
 * Carries a printed document result: its identifiers, a message, the file bytes in Fich, and the
 * Success and ErrorException flags. A default instance has empty strings, no file and both flags
 * false, so it reads as unsuccessful until it is filled in.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
	public class DadosDocumentoImpresso
	{
		public string Id { get; set; }
        public string Doc { get; set; }
        public string Msg { get; set; }
        public List<byte> Fich { get; set; }
        public bool Success { get; set; }
        public bool ErrorException { get; set; }

        public DadosDocumentoImpresso()
        {
            this.Id = "";
            this.Doc = "";
            this.Msg = "";
            this.Fich = null;
            this.Success = false;
            this.ErrorException = false;
        }
        public DadosDocumentoImpresso(string Id, string Doc, string Msg, bool Success, List<byte> Fich, bool ErrorException)
		{
			this.Id = Id;
			this.Doc = Doc;
			this.Msg = Msg;
			this.Fich = Fich;
			this.Success = Success;
            this.ErrorException = ErrorException;
        }
	}
}
