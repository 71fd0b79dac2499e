/*
 * Holds one line of a billing plan: product, value, VAT, discount, expected billing date, and
 * optional credit-note and debit-note amounts and dates. Each instance carries its own generated
 * IdLinha.
 */
using System;

namespace Faturacao
{

public class LinhasPlano
{
    public int IdPlano { get; set; }
    public int IdProduto { get; set; }
    public string NomeProduto { get; set; }
    public double  Valor { get; set; }
    public int Iva { get; set; }
    public DateTime DataFaturacaoEsperada { get; set; }
    public DateTime AplicavelAte{ get; set; }
    public string Descricao { get; set; }
    public double Desconto{ get; set; }
    public double PrSD { get; set; }
    public string Referencia { get; set; }
    public bool NotaCredito { get; set; }
    public string IdLinha { get; set; }
    public double ValorNC { get; set; }
    public DateTime DataPrevNC { get; set; }
    public bool NotaDebito { get; set; }
    public double ValorND { get; set; }
    public DateTime DataPrevND { get; set; }
    public double TxDescontoNC { get; set; }

    /// <summary>
    /// Dates not set here, DataFaturacaoEsperada and AplicavelAte, stay at DateTime.MinValue, while
    /// the two note dates start at 1 January 1900. Referencia stays null.
    /// </summary>
    public LinhasPlano()
    {
        IdPlano = 0;
        IdProduto = 0;
        NomeProduto = "";
        Valor = 0;
        Iva = 0;
        Descricao = "";
        // A fresh GUID string is made per instance, so a line loaded from storage needs IdLinha
        // assigned after construction to keep its stored id.
        IdLinha = Guid.NewGuid().ToString();
        DataPrevNC = new DateTime(1900, 1, 1);
        DataPrevND = new DateTime(1900, 1, 1);
    }

    public LinhasPlano(int IdPlano, int IdProduto, string NomeProduto, double Valor, int Iva, DateTime DataFaturacao, DateTime AplicavelAte, string Descricao, double Desconto, string _Referencia, bool NotaDeCredito, double ValorNC, DateTime DataPrevNC, bool NotaDebito, double ValorND, DateTime DataPrevND, double TxDescontoNC)
    {
        this.IdPlano = IdPlano;
        this.IdProduto = IdProduto;
        this.NomeProduto = NomeProduto;
        this.Valor = Valor;
        this.Iva = Iva;
        DataFaturacaoEsperada = DataFaturacao;
        this.AplicavelAte = AplicavelAte;
        this.Descricao = Descricao;
        this.Desconto = Desconto;
        Referencia = _Referencia;
        NotaCredito = NotaDeCredito;
        // There is no IdLinha parameter, so this constructor also generates a new GUID.
        // DataFaturacao maps to DataFaturacaoEsperada and NotaDeCredito maps to NotaCredito.
        IdLinha = Guid.NewGuid().ToString();
        this.ValorNC = ValorNC;
        this.DataPrevNC = DataPrevNC;
        this.NotaDebito = NotaDebito;
        this.ValorND = ValorND;
        this.DataPrevND = DataPrevND;
        this.TxDescontoNC = TxDescontoNC;
    }   
}
}
