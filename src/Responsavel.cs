/*
 * Holds a person responsible for a student's billing and turns it into a DadosCliente for
 * invoicing. Both constructors fill text fields with empty strings and a fresh product-id list.
 * Clone copies only part of the data, and ConvertParaCliente maps the identification, contact,
 * currency and address fields onto the client.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Faturacao.ExternalServices.Domain;

namespace Faturacao
{
    public class Responsavel
    {
        public int Id { get; set; }
        public int IdAluno { get; set; }
        public string Nif { get; set; }
        public string NomeResponsavel { get; set; }
        public double ContribuicaoPerc { get; set; }
        public Boolean FaturarEmNomeAluno { get; set; }
        public string Parentesco { get; set; }
        public string Morada { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string CodPostal { get; set; }
        public string Localidade { get; set; }
        public string DescParentesco { get; set; }
        public String Country { get; set; }
        public String Moeda { get; set; }
        public String EntRef { get; set; }
        public bool Inativo { get; set; }
        public string NIFfaturacao { get; set; }
        public string CodEntidade { get; set; }
        public Boolean RecebeMailDocPartilhado { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public String CreatetBy { get; set; }
        public String ModifiedBy { get; set; }
        public List<int> IdsProdutos { get; set; }
        public Boolean? PagtmoDD { get; set; }

        /// <summary>
        /// NIFfaturacao and CodEntidade are not set here and stay null; FaturarEmNomeAluno starts
        /// true.
        /// </summary>
        public Responsavel()
        {
            this.Id = 0;
            this.IdAluno = 0;
            this.NomeResponsavel = "";
            this.Nif = "";
            this.ContribuicaoPerc = 0;
            this.FaturarEmNomeAluno = true;
            this.Parentesco = "";
            this.Email = "";
            this.Telefone = "";
            this.CodPostal = "";
            this.Morada = "";
            this.Localidade = "";
            this.DescParentesco = "";
            this.Country = "";
            this.Moeda = "";
            this.EntRef = "";
            this.Inativo = false;
            this.RecebeMailDocPartilhado = false;
            this.IdsProdutos = new List<int>();
            this.PagtmoDD = null;
        }

        /// <summary>
        /// Nome comes before Nif in the parameters. Country, Moeda and EntRef are reset to empty,
        /// and RecebeMailDocPartilhado and PagtmoDD keep their defaults.
        /// </summary>
        public Responsavel(int Id, int IdAluno, string Nome, string Nif, double ContribPerc, Boolean FaturarEmNomeAluno, string Parentesco, string Morada, string Email,
                            string CodPostal, string Localidade, string Telefone, string DescParentesco, bool Inativo, string NIFfaturacao, string CodEntidade)
        {
            this.Id = Id;
            this.IdAluno = IdAluno;
            this.NomeResponsavel = Nome;
            this.Nif = Nif;
            this.ContribuicaoPerc = ContribPerc;
            this.FaturarEmNomeAluno = FaturarEmNomeAluno;
            this.Parentesco = Parentesco;
            this.Morada = Morada;
            this.Email = Email;
            this.Localidade = Localidade;
            this.CodPostal = CodPostal;
            this.Telefone = Telefone;
            this.DescParentesco = DescParentesco;
            this.Country = "";
            this.Moeda = "";
            this.EntRef = "";
            this.Inativo = Inativo;
            this.NIFfaturacao = NIFfaturacao;
            this.CodEntidade = CodEntidade;
            this.IdsProdutos = new List<int>();
        }

        /// <summary>
        /// Keeps the same Id and copies the constructor fields plus Country and Moeda. EntRef,
        /// RecebeMailDocPartilhado, PagtmoDD, the audit fields and IdsProdutos are not carried
        /// over, so the clone gets an empty product list.
        /// </summary>
        public Responsavel Clone()
        {
            Responsavel R = new Responsavel(this.Id, this.IdAluno, this.NomeResponsavel, this.Nif, this.ContribuicaoPerc, this.FaturarEmNomeAluno, this.Parentesco, this.Morada, this.Email,
                                this.CodPostal, this.Localidade, this.Telefone, this.DescParentesco, this.Inativo, this.NIFfaturacao, this.CodEntidade);
            R.Country = this.Country;
            R.Moeda = this.Moeda;
            return R;
        }

        /// <summary>
        /// Builds a new client object on each call and leaves this responsible unchanged.
        /// </summary>
        public DadosCliente ConvertParaCliente()
        {
            DadosCliente Cli = new DadosCliente();
            Cli.SetIdentificacao(this.NomeResponsavel, this.Nif, this.CodEntidade, this.NIFfaturacao);
            Cli.SetContacto(this.Telefone, this.Email);
            Cli.SetDadosComerciais(this.Moeda);
            Cli.SetInfoMorada(this.Country, this.Morada, this.Localidade, this.CodPostal);
            // NIFFaturacao and CodEntidade are also assigned directly after the setter calls.
            // IdResponsavel links the client back to this responsible.
            Cli.NIFFaturacao = this.NIFfaturacao;
            Cli.CodEntidade = this.CodEntidade;
            Cli.IdResponsavel = this.Id;
            // A NIFfaturacao of "0" becomes an empty string; any other value, including null, is
            // passed on unchanged.
            if (Cli.NIFFaturacao == "0")
            {
                Cli.NIFFaturacao = "";
            }
            return Cli;
        }
    }
}
