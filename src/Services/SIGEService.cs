/*
 * Fetches meal-consumption totals and meal-type names from a SOAP 1.2 service at the address given
 * to the constructor. GetRefeicoesSIGE calls InvokeService once per day of a month, drops zero
 * rows and merges rows by process, meal type and fine flag into an APIResponse. Every request
 * comes from CreateSOAPWebRequest, which adds a token header built by SigeAutentication. Replies
 * are parsed as XML by element name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Faturacao.ExternalServices.Domain;


namespace Faturacao.Services
{
    public class SIGEservice
    {
        private string Endereco = "";


        public SIGEservice(string Endereco)
        {
            this.Endereco = Endereco;
        }

        public APIResponse<List<RefeicoesConsumidas>> GetRefeicoesSIGE(int Ano, int Mes)
        {
            // The response starts as a failure with BadRequest and becomes OK with Success true
            // only after every day of the month has been fetched.
            APIResponse<List<RefeicoesConsumidas>> resp = new APIResponse<List<Faturacao.ExternalServices.Domain.RefeicoesConsumidas>>(null, false, "", "", HttpStatusCode.BadRequest);
            List<RefeicoesConsumidas> dados = new List<RefeicoesConsumidas>();
            // DaysInMonth runs before the try, so an invalid year, or a month outside 1 to 12,
            // throws ArgumentOutOfRangeException to the caller instead of being reported in the
            // response.
            int dias = System.DateTime.DaysInMonth(Ano, Mes);

            try
            {
                // One SOAP call is made per day, so a 30-day month sends 30 requests one after
                // another, and a failure on any day abandons the whole month.
                for (int dia = 1; dia <= dias; dia++)
                {
                    var date = new DateTime(Ano, Mes, dia);
                    dados.AddRange(InvokeService(date.ToString("yyyy-MM-dd")));
                }

                //REMOVE AS REFEIÇÕES COM 0 MARCAÇÕES
                dados.RemoveAll(x => x.consumidas == 0);

                //SOMA AS MULTAS COM AS NORMAIS
                Dictionary<string, RefeicoesConsumidas> refeicoes = new Dictionary<string, RefeicoesConsumidas>();

                foreach (var refe in dados)
                {
                    // For example, process 123, meal type 4 and no fine give the key
                    // "123#4#False". Two days with 2 and 1 meals for that key merge into one entry
                    // with 3, while the same meals with a fine stay separate.
                    string key = refe.processo + "#" + refe.TipoRefeicaoID + "#" + refe.ComMulta;
                    if (!refeicoes.ContainsKey(key))
                    {
                        // A new object is stored for each key, so the running sum does not change
                        // the rows read from the service.
                        refeicoes.Add(key, new RefeicoesConsumidas(refe.processo, refe.consumidas, refe.TipoRefeicaoID, refe.ComMulta));
                    }
                    else
                    {
                        refeicoes[key].consumidas = refeicoes[key].consumidas + refe.consumidas;
                    }
                }

                dados = refeicoes.Values.ToList();

                resp.Dados = dados;
                resp.StatusCode = HttpStatusCode.OK;
                resp.Success = true;
            }
            catch (Exception e)
            {
                resp.Message = e.Message;
                // Any failure, whether network or XML parsing, lands here: Dados stays null, and
                // the message and full exception text go back to the caller.
                resp.Details = e.ToString();
            }

            return resp;
        }

        /// <summary>
        /// Posts one GetTotaisRefeicoesByDia request for a date written as yyyy-MM-dd and turns
        /// each WSTotaisRefeicao element of the reply into a RefeicoesConsumidas.
        /// </summary>
        public List<RefeicoesConsumidas> InvokeService(string Data)
        {
            List<RefeicoesConsumidas> resultado = new List<RefeicoesConsumidas>();

            HttpWebRequest request = CreateSOAPWebRequest();
            XmlDocument SOAPReqBody = new XmlDocument();

            //SOAP Body Request
            SOAPReqBody.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>
            <soap12:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap12=""http://www.w3.org/2003/05/soap-envelope"">
            <soap12:Body>
            <GetTotaisRefeicoesByDia xmlns=""http://tempuri.org/"">
            <Data>" + Data + @"</Data>
            </GetTotaisRefeicoesByDia>
            </soap12:Body>
            </soap12:Envelope>");

            using (Stream stream = request.GetRequestStream())
            {
                SOAPReqBody.Save(stream);
            }


            //Geting response from request
            using (WebResponse Serviceres = request.GetResponse())
            {
                XmlDocument resp = new XmlDocument();
                // With no resolver, loading the reply does not fetch external DTDs or entities.
                resp.XmlResolver = null;
                using (StreamReader rd = new StreamReader(Serviceres.GetResponseStream()))
                {
                    //reading stream
                    var ServiceResult = rd.ReadToEnd();

                    //loading response in Xmldocument;
                    resp.LoadXml(ServiceResult);

                    XmlNodeList nodeList = resp.GetElementsByTagName("WSTotaisRefeicao");

                    foreach (XmlNode node in nodeList)
                    {
                        // Each of these four child elements must be present and numeric. A missing
                        // one throws NullReferenceException and a bad value throws
                        // FormatException, and either ends the whole call.
                        int consumidas = Convert.ToInt32(node["Consumidas"].InnerText);
                        long processo = Convert.ToInt64(node["Processo"].InnerText);
                        long tipoRefeicao = Convert.ToInt64(node["RefeitorioID"].InnerText);
                        int Marcadas = Convert.ToInt32(node["Marcadas"].InnerText);
                        bool comMulta = false;

                        //node["IsMulta"] CASO ISTO NÃO EXISTA SIGNIFICA QUE NÃO É A VERSÃO NOVA DO SIGE
                        XmlElement isMulta = node["IsMulta"];
                        // Without an IsMulta element, the row keeps comMulta false and the
                        // Marcadas check below is skipped. With one present, Marcadas 0,
                        // Consumidas 2 and IsMulta "false" still end with comMulta true.
                        if (isMulta != null)
                        {
                            string isMu = node["IsMulta"].InnerText;
                            if (!String.IsNullOrEmpty(isMu))
                            {
                                isMu = isMu.ToUpper();
                                // The upper-casing makes the comparison ignore case, so "true",
                                // "True" and "TRUE" all set the flag, and any other text leaves it
                                // false.
                                if (isMu == "TRUE")
                                {
                                    comMulta = true;
                                }
                            }

                            //SE NÃO EXISTIREM MARCAÇÕES MAS EXISTIREM REFEIÇÕES A MULTA É ATIVADA DE QUALQUER DA A MULTA VEIO COMO TRUE OU AINDA NÃO ESTAVA VALIDADO
                            if (Marcadas == 0 && consumidas > 0)
                            {
                                //SIGNIFICA QUE SÃO REFEIÇÕES COM MULTA E O CAMPO NÃO ESTAVA A VIR PREENCHIDO
                                comMulta = true;
                            }
                        }

                        resultado.Add(new RefeicoesConsumidas(processo, consumidas, tipoRefeicao, comMulta));

                    }
                }

                return resultado;
            }
        }

        /// <summary>
        /// Builds a new POST request per call, because an HttpWebRequest can be sent only once. The
        /// SOAP 1.2 content type matches the soap12 envelopes of the bodies.
        /// </summary>
        private HttpWebRequest CreateSOAPWebRequest()
        {
            //Making Web Request
            HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(Endereco);

            Req.ContentType = "application/soap+xml; charset=\"utf-8\"";
            Req.Accept = "text/xml";
            Req.Method = "POST";

            string username = "<USERNAME>";
            string password = "<PASSWORD>";

            // The token is rebuilt for every request, with the current tick count as its
            // timestamp.
            Req.Headers.Add("token", SigeAutentication.GenerateToken(username, password));

            return Req;
        }

        /// <summary>
        /// Calls GetAllRefeitorio and maps each WSRefeitorio ID to its Nome, so a repeated ID keeps
        /// the last name read. The ID is parsed as int and widened to the long key.
        /// </summary>
        public Dictionary<long, string> GetTipoRefeicoes()
        {
            Dictionary<long, string> tipoRefeicoes = new Dictionary<long, string>();

            HttpWebRequest request = CreateSOAPWebRequest();
            XmlDocument SOAPReqBody = new XmlDocument();

            //SOAP Body Request
            SOAPReqBody.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>
            <soap12:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap12=""http://www.w3.org/2003/05/soap-envelope"">
            <soap12:Body>
            <GetAllRefeitorio xmlns=""http://tempuri.org/"" />
            </soap12:Body>
            </soap12:Envelope>");

            using (Stream stream = request.GetRequestStream())
            {
                SOAPReqBody.Save(stream);
            }


            //Geting response from request
            using (WebResponse Serviceres = request.GetResponse())
            {
                XmlDocument resp = new XmlDocument();
                resp.XmlResolver = null;
                using (StreamReader rd = new StreamReader(Serviceres.GetResponseStream()))
                {
                    //reading stream
                    var ServiceResult = rd.ReadToEnd();

                    //loading response in Xmldocument;
                    resp.LoadXml(ServiceResult);

                    XmlNodeList nodeList = resp.GetElementsByTagName("WSRefeitorio");

                    foreach (XmlNode node in nodeList)
                    {
                        int RefeitorioID = Convert.ToInt32(node["ID"].InnerText);
                        string nome = node["Nome"].InnerText;

                        tipoRefeicoes[RefeitorioID] = nome;
                    }
                }

                return tipoRefeicoes;
            }
        }

        // A password fica "salted" com o salt que ta cá em baixo depois é gerado uma hash em SH256 com essa password alterada
        // Depois criamos um token com o username e timestamp e assinamos com a password alterada.
        // finalmente no campos token enviamos uma string com o token + : + username + : + timestamp em base64

        public class SigeAutentication
        {
            /// <summary>
            /// HMAC.Create turns this name into an HMAC-SHA256, used both for the password digest
            /// and for the token signature.
            /// </summary>
            private const string _alg = "HmacSHA256";
            private const string _salt = "<SALT>";

            public static string GenerateToken(string username, string password)
            {
                // The timestamp is Environment.TickCount, the milliseconds since system start,
                // sent as decimal text.
                int timestamp = Environment.TickCount;
                string timestring = timestamp.ToString();

                string everything = String.Join(":", new string[] { username, timestring });
                string hash = "";
                string result = "";

                // The signing key is the UTF-8 bytes of the Base64 text from GetHashedPassword,
                // not the raw digest bytes.
                var signer = HMAC.Create(_alg);
                using (signer)
                {
                    // Setting the password to sign the hash
                    signer.Key = Encoding.UTF8.GetBytes(GetHashedPassword(password));

                    // Computing the hash with the set password
                    signer.ComputeHash(Encoding.UTF8.GetBytes(everything));

                    // Getting the computed hash
                    hash = Convert.ToBase64String(signer.Hash);

                    // Getting the token to send
                    result = String.Join(":", new string[] { username, timestring });
                }
                // Decoded, the header reads as the Base64 signature, the username and the
                // timestamp joined by colons, so user u at tick 500 ends with ":u:500".
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(String.Join(":", new string[] { hash, result })));
            }

            private static string GetHashedPassword(string password)
            {
                // The HMAC input is "password:salt" and its key is the salt alone. The Base64 of
                // the digest is what later keys the token signature.
                string key = String.Join(":", new string[] { password, _salt });
                var hmac = HMAC.Create(_alg);
                using (hmac)
                {
                    hmac.Key = Encoding.UTF8.GetBytes(_salt);
                    hmac.ComputeHash(Encoding.UTF8.GetBytes(key));
                    return Convert.ToBase64String(hmac.Hash);
                }
            }
        }
    }
}
