// Stand-in for the licence check of the invoicing module (GET api/acesso/nif/{NIF}, Primavera and SIGE):
// it always refuses.
namespace Servers
{
    public static class Acesso
    {
        public static void Registar(Servidor servidor)
        {
            servidor.Registar("GET", "api/acesso/nif/{nif}", p => Resposta.Envelope(false, true, "O NIF " + p["nif"] + " não tem acesso ao módulo de faturação"), false);
        }
    }
}
