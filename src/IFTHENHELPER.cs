/*
 * Creates payment references for invoice documents and stores each as a ReferenciaGeradaDocFat
 * through ReferenciasDocService. GeraReferencia loads its settings by connection when none are
 * given, and it saves only when they are active and the Generator reports success.
 * GeraReferenciaMZ builds its reference through BRARATIXHelper from the document's amount, month
 * and process, and saves every time. Both split a nine-character reference into three groups of
 * three.
 */
namespace Faturacao
{
    using Faturacao.API.V2;
    using Faturacao.DBASE;
    using Faturacao.DBASE.Models;
    using Faturacao.ExternalServices.Domain;
    using Faturacao.Helpers;
    using Faturacao.Services;
    using IFTHENPAY;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class IFTHENHELPER
    {
        /// <summary>
        /// Does nothing and reports nothing when no config is found, when it is inactive or when
        /// generation fails; callers cannot tell these cases apart from success.
        /// </summary>
        public static void GeraReferencia(string conIdent, string idDoc, string numeroDoc, decimal totalDoc, DateTime dataDoc, string serieDoc, string Utilizador, IFTHENPAYConfig config)
        {
            if (config == null)
            {
                IFTHENPAYConfigAPI serviceConfig = new IFTHENPAYConfigAPI(conIdent);
                config = serviceConfig.Get();
            }
            if (config != null && config.Ativo)
            {
                Generator gen = new Generator();
                var result = gen.Generate(config.Enidade, config.Subentidade, numeroDoc, totalDoc);
                ReferenciasDocService serviceReferencia = new ReferenciasDocService();
                if (result.Success)
                {
                    string reference = result.Result;
                    // Only nine-character references are grouped, e.g. "123456789" becomes "123
                    // 456 789"; any other length is stored unchanged.
                    if (reference.Length == 9)
                    {
                        var parte1 = string.Concat(reference.Take(3));
                        var parte2 = string.Concat(reference.Skip(3).Take(3));
                        var parte3 = string.Concat(reference.Skip(6).Take(3));
                        reference = string.Format("{0} {1} {2}", parte1, parte2, parte3);
                    }

                    // Auxiliary amounts and the exchange rate are zero here, and both timestamps
                    // use local DateTime.Now.
                    ReferenciaGeradaDocFat refNew = new ReferenciaGeradaDocFat()
                    {
                        Data = dataDoc,
                        IDDoc = idDoc,
                        ReferenciaGerada = reference,
                        CreatedOn = DateTime.Now,
                        Serie = serieDoc,
                        Numero = numeroDoc,
                        ValorTotalReferenciaGerada = totalDoc,
                        ValorTotalReferenciaGeradaAuxDois = 0,
                        ValorTotalReferenciaGeradaAuxUm = 0,
                        Deleted = false,
                        ReferenciaGeradaAuxDois = "",
                        ModifiedOn = DateTime.Now,
                        ModifiedBy = Utilizador,
                        TaxaDeCambio = 0
                    };
                    serviceReferencia.Save(refNew, Utilizador);
                }
            }
        }

        /// <summary>
        /// Unlike GeraReferencia there is no config or success check: the amount, month and process
        /// go straight into BRARATIXHelper.ReferenciaMB, and the row is always saved.
        /// </summary>
        public static void GeraReferenciaMZ(string conIdent, string idDoc, string numeroDoc, decimal totalDoc, DateTime dataDoc, string serieDoc, decimal taxaCambioEuroMetical, string Utilizador, decimal? ValorPagar, string processo)
        {
            MultasServices servicoMultas = new MultasServices(conIdent);
            List<Faturacao.ExternalServices.Domain.Multa> LstMultas = servicoMultas.GetMultas();
            // Takes the first rule whose DiaDe is 11; with none, valorMulta stays 0 and the amount
            // with penalty equals the plain amount.
            Faturacao.ExternalServices.Domain.Multa multa = LstMultas.FirstOrDefault(x => x.DiaDe == 11);
            decimal valorMulta = 0;
            if (multa != null)
            {
                valorMulta = multa.Taxa;
            }
            // Month without padding: month 3 gives "3", month 11 gives "11".
            string mes = dataDoc.Month.ToString();
            string entidade = BRARATIXHelper.EntidadeDaData1();
            decimal valorFatura = totalDoc;
            // A supplied ValorPagar replaces the document total as the amount to bill.
            if (ValorPagar != null)
            {
                valorFatura = (decimal)ValorPagar;
            }
            // valorMulta works as a percentage: 10 on an amount of 200 gives 1.10 * 200 = 220. The
            // rounding then keeps two decimals with halves going away from zero, so 100.005
            // becomes 100.01.
            decimal valorFaturaMulta = valorMulta == 0 ? valorFatura : (1 + (valorMulta / 100)) * valorFatura;
            valorFaturaMulta = Math.Round(valorFaturaMulta, 2, MidpointRounding.AwayFromZero);
            // The amount is written with two decimals and the separator removed, so it becomes
            // cents in digits only; 102.5 and 102.50 both become "10250", 120 becomes "12000".
            string valorFaturaSemSeparador = valorFatura.ToString("0.00").Replace(",", "").Replace(".", "");

            // processo is left-padded with zeros to four characters, so "37" gives "20220037";
            // longer values are not cut, so "12345" gives "202212345", and a null processo throws.
            string reference = BRARATIXHelper.ReferenciaMB(entidade, "2022" + processo.PadLeft(4, '0'), mes, valorFaturaSemSeparador);
            if (reference.Length == 9)
            {
                var parte1 = string.Concat(reference.Take(3));
                var parte2 = string.Concat(reference.Skip(3).Take(3));
                var parte3 = string.Concat(reference.Skip(6).Take(3));
                reference = string.Format("{0} {1} {2}", parte1, parte2, parte3);
            }

            ReferenciasDocService serviceReferencia = new ReferenciasDocService();
            // ValorTotalReferenciaGerada keeps the amount without penalty and
            // ValorTotalReferenciaGeradaAuxUm the rounded amount with it; ModifiedOn and
            // ModifiedBy are not set here, unlike in GeraReferencia.
            ReferenciaGeradaDocFat refNew = new ReferenciaGeradaDocFat()
            {
                Data = dataDoc,
                IDDoc = idDoc,
                ReferenciaGerada = reference,
                ReferenciaGeradaAuxUm = "",
                TaxaDeCambio = taxaCambioEuroMetical,
                ValorTotalReferenciaGerada = valorFatura,
                ValorTotalReferenciaGeradaAuxUm = valorFaturaMulta,
                CreatedOn = DateTime.Now,
                Serie = serieDoc,
                Numero = numeroDoc,
                ValorTotalReferenciaGeradaAuxDois = 0,
                Deleted = false,
                ReferenciaGeradaAuxDois = ""
            };
            serviceReferencia.Save(refNew, Utilizador);
        }

    }
}
