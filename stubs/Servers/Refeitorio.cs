// Stand-in for the SIGE canteen SOAP service (refeitorio/{escola}/WSRefeitorio.asmx, SOAP 1.2, methods
// GetTotaisRefeicoesByDia and GetAllRefeitorio of namespace http://tempuri.org/): it answers the canteens and the
// meals of the day asked that a test or a caller recorded for that school with RegistarRefeitorio and
// RegistarRefeicoes. The token header is not checked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Servers
{
    public static class Refeitorio
    {
        private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";

        private class Refeicao
        {
            public string Escola;
            public DateTime Dia;
            public long Processo, RefeitorioID;
            public int Marcadas, Consumidas;
            public bool Multa;
        }

        private static readonly object bloqueio = new object();
        private static readonly List<Refeicao> refeicoes = new List<Refeicao>();
        private static readonly Dictionary<string, SortedDictionary<int, string>> refeitorios = new Dictionary<string, SortedDictionary<int, string>>();

        public static void Registar(Servidor s)
        {
            s.Registar("POST", "refeitorio/{escola}/WSRefeitorio.asmx", p => Tratar(p["escola"], p.Corpo), false);
        }

        /// <summary>The address of the school's canteen service on the server, for new Services.SIGEservice(endereco).</summary>
        public static string Endereco(Servidor s, string escola)
        {
            return s.Url + "refeitorio/" + escola + "/WSRefeitorio.asmx";
        }

        /// <summary>Records a canteen of the school (a repeated id takes the new name).</summary>
        public static void RegistarRefeitorio(string escola, int id, string nome)
        {
            lock (bloqueio)
            {
                if (!refeitorios.ContainsKey(escola))
                    refeitorios[escola] = new SortedDictionary<int, string>();
                refeitorios[escola][id] = nome;
            }
        }

        /// <summary>Records one line of a day's totals: meals booked and eaten by a student in a canteen, with or without a fine.</summary>
        public static void RegistarRefeicoes(string escola, DateTime dia, long processo, long refeitorio, int marcadas, int consumidas, bool multa)
        {
            lock (bloqueio)
                refeicoes.Add(new Refeicao { Escola = escola, Dia = dia.Date, Processo = processo, RefeitorioID = refeitorio, Marcadas = marcadas, Consumidas = consumidas, Multa = multa });
        }

        private static Resposta Tratar(string escola, string corpo)
        {
            var metodo = XDocument.Parse(corpo).Root.Element(Soap + "Body").Elements().First();
            object resultado;
            lock (bloqueio)
            {
                if (metodo.Name == Tempuri + "GetTotaisRefeicoesByDia")
                {
                    var dia = DateTime.ParseExact(metodo.Element(Tempuri + "Data").Value, "yyyy-MM-dd", null);
                    resultado = refeicoes.Where(r => r.Escola == escola && r.Dia == dia).Select(r => new XElement(Tempuri + "WSTotaisRefeicao",
                        new XElement(Tempuri + "Processo", r.Processo), new XElement(Tempuri + "RefeitorioID", r.RefeitorioID),
                        new XElement(Tempuri + "Marcadas", r.Marcadas), new XElement(Tempuri + "Consumidas", r.Consumidas),
                        new XElement(Tempuri + "IsMulta", r.Multa ? "true" : "false"))).ToList();
                }
                else if (metodo.Name == Tempuri + "GetAllRefeitorio")
                {
                    SortedDictionary<int, string> daEscola;
                    refeitorios.TryGetValue(escola, out daEscola);
                    resultado = (daEscola ?? new SortedDictionary<int, string>()).Select(r => new XElement(Tempuri + "WSRefeitorio",
                        new XElement(Tempuri + "ID", r.Key), new XElement(Tempuri + "Nome", r.Value))).ToList();
                }
                else
                    return Envelope(new XElement(Soap + "Fault", new XElement(Soap + "Reason", new XElement(Soap + "Text", "Método desconhecido: " + metodo.Name.LocalName))), 500);
            }
            var nome = metodo.Name.LocalName;
            return Envelope(new XElement(Tempuri + (nome + "Response"), new XElement(Tempuri + (nome + "Result"), resultado)), 200);
        }

        private static Resposta Envelope(XElement conteudo, int estado)
        {
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", conteudo));
            return new Resposta { Estado = estado, Tipo = "application/soap+xml; charset=utf-8", Corpo = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting)) };
        }
    }
}
