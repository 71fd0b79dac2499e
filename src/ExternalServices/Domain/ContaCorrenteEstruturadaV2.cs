/*
 * Holds an account statement as one header line plus detail lines, and flattens lists of these
 * structures into ContaCorrente rows. Each detail line becomes one row that copies its own
 * document fields and takes the client NIF and name from its header. So a structure with two
 * detail lines yields two rows that share the same NIF and name.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ContaCorrenteEstruturadaV2
    {
        public LinhaPrincipalContaCorrente LinhaCabecalho { get; set; }
        public List<LinhaContaCorrente> LinhasDetalhe { get; set; }


        /// <summary>
        /// Both parts start non-null, so detail lines can be added and the header read with no null
        /// checks.
        /// </summary>
        public ContaCorrenteEstruturadaV2()
        {
            LinhaCabecalho = new LinhaPrincipalContaCorrente();
            LinhasDetalhe = new List<LinhaContaCorrente>();
        }

        /// <summary>
        /// Overload for the non-V2 structure; its amounts are assigned without a cast.
        /// </summary>
        public static List<ContaCorrente> ToListaContaCorrente(List<ContaCorrenteEstruturada> LstContaCorrente)
        {
            List<ContaCorrente> res = new List<ContaCorrente>();

            // An empty list, or structures with no detail lines, give an empty result. A null list
            // throws, as does a null header once its structure has a detail line.
            foreach (var cc in LstContaCorrente)
            {
                foreach (var c in cc.LinhasDetalhe) 
                {
                    ContaCorrente conta = new ContaCorrente();
                    conta.Documento = c.Documento;
                    conta.DataDoc = c.DataDoc;
                    conta.Credito = c.Credito;
                    conta.Debito = c.Debito;
                    conta.IdDoc = c.IdDoc;
                    conta.NifCliente = cc.LinhaCabecalho.NifCliente;
                    conta.Numero = c.Numero;
                    conta.Saldo = c.Saldo;
                    conta.Serie = c.Serie;
                    conta.TipoDoc = c.TipoDoc;
                    conta.NomeCliente = cc.LinhaCabecalho.NomeCliente;

                    res.Add(conta);
                }
            }

            return res;
        }

        /// <summary>
        /// Same flattening for the V2 type, whose credit, debit and balance are cast to double.
        /// </summary>
        public static List<ContaCorrente> ToListaContaCorrente(List<Faturacao.ExternalServices.Domain.ContaCorrenteEstruturadaV2> LstContaCorrente)
        {
            List<ContaCorrente> res = new List<ContaCorrente>();

            foreach (var cc in LstContaCorrente)
            {
                foreach (var c in cc.LinhasDetalhe)
                {
                    ContaCorrente conta = new ContaCorrente();
                    conta.Documento = c.Documento;
                    conta.DataDoc = c.DataDoc;
                    conta.Credito = (double)c.Credito;
                    conta.Debito = (double)c.Debito;
                    conta.IdDoc = c.IdDoc;
                    conta.NifCliente = cc.LinhaCabecalho.NifCliente;
                    conta.Numero = c.Numero;
                    conta.Saldo = (double)c.Saldo;
                    conta.Serie = c.Serie;
                    conta.TipoDoc = c.TipoDoc;
                    conta.NomeCliente = cc.LinhaCabecalho.NomeCliente;

                    res.Add(conta);
                }
            }

            return res;
        }
    }
}
