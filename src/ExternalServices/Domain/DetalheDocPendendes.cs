/*
 * Holds one pending document's details: its identity, type, series, number, value, entity tax
 * number, date, line GUID, client name, cancelled flag and list of receipts.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class DetalheDocPendendes
    {
        public string IdDoc { get; set; }
        public double Valor { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public string NifEntidade { get; set; }
        public DateTime DataDoc { get; set; }
        public List<Recibos> ListaRecibos { get; set; }
        public string LinhaGuid { get; set; }
        public string NomeCliente { get; set; }
        public bool Anulado { get; set; }

        /// <summary>
        /// Every string starts empty instead of null, and the date starts at 1 January 1900. The
        /// receipt list starts empty and ready for adds.
        /// </summary>
        public DetalheDocPendendes()
        {
            TipoDoc = "";
            Serie = "";
            NifEntidade = "";
            IdDoc = "";
            DataDoc = new DateTime(1900, 1, 1);
            ListaRecibos = new List<Recibos>();
            LinhaGuid = "";
            NomeCliente = "";
            Anulado=false;
        }

        /// <summary>
        /// The argument Id fills IdDoc and Nif fills NifEntidade. Strings are stored as passed, so
        /// a null argument stays null.
        /// </summary>
        public DetalheDocPendendes(DateTime DataDoc, string Id, string TipoDoc, string Serie, int Numero, double valor, string Nif, string LinhaGuid,string NomeCliente,bool _anulado)
        {
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NifEntidade = Nif;
            this.IdDoc = Id;
            this.Numero = Numero;
            this.DataDoc = DataDoc;
            this.Valor = valor;
            this.LinhaGuid = LinhaGuid;
            this.NomeCliente = NomeCliente;
            this.Anulado = _anulado;
            // Receipts are never passed to this constructor; the list always starts empty and must
            // be filled afterwards.
            this.ListaRecibos = new List<Recibos>();
        }
    }
}
