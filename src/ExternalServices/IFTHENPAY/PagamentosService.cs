/*
 * Fetches IFTHENPAY payments for an entity and subentity over a date range. CreateSOAPWebRequest
 * builds a GET request that carries every filter in the query string. GetPagamentos sends it,
 * strips the XML wrapper around the JSON array in the response, and deserializes that array into
 * Pagamento objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace Faturacao.ExternalServices.IFTHENPAY
{
    public class PagamentosService
    {
        /// <summary>
        /// These four strings are removed from the response exactly as written, so any change in
        /// wrapper text or line endings leaves them in place and the JSON parse then throws.
        /// </summary>
        private const string headerUm = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        private const string headerDois = "<string xmlns=\"https://www.ifthensoftware.com/\">";
        private const string schars = "\r\n";
        private const string footer = "</string>";
        public class Pagamento
        {
            public string Entidade { get; set; }
            public object SubEntidade { get; set; }
            public string Referencia { get; set; }
            public string Valor { get; set; }
            public string Id { get; set; }
            public string DtHrPagamento { get; set; }
            public string Processamento { get; set; }
            public string Terminal { get; set; }
            public string Tarifa { get; set; }
            public string ValorLiquido { get; set; }
            public string CodigoErro { get; set; }
            public string MensagemErro { get; set; }
        }

        public static List<Pagamento> GetPagamentos(string apikey, string entidade, string subEntidade, DateTime de, DateTime ate)
        {
            // A two-character subentity gets a trailing zero, so 12 becomes 120; other lengths
            // pass unchanged, and a null value throws here.
            if (subEntidade.Length == 2)
            {
                subEntidade += "0";
            }
            var request = CreateSOAPWebRequest(apikey, entidade, subEntidade, de, ate);
            var xmlString = "";
            using (WebResponse response = request.GetResponse())
            {
                using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                {
                    xmlString = rd.ReadToEnd();

                    xmlString = xmlString.Replace(headerUm, "");
                    xmlString = xmlString.Replace(headerDois, "");
                    xmlString = xmlString.Replace(schars, "");
                    xmlString = xmlString.Replace(footer, "");

                    // A body that reduces to the JSON null literal leaves res null, and ToList
                    // then throws.
                    var res = JsonConvert.DeserializeObject<Pagamento[]>(xmlString);

                    return res.ToList();
                }
            }
        }

        public static HttpWebRequest CreateSOAPWebRequest(string apikey, string entidade, string subEntidade, DateTime de, DateTime ate)
        {
            // Dates use day-month-year with 24-hour time, for example 05-03-2024 14:30:00, and
            // they are put into the URL without encoding.
            string DtInicio = de.ToString("dd-MM-yyyy HH:mm:ss");
            string DtFim = ate.ToString("dd-MM-yyyy HH:mm:ss");
            //Making Web Request
            string url = Properties.Settings.Default.MultibancoPagamentosUrl;

            // The referencia and valor filters are always sent empty.
            string urlParam = "chavebackoffice=" + apikey + "&entidade=" + entidade + "&subentidade=" + subEntidade
                            + "&dtHrInicio=" + DtInicio + "&dtHrFim=" + DtFim + "&referencia=&valor=";

            var Url = url + "?" + urlParam;

            HttpWebRequest objHttpWebRequest = (HttpWebRequest)HttpWebRequest.Create(Url);

            objHttpWebRequest.Method = "get";

            return objHttpWebRequest;
        }
    }
}
