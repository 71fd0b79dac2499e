// Stand-in for the remote services that the library calls: one HttpListener on 127.0.0.1 that hands each
// request to the route registered for its method and path (the invoicing system, the access check, the
// payment services).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Servers
{
    /// <summary>A request as the routes see it: path parameters, query, headers, body and the Basic user.</summary>
    public class Pedido
    {
        public Dictionary<string, string> Parametros = new Dictionary<string, string>();
        public NameValueCollection Query;
        public NameValueCollection Cabecalhos;
        public string Corpo;
        public string Utilizador;

        public string this[string parametro] { get { return Parametros[parametro]; } }

        public T Ler<T>()
        {
            return JsonConvert.DeserializeObject<T>(Corpo);
        }
    }

    /// <summary>An answer: a status and a JSON body, or raw bytes.</summary>
    public class Resposta
    {
        public int Estado = 200;
        public string Tipo = "application/json";
        public byte[] Corpo = new byte[0];

        public static Resposta Json(object valor, int estado = 200)
        {
            return new Resposta { Estado = estado, Corpo = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(valor)) };
        }

        /// <summary>The Primavera envelope ServerRequest&lt;T&gt;.</summary>
        public static Resposta Envelope(object dados, bool sucesso = true, string mensagem = "", string detalhes = "")
        {
            return Json(new { Dados = dados, Success = sucesso, Message = mensagem, Details = detalhes });
        }

        public static Resposta Bytes(byte[] corpo, string tipo)
        {
            return new Resposta { Corpo = corpo, Tipo = tipo };
        }

        public static Resposta SoEstado(int estado)
        {
            return new Resposta { Estado = estado };
        }
    }

    public class Servidor : IDisposable
    {
        private class Rota
        {
            public string Metodo;
            public string[] Segmentos;
            public bool Autenticada;
            public Func<Pedido, Resposta> Tratar;
        }

        private readonly List<Rota> rotas = new List<Rota>();
        private readonly HttpListener ouvinte = new HttpListener();
        public string Url { get; private set; }

        /// <summary>Starts every stand-in on http://127.0.0.1:{porta}/.</summary>
        public static Servidor Iniciar(int porta)
        {
            var servidor = new Servidor();
            Acesso.Registar(servidor);
            Primavera.Registar(servidor);
            Sige.Registar(servidor);
            MBWay.Registar(servidor);
            Multibanco.Registar(servidor);
            IZIPay.Registar(servidor);
            Refeitorio.Registar(servidor);
            servidor.Url = "http://127.0.0.1:" + porta + "/";
            servidor.ouvinte.Prefixes.Add(servidor.Url);
            servidor.ouvinte.Start();
            new Thread(servidor.Escutar) { IsBackground = true }.Start();
            return servidor;
        }

        /// <summary>A port that nothing listens on now, for the tests.</summary>
        public static int PortaLivre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        /// <summary>
        /// Registers a route. The template's {name} takes one path segment, a last {*name} the rest of the
        /// path. Routes with more fixed segments win. Without Basic credentials an authenticated route answers 401.
        /// </summary>
        public void Registar(string metodo, string modelo, Func<Pedido, Resposta> tratar, bool autenticada = true)
        {
            rotas.Add(new Rota { Metodo = metodo, Segmentos = modelo.TrimEnd('/').Split('/'), Autenticada = autenticada, Tratar = tratar });
        }

        private void Escutar()
        {
            while (ouvinte.IsListening)
            {
                HttpListenerContext contexto;
                try { contexto = ouvinte.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Responder(contexto));
            }
        }

        private void Responder(HttpListenerContext contexto)
        {
            Resposta resposta;
            try
            {
                resposta = Tratar(contexto.Request);
            }
            catch (Exception ex)
            {
                resposta = Resposta.Json(new { Dados = (object)null, Success = false, Message = ex.Message, Details = ex.GetType().FullName }, 500);
            }
            try
            {
                contexto.Response.StatusCode = resposta.Estado;
                contexto.Response.ContentType = resposta.Tipo;
                contexto.Response.ContentLength64 = resposta.Corpo.Length;
                contexto.Response.OutputStream.Write(resposta.Corpo, 0, resposta.Corpo.Length);
                contexto.Response.Close();
            }
            catch (Exception) { }
        }

        private Resposta Tratar(HttpListenerRequest pedidoHttp)
        {
            var caminho = pedidoHttp.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            foreach (var rota in rotas.Where(r => r.Metodo == pedidoHttp.HttpMethod).OrderByDescending(r => r.Segmentos.Count(s => !s.StartsWith("{"))))
            {
                var parametros = Corresponde(rota.Segmentos, caminho);
                if (parametros == null)
                    continue;
                var pedido = new Pedido { Parametros = parametros, Query = pedidoHttp.QueryString, Cabecalhos = pedidoHttp.Headers };
                using (var leitor = new StreamReader(pedidoHttp.InputStream, Encoding.UTF8))
                    pedido.Corpo = leitor.ReadToEnd();
                var autorizacao = pedidoHttp.Headers["Authorization"];
                if (autorizacao != null && autorizacao.StartsWith("Basic "))
                    pedido.Utilizador = Encoding.UTF8.GetString(Convert.FromBase64String(autorizacao.Substring(6))).Split(':')[0];
                if (rota.Autenticada && string.IsNullOrEmpty(pedido.Utilizador))
                    return Resposta.SoEstado(401);
                return rota.Tratar(pedido);
            }
            return Resposta.SoEstado(404);
        }

        private static Dictionary<string, string> Corresponde(string[] modelo, string[] caminho)
        {
            var parametros = new Dictionary<string, string>();
            for (int i = 0; i < modelo.Length; i++)
            {
                if (modelo[i].StartsWith("{*"))
                {
                    parametros[modelo[i].Trim('{', '*', '}')] = string.Join("/", caminho.Skip(i));
                    return parametros;
                }
                if (i >= caminho.Length)
                    return null;
                if (modelo[i].StartsWith("{"))
                    parametros[modelo[i].Trim('{', '}')] = caminho[i];
                else if (!string.Equals(modelo[i], caminho[i], StringComparison.OrdinalIgnoreCase))
                    return null;
            }
            return modelo.Length == caminho.Length ? parametros : null;
        }

        public void Dispose()
        {
            ouvinte.Stop();
            ouvinte.Close();
        }
    }
}
