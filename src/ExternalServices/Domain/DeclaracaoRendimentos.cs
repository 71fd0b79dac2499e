/*
 * Holds an income declaration: the company data plus one Detalhe per entity, each with description
 * and value lines and a Total rounded to cents.
 */
using Faturacao.ExternalServices.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.Domain
{
    public class DeclaracaoRendimentos
    {
        public Faturacao.ExternalServices.Domain.DadosEmpresa Empresa { get; set; }
        public List<Detalhe> Dados { get; set; }

        public DeclaracaoRendimentos()
        {
            // The blank default gives a placeholder company and an empty list, so Empresa and
            // Dados are never null after this constructor.
            this.Empresa = new Faturacao.ExternalServices.Domain.DadosEmpresa("", "", "", "", "", "", "", 0, "", "", "");
            this.Dados = new List<Detalhe>();
        }

        public DeclaracaoRendimentos(Faturacao.ExternalServices.Domain.DadosEmpresa Empresa, List<Detalhe> Dados)
        {
            this.Empresa = Empresa;
            this.Dados = Dados;
        }

        public class Detalhe
        {
            public string Nome { get; set; }
            public string Entidade { get; set; }
            public string NIF { get; set; }
            public List<Domain.DeclaracaoRendimentos.LinhasDetalhes> Linhas { get; set; }
            public decimal Total { get; set; }

            public Detalhe()
            {
                this.Linhas = new List<LinhasDetalhes>();
            }

            public Detalhe(string Nome, string Entidade, string NIF, List<LinhasDetalhes> Linhas)
            {
                this.Nome = Nome;
                this.Entidade = Entidade;
                this.NIF = NIF;
                this.Linhas = Linhas;
                this.CalculaTotal();
            }

            /// <summary>
            /// Sums Valor over the lines and rounds to two decimals away from zero, so lines of
            /// 10.004 and 0.001 total 10.005 and become 10.01; an empty list gives 0 and a null
            /// list throws. Only the four-argument constructor calls it, so after lines are added
            /// elsewhere it has to be called again.
            /// </summary>
            public void CalculaTotal()
            {
                // soma total
                Total = Math.Round(Linhas.Sum(x => x.Valor), 2, MidpointRounding.AwayFromZero);
            }
        }

        public class LinhasDetalhes
        {
            public string Descricao { get; set; }
            public decimal Valor { get; set; }
            public decimal AcertoArred { get; set; }
            public decimal ValorOrigSemAcerto { get; set; }


            public LinhasDetalhes()
            { }

            public LinhasDetalhes(string Descricao, decimal Valor)
            {
                this.Descricao = Descricao;
                this.Valor = Valor;
                this.ValorOrigSemAcerto = Valor;
            }
        }
    }
}
