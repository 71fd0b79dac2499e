using System;
using System.Collections.Generic;
using Faturacao.Helpers;
using Faturacao.ExternalServices.Domain.SIGE;

namespace Faturacao.ExternalServices.Domain {
	/// <summary>
	/// Dados a enviar para o selvaria se quiser criar um documento
	/// </summary>
	public class Documento {
		///- <summary>
		///- Tipo de documento
		///- </summary>
		public string TipoDocumento { get; set; }
		public string Exercicio { get; set; }
		///- <summary>
		///- Serie do documento
		///- </summary>
		public string Serie { get; set; }
		///- <summary>
		///- Número do documento
		///- </summary>
		public int Numero { get; set; }
		///- <summary>
		///- Código da entidade associada ao documento
		///- </summary>
		public string TipoEntidade { get; set; }
		public DadosCliente Cliente { get; set; }
		public List<LinhasDocumento> LinhasDoc { get; set; }
		///- <summary>
		///- Código do País de faturação
		///- </summary>
		public string PaisFaturacao { get; set; }
		///- <summary>
		///- Número de Documento original - Preenchido apenas em caso de documentos de devolução (ex. Nota de crédito)
		///- </summary>
		public string NumDocOriginal { get; set; }
		///- <summary>
		///- Texto livre - Sem utilização específica
		///- </summary>
		public string CondicoesPag { get; set; }
		public DateTime DataDoc { get; set; }
		///- <summary>
		///- Identificador do Documento
		///- </summary>
		public string IDdoc { get; set; }
		///- <summary>
		///- Nome da Série do Documento
		///- </summary>
		public string DescricaoDoc { get; set; }
		///- <summary>
		///- Campo físico de data de gravação
		///- </summary>
		public DateTime DataGravacao { get; set; }
		///- <summary>
		///- Assinatura do Documento
		///- </summary>
		public string Assinatura { get; set; }
		///- <summary>
		///- Soma das linhas do Documento
		///- </summary>
		public double TotalDocumento { get; set; }
		///- <summary>
		///- Soma do IVA de todas as linhas do documento
		///- </summary>
		public double TotalIva { get; set; }
		public double ValorPendente { get; set; }
		public DateTime DataVencimento { get; set; }
		public int RefIdAgenda { get; set; }
		///- <summary>
		///- Campo Contribuinte do Responsável pelo preenchimento da Ficha Oficial
		///- </summary>
		public string NifResponsavel { get; set; }
		public string Obs { get; set; }
		public string DocGuid { get; set; }
		public string AnoEconomico { get; set; }
		public DocumentoLiquidacao DocLiquidacao { get; set; }
		public string ModoPag { get; set; }
		public int IdCobrancaBancaria { get; set; }
		///- <summary>
		///- Id do Responsável
		///- </summary>
		public int RefIdResponsavel { get; set; }
		public string CDU_ENTFINANCEIRA { get; set; }
		public bool EmitirNC { get; set; }
		public double PercDescNC { get; set; }
		public string CAE { get; set; }
		///- <summary>
		///- Anulado os valores não entram em contas.
		///- </summary>
		public bool Anulado { get; set; }
		///- <summary>
		///- Ano do Aluno
		///- </summary>
		public string CDU_ANO { get; set; }
		public string CDU_TURMA { get; set; }
		///- <summary>
		///- Contrapartida Bancária se é em numerário ou outra coisa qualquer
		///- </summary>
		public string ContaBanc { get; set; }

		public string TipoDocExterno { get; set; }

		public DateTime DataAtualizacao { get; set; }

		public string NumeroOrdem { get; set; }

		public double ValorExcesso { get; set; }
		/// <summary>
		/// Valor a retirar à linha, imposto urbano ou imposto do selo
		/// </summary>
		public string LinhaObs { get; set; }

		public string MotivoEs { get; set; }
		public string DescMotivoEs { get; set; }

		public decimal? ValorPagar { get; set; }

		public bool NotaPagamento { get; set; }
		public string IdNotaPagto { get; set; }
		public string DescricaoNotaPagto { get; set; }
		/// <summary>
		/// Tipo de doc id dos docs referenciados, pois se for Guia de Transporte seria VD
		/// </summary>
		public string RefTipoDocOrig { get; set; }
		/// <summary>
		/// Série do Doc id do documento referenciado
		/// </summary>
		public string RefSerieDocOrig { get; set; }
		/// <summary>
		/// Doc id do documento referenciado
		/// </summary>
		public string RefDocOrig { get; set; }

		public bool HoraDefinida { get; set; }

		/// <summary>
		/// Creates the nested objects up front so that Clone and ToSIGE can use them directly.
		/// </summary>
		public Documento() {
			Cliente = new DadosCliente();
			LinhasDoc = new List<LinhasDocumento>();
			DocLiquidacao = new DocumentoLiquidacao();
		}
		/// <summary>
		/// Cria um documento a partir de um objecto DocumentosHistorico
		/// </summary>
		/// <param name="d">Documento do histórico</param>
		public Documento(DocumentosHistorico d) {
			TipoDocumento = d.TipoDoc;
			Serie = d.Serie;
			Cliente = new DadosCliente {
				Nome = d.NomeEnt,
				Nif = d.NIF
			};
			CondicoesPag = d.CondPag;
			Numero = d.NumDoc;
			IDdoc = d.Iddoc;
			DescricaoDoc = d.GetNomeDoc();
			DataDoc = d.DataDoc;
			TotalDocumento = d.ValorTotal;
			TotalIva = d.TotalIva;
			ValorPendente = d.ValorPendente;
			DocLiquidacao = new DocumentoLiquidacao();
			ModoPag = d.ModoPag;
			// At this point LinhasDoc is always null, because this constructor does not set it
			// earlier, so the list is always created here.
			if (LinhasDoc == null) {
				LinhasDoc = new List<LinhasDocumento>();
			}
			// Por enquanto ainda n é necessário
			CAE = "";
			Anulado = d.Anulado;
			DataVencimento = d.DataVenc;
		}

		/// <summary>
		/// Every string field is set to empty so that later steps never see null. The given client
		/// and list are stored by reference, not copied.
		/// </summary>
		public Documento(DadosCliente Cliente, List<LinhasDocumento> LinhasDoc) {
			TipoDocumento = "";
			Exercicio = "";
			Serie = "";
			TipoEntidade = "";
			this.Cliente = Cliente;
			this.LinhasDoc = LinhasDoc;
			PaisFaturacao = "";
			CondicoesPag = "";
			NumDocOriginal = "";
			IDdoc = "";
			DescricaoDoc = "";
			Assinatura = "";
			Obs = "";
			NifResponsavel = "";
			DocGuid = "";
			AnoEconomico = "";
			DocLiquidacao = new DocumentoLiquidacao();
			ModoPag = "";
			// A null list argument is replaced so that callers can always enumerate LinhasDoc.
			if (this.LinhasDoc == null) {
				this.LinhasDoc = new List<LinhasDocumento>();
			}
			// Por enquanto ainda n é necessário
			CAE = "";
		}

		/// <summary>
		/// Records what the accounting system returned once the document is saved. Totals are set
		/// separately through SetTotaisGravacao.
		/// </summary>
		public void SetDadosGravacao(string IDDoc, int Numero, string DescricaoDoc, DateTime DataDoc, DateTime DataGravacao, string Assinatura) {
			IDdoc = IDDoc;
			this.DescricaoDoc = DescricaoDoc;
			this.DataGravacao = DataGravacao;
			this.Assinatura = Assinatura;
			this.Numero = Numero;
			this.DataDoc = DataDoc;
		}

		public void SetTotaisGravacao(double TotalDocumento, double TotalIva) {
			this.TotalDocumento = TotalDocumento;
			this.TotalIva = TotalIva;
		}

		/// <summary>
		/// Copies a document. When Doc is null, every property keeps its default, and Cliente and
		/// LinhasDoc stay null. Fields such as totals, RefIdAgenda and the CDU_ values are not
		/// copied, unlike in Clone.
		/// </summary>
		public Documento(Documento Doc) {
			if (Doc == null) {
				return;
			}
			this.TipoDocumento = Doc.TipoDocumento;
			this.Exercicio = Doc.Exercicio;
			this.Serie = Doc.Serie;
			this.Numero = Doc.Numero;
			this.TipoEntidade = Doc.TipoEntidade;
			this.DataDoc = Doc.DataDoc;
			this.IDdoc = Doc.IDdoc;
			this.DescricaoDoc = Doc.DescricaoDoc;
			this.DataGravacao = Doc.DataGravacao;
			this.Assinatura = Doc.Assinatura;
			this.PaisFaturacao = Doc.PaisFaturacao;
			this.NumDocOriginal = Doc.NumDocOriginal;
			this.CondicoesPag = Doc.CondicoesPag;
			this.DataVencimento = Doc.DataVencimento;
			this.Obs = Doc.Obs;
			this.NifResponsavel = Doc.NifResponsavel;
			this.Anulado = Doc.Anulado;
			this.CAE = Doc.CAE;
			// Doc.Cliente must not be null here.
			this.Cliente = Doc.Cliente.Clone();
			this.LinhasDoc = new List<LinhasDocumento>();
			// When the source has no lines, the copy ends with an empty list, not null.
			if (Doc.LinhasDoc == null) {
				return;
			}
			foreach (LinhasDocumento l in Doc.LinhasDoc) {
				this.LinhasDoc.Add(l.Clone());
			}
		}

		/// <summary>
		/// Este método atribui um guid à linha do documento de forma a saber a que
		/// documento se refere quando gedo o doc consegue devolver as info do documento
		/// </summary>
		public void AtribuiDadosDocumentoParaVerificacao() {
			// Each call creates a new GUID and stamps it on every line's RefLinhaAgenda. A line
			// whose RefLinhaAgenda is null makes this throw.
			DocGuid = Guid.NewGuid().ToString();
			foreach (LinhasDocumento l in LinhasDoc) {
				l.RefLinhaAgenda.LinhaGuid = DocGuid;
			}
		}

		/// <summary>
		/// Copies fields across selectively. DocGuid, TotalIva, ValorPendente, ModoPag and
		/// DocLiquidacao are left at their constructor values. Cliente and LinhasDoc must be
		/// non-null.
		/// </summary>
		public Documento Clone() {
			Documento ret = new Documento();
			ret.TipoDocumento = TipoDocumento;
			ret.Exercicio = Exercicio;
			ret.Serie = Serie;
			ret.Numero = Numero;
			ret.TipoEntidade = TipoEntidade;
			ret.DataDoc = DataDoc;
			ret.IDdoc = IDdoc;
			ret.DescricaoDoc = DescricaoDoc;
			ret.DataGravacao = DataGravacao;
			ret.Assinatura = Assinatura;
			ret.PaisFaturacao = PaisFaturacao;
			ret.NumDocOriginal = NumDocOriginal;
			ret.CondicoesPag = CondicoesPag;
			ret.DataVencimento = DataVencimento;
			ret.Obs = Obs;
			ret.NifResponsavel = NifResponsavel;
			ret.Anulado = Anulado;
			ret.Cliente = Cliente.Clone();
			ret.LinhasDoc = new List<LinhasDocumento>();
			ret.RefIdAgenda = RefIdAgenda;
			ret.CDU_ENTFINANCEIRA = CDU_ENTFINANCEIRA;
			ret.CDU_ANO = CDU_ANO;
			ret.CDU_TURMA = CDU_TURMA;
			ret.EmitirNC = EmitirNC;
			ret.PercDescNC = PercDescNC;
			ret.TotalDocumento = TotalDocumento;
			ret.CAE = CAE;
			foreach (LinhasDocumento l in LinhasDoc) {
				ret.LinhasDoc.Add(l.Clone());
			}
			return ret;
		}

		/// <summary>
		/// Builds the payload for SIGE from this document's lines. clienteID and serieID come from
		/// the caller and are not read from this object.
		/// </summary>
		public Documento.SIGE ToSIGE(long clienteID, long serieID) {
			var linhas = new List<Documento.SIGE.Linhas>();
			double taxaIva;
			double price;
			foreach (LinhasDocumento l in LinhasDoc) {
				taxaIva = l.TaxaIva;
				// When TaxaIva is zero, the line's Iva value is used as the rate instead, but only
				// if it is positive.
				if (taxaIva == 0 && l.Iva > 0) {
					taxaIva = l.Iva;
				}
				// Rates stored as a fraction are turned into a percentage, so 0.23 becomes 23.
				// Values of 1 or more are taken as already being percentages. A rate of exactly 1
				// is left as 1, not 100.
				if (taxaIva > 0 && taxaIva < 1) {
					taxaIva = Math.Round(taxaIva * 100, 0, MidpointRounding.AwayFromZero);
				}
				// Variable-quantity lines are sent with their unit price and quantity as they are.
				// Every line is flagged as VAT-included, so Price must be a gross value.
				if (l.QuantVariavel) {
					linhas.Add(new Documento.SIGE.Linhas(l.Referencia, l.Descricao, l.PrecoUnitario, l.Quantidade, taxaIva, l.Desconto, true));
				} else {
					price = l.Valor;
					// A credit note never carries a line discount. This assignment changes the
					// caller's line object, not just the outgoing copy.
					if (this.TipoDocumento == "NC")
						l.Desconto = 0;
					// A discounted line sends PrSD instead of Valor, while the discount rate is
					// still passed next to it.
					if (l.Desconto > 0) {
						price = l.PrSD;
					}
					linhas.Add(new Documento.SIGE.Linhas(l.Referencia, l.Descricao, price, l.Quantidade, taxaIva, l.Desconto, true));
				}
			}
			// IDdoc is converted with Utils.TryLong. The warehouse reference is always null here.
			return new Documento.SIGE(null, clienteID, serieID, Utils.TryLong(IDdoc), Numero, DataDoc, DataVencimento, TotalDocumento, Obs, linhas, DocGuid);
		}

		/// <summary>
		/// Builds a receipt. It reuses the ToSIGE header, drops the product lines, and adds one
		/// LinhaCC per settled document in lstDocs. lstDocs must not be null.
		/// </summary>
		public Documento.SIGE ToSIGERecibo(long clienteID, long serieID, long idModoPag, List<Documento> lstDocs) {
			Documento.SIGE doc = this.ToSIGE(clienteID, serieID);
			doc.ProdutoList.Clear();
			doc.LinhasCC = new List<Domain.SIGE.LinhaCC>();
			double total = 0;
			foreach (Documento docLiquidado in lstDocs) {
				// A settled document without a description gets one built as "type serie/number",
				// for example "FT A/12". This is written back to the item in lstDocs.
				if (String.IsNullOrEmpty(docLiquidado.DescricaoDoc))
					docLiquidado.DescricaoDoc = String.Format("{0} {1}/{2}", docLiquidado.TipoDocumento, docLiquidado.Serie, docLiquidado.Numero);
				doc.LinhasCC.Add(new Domain.SIGE.LinhaCC(Utils.TryLong(docLiquidado.IDdoc), (decimal)docLiquidado.TotalDocumento, docLiquidado.DescricaoDoc));
				total += docLiquidado.TotalDocumento;
			}
			// The sum is rounded to cents, away from zero, so 10.005 becomes 10.01. A treasury
			// line is added only when this total is positive. If it is zero or negative,
			// LinhasTesouraria stays unset.
			total = Math.Round(total, 2, MidpointRounding.AwayFromZero);
			if (total > 0) {
				doc.LinhasTesouraria = new List<Domain.SIGE.LinhaTesouraria>();
				doc.LinhasTesouraria.Add(new Domain.SIGE.LinhaTesouraria(idModoPag, 0, 0, (decimal)total, ""));
			}
			return doc;
		}

		/// <summary>
		/// Estrutura para preenchimento do documento para envio para o SIGE
		/// </summary>
		public class SIGE {
			/// <summary>
			/// Identificador do Armazem
			/// </summary>
			public Nullable<long> refArmazem { get; set; }
			/// <summary>
			/// Indentificador de cliente
			/// </summary>
			public Nullable<long> ClienteId { get; set; }
			/// <summary>
			/// Indentificador da serie
			/// </summary>
			public long refSerie { get; set; }
			/// <summary>
			/// Lista de produtos
			/// </summary>
			public List<Linhas> ProdutoList { get; set; }
			/// <summary>
			/// Indentificador do documento
			/// </summary>
			public long DocumentoID { get; set; }
			/// <summary>
			/// numero de controlo
			/// </summary>
			public int Numero { get; set; }
			/// <summary>
			/// data de vencimento
			/// </summary>
			public Nullable<DateTime> DataVencimento { get; set; }
			/// <summary>
			/// data do documento
			/// </summary>
			public DateTime DataDoc { get; set; }
			/// <summary>
			/// data de gravacao dos Factos
			/// </summary>
			public DateTime DataCriacao { get; set; }
			/// <summary>
			/// Total do documento
			/// </summary>
			public Double Total { get; set; }
			public string Obs { get; set; }
			public List<LinhaCC> LinhasCC { get; set; }
			public List<LinhaTesouraria> LinhasTesouraria { get; set; }
			public string GuidRecuperacao { get; set; }
			public Nullable<long> refDocumento { get; set; }
			public LinhaValorDesc LinhaValor { get; set; }

			/// <summary>
			/// Stores the list reference itself, so later changes such as ProdutoList.Clear in
			/// ToSIGERecibo act on this same list. LinhasCC and LinhasTesouraria stay null unless
			/// they are set afterwards.
			/// </summary>
			public SIGE(Nullable<long> refArmazem, Nullable<long> clienteID, long refSerie, long docId, int numero, DateTime datadoc, Nullable<DateTime> dataVenc, double total, string obs, List<Documento.SIGE.Linhas> linhas, string guidRecuperacao) {
				this.refArmazem = refArmazem;
				this.ClienteId = clienteID;
				this.refSerie = refSerie;
				this.ProdutoList = linhas;
				this.DocumentoID = docId;
				this.Numero = numero;
				this.DataDoc = datadoc;
				this.DataVencimento = dataVenc;
				this.Total = total;
				this.Obs = obs;
				this.GuidRecuperacao = guidRecuperacao;
			}

			public SIGE() {

			}
			public class Linhas {
				public string Codigo { get; set; }
				public string Descricao { get; set; }
				public double Price { get; set; }
				public double Quantity { get; set; }
				public double TaxaIva { get; set; }
				public double TaxaDesconto { get; set; }
				public bool IvaIncluido { get; set; }

				public Linhas(string codigo, string descricao, double price, double quantity, double taxaIva, double taxaDesconto, bool ivaIncluido) {
					Codigo = codigo;
					Descricao = descricao;
					Price = price;
					Quantity = quantity;
					TaxaIva = taxaIva;
					TaxaDesconto = taxaDesconto;
					IvaIncluido = ivaIncluido;
				}

				public Linhas() {
				}

			}

			public class LinhaValorDesc {
				public string Descricao { get; set; }
				public double Valor { get; set; }

				public LinhaValorDesc(string descricao, double valor) {
					this.Descricao = descricao;
					this.Valor = valor;
				}

				public LinhaValorDesc() {
				}
			}

		}
	}
}
