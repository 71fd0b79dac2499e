using System;

namespace Faturacao.ExternalServices.Domain {
	/// <summary>
	/// Resultado do pedido de criação de um documento
	/// </summary>
	public class DocRequestInfo {
		///- <summary>
		///- Tipo de documento criado
		///- </summary>
		public string TipoDoc { get; set; }
		///- <summary>
		///- Serie do documento criado
		///- </summary>
		public string Serie { get; set; }
		///- <summary>
		///- Numero do documento criado
		///- </summary>
		public int Numero { get; set; }
		///- <summary>
		///- Identificador do documento criado
		///- </summary>
		public string IDdoc { get; set; }
		///- <summary>
		///- Guid da associado ao documento criado
		///- </summary>
		public string LinhaAgGuid { get; set; }
		///- <summary>
		///- Mensagem adicional com informacoes do processo
		///- </summary>
		public string Mensagem { get; set; }
		///- <summary>
		///- Indica se o documento foi criado com sucesso ou nao.
		///- </summary>
		public bool Sucesso { get; set; }
		///- <summary>
		///- Valor final do documento criado
		///- </summary>
		public double Valor { get; set; }

		/// <summary>
		/// Strings start empty and Sucesso starts true, so a default result reports success until a
		/// caller sets it false.
		/// </summary>
		public DocRequestInfo() {
			TipoDoc = "";
			Serie = "";
			IDdoc = "";
			LinhaAgGuid = "";
			Mensagem = "";
			Sucesso = true;
		}

		/// <summary>
		/// All values are taken as given, with no replacement of null strings, unlike the
		/// parameterless constructor.
		/// </summary>
		public DocRequestInfo(string LinhaAgGuid, string IDdoc, string TipoDoc, string Serie, int Numero, double Valor, string Mensagem, bool Sucesso) {
			this.IDdoc = IDdoc;
			this.TipoDoc = TipoDoc;
			this.Serie = Serie;
			this.Numero = Numero;
			this.LinhaAgGuid = LinhaAgGuid;
			this.Mensagem = Mensagem;
			this.Sucesso = Sucesso;
			this.Valor = Valor;
		}
	}
}
