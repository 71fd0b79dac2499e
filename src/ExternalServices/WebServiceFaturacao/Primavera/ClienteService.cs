/*
 * Calls a REST service for customer data through RestSharp. Each method first checks the access
 * data with Utils.TemDadosAcesso, then builds a new client with Basic authentication taken from
 * DadosAcesso.Nif and Secret, and unwraps a ServerRequest envelope from the reply. Failures return
 * null or false and put the reason in Msg. The save methods keep a local link table between
 * IdAluno and the customer code in step, both before and after the remote call. The
 * pending-document queries flag entries whose name is in a local set of uncollectable documents,
 * and GetPendentes also fills in missing IdDoc values from the document history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.WebServiceFaturacao.Clientes;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using System.Net;
using RestSharp;
using RestSharp.Authenticators;
using Faturacao.DBASE.Models.Cliente;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.DBASE.Services.Cliente;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class ClienteService : IClientes
    {
        /// <summary>
        /// The only shared state. It supplies the URL, the credentials and the
        /// UsarProcessoCodCliente flag to every call and is never reassigned after construction.
        /// </summary>
        AcessoServico DadosAcesso;

        public ClienteService(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

        /// <summary>
        /// busca informacao dos clientes pelos codigos, externos
        /// </summary>
        /// <param name="Lids">lista de ids, para procurar</param>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <returns>lista de clientes</returns>
        public List<DadosCliente> GetClientesListaIds(List<string> Lids, out string Msg)
        {
            // Checked before any network work. On failure the method returns null with a reason,
            // so callers must tell null (failure) apart from an empty result.
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            var cliente = new RestClient(DadosAcesso.WsUrl);

            // The ids travel as a JSON array in the POST body rather than in the path, unlike the
            // single lookups below.
            var request = new RestRequest("api/Primavera/Clientes/Get/Lista", Method.POST);
            cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            request.RequestFormat = DataFormat.Json;
            request.AddBody(Lids);

            IRestResponse<ServerRequest<List<DadosCliente>>> Res = cliente.Execute<ServerRequest<List<DadosCliente>>>(request);

            // Any status other than 200 returns null with the HTTP status description as Msg. This
            // includes the zero status RestSharp reports when no response arrives. The envelope's
            // own Message is read only after a 200.
            if (Res.StatusCode != HttpStatusCode.OK)
            {
                Msg = Res.StatusDescription;
                return null;
            }

            // Data is null when the body could not be deserialized into the envelope type, even
            // though the status was 200.
            if (Res.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            // Msg takes the server's Message even on success, so a non-empty Msg alone does not
            // mean failure. Dados may still be null here.
            Msg = Res.Data.Message;
            return Res.Data.Dados;
        }

        /// <summary>
        /// Informacao do cliente para o codigo externo
        /// </summary>
        /// <param name="Cod">codigo do cliente</param>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <returns>objecto DadosCliente</returns>
        public DadosCliente GetCliente(string Cod, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            var cliente = new RestClient(DadosAcesso.WsUrl);

            // Cod is appended directly as the last path segment. GetClienteNif and RemoveCliente
            // build their paths from their argument in the same way.
            var request = new RestRequest("api/Primavera/Clientes/" + Cod, Method.GET);
            cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            IRestResponse<ServerRequest<DadosCliente>> Res = cliente.Execute<ServerRequest<DadosCliente>>(request);

            if (Res.StatusCode != HttpStatusCode.OK)
            {
                Msg = Res.StatusDescription;
                return null;
            }

            if (Res.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = Res.Data.Message;
            return Res.Data.Dados;
        }

        /// <summary>
        /// Informacao do cliente para o NIF
        /// </summary>
        /// <param name="Nif">nif do cliente</param>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <returns>objecto DadosCliente</returns>
        public DadosCliente GetClienteNif(string Nif, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            var cliente = new RestClient(DadosAcesso.WsUrl);

            // The "cf/" segment separates the lookup by NIF from the lookup by code under the same
            // base path.
            var request = new RestRequest("api/Primavera/Clientes/cf/" + Nif, Method.GET);
            cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            IRestResponse<ServerRequest<DadosCliente>> Res = cliente.Execute<ServerRequest<DadosCliente>>(request);

            if (Res.StatusCode != HttpStatusCode.OK)
            {
                Msg = Res.StatusDescription;
                return null;
            }

            if (Res.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = Res.Data.Message;
            return Res.Data.Dados;
        }

        /// <summary>
        /// adiciona um cliente
        /// </summary>
        /// <param name="Cliente">dados do cliente</param>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <returns>objecto DadosCliente</returns>
        public DadosCliente GuardarCliente(DadosCliente Cliente, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            // This is the local database service, a different type from the class it sits in
            // despite the shared name.
            Faturacao.DBASE.Services.Cliente.ClienteService clienteServ = new Faturacao.DBASE.Services.Cliente.ClienteService();

            AlunoCliente ligaAlunoCli = null;
            // The link handling runs only for customers tied to a student id. Others go straight
            // to the remote call.
            if (Cliente.IdAluno > 0)
            {
                //Se Devemos gravar o numero do proceso como codigo do cliente
                if (DadosAcesso.UsarProcessoCodCliente && Cliente.NumProcesso > 0)
                {
                    // Example: with the flag on and NumProcesso 1234, CodCliAtribuir becomes
                    // "1234". With NumProcesso 0 it is left untouched.
                    Cliente.CodCliAtribuir = Cliente.NumProcesso.ToString();
                }

                ligaAlunoCli = clienteServ.GetClienteIdAluno(Cliente.IdAluno);

                // With no existing link, one is saved before the remote call using the current
                // CodEntidade, which may be empty. The link therefore exists even if the remote
                // save later fails.
                if (ligaAlunoCli == null)
                {
                    ligaAlunoCli = new AlunoCliente(0, Cliente.IdAluno, Cliente.CodEntidade);
                    ligaAlunoCli = clienteServ.SaveClienteAluno(ligaAlunoCli, "GuardarCliente()");
                }

                // An empty code is filled from the link, so resubmitting a known student targets
                // the same remote customer.
                if (string.IsNullOrEmpty(Cliente.CodEntidade))
                {
                    Cliente.CodEntidade = ligaAlunoCli.Codigo;
                }
            }

            Msg = "";

            var cliente = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest("api/Primavera/Clientes/Novo", Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddBody(Cliente);

            cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            IRestResponse<ServerRequest<DadosCliente>> Res = cliente.Execute<ServerRequest<DadosCliente>>(request);

            if (Res.StatusCode != HttpStatusCode.OK)
            {
                Msg = Res.StatusDescription;
                return null;
            }

            if (Res.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }            

            //atualiza o cliente na tabela alunocliente
            if (ligaAlunoCli != null && ligaAlunoCli.IdAluno > 0 && Res.Data.Dados != null && ligaAlunoCli.Codigo != Res.Data.Dados.CodEntidade)
            {
                clienteServ.AtualizaCodigoClienteAluno(ligaAlunoCli.IdAluno, Res.Data.Dados.CodEntidade, "GuardarCliente()");
            }

            Msg = Res.Data.Message;
            return Res.Data.Dados;
        }

        /// <summary>
        /// elimina um cliente atraves do NIF
        /// </summary>
        /// <param name="Nif">NIF do cliente</param>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <returns>true se o cliente foi eliminado</returns>
        public bool RemoveCliente(string Nif, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }

            Msg = "";

            var cliente = new RestClient(DadosAcesso.WsUrl);

            // DELETE on the same path shape that GetCliente reads, but keyed here by Nif.
            var request = new RestRequest("api/Primavera/Clientes/" + Nif, Method.DELETE);
            cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            IRestResponse<ServerRequest<String>> Res = cliente.Execute<ServerRequest<String>>(request);

            if (Res.StatusCode != HttpStatusCode.OK)
            {
                Msg = Res.StatusDescription;
                return false;
            }

            if (Res.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return false;
            }

            Msg = Res.Data.Message;

            // The result is the envelope's Success flag, so a 200 reply can still yield false,
            // with the reason in Msg.
            return Res.Data.Success;
        }

        /// <summary>
        /// obtem os valores em divida do cliente
        /// </summary>
        /// <param name="Nif">NIF do cliente</param>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <returns>lista de documentos pendentes</returns>
        public List<DocumentosPendentes> GetPendentesCliente(string Nif, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            var cliente = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest("api/Primavera/Clientes/Pendentes/" + Nif, Method.GET);
            cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            IRestResponse<ServerRequest<List<DocumentosPendentes>>> Res = cliente.Execute<ServerRequest<List<DocumentosPendentes>>>(request);

            if (Res.StatusCode != HttpStatusCode.OK)
            {
                Msg = Res.StatusDescription;
                return null;
            }

            if (Res.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = Res.Data.Message;
            
            // A missing payload becomes an empty list, unlike the failure paths above, which
            // return null.
            if (Res.Data.Dados == null)
            {
                return new List<DocumentosPendentes>();
            }

            List <DocumentosPendentes> lstPendentes = Res.Data.Dados;

            // verifica os documentos incobraveis
            if (lstPendentes.Count>0)
            {
                DocumentosGeralService documentosServ = new DocumentosGeralService();
                // The set of uncollectable document names is loaded once per call. Each pending
                // entry whose Documento is in the set gets Incobravel = true; the others keep
                // their value.
                HashSet<string> hIncobraveis = documentosServ.GetNomesDocsIncobraveis();
                foreach (var documento in lstPendentes)
                {
                    if (hIncobraveis.Contains(documento.Documento))
                    {
                        documento.Incobravel = true;
                    }
                }
            }
            return lstPendentes;
        }

        /// <summary>
        /// obtem os valores em todas as listas de dividas
        /// </summary>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <param name="DataInicio">data de inicio</param>
        /// <param name="ate">data limite</param>
        /// <returns>lista de documentos pendentes</returns>
        public List<DocumentosPendentes> GetPendentes(out string Msg, DateTime DataInicio, DateTime ate)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            var cliente = new RestClient(DadosAcesso.WsUrl);

            // The end date goes in the path as yyyy-MM-dd, while both the start and end dates are
            // also sent as headers in yyyyMMdd form.
            string param = ate.ToString("yyyy-MM-dd");

            var request = new RestRequest("api/Primavera/Clientes/PendentesData/" + param, Method.GET);
            cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            request.AddHeader("datainicio", DataInicio.ToString("yyyyMMdd"));
            request.AddHeader("datafim", ate.ToString("yyyyMMdd"));

            IRestResponse<ServerRequest<List<DocumentosPendentes>>> Res = cliente.Execute<ServerRequest<List<DocumentosPendentes>>>(request);

            if (Res.StatusCode != HttpStatusCode.OK)
            {
                Msg = Res.StatusDescription;
                return null;
            }

            if (Res.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = Res.Data.Message;

            if (Res.Data.Dados == null)
            {
                return new List<DocumentosPendentes>();
            }

            List<DocumentosPendentes> lstPendentes = Res.Data.Dados;

            // verifica os documentos incobraveis
            if (lstPendentes.Count > 0)
            {
                DocumentosGeralService documentosServ = new DocumentosGeralService();
                HashSet<string> hIncobraveis = documentosServ.GetNomesDocsIncobraveis();
                foreach (var documento in lstPendentes)
                {
                    if (hIncobraveis.Contains(documento.Documento))
                    {
                        documento.Incobravel = true;
                    }
                }
                // Only this method fills missing document ids; GetPendentesCliente returns its
                // entries as received.
                AtribuiIdsPendentesSemIdDoc(lstPendentes);
            }
            return lstPendentes;
        }

        /// <summary>
        /// atribui o id dos documentos pendentes que o nao venha preenchido
        /// </summary>
        /// <param name="lst">Lista de todos os documentos pendentes</param>
        public void AtribuiIdsPendentesSemIdDoc(List<DocumentosPendentes> lst)
        {
            if (lst == null || lst.Count == 0)
            {
                return;
            }

            // The earliest and latest document dates across the whole list bound the history
            // search. The list is non-empty here, so Min and Max have values.
            List<DateTime> lstDatasEmissao = lst.Select(x => x.DataDoc).Distinct().ToList();
            DateTime menorData = lstDatasEmissao.Min();
            DateTime maiordata = lstDatasEmissao.Max();
            //Tipos de documento no conjunto da lista
            List<string> lstTipoDoc = lst.Where(x => !string.IsNullOrEmpty(x.TipoDoc)).Select(y => y.TipoDoc).Distinct().ToList();
            if (lstTipoDoc.Count == 0)
            {
                lstTipoDoc = null;
            }
            //CLientes da lista, se nao tiver nenhum cliente vai procurar all
            List<string> lstCliente = lst.Where(x => !string.IsNullOrEmpty(x.CodEntidade)).Select(y => y.CodEntidade).Distinct().ToList();

            //Nao pode levar muitos clientes no filtro
            if (lstCliente.Count > 500)
            {
                lstCliente.Clear();
            }
            //será para desprezar a data de vencimento na pesquisa porque temos clientes na lista
            bool despVencData = lstCliente.Count == 0;

            // The upper date bound is one day past the latest document date, and the search is run
            // by document date.
            DadosFiltro fil = new DadosFiltro(lstCliente, menorData, maiordata.AddDays(1), despVencData, lstTipoDoc, null, DadosFiltro.DataPesquisa.DataDoc);

           
            WsFaturacaoDocumentosV2 wsDocServ = new WsFaturacaoDocumentosV2(DadosAcesso);

            string msg = "";
            List<DocumentosHistorico> lstHisto = wsDocServ.GetDocumentosHistorico(ref msg, fil);

            Dictionary<string, string> hashDoc = new Dictionary<string, string>();

            foreach (var item in lstHisto)
            {
                // The key is type, series and number joined by underscores, e.g. "FT_A_12". A
                // later history entry with the same key overwrites an earlier one.
                hashDoc[item.TipoDoc + "_" + item.Serie + "_" + item.NumDoc] = item.Iddoc;
            }

            foreach (var item in lst)
            {
                // Only entries with a null or empty IdDoc are touched. Existing ids are kept, and
                // entries with no matching key stay empty.
                if (string.IsNullOrEmpty(item.IdDoc))
                {
                    // Built the same way as the history key, but from Numero instead of NumDoc, so
                    // both must hold the same number for a match.
                    string chave = item.TipoDoc + "_" + item.Serie + "_" + item.Numero;
                    if (hashDoc.ContainsKey(chave))
                    {
                        item.IdDoc = hashDoc[chave];
                    }
                }
            }

        }

        /// <summary>
        /// obtem a lista de todos os clientes
        /// </summary>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <returns>lista de clientes</returns>
        public List<DadosCliente> GetListaClientes(out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";
            
            var cliente = new RestClient(DadosAcesso.WsUrl);

            // Returns the full customer list in one request, with no paging on this side.
            var request = new RestRequest("api/Primavera/Clientes", Method.GET);
            cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            IRestResponse<ServerRequest<List<DadosCliente>>> Res = cliente.Execute<ServerRequest<List<DadosCliente>>>(request);

            if (Res.StatusCode != HttpStatusCode.OK)
            {
                Msg = Res.StatusDescription;
                return null;
            }

            if (Res.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = Res.Data.Message;

            // As in the other list queries, a missing payload becomes an empty list, while
            // failures return null.
            if (Res.Data.Dados == null)
            {
                return new List<DadosCliente>();
            }

            return Res.Data.Dados;            
        }

        /// <summary>
        /// obtem a lista de todos os clientes de forma simplificada
        /// </summary>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <returns>lista de clientes simplificados</returns>
        public List<ClienteSimplificado> GetListaClientesSimples(out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            var cliente = new RestClient(DadosAcesso.WsUrl);

            // Same flow as GetListaClientes against the "simples" resource, with the reply
            // deserialized into ClienteSimplificado items.
            var request = new RestRequest("api/Primavera/Clientes/simples", Method.GET);
            cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            IRestResponse<ServerRequest<List<ClienteSimplificado>>> Res = cliente.Execute<ServerRequest<List<ClienteSimplificado>>>(request);

            if (Res.StatusCode != HttpStatusCode.OK)
            {
                Msg = Res.StatusDescription;
                return null;
            }

            if (Res.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = Res.Data.Message;

            if (Res.Data.Dados == null)
            {
                return new List<ClienteSimplificado>();
            }

            return Res.Data.Dados;
        }

        /// <summary>
        /// guarda uma lista de varios clientes em termos de infactus
        /// </summary>
        /// <param name="LstClientes">lista de clientes a guardar</param>
        /// <param name="Msg">mensagem de erro no processamento</param>
        /// <returns>lista de clientes guardados</returns>
        public List<DadosCliente> GuardarListaClientes(List<DadosCliente> LstClientes, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Faturacao.DBASE.Services.Cliente.ClienteService clienteServ = new Faturacao.DBASE.Services.Cliente.ClienteService();

            // Only student-linked customers are prepared here, but every customer in LstClientes
            // is still sent to the service below.
            List<DadosCliente> lstTrabalho = LstClientes.FindAll(x => x.IdAluno > 0);
            List<int> lstIdAlunos = lstTrabalho.Select(x => x.IdAluno).Distinct().ToList();
            // All existing links for the distinct student ids are fetched in one call. The
            // dictionary reflects the state before the save and is not updated during the loop.
            Dictionary<int, AlunoCliente> dicAluno = clienteServ.GetDicIdAlunoCliente(lstIdAlunos);

            foreach (var cliente in lstTrabalho)
            {   //Se devemos usar o numero do processo como codigo do cliente
                if (DadosAcesso.UsarProcessoCodCliente && cliente.NumProcesso > 0)
                {
                    cliente.CodCliAtribuir = cliente.NumProcesso.ToString();
                }

                // The code is filled from a link only when it is empty. Unlike GuardarCliente, no
                // link is created before the remote call; links for new students are created from
                // the response instead.
                if (string.IsNullOrEmpty(cliente.CodEntidade) && dicAluno.ContainsKey(cliente.IdAluno))
                {
                    AlunoCliente ligaAlunoCli = dicAluno[cliente.IdAluno];
                    cliente.CodEntidade = ligaAlunoCli.Codigo;
                }
            }


            // Customers are sent in chunks from Utils.GetSplittedList with a size of 100, one POST
            // per chunk.
            var LstSplit = Faturacao.Helpers.Utils.GetSplittedList(LstClientes, 100);
            List<DadosCliente> LstRetorno = new List<DadosCliente>();
            Msg = "";

            foreach (var LstParcial in LstSplit)
            {
                var cliente = new RestClient(DadosAcesso.WsUrl);

                var request = new RestRequest("api/Primavera/Clientes/gravar/Lista", Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddBody(LstParcial);

                cliente.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

                IRestResponse<ServerRequest<List<DadosCliente>>> Res = cliente.Execute<ServerRequest<List<DadosCliente>>>(request);

                // A failed chunk stops the loop without returning null. Chunks already saved stay
                // in LstRetorno with their links updated, and Msg holds the failure reason.
                if (Res.StatusCode != HttpStatusCode.OK)
                {
                    Msg = Res.StatusDescription;
                    break;
                }

                if (Res.Data == null)
                {
                    Msg = "Erro ao Processar Pedido";
                    break;
                }

                // Msg is overwritten by each chunk, so only the last processed chunk's message
                // remains.
                Msg = Res.Data.Message;
                if (Res.Data.Dados != null)
                {
                    // Only returned customers with a student id take part in link upkeep; the rest
                    // are just added to the result.
                    var lstDados = Res.Data.Dados.FindAll(x => x.IdAluno>0);                   
                    foreach (var item in lstDados)
                    {                        
                        if (dicAluno.ContainsKey(item.IdAluno))
                        {
                            // A stored link is rewritten only when the server's code differs from
                            // it.
                            if (dicAluno[item.IdAluno].Codigo != item.CodEntidade)
                            {   //Atualiza a ligacao
                                clienteServ.AtualizaCodigoClienteAluno(item.IdAluno, item.CodEntidade, "GuardarListaClientes()");
                            }
                        }
                        else
                        {   //adiciona uma ligacao do cliente com o aluno
                            // Students with no link before the save get a new one, using the code
                            // the server returned.
                            AlunoCliente model = new AlunoCliente(0, item.IdAluno, item.CodEntidade);
                            clienteServ.SaveClienteAluno(model, "GuardarListaClientes()");
                        }
                    }

                    LstRetorno.AddRange(Res.Data.Dados);
                }
            }

            // Holds the customers returned by every successful chunk, in send order. It can be
            // empty but is not null on this path.
            return LstRetorno;
        }
    }
}
