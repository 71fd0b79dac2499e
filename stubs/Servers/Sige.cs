// Stand-in for the SIGE web API of the invoicing system (FaturacaoAPI/..., answers in SIGEResponse<T> with no outer
// envelope), over the same in-memory invoicing system as the Primavera routes.
using System;

namespace Servers
{
    public static partial class Sige
    {
        private const string Api = "FaturacaoAPI/";

        public static void Registar(Servidor s)
        {
            RegistarDocumentos(s);
            RegistarTabelas(s);
        }

        static partial void RegistarDocumentos(Servidor s);
        static partial void RegistarTabelas(Servidor s);

        /// <summary>Answers what f gives from the caller's invoicing system, as SIGEResponse.</summary>
        public static Resposta Com(Pedido p, Func<Faturador, object> f)
        {
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
                return Ok(f(faturador));
        }

        public static Resposta Ok(object valor, string mensagem = "")
        {
            return Resposta.Json(new { Ok = true, Message = mensagem, Value = valor });
        }

        /// <summary>A refusal, as SIGEResponse.</summary>
        public static Resposta Erro(string mensagem)
        {
            return Resposta.Json(new { Ok = false, Message = mensagem, Value = (object)null });
        }
    }
}
