// Stand-in for the remote services that the library calls: starts them on http://127.0.0.1:{port}/ until stopped.
using System;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int porta = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using (var servidor = Servidor.Iniciar(porta))
            {
                Console.WriteLine("A escutar em " + servidor.Url + " (Ctrl+C para parar)");
                var fim = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; fim.Set(); };
                fim.WaitOne();
            }
        }
    }
}
