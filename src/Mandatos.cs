/*
 * Holds a direct-debit mandate: IBAN and BIC, signing date, IdAluno and IdResponsavel, an active
 * flag, customer name and NIF, and the collection and sending sequence codes.
 */
using System;

namespace Faturacao
{

public class Mandatos
{
    public int     Id {get;set;}
    public string  IBAN { get; set; }
    public string  BIC { get; set; }
    public DateTime  DataAssinatura { get; set; }
    public int  IdAluno { get; set; }
    public int  IdResponsavel { get; set; }
    public bool  AutorizacaoAtiva { get; set; }
    public string Descricao { get; set; }
    public string  NIF { get; set; }
    public string NomeCliente { get; set; }
    public string TipoCobranca { get; set; }
    public string EstadoEnvio { get; set; }

    /// <summary>
    /// Defaults are signed today, inactive, TipoCobranca "RCUR" and EstadoEnvio "FRST", the
    /// recurring and first-collection sequence codes of SEPA direct debit.
    /// </summary>
    public Mandatos()
    {
        IBAN = "";
        BIC = "";
        DataAssinatura = DateTime.Today;
        Descricao = "";
        NomeCliente = "";
        NIF = "";
        AutorizacaoAtiva = false;
        TipoCobranca = "RCUR";
        EstadoEnvio = "FRST";
    }

    public Mandatos(int Id ,string IBAN, string BIC, DateTime DataAssinatura, int IdAluno, int IdResponsavel, bool AutorizacaoAtiva, string Descricao, string NIF, string NomeCli, string TipoCobranca)
    {
        this.Id = Id;
       this.IBAN = IBAN;
        this.BIC = BIC;
        this.DataAssinatura = DataAssinatura;
        this.IdAluno = IdAluno;
        this.IdResponsavel = IdResponsavel;
        this.AutorizacaoAtiva = AutorizacaoAtiva;
        this.Descricao = Descricao;
        this.NIF = NIF;
        NomeCliente = NomeCli;
        this.TipoCobranca = TipoCobranca;
        // EstadoEnvio is not a parameter, so it always starts as "FRST" whatever TipoCobranca is
        // passed.
        EstadoEnvio = "FRST";
    }

        public String GetMandatoStr()
        {
            // Left-pads the Id to 11 characters, so Id 42 gives "00000000042". Longer ids are
            // returned whole, not cut.
            return this.Id.ToString().PadLeft(11, '0');
        }
}
}
