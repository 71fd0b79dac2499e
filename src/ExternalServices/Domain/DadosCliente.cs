using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Client data as it moves between the school records and the invoicing side.
    /// </summary>
    public class DadosCliente
    {
        public string Nome { get; set; }
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string CodPostal { get; set; }
        public string SubZona { get; set; } // Ou cidade ou concelho ('Subzona do pedido web')
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string Nif { get; set; }
        public string Country { get; set; } // País
        public string Moeda { get; set; }
        public string Parentesco { get; set; }
        public bool Aluno { get; set; }
        public int NumProcesso { get; set; }
        public string CodEntidade { get; set; }
        public List<CamposUtilizador> LstCamposUt { get; set; }
        public string NIFFaturacao { get; set; }
        public int IdAluno { get; set; }
        public int IdResponsavel { get; set; }
        public List<string> ListaEmails { get; set; }
        public string CodCliAtribuir { get; set; }
        public string IDclienteExterno { get; set; }

        /// <summary>
        /// Construtor vazio
        /// </summary>
        public DadosCliente()
        {
            Nome = "";
            Morada = "";
            Localidade = "";
            CodPostal = "";
            SubZona = "";
            Email = "";
            Telefone = "";
            Nif = "";
            Country = "";
            Moeda = "";
            Parentesco = "";
            Aluno = false;
            CodEntidade = "";
            NIFFaturacao = "";
            ListaEmails = new List<string>();
        }
             
        public void SetInfoMorada(String Country, String Morada, String Localidade, String CodPostal) {
            this.Morada = Morada;
            this.Localidade = Localidade;
            this.CodPostal = CodPostal;
            this.Country = Country; 
        }

        public void SetContacto(String Telefone, String Email) {
            this.Email = Email;
            this.Telefone = Telefone;
        }

        public void SetIdentificacao(String Nome, String Nif, String CodigoCliente, String NIFFaturacao)
        {
            this.Nome = Nome;
            this.Nif = Nif;
            this.CodEntidade = CodigoCliente;
            this.NIFFaturacao = NIFFaturacao;
        }

        public void SetDadosComerciais(String Moeda) {
            this.Moeda = Moeda;
        }

        /// <summary>
        /// Moeda, LstCamposUt, ListaEmails, CodCliAtribuir and IDclienteExterno are not copied; the
        /// clone keeps the constructor defaults for them.
        /// </summary>
        public DadosCliente Clone()
        {
            return new DadosCliente()
            {
                Nome = this.Nome,
                Morada = this.Morada,
                Localidade = this.Localidade,
                CodPostal = this.CodPostal,
                SubZona = this.SubZona,
                Email = this.Email,
                Telefone = this.Telefone,
                Nif = this.Nif,
                Country = this.Country,
                Parentesco = this.Parentesco,
                Aluno = this.Aluno,
                NumProcesso = this.NumProcesso,
                CodEntidade = this.CodEntidade,
                NIFFaturacao = this.NIFFaturacao,
                IdAluno=IdAluno,
                IdResponsavel=IdResponsavel
            };
        }

        /// <summary>
        /// Verifica se há dados diferentes no objeto atual para com o parâmetro
        /// </summary>
        /// <param name="cli"></param>
        /// <returns></returns>
        public bool DadosDiferentes(Faturacao.ExternalServices.Domain.DadosCliente cli)
        {
            if (CodEntidade != cli.CodEntidade) return true;
            if (Nome != cli.Nome || Email != cli.Email || Morada != cli.Morada || Country != cli.Country) return true;
            if (CodPostal != cli.CodPostal || Localidade != cli.Localidade || Telefone != cli.Telefone) return true;
            // A billing NIF counts as different only when this object has one and cli has none or another.
            if (cli.NIFFaturacao != NIFFaturacao && !string.IsNullOrEmpty(NIFFaturacao)) return true;

            return false;
        }

        /// <summary>
        /// When CodEntidade is empty, it is set to Nif on this object itself before the conversion.
        /// </summary>
        public SIGE ToSIGE()
        {
            if (string.IsNullOrEmpty(CodEntidade))
            {
                CodEntidade = Nif;
            }

            // The SIGE NIF is taken from NIFFaturacao, not from Nif; the id starts at 0 and no
            // payment condition is set.
            return new SIGE(0, CodEntidade, Nome, Morada, NIFFaturacao, Telefone, Email, CodPostal, Localidade, Country, "", null);
        }

        /// <summary>
        /// Client record in the shape of the external accounting system's third party.
        /// </summary>
        public class SIGE
        {
            /// <summary>
            /// ID único que representa este terceiro no SIGE.
            /// </summary>
            public long TerceiroID { get; set; }
            
            /// <summary>
            /// atributo de "Código" preenchido em SIGE>>Vendas>>Terceiros
            /// </summary>
            public string Codigo { get; set; }

            /// <summary>
            /// atributo de "Nome" preenchido em SIGE>>Vendas>>Terceiros
            /// </summary>
            public string Nome { get; set; }

            /// <summary>
            /// atributo de Morada preenchido em SIGE>>Cliente>Morada
            /// </summary>
            public string Morada { get; set; }

            /// <summary>
            /// atributo de "NIF" preenchido em SIGE>>Vendas>>Terceiros
            /// </summary>
            public string NIF { get; set; }

            /// <summary>
            /// atributo de "Telefone" preenchido em SIGE>>Vendas>>Terceiros
            /// </summary>
            public string Telefone { get; set; }

            /// <summary>
            /// atributo de "E-mail" preenchido em SIGE>>Vendas>>Terceiros
            /// </summary>
            public string email { get; set; }

            /// <summary>
            /// atributo de "Código Postal" preenchido em SIGE>>Cliente>Morada
            /// </summary>
            public string CodigoPostal { get; set; }

            /// <summary>
            /// atributo de "Localidade" preenchido em SIGE>>Cliente>Morada
            /// </summary>
            public string Localidade { get; set; }

            /// <summary>
            /// atributo de "Pais" preenchido em SIGE>>Cliente>Morada
            /// </summary>
            public string Pais { get; set; }

            /// <summary>
            /// atributo de "Observações" preenchido em SIGE => Registo => Terceiros 
            /// </summary>
            public string Observacoes { get; set; }

            /// <summary>
            /// ID único da condição de pagamento usada por este terceiro.
            /// </summary>
            public long? refCondicaoPagamento { get; set; }

            public SIGE(long terceiroID, string codigo, string nome, string morada, string nif, string telefone, string email, string codigoPostal, string localidade, string pais, string observacoes, long? refCondicaoPagamento)
            {
                TerceiroID = terceiroID;
                Codigo = codigo;
                Nome = nome;
                Morada = morada;
                NIF = nif;
                Telefone = telefone;
                this.email = email;
                CodigoPostal = codigoPostal;
                Localidade = localidade;
                Pais = pais;
                Observacoes = observacoes;
                this.refCondicaoPagamento = refCondicaoPagamento;
            }
            public SIGE() { }

            /// <summary>
            /// Nif is filled from Codigo, while the billing NIF and the external client id come
            /// from NIF and TerceiroID.
            /// </summary>
            public DadosCliente ToDadosCliente()
            {
                return new DadosCliente()
                {
                    Nome = Nome,
                    Morada = Morada,
                    Localidade = Localidade,
                    CodPostal = CodigoPostal,
                    Email = email,
                    Telefone = Telefone,
                    Nif = Codigo, // já que o codigo é o próprio NIF
                    Country = Pais,
                    CodEntidade = Codigo,
                    NIFFaturacao = NIF,
                    IDclienteExterno = TerceiroID.ToString()
                };
            }
        }
    }
}
