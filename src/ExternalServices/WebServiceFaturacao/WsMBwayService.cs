/*
 * Calls the MB WAY endpoints at the base URL taken from settings. SetPedido posts a payment
 * request and GetEstadoPedidos posts a status query for a list of request ids. Each one serializes
 * an anonymous object to JSON and returns the deserialized Data from RestSharp. GetReferenciaMBWay
 * builds the reference text that identifies a document.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using Newtonsoft.Json;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
    public class WsMBwayService
    {
        /// <summary>
        /// Channel code sent in both request bodies.
        /// </summary>
        public const string CANAL = "03";
        public static string MBWAY_BASE_URL { get { return Properties.Settings.Default.MBWayUrl; } }
        public const string CHAVE_ANTI_PHISHING = "YOUR_ANTI_PHISHING_KEY";

        public MBWayRespPedido SetPedido(string key, string telemovel, string referencia, double valor)
        {
            var client = new RestClient(MBWAY_BASE_URL);
            var request = new RestRequest("SetPedidoJSON", Method.POST);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("content-type", "application/json");

            var obj = new {
                mbWayKey = key
                ,canal = CANAL
                ,referencia = referencia
                ,valor = valor.ToString("0.00").Replace(",", ".")
                ,nrTlm = telemovel
                ,email = ""
                ,descricao = referencia
            };

            string json = JsonConvert.SerializeObject(obj);

            request.AddParameter("application/json", json, ParameterType.RequestBody);

            var respSet = client.Execute<MBWayRespPedido>(request);

            // Data is null when the call fails or the response does not deserialize, so callers
            // have to check it.
            return respSet.Data;
        }

        //IFTHENPAY - EstadoPedidosJSON

        public MBWayRespEstado GetEstadoPedidos(string key, List<string> lstIdsPagamento)
        {
            var client = new RestClient(MBWAY_BASE_URL);
            var request = new RestRequest("EstadoPedidosJSON", Method.POST);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("content-type", "application/json");
            var obj = new { mbWayKey = key, canal = CANAL, idsPedido=lstIdsPagamento };
            string json = JsonConvert.SerializeObject(obj);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            var respEstado = client.Execute<MBWayRespEstado>(request);

            return respEstado.Data;
        }

        public static string GetReferenciaMBWay(string tipoDocumento, string serie, int numero)
        {
            // The leading length marks where the type ends: type FT, series A and number 15 give
            // 2FTAN15.
            return tipoDocumento.Length + tipoDocumento + serie + "N" + numero;
        }

        //ORDERID - TAMANHO DO TIPO DOCUMENTO, TIPO DE DOCUMENTO, SERIE E NUMERO!
    }
}
