/*
 * Reads, stores and builds RemessaBancaria batches through SisoDb sessions from DAL.DB, opening a
 * new session in each method so that nothing is held between calls. GetDocumentosParaCobrancas
 * collects invoices from agendas and drops three kinds: those with receipt entries, those already
 * in a stored batch, and those whose payer has no active mandate or has PagtmoDD set to false.
 * ProcessaRemBancariaAgendaDocs turns such a list into an unsaved batch with one line per matched
 * invoice, and Save then stores it and stamps its lines with the batch id. The other queries scan
 * stored batches newest-first by Id to report rejected lines and each mandate's latest collection
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using SisoDb;

namespace Faturacao.API.V2
{
    public class RemessasBanco : API
    {
        /// <summary>
        /// Kept only to build MandatosCliente and ResponsaveisFinanceiros instances with the same
        /// identifier; the data access in this class goes through DAL.DB instead.
        /// </summary>
        string CnnStr;
        public RemessasBanco(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;

        }

        /// <summary>
        /// Returns whatever GetById yields for the id; the session is disposed before the caller
        /// uses the result.
        /// </summary>
        public RemessaBancaria Get(int id)
        {
            using (ISession sb = DAL.DB.GetSession())
            {
                return sb.GetById<RemessaBancaria>(id);
            }
        }

        /// <summary>
        /// Loads every stored batch, with its LinhasRem, into memory. Most history queries below
        /// start from this and filter in memory, so their cost grows with the whole history.
        /// </summary>
        public List<RemessaBancaria> Get()
        {
            using (ISession sb = DAL.DB.GetSession())
            {
                return sb.Query<RemessaBancaria>().ToList();
            }
        }

        /// <summary>
        /// Filters on Ano alone; no payment state of the batch or its lines is checked.
        /// </summary>
        public List<RemessaBancaria> GetPagasAno(int Ano)
        {
            using (ISession sb = DAL.DB.GetSession())
            {
                return sb.Query<RemessaBancaria>().Where(r => r.Ano == Ano).ToList();
            }
        }


        /// <summary>
        /// A batch counts as exported when IdFicheiro is above zero, a value set through
        /// UpdateIdFicheiro; zero means no file yet.
        /// </summary>
        public List<RemessaBancaria> GetExportadasCEPA()
        {
            using (ISession sb = DAL.DB.GetSession())
            {

                return sb.Query<RemessaBancaria>().Where(r => r.IdFicheiro > 0).ToList();

            }
        }

        public List<RemessaBancaria> GetExportadasCEPAAno(int Ano)
        {
            using (ISession sb = DAL.DB.GetSession())
            {

                return sb.Query<RemessaBancaria>().Where(r => r.IdFicheiro > 0 && r.Ano == Ano).ToList();

            }
        }

        /// <summary>
        /// Returns false both for a batch without a file and for an id that matches no batch.
        /// </summary>
        public bool TemFicheiroCEPA(int IdRemessa)
        {
            using (ISession sb = DAL.DB.GetSession())
            {

                return sb.Query<RemessaBancaria>().Where(r => r.IdFicheiro > 0 && r.Id == IdRemessa).ToList().Count > 0;

            }
        }

        /// <summary>
        /// Deletes whatever the id names, with no IdFicheiro check; PodeApagar is the separate test
        /// for that.
        /// </summary>
        public void Delete(int IdRemessa)
        {
            using (ISession sb = DAL.DB.GetSession())
            {
                sb.DeleteById<RemessaBancaria>(IdRemessa);
            }
        }
        /// <summary>
        /// True only when the batch exists and IdFicheiro is exactly zero, so an unknown id gives
        /// false.
        /// </summary>
        public bool PodeApagar(int IdRemessa)
        {
            using (ISession sb = DAL.DB.GetSession())
            {

                return sb.Query<RemessaBancaria>().Where(r => r.Id == IdRemessa && r.IdFicheiro == 0).ToList().Count > 0;

            }
        }

        /// <summary>
        /// Builds the batch in memory only; nothing is saved here. Lines are created with Rem.Id as
        /// set by the constructor, and Save later replaces a zero IdRemessa with the real id.
        /// </summary>
        public RemessaBancaria ProcessaRemBancariaAgendaDocs(int Ano, List<Faturacao.ExternalServices.Domain.Documento> LstDocumentos, DateTime DataCobranca)
        {

            // The year given to the constructor is overwritten by Ano below, so the argument
            // decides the batch year.
            RemessaBancaria Rem = new RemessaBancaria(DateTime.Now.Year, DateTime.Today, 0, DataCobranca);

            MandatosCliente _mCliente = new MandatosCliente(CnnStr);

            // Indexes active mandates by NIF; when two active mandates share a NIF, the first one
            // returned by GetAtivos is the one used.
            Dictionary<string, Mandatos> _dcMandatos = new Dictionary<string, Mandatos>();

            List<Mandatos> _lstMandatosAtivos = _mCliente.GetAtivos();
            foreach (Mandatos ma in _lstMandatosAtivos)
            {
                if (!_dcMandatos.ContainsKey(ma.NIF))
                {
                    _dcMandatos.Add(ma.NIF, ma);
                }
            }

            Rem.Ano = Ano;
            // An empty document list returns a batch with no lines and skips the ValorTotal sum at
            // the end.
            if (LstDocumentos.Count == 0) return Rem;


            List<string> ids = LstDocumentos.Select(x => x.IDdoc).Distinct().ToList();

            // Only documents whose TipoDocumento equals this description string are turned into
            // lines; every other type is skipped.
            string _str_TipoDoc_Fatura = Helpers.Utils.GetEnumDescription(ExternalServices.TipoDocumento.Fatura);
            Faturacao.DBASE.Services.Agendas.AgendaService agendaService = new DBASE.Services.Agendas.AgendaService();
            Faturacao.API.V1.ResponsaveisFinanceiros webApiRespFin = new V1.ResponsaveisFinanceiros(CnnStr);
            Dictionary<int, Responsavel> dcResponsaveis = webApiRespFin.GetDc();

            foreach (Faturacao.ExternalServices.Domain.Documento doc in LstDocumentos)
            {

                if (doc.TipoDocumento != _str_TipoDoc_Fatura) continue;

                // The client's own mandate wins; the responsible person's NIF is tried only when
                // the client has none, and a document matching neither is skipped. Example: client
                // NIF without a mandate but NifResponsavel with one gives a line that uses that
                // person's mandate, IBAN and BIC while still recording the client's NIF and name.
                string _PesquisaNif = doc.Cliente.Nif;
                if (!_dcMandatos.ContainsKey(doc.Cliente.Nif))
                {
                    if (!_dcMandatos.ContainsKey(doc.NifResponsavel))
                    {
                        continue;
                    }
                    _PesquisaNif = doc.NifResponsavel;
                }
                if (_dcMandatos.ContainsKey(_PesquisaNif))
                {

                    Mandatos _MandatoAssinado = _dcMandatos[_PesquisaNif];

                    // Direct debit is the default. Only a Responsavel found by RefIdResponsavel
                    // whose NIF equals the NIF whose mandate was chosen can turn it off, through a
                    // non-null PagtmoDD; null leaves it on.
                    bool _pagar_dd = true;
                    if (doc.RefIdResponsavel > 0
                        && dcResponsaveis.ContainsKey(doc.RefIdResponsavel))
                    {


                        Responsavel resp = dcResponsaveis[doc.RefIdResponsavel];
                        if (resp.Nif == _PesquisaNif)
                        {
                            if (resp.PagtmoDD != null) _pagar_dd = resp.PagtmoDD.Value;
                        }
                    }




                    if (_pagar_dd)
                    {
                        // Bank data and mandate state come from the chosen mandate, not from the
                        // document; the amount is rounded to two decimals before storing.
                        Rem.LinhasRem.Add(
                            new LinhasRemessasBanc(Rem.Id, doc.IDdoc, doc.TipoDocumento, doc.Serie, doc.Numero, doc.Cliente.Nif
                                            , _MandatoAssinado.GetMandatoStr(), doc.Cliente.Nome, _MandatoAssinado.IBAN, _MandatoAssinado.BIC
                                            , Helpers.Utils.Arredonda(doc.TotalDocumento, 2), _MandatoAssinado.EstadoEnvio, _MandatoAssinado.DataAssinatura
                                            , _MandatoAssinado.EstadoEnvio));
                    }



                }
            }
            // Sums the already rounded line amounts, so the total matches the lines; it is zero
            // when no document qualified.
            Rem.ValorTotal = Rem.LinhasRem.Sum(x => x.TotalDocumento);

            return Rem;
        }

        /// <summary>
        /// Chooses Update or Insert by whether a stored batch has Dados.Id. A new batch from
        /// ProcessaRemBancariaAgendaDocs has lines with IdRemessa 0; after Insert fills Dados.Id,
        /// those lines take the new id and a second Update persists them.
        /// </summary>
        public RemessaBancaria Save(RemessaBancaria Dados)
        {

            using (ISession sb = DAL.DB.GetSession())
            {

                if (sb.Exists<RemessaBancaria>(Dados.Id))
                {
                    sb.Update<RemessaBancaria>(Dados);
                }
                else
                {
                    sb.Insert<RemessaBancaria>(Dados);
                }


                if (Dados.LinhasRem != null)
                {
                    // If even one line has IdRemessa 0, every line is overwritten with Dados.Id,
                    // not only the zero ones.
                    bool _tem_linhas_sem_id = Dados.LinhasRem.Exists(x => x.IdRemessa == 0);

                    if (_tem_linhas_sem_id)
                    {
                        foreach (var lin in Dados.LinhasRem)
                        {
                            lin.IdRemessa = Dados.Id;
                        }
                        sb.Update<RemessaBancaria>(Dados);
                    }
                }

                return Dados;
            }

        }


        /// <summary>
        /// Changes the caller's object before saving, so the returned batch and the argument are
        /// the same instance.
        /// </summary>
        public RemessaBancaria UpdateIdFicheiro(RemessaBancaria Dados, int IdFicheiro)
        {
            Dados.IdFicheiro = IdFicheiro;
            return Save(Dados);
        }

        /// <summary>
        /// Removes duplicates only within each batch; a document placed in two batches appears
        /// twice in the result.
        /// </summary>
        public List<string> GetListaIdsDocumentos()
        {
            List<RemessaBancaria> Lista = Get();
            List<string> LstIds = new List<string>();
            foreach (RemessaBancaria _Rem in Lista)
            {
                List<string> _Linhas = _Rem.LinhasRem.Select(x => x.IDDocOrig).Distinct().ToList();
                LstIds.AddRange(_Linhas);
            }
            return LstIds;
        }

        /// <summary>
        /// Adds every line's IDDocOrig from every stored batch, duplicates included, so a document
        /// that was ever batched, even if rejected, is later excluded from
        /// GetDocumentosParaCobrancas.
        /// </summary>
        public List<string> GetListaIdsDocsExistentesNasCobrancas()
        {
            List<string> LstIds = new List<string>();
            using (ISession sb = DAL.DB.GetSession())
            {

                List<RemessaBancaria> Lista = Get();
                foreach (RemessaBancaria _Rem in Lista)
                {
                    foreach (LinhasRemessasBanc l in _Rem.LinhasRem)
                    {
                        LstIds.Add(l.IDDocOrig);
                    }
                }
            }
            return LstIds;
        }

        /// <summary>
        /// Maps agenda lines to invoice documents marked for direct debit ("DD"), one per document
        /// and agenda, sorted by client name then NIF.
        /// </summary>
        List<Documento> GetDocumentosVendaDebitoDireto(List<Faturacao.DBASE.Models.Agenda.Agenda> LstAgendas, Dictionary<int, Faturacao.Responsavel> DcRes, bool VerificaSeTemRecibos)
        {
            Faturacao.DBASE.Services.Documentos.DocumentosVendaService _doc_serv = new DBASE.Services.Documentos.DocumentosVendaService();

            // Loads every sales document of type "FA" and indexes it by ExternalIDdoc; a repeated
            // id keeps its first document.
            List<Faturacao.DBASE.Models.Documentos.DocumentoDeVenda> ListaDocs = _doc_serv.GetDocumentosAgendaTipoDoc(new List<string>() { "FA" });
            Dictionary<string, DBASE.Models.Documentos.DocumentoDeVenda> dcListaDocs = new Dictionary<string, DBASE.Models.Documentos.DocumentoDeVenda>();
            foreach (var doc in ListaDocs)
            {

                if (!dcListaDocs.ContainsKey(doc.ExternalIDdoc))
                {
                    dcListaDocs.Add(doc.ExternalIDdoc, doc);
                }
            }

            Dictionary<string, List<LinhasLiquidacao>> dcDocsLiquidacao = new Dictionary<string, List<LinhasLiquidacao>>();
            // With the flag set, fetches receipt lines for those ids; any document with an entry
            // is skipped in the loop below.
            if (VerificaSeTemRecibos)
            {
                Faturacao.DBASE.Services.Documentos.DocumentosGeralService _dserv = new Faturacao.DBASE.Services.Documentos.DocumentosGeralService();
                dcDocsLiquidacao = _dserv.GetDcIdDocsRecibos(dcListaDocs.Keys.ToList());
            }


            // Only agendas of students linked to some Responsavel in DcRes are considered.
            List<int> _idsAlunos = DcRes.Select(x => x.Value.IdAluno).Distinct().ToList();

            List<Faturacao.ExternalServices.Domain.Documento> LstDoc = new List<Documento>();

            Faturacao.DBASE.Services.Agendas.AgendaService agendaService = new DBASE.Services.Agendas.AgendaService();

            Dictionary<int, List<DBASE.Models.Agenda.LinhaAgenda>> dcAgendaLinhas = agendaService.GetDicIdAgendaLinhasAgenda(LstAgendas.Select(x => x.ID).ToList());
            foreach (Faturacao.DBASE.Models.Agenda.Agenda ag in LstAgendas)
            {
                // Agendas without any lines in the fetched dictionary produce no documents.
                if (_idsAlunos.Contains(ag.IdAluno) && dcAgendaLinhas.ContainsKey(ag.ID))
                {


                    List<Faturacao.DBASE.Models.Agenda.LinhaAgenda> _LstLinhasAgenda = dcAgendaLinhas[ag.ID];
                    if (_LstLinhasAgenda != null)
                    {


                        // Agenda lines with no IDdoc are dropped, since nothing could be looked up
                        // for them.
                        List<Faturacao.DBASE.Models.Agenda.LinhaAgenda> LstLinhas = _LstLinhasAgenda.FindAll(x => !string.IsNullOrWhiteSpace(x.IDdoc));
                        // Keeps only the first line for each document in an agenda, so an invoice
                        // billed in several lines is offered once.
                        LstLinhas = LstLinhas.GroupBy(x => x.IDdoc).Select(y => y.First()).ToList();
                        foreach (Faturacao.DBASE.Models.Agenda.LinhaAgenda linha in LstLinhas)
                        {
                            //buscar documento de venda
                            if (VerificaSeTemRecibos
                                && dcDocsLiquidacao.ContainsKey(linha.IDdoc))
                                continue;

                            // A line yields a document only if its IDdoc is among the loaded "FA"
                            // documents and that document is not annulled and has the invoice
                            // description type.
                            if (dcListaDocs.ContainsKey(linha.IDdoc))
                            {
                                Faturacao.DBASE.Models.Documentos.DocumentoDeVenda doc = dcListaDocs[linha.IDdoc];
                                if (!doc.Anulado && doc.TipoDoc == Helpers.Utils.GetEnumDescription(Faturacao.ExternalServices.TipoDocumento.Fatura))
                                {
                                    Faturacao.ExternalServices.Domain.Documento ext_doc = new Faturacao.ExternalServices.Domain.Documento();
                                    ext_doc.Cliente.Nif = doc.NIFEntidade;
                                    ext_doc.Cliente.Nome = doc.NomeEntidade;

                                    ext_doc.IDdoc = doc.ExternalIDdoc;
                                    ext_doc.Numero = doc.Numero;
                                    ext_doc.TipoDocumento = doc.TipoDoc;
                                    ext_doc.Serie = doc.Serie;
                                    ext_doc.DataDoc = doc.DataDocumento.Value;
                                    // A missing due date becomes DateTime.MinValue instead of
                                    // failing.
                                    ext_doc.DataVencimento = doc.DataVencimento.GetValueOrDefault();
                                    ext_doc.TotalDocumento = doc.ValorTotal;
                                    ext_doc.DescricaoDoc = linha.DescricaoDocumento;
                                    ext_doc.ModoPag = "DD";

                                    ext_doc.RefIdAgenda = linha.AgendaID;
                                    // The agenda line's responsible id is what
                                    // GetDocumentosParaCobrancas later uses to find the payer and
                                    // the mandate NIF.
                                    ext_doc.RefIdResponsavel = linha.IdResponsavel;
                                    ext_doc.Anulado = doc.Anulado;

                                    LstDoc.Add(ext_doc);




                                }

                            }



                        }
                    }
                }
            }
            LstDoc = LstDoc.OrderBy(x => x.Cliente.Nome).ThenBy(y => y.Cliente.Nif).ToList();

            return LstDoc;

        }

        /// <summary>
        /// The returned documents carry NifResponsavel, which ProcessaRemBancariaAgendaDocs falls
        /// back on when the client NIF has no mandate.
        /// </summary>
        public List<Documento> GetDocumentosParaCobrancas()
        {
            Faturacao.DBASE.Services.Agendas.AgendaService _agServ = new DBASE.Services.Agendas.AgendaService();
            List<Faturacao.ExternalServices.Domain.Documento> _ListaDoc = new List<Documento>();

            Faturacao.API.V1.ResponsaveisFinanceiros _apiRespFin = new Faturacao.API.V1.ResponsaveisFinanceiros(CnnStr);
            Faturacao.API.V2.MandatosCliente _mands = new MandatosCliente(CnnStr);

            Dictionary<int, Faturacao.Responsavel> dcRes = _apiRespFin.GetDc();
            Dictionary<string, Mandatos> dcNifsMandAtivos = _mands.GetDcNifsAtivos();
            List<int> _lstIdAluno = dcRes.Select(x => x.Value.IdAluno).Distinct().ToList();
            List<Faturacao.DBASE.Models.Agenda.Agenda> LstAgendas = _agServ.GetAgendasLstIdsAlunos(_lstIdAluno);
            // Maps each agenda id to the NIFs of its responsible people; it is the fallback when a
            // document's RefIdResponsavel is not in dcRes.
            Dictionary<int, List<string>> _dcNifResponsaveisLinhasAgenda = _agServ.GetDcIdAgendaNifsResponsaveis(LstAgendas, dcRes);


            // Passing true drops invoices that already have receipt entries.
            _ListaDoc = GetDocumentosVendaDebitoDireto(LstAgendas, dcRes, true);

            List<string> LstIds = GetListaIdsDocsExistentesNasCobrancas();
            // Drops documents already present in any stored batch, so the same invoice is never
            // offered twice.
            if (LstIds.Count > 0)
            {
                _ListaDoc.RemoveAll(x => LstIds.Contains(x.IDdoc));
            }

            List<string> LstIdsDocRemover = new List<string>();
            foreach (Faturacao.ExternalServices.Domain.Documento ext_doc in _ListaDoc)
            {
                string _nif = "";
                // Unknown responsible id: the agenda's first NIF is used and must have an active
                // mandate. If the agenda has no entry either, the document stays, with
                // NifResponsavel set to an empty string.
                if (!dcRes.ContainsKey(ext_doc.RefIdResponsavel))
                {
                    if (_dcNifResponsaveisLinhasAgenda.ContainsKey(ext_doc.RefIdAgenda))
                    {
                        // A null NIF (no NIF stored, or an empty list) has no mandate.
                        _nif = _dcNifResponsaveisLinhasAgenda[ext_doc.RefIdAgenda].FirstOrDefault();
                        if (_nif == null || !dcNifsMandAtivos.ContainsKey(_nif))
                        {
                            LstIdsDocRemover.Add(ext_doc.IDdoc);
                            continue;
                        }

                    }
                    ext_doc.NifResponsavel = _nif;
                }
                else
                {
                    // Known responsible: its NIF must have an active mandate. The id is already
                    // known to be in dcRes and resp.Nif is _nif, so the only further filter is
                    // PagtmoDD; for example, PagtmoDD false removes the document, while null keeps
                    // it.
                    _nif = dcRes[ext_doc.RefIdResponsavel].Nif;

                    if (_nif == null || !dcNifsMandAtivos.ContainsKey(_nif))
                    {
                        LstIdsDocRemover.Add(ext_doc.IDdoc);
                    }
                    else
                    {
                        bool _pagar_dd = true;
                        if (ext_doc.RefIdResponsavel > 0
                            && dcRes.ContainsKey(ext_doc.RefIdResponsavel))
                        {
                            Responsavel resp = dcRes[ext_doc.RefIdResponsavel];
                            if (resp.Nif == _nif)
                            {
                                if (resp.PagtmoDD != null) _pagar_dd = resp.PagtmoDD.Value;
                            }
                        }

                        if (!_pagar_dd)
                        {
                            LstIdsDocRemover.Add(ext_doc.IDdoc);
                        }
                        else
                        {
                            ext_doc.NifResponsavel = _nif;
                        }
                    }
                }
            }

            // Removal is done after the loop because the list cannot be changed while it is being
            // enumerated.
            if (LstIdsDocRemover.Count > 0)
            {
                _ListaDoc.RemoveAll(x => LstIdsDocRemover.Contains(x.IDdoc));
            }

            // The final order by Numero replaces the name and NIF order from
            // GetDocumentosVendaDebitoDireto.
            _ListaDoc = _ListaDoc.OrderBy(x => x.Numero).ToList();

            return _ListaDoc;
        }

        /// <summary>
        /// Returns at most one rejected line per document, from the newest exported batch that
        /// rejected it, leaving out documents that are settled or accepted elsewhere.
        /// </summary>
        public List<LinhasRemessasBanc> GetLinhasDocsRejeitadosNaCobrancas(bool VerificaSeTemRecibos)
        {
            List<LinhasRemessasBanc> _list = new List<LinhasRemessasBanc>();
            using (ISession sb = DAL.DB.GetSession())
            {
                List<RemessaBancaria> AllRemessas = Get().OrderByDescending(x => x.Id).ToList();

                //remessas com problemas no fornecedor
                List<LinhasRemessasBanc> LstLinhasSemCodCabeca = new List<LinhasRemessasBanc>();
                // Documents found in any batch with a blank RespCodigoMsgCabecalho are excluded
                // from the result, whatever code their lines carry.
                foreach (RemessaBancaria r in AllRemessas.FindAll(x => string.IsNullOrWhiteSpace(x.RespCodigoMsgCabecalho)))
                {
                    LstLinhasSemCodCabeca.AddRange(r.LinhasRem);
                }

                List<LinhasRemessasBanc> AllLinhas = new List<LinhasRemessasBanc>();
                foreach (RemessaBancaria r in AllRemessas)
                {
                    AllLinhas.AddRange(r.LinhasRem);
                }
                // A document with a line coded "0000" in any batch is also excluded, even if
                // another batch rejected it.
                List<LinhasRemessasBanc> _LinhasComReversao = AllLinhas.FindAll(x => x.CodigoReversao == "0000");
                List<string> _LstIdsDocsLinReversao = _LinhasComReversao.Select(x => x.IDDocOrig).Distinct().ToList();
                List<string> _LstIdsDocsLinSemCodCabeca = LstLinhasSemCodCabeca.Select(x => x.IDDocOrig).Distinct().ToList();

                _LstIdsDocsLinSemCodCabeca.AddRange(_LstIdsDocsLinReversao);

                // Only batches with a file (IdFicheiro above zero) are scanned for rejected lines.
                List<RemessaBancaria> RemesasCEPA = AllRemessas.FindAll(x => x.IdFicheiro > 0).ToList();
                Dictionary<string, List<LinhasLiquidacao>> dcDocsLiquidacao = new Dictionary<string, List<LinhasLiquidacao>>();
                if (VerificaSeTemRecibos)
                {
                    Faturacao.DBASE.Services.Documentos.DocumentosGeralService _dserv = new Faturacao.DBASE.Services.Documentos.DocumentosGeralService();
                    // Without arguments, receipts are fetched for all documents, not only the
                    // batched ones.
                    dcDocsLiquidacao = _dserv.GetDcIdDocsRecibos();
                }
                foreach (RemessaBancaria remCEPA in RemesasCEPA)
                {
                    List<LinhasRemessasBanc> LstLinhasRemsRejeitadas = remCEPA.LinhasRem.FindAll(x => x.CodigoReversao != "0000");
                    foreach (LinhasRemessasBanc LinhaRem in LstLinhasRemsRejeitadas)
                    {
                        // A candidate line must have a document id and a non-blank reversal code
                        // other than "0000", and its document must not be in the exclusion list.
                        if (!_LstIdsDocsLinSemCodCabeca.Contains(LinhaRem.IDDocOrig)
                            && !string.IsNullOrEmpty(LinhaRem.IDDocOrig)
                            && !string.IsNullOrWhiteSpace(LinhaRem.CodigoReversao))
                        {
                            // A document counts as unsettled when it has no receipt entry or an
                            // empty list of them; with the flag off the dictionary is empty, so
                            // every candidate passes.
                            if (!dcDocsLiquidacao.ContainsKey(LinhaRem.IDDocOrig)
                                || dcDocsLiquidacao[LinhaRem.IDDocOrig].Count <= 0)
                            {
                                // Batches are scanned newest-first, so the first line kept for a
                                // document comes from its newest rejecting batch and older ones
                                // are ignored.
                                LinhasRemessasBanc _l = _list.Find(x => x.IDDocOrig == LinhaRem.IDDocOrig);
                                if (_l == null)
                                {
                                    _list.Add(LinhaRem);
                                }
                            }
                        }
                    }
                }
            }
            return _list;
        }

        /// <summary>
        /// Walking batches newest-first and keeping the first line per Mandato gives each mandate
        /// its most recent collection date, state and reversal details.
        /// </summary>
        public Dictionary<string, Faturacao.ExternalServices.Domain.EstadoCobranca> GetInformacaoMandatosUltimaCobranca()
        {
            Dictionary<string, Faturacao.ExternalServices.Domain.EstadoCobranca> _Dc = new Dictionary<string, Faturacao.ExternalServices.Domain.EstadoCobranca>();
            List<RemessaBancaria> AllRemessas = Get().OrderByDescending(X => X.Id).ToList();
            foreach (RemessaBancaria rem in AllRemessas)
            {
                foreach (var linha in rem.LinhasRem)
                {
                    if (!_Dc.ContainsKey(linha.Mandato))
                    {
                        _Dc.Add(linha.Mandato, new EstadoCobranca(linha.Mandato, rem.DataCobranca, linha.EstadoCobranca, linha.CodigoReversao, linha.DescricaoReversao));
                    }
                }
            }
            return _Dc;
        }

        /// <summary>
        /// For each mandate, returns the DataCobranca of the newest batch that holds a line with
        /// EstadoCobranca "FRST" for it.
        /// </summary>
        public Dictionary<string, DateTime> GetDcMandatos_DataCobrancasInicias()
        {
            Dictionary<string, DateTime> _Dc = new Dictionary<string, DateTime>();
            List<RemessaBancaria> AllRemessas = Get().FindAll(x => x.LinhasRem.Any(y => y.EstadoCobranca == "FRST")).OrderByDescending(X => X.Id).ToList();
            foreach (RemessaBancaria rem in AllRemessas)
            {
                foreach (var linha in rem.LinhasRem)
                {
                    if (linha.EstadoCobranca == "FRST"
                        && !_Dc.ContainsKey(linha.Mandato))
                    {
                        _Dc.Add(linha.Mandato, rem.DataCobranca);
                    }
                }
            }
            return _Dc;
        }

        /// <summary>
        /// Returns the state from the newest batch containing the mandate, or null when no line
        /// carries it; both loops stop at the first match.
        /// </summary>
        public EstadoCobranca GetInformacaoMandatoUltimaCobranca(string Mandato)
        {
            EstadoCobranca retorno = null;
            List<RemessaBancaria> AllRemessas = Get().FindAll(x => x.LinhasRem.Any(y => y.Mandato == Mandato)).OrderByDescending(X => X.Id).ToList();
            foreach (RemessaBancaria rem in AllRemessas)
            {
                foreach (var linha in rem.LinhasRem)
                {
                    if (linha.Mandato == Mandato)
                    {
                        retorno = new EstadoCobranca(linha.Mandato, rem.DataCobranca, linha.EstadoCobranca, linha.CodigoReversao, linha.DescricaoReversao);
                        break;
                    }
                }
                if (retorno != null)
                    break;
            }
            return retorno;
        }

    }
}
