/*
 * Builds billing documents, credit notes, current-account statements, receipt maps, SEPA
 * direct-debit files and mobile payment requests for a school. It combines the portal database
 * (agendas, sales and settlement documents, payment plans, responsible persons) with a remote
 * billing web service, reached through the WsFaturacaoDocumentos classes and, in one place,
 * directly through RestSharp. Most public methods start by loading access record 1 with
 * AcessoAoServico(...).Get(1); that record carries the web service address and credentials, the
 * school's NIF and the configured series per document type. Several branches change behaviour when
 * that NIF equals one of the class constants. Agenda lines pass through DevLinhasAgendaAgrupada
 * for descriptions and grouping, then through the GeraLista methods into Documento objects, and
 * direct-debit invoices go on through CriaRemessaComBaseDocumentos, the validation methods and the
 * SEPA generators into bank files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RestSharp;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.Helpers;
using Faturacao.Logs;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.API.V1;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Logs.Models;
using System.Data;
using Documento = Faturacao.ExternalServices.Domain.Documento;

namespace Faturacao.Services
{
    /// <summary>
    /// Declares no instance fields, only the NIF constants below, so an instance carries nothing
    /// from one call to the next and methods can be called in any order.
    /// </summary>
    public class FaturacaoService
    {
        /// <summary>
        /// Compared with AcessoServico.Nif to switch on school-specific rules: the account lookup
        /// key in GetCodigosClientesParaContaCorrente, the local statement path in
        /// GetContaCorrenteGeralByNIF, and when observations are blanked in the two GeraLista
        /// methods.
        /// </summary>
        public const string NIFDorbezo = "5417187526";
        /// <summary>
        /// When the access record or the school NIF argument equals this value, ImprimirDocumentos
        /// translates document type codes and GetDocsPrimaveraNaoPresentesAgenda matches agenda
        /// documents by FAC and FAR instead of FA and FR.
        /// </summary>
        public const string NIFMocambique = "600063500";
        public const string NIFGalnozo1 = "999999001";
        public const string NIFGalnozo = "5417150738";
        public const string NIFSaoTome = "600087000";
        public const string NIFSaoTomeTeste1 = "600087001";
        public const string NIFSaoTomeTeste2 = "600087002";
        public const string NIFSaoTomeTeste3 = "600087003";

        public const string NIFIxbeTor = "5417331058";
        /// <summary>
        /// Matching this NIF blanks every observation on generated documents and is the only case
        /// in which GravaEmailResponsaveis does any work.
        /// </summary>
        public const string NIFRalvoVan = "500224226";
        public const string NIFJalsaRa = "501670084";
        public const string NIFLanriRex = "506692663";

        /// <summary>
        /// Retorna uma lista de linhas da agenda agrupadas por linha dependente de nota de crédito ou não.
        /// </summary>
        /// <param name="Agenda"></param>
        /// <param name="LinhasAgenda"></param>
        /// <returns></returns>
        private List<LinhaAgendaAgrupada> DevLinhasAgendaAgrupadaSemNC(Faturacao.DBASE.Models.Agenda.Agenda Agenda, List<LinhaAgenda> LinhasAgenda)
        {
            // One result entry per distinct key, in the order each key first appears in
            // LinhasAgenda.
            List<LinhaAgendaAgrupada> listaRes = new List<LinhaAgendaAgrupada>();
            // The key joins plan, product and the expected billing date's string form with "#", so
            // plan 3 and product 12 give "3#12#" followed by the date text. Lines sharing all
            // three fall into one group, whatever their responsible person.
            List<string> lstChaves = LinhasAgenda.Select(x => x.IdPlano + "#" + x.IdProduto + "#" + x.DataFaturacaoEsperada).Distinct().ToList();

            foreach (string Chave in lstChaves)
            {
                LinhaAgendaAgrupada LinhaAgendaAgrup = new LinhaAgendaAgrupada();
                // The whole list is filtered again for each key, so the work grows with keys times
                // lines.
                List<LinhaAgenda> LinhasAgendaFiltradas = LinhasAgenda.FindAll(x => x.IdPlano + "#" + x.IdProduto + "#" + x.DataFaturacaoEsperada == Chave);
                // Every key came from at least one of these lines, so this branch is not reached
                // with the keys built above.
                if (LinhasAgendaFiltradas.Count == 0)
                {
                    continue;
                }
                // Sorting by IdResponsavel puts the line with the smallest responsible id first,
                // and that line becomes LinhaPrincipal.
                LinhasAgendaFiltradas = LinhasAgendaFiltradas.OrderBy(x => x.IdResponsavel).ToList();
                LinhaAgendaAgrup.LinhaPrincipal = LinhasAgendaFiltradas.FirstOrDefault();
                // Linhas is filled only when the group has several lines or any line has a
                // non-zero IdResponsavel. For example, two lines with the same key fill Linhas
                // with both, and one line with responsible 5 fills it with that line. A single
                // line with responsible 0 leaves Linhas as LinhaAgendaAgrupada initialises it.
                if (LinhasAgendaFiltradas.Count > 1 || LinhasAgendaFiltradas.Exists(x => x.IdResponsavel != 0))
                {
                    LinhaAgendaAgrup.Linhas = LinhasAgendaFiltradas;
                }
                listaRes.Add(LinhaAgendaAgrup);
            }
            return listaRes;
        }

        /// <summary>
        /// Retorna uma lista de linhas da agenda agrupadas por linha dependente de nota de crédito ou não.
        /// </summary>
        /// <param name="Agenda"></param>
        /// <param name="CnnIdent"></param>
        /// <param name="Mocambique"></param>
        /// <returns></returns>
        public List<LinhaAgendaAgrupada> DevLinhasAgendaAgrupada(Faturacao.DBASE.Models.Agenda.Agenda Agenda, string CnnIdent, bool Mocambique)
        {
            // Gathers the external document ids of sales and credit notes so that one batched
            // query can fetch all their descriptions.
            List<string> lstIdsDoc = new List<string>();

            AgendaService AgService = new AgendaService();
            // Reads every line of the agenda from the database; the descriptions set below are
            // changed only in memory.
            List<LinhaAgenda> LinhasAgenda = AgService.GetLinhasAgendas(Agenda.ID);

            // With Mocambique set, every line with a document id is looked up, so descriptions
            // already stored are refreshed too. Otherwise only lines whose description is still
            // empty are looked up.
            if (Mocambique)
            {
                List<LinhaAgenda> LstLaGetAgenda = LinhasAgenda.FindAll(x => !string.IsNullOrEmpty(x.IDdoc));
                lstIdsDoc.AddRange(LstLaGetAgenda.Select(y => y.IDdoc));

                List<LinhaAgenda> LstLaNCAgenda = LinhasAgenda.FindAll(x => !string.IsNullOrEmpty(x.IdDocNC));
                lstIdsDoc.AddRange(LstLaNCAgenda.Select(y => y.IdDocNC));
            }
            else
            {
                List<LinhaAgenda> LstLaGetAgenda = LinhasAgenda.FindAll(x => string.IsNullOrEmpty(x.DescricaoDocumento) && !string.IsNullOrEmpty(x.IDdoc));
                List<LinhaAgenda> LstLaNCAgenda = LinhasAgenda.FindAll(x => string.IsNullOrEmpty(x.DescrNC) && !string.IsNullOrEmpty(x.IdDocNC));

                lstIdsDoc.AddRange(LstLaGetAgenda.Select(y => y.IDdoc));
                lstIdsDoc.AddRange(LstLaNCAgenda.Select(y => y.IdDocNC));
            }

            // Removes duplicates, so an id referenced by several lines is requested only once.
            lstIdsDoc = lstIdsDoc.Distinct().ToList();

            Dictionary<string, DocumentoDeVenda> DcDocumentoDeVenda = new Dictionary<string, DocumentoDeVenda>();
            // Skips the database call when nothing needs a description; the dictionary then stays
            // empty and the loop below changes no line.
            if (lstIdsDoc.Count > 0)
            {
                DocumentosGeralService ServDocGeral = new DocumentosGeralService();
                DcDocumentoDeVenda = ServDocGeral.GetDicIdDocumentoVenda(lstIdsDoc);
            }

            //Fazer a atribuição das descrições dos Docs aqui
            foreach (LinhaAgenda La in LinhasAgenda)
            {
                //Nota de Credito
                if (!string.IsNullOrEmpty(La.IdDocNC) && DcDocumentoDeVenda.ContainsKey(La.IdDocNC))
                {
                    // Lines whose credit document is not in the dictionary keep their current
                    // DescrNC.
                    La.DescrNC = DcDocumentoDeVenda[La.IdDocNC].GetDescricaoDoc();

                }
                //Doc Venda
                if (!string.IsNullOrEmpty(La.IDdoc) && DcDocumentoDeVenda.ContainsKey(La.IDdoc))
                {
                    // Same rule for the sales document: the description comes from GetDescricaoDoc
                    // only when the id was found.
                    La.DescricaoDocumento = DcDocumentoDeVenda[La.IDdoc].GetDescricaoDoc();
                }
            }

            //Linhas geração Normais
            List<LinhaAgendaAgrupada> ListaGeraLinhaAgAgrupadas = DevLinhasAgendaAgrupadaSemNC(Agenda, LinhasAgenda);

            //Linhas Agrupadas das NC
            List<LinhaAgendaAgrupada> ListaNCLinhaAgAgrupadas = DevLinhasAgendaAgrupadaNC(Agenda, LinhasAgenda, DcDocumentoDeVenda);

            //Somar as 2
            ListaGeraLinhaAgAgrupadas.AddRange(ListaNCLinhaAgAgrupadas);


            // Normal groups come first and credit-note groups follow, the latter flagged
            // SaoNotasDeCredito. The description pass above has to run before
            // DevLinhasAgendaAgrupadaNC, because that method copies DescrNC into the lines it
            // creates.
            return ListaGeraLinhaAgAgrupadas;
        }

        private List<LinhaAgendaAgrupada> DevLinhasAgendaAgrupadaNC(Faturacao.DBASE.Models.Agenda.Agenda Agenda, List<LinhaAgenda> LinhasAgenda, Dictionary<string, DocumentoDeVenda> DcIdDoc)
        {
            // A new Agenda carrying the same ID, school year, student and NIF is passed to the
            // grouping in place of the caller's object.
            Faturacao.DBASE.Models.Agenda.Agenda AgendaTemp = new Faturacao.DBASE.Models.Agenda.Agenda(Agenda.ID, Agenda.AnoLetivo, Agenda.IdAluno, Agenda.NIF);
            // Only lines flagged NC produce credit-note lines; if there are none, the method
            // returns an empty list.
            List<LinhaAgenda> LinhasAgNCs = LinhasAgenda.FindAll(x => x.NC);
            List<LinhaAgenda> LinhasAgFaturar = new List<LinhaAgenda>();

            foreach (LinhaAgenda LinhaAgNC in LinhasAgNCs)
            {
                // Builds an in-memory credit line from the original: id 0, a fresh Guid, -ValorNC
                // passed in both value positions, so a credit of 25 becomes -25, and DataPrevNC in
                // every date position. The grouping below therefore keys credit lines on their
                // planned credit date, not on the original billing date.
                LinhaAgenda LaNoteCredito = new LinhaAgenda(0, LinhaAgNC.AgendaID, LinhaAgNC.IdPlano, LinhaAgNC.IdProduto, LinhaAgNC.NomeProd, LinhaAgNC.Descricao, LinhaAgNC.Referencia, LinhaAgNC.Iva, LinhaAgNC.DataPrevNC, -LinhaAgNC.ValorNC, LinhaAgNC.IdResponsavel, LinhaAgNC.DataPrevNC, LinhaAgNC.Desconto, "", LinhaAgNC.PrSD, LinhaAgNC.Quantidade, LinhaAgNC.NC, -LinhaAgNC.ValorNC, "", LinhaAgNC.DataPrevNC, LinhaAgNC.NC, "", LinhaAgNC.DescrNC, LinhaAgNC.TxDescontoNC, false, "", "", "", Guid.NewGuid().ToString(), LinhaAgNC.DescrNC, "",LinhaAgNC.PrecoUnitario,LinhaAgNC.QuantVariavel);
                // The new line's IDdoc is the credit document's id, so it refers to the credit
                // note rather than to the original sale.
                LaNoteCredito.IDdoc = LinhaAgNC.IdDocNC;
                LaNoteCredito.DescrNC = LinhaAgNC.DescrNC;

                /*
                 * Se no Id documento tmos o IDdoc preenchido, 
                 * então fazemos a utilização da descrição desse Doc a partir do dicionario DcIdDoc
                 */
                LaNoteCredito.DescricaoDocumento = LinhaAgNC.DescrNC;
                // When the credit document was found in the batch lookup, DescrNC takes that
                // document's description; otherwise the value copied from the original line stays.
                if (!string.IsNullOrEmpty(LinhaAgNC.IdDocNC) && DcIdDoc.ContainsKey(LinhaAgNC.IdDocNC))
                {
                    LaNoteCredito.DescrNC = DcIdDoc[LinhaAgNC.IdDocNC].GetDescricaoDoc();
                    LaNoteCredito.DescricaoDocumento = LinhaAgNC.DescrNC;
                }

                // Collected lines are grouped with the same plan/product/date key as normal lines.
                LinhasAgFaturar.Add(LaNoteCredito);
            }
            List<LinhaAgendaAgrupada> ListaAgAgrupada = DevLinhasAgendaAgrupadaSemNC(AgendaTemp, LinhasAgFaturar);
            foreach (LinhaAgendaAgrupada LaAg in ListaAgAgrupada)
            {
                // Marks every resulting group so that callers can tell credit-note groups from
                // billing groups after the two lists are joined.
                LaAg.SaoNotasDeCredito = true;
            }
            return ListaAgAgrupada;
        }

        /// <summary>
        /// Retorna o nome da série definido como "default" do tipo passado por parâmetro,
        /// ou uma string vazia caso o tipo de documento não exista. Em caso de ser necessário devolver NC, passar a variável NC para true e string vazia no TipoDocumento.
        /// </summary>
        /// <param name="Ac"></param>
        /// <param name="NC"></param>
        /// <param name="TipoDocumento"></param>
        /// <returns></returns>
        public string GetSeriePorDefeito(AcessoServico Ac, bool NC, string TipoDocumento)
        {
            // Empty string is the result whenever no matching configuration exists.
            string SeriePorDefeito = "";
            // The NotaDeCredito enum value's description is the code compared with CodTipoDoc in
            // the credit-note case.
            string TipoNC = Utils.GetEnumDescription(Faturacao.ExternalServices.TipoDocumento.NotaDeCredito);

            // With NC true the TipoDocumento argument is ignored entirely.
            if (NC)
            {
                // Find returns the first configuration whose code matches; a missing one leaves
                // the result empty.
                ConfigTipoDoc ConfigTipoDocumento = Ac.TipoDocs.Find(x => x.CodTipoDoc == TipoNC);
                if (ConfigTipoDocumento != null)
                {
                    SeriePorDefeito = ConfigTipoDocumento.SeriePorDefeito;
                }
            }
            else
            {

                // Exact, case-sensitive comparison of the caller's code with CodTipoDoc.
                ConfigTipoDoc ConfigTipoDocumento = Ac.TipoDocs.Find(x => x.CodTipoDoc == TipoDocumento);
                if (ConfigTipoDocumento != null)
                {
                    SeriePorDefeito = ConfigTipoDocumento.SeriePorDefeito;
                }
            }
            return SeriePorDefeito;
        }

        /// <summary>
        /// Imprime documentos apartir do webservice da Primavera, faz merge dos documentos quando necessário,
        /// e trata do Fundo do Documento, devolve template apenas de Assinaturas no caso em que o mesmo é definido no portal,
        /// e não foi configurado no Faturacao Standard.
        /// </summary>
        /// <param name="cnnIdent"></param>
        /// <param name="idDocumento"></param>
        /// <param name="tipoDocumento"></param>
        /// <param name="A5"></param>
        /// <param name="ComLogotipo"></param>
        /// <param name="IBAN"></param>
        /// <param name="IdVia">Si as faturas tiverem de ser impressas em tamanho A5 este Id indica se tem de sair a 2ª Via do Documento</param>
        /// <returns></returns>
        public byte[] ImprimirDocumentos(string cnnIdent, string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, int IdVia = 1)
        {
            // Reads access record 1, whose NIF selects the code translation below and whose data
            // configures the web service client.
            AcessoAoServico acService = new AcessoAoServico(cnnIdent);
            AcessoServico dadosAcesso = acService.Get(1);

            // For the NIFMocambique school, codes are translated to the ones the remote service
            // uses: FAC and FAP become FA, FAR becomes FR, NCR becomes NC and REC becomes RE. Any
            // other code passes through unchanged.
            if (dadosAcesso.Nif == NIFMocambique)
            {
                if (tipoDocumento == "FAC" || tipoDocumento == "FAP")
                {
                    tipoDocumento = "FA";
                }
                if (tipoDocumento == "FAR")
                {
                    tipoDocumento = "FR";
                }
                if (tipoDocumento == "NCR")
                {
                    tipoDocumento = "NC";
                }
                if (tipoDocumento == "REC")
                {
                    tipoDocumento = "RE";
                }
            }
            // The check runs after the translation, so for that school REC has already become RE;
            // both codes are in the list anyway. Every other type is printed as a regular
            // document.
            List<string> tiposRecibos = new List<string>() { "RE", "AUL", "REC", "NPC" , "NCL" };
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(dadosAcesso);
            if (tiposRecibos.Contains(tipoDocumento))
            {
                // The receipt path takes no IBAN; only the A5 flag, the logo flag and IdVia are
                // passed on.
                return wsFaturacaoDocumentos.ImprimirRecibo(idDocumento, A5, ComLogotipo, IdVia);
            }
            else
            {
                string MsgErro = "";
                // The error text returned through the ref argument is not read here, so the caller
                // receives only the byte array returned by the service.
                return wsFaturacaoDocumentos.ImprimirDocumentos(idDocumento, tipoDocumento, A5, ComLogotipo, IBAN, cnnIdent, IdVia,0, ref MsgErro);
            }
        }

        /// <summary>
        /// Retorna os números de processo possíveis para consultar os documentos e recibos dos clientes.
        /// </summary>
        /// <param name="cnnIdent"></param>
        /// <param name="alunoId"></param>
        /// <returns></returns>
        public List<string> GetCodigosClientesParaContaCorrente(string cnnIdent, int alunoId)
        {
            // Every early exit returns this list empty rather than null.
            List<string> codigosClientes = new List<string>();

            // Verifica se escola está configurada
            AcessoAoServico acessoService = new AcessoAoServico(cnnIdent);
            AcessoServico acesso = acessoService.Get(1);
            // A school without access record 1 yields no codes.
            if (acesso == null) return codigosClientes;

            // Obtém os códigos dos clientes
            Tuple<string,string> dadosAluno = GetNumeroProcessoNifAluno(cnnIdent, alunoId);
            // No row for the student in the database means no codes.
            if (dadosAluno == null) return codigosClientes;
            string nif = dadosAluno.Item2;
            if ( acesso.Nif == NIFDorbezo )
            { //Nesta escola a consulta é feita pelo número de processo, para que o webservice devolva 
                // os documentos com data de vencimento até ao fim do ano.
                nif = dadosAluno.Item1;
            }

            // A blank key, or the literal "0", is treated as having no key at all.
            if (string.IsNullOrWhiteSpace(nif) || nif == "0") return codigosClientes;

            ResponsaveisFinanceiros service = new ResponsaveisFinanceiros(cnnIdent);
            // The student's own key comes first; responsible persons' NIFs follow in the order the
            // service returns them.
            codigosClientes.Add(nif);

            var responsaveis = service.GetResponsaveisAluno(alunoId);
            if (responsaveis.Any())
            {
                foreach (var responsavel in responsaveis)
                {
                    // A responsible person who bills in the student's name adds no NIF of his own.
                    if (!responsavel.FaturarEmNomeAluno)
                    {
                        codigosClientes.Add(responsavel.Nif);
                    }
                }
            }

            // Removes blank or "0" NIFs of responsible persons. Duplicates stay, so a responsible
            // person sharing the student's NIF appears twice.
            codigosClientes.RemoveAll(x => string.IsNullOrWhiteSpace(x) || x == "0");
            return codigosClientes;
        }

        /// <summary>
        /// Função Nova que faz preenchimento da conta corrente usando o WebService "/api/Primavera/Documentosv2/ExtratoCCGeral/{NIF}" dos services.
        /// </summary>
        /// <param name="cnnIdent"></param>
        /// <param name="nif"></param>
        /// <returns></returns>
        public APIResponse<List<ContaCorrenteEstruturada>> GetContaCorrenteGeralByNIF(string cnnIdent, string nif)
        {
            // Access data gates everything below; TemDadosAcesso decides whether the record is
            // usable.
            AcessoAoServico acessoService = new AcessoAoServico(cnnIdent);
            AcessoServico acesso = acessoService.Get(1);
            if (!Utils.TemDadosAcesso(acesso))
            {
                return new APIResponse<List<ContaCorrenteEstruturada>>()
                {
                    Success = false,
                    Message = "Sem dados de acesso"
                };
            }
            // For the NIFDorbezo school the statement is built locally by GetContaCorrenteGeral,
            // from the fixed start date in the code to 31 December of the current year, without
            // document lines. The remote ExtratoCCGeral endpoint is not called for that school.
            if (acesso.Nif == NIFDorbezo)
            {
                // Não devolvemos os saldos das liquidações processadas a partir do Faturação Standard, para o sistema mostrar o valor integral dos documentos.
                List<ContaCorrenteEstruturada> ListaCC = GetContaCorrenteGeral(cnnIdent, nif, new DateTime(2000, 01, 01), new DateTime(DateTime.Today.Year, 12, 31), false);
                return new APIResponse<List<ContaCorrenteEstruturada>>()
                {
                    Success = true,
                    Message = "Sucesso",
                    Dados = ListaCC
                };
            }

            // The client uses the base address from the access record.
            RestClient rClient = new RestClient(acesso.WsUrl);
            // HTTP basic authentication uses the school's NIF as user name and its secret as
            // password.
            rClient.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(acesso.Nif, acesso.Secret);

            RestRequest request = new RestRequest("api/Primavera/Documentosv2/ExtratoCCGeral/" + nif, Method.GET);

            var response = rClient.Execute<ServerRequest<List<ContaCorrenteEstruturada>>>(request);

            // Three failures are checked in order: a status other than 200, a body that did not
            // deserialise (Data null), and a service reply with Success false. Each returns
            // Success false with its own message.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return new APIResponse<List<ContaCorrenteEstruturada>>()
                {
                    Success = false,
                    Message = response.StatusDescription
                };
            }
            if (response.Data == null)
            {
                return new APIResponse<List<ContaCorrenteEstruturada>>()
                {
                    Success = false,
                    Message = "Erro ao Processar Pedido"
                };
            }
            if (!response.Data.Success)
            {
                return new APIResponse<List<ContaCorrenteEstruturada>>()
                {
                    Success = false,
                    Message = response.Data.Message
                };
            }

            // On success the service's list is used as delivered, except for the removal of
            // uncollectable lines below.
            List<ContaCorrenteEstruturada> ListaCCRes = response.Data.Dados;
            #region Remover Linhas de Incobraveis
            // An empty list skips the database query for uncollectable documents.
            if (ListaCCRes.Count > 0)
            {
                DocumentosGeralService ContaCorrente = new DocumentosGeralService();
                // The set holds the ids of documents recorded as uncollectable in the portal
                // database.
                HashSet<string> dcInsolv = ContaCorrente.GetIdsDocsIncobraveis();
                foreach (ContaCorrenteEstruturada Cc in ListaCCRes)
                {
                    //Quero verificar se o elemento dessa lista se se encontra na lista de id docs incobraveis.
                    List<ContaCorrente> ListContCorr = Cc.LinhasDetalhe;
                    // RemoveAll returns the number of lines removed, which decides whether the
                    // header must be recalculated.
                    int QtLinhasRemovidas = ListContCorr.RemoveAll(x => dcInsolv.Contains(x.IdDoc));
                    if (QtLinhasRemovidas > 0)
                    {
                        // Header totals are rebuilt from the remaining lines only when something
                        // was removed. For example, debit lines of 100 and 40 and a credit of 30
                        // give, after removing the 40 line, Debito 100, Credito 30 and Saldo 70.
                        // Otherwise the header keeps the service's values.
                        Cc.LinhaCabecalho.Debito = Cc.LinhasDetalhe.Sum(x => x.Debito);
                        Cc.LinhaCabecalho.Credito = Cc.LinhasDetalhe.Sum(x => x.Credito);
                        Cc.LinhaCabecalho.Saldo = Cc.LinhaCabecalho.Debito - Cc.LinhaCabecalho.Credito;
                    }
                }
            }

            #endregion
            return new APIResponse<List<ContaCorrenteEstruturada>>()
            {
                Success = true,
                Message = "Sucesso",
                Dados = ListaCCRes
            };
        }

        private string GetSeriePorDefeito(AcessoServico Ac, Faturacao.ExternalServices.TipoDocumento TipoDocumento)
        {
            // Same lookup as the public overload, keyed on the enum value's description; returns
            // an empty string when no configuration matches.
            string TipoDoc = Utils.GetEnumDescription(TipoDocumento);
            string SeriePorDefeito = "";
            ConfigTipoDoc ConfigTipoDocumento = Ac.TipoDocs.Find(x => x.CodTipoDoc == TipoDoc);
            if (ConfigTipoDocumento != null)
            {
                SeriePorDefeito = ConfigTipoDocumento.SeriePorDefeito;
            }
            return SeriePorDefeito;
        }

        /// <summary>
        /// Gera a listagem de notas de crédito a serem processados a partir de uma agenda
        /// </summary>
        /// <param name="DataDocumento"></param>
        /// <param name="LstAg"></param>
        /// <returns></returns>
        public List<Documento> GeraListaNotasDeCredito(DateTime DataDocumento, List<Faturacao.DBASE.Models.Agenda.Agenda> LstAg, string CnnIdent, bool Mocambique)
        {
            // The empty list is returned when Mocambique is false, when no agenda is given, or
            // when no line is waiting for a credit note.
            List<Documento> ListaRes = new List<Documento>();

            if (!Mocambique)
            {
                return ListaRes;
            }
            if (LstAg.Count == 0)
            {
                return ListaRes;
            }

            AgendaService ag = new AgendaService();
            List<int> IdsAg = LstAg.Select(x => x.ID).ToList();
            // Maps each agenda id to its lines, fetched in one call for all agendas.
            Dictionary<int, List<LinhaAgenda>> DcRes = ag.GetDicIdAgendaLinhasAgenda(IdsAg);

            List<LinhaAgenda> LstLinhasAg = DcRes.SelectMany(x => x.Value).ToList();
            // A line is waiting for a credit note when it is flagged NC, has no credit document
            // yet (IdDocNC blank) and has an original sales document (IDdoc filled).
            bool ExistemNCS = LstLinhasAg.Exists(x => x.NC && string.IsNullOrWhiteSpace(x.IdDocNC) && !string.IsNullOrWhiteSpace(x.IDdoc));
            if (!ExistemNCS)
            {
                return ListaRes;
            }

            List<LinhaAgenda> LinhasAgenda = LstLinhasAg.FindAll(x => x.NC && string.IsNullOrWhiteSpace(x.IdDocNC) && !string.IsNullOrWhiteSpace(x.IDdoc));
            // External ids of the original sales documents that the credit notes will refer to.
            HashSet<string> hashIdsDoc = new HashSet<string>(LinhasAgenda.Select(x => x.IDdoc).Distinct());

            PlanosDePagamento ControlPlanos = new PlanosDePagamento(CnnIdent);

            AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            // Access record 1 supplies the series configuration and the web service client below.
            AcessoServico DadosAcesso = AccessoServ.Get(1);

            // Plans are read for every agenda, not only for those with pending credit lines.
            List<int> IdsPlanos = ag.GetIdsPlanoEmAgendas(LstAg.Select(x => x.ID).ToList());

            List<PlanoPagamento> LstPlanos = ControlPlanos.GetPorIds(IdsPlanos);

            // ToDictionary throws if GetPorIds returns two plans with the same Id.
            Dictionary<int, PlanoPagamento> DcIdPlanoPagamento = LstPlanos.ToDictionary(x => x.Id, y => y);

            //Documentos de Venda
            DocumentosVendaService DocServ = new DocumentosVendaService();
            List<DocumentoDeVenda> LstDocsVenda = DocServ.GetDocumentosAgenda(IdsAg);
            // Keeps only the agendas' documents of type "FA" whose external id belongs to an
            // original awaiting credit.
            List<DocumentoDeVenda> LstDocsVendaFAC = LstDocsVenda.FindAll(y => y.TipoDoc == "FA" && hashIdsDoc.Contains(y.ExternalIDdoc));

            Dictionary<string, DocumentoDeVenda> DcIdDocDocVenda = new Dictionary<string, DocumentoDeVenda>();
            foreach (DocumentoDeVenda Doc in LstDocsVendaFAC)
            {
                // Mocambique is already known to be true here, so every kept document gets
                // CodEntidade copied into NIFEntidade.
                if (Mocambique) //Para obter na lista de notas de credito o nif correto
                {
                    Doc.NIFEntidade = Doc.CodEntidade;
                }
                // When two documents share an external id, the first one is kept.
                if (!DcIdDocDocVenda.ContainsKey(Doc.ExternalIDdoc))
                {
                    DcIdDocDocVenda.Add(Doc.ExternalIDdoc, Doc);
                }
            }

            //Estado dos documentos na primavera
            Dictionary<string, EstadoDocumento> DcEstadoDoc = new Dictionary<string, EstadoDocumento>();
            WsFaturacaoDocumentosV3 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV3(DadosAcesso);

            List<string> Keys = DcIdDocDocVenda.Keys.ToList();
            string MensErro = "";
            // Asks the service which original documents are cancelled or finished. The error text
            // is not read, and duplicate IdCabecDoc entries keep the first state.
            List<EstadoDocumento> LstEstados = wsFaturacaoDocumentos.GetDocsAnuladosOuTerminados(Keys, out MensErro);
            foreach (EstadoDocumento Estado in LstEstados)
            {
                if (!DcEstadoDoc.ContainsKey(Estado.IdCabecDoc))
                {
                    DcEstadoDoc.Add(Estado.IdCabecDoc, Estado);
                }
            }

            // One credit-note series, the configured default, is used for every agenda in the
            // batch.
            string Serie = GetSeriePorDefeito(DadosAcesso, Faturacao.ExternalServices.TipoDocumento.NotaDeCredito);

            foreach (Faturacao.DBASE.Models.Agenda.Agenda Agendita in LstAg)
            {
                // Agendas for which no lines were returned are skipped.
                if (DcRes.ContainsKey(Agendita.ID))
                {
                    List<LinhaAgenda> LinhasAgendaItem = DcRes[Agendita.ID];
                    // GeraNotasCreditoProcessar receives all the lookups built above and returns
                    // the credit documents for this agenda.
                    ListaRes.AddRange(ag.GeraNotasCreditoProcessar(DadosAcesso, DcIdPlanoPagamento, DataDocumento, DcEstadoDoc, DcIdDocDocVenda, Agendita, LinhasAgendaItem, Serie));
                }
            }
            return ListaRes;
        }

        public string SeriesDoTipo(string CnnIdent, string tipoDoc)
        {

            // Loads access record 1 and delegates to the public GetSeriePorDefeito with NC false,
            // so an unknown type yields an empty string.
            AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            return GetSeriePorDefeito(DadosAcesso, false, tipoDoc);


        }


        /// <summary>
        /// Gera a listaDocumentos a ser faturados através de uma Agenda, com as linhas da Agenda agrupadas por plano/produtos.
        /// </summary>
        /// <param name="IdAgenda"></param>
        /// <param name="Ano"></param>
        /// <param name="DadosClienteAluno"></param>
        /// <param name="TipoDocumento"></param>
        /// <param name="DataDocumento"></param>
        /// <param name="DataVencimento"></param>
        /// <param name="DcProdutos"></param>
        /// <param name="DcResponsaveis"></param>
        /// <param name="Linhas"></param>
        /// <returns></returns>
        public List<Faturacao.ExternalServices.Domain.Documento> GeraListaDocumentosAgendaAgrupado(int IdAgenda, int Ano, DadosCliente DadosClienteAluno, string TipoDocumento, DateTime DataDocumento, DateTime DataVencimento, Dictionary<int, Artigos> DcProdutos, Dictionary<int, Responsavel> DcResponsaveis, List<LinhaAgenda> Linhas, bool SetorPublico, string CnnIdent, bool Angola)
        {
            // Correção da data do documento na eventualidade da mesma ser superior à data de vencimento
            if (DataDocumento > DataVencimento)
            {
                // Caps the document date at the due date; for example, a document date on the 20th
                // with a due date on the 15th becomes the 15th.
                DataDocumento = DataVencimento;
            }
            // Only lines still unbilled are turned into documents: empty description, belonging to
            // this agenda and an empty LinhaGuid. The comparisons are with "", so a null
            // description or Guid excludes the line.
            List<LinhaAgenda> LinhasFaturar = Linhas.FindAll(x => x.DescricaoDocumento == "" && x.AgendaID == IdAgenda && x.LinhaGuid == "");

            List<Documento> ListaRes = new List<Documento>();

            // Plan ids come from every passed line, not only from those being billed.
            List<int> Ids = Linhas.Select(x => x.IdPlano).Distinct().ToList();

            PlanosDePagamento ControlPlanos = new PlanosDePagamento(CnnIdent);
            List<PlanoPagamento> LstPlanos = ControlPlanos.GetPorIds(Ids);
            // ToDictionary throws if two plans share an Id.
            Dictionary<int, PlanoPagamento> DcIdPlanoPagamento = LstPlanos.ToDictionary(x => x.Id, y => y);

            // The Fatura enum description is what the credit-deduction logic below compares
            // document types with.
            string TipoFatura = Utils.GetEnumDescription(Faturacao.ExternalServices.TipoDocumento.Fatura);
            string TipoDocumentoUsar = TipoDocumento;
            AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            AgendaService AgService = new AgendaService();
            // Default series for the requested type; a line's plan may replace it.
            string Serie = GetSeriePorDefeito(DadosAcesso, false, TipoDocumento);

            foreach (LinhaAgenda LinhaAgenda in LinhasFaturar)
            {
                // Lines whose product is missing from DcProdutos are skipped without creating any
                // document.
                if (DcProdutos.ContainsKey(LinhaAgenda.IdProduto))
                {
                    DadosCliente _dadosCliente = new DadosCliente();
                    Artigos Artigo = DcProdutos[LinhaAgenda.IdProduto];
                    string NifResponsavel = "";
                    string NomeResponsavel = "";
                    int IdResponsavel = 0;
                    string ObsAux = "";
                    string LinObs = "";
                    string SerieDoc = Serie;

                    // When the line's plan is known, EscolheSeriePlano picks the series, with the
                    // default passed as its fallback argument.
                    if (DcIdPlanoPagamento.ContainsKey(LinhaAgenda.IdPlano))
                    {
                        PlanoPagamento Plano = DcIdPlanoPagamento[LinhaAgenda.IdPlano];
                        SerieDoc = Plano.EscolheSeriePlano(TipoDocumentoUsar, Serie);
                    }

                    // A line without a known responsible person is billed to the student's data as
                    // passed in.
                    if (!DcResponsaveis.ContainsKey(LinhaAgenda.IdResponsavel))
                    {
                        _dadosCliente = DadosClienteAluno;
                    }
                    else
                    {
                        Responsavel ResponsavelLinha = DcResponsaveis[LinhaAgenda.IdResponsavel];
                        NifResponsavel = ResponsavelLinha.Nif;
                        NomeResponsavel = ResponsavelLinha.NomeResponsavel;
                        IdResponsavel = ResponsavelLinha.Id;

                        // The observation text depends on the country flag and, outside Angola, on
                        // SetorPublico, which only changes "NIF" to "Ent" in the text.
                        if (Angola)
                        {
                            ObsAux = "Nome: " + NomeResponsavel + ", Cliente: " + ResponsavelLinha.Nif;
                            LinObs = ObsAux;
                        }
                        else
                        {
                            ObsAux = "Responsável pelo Pagamento NIF: " + ResponsavelLinha.Nif + ", " + NomeResponsavel;
                            if (SetorPublico)
                            {
                                ObsAux = "Responsável pelo Pagamento Ent: " + ResponsavelLinha.Nif + ", " + NomeResponsavel;
                            }

                            LinObs = ObsAux;
                        }

                        // When the responsible person is not billed in the student's name, the
                        // document's client becomes that person and the observation switches to
                        // the student's name and the value of DadosClienteAluno.Nif.
                        if (!ResponsavelLinha.FaturarEmNomeAluno)
                        {
                            _dadosCliente.Nome = ResponsavelLinha.NomeResponsavel;
                            _dadosCliente.Nif = ResponsavelLinha.Nif;
                            _dadosCliente.CodPostal = ResponsavelLinha.CodPostal;
                            _dadosCliente.Localidade = ResponsavelLinha.Localidade;
                            _dadosCliente.Moeda = ResponsavelLinha.Moeda;
                            _dadosCliente.Morada = ResponsavelLinha.Morada;
                            _dadosCliente.Country = ResponsavelLinha.Country;
                            _dadosCliente.NIFFaturacao = ResponsavelLinha.NIFfaturacao;
                            _dadosCliente.CodEntidade = ResponsavelLinha.CodEntidade;
                            ObsAux = "Nome: " + DadosClienteAluno.Nome + ", Processo: " + DadosClienteAluno.Nif;
                            LinObs = ObsAux;
                        }
                        else
                        {
                            // Billing in the student's name keeps the student's client data but
                            // still records the responsible person's NIF and id on the document.
                            _dadosCliente = DadosClienteAluno;
                        }
                        _dadosCliente.IdResponsavel = ResponsavelLinha.Id;
                        // Nesta escola a observação só aparece quando o responsável tem parentesco "Outro".
                        if (DadosAcesso.Nif == NIFDorbezo && ResponsavelLinha.Parentesco != "Outro")
                        {
                            ObsAux = "";
                            LinObs = "";
                        }
                    }
                    // Nesta escola a observação não é apresentada.
                    if (DadosAcesso.Nif == NIFRalvoVan)
                    {
                        ObsAux = "";
                        LinObs = "";
                    }
                    //Atualiza Referencia de produto em agendas
                    if (LinhaAgenda.Referencia != Artigo.Referencia)
                    {
                        LinhaAgenda.Referencia = Artigo.Referencia;
                        AgService.AtualizaReferenciaProdutoLinhasAgenda(LinhaAgenda.Referencia, LinhaAgenda.ID, "G.Lista.Ag.Agrupado");
                    }

                    // Lines join an existing document when client NIF, responsible NIF, agenda,
                    // series and type all match. For example, two lines for the student with no
                    // responsible person and the same series give one document with two lines,
                    // while a line billed to a responsible person opens a separate document.
                    Documento Doc = ListaRes.Find(x => x.Cliente.Nif == _dadosCliente.Nif && x.NifResponsavel == NifResponsavel && x.RefIdAgenda == IdAgenda && x.Serie == SerieDoc && x.TipoDocumento == TipoDocumentoUsar);

                    if (Doc == null)
                    {
                        // The first line of a new group fixes the observation, dates, series and
                        // client of the whole document.
                        Doc = new Documento();
                        Doc.AnoEconomico = Ano.ToString();
                        Doc.RefIdAgenda = IdAgenda;
                        Doc.NifResponsavel = NifResponsavel;
                        Doc.RefIdResponsavel = IdResponsavel;
                        Doc.Obs = ObsAux;
                        Doc.LinhaObs = LinObs;
                        Doc.DataDoc = DataDocumento;
                        Doc.DataVencimento = DataVencimento;
                        Doc.LinhasDoc = new List<LinhasDocumento>();
                        Doc.TipoDocumento = TipoDocumentoUsar;
                        Doc.Serie = SerieDoc;
                        

                        //Artigo Logo
                        LinhaAgenda.Iva = Artigo.Iva;
                        LinhaAgenda.Referencia = Artigo.Referencia;
                        // ConvertLinhaDocumento builds the line, and VAT, tax rate, exemption
                        // code, price and quantities are then overwritten from the product and the
                        // agenda line.
                        LinhasDocumento Linha = LinhaAgenda.ConvertLinhaDocumento(Artigo.Referencia);
                        Linha.Iva = Artigo.Iva;
                        Linha.TaxaIva = Artigo.TaxaIva;
                        Linha.RefLinhaAgenda = LinhaAgenda;
                        Linha.CodigoIva = Artigo.MotivoIsencao;
                        Doc.Cliente = _dadosCliente;

                        // Math.Abs makes every document line positive, so a negative agenda value
                        // is billed as a positive amount.
                        Linha.Valor = Math.Abs(Linha.Valor);
                        Linha.PrecoUnitario = LinhaAgenda.PrecoUnitario;
                        Linha.QuantVariavel = LinhaAgenda.QuantVariavel;
                        Linha.Quantidade = LinhaAgenda.Quantidade;

                        Doc.LinhasDoc.Add(Linha);
                        // The total is the sum of the line values, recalculated after each line is
                        // added.
                        Doc.TotalDocumento = Doc.LinhasDoc.Sum(x => x.Valor);

                        // A credit-flagged line on an invoice turns the document into a payment
                        // note, and the amount to pay becomes the total minus ValorNC, rounded to
                        // two places with halves away from zero. For example, 120 minus 45.555
                        // gives 74.445, which rounds to 74.45.
                        if (LinhaAgenda.NC && Doc.TipoDocumento == TipoFatura)
                        {
                            Doc.NotaPagamento = true;
                            Doc.ValorPagar = Math.Round((decimal)Doc.TotalDocumento - (decimal)LinhaAgenda.ValorNC, 2, MidpointRounding.AwayFromZero);
                        }
                        ListaRes.Add(Doc);
                    }
                    else
                    {
                        //Artigo Logo
                        LinhaAgenda.Iva = Artigo.Iva;
                        LinhaAgenda.Referencia = Artigo.Referencia;
                        // Later lines of an existing group go through the same conversion and
                        // overrides as the first one.
                        LinhasDocumento Linha = LinhaAgenda.ConvertLinhaDocumento(Artigo.Referencia);
                        Linha.Iva = Artigo.Iva;
                        Linha.TaxaIva = Artigo.TaxaIva;
                        Linha.RefLinhaAgenda = LinhaAgenda;
                        Linha.CodigoIva = Artigo.MotivoIsencao;

                        Linha.Valor = Math.Abs(Linha.Valor);
                        Linha.PrecoUnitario = LinhaAgenda.PrecoUnitario;
                        Linha.QuantVariavel = LinhaAgenda.QuantVariavel;
                        Linha.Quantidade = LinhaAgenda.Quantidade;

                        Doc.LinhasDoc.Add(Linha);
                        // The total is recalculated with the new line included.
                        Doc.TotalDocumento = Doc.LinhasDoc.Sum(x => x.Valor);

                        //Nota de pagamento - Nota de credito que será criada no mesmo documento, logo no mesmo IVA
                        List<LinhasDocumento> Nots = Doc.LinhasDoc.FindAll(x => x.RefLinhaAgenda.NC);
                        if (Nots.Count > 0)
                        {
                            // For example, lines of 100 and 50 with credit values of 20 and 10
                            // give a total of 150 and an amount to pay of 120.
                            decimal VlNC = Nots.Sum(x => (decimal)x.RefLinhaAgenda.ValorNC);
                            // In this branch ValorPagar is set whatever the document type; only
                            // NotaPagamento depends on the document being an invoice.
                            if (Doc.TipoDocumento == TipoFatura)
                                Doc.NotaPagamento = true;
                            Doc.ValorPagar = Math.Round((decimal)Doc.TotalDocumento - VlNC, 2, MidpointRounding.AwayFromZero);
                        }
                    }
                }
            }
            return ListaRes;
        }

        /// <summary>
        /// Gera a listaDocumentos a ser faturados através de uma Agenda, com as linhas da Agenda individuais.
        /// </summary>
        /// <param name="IdAgenda"></param>
        /// <param name="Ano"></param>
        /// <param name="DadosClienteAluno"></param>
        /// <param name="TipoDocumento"></param>
        /// <param name="DataDocumento"></param>
        /// <param name="DataVencimento"></param>
        /// <param name="DcProdutos"></param>
        /// <param name="DcResponsaveis"></param>
        /// <param name="Linhas"></param>
        /// <returns></returns>
        public List<Faturacao.ExternalServices.Domain.Documento> GeraListaDocumentosAgendaIndividual(int IdAgenda, int Ano, DadosCliente DadosClienteAluno, string TipoDocumento, DateTime DataDocumento, DateTime DataVencimento, Dictionary<int, Artigos> DcProdutos, Dictionary<int, Responsavel> DcResponsaveis, List<LinhaAgenda> Linhas, bool SetorPublico, string CnnIdent, bool Angola)
        {
            // Correção da data do documento na eventualidade da mesma ser superior à data de vencimento
            if (DataDocumento > DataVencimento)
            {
                // Caps the document date at the due date, as in the grouped variant.
                DataDocumento = DataVencimento;
            }
            // Only unbilled lines: empty description, this agenda and an empty LinhaGuid; a null
            // value in either field excludes the line.
            List<LinhaAgenda> LinhasFaturar = Linhas.FindAll(x => x.DescricaoDocumento == "" && x.AgendaID == IdAgenda && x.LinhaGuid == "");

            List<Documento> ListaRes = new List<Documento>();

            // Plans are read for every passed line's plan id, and ToDictionary throws on a
            // repeated Id.
            List<int> Ids = Linhas.Select(x => x.IdPlano).Distinct().ToList();

            PlanosDePagamento ControlPlanos = new PlanosDePagamento(CnnIdent);
            List<PlanoPagamento> LstPlanos = ControlPlanos.GetPorIds(Ids);
            Dictionary<int, PlanoPagamento> DcIdPlanoPagamento = LstPlanos.ToDictionary(x => x.Id, y => y);

            string TipoFatura = Utils.GetEnumDescription(Faturacao.ExternalServices.TipoDocumento.Fatura);
            string TipoDocumentoUsar = TipoDocumento;
            AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            // Default series for the requested type; a plan may replace it per line.
            string Serie = GetSeriePorDefeito(DadosAcesso, false, TipoDocumento);
            AgendaService AgService = new AgendaService();

            foreach (LinhaAgenda LinhaAgenda in LinhasFaturar)
            {
                // Lines with an unknown product produce no document.
                if (DcProdutos.ContainsKey(LinhaAgenda.IdProduto))
                {
                    DadosCliente _dadosCliente = new DadosCliente();
                    Artigos Artigo = DcProdutos[LinhaAgenda.IdProduto];
                    string NifResponsavel = "";
                    string NomeResponsavel = "";
                    int IdResponsavel = 0;
                    string ObsAux = "";
                    string LinObs = "";
                    string SerieDoc = Serie;

                    // The plan's series choice applies to each line's own document.
                    if (DcIdPlanoPagamento.ContainsKey(LinhaAgenda.IdPlano))
                    {
                        PlanoPagamento Plano = DcIdPlanoPagamento[LinhaAgenda.IdPlano];
                        SerieDoc = Plano.EscolheSeriePlano(TipoDocumentoUsar, Serie);
                    }

                    // Without a known responsible person, the student's client data is used.
                    if (!DcResponsaveis.ContainsKey(LinhaAgenda.IdResponsavel))
                    {
                        _dadosCliente = DadosClienteAluno;
                    }
                    else
                    {
                        Responsavel ResponsavelLinha = DcResponsaveis[LinhaAgenda.IdResponsavel];
                        NifResponsavel = ResponsavelLinha.Nif;
                        NomeResponsavel = ResponsavelLinha.NomeResponsavel;
                        IdResponsavel = ResponsavelLinha.Id;

                        // Same observation rules as the grouped variant: the Angola format, or the
                        // NIF/Ent wording chosen by SetorPublico.
                        if (Angola)
                        {
                            ObsAux = "Nome: " + NomeResponsavel + ", Cliente: " + ResponsavelLinha.Nif;
                            LinObs = ObsAux;
                        }
                        else
                        {
                            ObsAux = "Responsável pelo Pagamento NIF: " + ResponsavelLinha.Nif + ", " + NomeResponsavel;
                            if (SetorPublico)
                            {
                                ObsAux = "Responsável pelo Pagamento Ent: " + ResponsavelLinha.Nif + ", " + NomeResponsavel;
                            }
                            LinObs = ObsAux;
                        }

                        // Billing the responsible person replaces the client data and sets the
                        // observation to the student's name and the value of
                        // DadosClienteAluno.Nif.
                        if (!ResponsavelLinha.FaturarEmNomeAluno)
                        {
                            _dadosCliente.Nome = ResponsavelLinha.NomeResponsavel;
                            _dadosCliente.Nif = ResponsavelLinha.Nif;
                            _dadosCliente.CodPostal = ResponsavelLinha.CodPostal;
                            _dadosCliente.Localidade = ResponsavelLinha.Localidade;
                            _dadosCliente.Moeda = ResponsavelLinha.Moeda;
                            _dadosCliente.Morada = ResponsavelLinha.Morada;
                            _dadosCliente.Country = ResponsavelLinha.Country;
                            _dadosCliente.NIFFaturacao = ResponsavelLinha.NIFfaturacao;
                            _dadosCliente.CodEntidade = ResponsavelLinha.CodEntidade;
                            ObsAux = "Nome: " + DadosClienteAluno.Nome + ", Processo: " + DadosClienteAluno.Nif;
                            LinObs = ObsAux;
                        }
                        else
                        {
                            _dadosCliente = DadosClienteAluno;
                        }
                        _dadosCliente.IdResponsavel = ResponsavelLinha.Id;
                        // Nesta escola a observação só aparece quando o responsável tem parentesco "Outro".
                        if (DadosAcesso.Nif == NIFDorbezo && ResponsavelLinha.Parentesco != "Outro")
                        {
                            ObsAux = "";
                            LinObs = "";
                        }

                    }
                    // Nesta escola a observação não é apresentada.
                    if (DadosAcesso.Nif == NIFRalvoVan)
                    {
                        ObsAux = "";
                        LinObs = "";
                    }
                    //Atualiza Referencia de produto em agendas
                    if (LinhaAgenda.Referencia != Artigo.Referencia)
                    {
                        LinhaAgenda.Referencia = Artigo.Referencia;
                        // Persists the refreshed reference with the same tag string as the grouped
                        // variant.
                        AgService.AtualizaReferenciaProdutoLinhasAgenda(LinhaAgenda.Referencia, LinhaAgenda.ID, "G.Lista.Ag.Agrupado");
                    }

                    //Importante criamos sempre um documento, pois temos ate uma por linha
                    Documento Doc = new Documento();
                    // Every billable line gets its own document, so one agenda can produce as many
                    // documents as lines.
                    Doc.AnoEconomico = Ano.ToString();
                    Doc.RefIdAgenda = IdAgenda;
                    Doc.NifResponsavel = NifResponsavel;
                    Doc.RefIdResponsavel = IdResponsavel;
                    Doc.Obs = ObsAux;
                    Doc.LinhaObs = LinObs;
                    Doc.DataDoc = DataDocumento;
                    Doc.DataVencimento = DataVencimento;
                    Doc.LinhasDoc = new List<LinhasDocumento>();
                    Doc.TipoDocumento = TipoDocumentoUsar;
                    Doc.Serie = SerieDoc;

                    //Artigo Logo
                    LinhaAgenda.Iva = Artigo.Iva;
                    // The reference has already been synchronised above, so the line is converted
                    // with the product's current reference.
                    LinhasDocumento Linha = LinhaAgenda.ConvertLinhaDocumento(Artigo.Referencia);
                    Linha.Iva = Artigo.Iva;
                    Linha.TaxaIva = Artigo.TaxaIva;
                    Linha.RefLinhaAgenda = LinhaAgenda;
                    Linha.CodigoIva = Artigo.MotivoIsencao;
                    Doc.Cliente = _dadosCliente;

                    // The line amount is forced positive, as in the grouped variant.
                    Linha.Valor = Math.Abs(Linha.Valor);
                    Linha.PrecoUnitario = LinhaAgenda.PrecoUnitario;
                    Linha.QuantVariavel = LinhaAgenda.QuantVariavel;
                    Linha.Quantidade = LinhaAgenda.Quantidade;

                    Doc.LinhasDoc.Add(Linha);
                    Doc.TotalDocumento = Doc.LinhasDoc.Sum(x => x.Valor);

                    // A credit-flagged line on an invoice sets the amount to pay to the line total
                    // minus ValorNC, rounded to two places with halves away from zero, and marks
                    // the document as a payment note.
                    if (LinhaAgenda.NC && Doc.TipoDocumento == TipoFatura)
                    {
                        Doc.ValorPagar = Math.Round((decimal)Doc.TotalDocumento - (decimal)LinhaAgenda.ValorNC, 2, MidpointRounding.AwayFromZero);
                        Doc.NotaPagamento = true;
                    }

                    ListaRes.Add(Doc);
                }
            }
            return ListaRes;
        }

        /// <summary>
        /// Atribui Guids na agenda aos itens criados.
        /// </summary>
        /// <param name="ListaDocs"></param>
        public void AtribuirGuidsDocumentosLinhaAgenda(List<Documento> ListaDocs)
        {
            //Só atribuição de Guid a documentos diferentes de Faturas pró-forma.
            foreach (Documento Doc in ListaDocs)
            {
                // Pro-forma invoices are recognised by the description of the FaturaProForma enum
                // value, and only the other documents get AtribuiDadosDocumentoParaVerificacao.
                if (Doc.TipoDocumento != Utils.GetEnumDescription(Faturacao.ExternalServices.TipoDocumento.FaturaProForma))
                {
                    Doc.AtribuiDadosDocumentoParaVerificacao();
                }
            }
        }

        /// <summary>
        /// Gera caminho onde vão ser gravados os ficheiros SEPA na localização física do servidor.
        /// </summary>
        /// <param name="PhysicalWebPath"></param>
        /// <returns></returns>
        public bool CriaCaminhoSEPA(string PhysicalWebPath)
        {
            // Any exception from path building or directory creation, such as a permission error,
            // is turned into false.
            try
            {
                string fileWitPath = Path.Combine(PhysicalWebPath, "FICHEIROS_SEPA");
                // Creating an existing directory is skipped, so repeated calls return true.
                if (!Directory.Exists(fileWitPath))
                {
                    Directory.CreateDirectory(fileWitPath);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Método que vai gerar o ficheiro de Cobrança SEPA, quando o mesmo existe devolve o ficheiro já existente no portal, caso contrário cria o ficheiro em disco e regista o mesmo na base de dados.
        /// </summary>
        /// <param name="Remessa"></param>
        /// <param name="PhysicalWebPath"></param>
        /// <param name="CnnIdent"></param>
        /// <param name="nifEscola"></param>
        /// <returns></returns>
        public FicheiroSEPA GerarSepaCobranca(ref RemessaBancaria Remessa, string PhysicalWebPath, string CnnIdent, string nifEscola)
        {
            // A null batch returns null without touching the disk or the database.
            if (Remessa == null) return null;
            DateTime DataGeracao = DateTime.Now;
            // Gera ficheiro sepa
            CEPAservice servCepa = new CEPAservice();

            // The folder is created here too, so calling CriaCaminhoSEPA first is not required.
            string fileWitPath = Path.Combine(PhysicalWebPath, "FICHEIROS_SEPA");
            if (!Directory.Exists(fileWitPath))
            {
                Directory.CreateDirectory(fileWitPath);
            }

            API.V2.FichSEPA FacadeFichSEPA = new API.V2.FichSEPA(CnnIdent);
            API.V2.RemessasBanco FacadeRemessaBanco = new API.V2.RemessasBanco(CnnIdent);
            API.V2.DadosDoCredor FacadeDadosCredor = new API.V2.DadosDoCredor(CnnIdent);

            // Obtém o ficheiro da base de dados; se ainda não existir, é registado um novo.
            FicheiroSEPA Fich = FacadeFichSEPA.Get(Remessa.IdFicheiro);
            if (Fich == null)
            {
                Fich = new FicheiroSEPA();
            }
            // An already registered file keeps its stored path and is written again there; only a
            // new record gets a new path.
            string PathFileNovoFicheiro = Fich.PathFile;
            // Id 0 means the record is new, either because Get found nothing or because a new
            // object was created just above.
            if (Fich.Id == 0)
            { //Novo ficheiro para gerar
                // The file name is the generation time as yyyyMMddHHmmss followed by PAIN008.xml,
                // so two files generated in the same second get the same name.
                string dateTimeStr = DataGeracao.ToString("yyyyMMddHHmmss");

                string PainNomeFile = dateTimeStr + "PAIN008.xml";
                PathFileNovoFicheiro = Path.Combine(fileWitPath, PainNomeFile);

                Fich.DataCriacao = DataGeracao;
                Fich.NomeFicheiro = PainNomeFile;
                Fich.PathFile = PathFileNovoFicheiro;

                // Save returns the stored record, whose Id is written into the batch so that later
                // calls reuse this file.
                Fich = FacadeFichSEPA.Save(Fich);
                // Remessa is a ref parameter, so the caller receives the updated batch.
                Remessa = FacadeRemessaBanco.UpdateIdFicheiro(Remessa, Fich.Id);
            }

            DadosCredor Credor = FacadeDadosCredor.Get(1);//1- Apenas existe um registo

            //Ciclo para escrever no ficheiro
            List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento> LstInfPagamentoRecom = new List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento>();
            List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos> Lstmovimentos = new List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos>();

            foreach (LinhasRemessasBanc LinhaRem in Remessa.LinhasRem)
            {
                // Each batch line becomes one movement with its amount rounded to two places,
                // halves away from zero.
                Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos LinhaMov = new Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos(LinhaRem.IBAN, LinhaRem.SwiftBIC, Math.Round(LinhaRem.TotalDocumento, 2, MidpointRounding.AwayFromZero), LinhaRem.Mandato, LinhaRem.DataAutorizacao, LinhaRem.NomeCliente, LinhaRem.Referencia, LinhaRem.TipoCobranca, LinhaRem.EstadoCobranca);
                Lstmovimentos.Add(LinhaMov);
            }

            //Ver quais os Tipos de Ficheiro
            List<string> LstTipos = Lstmovimentos.Select(x => x.EstadoCobranca).Distinct().ToList();
            foreach (string Tipo in LstTipos)
            {
                List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos> LstMoviment = Lstmovimentos.FindAll(x => x.EstadoCobranca == Tipo);
                // Block ids join the file's message id, the collection type and the batch id, for
                // example the message id followed by "-FRST-15" for batch 15.
                string MsgId = Fich.MsgId + "-" + Tipo + "-" + Remessa.Id.ToString();
                Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento InfPagamentoNovo = new Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento(Tipo, MsgId, Remessa.DataCobranca, Credor.NomeCredor, Credor.IBAN, Credor.BIC, Credor.NumSEPA, LstMoviment);
                LstInfPagamentoRecom.Add(InfPagamentoNovo);
            }

            Faturacao.ExternalServices.Domain.DadosFicheiroBanco ficheiroSepa = new Faturacao.ExternalServices.Domain.DadosFicheiroBanco(DataGeracao, Fich.MsgId, Credor.NomeCredor, LstInfPagamentoRecom);
            // The XML is written to the new or stored path, and the file record is returned.
            servCepa.GeraFicheiroSEPA(ficheiroSepa, PathFileNovoFicheiro, nifEscola);
            return Fich;
        }

        /// <summary>
        /// Gera XML da remessa sem gravar os mesmos em ficheiros físicos no servidor.
        /// </summary>
        /// <param name="Remessa"></param>
        /// <param name="CnnIdent"></param>
        /// <param name="nifEscola"></param>
        /// <returns></returns>
        public string GerarSepaXMLCobrancaPrevisao(ref RemessaBancaria Remessa, string CnnIdent, string nifEscola)
        {
            // A null batch gives an empty string.
            if (Remessa == null) return "";
            DateTime DataGeracao = DateTime.Now;
            // Gera ficheiro sepa
            CEPAservice servCepa = new CEPAservice();

            API.V2.DadosDoCredor FacadeDadosCredor = new API.V2.DadosDoCredor(CnnIdent);

            // The file record exists only in memory with Id 0 and is never saved; SetMsgId gives
            // it a message id for the XML.
            FicheiroSEPA Fich = new FicheiroSEPA(0, "", DataGeracao, "");
            Fich.SetMsgId();


            // Creditor data comes from record 1, as in GerarSepaCobranca.
            DadosCredor Credor = FacadeDadosCredor.Get(1);

            List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento> LstInfPagamentoRecom = new List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento>();
            List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos> Lstmovimentos = new List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos>();

            foreach (LinhasRemessasBanc LinhaRem in Remessa.LinhasRem)
            {
                // Movements are built exactly as for the real file, amounts included.
                Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos LinhaMov = new Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos(LinhaRem.IBAN, LinhaRem.SwiftBIC, Math.Round(LinhaRem.TotalDocumento, 2, MidpointRounding.AwayFromZero), LinhaRem.Mandato, LinhaRem.DataAutorizacao, LinhaRem.NomeCliente, LinhaRem.Referencia, LinhaRem.TipoCobranca, LinhaRem.EstadoCobranca);
                Lstmovimentos.Add(LinhaMov);
            }

            //Ver quais os Tipos de Ficheiro
            List<string> LstTipos = Lstmovimentos.Select(x => x.EstadoCobranca).Distinct().ToList();
            foreach (string Tipo in LstTipos)
            {
                List<Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos> LstMoviment = Lstmovimentos.FindAll(x => x.EstadoCobranca == Tipo);
                // The block ids have the same form as in the saved file, but they use this
                // temporary message id.
                string MsgId = Fich.MsgId + "-" + Tipo + "-" + Remessa.Id.ToString();
                Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento InfPagamentoNovo = new Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento(Tipo, MsgId, Remessa.DataCobranca, Credor.NomeCredor, Credor.IBAN, Credor.BIC, Credor.NumSEPA, LstMoviment);
                LstInfPagamentoRecom.Add(InfPagamentoNovo);
            }

            Faturacao.ExternalServices.Domain.DadosFicheiroBanco ficheiroSepa = new Faturacao.ExternalServices.Domain.DadosFicheiroBanco(DataGeracao, Fich.MsgId, Credor.NomeCredor, LstInfPagamentoRecom);
            // Returns the XML text; nothing is written to disk, and the ref batch is not changed.
            return servCepa.GeraFicheiroSEPA_XML(ficheiroSepa, nifEscola);
        }

        /// <summary>
        /// Processa a Remessa Bancária com a listagem de documentos passada por parâmetro
        /// </summary>
        /// <param name="LstDocs"></param>
        /// <param name="Ano"></param>
        /// <param name="CnnIdent"></param>
        /// <returns></returns>
        public RemessaBancaria CriaRemessaComBaseDocumentos(List<Documento> LstDocs, int Ano, string CnnIdent)
        {

            // An empty input gives an empty batch without a call to RemessasBanco.
            if (LstDocs.Count == 0)
            {
                return new RemessaBancaria();
            }

            // The first document's due date is used for the whole batch.
            DateTime DataVenc = LstDocs.FirstOrDefault().DataVencimento;
            string TipoFatura = Utils.GetEnumDescription(Faturacao.ExternalServices.TipoDocumento.Fatura);
            // Only invoices with payment mode "DD" go into the batch; if there are none, an empty
            // batch is returned.
            List<Documento> LstDocsDebDir = LstDocs.FindAll(x => x.ModoPag == "DD" && x.TipoDocumento == TipoFatura);

            if (LstDocsDebDir.Count == 0)
            {
                return new RemessaBancaria();
            }

            API.V2.RemessasBanco RespRemessasDeb = new API.V2.RemessasBanco(CnnIdent);
            // ProcessaRemBancariaAgendaDocs builds the batch from the filtered documents for the
            // given year and due date.
            return RespRemessasDeb.ProcessaRemBancariaAgendaDocs(Ano, LstDocsDebDir, DataVenc);
        }

        /// <summary>
        /// Método que vai validar todas as contas bancárias por NIF recebido por parâmetro.
        /// </summary>
        /// <param name="LstNifs"></param>
        /// <param name="CnnIdent"></param>
        /// <returns></returns>
        public List<string> ValidaContasBancarias(List<string> LstNifs, string CnnIdent)
        {
            // The result lists error messages; an empty list means every check passed.
            List<string> LstErrosRes = new List<string>();
            if (LstNifs.Count == 0)
            {
                LstErrosRes.Add("Não há dados para validar.");
                return LstErrosRes;
            }

            API.V2.MandatosCliente RespMandatos = new API.V2.MandatosCliente(CnnIdent);
            API.V2.DadosDoCredor RespCredor = new API.V2.DadosDoCredor(CnnIdent);

            // Only active mandates whose NIF is in the input are checked, so a NIF without an
            // active mandate produces no message.
            List<Mandatos> ListMandAtivo = RespMandatos.GetAtivos().FindAll(x => LstNifs.Contains(x.NIF));
            DadosCredor CredorFind = RespCredor.Get(1);
            // Without creditor data the method stops at once; the other creditor checks all run
            // and add their messages together.
            if (CredorFind == null)
            {
                LstErrosRes.Add("Não há dados referentes ao Credor.");
                return LstErrosRes;
            }
            if (string.IsNullOrWhiteSpace(CredorFind.NumSEPA))
            {
                LstErrosRes.Add("O Nº de identificação de credor CEPA é inválido.");
            }
            if (string.IsNullOrWhiteSpace(CredorFind.NomeCredor))
            {
                LstErrosRes.Add("O Nome do Credor é inválido.");
            }
            // IsValidateIBAN and IsValidSwift decide the format checks for the creditor and for
            // each mandate.
            if (!Utils.IsValidateIBAN(CredorFind.IBAN))
            {
                LstErrosRes.Add("O IBAN do Credor " + CredorFind.NomeCredor + " é inválido.");
            }
            if (!Utils.IsValidSwift(CredorFind.BIC))
            {
                LstErrosRes.Add("O B.I.C do Credor " + CredorFind.NomeCredor + " é inválido.");
            }

            foreach (Mandatos Mandato in ListMandAtivo)
            {
                // An empty mandate reference is reported, and the IBAN and BIC checks still run
                // for the same mandate.
                if (string.IsNullOrWhiteSpace(Mandato.GetMandatoStr()))
                {
                    LstErrosRes.Add("O Cliente " + Mandato.NomeCliente + ", NIF " + Mandato.NIF + ", Não tem nº autorizacao para débito direto.");
                }
                if (!Utils.IsValidateIBAN(Mandato.IBAN))
                {
                    LstErrosRes.Add("O Cliente " + Mandato.NomeCliente + ", NIF " + Mandato.NIF + ", Nº Autorizacao " + Mandato.GetMandatoStr() + ", Tem o IBAN inválido.");
                }
                if (!Utils.IsValidSwift(Mandato.BIC))
                {
                    LstErrosRes.Add("O Cliente " + Mandato.NomeCliente + ", NIF " + Mandato.NIF + ", Nº Autorizacao " + Mandato.GetMandatoStr() + ", Tem o B.I.C inválido.");
                }
            }

            return LstErrosRes;
        }

        /// <summary>
        /// Método que vai validar todas as contas bancárias por NIF recebido por parâmetro e retorna os NIFS que ocorreram exceções na geração do ficheiro SEPA.
        /// </summary>
        /// <param name="Rem"></param>
        /// <param name="CnnIdent"></param>
        /// <param name="ListaErrosNifs"></param>
        /// <returns></returns>
        public List<string> ValidaDataCobranca(RemessaBancaria Rem, string CnnIdent, ref List<string> ListaErrosNifs)
        {
            //Validar se existe uma cobrança "inicial" mais que uma vez
            ListaErrosNifs = new List<string>();
            // ListaErrosNifs is reset on entry and receives one NIF per message, so a NIF can
            // appear several times.
            List<string> LstErrosRes = new List<string>();
            API.V2.RemessasBanco RespRemessas = new API.V2.RemessasBanco(CnnIdent);
            // Maps each mandate reference to the state of its last recorded collection.
            Dictionary<string, EstadoCobranca> dcMandatoUltimaCobranca = RespRemessas.GetInformacaoMandatosUltimaCobranca();
            List<string> LstMandInicial = new List<string>();
            string Mess;
            // First pass, within the batch only: each repeated FRST line for a mandate adds a
            // message. Three FRST lines for one mandate give two messages.
            foreach (LinhasRemessasBanc Linha in Rem.LinhasRem.FindAll(x => x.EstadoCobranca == "FRST"))
            {
                if (LstMandInicial.Contains(Linha.Mandato))
                {
                    Mess = "O Mandato Nº" + Linha.Mandato + ", tem mais que uma cobrança INICIAL para " + Rem.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                    Mess += "Só pode enviar uma cobrança INICIAL nesta data para o Mandato Nº " + Linha.Mandato;
                    LstErrosRes.Add(Mess);
                    ListaErrosNifs.Add(Linha.NIF);
                }
                LstMandInicial.Add(Linha.Mandato);
            }
            //Validar se a última cobrança autorizada para cada Mandato á inferior a 4 dias no dia de hoje e se não é uma cobrança "inicial"
            foreach (LinhasRemessasBanc Linha in Rem.LinhasRem)
            {
                // Lines whose mandate has no earlier collection are not checked further by this
                // pass.
                if (dcMandatoUltimaCobranca.ContainsKey(Linha.Mandato))
                {
                    EstadoCobranca UltimaCobranca = dcMandatoUltimaCobranca[Linha.Mandato];

                    // A last collection carrying reversal code RS01 blocks a recurring (RCUR)
                    // line; only the first matching branch of this chain runs.
                    if (UltimaCobranca.CodigoReversao == "RS01" && Linha.EstadoCobranca == "RCUR")
                    {
                        LstErrosRes.Add("O Mandato Nº" + Linha.Mandato + ", estado da cobrança " + Linha.EstadoCobranca + ", não será válido para ficheiro. Recomenda-se que se crie um novo mandato.");
                        ListaErrosNifs.Add(Linha.NIF);
                    }
                    else if (Rem.DataCobranca == UltimaCobranca.DataCobranca && Linha.EstadoCobranca == "FRST" && UltimaCobranca.EstadoTipoCobranca == "FRST")
                    {
                        // An FRST line on the same date as a previous FRST collection for the
                        // mandate is rejected.
                        LstErrosRes.Add("O Mandato Nº" + Linha.Mandato + ", já tem uma cobrança inicial nesta data e não pode ser cobrado.");
                        ListaErrosNifs.Add(Linha.NIF);
                    }
                    else
                        if (Linha.EstadoCobranca == "FRST" && UltimaCobranca.EstadoTipoCobranca == "RCUR")
                    {
                        // A line sent as FRST after an RCUR collection is reported as one the bank
                        // will reject.
                        string Mensagem = "O Mandato Nº" + Linha.Mandato + ", tem como ultima cobrança o estado " + UltimaCobranca.EstadoTipoCobranca + ", na data " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                        Mensagem += "e foi alterado para FRST. Esta alteração irá dar origem a rejeição no CEPA.";
                        LstErrosRes.Add(Mensagem);
                        ListaErrosNifs.Add(Linha.NIF);
                    }
                    else
                            if (Linha.EstadoCobranca == "FRST" && UltimaCobranca.EstadoTipoCobranca == "FRST")
                    {
                        // An FRST line after an earlier FRST collection on another date is
                        // reported, with the advice to switch to RCUR.
                        string Mensagem = "O Mandato Nº" + Linha.Mandato + ", tem como ultima cobrança o estado " + UltimaCobranca.EstadoTipoCobranca + ", na data " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + ".\r\n";
                        Mensagem += "Deve alterar este estado para RCUR, ou criar um novo mandato.";
                        LstErrosRes.Add(Mensagem);
                        ListaErrosNifs.Add(Linha.NIF);
                    }
                    else
                    {
                        if (Linha.EstadoCobranca == "RCUR" && UltimaCobranca.EstadoTipoCobranca == "FRST")
                        {
                            // A recurring collection needs at least 4 days after the first one. A
                            // first collection on day 10 and a batch on day 12 give 2 days, which
                            // is reported, and the message names day 14 as the earliest allowed.
                            int Dias = (Rem.DataCobranca - UltimaCobranca.DataCobranca).Days;
                            if (Dias < 4)
                            {
                                string Mensagem = "O Mandato Nº" + Linha.Mandato + ", tem uma cobrança inicial em " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + " e está a tentar fazer uma cobrança recorrente em " + Rem.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                                Mensagem += "Esta cobrança deve ser efetuada a partir de " + UltimaCobranca.DataCobranca.AddDays(4).ToString("dd-MM-yyyy");
                                LstErrosRes.Add(Mensagem);
                                ListaErrosNifs.Add(Linha.NIF);
                            }
                        }
                        else if (Linha.EstadoCobranca == "RCUR" && UltimaCobranca.EstadoTipoCobranca == "RCUR")
                        {
                            // Between two recurring collections only the order matters: the same
                            // day is accepted, and a batch before the last collection is reported.
                            int Dias = (Rem.DataCobranca - UltimaCobranca.DataCobranca).Days;
                            if (Dias < 0)
                            {
                                string Mensagem = "O Mandato Nº" + Linha.Mandato + ", tem uma cobrança anterior em " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                                Mensagem += "A data de cobrança deve ser superior ou igual a " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy");
                                LstErrosRes.Add(Mensagem);
                                ListaErrosNifs.Add(Linha.NIF);
                            }
                        }
                        else if (Linha.EstadoCobranca == "FRST" && UltimaCobranca.EstadoTipoCobranca == "RCUR")
                        {
                            int Dias = (Rem.DataCobranca - UltimaCobranca.DataCobranca).Days;
                            if (Dias < 0)
                            {
                                string Mensagem = "O Mandato Nº" + Linha.Mandato + ", tem uma cobrança anterior em " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                                Mensagem += "A data de cobrança deve ser superior ou igual a " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy");
                                LstErrosRes.Add(Mensagem);
                                ListaErrosNifs.Add(Linha.NIF);
                            }
                        }
                        if (Linha.EstadoCobranca == "FRST")
                        {
                            // Counts every FRST line in the batch for this mandate; more than one
                            // adds a message for this line, on top of any from the first pass.
                            List<LinhasRemessasBanc> Cobrancas = Rem.LinhasRem.FindAll(x => x.Mandato == Linha.Mandato && x.EstadoCobranca == "FRST");
                            if (Cobrancas.Count > 1)
                            {
                                Mess = "O Mandato Nº" + Linha.Mandato + ", tem mais que uma cobrança INICIAL para " + UltimaCobranca.DataCobranca.ToString("dd-MM-yyyy") + "\r\n";
                                Mess += "Só pode enviar uma cobrança INICIAL nesta data para o Mandato Nº " + Linha.Mandato;
                                LstErrosRes.Add(Mess);
                                ListaErrosNifs.Add(Linha.NIF);
                            }
                        }
                    }
                }                
            }
            // Messages and NIFs are added in the same order and are not deduplicated.
            return LstErrosRes;
        }

        /// <summary>
        /// Método que obtem informação de conta corrente por parâmetro dado.
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <param name="NifProcurar">NIF a consultar, no caso de ser vazio devolve todos os NIFs</param>
        /// <param name="DataInicio"></param>
        /// <param name="DataFim"></param>
        /// <param name="carregarLinhas">A true para carregar linhas, a false para não carregar linhas</param>
        public List<ContaCorrenteEstruturada> GetContaCorrenteGeral(string CnnIdent, string NifProcurar, DateTime DataInicio, DateTime DataFim, bool carregarLinhas)
        {
            // Every early exit returns this list empty.
            List<ContaCorrenteEstruturada> TabelaMestra = new List<ContaCorrenteEstruturada>();

            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            // A missing access record is replaced by an empty one, so the web service client is
            // still built and the calls below run with empty credentials.
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);
            string MensErro = "";
            // An empty NifProcurar asks the service for every client.
            List<ExtratoDocumentosContaCorrente> Extrato = wsFaturacaoDocumentos.GetExtratoDocumentosContaCorrente(NifProcurar, DataInicio, DataFim, out MensErro);

            // A null extract gives an empty result; the error text is not read.
            if (Extrato == null)
            {
                return TabelaMestra;
            }
            // OrderBy is stable, so within one NIF the service's order is kept; the running
            // balance below follows that order.
            Extrato = Extrato.OrderBy(x => x.Nif).ToList();

            DateTime dataSistema = DateTime.Now;
            Dictionary<string, List<LinhaPendentes>> dicLinhasDocumentos = new Dictionary<string, List<LinhaPendentes>>();

            // Document lines are loaded only on request, so without carregarLinhas the invoice
            // observations stay empty.
            if (carregarLinhas)
            {
                dicLinhasDocumentos = GetDcIdDocLinhasDocumento(DataInicio, DataFim, CnnIdent);
            }

            // The receipt lookup ends at the later of today and DataFim. A DataFim in the past
            // gives today; a future DataFim is used as it is.
            var dataAuxliar = new DateTime(dataSistema.Year, dataSistema.Month, dataSistema.Day);
            if (dataAuxliar < DataFim.Date)
                dataAuxliar = DataFim.Date;

            Dictionary<string, List<LinhasLiq>> dicLinhasRecibos = GetDcIdLinhasRecibosSemValores(DataInicio, dataAuxliar, CnnIdent);

            Dictionary<string, ExtratoDocumentosContaCorrente> dicPrimeiroDocAnulado = new Dictionary<string, ExtratoDocumentosContaCorrente>();
            // Collects the id of every entry marked cancelled.
            HashSet<string> IdsDocsAnulados = new HashSet<string>(Extrato.FindAll(x => x.Anulado).Select(x => x.IdDoc));

            foreach (ExtratoDocumentosContaCorrente item in Extrato)
            {
                // Every entry sharing an id with a cancelled entry is itself marked cancelled with
                // a zero total, so a document and its cancellation record both count as zero.
                if (IdsDocsAnulados.Contains(item.IdDoc))
                {
                    item.Anulado = true;
                    item.Total = 0;
                }
            }

            // Of the cancelled entries sharing an id, the first one is kept and the others get a
            // null IdDoc, so that RemoveAll below drops them and each cancelled document appears
            // once.
            foreach (ExtratoDocumentosContaCorrente Documentos in Extrato)
            {
                if (Documentos.Anulado)
                {

                    Documentos.Total = 0;
                    if (!dicPrimeiroDocAnulado.ContainsKey(Documentos.IdDoc))
                    {
                        dicPrimeiroDocAnulado.Add(Documentos.IdDoc, Documentos);
                    }
                    else //Segunda vez, inválidar, pois já estava anulado primeiro usar o outro.
                    {
                        Documentos.IdDoc = null;
                    }
                }
            }
            Extrato.RemoveAll(x => x.IdDoc == null);

            // One statement per distinct NIF, in ascending NIF order.
            List<string> ListaClientes = Extrato.Select(x => x.Nif).Distinct().ToList();

            List<TipoDocNatureza> ListaDocs = wsFaturacaoDocumentos.GetNaturezaDocs(out MensErro);

            // ToDictionary throws if the service lists the same document type twice.
            Dictionary<string, string> DicDocsNatureza = ListaDocs.ToDictionary(x => x.Documento, y => y.Natureza);

            //Aqui usar a configuração definida no portal e não no standard.
            string TipoPag = AccessoServ.GetTipoDocumentoPeloTipoCodigo(Faturacao.ExternalServices.TipoDocumento.FaturaRecibo);
            string TipoFaturaGeral = AccessoServ.GetTipoDocumentoPeloTipoCodigo(Faturacao.ExternalServices.TipoDocumento.Fatura);
            string TipoFAC = AccessoServ.GetTipoDocumentoPeloTipoCodigo(Faturacao.ExternalServices.TipoDocumento.MovDebitoContaCorrenteFac);
            string TipoRGC = AccessoServ.GetTipoDocumentoPeloTipoCodigo(Faturacao.ExternalServices.TipoDocumento.MovCreditoContaCorrenteRGC);
            string TipoNC = AccessoServ.GetTipoDocumentoPeloTipoCodigo(Faturacao.ExternalServices.TipoDocumento.NotaDeCredito);
            string TipoND = AccessoServ.GetTipoDocumentoPeloTipoCodigo(Faturacao.ExternalServices.TipoDocumento.NotaDeDebito);
            string TipoRec = AccessoServ.GetTipoDocumentoPeloTipoCodigo(Faturacao.ExternalServices.TipoDocumento.Recibo);

            // Types with nature "D" add to debit and those with "C" to credit; a type with neither
            // nature shows zero in both columns.
            List<string> DocsDebito = ListaDocs.FindAll(x => x.Natureza == "D").Select(x => x.Documento).ToList();
            List<string> DocsCredito = ListaDocs.FindAll(x => x.Natureza == "C").Select(x => x.Documento).ToList();

            // Pending lines are fetched only when the extract contains movement types that need
            // them.
            bool Exist = Extrato.Exists(x => x.TipoDoc == TipoFAC || x.TipoDoc == TipoRGC);
            Dictionary<string, List<LinhaPendentes>> DcPendentes = new Dictionary<string, List<LinhaPendentes>>();
            if (Exist)
            {
                DcPendentes = GetDcNifLinhasPendendentes(CnnIdent);
            }
            foreach (string Nif in ListaClientes)
            {
                List<ExtratoDocumentosContaCorrente> lstTemp = Extrato.FindAll(x => x.Nif == Nif);
                if (lstTemp.Count == 0)
                {
                    continue;
                }
                // The first entry supplies the client name and CodEntidade for the header.
                ExtratoDocumentosContaCorrente ExtCc = lstTemp.FirstOrDefault();
                // Header totals use the absolute value of credits. Debits of 300 and credits of
                // -120 give Debito 300, Credito 120 and Saldo 180.
                decimal TotalDeb = lstTemp.FindAll(x => DocsDebito.Contains(x.TipoDoc)).Sum(x => (decimal)x.Total);
                decimal TotalCred = lstTemp.FindAll(x => DocsCredito.Contains(x.TipoDoc)).Sum(x => (decimal)x.Total);
                TotalCred = Math.Abs(TotalCred);
                decimal TotalFinal = (TotalDeb - TotalCred);

                ContaCorrenteEstruturada ContaCorrenteEstr = new ContaCorrenteEstruturada();


                ContaCorrenteEstr.LinhaCabecalho.NifCliente = Nif;
                ContaCorrenteEstr.LinhaCabecalho.Credito = (double)TotalCred;
                ContaCorrenteEstr.LinhaCabecalho.Debito = (double)TotalDeb;
                ContaCorrenteEstr.LinhaCabecalho.Documento = "";
                ContaCorrenteEstr.LinhaCabecalho.NomeCliente = ExtCc.NomeCliente;
                ContaCorrenteEstr.LinhaCabecalho.Saldo = (double)TotalFinal;
                ContaCorrenteEstr.LinhaCabecalho.TipoDoc = "";
                ContaCorrenteEstr.LinhaCabecalho.Serie = "";
                ContaCorrenteEstr.LinhaCabecalho.IdDoc = "";
                ContaCorrenteEstr.LinhaCabecalho.Obs = "";
                ContaCorrenteEstr.LinhaCabecalho.CodEntidade = ExtCc.CodEntidade;
                // Running balance per client, in extract order. Debit 100, then credit 40, then
                // debit 30 give line balances of 100, 60 and 90.
                decimal Acumulado = 0;
                foreach (ExtratoDocumentosContaCorrente item in lstTemp)
                {
                    ContaCorrente LinhasDetalhe = new ContaCorrente();
                    LinhasDetalhe.NomeCliente = item.NomeCliente;
                    LinhasDetalhe.Numero = item.Numero;
                    LinhasDetalhe.Serie = item.Serie;
                    LinhasDetalhe.Documento = item.Documento;
                    LinhasDetalhe.IdDoc = item.IdDoc;
                    LinhasDetalhe.TipoDoc = item.TipoDoc;
                    LinhasDetalhe.DataDoc = item.DataDoc;
                    LinhasDetalhe.NifCliente = item.Nif;


                    decimal TotalDebL = 0;
                    decimal TotalCredL = 0;
                    if (DocsDebito.Contains(item.TipoDoc))
                    {
                        TotalDebL = (decimal)item.Total;
                    }
                    if (DocsCredito.Contains(item.TipoDoc))
                    {
                        TotalCredL = Math.Abs((decimal)item.Total);
                    }
                    if (TotalDebL != 0)
                    {
                        Acumulado += TotalDebL;
                    }
                    if (TotalCredL != 0)
                    {
                        Acumulado -= TotalCredL;
                    }

                    LinhasDetalhe.Debito = (double)TotalDebL;
                    LinhasDetalhe.Credito = (double)TotalCredL;
                    LinhasDetalhe.Saldo = (double)Acumulado;
                    LinhasDetalhe.Obs = "";

                    // For account movements the observation joins this document's pending
                    // descriptions with "; ", while ListaPen receives every pending line of the
                    // client.
                    if (LinhasDetalhe.TipoDoc == TipoFAC || LinhasDetalhe.TipoDoc == TipoRGC)
                    {
                        if (DcPendentes.ContainsKey(LinhasDetalhe.NifCliente))
                        {
                            List<LinhaPendentes> Pendentes = DcPendentes[LinhasDetalhe.NifCliente];
                            List<string> Pends = Pendentes.FindAll(x => x.IdDoc == LinhasDetalhe.IdDoc).Select(y => y.Descricao).ToList();
                            LinhasDetalhe.Obs = string.Join("; ", Pends);
                            LinhasDetalhe.ListaPen = Pendentes;
                        }
                    }
                    else if (LinhasDetalhe.TipoDoc == TipoFaturaGeral || LinhasDetalhe.TipoDoc == TipoNC || LinhasDetalhe.TipoDoc == TipoND || LinhasDetalhe.TipoDoc == TipoPag)
                    {
                        if (dicLinhasDocumentos.ContainsKey(LinhasDetalhe.IdDoc))
                        {
                            List<LinhaPendentes> Pendentes = dicLinhasDocumentos[LinhasDetalhe.IdDoc];
                            List<string> Pends = Pendentes.FindAll(x => x.IdDoc == LinhasDetalhe.IdDoc).Select(y => y.Descricao).ToList();
                            LinhasDetalhe.Obs = string.Join(Environment.NewLine, Pends);
                            LinhasDetalhe.ListaPen = Pendentes;
                        }
                    }
                    else if (LinhasDetalhe.TipoDoc == TipoRec)
                    {
                        // Receipts list each settled document on its own line as type, series,
                        // backslash and number, for example "FA A\15".
                        if (dicLinhasRecibos.ContainsKey(LinhasDetalhe.IdDoc))
                        {
                            List<LinhasLiq> Pendentes = dicLinhasRecibos[LinhasDetalhe.IdDoc];
                            StringBuilder SBlder = new StringBuilder();
                            foreach (LinhasLiq Linha in Pendentes)
                            {
                                SBlder.AppendLine(string.Format("{0} {1}\\{2}", Linha.TipoDocOrig, Linha.SerieOrig, Linha.NumDocOrig));
                            }
                            LinhasDetalhe.Obs = SBlder.ToString();
                        }
                    }
                    // Entries of every type not handled above keep an empty observation.
                    LinhasDetalhe.Incobravel = item.Incobravel;
                    ContaCorrenteEstr.LinhasDetalhe.Add(LinhasDetalhe);
                }
                TabelaMestra.Add(ContaCorrenteEstr);

            }

            return TabelaMestra;
        }

        /// <summary>
        /// Método que devolve o mapa de recebimentos por data de recebimento e modo pagamento,
        /// este método tenta obter do ficheiro Documentos_Audit o utilizador responsável pela emissão dos recebimentos e atribuí-lo como responsável pelo recebimento na linha em questão.
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <param name="DataInicial"></param>
        /// <param name="DataFinal"></param>
        /// <param name="IdUtilizador"></param>
        /// <param name="AgruparDocumentos"></param>
        /// <returns></returns>
        public List<ExtratoDocumentosContaCorrente> GetMapaRecebimentosModoPagamento(string CnnIdent, DateTime DataInicial, DateTime DataFinal, string IdUtilizador, bool AgruparDocumentos)
        {
            // Every early exit returns this list empty.
            List<ExtratoDocumentosContaCorrente> Res = new List<ExtratoDocumentosContaCorrente>();

            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);
            string MensErro = "";

            // Document kinds counted as receipts; the access record's type configurations whose
            // TipoIdent is one of these give the actual type codes.
            List<Faturacao.ExternalServices.TipoDoc> ltCons = new List<TipoDoc>() { TipoDoc.FaturaAdiantamento, TipoDoc.FaturaRecibo, TipoDoc.Recibo, TipoDoc.PagamentoCliente, TipoDoc.Adiantamento };
            List<ConfigTipoDoc> lstListaDocsCorrida = DadosAcesso.TipoDocs.FindAll(x => ltCons.Contains(x.TipoIdent));

            List<string> lstTiposRAD = new List<string>();
            // Advance-payment codes decide whether pending emissions have to be read.
            List<ConfigTipoDoc> ConfigsAdiantamento = lstListaDocsCorrida.FindAll(x => x.TipoIdent == TipoDoc.Adiantamento);
            if (ConfigsAdiantamento.Count > 0)
            {
                lstTiposRAD = ConfigsAdiantamento.Select(x => x.CodTipoDoc).ToList();
            }

            List<string> FTRs = new List<string>();
            // Invoice-receipt codes get their sign handled differently further down.
            List<ConfigTipoDoc> ConfigsFaturaRecibo = lstListaDocsCorrida.FindAll(x => x.TipoIdent == TipoDoc.FaturaRecibo);
            if (ConfigsFaturaRecibo.Count > 0)
            {
                FTRs = ConfigsFaturaRecibo.Select(x => x.CodTipoDoc).ToList();
            }


            List<string> docsRecebimentos = lstListaDocsCorrida.Select(x => x.CodTipoDoc).ToList();

            // Requests the extract for every client and then filters it here by date and type.
            List<ExtratoDocumentosContaCorrente> dr = wsFaturacaoDocumentos.GetExtratoDocumentosContaCorrente("", DataInicial, DataFinal, out MensErro);

            if (dr == null)
            {
                return Res;
            }
            dr = dr.OrderBy(x => x.DataDoc).ThenBy(y => y.ModoPag).ToList();

            // Both dates are compared by day and both ends are included.
            dr = dr.FindAll(x => x.DataDoc.Date >= DataInicial.Date && x.DataDoc.Date <= DataFinal.Date && docsRecebimentos.Contains(x.TipoDoc));

            Dictionary<string, string> DicConvMp = new Dictionary<string, string>();

            // Maps payment mode codes to descriptions; when a code repeats, its first description
            // is used.
            List<Faturacao.ExternalServices.Domain.ModosPagamento> modosPagamento = wsFaturacaoDocumentos.GetModosPagamento(ref MensErro);
            foreach (Faturacao.ExternalServices.Domain.ModosPagamento Mp in modosPagamento)
            {
                if (!DicConvMp.ContainsKey(Mp.CodMov))
                {
                    DicConvMp.Add(Mp.CodMov, Mp.Desc);
                }
            }



            // Pending emissions are read only when advance documents appear in the filtered list.
            bool haAdiantamentosNaLista = false;
            if (lstTiposRAD.Count > 0)
            {
                haAdiantamentosNaLista = dr.Exists(x => lstTiposRAD.Contains(x.TipoDoc));
            }

            List<Faturacao.Logs.Models.EmissaoFaturaRecibo> emissaoFaturasRecibos = new List<Faturacao.Logs.Models.EmissaoFaturaRecibo>();
            List<Faturacao.Logs.Models.EmissaoPendente> emissaoPendentes = new List<Faturacao.Logs.Models.EmissaoPendente>();
            //ler ficheiro audit docs para atribuir utilizador de emissão de documento ao recebimento criado automaticamente.
            if (IdUtilizador != "0")
            {
                // With a specific user, only that user's invoice-receipt emissions are read, and
                // the list is then restricted to documents that user emitted or that appear in the
                // pending emissions.
                IEnumerable<EmissaoFaturaRecibo> qrResFaturasRecibos = new LogsService().GetEmissaoFaturaRecibo(IdUtilizador);
                IEnumerable<string> idsDocsUser = qrResFaturasRecibos.Select(x => x.IDDoc);

                emissaoFaturasRecibos = qrResFaturasRecibos.ToList();

                if (haAdiantamentosNaLista)
                {
                    emissaoPendentes = new LogsService().GetEmissaoPendentes(IdUtilizador).ToList();
                }
                dr = dr.Where(x => idsDocsUser.Contains(x.IdDoc) || emissaoPendentes.Exists(y => y.IDDoc == x.IdDoc)).ToList();
            }
            else
            {
                // With IdUtilizador "0", every invoice-receipt emission is read and no document is
                // filtered out.
                IEnumerable<EmissaoFaturaRecibo> qrResFaturasRecibos = new LogsService().ReadAll();
                emissaoFaturasRecibos = qrResFaturasRecibos.ToList();

                if (haAdiantamentosNaLista)
                {
                    emissaoPendentes = new LogsService().GetEmissaoPendentes().ToList();
                }
            }

            // Maps each document to its emitting user; a null user becomes "", and invoice-receipt
            // records take precedence over pending ones for the same document.
            Dictionary<string, string> dcDocIdIdUser = new Dictionary<string, string>();
            foreach (EmissaoFaturaRecibo item in emissaoFaturasRecibos)
            {
                if (string.IsNullOrEmpty(item.IDUser))
                {
                    item.IDUser = "";
                }
                if (!dcDocIdIdUser.ContainsKey(item.IDDoc))
                {
                    dcDocIdIdUser.Add(item.IDDoc, item.IDUser);
                }
            }

            foreach (EmissaoPendente item in emissaoPendentes)
            {
                if (string.IsNullOrEmpty(item.IDUser))
                {
                    item.IDUser = "";
                }
                if (!dcDocIdIdUser.ContainsKey(item.IDDoc))
                {
                    dcDocIdIdUser.Add(item.IDDoc, item.IDUser);
                }
            }
            foreach (ExtratoDocumentosContaCorrente Doc in dr)
            {
                string idUserLinha = "";
                if (dcDocIdIdUser.ContainsKey(Doc.IdDoc))
                {
                    idUserLinha = dcDocIdIdUser[Doc.IdDoc];
                }
                Doc.IdUtilizador = idUserLinha;

                // Invoice-receipt totals are negated here, and every total is negated again when
                // rows are built. An invoice-receipt therefore ends with its original sign, while
                // every other receipt type ends negated.
                if (FTRs.Contains(Doc.TipoDoc))
                {
                    Doc.Total = -Doc.Total;
                }

            }

            Dictionary<string, string> DicContasPlanoCont = new Dictionary<string, string>();
            foreach (ExtratoDocumentosContaCorrente Doc in dr)
            {
                //Ver por utilizador
                string Chave = Doc.ModoPag + "#" + Doc.Nif + "#" + Doc.DataDoc.Date + "#" + Doc.IdUtilizador;
                // The key is payment mode, NIF, day and user. The first document with a key builds
                // that key's output, and later documents with the same key are skipped because
                // they are already included.
                if (!DicContasPlanoCont.ContainsKey(Chave))
                {
                    DicContasPlanoCont.Add(Chave, Chave);
                    // Collects every document with the same mode, NIF, day and user.
                    List<ExtratoDocumentosContaCorrente> ListaDocs = dr.FindAll(x => x.Nif == Doc.Nif && x.ModoPag == Doc.ModoPag && x.DataDoc.Date == Doc.DataDoc.Date && x.IdUtilizador == Doc.IdUtilizador);
                    if (ListaDocs.Count == 0) { continue; }


                    // With grouping, each key yields one row carrying the first document's
                    // identifiers and the negated sum of all totals rounded to two places. Totals
                    // of 30 and 20 give one row of -50.
                    if (AgruparDocumentos)
                    {
                        ExtratoDocumentosContaCorrente ExtN = new ExtratoDocumentosContaCorrente();
                        ExtN.DataDoc = Doc.DataDoc.Date;
                        ExtN.DataLiq = Doc.DataLiq;
                        ExtN.DataVenc = Doc.DataVenc;
                        ExtN.Documento = Doc.Documento;
                        ExtN.Filial = Doc.Filial;
                        ExtN.IdDoc = Doc.IdDoc;
                        ExtN.ModoPag = Doc.ModoPag;
                        // Payment mode codes are replaced by their descriptions, and an empty mode
                        // gets a fixed label.
                        if (DicConvMp.ContainsKey(Doc.ModoPag))
                        {
                            ExtN.ModoPag = DicConvMp[Doc.ModoPag];
                        }
                        if (ExtN.ModoPag == "")
                        {
                            ExtN.ModoPag = "Recebimento sem modo definido";
                        }
                        ExtN.Nif = Doc.Nif;
                        ExtN.NomeCliente = Doc.NomeCliente;
                        ExtN.Numero = Doc.Numero;
                        ExtN.Pendente = 0;
                        ExtN.Serie = Doc.Serie;
                        ExtN.TipoDoc = Doc.TipoDoc;
                        ExtN.Total = Math.Round((ListaDocs.Sum(x => x.Total)), 2, MidpointRounding.AwayFromZero);
                        ExtN.Total = ExtN.Total * -1;
                        ExtN.ValorDesconto = 0;
                        ExtN.IdUtilizador = Doc.IdUtilizador;
                        Res.Add(ExtN);


                    }
                    else
                    {

                        // Without grouping, each document gets its own row with the same mode
                        // conversion and sign handling.
                        foreach (ExtratoDocumentosContaCorrente Documento in ListaDocs)
                        {
                            ExtratoDocumentosContaCorrente Ext = new ExtratoDocumentosContaCorrente();
                            Ext.DataDoc = Documento.DataDoc.Date;
                            Ext.DataLiq = Documento.DataLiq;
                            Ext.DataVenc = Documento.DataVenc;
                            Ext.Documento = Documento.Documento;
                            Ext.Filial = Documento.Filial;
                            Ext.IdDoc = Documento.IdDoc;
                            Ext.ModoPag = Documento.ModoPag;
                            if (DicConvMp.ContainsKey(Documento.ModoPag))
                            {
                                Ext.ModoPag = DicConvMp[Documento.ModoPag];
                            }
                            if (Ext.ModoPag == "")
                            {
                                Ext.ModoPag = "Recebimento sem modo definido";
                            }
                            Ext.Nif = Documento.Nif;
                            Ext.NomeCliente = Documento.NomeCliente;
                            Ext.Numero = Documento.Numero;
                            Ext.Pendente = 0;
                            Ext.Serie = Documento.Serie;
                            Ext.TipoDoc = Documento.TipoDoc;
                            Ext.Total = Math.Round(Documento.Total, 2, MidpointRounding.AwayFromZero);
                            Ext.Total = Ext.Total * -1;
                            Ext.ValorDesconto = 0;
                            // The user comes from the key document, which is the same user as each
                            // document's because the user is part of the key.
                            Ext.IdUtilizador = Doc.IdUtilizador;
                            Res.Add(Ext);
                        }
                    }
                }
            }

            return Res;

        }

        /// <summary>
        /// Devolve as descrições de linhas de pendentes por IdDoc
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <param name="Nif"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDcIdDocDescricaoLinhasPendendentes(string CnnIdent, string Nif)
        {
            // Returns each document id with its pending-line descriptions joined by "; ".
            Dictionary<string, string> DcRes = new Dictionary<string, string>();
            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);
            string MensErro = "";
            // Requests the pending lines of a single NIF; a null reply gives an empty dictionary.
            List<LinhaPendentes> Linhas = wsFaturacaoDocumentos.GetLinhasPendentes(Nif, out MensErro);

            if (Linhas == null)
            {
                return DcRes;
            }

            foreach (LinhaPendentes Linha in Linhas)
            {
                if (!DcRes.ContainsKey(Linha.IdDoc))
                {
                    DcRes.Add(Linha.IdDoc, Linha.Descricao);
                }
                else
                {
                    DcRes[Linha.IdDoc] += "; " + Linha.Descricao;
                }
            }
            return DcRes;
        }

        public Dictionary<string, List<LinhaPendentes>> GetDcNifLinhasPendendentes(string CnnIdent)
        {
            // Groups every client's pending lines by NIF, keeping the service's order inside each
            // list.
            Dictionary<string, List<LinhaPendentes>> DcRes = new Dictionary<string, List<LinhaPendentes>>();
            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);
            string MensErro = "";
            // This overload requests all pending lines with no NIF filter.
            List<LinhaPendentes> Linhas = wsFaturacaoDocumentos.GetLinhasPendentes(out MensErro);

            if (Linhas == null)
            {
                return DcRes;
            }

            foreach (LinhaPendentes Linha in Linhas)
            {
                if (!DcRes.ContainsKey(Linha.NIF))
                {
                    DcRes.Add(Linha.NIF, new List<LinhaPendentes>());
                }
                DcRes[Linha.NIF].Add(Linha);
            }
            return DcRes;
        }

        /// <summary>
        /// Metodo que obtem os valores de liquidações dos recibos dos clientes, do webservice do Faturação Standard.
        /// </summary>
        /// <param name="DataInicio"></param>
        /// <param name="DataFim"></param>
        /// <param name="CnnIdent"></param>
        /// <returns></returns>
        public Dictionary<string, List<LinhasLiq>> GetDcIdLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, string CnnIdent)
        {
            Dictionary<string, List<LinhasLiq>> DcRes = new Dictionary<string, List<LinhasLiq>>();
            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);
            string MensErro = "";
            // A null reply gives an empty dictionary.
            List<LinhasLiq> Linhas = wsFaturacaoDocumentos.GetLinhasRecibosSemValores(DataInicio, DataFim, out MensErro);

            if (Linhas == null)
            {
                return DcRes;
            }
            // Groups receipt settlement lines by their id field; GetContaCorrenteGeral looks the
            // groups up with each receipt's IdDoc.
            DcRes = Linhas.GroupBy(x => x.id).ToDictionary(x => x.Key, x => x.ToList());

            return DcRes;
        }


        /// <summary>
        /// Método que obtem os valores associados ao IdDoc do campo Valor, de faturação standard.
        /// </summary>
        /// <param name="DataInicio"></param>
        /// <param name="DataFim"></param>
        /// <param name="CnnIdent"></param>
        /// <returns></returns>
        public Dictionary<string, List<LinhaPendentes>> GetDcIdDocLinhasDocumento(DateTime DataInicio, DateTime DataFim, string CnnIdent)
        {
            Dictionary<string, List<LinhaPendentes>> DcRes = new Dictionary<string, List<LinhaPendentes>>();
            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);
            string MensErro = "";
            // Document lines in the date range; a null reply gives an empty dictionary.
            List<LinhaPendentes> Linhas = wsFaturacaoDocumentos.GetLinhasDocumentos(DataInicio, DataFim, out MensErro);

            if (Linhas == null)
            {
                return DcRes;
            }

            // Groups the lines by IdDoc, keeping their order.
            foreach (LinhaPendentes Linha in Linhas)
            {
                if (!DcRes.ContainsKey(Linha.IdDoc))
                {
                    DcRes.Add(Linha.IdDoc, new List<LinhaPendentes>());
                }
                DcRes[Linha.IdDoc].Add(Linha);
            }
            return DcRes;
        }

        /// <summary>
        /// Método que obtem os valores associados ao IdDoc do campo Valor, de faturação standard.
        /// </summary>
        /// <param name="DadosAcesso"></param>
        /// <param name="LstIdsDoc"></param>
        /// <returns></returns>
        public Dictionary<string, List<LinhaPendentes>> GetDcIdDocLinhasDocumento(AcessoServico DadosAcesso, List<string> LstIdsDoc)
        {
            Dictionary<string, List<LinhaPendentes>> DcRes = new Dictionary<string, List<LinhaPendentes>>();

            // An empty id list returns before any web service call.
            if (LstIdsDoc.Count == 0)
            {
                return DcRes;
            }
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);

            APIResponse<List<LinhaPendentes>> RespLinhasDocs = wsFaturacaoDocumentos.GetLinhasDocumentos(LstIdsDoc);

            // A reply without data gives an empty dictionary.
            if (RespLinhasDocs.Dados == null)
            {
                return DcRes;
            }

            foreach (LinhaPendentes Linha in RespLinhasDocs.Dados)
            {
                if (!DcRes.ContainsKey(Linha.IdDoc))
                {
                    DcRes.Add(Linha.IdDoc, new List<LinhaPendentes>());
                }
                DcRes[Linha.IdDoc].Add(Linha);
            }
            return DcRes;
        }

        /// <summary>
        /// Método que obtem os valores dos IdDoc atribuidos a campo Valor,da faturação standard.
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <returns></returns>
        public Dictionary<string, List<LinhaPendentes>> GetDcIdDocLinhasPendendentes(string CnnIdent)
        {
            Dictionary<string, List<LinhaPendentes>> DcRes = new Dictionary<string, List<LinhaPendentes>>();
            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);
            string MensErro = "";
            // All pending lines, grouped by document id instead of by NIF.
            List<LinhaPendentes> Linhas = wsFaturacaoDocumentos.GetLinhasPendentes(out MensErro);

            if (Linhas == null)
            {
                return DcRes;
            }

            foreach (LinhaPendentes Linha in Linhas)
            {
                if (!DcRes.ContainsKey(Linha.IdDoc))
                {
                    DcRes.Add(Linha.IdDoc, new List<LinhaPendentes>());
                }
                DcRes[Linha.IdDoc].Add(Linha);
            }
            return DcRes;
        }

        /// <summary>
        /// Metodo para devolver os documentos presentes no webservice que não estão na Agenda.
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <param name="AnoLetivo"></param>
        /// <param name="NIFEscola"></param>
        /// <returns></returns>
        public List<DocumentosHistorico> GetDocsPrimaveraNaoPresentesAgenda(string CnnIdent, int AnoLetivo, string NIFEscola)
        {
            List<DocumentosHistorico> LstResp = new List<DocumentosHistorico>();

            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);
            string MensErro = "";
            // Documents for the school year as the web service holds them.
            List<DocumentosHistorico> ListAg = wsFaturacaoDocumentos.GetListaDocumentosAgendas(ref MensErro, AnoLetivo);

            AgendaService AgService = new AgendaService();
            List<Faturacao.DBASE.Models.Agenda.Agenda> LstCurAg = AgService.GetAgendasAnoLetivo(AnoLetivo).FindAll(x => x.ID > 0);
            Dictionary<string, int> DcIdDocIdAgendaNessaAg = new Dictionary<string, int>();

            List<string> TpDocAg = new List<string>() { "FA", "FR" };
            // Agenda documents are matched by their external code: FA and FR, or FAC and FAR for this school.
            if (NIFEscola == FaturacaoService.NIFMocambique)
            {
                TpDocAg = new List<string>() { "FAC", "FAR" };
            }
            //Preenchimento de Documentos que estão nas agendas
            DocumentosVendaService DocService = new DocumentosVendaService();
            // Reads every agenda document in the portal, with no school-year filter.
            List<DocumentoDeVenda> Documentos = DocService.GetDocumentosAgenda();
            foreach (DocumentoDeVenda DocVenda in Documentos)
            {
                // Only agenda documents whose external type is in the chosen pair count as already
                // present.
                if (TpDocAg.Contains(DocVenda.TipoDocExternal))
                {
                    if (!DcIdDocIdAgendaNessaAg.ContainsKey(DocVenda.ExternalIDdoc))
                    {
                        DcIdDocIdAgendaNessaAg.Add(DocVenda.ExternalIDdoc, DocVenda.IdAgenda);
                    }
                }
            }

            foreach (DocumentosHistorico DocAgend in ListAg)
            {
                // A blank NIF is replaced by the entity code so that every returned row carries an
                // identifier.
                if (string.IsNullOrEmpty(DocAgend.NIF))
                {
                    DocAgend.NIF = DocAgend.Entidade;
                }
                // The result holds the service documents that no agenda document refers to by
                // external id.
                if (!DcIdDocIdAgendaNessaAg.ContainsKey(DocAgend.Iddoc))
                {
                    LstResp.Add(DocAgend);
                }
            }
            // Sorted by last update, oldest first.
            LstResp = LstResp.OrderBy(x => x.DataUltimaActualizacao).ToList();
            return LstResp;
        }

        /// <summary>
        /// Método que vai devolver as linhas de liquidação de documentos standard numa estrutura de dados Key = IDoc, Value=LstLinhasDocumentos.
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <returns></returns>
        public Dictionary<string, List<LinhasLiquidacao>> GetDcIdDocLinhasLiquidacao(string CnnIdent)
        {
            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);


            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);
            string MensErro = "";

            // Settlement lines of every document.
            List<LinhasLiquidacao> LstLinhasLiq = wsFaturacaoDocumentos.GetLinhasLiquidacoes(ref MensErro);

            Dictionary<string, List<LinhasLiquidacao>> DcRes = new Dictionary<string, List<LinhasLiquidacao>>();


            // Lines are grouped by the document they settle, keeping the service's order.
            foreach (LinhasLiquidacao Linha in LstLinhasLiq)
            {
                if (!DcRes.ContainsKey(Linha.IdDoc))
                {
                    DcRes.Add(Linha.IdDoc, new List<LinhasLiquidacao>());
                }
                DcRes[Linha.IdDoc].Add(Linha);
            }
            return DcRes;
        }

        /// <summary>
        /// Método que vai devolver uma lista de documentos Standard definida por um filtro.
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <param name="Filtro"></param>
        /// <returns></returns>
        public Dictionary<string, DocumentosHistorico> GetDicIdDocDocumentosHistorico(string CnnIdent, DadosFiltro Filtro)
        {
            Dictionary<string, DocumentosHistorico> DcRes = new Dictionary<string, DocumentosHistorico>();
            Faturacao.API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(CnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(DadosAcesso);

            string MensErro = "";
            List<DocumentosHistorico> LstDocumentos = wsFaturacaoDocumentos.GetDocumentosHistorico(ref MensErro, Filtro);

            // Documents repeating an Iddoc keep their first occurrence.
            foreach (DocumentosHistorico Doc in LstDocumentos)
            {
                if (!DcRes.ContainsKey(Doc.Iddoc))
                {
                    DcRes.Add(Doc.Iddoc, Doc);
                }
            }
            return DcRes;
        }

        /// <summary>
        /// Método que vai buscar todas as entradas de logs de Envio de Emails de Faturação e Recibos se existem erros associados, e o nº de envios efetuados de cada doc.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DetalhesEnvioDocEmail> GetDicIdDocDetalhesEnvioEmail()
        {
            Dictionary<string, DetalhesEnvioDocEmail> DcEnvioEmails = new Dictionary<string, DetalhesEnvioDocEmail>();
            LogsService srvLogs = new LogsService();

            // Reads every email-sending log entry.
            IEnumerable<EnvioDeEmail> ReadAllEnvioEmails = srvLogs.ReadAllEnvioDeEmail();

            foreach (EnvioDeEmail Envio in ReadAllEnvioEmails)
            {
                if (Envio.Documentos != null)
                {
                    foreach (EnvioDeEmail.DocsEmail DocEm in Envio.Documentos)
                    {
                        if (!string.IsNullOrEmpty(DocEm.IDDoc))
                        {
                            // Counts how often each document was emailed and gathers the errors. A
                            // document in three sends, one of them failed, ends with NumEnvios 3
                            // and one error.
                            if (!DcEnvioEmails.ContainsKey(DocEm.IDDoc))
                            {
                                // The first send creates the entry with a count of 1.
                                DetalhesEnvioDocEmail Det = new DetalhesEnvioDocEmail(DocEm.IDDoc, 1, new List<string>());
                                if (!String.IsNullOrEmpty(Envio.Erro))
                                {
                                    Det.Erros.Add(Envio.Erro);
                                }
                                DcEnvioEmails.Add(DocEm.IDDoc, Det);
                            }
                            else
                            {
                                DetalhesEnvioDocEmail Det = DcEnvioEmails[DocEm.IDDoc];
                                Det.NumEnvios = Det.NumEnvios + 1;
                                if (!String.IsNullOrEmpty(Envio.Erro))
                                {
                                    Det.Erros.Add(Envio.Erro);
                                }
                            }
                        }
                    }
                }
            }

            return DcEnvioEmails;
        }

        /// <summary>
        /// Método que vai gravar os documentos de venda que foram colocados da base de dados da primavera para a base de dados do portal, juntamente com as respetivas liquidações.
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="IdAgenda"></param>
        /// <param name="DadosAcesso"></param>
        /// <param name="CnnIdent"></param>
        /// <param name="Utilizador"></param>
        /// <param name="IdAluno"></param>
        /// <param name="AnoEscolar"></param>
        /// <param name="Turma"></param>
        /// <param name="NotaPagamento"></param>
        public void GravaDocumentoVendaNaAgenda(DocumentosHistorico Doc, int IdAgenda, AcessoServico DadosAcesso, string CnnIdent, string Utilizador, int IdAluno, string AnoEscolar, string Turma, bool NotaPagamento)
        {
            DocumentosVendaService SrvDocVendas = new DocumentosVendaService();
            // The sales document is saved only if it is not stored yet; its settlements are
            // processed in both cases.
            bool ExisteDoc = SrvDocVendas.ExisteDoc(Doc.Iddoc);
            if (!ExisteDoc)
            {
                //Passar o tipo de documento Nosso
                string TipoNosso = TipoDocumentosHelper.GetNossoTipoDoc(Doc.TipoDoc, CnnIdent);
                // Stores the service's document with the portal's own type code next to the
                // external one, tied to the given agenda, year, class and payment-note flag.
                DocumentoDeVenda SalvarDoc = new DocumentoDeVenda(0, Doc.Iddoc, Doc.Entidade, Doc.NomeEnt, Doc.NIF, TipoNosso, Doc.TipoDoc, Doc.Serie, Doc.NumDoc, Doc.DataDoc, Doc.DataVenc, Doc.ValorTotal, Doc.Anulado, Doc.CAE, "", Doc.ModoPag, Doc.CondPag, Doc.DataIntroducao, Doc.DataUltimaActualizacao, IdAgenda, AnoEscolar, Turma, NotaPagamento);
                SrvDocVendas.SaveDocumento(SalvarDoc, Utilizador);
            }

            WsFaturacaoDocumentosV3 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV3(DadosAcesso);
            DocumentosLiquidacaoService SrvDocLiq = new DocumentosLiquidacaoService();

            string MensErro = "";
            // Reads the receipts that settle this document.
            List<DocumentoRecibo> LstLiqs = wsFaturacaoDocumentos.GetLiquidacoesDocumento(ref MensErro, new List<string>() { Doc.Iddoc });


            foreach (DocumentoRecibo Recibo in LstLiqs)
            {
                // Receipts already stored are skipped together with their lines, so repeated calls
                // don't duplicate them.
                if (!SrvDocLiq.ExisteDoc(Recibo.Recibo.IdRecibo))
                {
                    Liquidacao Liq = Recibo.Recibo;
                    List<LinhasLiquidacao> LstLinhas = Recibo.LinhaRecibo;
                    DocumentoDeLiquidacao CriarDocLiq = new DocumentoDeLiquidacao(0, Liq.IdRecibo, Liq.NomeCli, Liq.Entidade, Liq.NIF, Liq.DataDoc, TipoDocumentosHelper.GetNossoTipoDoc(Liq.TipoDoc, CnnIdent), Liq.TipoDoc, Liq.Serie, Liq.NumDoc, Liq.Valor, Liq.ModoPag, Liq.Obs, Liq.DataIntro, Liq.DataAtualizacao, IdAgenda);
                    // The saved receipt's ID is the parent reference for each of its lines.
                    CriarDocLiq = SrvDocLiq.SaveDocumento(CriarDocLiq, Utilizador);
                    foreach (LinhasLiquidacao Linha in LstLinhas)
                    {
                        LinhaDocumentoDeLiquidacao LinhaDoc = new LinhaDocumentoDeLiquidacao(0, Linha.IdLinha, Linha.IdRecibo, CriarDocLiq.ID, Linha.ValorRecebido, Linha.ValorPendente, Linha.TipoDocOrig, Linha.SerieOrig, Linha.NumDocOrig, Linha.IdDoc);
                        SrvDocLiq.SaveLinhaDocumento(LinhaDoc, Utilizador);
                    }
                }
            }
        }

        /// <summary>
        /// Método que devolve a conversão de IdDocumento para IBAN dedicado.
        /// </summary>
        /// <param name="Dados"></param>
        /// <param name="LstIdsDocs"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDicIdDocumento_IBANDedicado(AcessoServico Dados, List<string> LstIdsDocs)
        {
            Dictionary<string, string> DicRes = new Dictionary<string, string>();

            // An empty id list returns before any database access.
            if (LstIdsDocs.Count == 0)
            {
                return DicRes;
            }

            // Every dedicated IBAN is derived from the school's IBANdedicado and the student's
            // process number.
            string IBAN_Entidade = Dados.IBANdedicado;

            string Query = @"SELECT Doc.ExternalIDdoc,Aluno.NumeroProcesso,Doc.NIFEntidade FROM FATURACAO_DocumentoDeVenda Doc 
                JOIN FATURACAO_Agenda Ag ON Ag.ID=Doc.IdAgenda
                JOIN I_IdentAluno Aluno ON Aluno.PK_IdentAluno=Ag.IdAluno
                WHERE Doc.ExternalIDdoc IN " + Utils.BuildIn(LstIdsDocs);

            // Links each sales document through its agenda to the student.
            DataTable dr = SQL.Q(BdItem.EscolaFull, Query);

            foreach (DataRow Linha in dr.Rows)
            {
                string ExternalIDdoc = Linha.Try("ExternalIDdoc", "");
                // A missing process number reads as 0 and goes through the same calculation.
                int NumeroProcesso = Linha.Try("NumeroProcesso", 0);
                string IBAN_Dedicado = Utils.CalculaIBAN_Dedicado(IBAN_Entidade, NumeroProcesso.ToString());

                // IBANs that fail IBAN_Dedicado_Valido are left out, and a repeated document id
                // keeps its first IBAN.
                if (Utils.IBAN_Dedicado_Valido(IBAN_Dedicado))
                {
                    if (!DicRes.ContainsKey(ExternalIDdoc))
                    {
                        DicRes.Add(ExternalIDdoc, IBAN_Dedicado);
                    }
                }
            }
            return DicRes;
        }

        public string GetNumeroProcessoAlunoVendas(string IdDoc)
        {
            DocumentosVendaService Service = new DocumentosVendaService();
            // The sales document's entity NIF identifies the student; an unknown document gives
            // "".
            DocumentoDeVenda Doc = Service.GetDocumento(IdDoc);
            if (Doc == null) return "";
            string NifAluno = Doc.NIFEntidade;
            if (!Utils.IsNumeric(NifAluno)) return ""; // Verificar se o NIF é numérico para evitar SQL injection desnecessários

            // Looks the student up by tax number and returns the first match's process number, or
            // "" when there is none.
            string query = "SELECT NumeroProcesso FROM I_IdentAluno WHERE NFiscal = '" + NifAluno.EscapeToSql() + "'";
            DataTable dt = SQL.Q(BdItem.EscolaFull, query);
            if (dt.Rows.Count == 0) return "";
            return dt.Rows[0].Try("NumeroProcesso", "");
        }

        public string GetNumeroProcessoAlunoRecibos(string IdDoc)
        {
            DocumentosLiquidacaoService Service = new DocumentosLiquidacaoService();
            // Same lookup as for sales documents, using the NIF on the settlement document.
            DocumentoDeLiquidacao Doc = Service.GetDocumento(IdDoc);
            if (Doc == null) return "";
            string NifAluno = Doc.NIF;
            if (!Utils.IsNumeric(NifAluno)) return ""; // Verificar se o NIF é numérico para evitar SQL injection desnecessários

            string query = "SELECT NumeroProcesso FROM I_IdentAluno WHERE NFiscal = '" + NifAluno.EscapeToSql() + "'";
            DataTable dt = SQL.Q(BdItem.EscolaFull, query);
            if (dt.Rows.Count == 0) return "";
            return dt.Rows[0].Try("NumeroProcesso", "");
        }

        public string GetNumeroProcessoAlunoDocsCC(string IdDoc)
        {
            DocumentosPendentesCCService Service = new DocumentosPendentesCCService();
            // Same lookup, using the entity NIF of the pending current-account document.
            DocumentoPendenteCC Doc = Service.GetDocumento(IdDoc);
            if (Doc == null) return "";
            string NifAluno = Doc.NIFEntidade;
            if (!Utils.IsNumeric(NifAluno)) return ""; // Verificar se o NIF é numérico para evitar SQL injection desnecessários

            string query = "SELECT NumeroProcesso FROM I_IdentAluno WHERE NFiscal = '" + NifAluno.EscapeToSql() + "'";
            DataTable dt = SQL.Q(BdItem.EscolaFull, query);
            if (dt.Rows.Count == 0) return "";
            return dt.Rows[0].Try("NumeroProcesso", "");
        }

        public string GetNumeroProcessoAluno(int idAluno)
        {
            // Looks the student up by primary key; no row gives "".
            string query = "SELECT NumeroProcesso FROM I_IdentAluno WHERE PK_IdentAluno = " + idAluno;
            DataTable dt = SQL.Q(BdItem.EscolaFull, query);
            if (dt.Rows.Count == 0) return "";
            return dt.Rows[0].Try("NumeroProcesso", "");
        }

        public APIResponse<bool> MBwayAtivo(string cnnIdent)
        {
            AcessoAoServico AccessoServ = new AcessoAoServico(cnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            // No usable access data gives Success false; otherwise the reply carries the
            // MBWayAtivo flag.
            if (DadosAcesso == null || !Utils.TemDadosAcesso(DadosAcesso))
            {
                return new APIResponse<bool>()
                {
                    Success = false,
                    Message = "Sem dados de acesso"
                };
            }

            return new APIResponse<bool>()
            {
                Success = true,
                Message = "Sucesso",
                Dados = DadosAcesso.MBWayAtivo
            };
        }

        public APIResponse<MBWayRespPedido> MBwaySetPedido(string cnnIdent, string telemovel, string idDocumento, string tipoDocumento, string serie, int numero, double valor, string utilizador)
        {
            AcessoAoServico AccessoServ = new AcessoAoServico(cnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            if (DadosAcesso == null || !Utils.TemDadosAcesso(DadosAcesso))
            {
                return new APIResponse<MBWayRespPedido>()
                {
                    Success = false,
                    Message = "Sem dados de acesso"
                };
            }

            // Requests are refused while the feature is off in the access record.
            if (!DadosAcesso.MBWayAtivo)
            {
                return new APIResponse<MBWayRespPedido>()
                {
                    Success = false,
                    Message = "O serviço de MB Way não está ativo"
                };
            }

            WsMBwayService wsMBway = new WsMBwayService();
            // The request reference is built by GetReferenciaMBWay from document type, series and
            // number.
            string Referencia = WsMBwayService.GetReferenciaMBWay(tipoDocumento, serie, numero);

            MBWayRespPedido respPedido = wsMBway.SetPedido(DadosAcesso.MBwayKey, telemovel, Referencia, valor);
            bool Sucesso = false;

            // Success requires a reply whose Estado is "000"; only then is the request stored for
            // CriaRecibosPedidoMBway to find later.
            if (respPedido != null && respPedido.Estado == "000")
            {
                Sucesso = true;

                MBWayPedidosService srvMBway = new MBWayPedidosService();
                MBWayPedidos pedido = new MBWayPedidos(idDocumento, respPedido.IdPedido, tipoDocumento, serie, numero, valor, Referencia, telemovel);
                srvMBway.SavePedido(pedido, utilizador);
            }

            // The reply is returned even on failure, with its description as the message, or an
            // empty message when there was no reply.
            return new APIResponse<MBWayRespPedido>()
            {
                Success = Sucesso,
                Message = respPedido != null ? respPedido.MsgDescricao : "",
                Dados = respPedido
            };
        }

        public APIResponse<List<MBWayRespEstado.PedidoRecibo>> CriaRecibosPedidoMBway(string cnnIdent, List<string> idsPedidos, string utilizador)
        {
            // Request states are read first; if they cannot be read, the method returns without
            // creating any receipt.
            APIResponse<List<MBWayRespEstado.Pedido>> estadosPedidos = GetEstadosPedidoMBway(cnnIdent, idsPedidos);
            APIResponse<List<MBWayRespEstado.PedidoRecibo>> respost = new APIResponse<List<MBWayRespEstado.PedidoRecibo>>();
            AcessoAoServico AccessoServ = new AcessoAoServico(cnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);
            if (estadosPedidos.Dados == null)
            {
                respost.SetValores(null, false, estadosPedidos.Message, "", estadosPedidos.StatusCode);
                return respost;
            }

            respost.Dados = new List<MBWayRespEstado.PedidoRecibo>();

            MBWayPedidosService srvMBway = new MBWayPedidosService();
            Dictionary<string, MBWayPedidos> dicMbWay = srvMBway.GetPedidos(idsPedidos);

            foreach (MBWayRespEstado.Pedido item in estadosPedidos.Dados)
            {
                // Requests not marked "PAGO" are returned with no receipt and the service's
                // message.
                if (item.Estado != "PAGO")
                {
                    respost.Dados.Add(new MBWayRespEstado.PedidoRecibo(item, null, item.MsgDescricao));
                    continue;
                }

                // A paid request that was never stored locally cannot be linked to a document and
                // gets a message instead of a receipt.
                if (!dicMbWay.ContainsKey(item.IdPedido)) //O pedido não existe na base de dados
                {
                    string mensagemFac = "Não foi possivel processar o recibo para o pedido id=" + item.IdPedido;
                    respost.Dados.Add(new MBWayRespEstado.PedidoRecibo(item, null, mensagemFac));
                    continue;
                }

                MBWayPedidos pedido = dicMbWay[item.IdPedido];

                // The receipt is issued for the stored document's id, type, series and number,
                // dated today.
                Documento doc = new Documento();
                doc.IDdoc = pedido.IDdoc;
                doc.TipoDocumento = pedido.TipoDoc;
                doc.Serie = pedido.Serie;
                doc.Numero = pedido.NumDoc;
                doc.DataDoc = DateTime.Today;

                // One receipt is created per paid request, each through its own CriaRecibo call.
                APIResponse<Documento> criaReciboResponse = CriaRecibo(DadosAcesso, utilizador, doc);
                respost.Dados.Add(new MBWayRespEstado.PedidoRecibo(item, criaReciboResponse.Dados, criaReciboResponse.Message));
            }

            return respost;
        }

        public APIResponse<List<MBWayRespEstado.Pedido>> GetEstadosPedidoMBway(string cnnIdent, List<string> idsPedidos)
        {
            APIResponse<List<MBWayRespEstado.Pedido>> resposta = new APIResponse<List<MBWayRespEstado.Pedido>>();
            AcessoAoServico AccessoServ = new AcessoAoServico(cnnIdent);
            AcessoServico DadosAcesso = AccessoServ.Get(1);

            WsMBwayService wsMBway = new WsMBwayService();
            // Uses the MBwayKey of access record 1 to ask the service about the given request ids.
            MBWayRespEstado estadoPedidos = wsMBway.GetEstadoPedidos(DadosAcesso.MBwayKey, idsPedidos);
            if (estadoPedidos == null)
            {
                // A null reply from the service becomes a BadRequest status with no data.
                resposta.SetValores(null, false, "Não foi possivel obter dados", "", System.Net.HttpStatusCode.BadRequest);
                return resposta;
            }

            resposta.Dados = new List<MBWayRespEstado.Pedido>();
            foreach (MBWayRespEstado.Pedido pedido in estadoPedidos.EstadoPedidos)
            {
                resposta.Dados.Add(pedido);
            }

            return resposta;
        }

        /// <summary>
        /// Creates one receipt for one document through the web service and wraps the result.
        /// </summary>
        private APIResponse<Documento> CriaRecibo(AcessoServico ac, string utilizador, Documento doc)
        {

            APIResponse<Documento> resposta = new APIResponse<Documento>();

            WsFaturacaoDocumentosV2 wsFaturacaoDocumentos = new WsFaturacaoDocumentosV2(ac);
            string MsgErro = "";
            // Without a default receipt series nothing is sent and Success stays at its default.
            string Serie = GetSeriePorDefeito(ac, Faturacao.ExternalServices.TipoDocumento.Recibo);
            if (string.IsNullOrEmpty(Serie))
            {
                resposta.Message = "Série inválida";
                return resposta;
            }

            // The receipt uses payment mode "MBWAY" and type "RE", with the default receipt series
            // passed in both series arguments.
            Documento Recibo = wsFaturacaoDocumentos.CriaRecibo(new List<Documento>() { doc }, "MBWAY", Serie, "RE", out MsgErro, "", doc.DataDoc, utilizador, Serie);

            // Success is true only when the service returned a receipt; the message always carries
            // the service's error text.
            if (Recibo != null)
            {
                resposta.Success = true;
            }
            resposta.Dados = Recibo;
            resposta.Message = MsgErro;

            return resposta;
        }

        public Tuple<string, string> GetNumeroProcessoNifAluno(string cnnIdent, int idAluno)
        {
            // Unlike the other process-number lookups, this one queries through the caller's
            // connection identifier.
            string query = "SELECT NumeroProcesso, NFiscal FROM I_IdentAluno WHERE PK_IdentAluno = " + idAluno;
            DataTable dt = SQL.Q(cnnIdent, query);
            // Null when the student does not exist; otherwise Item1 is the process number and
            // Item2 is the tax number, each "" when missing.
            if (dt.Rows.Count == 0) return null;
            DataRow linha = dt.Rows[0];
            string numeroProcesso = linha.Try("NumeroProcesso", "");
            string nif = linha.Try("NFiscal", "");
            return Tuple.Create(numeroProcesso, nif);
        }

        public bool GravaEmailResponsaveis(int idAluno, string utilizadorLOG, int userID)
        {
            try
            {
                // Id 0 is refused before any database access.
                if (idAluno == 0) return false;

                // The connection identifier comes from the EscolaFull database setting, not from
                // the caller.
                string cnnIdent = SQL.GetConnectionString(BdItem.EscolaFull);
                API.V1.AcessoAoServico AccessoServ = new AcessoAoServico(cnnIdent);
                AcessoServico DadosAcesso = AccessoServ.Get(1);
                if (DadosAcesso == null) return false;
                if (!Utils.TemDadosAcesso(DadosAcesso)) return false;
                // Only the NIFRalvoVan school saves responsible persons' emails; any other school
                // gets false.
                if (DadosAcesso.Nif != FaturacaoService.NIFRalvoVan) return false;
                ResponsaveisFinanceiros Srv = new ResponsaveisFinanceiros(cnnIdent);
                Srv.GravaEmailResponsaveis(idAluno, utilizadorLOG, userID);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
