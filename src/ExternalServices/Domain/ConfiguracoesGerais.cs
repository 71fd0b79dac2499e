/*
 * Holds general settings. The constructor starts Id at 0, sets PermitirAnularFASoNoMes to false
 * and creates both lists empty, so callers can add to them without null checks, while DecArred
 * stays null.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ConfiguracoesGerais
    {
        public int Id { get; set; }

        public bool PermitirAnularFASoNoMes { get; set; }

        public string ModoPagPorDefeito { get; set; }

        public List<string> OrdModoPag { get; set; }

        public int? DecArred { get; set; }
        
        public List<MovimentoBancConta> MovsBanc { get; set; }

        public ConfiguracoesGerais()
        {
            Id = 0;
            PermitirAnularFASoNoMes = false;
            OrdModoPag = new List<string>();
            MovsBanc = new List<MovimentoBancConta>();
        }
    }
}
