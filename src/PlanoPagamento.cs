/*
 * Models a payment plan for a school year as plan lines plus optional document series. Clone
 * copies it into a new unsaved plan, and SetTiposSeriesDefault fills the series from service
 * configuration. EscolheSeriePlano picks a series per document type, and
 * AplicaDescontoParaNotaDeCredito moves each line's discount onto a credit note.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Faturacao.API.V1;
using Faturacao.Helpers;
using Faturacao.DAL;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;

namespace Faturacao
{
    public class PlanoPagamento
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public List <LinhasPlano> LinhasPlano { get; set; }
        public int AnoLetivo { get; set; }

        public Boolean Ativo { get; set; }
        public DateTime CriadoEm { get; set; }

        public Boolean UsarOutrasSeries { get; set; }
        public List<SeriesDocs> LstTiposSeries { get; set; }

        public PlanoPagamento()
        {
            this.Id = 0;
            this.LinhasPlano = new List<LinhasPlano>();
            this.Nome = "";
            this.Ativo = true;
            this.LstTiposSeries = new List<SeriesDocs>();
        }

        /// <summary>
        /// Keeps the given list of lines itself rather than a copy. Ativo is forced to true and
        /// CriadoEm is left at its default.
        /// </summary>
        public PlanoPagamento(int Id, string Nome, int AnoLetivo, List<LinhasPlano> LinhasPlano)
        {
            this.LinhasPlano = LinhasPlano;
            this.Nome = Nome;
            this.Id = Id;
            this.Ativo = true;
            this.AnoLetivo = AnoLetivo;
            this.LstTiposSeries = new List<SeriesDocs>();
        }

        /// <summary>
        /// Clona os dados para gravar numa nova entidade
        /// </summary>
        /// <returns></returns>
        public PlanoPagamento Clone()
        {
            List<LinhasPlano> lNovas = new List<LinhasPlano>();
            foreach (LinhasPlano L in this.LinhasPlano)
            {
                // Each line is rebuilt with id 0, so the copy is saved as new lines rather than
                // overwriting the originals.
                lNovas.Add(new LinhasPlano(
                        0, L.IdProduto, L.NomeProduto, L.Valor, L.Iva, L.DataFaturacaoEsperada, L.AplicavelAte, L.Descricao, 
                        L.Desconto,L.Referencia,L.NotaCredito,L.ValorNC,L.DataPrevNC,L.NotaDebito,L.ValorND, L.DataPrevND,
                        L.TxDescontoNC));
            }

            // The plan id is also 0 and CriadoEm is set to now, so the clone starts as a new
            // record.
            PlanoPagamento P = new PlanoPagamento(0, this.Nome, this.AnoLetivo, lNovas);
            P.CriadoEm = System.DateTime.Now;
            P.Ativo = true;
            P.UsarOutrasSeries = this.UsarOutrasSeries;
            // A new list is created, but it holds the same SeriesDocs objects as the source, so
            // editing an item changes both plans.
            P.LstTiposSeries = new List<SeriesDocs>(this.LstTiposSeries);

            return P;
        }

        /// <summary>
        /// Atribui séries de documentos por defeito, quando não existem séries definidas
        /// </summary>
        /// <param name="Ac"></param>
        public void SetTiposSeriesDefault(string CnnIdent, AcessoServico Ac=null)
        {
            // Without access data, the configuration is loaded from the connection identity using
            // record 1.
            if (Ac == null)
            {
                AcessoAoServico Acesso = new AcessoAoServico(CnnIdent);
                Ac = Acesso.Get(1);
            }

            string fatura = Utils.GetEnumDescription(TipoDocumento.Fatura);
            string notaCred = Utils.GetEnumDescription(TipoDocumento.NotaDeCredito);
            string ftRec = Utils.GetEnumDescription(TipoDocumento.FaturaRecibo);

            List<string> Tipos = new List<string>() { fatura, notaCred, ftRec };

            // Any existing series are discarded first. Only configured document types matching
            // invoice, credit note or invoice-receipt are kept.
            this.LstTiposSeries = new List<SeriesDocs>();
            List<ConfigTipoDoc> Lst = Ac.TipoDocs;
            Lst = Lst.FindAll(x => Tipos.Contains(x.CodTipoDoc));
            String Desc = "", DescFiscal="";
            foreach (ConfigTipoDoc C in Lst)
            {
                Desc = "";
                DescFiscal = "";
                if (C.CodTipoDoc == fatura)
                {
                    Desc = "Fatura";
                    DescFiscal = "Factura";
                }
                else if (C.CodTipoDoc == notaCred)
                {
                    Desc = "Nota crédito";
                    DescFiscal = "Nota de Crédito";
                }
                else if (C.CodTipoDoc == ftRec)
                {
                    Desc = "Fatura/Recibo";
                    DescFiscal = "Factura";
                }

                SeriesDocs Item = new SeriesDocs();
                Item.TipoDoc = C.CodTipoDoc;
                Item.Descricao = Desc;
                Item.DescricaoFiscal = DescFiscal;
                Item.DescricaoSerie = "";
                Item.Serie = C.SeriePorDefeito;
                // Default series cover the current calendar year.
                Item.DataInicial = new DateTime(DateTime.Today.Year, 1, 1);
                Item.DataFinal = new DateTime(DateTime.Today.Year, 12, 31);
                this.LstTiposSeries.Add(Item);
            }
        }

        /// <summary>
        /// Returns SerieDefault unless UsarOutrasSeries is true and LstTiposSeries has an entry for
        /// the type; in that case the first matching entry's Serie is used.
        /// </summary>
        public string EscolheSeriePlano(string TipoDocumentoUsar, string SerieDefault)
        { 
            string Res = SerieDefault;
            if (UsarOutrasSeries)
            {
                SeriesDocs S = LstTiposSeries.Find(x => x.TipoDoc == TipoDocumentoUsar);
                if (S != null)
                {
                    Res = S.Serie;
                }
            }
            return Res;            
        }

        /// <summary>
        /// Calcula o valor de desconto em Nota Crédito tendo por base o val com iva calculado e a taxa de desconto (do aluno)
        /// </summary>
        /// <param name="Linha"></param>
        /// <returns></returns>
        private decimal GetDescontoNotaCredito (LinhasPlano Linha, decimal TaxaDesconto)
        {
            // Computes the discount as PrSD minus PrSD reduced by the rate. With PrSD 100 and
            // TaxaDesconto 10, valIli becomes 90, then 100 - 90 = 10, returned as 10.00 after
            // rounding halves away from zero.
            decimal ValCiva = (decimal)Linha.PrSD;
            decimal valIli = ValCiva - ValCiva * (TaxaDesconto / 100);
            valIli = ValCiva - valIli;

            return Math.Round(valIli, 2, MidpointRounding.AwayFromZero);
        }

        public void AplicaDescontoParaNotaDeCredito (decimal TaxaDesconto)
        {
            foreach (LinhasPlano L in this.LinhasPlano)
            {
                L.NotaCredito = true;
                // The line discount is zeroed and Valor reset to PrSD, so the full value is
                // invoiced. The discount is then carried only by ValorNC, on a credit note planned
                // for the same date as the invoice.
                L.Desconto = 0;

                L.Valor = L.PrSD;         
                decimal ValorDesc = GetDescontoNotaCredito(L, TaxaDesconto);
                L.TxDescontoNC = (double)TaxaDesconto;
                L.ValorNC = (double)ValorDesc;
                L.DataPrevNC = L.DataFaturacaoEsperada;
            }
        }
    }
}
