/*
 * Carries the outcome of an operation as a success flag plus a message for the caller.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class ResultadoOperacao
    {
        public Boolean Sucesso { get; set; }
        public String Mensagem { get; set; }

        public ResultadoOperacao() { }

        public ResultadoOperacao(Boolean sucesso, String mensagem) {
            Sucesso = sucesso;
            Mensagem = mensagem;
        }
    }
}
