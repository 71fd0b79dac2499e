/*
 * Models the data of a bank collection file: a header with creation time, identification message,
 * name and totals, split into payment-information blocks that each carry a collection type, date,
 * creditor account and a list of debtor movements. The parameterised file constructor derives its
 * transaction count and total amount from the blocks it receives, and each block derives its own
 * count and rounded total from its movements. The header figures are computed once, so lines added
 * afterwards leave them unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.Domain
{
    public class DadosFicheiroBanco
    {
        public DateTime DataHoraCriacao { get; set; }
        public double NumTransacoes { get; set; }
        public string MensagemIdentificacao { get; set; }
        public string Nome { get; set; }
        public double MontanteTotal { get; set; }
        public List<InformacaoPagamento> LinhasPagamento { get; set; }

        public DadosFicheiroBanco()
        {
            // A new file starts stamped with the local current time and with zero totals.
            DataHoraCriacao = DateTime.Now;
            NumTransacoes = 0;
            MensagemIdentificacao = "";
            Nome = "";
            MontanteTotal = 0;
            LinhasPagamento = new List<InformacaoPagamento>();
        }

        /// <summary>
        /// NumTransacoes is the sum of movement counts and MontanteTotal the sum of each block's
        /// rounded total, with no further rounding at file level: a block with movements 10.004 and
        /// 5.003 (total 15.01) plus a block with 2.5 give 3 transactions and 17.51. A null list
        /// leaves both at zero and LinhasPagamento null.
        /// </summary>
        public DadosFicheiroBanco(DateTime DataHoraCriacao, string MensagemIdentificacao, string Nome, List<DadosFicheiroBanco.InformacaoPagamento> LinhasPagamento)
        {
            this.DataHoraCriacao = DataHoraCriacao;
            this.MensagemIdentificacao = MensagemIdentificacao;
            this.Nome = Nome;
            this.NumTransacoes = 0;
            this.MontanteTotal = 0;
            this.LinhasPagamento = LinhasPagamento;
            if(LinhasPagamento != null)
            {
                this.NumTransacoes = LinhasPagamento.Sum(x => x.GetTotalTransacoes());
                this.MontanteTotal = LinhasPagamento.Sum(x => x.GetTotal());
            }
        }

        public class InformacaoPagamento
        {
            public string TipoCobranca { get; set; }
            public string PagId { get; set; }
            public DateTime DataCobranca { get; set; }
            
            public List<DadosFicheiroBanco.InformacaoPagamento.Movimentos> LMovimentos { get; set; }
            public string NomeCredor { get; set; }
            public string IBANCredor { get; set; }
            public string BICBancoCred { get; set; }
            public string NumCredorCEPA { get; set; }

            /// <summary>
            /// Gives every string an empty value and the date a fixed early default, so a fresh
            /// block has no null text fields.
            /// </summary>
            public InformacaoPagamento()
            {
                TipoCobranca = "";
                PagId = "";
                DataCobranca = new DateTime(1900, 1, 1);
                LMovimentos = new List<InformacaoPagamento.Movimentos>();
                NomeCredor = "";
                BICBancoCred = "";
                IBANCredor = "";
                NumCredorCEPA = "";
            }

            public InformacaoPagamento(string TipoCobranca, string PagId, DateTime DataCobranca,string NomeCredor,string IBANCredor, string BICBancoCred, 
                string NumCredorCEPA, List<InformacaoPagamento.Movimentos> LMovimentos)
            {
                this.TipoCobranca = TipoCobranca;
                this.PagId = PagId;
                this.DataCobranca = DataCobranca;
                this.LMovimentos = LMovimentos;
                this.NomeCredor = NomeCredor;
                this.IBANCredor = IBANCredor;
                this.BICBancoCred = BICBancoCred;
                this.NumCredorCEPA = NumCredorCEPA;
            }

            /// <summary>
            /// Adds the movement values and rounds to two decimals with midpoints away from zero,
            /// so values 0.125 and 0.5 give 0.625 and then 0.63 rather than the banker's 0.62.
            /// LMovimentos must not be null, since Enumerable.Sum throws on a null source.
            /// </summary>
            public double GetTotal()
            {
                double Res = LMovimentos.Sum(x => x.ValorCobranca);

                Res = Math.Round(Res, 2, MidpointRounding.AwayFromZero);

                return Res;
            }

            public int GetTotalTransacoes()
            {
                return LMovimentos.Count;
            }

            /// <summary>
            /// One debtor collection; its TipoCobranca is kept apart from the block's own
            /// collection type.
            /// </summary>
            public class Movimentos
            {
                public string IBAN { get; set; }
                public string SwiftBic { get; set; }
                public string MandatoNumAutorizacao { get; set; }
                public DateTime DataAssinaturaAutorizacao { get; set; }
                public string NomeDevedor { get; set; }
                public double ValorCobranca { get; set; }
                public string Referencia { get; set; }
                public string TipoCobranca { get; set; }
                public string EstadoCobranca { get; set; }

                public Movimentos ()
                {
                    IBAN = "";
                    SwiftBic = "";
                    MandatoNumAutorizacao = "";
                    DataAssinaturaAutorizacao = new DateTime(1900,1,1);
                    NomeDevedor = "";
                    Referencia = "";
                    TipoCobranca = "";
                    EstadoCobranca = "";
                }

                /// <summary>
                /// The Valor argument is stored in ValorCobranca, which the parameterless
                /// constructor leaves at zero.
                /// </summary>
                public Movimentos(string IBAN, string SwiftBic, double Valor, string MandatoNumAutorizacao, DateTime DataAssinaturaAutorizacao, 
                    string NomeDevedor, string Referencia, string TipoCobranca, string EstadoCobranca)
                {
                    this.IBAN = IBAN;
                    this.SwiftBic = SwiftBic;
                    this.MandatoNumAutorizacao = MandatoNumAutorizacao;
                    this.DataAssinaturaAutorizacao = DataAssinaturaAutorizacao;
                    this.NomeDevedor = NomeDevedor;
                    this.ValorCobranca = Valor;
                    this.Referencia = Referencia;
                    this.TipoCobranca = TipoCobranca;
                    this.EstadoCobranca = EstadoCobranca;
                }
            }
        }
    }
}
