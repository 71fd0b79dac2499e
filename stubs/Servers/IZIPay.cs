// Stand-in for the IZIPay payments API (GET {IZIPayUrl}pagamentos): answers the payments made to the references of
// the IZIPay account given as the Basic user (the app id), as { "result": [ { referencia { Numero, Id }, data } ] }.
// It answers unpaid: the list is empty until a test records a payment with RegistarPagamento.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Faturacao.ExternalServices.IZIPay;

namespace Servers
{
    public static class IZIPay
    {
        private class PagamentoConta
        {
            public string AppId;
            public IZIPayAPIService.DetalhePagamento Detalhe;
        }

        private static readonly List<PagamentoConta> pagamentos = new List<PagamentoConta>();

        public static void Registar(Servidor s)
        {
            s.Registar("GET", "izipay/pagamentos", p => Pagamentos(p), false);
        }

        /// <summary>Records, on the account appId, a payment of the reference numero (the reference id idReferencia) made at data.</summary>
        public static void RegistarPagamento(string appId, long numero, string idReferencia, DateTime data)
        {
            lock (pagamentos)
                pagamentos.Add(new PagamentoConta
                {
                    AppId = appId,
                    Detalhe = new IZIPayAPIService.DetalhePagamento
                    {
                        referencia = new IZIPayAPIService.Referencia { Numero = numero, Id = idReferencia },
                        data = data.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    }
                });
        }

        private static Resposta Pagamentos(Pedido p)
        {
            lock (pagamentos)
                return Resposta.Json(new IZIPayAPIService.Pagamento { result = pagamentos.Where(x => x.AppId == p.Utilizador).Select(x => x.Detalhe).ToList() });
        }
    }
}
