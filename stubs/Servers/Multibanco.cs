// Stand-in for IFTHENPAY's Multibanco payments service (IfmbWS/IfmbWS.asmx/getPaymentsJson): answers the payments
// of the entity and sub-entity asked made in the date range asked, as a JSON array of Pagamento inside an XML string.
// It answers unpaid: the list is empty until a test records a payment with RegistarPagamento.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Faturacao.ExternalServices.IFTHENPAY;
using Newtonsoft.Json;

namespace Servers
{
    public static class Multibanco
    {
        private const string Formato = "dd-MM-yyyy HH:mm:ss";
        private static readonly List<PagamentosService.Pagamento> pagamentos = new List<PagamentosService.Pagamento>();

        public static void Registar(Servidor s)
        {
            // The client sets the method as "get"; under Mono it reaches HttpListener as "GET".
            s.Registar("GET", "IfmbWS/IfmbWS.asmx/getPaymentsJson", p => Pagamentos(p), false);
        }

        /// <summary>Records a payment of the reference (9 digits, spaces ignored) made at data.</summary>
        public static void RegistarPagamento(string entidade, string subentidade, string referencia, decimal valor, DateTime data)
        {
            lock (pagamentos)
                pagamentos.Add(new PagamentosService.Pagamento
                {
                    Entidade = entidade, SubEntidade = subentidade, Referencia = referencia.Replace(" ", ""), Valor = valor.ToString("0.00", CultureInfo.InvariantCulture),
                    Id = (pagamentos.Count + 1).ToString(), DtHrPagamento = data.ToString(Formato, CultureInfo.InvariantCulture), Processamento = data.ToString(Formato, CultureInfo.InvariantCulture),
                    Terminal = "", Tarifa = "0.00", ValorLiquido = valor.ToString("0.00", CultureInfo.InvariantCulture), CodigoErro = "0", MensagemErro = ""
                });
        }

        private static Resposta Pagamentos(Pedido p)
        {
            var de = DateTime.ParseExact(p.Query["dtHrInicio"], Formato, CultureInfo.InvariantCulture);
            var ate = DateTime.ParseExact(p.Query["dtHrFim"], Formato, CultureInfo.InvariantCulture);
            List<PagamentosService.Pagamento> lista;
            lock (pagamentos)
                lista = pagamentos.Where(x => x.Entidade == p.Query["entidade"] && (string)x.SubEntidade == p.Query["subentidade"]).Where(x =>
                {
                    var data = DateTime.ParseExact(x.DtHrPagamento, Formato, CultureInfo.InvariantCulture);
                    return data >= de && data <= ate;
                }).ToList();
            var corpo = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"https://www.ifthensoftware.com/\">" + JsonConvert.SerializeObject(lista) + "</string>";
            return new Resposta { Tipo = "text/xml; charset=utf-8", Corpo = Encoding.UTF8.GetBytes(corpo) };
        }
    }
}
