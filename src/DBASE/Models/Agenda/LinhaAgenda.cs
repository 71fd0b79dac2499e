/*
 * Persists a billing schedule line and holds its pricing and document-link logic.
 * CalculaValorFinal rescales Valor, and PrSD or PrecoUnitario, by a responsible party's
 * percentage. AplicaDocumento and RetirarDocumento link or unlink an issued document, Clone copies
 * the line and ConvertLinhaDocumento turns it into a document line. The calculation methods
 * overwrite the fields they read, so calling them twice applies the percentage twice.
 */
using System;

using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.DBASE.Models.Agenda
{
    /// <summary>
    /// OrmLite maps the class to table FATURACAO_LinhaAgenda in schema dbo.
    /// </summary>
    [Schema("dbo"), Alias("FATURACAO_LinhaAgenda")]
    public class LinhaAgenda : BaseModel
    {
        /// <summary>
        /// A line built this way starts with a fresh GUID string in IdLinha.
        /// </summary>
        public LinhaAgenda()
        {
            this.IdLinha = Guid.NewGuid().ToString();
        }

        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }


        public int AgendaID { get; set; }
        public int IdPlano { get; set; }
        public int IdProduto { get; set; }
        public string NomeProd { get; set; }
        public string Descricao { get; set; }
        public string Referencia { get; set; }
        public int Iva { get; set; }
        public DateTime DataFaturacaoEsperada { get; set; }
        public double Valor { get; set; }
        public int IdResponsavel { get; set; }
        public DateTime DataAplicavel { get; set; }
        public double Desconto { get; set; }
        public string LinhaGuid { get; set; }
        public double PrSD { get; set; }
        public double Quantidade { get; set; }
        public bool NC { get; set; }
        public double ValorNC { get; set; }
        public string IdDocNC { get; set; }
        public DateTime DataPrevNC { get; set; }
        public bool ND { get; set; }
        public string IdDocND { get; set; }
        public string Observacao { get; set; }
        public double TxDescontoNC { get; set; }
        public bool PlanoRemovido { get; set; }
        public string DescricaoDocumento { get; set; }
        public string IDdoc { get; set; }
        public string IdDocProForma { get; set; }
        public string IdLinha { get; set; }
        public string DescrNC { get; set; }
        public string DescrND { get; set; }
        /// <summary>
        /// These columns are created with a database default of 0, or false for the flag.
        /// </summary>
        [Default(typeof(double), "0")]
        public double PrecoUnitario { get; set; }
        [Default(typeof(bool), "0")]
        public bool QuantVariavel { get; set; }
        

        /// <summary>
        /// Sets every business field. The audit fields keep their defaults, and IdLinha is taken as
        /// given rather than generated.
        /// </summary>
        public LinhaAgenda(int ID, int AgendaID, int IdPlano, int IdProduto, string NomeProd, string Descricao, string Referencia, int Iva, DateTime DataFaturacaoEsperada, double Valor, int IdResponsavel, DateTime DataAplicavel, double Desconto, string LinhaGuid, double PrSD, double Quantidade, bool NC, double ValorNC, string IdDocNC, DateTime DataPrevNC, bool ND, string IdDocND, string Observacao, double TxDescontoNC, bool PlanoRemovido,string DescricaoDocumento, string IDdoc, string IdDocProForma, string IdLinha, string DescrNC, string DescrND, double PrecoUnitario, bool QuantVariavel)
        {
            this.ID = ID;
            this.AgendaID = AgendaID;
            this.IdPlano = IdPlano;
            this.IdProduto = IdProduto;
            this.NomeProd = NomeProd;
            this.Descricao = Descricao;
            this.Referencia = Referencia;
            this.Iva = Iva;
            this.DataFaturacaoEsperada = DataFaturacaoEsperada;
            this.Valor = Valor;
            this.IdResponsavel = IdResponsavel;
            this.DataAplicavel = DataAplicavel;
            this.Desconto = Desconto;
            this.LinhaGuid = LinhaGuid;
            this.PrSD = PrSD;
            this.Quantidade = Quantidade;
            this.NC = NC;
            this.ValorNC = ValorNC;
            this.IdDocNC = IdDocNC;
            this.DataPrevNC = DataPrevNC;
            this.ND = ND;
            this.IdDocND = IdDocND;
            this.Observacao = Observacao;
            this.TxDescontoNC = TxDescontoNC;
            this.PlanoRemovido = PlanoRemovido;
            this.DescricaoDocumento = DescricaoDocumento;
            this.IDdoc = IDdoc;
            this.IdDocProForma = IdDocProForma;
            this.IdLinha = IdLinha;
            this.DescrNC = DescrNC;
            this.DescrND = DescrND;
            this.PrecoUnitario = PrecoUnitario;
            this.QuantVariavel = QuantVariavel;
        }

        /// <summary>
        /// Returns a copy with ID 0, PlanoRemovido false, an empty IdDocProForma and a new IdLinha;
        /// all other fields, document links included, are copied. When LimparDadosDocumentos is
        /// true, the document fields are cleared on this instance, not on the copy.
        /// </summary>
        public LinhaAgenda Clone(bool LimparDadosDocumentos)
        {
            LinhaAgenda novaLinha = new LinhaAgenda(0, this.AgendaID, this.IdPlano, this.IdProduto, this.NomeProd, this.Descricao, this.Referencia, this.Iva, this.DataFaturacaoEsperada, this.Valor, this.IdResponsavel, this.DataAplicavel, this.Desconto, this.LinhaGuid, this.PrSD, this.Quantidade, this.NC, this.ValorNC, this.IdDocNC, this.DataPrevNC, this.ND, this.IdDocND, this.Observacao, this.TxDescontoNC, false,this.DescricaoDocumento, this.IDdoc, "", Guid.NewGuid().ToString(),this.DescrNC,this.DescrND, this.PrecoUnitario, this.QuantVariavel);

            if(LimparDadosDocumentos)
            {
                this.IDdoc = "";
                this.IdDocNC = "";
                this.IdDocND = "";
                this.IdDocProForma = "";
                this.DescricaoDocumento = "";
                this.DescrNC = "";
                this.DescrND = "";
                this.NC = false;
                this.ND = false;
                this.LinhaGuid = "";
            }

            return novaLinha;
        }

        /// <summary>
        /// The resulting line always has quantity 1 and IvaIncluido true, with Valor as the value
        /// and PrSD as the price before discount. It takes its reference from ReferenciaProd, not
        /// from the line's own Referencia.
        /// </summary>
        public LinhasDocumento ConvertLinhaDocumento(string ReferenciaProd)
        {
            return new LinhasDocumento(ReferenciaProd, Descricao, Valor,Iva, Desconto, 1, true, PrSD);
        }

        public void AplicaDocumento(DocumentosHistorico DadosDoc)
        {
            // When the document's NIF is null or empty it is filled from Entidade, which changes
            // the passed object; the document id and name are then copied onto the line.
            if (string.IsNullOrEmpty(DadosDoc.NIF))
                DadosDoc.NIF = DadosDoc.Entidade;
            this.IDdoc = DadosDoc.Iddoc;
            this.DescricaoDocumento = DadosDoc.GetNomeDoc();
        }

        /// <summary>
        /// Unlinks the line from its documents. Unlike the clearing in Clone, it also zeroes
        /// ValorNC and leaves IdDocProForma untouched.
        /// </summary>
        public void RetirarDocumento()
        {
            this.LinhaGuid = "";
            this.IDdoc = "";
            this.DescricaoDocumento = "";
            this.IdDocNC = "";
            this.IdDocND = "";
            this.NC = false;
            this.ND = false;
            this.ValorNC = 0;
            this.DescrNC = "";
            this.DescrND = "";
        }


        /// <summary>
        /// Scales Valor by the percentage and sets PrSD to the pre-discount price that yields it.
        /// Example: Valor 90, percentage 50 and Desconto 10 give ValorRespo 45, PrSD 45 / 0.9 = 50
        /// and Valor 45. With Desconto 100 or more PrSD keeps its old value; with Desconto 0 or
        /// below PrSD equals ValorRespo. No rounding is applied.
        /// </summary>
        public void CalculaValorFinalQuantidadeFixa(double RespContribuicaoPerc)
        {
            double FAT_PRECENTAGEM_MAXIMA = 100;
            double ValorRespo = Valor * (RespContribuicaoPerc / FAT_PRECENTAGEM_MAXIMA);

            if (this.Desconto < FAT_PRECENTAGEM_MAXIMA)
                this.PrSD = ValorRespo;

            if (this.Desconto > 0 && this.Desconto < FAT_PRECENTAGEM_MAXIMA)
                this.PrSD = ValorRespo / (1 - this.Desconto / FAT_PRECENTAGEM_MAXIMA);

            Valor = ValorRespo;
        }

        /// <summary>
        /// Scales PrecoUnitario in place, then sets Valor to quantity × the new unit price rounded
        /// to 2 places, less the discount and rounded again. Example: PrecoUnitario 10, percentage
        /// 50, Quantidade 3 and Desconto 10 give a unit price of 5, then 15, then 13.5; PrSD
        /// becomes 5. Desconto 100 gives Valor 0 and keeps the old PrSD.
        /// </summary>
        public void CalculaValorFinalQuantidadeVariavel(double RespContribuicaoPerc)
        {
            double FAT_PRECENTAGEM_MAXIMA = 100;
            this.PrecoUnitario = this.PrecoUnitario * (RespContribuicaoPerc / FAT_PRECENTAGEM_MAXIMA);
            double ValorRespo = Math.Round(Quantidade * this.PrecoUnitario, 2, MidpointRounding.AwayFromZero);

            if (this.Desconto > 0)
                ValorRespo = Math.Round(ValorRespo * (1 - this.Desconto / FAT_PRECENTAGEM_MAXIMA), 2, MidpointRounding.AwayFromZero);

            if (this.Desconto < FAT_PRECENTAGEM_MAXIMA)
                this.PrSD = this.PrecoUnitario;

            Valor = ValorRespo;
        }

        /// <summary>
        /// Calcula o valor final da linha da agenda
        /// </summary>
        /// <param name="RespContribuicaoPerc">Valor da percentagem do responsável</param>
        public void CalculaValorFinal(double RespContribuicaoPerc)
        {
            // QuantVariavel picks the path: the variable one works from PrecoUnitario ×
            // Quantidade, the fixed one from the stored Valor.
            if (QuantVariavel)
                CalculaValorFinalQuantidadeVariavel(RespContribuicaoPerc);
            else
                CalculaValorFinalQuantidadeFixa(RespContribuicaoPerc);
        }

        /// <summary>
        /// Returns true when PrSD minus its discount (rounded to arred places) differs from Valor
        /// once both are formatted to two decimals. Example: PrSD 50, Desconto 10 and arred 2 give
        /// 50 - 5 = 45, so Valor 45 returns false and Valor 44.99 returns true.
        /// </summary>
        public Boolean PrecoBaseErrado(int arred)
        {
            double FAT_PRECENTAGEM_MAXIMA = 100;
            double percent = Math.Round(this.PrSD * (this.Desconto / FAT_PRECENTAGEM_MAXIMA), arred, MidpointRounding.AwayFromZero);
            double PrecoCal = this.PrSD - percent;
            return PrecoCal.ToString("0.00") != this.Valor.ToString("0.00");
        }

        public int DaDiasAteFaturacaoEsperada()
        {
            // Counts whole days from today's midnight to the expected date, truncating toward
            // zero. Tomorrow at noon gives 1, yesterday at noon gives 0 and two days ago at
            // midnight gives -2.
            return DataFaturacaoEsperada.Subtract(DateTime.Today).Days;
        }
    }
}
