/*
 * Implements the client operations of IClientes against an external web service through WsService.
 * Each call builds a WsService from the stored access data and a relative endpoint, sends GET or
 * POST, and reads a SIGEResponse. It maps the payload between the DadosCliente.SIGE or
 * DocumentosHistorico.SIGE wire shapes and the domain types. Failures are not thrown: methods
 * return null, false or an empty list and pass the service text back through the out Msg.
 * GuardarListaClientes ties the pieces together. It fetches the remote client list, works out
 * which local clients are new or changed, and posts only those in packets.
 */
using System;
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;
using System.Data;
using System.Linq;
using System.Web;
using Faturacao.ExternalServices;
using Faturacao.DAL;
using ServiceStack.OrmLite;
using Faturacao.Helpers;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.ExternalServices.WebServiceFaturacao.Clientes;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    public class ClientesService : IClientes
    {
        /// <summary>
        /// Access data passed into every WsService this class creates.
        /// </summary>
        AcessoServico _dadosAcesso;

        public ClientesService(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        /// <summary>
        /// Downloads the full client list and filters it on this side instead of asking the service
        /// per id. Msg carries whatever GetListaClientes reported.
        /// </summary>
        public List<DadosCliente> GetClientesListaIds(List<string> Lids, out string Msg)
        {
            Msg = "";
            List<ExternalServices.Domain.DadosCliente> res = GetListaClientes(out Msg);
            if (res.Count == 0)
            {
                return res;
            }
            // The filter keeps a remote client when its CodEntidade is in Lids. For example, Lids
            // {"7","9"} keeps the clients coded 7 and 9 and drops the rest. Duplicate ids in Lids
            // have no effect.
            HashSet<string> hashIds = new HashSet<string>(Lids);
            res = res.FindAll(x => { return hashIds.Contains(x.CodEntidade); });

            return res;
        }

        #region Clientes
        public ExternalServices.Domain.DadosCliente GetCliente(string Cod, out string Msg)
        {
            // The code is URL-escaped, and a null code is sent as an empty value.
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/GetClientes?value=" + Uri.EscapeDataString(Cod ?? ""));
            var res = ws.GET_GeralV2<SIGEResponse<List<DadosCliente.SIGE>>>();
            Msg = res.Message;
            // Any missing level of the response, or an empty list, ends in null. Msg still holds
            // the service message.
            if (res.Dados == null || res.Dados.Value == null || res.Dados.Value.Count == 0)
            {
                return null;
            }
            // Only the first returned client is used when several match.
            return res.Dados.Value.First().ToDadosCliente();
        }

        public ExternalServices.Domain.DadosCliente GetClienteNif(string Nif, out string Msg)
        {
            // Uses the same endpoint as GetCliente, with Nif placed in the query as given.
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/GetClientes?value=" + Nif);
            var res = ws.GET_GeralV2<SIGEResponse<List<DadosCliente.SIGE>>>();
            Msg = res.Message;
            if (res.Dados == null || res.Dados.Value == null || res.Dados.Value.Count == 0)
            {
                return null;
            }
            return res.Dados.Value.First().ToDadosCliente();
        }

        /// <summary>
        /// Sends the client as a one-item batch. On success it returns the same instance it was
        /// given; on failure it returns null and Msg holds the reason.
        /// </summary>
        public ExternalServices.Domain.DadosCliente GuardarCliente(ExternalServices.Domain.DadosCliente Cliente, out string Msg)
        {
            Msg = "";
            bool res = GuardarCliente(new List<ExternalServices.Domain.DadosCliente>() { Cliente }, out Msg);
            if (!res)
            {
                return null;
            }
            return Cliente;
        }

        /// <summary>
        /// Converts each client to the wire shape and posts the batch. The service answers with a
        /// list of strings, and any non-empty list counts as a failure.
        /// </summary>
        private bool GuardarCliente(List<ExternalServices.Domain.DadosCliente> lstClientes, out string Msg)
        {
            List<DadosCliente.SIGE> lstSige = new List<DadosCliente.SIGE>();
            foreach (var entidade in lstClientes)
            {
                lstSige.Add(entidade.ToSIGE());
            }

            Msg = "";
            WsService ws = null;
            {
                ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/SaveUtilizador");
            }
            var res = ws.POST_DadosV2<SIGEResponse<List<string>>>(lstSige);
            Msg = res.Message;
            // A response without Dados is a failure; Msg keeps the service message.
            if (res.Dados == null)
            {
                return false;
            }
            if (res.Dados.Value != null && res.Dados.Value.Count > 0)
            {
                // Returned strings are joined one per line, for example ["x","y"] becomes "x" and
                // "y" on separate lines. If they join to an empty string, the outer service
                // message is used instead.
                Msg = String.Join(Environment.NewLine, res.Dados.Value);
                if (Msg.Equals(""))
                {
                    Msg = res.Message;
                }
                return false;
            }

            return true;
        }

        public bool RemoveCliente(string Nif, out string Msg)
        {
            Msg = "";
            return false;
        }

        /// <summary>
        /// An empty or null NIF returns an empty list without a call. Otherwise the client is
        /// looked up by NIF to get its external id, and then only that id's unpaid documents are
        /// requested.
        /// </summary>
        public List<DocumentosPendentes> GetPendentesCliente(string Nif, out string Msg)
        {
            List<DocumentosPendentes> Res = new List<DocumentosPendentes>();
            Msg = "";
            if (string.IsNullOrEmpty(Nif))
            {
                return Res;
            }
            // A lookup that finds no client ends here, with Msg holding the lookup's message.
            var cliente = GetClienteNif(Nif, out Msg);
            if (cliente == null)
            {
                return Res;
            }

            List<long> Lst = new List<long>() { cliente.IDclienteExterno.TryLong() };
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDocumentosPorPagarClientes");
            var response = ws.POST_DadosV2<SIGEResponse<List<DocumentosHistorico.SIGE>>>(Lst);
            Msg = response.Message;
            if (response.Dados == null || response.Dados.Value == null)
            {
                return Res;
            }
            // Msg is overwritten with the inner message once a payload exists, so the outer
            // message is lost on this path.
            Msg = response.Dados.Message;

            foreach (var aux in response.Dados.Value)
            {
                Res.Add(aux.ToDocumentoPendente());
            }

            return Res;
        }

        /// <summary>
        /// Posts a null id list to the same endpoint GetPendentesCliente uses. The date filter runs
        /// locally: a document is kept only when its Data lies between DataInicio and ate, both
        /// ends included.
        /// </summary>
        public List<DocumentosPendentes> GetPendentes(out string Msg, DateTime DataInicio, DateTime ate)
        {
            List<DocumentosPendentes> Res = new List<DocumentosPendentes>();
            Msg = "";
            List<Int64> Lst = null;
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDocumentosPorPagarClientes");
            var response = ws.POST_DadosV2<SIGEResponse<List<DocumentosHistorico.SIGE>>>(Lst);
            Msg = response.Message;
            if (response.Dados == null || response.Dados.Value == null)
            {
                return Res;
            }
            Msg = response.Dados.Message;

            foreach (var aux in response.Dados.Value)
            {
                if (aux.Data >= DataInicio && aux.Data <= ate)
                {
                    Res.Add(aux.ToDocumentoPendente());
                }
            }

            return Res;
        }

        /// <summary>
        /// Fetches every client from the service. On a missing payload it returns an empty list,
        /// which callers cannot tell apart from a service with no clients except through Msg.
        /// </summary>
        public List<ExternalServices.Domain.DadosCliente> GetListaClientes(out string Msg)
        {
            List<ExternalServices.Domain.DadosCliente> Res = new List<ExternalServices.Domain.DadosCliente>();
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/GetClientes");
            var response = ws.GET_GeralV2<SIGEResponse<List<DadosCliente.SIGE>>>();
            Msg = response.Message;
            if (response.Dados == null || response.Dados.Value == null)
            {
                return Res;
            }

            foreach (var aux in response.Dados.Value)
            {
                Res.Add(aux.ToDadosCliente());
            }

            return Res;
        }

        /// <summary>
        /// Same request as GetListaClientes, but keeps only code, name and NIF for each client.
        /// </summary>
        public List<ClienteSimplificado> GetListaClientesSimples(out string Msg)
        {
            List<ClienteSimplificado> Res = new List<ClienteSimplificado>();
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/GetClientes");
            var response = ws.GET_GeralV2<SIGEResponse<List<DadosCliente.SIGE>>>();
            Msg = response.Message;
            if (response.Dados == null || response.Dados.Value == null)
            {
                return Res;
            }
            foreach (var aux in response.Dados.Value)
            {
                Res.Add(new ClienteSimplificado(aux.Codigo, aux.Nome, aux.NIF));
            }

            return Res;
        }

        /// <summary>
        /// Guarda a listagem de clientes no serviço externo
        /// </summary>
        /// <param name="LstClientes">lista de clientes</param>
        /// <param name="Msg">devolve mensagem de erro.</param>
        /// <returns>devolve lista de clientes novos ou alterados</returns>
        public List<ExternalServices.Domain.DadosCliente> GuardarListaClientes(List<ExternalServices.Domain.DadosCliente> LstClientes, out string Msg)
        {
            Msg = "";
            List<ExternalServices.Domain.DadosCliente> LstNovos = new List<ExternalServices.Domain.DadosCliente>();
            // Codes of the incoming clients, used to keep only the matching remote clients below.
            HashSet<string> hashSetCodEntidades = new HashSet<string>(LstClientes.Select(x => x.CodEntidade));

            // If this fetch fails and returns an empty list, every incoming client is treated as
            // new and re-sent.
            List<ExternalServices.Domain.DadosCliente> lstClientesAux = GetListaClientes(out Msg);
            Dictionary<string, ExternalServices.Domain.DadosCliente> dicSIGE = new Dictionary<string, ExternalServices.Domain.DadosCliente>();
            foreach (var aux in lstClientesAux)
            {
                if (hashSetCodEntidades.Contains(aux.CodEntidade))
                {
                    // Indexes the remote clients by code; with duplicate remote codes the last one
                    // wins.
                    dicSIGE[aux.CodEntidade] = aux;
                }
            }

            foreach (var entidade in LstClientes)
            {
                if (!dicSIGE.ContainsKey(entidade.CodEntidade))
                {
                    LstNovos.Add(entidade);
                    continue;
                }

                DadosCliente clienteSIGE = dicSIGE[entidade.CodEntidade];
                // A client that exists remotely is sent only when DadosDiferentes reports a
                // change.
                if (entidade.DadosDiferentes(clienteSIGE))
                {
                    LstNovos.Add(entidade);
                }
                // The remote external id is copied onto the caller's object after the comparison,
                // so existing clients come back carrying the service's id; new ones are left
                // unchanged.
                entidade.IDclienteExterno = clienteSIGE.IDclienteExterno;
            }

            if (LstNovos.Count > 0)
            {
                List<List<ExternalServices.Domain.DadosCliente>> List = new List<List<ExternalServices.Domain.DadosCliente>>();
                // Batches of at most 100 clients. For example, 80 changed clients go as one
                // packet, while more than 100 are split by GetSplittedList.
                int SizePerPacket = 100;
                if (LstNovos.Count > SizePerPacket)
                {
                    List = LstNovos.GetSplittedList(SizePerPacket);
                }
                else
                {
                    List.Add(LstNovos);
                }
                string MsgErros = "";
                foreach (var aux in List)
                {
                    // Each refused packet adds its message to Msg, one per line. The returned list
                    // holds every client that was sent, whether or not its save worked.
                    if (!GuardarCliente(aux, out Msg))
                        MsgErros += Msg + Environment.NewLine;
                }
                // Msg ends up as only the failed packets' messages with the trailing newline
                // removed, or empty when every packet succeeded. When nothing needed sending, Msg
                // keeps the message from GetListaClientes.
                Msg = MsgErros.TrimEnd();
            }
            return LstNovos;
        }
        #endregion
    }
}
