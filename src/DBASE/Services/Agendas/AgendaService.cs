/*
 * Keeps billing agendas, one per student and school year, and their lines of expected charges.
 * Lines come from payment plans or manual entries and are split among the student's active
 * financial guardians. Plan application runs under the static lock: the public AplicarPlano loads
 * guardians, plan and agenda, the private overload rebuilds the unbilled plan lines, then each
 * unbilled manual line is re-split through AlterarLinhaAgenda and CriaLinhas. Whole line lists are
 * written through SaveAgenda(agenda, lines, user). Lines with a document description survive plan
 * rebuilding, and the edit and delete checks refuse lines with a description or a request GUID.
 * Other methods recover processed documents, assemble credit notes, report duplicate lines and
 * choose guardians for email.
 */
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using Faturacao.Logs;
using Faturacao.Services;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Faturacao.DBASE.Services.Agendas
{
    public partial class AgendaService : BaseService
    {
        /// <summary>
        /// Static, so one lock is shared by every AgendaService instance and plan application is
        /// serialised across the process. RegenerarAgendasComPlano calls the public AplicarPlano
        /// while it already holds this lock. C# locks are re-entrant on the same thread, so the
        /// nested lock does not block.
        /// </summary>
        private static object sem = new object();

        public List<Agenda> GetAgendas()
        {
            return Get<Agenda>();
        }
        /// <summary>
        /// Counts agenda rows in the database through its own connection, without loading them.
        /// </summary>
        public long GetNumeroAgendas()
        {
            using (IDbConnection db = DBFactory.Open())
            {
                return db.Count<Agenda>();
            }
        }
        public Agenda GetAgenda(int Id)
        {
            return Get<Agenda>(Id);
        }
        public LinhaAgenda GetLinhaAgenda(int Id)
        {
            return Get<LinhaAgenda>(Id);
        }
        /// <summary>
        /// Every save stamps a new random ConcurrencyToken. A copy loaded before any later save
        /// then no longer matches the stored token, and VerificaSeHaAlteracoesPorOutroUtilizador
        /// reports it as changed.
        /// </summary>
        public Agenda SaveAgenda(Agenda p, string Utilizador)
        {
            p.ConcurrencyToken = Guid.NewGuid().ToString();
            return Save(p, Utilizador);
        }
        /// <summary>
        /// Saves the agenda header and, when a list is given, makes that list the agenda's line
        /// set. Returns the ID of the agenda that owns the data, which may differ from agenda.ID.
        /// If GetAgenda(IdAluno, AnoLetivo) finds another agenda for the same student and year,
        /// nothing is written and that agenda's ID is returned. A null list saves only the header;
        /// an empty list is still passed on to the removal step.
        /// </summary>
        public int SaveAgenda(Agenda agenda, List<LinhaAgenda> LinhasAgenda, string Utilizador)
        {
            using (IDbConnection db = DBFactory.Open())
            {
                Agenda Ag = GetAgenda(agenda.IdAluno, agenda.AnoLetivo);
                // Example: agenda 7 is stored for this student and year. Passing a new agenda (ID
                // 0) or agenda 9 returns 7 and saves nothing. Only passing agenda 7 itself reaches
                // the save below.
                if (Ag != null && Ag.ID > 0 && agenda.ID == 0)
                {
                    return Ag.ID;
                }
                else if (Ag != null && Ag.ID > 0 && Ag.ID != agenda.ID)
                {
                    return Ag.ID;
                }

                // The header is saved first because a new agenda only gets here the ID its lines
                // need. The local variable is replaced with the saved object.
                agenda = SaveAgenda(agenda, Utilizador);
                if (LinhasAgenda != null)
                {
                    // Runs before any line is saved and receives the agenda ID with the full list
                    // to keep. Stored lines left out of the list are handled there, not in this
                    // loop.
                    RemoveLinhasSemDocumentoQueNaoEstaoNaLista(agenda.ID, LinhasAgenda);
                    foreach (var Op in LinhasAgenda)
                    {
                        // Every line is reassigned to this agenda, including lines built for an
                        // agenda that had ID 0 before the header save.
                        Op.AgendaID = agenda.ID;
                        SaveLinhaAgenda(Op, Utilizador);
                    }
                }

                return agenda.ID;
            }
        }
        /// <summary>
        /// Optimistic concurrency check against the stored row. A null argument, or an agenda no
        /// longer in the database, counts as unchanged and returns false.
        /// </summary>
        public bool VerificaSeHaAlteracoesPorOutroUtilizador(Agenda Agenda)
        {
            if (Agenda == null)
            {
                return false;
            }
            Agenda AgendaDb = GetAgenda(Agenda.ID);
            if (AgendaDb == null)
            {
                return false;
            }

            return Agenda.ConcurrencyToken != AgendaDb.ConcurrencyToken;
        }
        /// <summary>
        /// Returns true as soon as one stored agenda's token differs from the copy with the same ID
        /// in the list. Agendas missing from the database are ignored. When an ID repeats in the
        /// list, only its first copy is compared. Null or empty input, or a null result from
        /// GetAgendasLstIds, gives false.
        /// </summary>
        public bool VerificaSeHaAlteracoesPorOutroUtilizador(List<Agenda> LstAgendas)
        {
            if (LstAgendas == null)
            {
                return false;
            }
            List<int> Ids = LstAgendas.Select(x => x.ID).Distinct().ToList();
            if (Ids.Count == 0)
            {
                return false;
            }

            List<Agenda> LstAgendasBd = GetAgendasLstIds(Ids);
            if (LstAgendasBd == null)
            {
                return false;
            }

            bool res = false;
            foreach (var Ag in LstAgendasBd)
            {
                // Find returns the first list entry with this ID, so later duplicates of the same
                // agenda are never compared.
                var AgendaRef = LstAgendas.Find(x => x.ID == Ag.ID);
                if (AgendaRef != null)
                {
                    if (AgendaRef.ConcurrencyToken != Ag.ConcurrencyToken)
                    {
                        res = true;
                        break;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Returns true only when the plan has at least one line in the agenda and each of those
        /// lines has a document description and is flagged PlanoRemovido. The private AplicarPlano
        /// uses the same test to skip an already processed plan. Example: three lines of the plan,
        /// two of them invoiced and flagged, give false. A null line list is loaded from the
        /// database by Ag.ID.
        /// </summary>
        public bool PlanoNaAgendaSoComFatura(Agenda Ag, int IdPlano, List<LinhaAgenda> LinhasAgenda)
        {
            if (LinhasAgenda == null)
            {
                LinhasAgenda = GetLinhasAgendas(Ag.ID);
            }
            var LstPlanoAg = LinhasAgenda.Where(x => x.IdPlano == IdPlano);
            int totalLinhas = LstPlanoAg.Count();
            // Without this guard, a plan with no lines would compare 0 with 0 and count as fully
            // invoiced.
            if (totalLinhas == 0)
            {
                return false;
            }

            int N = LstPlanoAg.Where(x => !string.IsNullOrEmpty(x.DescricaoDocumento) && x.PlanoRemovido == true).Count();
            return totalLinhas == N;
        }
        /// <summary>
        /// Reapplies a plan to every agenda returned by GetAgendasComPlano, using each agenda's own
        /// student, year and NIF, with removal and forced application both off. One log entry
        /// covers the whole run and is written only when at least one agenda was processed. The
        /// loop runs inside the shared lock, so no other plan application can run between two
        /// agendas.
        /// </summary>
        public void RegenerarAgendasComPlano(int IdPlano, DateTime DataInicial,
            string IDUtilizador, string FromMenu, string Utilizador, string CnnStrIdent)
        {
            lock (sem)
            {
                List<Agenda> LstAgendasComPlano = GetAgendasComPlano(IdPlano);
                List<int> LstIdsAlunosAfetados = new List<int>();

                foreach (var Ag in LstAgendasComPlano)
                {
                    AplicarPlano(IdPlano, Ag.IdAluno, Ag.AnoLetivo, DataInicial, Ag.NIF, false, false, CnnStrIdent, Utilizador);
                    LstIdsAlunosAfetados.Add(Ag.IdAluno);
                }

                if (LstIdsAlunosAfetados.Count > 0)
                {
                    // The same student can appear in more than one agenda, so the IDs are
                    // deduplicated before logging.
                    LstIdsAlunosAfetados = LstIdsAlunosAfetados.Distinct().ToList();

                    LogsService LogService = new LogsService();
                    LogService.GravaLogAplicarPlano(IdPlano, IDUtilizador, FromMenu, LstIdsAlunosAfetados, Utilizador);
                }
            }
        }
        /// <summary>
        /// Deletes by ID with no checks. The rules about invoiced and sent lines live in
        /// DeleteLinhaAgenda and PodeApagarEditarLinhaAgenda.
        /// </summary>
        public void RemoveLinhaAgenda(int Id)
        {
            using (IDbConnection db = DBFactory.Open())
            {
                db.DeleteById<LinhaAgenda>(Id);
            }
        }
        /// <summary>
        /// Deletes a line only when its stored copy exists and has neither a document description
        /// nor a request GUID; otherwise it returns without a message. The checks read the database
        /// row, so the decision follows the stored values, not those of the passed object.
        /// </summary>
        public void DeleteLinhaAgenda(Agenda Agenda, LinhaAgenda Linha)
        {
            LinhaAgenda LinhaBd = GetLinhaAgenda(Linha.ID);
            if (LinhaBd == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(LinhaBd.DescricaoDocumento))
            {
                return;
            }
            if (!string.IsNullOrEmpty(LinhaBd.LinhaGuid))
            {
                return;
            }
            RemoveLinhaAgenda(Linha.ID);
        }
        /// <summary>
        /// Applies the same rules as DeleteLinhaAgenda but returns them as a flag. A line not found
        /// in the database, for example one not yet saved, is allowed.
        /// </summary>
        public bool PodeApagarEditarLinhaAgenda(LinhaAgenda Linha)
        {
            LinhaAgenda LinhaBd = GetLinhaAgenda(Linha.ID);
            if (LinhaBd == null)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(LinhaBd.DescricaoDocumento))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(LinhaBd.LinhaGuid))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Adds a manual line to an agenda. It refuses lines already tied to a document or request,
        /// optionally throws on a duplicate, splits the line among the student's active guardians
        /// with CriaLinhas, and saves. Returns false only for the early refusals; it returns true
        /// even when CriaLinhas gives nothing to add.
        /// </summary>
        public bool AplicarLinhaAgenda(Agenda Agenda, LinhaAgenda Li, string CnnStr, string Utilizador, bool IgnorarRepeticao)
        {
            if (Agenda == null || Li == null)
            {
                return false;
            }
            // These tests compare against the empty string, so a null DescricaoDocumento or
            // LinhaGuid also counts as filled and the line is refused.
            if (Li.DescricaoDocumento != "")
            {
                return false;
            }
            if (Li.LinhaGuid != "")
            {
                return false;
            }
            List<LinhaAgenda> Lis = GetLinhasAgendas(Agenda.ID);

            // The duplicate check matches date, product and plan among unbilled lines of any
            // guardian. When IgnorarRepeticao is true, a second identical charge is allowed.
            if(!IgnorarRepeticao)
            {
                //Verifica se existe um produto na agenda com a mesma data e produto para não repetir
                LinhaAgenda LinhaAg = Lis.Find(x => x.DataFaturacaoEsperada == Li.DataFaturacaoEsperada && x.IdProduto == Li.IdProduto && x.IdPlano == Li.IdPlano && String.IsNullOrEmpty(x.DescricaoDocumento));
                if (LinhaAg != null)
                {
                    //Se existir busca o nome do aluno
                    FaturacaoService ServFat = new FaturacaoService();
                    // The student's process number is fetched only for the error text, which names
                    // the student whose line was rejected.
                    string NumProcesso = ServFat.GetNumeroProcessoAluno(Agenda.IdAluno);
                    throw new Exception("Já Existe uma Linha na agenda com o mesmo produto (" + Li.Descricao + ") e Data para o aluno processo nº" + NumProcesso);
                }
            }
           
            #region Verifica Responsaveis
            int IdAluno = Agenda.IdAluno;

            ResponsaveisFinanceiros ServResponsaveis = new ResponsaveisFinanceiros(CnnStr);
            List<Responsavel> LstRespAluno = ServResponsaveis.GetResponsaveisAluno(IdAluno);
            // Inactive guardians are dropped before splitting, so they never receive a share.
            LstRespAluno = LstRespAluno.FindAll(x => x.Inativo == false);
            #endregion Verifica Responsaveis

            List<LinhaAgenda> Linhas = CriaLinhas(Agenda, Li, LstRespAluno, null);
            if (Linhas != null && Linhas.Count > 0)
            {
                // The new lines are appended to the agenda's stored lines, and every line in the
                // list is saved again, existing ones included. Nothing is saved when CriaLinhas
                // returns null or an empty list.
                Lis.AddRange(Linhas);
                foreach (var Op in Lis)
                {
                    SaveLinhaAgenda(Op, Utilizador);
                }
            }

            return true;
        }
        /// <summary>
        /// Builds the new lines for one charge without saving them. Works on a clone of Li and
        /// returns null if that clone is tied to a document or request. With no guardians, it
        /// returns one full-value line at guardian 0. Otherwise, guardians assigned the product
        /// each get a full-value line. If none is assigned, each guardian with a positive
        /// ContribuicaoPerc gets a line passed through CalculaValorFinal with that share. If no
        /// guardian qualifies, one guardian-0 line is returned. Every line is new (ID 0) with a
        /// fresh Guid string.
        /// </summary>
        public List<LinhaAgenda> CriaLinhas(Agenda Agenda, LinhaAgenda Li, List<Responsavel> LstRespAluno, double? valorLinha)
        {
            List<LinhaAgenda> Lis = new List<LinhaAgenda>();
            LinhaAgenda Linha = Li.Clone(false);
            if (Linha.DescricaoDocumento != "")
            {
                return null;
            }
            if (Linha.LinhaGuid != "")
            {
                return null;
            }
            if (LstRespAluno.Count > 0)
            {
                #region Verifica Responsaveis Para a linha
                bool haLinhaNova = false;

                // Guardians whose IdsProdutos contain the product take precedence over percentage
                // shares.
                List<Responsavel> LsTempResp = LstRespAluno.FindAll(x => x.IdsProdutos.Contains(Linha.IdProduto));
                List<Responsavel> LstRespCtrb = LstRespAluno;
                // An existing line of a guardian re-split without an explicit amount also keeps its
                // full value per guardian. A new line, a line of no guardian (guardian 0, which
                // holds the whole charge), or one with a given amount, is split by share.
                bool escElimina = Li.ID > 0 && Li.IdResponsavel > 0 && !valorLinha.HasValue;
                if (LsTempResp.Count > 0)
                {
                    LstRespCtrb = LsTempResp;
                    escElimina = true;
                }
                else
                {
                    // Only reached when no guardian is assigned the product. Guardians with a zero
                    // or negative share get no line.
                    LstRespCtrb = LstRespCtrb.FindAll(x => x.ContribuicaoPerc > 0);
                }
                foreach (var LsResp in LstRespCtrb)
                {
                    LinhaAgenda LinhaRC = new LinhaAgenda(0, Agenda.ID, Linha.IdPlano, Linha.IdProduto, Linha.NomeProd,
                           Linha.Descricao, Linha.Referencia, Linha.Iva, Linha.DataFaturacaoEsperada, Linha.Valor, LsResp.Id,
                           Linha.DataAplicavel, Linha.Desconto, "", Linha.PrSD, Linha.Quantidade, Linha.NC, Linha.ValorNC, "", Linha.DataPrevNC,
                           Linha.ND, "", "", Linha.TxDescontoNC, false, "", "", "", Guid.NewGuid().ToString(), "", "",
                           Linha.PrecoUnitario, Linha.QuantVariavel);

                    // An explicit amount replaces the cloned value before the share is applied.
                    // The public AplicarPlano passes the sum of the guardians' earlier splits.
                    // Example: earlier splits of 60 and 40 give 100, and each guardian's share is
                    // then taken from 100.
                    if (valorLinha.HasValue && !escElimina)
                    {
                        LinhaRC.Valor = valorLinha.Value;
                    }
                    // Assigned guardians (escElimina true) keep the full value; only percentage
                    // splits are recalculated.
                    if (!escElimina)
                    {
                        LinhaRC.CalculaValorFinal(LsResp.ContribuicaoPerc);
                    }
                    Lis.Add(LinhaRC);
                    haLinhaNova = true;
                }
                // No guardian took the charge, so it stays whole under guardian 0.
                if (!haLinhaNova)
                {
                    Lis.Add(new LinhaAgenda(0, Agenda.ID, Linha.IdPlano, Linha.IdProduto, Linha.NomeProd,
                          Linha.Descricao, Linha.Referencia, Linha.Iva, Linha.DataFaturacaoEsperada, Linha.Valor, 0,
                          Linha.DataAplicavel, Linha.Desconto, "", Linha.PrSD, Linha.Quantidade, Linha.NC, Linha.ValorNC, "", Linha.DataPrevNC,
                           Linha.ND, "", "", Linha.TxDescontoNC, false, "", "", "", Guid.NewGuid().ToString(), "", "",
                           Linha.PrecoUnitario, Linha.QuantVariavel));
                }
                #endregion Verifica Responsaveis Para a linha
            }
            else
            {
                Lis.Add(new LinhaAgenda(0, Agenda.ID, Linha.IdPlano, Linha.IdProduto, Linha.NomeProd,
                      Linha.Descricao, Linha.Referencia, Linha.Iva, Linha.DataFaturacaoEsperada, Linha.Valor, 0,
                      Linha.DataAplicavel, Linha.Desconto, "", Linha.PrSD, Linha.Quantidade, Linha.NC, Linha.ValorNC, "", Linha.DataPrevNC,
                      Linha.ND, "", "", Linha.TxDescontoNC, false, "", "", "", Guid.NewGuid().ToString(), "", "",
                      Linha.PrecoUnitario, Linha.QuantVariavel));
            }

            return Lis;

        }
        /// <summary>
        /// Replaces a manual charge. Every unbilled stored line with the same date, product and
        /// plan is removed, whatever its guardian. The charge is then rebuilt through CriaLinhas,
        /// with valorLinha as the amount when one is given. The whole list is written with
        /// SaveAgenda(agenda, lines, user), whose returned ID is not used. The agenda object passed
        /// in is returned in every case.
        /// </summary>
        public Agenda AlterarLinhaAgenda(Agenda Agenda, LinhaAgenda Li, List<Responsavel> LstRespAluno, string CnnStrIdent, string Utilizador, double? valorLinha)
        {
            if (Agenda == null || Li == null)
            {
                return Agenda;
            }
            if (Li.DescricaoDocumento != "")
            {
                return Agenda;
            }
            if (Li.LinhaGuid != "")
            {
                return Agenda;
            }
            var Lis = GetLinhasAgendas(Agenda.ID);

            //Verifica se existe um produto na agenda com a mesma data e produto para Remove
            Lis.RemoveAll(x => x.DataFaturacaoEsperada == Li.DataFaturacaoEsperada && x.IdProduto == Li.IdProduto && x.IdPlano == Li.IdPlano && String.IsNullOrEmpty(x.DescricaoDocumento));

            //Verifica se o produto foi Anulado ou nao
            ArtigosServicos ServService = new ArtigosServicos(CnnStrIdent);
            Artigos Art = ServService.Get(Li.IdProduto);
            // For an annulled product the removed lines are not rebuilt. The list is saved without
            // them, so the charge disappears from the agenda.
            if (Art != null && Art.Anulado)
            {
                SaveAgenda(Agenda, Lis, Utilizador);
                return Agenda;
            }

            // LstRespAluno is used as given here; the public AplicarPlano passes only active
            // guardians.
            List<LinhaAgenda> Linhas = CriaLinhas(Agenda, Li, LstRespAluno, valorLinha);
            if (Linhas != null && Linhas.Count > 0)
            {
                Lis.AddRange(Linhas);
            }
            SaveAgenda(Agenda, Lis, Utilizador);

            return Agenda;
        }
        /// <summary>
        /// Collects warnings for the user before a plan is applied and changes nothing. A null plan
        /// yields a single message and stops. Identical messages are added only once.
        /// </summary>
        public List<string> PreValidarAplicarPlano(PlanoPagamento Plano, Agenda Agenda, DateTime DataInicial, List<LinhaAgenda> LinhasAgenda)
        {
            List<string> LsMsgs = new List<string>();
            if (Plano == null)
            {
                LsMsgs.Add("O Plano não existe e não pode ser aplicado");
                return LsMsgs;
            }

            // Building a DateTime from year, month and day drops DataInicial's time of day.
            // Example: with DataInicial at 14:30 on some day, a line applicable until the previous
            // day is reported. A line applicable until midnight of that same day is not.
            var ListaAvisosAplicavelAte = Plano.LinhasPlano.FindAll(x => x.AplicavelAte < new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day));
            if (ListaAvisosAplicavelAte.Count > 0)
            {
                foreach (var Li in ListaAvisosAplicavelAte)
                {
                    var Msg = "Plano - " + Plano.Nome + ": O Produto " + Li.NomeProduto + " - " + Li.Descricao + " não será aplicado porque a data de aplicabilidade expirou em " + Li.AplicavelAte.ToString("dd-MM-yyyy");
                    if (!LsMsgs.Contains(Msg))
                    {
                        LsMsgs.Add(Msg);
                    }
                }
            }

            // An empty plan gets its own warning; the expiry loop above had nothing to report in
            // that case.
            if (Plano.LinhasPlano.Count == 0)
            {
                LsMsgs.Add("O Plano " + Plano.Nome + " não tem Produtos e não será aplicado.");
            }

            if (Agenda != null)
            {
                if (LinhasAgenda == null)
                {
                    LinhasAgenda = GetLinhasAgendas(Agenda.ID);
                }
                // Lines of this plan with a document description survive reapplication, so each is
                // reported as already invoiced. The test compares against the empty string, so a
                // null description is reported too.
                List<LinhaAgenda> LinhasAgendaComDoc = LinhasAgenda.FindAll(x => x.DescricaoDocumento != "" && x.IdPlano == Plano.Id);
                foreach (LinhaAgenda Linha in LinhasAgendaComDoc)
                {
                    var Msg = "Plano - " + Plano.Nome + ": O Produto " + Linha.NomeProd + " - " + Linha.Descricao
                   + ", Data " + Linha.DataFaturacaoEsperada.ToString("dd-MM-yyyy")
                   + " não será removido/aplicado porque já foi faturado";
                    if (!LsMsgs.Contains(Msg))
                    {
                        LsMsgs.Add(Msg);
                    }
                }
            }

            return LsMsgs;
        }
        /// <summary>
        /// Runs the same checks as PreValidarAplicarPlano, without the expiry and empty-plan
        /// warnings, before a plan is removed. The null-plan message text is the same.
        /// </summary>
        public List<string> PreValidarRemovarPlano(PlanoPagamento Plano, Agenda Agenda, List<LinhaAgenda> LinhasAgenda)
        {
            List<string> LsMsgs = new List<string>();
            if (Plano == null)
            {
                LsMsgs.Add("O Plano não existe e não pode ser aplicado");
                return LsMsgs;
            }

            if (Agenda != null)
            {
                if (LinhasAgenda == null)
                {
                    LinhasAgenda = GetLinhasAgendas(Agenda.ID);
                }
                List<LinhaAgenda> LinhasAgendaComDoc = LinhasAgenda.FindAll(x => x.DescricaoDocumento != "" && x.IdPlano == Plano.Id);
                foreach (LinhaAgenda Linha in LinhasAgendaComDoc)
                {
                    var Msg = "Plano - " + Plano.Nome + ": O Produto " + Linha.NomeProd + " - " + Linha.Descricao
                   + ", Data " + Linha.DataFaturacaoEsperada.ToString("dd-MM-yyyy")
                   + " não será removido/aplicado porque já foi faturado";
                    if (!LsMsgs.Contains(Msg))
                    {
                        LsMsgs.Add(Msg);
                    }

                }
            }

            return LsMsgs;
        }
        /// <summary>
        /// Maps each plan line one to one onto a new agenda line at guardian 0. Each line gets
        /// quantity 1, a fresh Guid string, the plan line's AplicavelAte in the applicability slot,
        /// and no unit price or variable quantity. Nothing is saved.
        /// </summary>
        public List<LinhaAgenda> CopiaLinhasPlano(Agenda Ag, List<LinhasPlano> Linhas)
        {
            List<LinhaAgenda> LsLinhas = new List<LinhaAgenda>();
            foreach (LinhasPlano LinhaPlano in Linhas)
            {
                LsLinhas.Add(new LinhaAgenda(0, Ag.ID, LinhaPlano.IdPlano, LinhaPlano.IdProduto, LinhaPlano.NomeProduto,
                                             LinhaPlano.Descricao, LinhaPlano.Referencia, LinhaPlano.Iva, LinhaPlano.DataFaturacaoEsperada,
                                             LinhaPlano.Valor, 0, LinhaPlano.AplicavelAte,
                                             LinhaPlano.Desconto, "", LinhaPlano.PrSD, 1, LinhaPlano.NotaCredito, LinhaPlano.ValorNC,
                                              "", LinhaPlano.DataPrevNC, LinhaPlano.NotaDebito, "", "", LinhaPlano.TxDescontoNC,
                                              false, "", "", "", Guid.NewGuid().ToString(), "", "", 0, false));
            }
            return LsLinhas;
        }
        /// <summary>
        /// Rebuilds one plan's lines in an agenda and saves. For a missing agenda it creates one,
        /// copies the non-expired plan lines and splits them with CriarLinhasResponsaveis. For an
        /// existing agenda it drops the plan's unbilled lines and stops early when all remaining
        /// plan lines are invoiced and flagged as removed. Otherwise it adds lines for each plan
        /// line that is neither expired nor already present, split by guardian. Lines are sorted by
        /// plan, product and guardian before every save.
        /// </summary>
        private Agenda AplicarPlano(PlanoPagamento Plano, Agenda Agenda, List<Responsavel> LstRespAluno,
                                    int IdAluno, int AnoLetivo, DateTime DataInicial, string Nif,
                                    bool planoRemovido, bool forceApply, string CnnStrIdent, string Utilizador)
        {
            if (Plano == null)
            {
                return null;
            }

            //PreProcessa o Plano
            ArtigosServicos ServService = new ArtigosServicos(CnnStrIdent);
            // Plan lines for annulled products are removed before anything else. This edits
            // Plano.LinhasPlano on the object the caller passed in.
            List<int> LstIdProds = Plano.LinhasPlano.Select(x => x.IdProduto).Distinct().ToList();
            List<int> LstIdsProdsAnulados = ServService.GetLstIdsProdutosAnuladosDaLista(LstIdProds);
            Plano.LinhasPlano.RemoveAll(x => LstIdsProdsAnulados.Contains(x.IdProduto));

            List<LinhaAgenda> Lis;
            int NidRes;
            if (Agenda == null)
            {
                Agenda = new Agenda(0, AnoLetivo, IdAluno, Nif);
                // Expiry is checked here only for a new agenda; the existing-agenda path applies
                // the same date test inside the loop further down.
                Plano.LinhasPlano.RemoveAll(x => x.AplicavelAte < new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day));
                Lis = CopiaLinhasPlano(Agenda, Plano.LinhasPlano);
                // Each qualifying guardian gets his own line, with his share when no product is
                // assigned. Lines no guardian takes stay at guardian 0.
                Lis = CriarLinhasResponsaveis(Lis, LstRespAluno);
                Lis = Lis.OrderBy(x => x.IdPlano).ThenBy(x => x.IdProduto).ThenBy(x=>x.IdResponsavel).ToList();

                // The returned ID is written back, so the caller gets an agenda with its ID set.
                // If another agenda already exists for the student and year, this is that agenda's
                // ID and nothing was saved.
                int NewId = SaveAgenda(Agenda, Lis, Utilizador);
                Agenda.ID = NewId;
                return Agenda;
            }
            Lis = GetLinhasAgendas(Agenda.ID);
            // All unbilled lines of this plan are dropped and rebuilt from the plan. Invoiced
            // lines are kept and are never rebuilt twice, because of the match below.
            Lis.RemoveAll(x => x.DescricaoDocumento == "" && x.IdPlano == Plano.Id);
            // With forceApply, invoiced lines of this plan take planoRemovido as their
            // PlanoRemovido flag. Example: reapplying with removal on flags them true. The
            // jaProcessado test below then succeeds when every remaining plan line has a
            // description.
            if (forceApply)
            {
                foreach (LinhaAgenda L in Lis.Where(x => x.DescricaoDocumento != "" && x.IdPlano == Plano.Id))
                {
                    L.PlanoRemovido = planoRemovido;
                }
            }

            var LsLPlano = Lis.Where(x => x.IdPlano == Plano.Id);
            // Any() is needed because All() is true on an empty sequence, and a plan with no lines
            // left in the agenda must still be applied. Example: two invoiced plan lines, both
            // flagged, skip the rebuild; one unflagged line makes it run.
            bool jaProcessado = (LsLPlano.Any()) && (LsLPlano.All(x => (!string.IsNullOrEmpty(x.DescricaoDocumento)) && (x.PlanoRemovido == true)));
            //Se estiver todas as linha desse plano já faturadas não faz nada!
            if (jaProcessado)
            {
                // The list is still saved, so the flags set under forceApply are stored.
                Lis = Lis.OrderBy(x => x.IdPlano).ThenBy(x => x.IdProduto).ThenBy(x => x.IdResponsavel).ToList();
                SaveAgenda(Agenda, Lis, Utilizador);
                return Agenda;
            }

            List<LinhasPlano> LsFiltradas = new List<LinhasPlano>();
            foreach (LinhasPlano Li in Plano.LinhasPlano)
            {
                // A plan line already present for the same product, date and plan, which is
                // necessarily invoiced after the removal above, is not added again.
                LinhaAgenda LsAgenda = Lis.Find(x => x.IdProduto == Li.IdProduto && x.DataFaturacaoEsperada == Li.DataFaturacaoEsperada && x.IdPlano == Li.IdPlano);
                // A plan line is added only when no agenda line with the same product, date and
                // plan remains, and its AplicavelAte is not before DataInicial's date.
                if (LsAgenda == null && (Li.AplicavelAte >= new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day)))
                {
                    LsFiltradas.Add(Li);
                }
            }

            //Processa os produtos que tenham mais que um responsavel
            List<LinhasPlano> LsLinhasSemResp = new List<LinhasPlano>();
            foreach (LinhasPlano Li in LsFiltradas)
            {
                // With an empty guardian list, each line goes whole to guardian 0 in the else
                // branch.
                if (LstRespAluno.Count > 0)
                {
                    bool haLinhaNova = false;

                    List<Responsavel> LsTempResp = LstRespAluno.FindAll(x => x.IdsProdutos.Contains(Li.IdProduto));
                    List<Responsavel> LstRespCtrb = LstRespAluno;
                    bool escElimina = false;
                    if (LsTempResp.Count > 0)
                    {
                        LstRespCtrb = LsTempResp;
                        escElimina = true;
                    }
                    // With assigned guardians, each of them gets a full-value line. Otherwise,
                    // each guardian with a positive share gets a line recalculated by
                    // CalculaValorFinal.
                    foreach (var LsResp in LstRespCtrb)
                    {
                        if (LsResp.ContribuicaoPerc > 0 || escElimina)
                        {
                            NidRes = LsResp.Id;

                            LinhaAgenda LinhaRC = new LinhaAgenda(0, Agenda.ID, Li.IdPlano, Li.IdProduto, Li.NomeProduto,
                               Li.Descricao, Li.Referencia, Li.Iva, Li.DataFaturacaoEsperada, Li.Valor, NidRes,
                               Li.AplicavelAte, Li.Desconto, "", Li.PrSD, 1, Li.NotaCredito, Li.ValorNC,
                               "", Li.DataPrevNC, Li.NotaDebito, "", "", Li.TxDescontoNC, false, "", "", "", Guid.NewGuid().ToString(), "", "", 0, false);

                            if (!escElimina)
                            {
                                LinhaRC.CalculaValorFinal(LsResp.ContribuicaoPerc);
                            }

                            Lis.Add(LinhaRC);
                            haLinhaNova = true;
                        }
                    }

                    //Se não entrar em nenhuma contribuição da resp. Guarda no fim a 0!!
                    if (!haLinhaNova)
                    {
                        // Lines that no guardian takes are held back and added after the loop.
                        LsLinhasSemResp.Add(Li);
                    }
                }
                else
                {
                    Lis.Add(new LinhaAgenda(0, Agenda.ID, Li.IdPlano, Li.IdProduto, Li.NomeProduto,
                          Li.Descricao, Li.Referencia, Li.Iva, Li.DataFaturacaoEsperada, Li.Valor, 0,
                          Li.AplicavelAte, Li.Desconto, "", Li.PrSD, 1, Li.NotaCredito, Li.ValorNC,
                           "", Li.DataPrevNC, Li.NotaDebito, "", "", Li.TxDescontoNC, false, "", "", "", Guid.NewGuid().ToString(), "", "", 0, false));
                }
            }
            if (LsLinhasSemResp.Count > 0)
            {
                // A held-back line is added at guardian 0 only if the list has no line yet for its
                // plan, date and product. Two identical plan lines that no guardian takes
                // therefore produce a single agenda line.
                foreach (LinhasPlano Li in LsLinhasSemResp)
                {
                    LinhaAgenda LsAgenda = Lis.Find(x => x.IdPlano == Li.IdPlano && x.DataFaturacaoEsperada == Li.DataFaturacaoEsperada && x.IdProduto == Li.IdProduto);
                    if (LsAgenda == null)
                    {
                        Lis.Add(new LinhaAgenda(0, Agenda.ID, Li.IdPlano, Li.IdProduto, Li.NomeProduto,
                           Li.Descricao, Li.Referencia, Li.Iva, Li.DataFaturacaoEsperada, Li.Valor, 0,
                           Li.AplicavelAte, Li.Desconto, "", Li.PrSD, 1, Li.NotaCredito, Li.ValorNC,
                             "", Li.DataPrevNC, Li.NotaDebito, "", "", Li.TxDescontoNC, false, "", "", "", Guid.NewGuid().ToString(), "", "", 0, false));
                    }
                }
            }
            Lis = Lis.OrderBy(x => x.IdPlano).ThenBy(x => x.IdProduto).ThenBy(x => x.IdResponsavel).ToList();

            SaveAgenda(Agenda, Lis, Utilizador);
            return Agenda;
        }
        /// <summary>
        /// Entry point for applying or reapplying a plan to a student's agenda for a year,
        /// serialised by the shared lock. Loads the active guardians, the plan and the agenda. With
        /// a plan, the private overload rebuilds the plan lines and may create the agenda. Then
        /// each unbilled manual line is rebuilt through AlterarLinhaAgenda, so its guardian split
        /// follows the current guardians. Returns null when no agenda exists and the plan was not
        /// found.
        /// </summary>
        public Agenda AplicarPlano(int IdPlano, int IdAluno, int AnoLetivo, DateTime DataInicial,
                                   string Nif, bool removerPlano, bool forceApply, string CnnStrIdent, string Utilizador)
        {
            lock (sem)
            {
                /*Busca Responsaveis*/
                ResponsaveisFinanceiros ServResponsaveis = new ResponsaveisFinanceiros(CnnStrIdent);
                List<Responsavel> LstRespAluno = ServResponsaveis.GetResponsaveisAluno(IdAluno);
                // Inactive guardians are dropped here, so both the plan split and the manual-line
                // re-split see only active ones.
                LstRespAluno = LstRespAluno.FindAll(x => x.Inativo == false);

                PlanosDePagamento SPlanos = new PlanosDePagamento(CnnStrIdent);
                PlanoPagamento Plano = SPlanos.Get(IdPlano);
                Agenda Agenda = GetAgenda(IdAluno, AnoLetivo);

                // When the plan is not found, the agenda's plan lines are left as they are and
                // only its manual lines are re-split.
                if (Plano != null)
                {
                    Agenda = AplicarPlano(Plano, Agenda, LstRespAluno, IdAluno, AnoLetivo, DataInicial,
                                          Nif, removerPlano, forceApply, CnnStrIdent, Utilizador);
                }

                // With no plan and no agenda there is nothing to rebuild.
                if (Agenda == null)
                {
                    return null;
                }
                List<LinhaAgenda> LinhasAg = GetLinhasAgendas(Agenda.ID);
                // Manual lines are those with plan 0; lines with a document ID or a request GUID
                // are left alone.
                List<LinhaAgenda> LinhasAgendaSemPlano = LinhasAg.Where(x => x.IdPlano == 0 && string.IsNullOrEmpty(x.IDdoc) && string.IsNullOrEmpty(x.LinhaGuid)).ToList();

                ArtigosServicos ServService = new ArtigosServicos(CnnStrIdent);
                List<LinhaAgenda> LsLinhasRepartidas = new List<LinhaAgenda>();
                // Earlier splits are summed only when there is more than one active guardian. With
                // one or none, valorLinha stays null and each line keeps its own value.
                if (LstRespAluno.Count > 1)
                {
                    LsLinhasRepartidas = LinhasAgendaSemPlano.FindAll(x => x.IdResponsavel > 0);
                }
                foreach (LinhaAgenda item in LinhasAgendaSemPlano)
                {

                    double? valorLinha = null;
                    if (LsLinhasRepartidas.Count > 0)
                    {
                        // Splits of the same charge are matched by product, date, description and
                        // credit-note flag, ignoring the guardian. Example: splits of 60 and 40
                        // give 100.
                        var TmpList = LsLinhasRepartidas.FindAll(x => x.IdProduto == item.IdProduto && x.DataFaturacaoEsperada == item.DataFaturacaoEsperada
                           && x.Descricao == item.Descricao && x.NC == item.NC);
                        valorLinha = Math.Round(TmpList.Sum(x => x.Valor), 2, MidpointRounding.AwayFromZero);
                        // A zero sum becomes null, so CriaLinhas falls back to the line's own
                        // value instead of a zero amount.
                        if (valorLinha == 0 && valorLinha != null)
                            valorLinha = null;
                    }
                    // AlterarLinhaAgenda reloads the agenda's lines on every call, so each item is
                    // processed against the list saved by the previous iteration.
                    Agenda = AlterarLinhaAgenda(Agenda, item, LstRespAluno, CnnStrIdent, Utilizador, valorLinha);
                }
                return Agenda;
            }
        }
        /// <summary>
        /// Splits copied plan lines for a new agenda, for each line with an empty description.
        /// Guardians assigned the product each get a full-value line; otherwise each guardian with
        /// a positive share gets one. The first qualifying guardian's line takes Valor times
        /// ContribuicaoPerc over 100. The next ones start from the original value and go through
        /// CalculaValorFinal. A line that no guardian takes is kept as it is. Lines with a
        /// description are not carried into the result, and a null guardian list returns an empty
        /// list.
        /// </summary>
        private List<LinhaAgenda> CriarLinhasResponsaveis(List<LinhaAgenda> LinhasAgenda, List<Responsavel> LstResp)
        {
            List<LinhaAgenda> LsAg = new List<LinhaAgenda>();
            if (LstResp == null)
            {
                return LsAg;
            }
            foreach (var Li in LinhasAgenda)
            {
                if (Li.DescricaoDocumento == "")
                {
                    // The original value is kept because Li.Valor is overwritten for the first
                    // guardian below, and later guardians must start from the full amount.
                    var Valor = Li.Valor;
                    bool haLinhaNova = false;
                    List<Responsavel> LsTempResp = LstResp.FindAll(x => x.IdsProdutos.Contains(Li.IdProduto));
                    List<Responsavel> LstRespCtrb = LstResp;
                    bool escElimina = false;
                    if (LsTempResp.Count > 0)
                    {
                        LstRespCtrb = LsTempResp;
                        escElimina = true;
                    }
                    foreach (var LsResp in LstRespCtrb)
                    {
                        var NidRes = LsResp.Id;
                        if (LsResp.ContribuicaoPerc > 0 || escElimina)
                        {
                            var valr = Li.Valor;
                            if (!escElimina)
                            {
                                valr = Li.Valor * (LsResp.ContribuicaoPerc / 100);
                            }

                            // The first qualifying guardian also changes Li itself (guardian and
                            // value). The line added is a new copy built from Li, carrying
                            // Observacao and the note descriptions.
                            if (!haLinhaNova)
                            {
                                Li.IdResponsavel = LsResp.Id;
                                Li.Valor = valr;
                                haLinhaNova = true;

                                LinhaAgenda LinhaRC = new LinhaAgenda(0, Li.AgendaID, Li.IdPlano, Li.IdProduto, Li.NomeProd,
                                   Li.Descricao, Li.Referencia, Li.Iva, Li.DataFaturacaoEsperada, Li.Valor, NidRes,
                                   Li.DataAplicavel, Li.Desconto, "", Li.PrSD, Li.Quantidade, Li.NC, Li.ValorNC, "", Li.DataPrevNC,
                                   Li.ND, "", Li.Observacao, Li.TxDescontoNC, false, "", "", "", Guid.NewGuid().ToString(), Li.DescrNC, Li.DescrND,
                                   Li.PrecoUnitario, Li.QuantVariavel);
                                LsAg.Add(LinhaRC);
                            }
                            else
                            {
                                //Se entrar em mais do que um responsavel!!
                                LinhaAgenda LinhaRC = new LinhaAgenda(0, Li.AgendaID, Li.IdPlano, Li.IdProduto, Li.NomeProd,
                                   Li.Descricao, Li.Referencia, Li.Iva, Li.DataFaturacaoEsperada, Valor, NidRes,
                                   Li.DataAplicavel, Li.Desconto, "", Li.PrSD, Li.Quantidade, Li.NC, Li.ValorNC, "", Li.DataPrevNC,
                                   Li.ND, "", Li.Observacao, Li.TxDescontoNC, false, "", "", "", Guid.NewGuid().ToString(), Li.DescrNC, Li.DescrND,
                                   Li.PrecoUnitario, Li.QuantVariavel);
                                if (!escElimina)
                                {
                                    LinhaRC.CalculaValorFinal(LsResp.ContribuicaoPerc);
                                }
                                LsAg.Add(LinhaRC);
                            }
                        }
                    }
                    // When no guardian qualified, the line is added unchanged, keeping whatever
                    // guardian it already had.
                    if (!haLinhaNova)
                    {
                        LsAg.Add(Li);
                    }
                }
            }
            return LsAg;
        }
        /// <summary>
        /// Maps each agenda ID to its school year; ToDictionary throws if an ID repeats.
        /// </summary>
        public Dictionary<int, int> GetDcIdAgendaAno()
        {
            return GetAgendas().ToDictionary(k => k.ID, v => v.AnoLetivo);
        }
        /// <summary>
        /// Fills the agenda's NIF only when the stored one is blank or "0" and the given one is
        /// neither; an existing real NIF is never overwritten. The save goes through SaveAgenda,
        /// which also renews the concurrency token.
        /// </summary>
        public void TrataNIFAluno(Agenda Agenda, string Nif, string Utilizador)
        {
            if (Agenda == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(Nif) || Nif == "0")
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(Agenda.NIF))
            {
                Agenda.NIF = Nif;
                SaveAgenda(Agenda, Utilizador);
                return;
            }
            if (Agenda.NIF == "0")
            {
                Agenda.NIF = Nif;
                SaveAgenda(Agenda, Utilizador);
            }
        }
        /// <summary>
        /// Unlinks every line of every agenda from its documents and requests, saving each line
        /// under Utilizador. Then it asks the three document services to remove all sales,
        /// settlement and pending documents. The lines are cleared first, so if a removal call
        /// fails, the lines are already unlinked.
        /// </summary>
        public void LimparDocumentosAgendas(string Utilizador)
        {
            List<LinhaAgenda> LstLinhasAgenda = GetLinhasAgendas();
            foreach (var Linha in LstLinhasAgenda)
            {
                Linha.DescricaoDocumento = "";
                Linha.IDdoc = "";
                Linha.IdDocProForma = "";
                Linha.LinhaGuid = "";
                Linha.IdDocNC = "";
                Linha.IdDocND = "";
                SaveLinhaAgenda(Linha, Utilizador);
            }
            DocumentosVendaService serv = new DocumentosVendaService();
            serv.RemoveAllDocumentosVenda();

            DocumentosLiquidacaoService servDocs = new DocumentosLiquidacaoService();
            servDocs.RemoveAllDocumentosLiquidacao();

            DocumentosPendentesCCService DocsPenServ = new DocumentosPendentesCCService();
            DocsPenServ.RemoveAllDocumentos();

        }
        /// <summary>
        /// Builds, for each agenda, the distinct NIFs of the guardians in DcResponsaveis whose
        /// IdAluno is the agenda's student. Every agenda gets a key, possibly with an empty list.
        /// An agenda ID listed twice has its NIFs appended again. The whole dictionary is scanned
        /// once per agenda.
        /// </summary>
        public Dictionary<int, List<string>> GetDcIdAgendaNifsResponsaveis(List<Agenda> LstAgenda, Dictionary<int, Responsavel> DcResponsaveis)
        {
            var DcRes = new Dictionary<int, List<string>>();

            foreach (var Ag in LstAgenda)
            {
                if (!DcRes.ContainsKey(Ag.ID))
                {
                    DcRes.Add(Ag.ID, new List<string>());
                }
                List<Responsavel> TmpRes = DcResponsaveis.Where(x => x.Value.IdAluno == Ag.IdAluno).Select(y => y.Value).ToList();
                DcRes[Ag.ID].AddRange(TmpRes.Select(x => x.Nif).Distinct());
            }
            return DcRes;
        }
        /// <summary>
        /// Returns one request entry, tagged with the agenda's school year, for each line that has
        /// a request GUID but no document description and no credit-note document. Repeated GUIDs
        /// are kept.
        /// </summary>
        public List<GuidPedidos> GetListaGuidsSemDocumento(Agenda Ag, List<LinhaAgenda> LinhasAgenda)
        {
            List<LinhaAgenda> LstReferenciasAser = LinhasAgenda.FindAll(x => string.IsNullOrEmpty(x.DescricaoDocumento) && !string.IsNullOrEmpty(x.LinhaGuid) && string.IsNullOrEmpty(x.IdDocNC));
            List<GuidPedidos> LstGuids = new List<GuidPedidos>();
            List<string> LsGuiIds = LstReferenciasAser.Select(x => x.LinhaGuid).ToList();

            foreach (var Guid in LsGuiIds)
            {
                LstGuids.Add(new GuidPedidos(Ag.AnoLetivo.ToString(), Guid));
            }
            return LstGuids;
        }
        /// <summary>
        /// Clears the request GUID on matching lines that still have no document description and no
        /// credit-note document. Each line is saved under the user name "RecuperarDocumentos". With
        /// the GUID gone, the line passes the edit and delete checks again.
        /// </summary>
        public void CorrigeListaGuidsSemDocumento(List<string> lstGuids, List<LinhaAgenda> LinhasAgenda)
        {
            List<LinhaAgenda> LstReferenciasAser = LinhasAgenda.FindAll(x => string.IsNullOrEmpty(x.DescricaoDocumento) && lstGuids.Contains(x.LinhaGuid) && string.IsNullOrEmpty(x.IdDocNC));
            foreach (var Li in LstReferenciasAser)
            {
                Li.LinhaGuid = "";
                SaveLinhaAgenda(Li, "RecuperarDocumentos");
            }
        }
        /// <summary>
        /// Gathers the pending request GUIDs of the given agendas that have lines in the
        /// dictionary, and asks the documents web service about them in a single call. When there
        /// are none, the service is not called and the result is an empty list. The special-NIF
        /// flag is true when the access NIF equals FaturacaoService.NIFMocambique.
        /// </summary>
        public List<DocRequestInfo> GetListaGuidPedidosProcessados(List<Agenda> LstAgendas, Dictionary<int, List<LinhaAgenda>> DcIdAgendaLinhas, AcessoServico DadosAcesso)
        {
            var UrlConsumer = new Faturacao.ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2(DadosAcesso);
            List<GuidPedidos> LstGuids = new List<GuidPedidos>();
            foreach (var Ag in LstAgendas)
            {
                if (DcIdAgendaLinhas.ContainsKey(Ag.ID))
                {
                    List<LinhaAgenda> LinhasAgenda = DcIdAgendaLinhas[Ag.ID];
                    LstGuids.AddRange(GetListaGuidsSemDocumento(Ag, LinhasAgenda));
                }
            }

            List<DocRequestInfo> LstProcessados = new List<DocRequestInfo>();
            if (LstGuids.Count > 0)
            {
                bool NifEspecial = DadosAcesso.Nif == FaturacaoService.NIFMocambique;
                LstProcessados = UrlConsumer.VerificarPedidos(LstGuids, NifEspecial);
            }
            return LstProcessados;
        }
        /// <summary>
        /// Runs document recovery in batch. It loads all lines of the agendas at once, asks the web
        /// service once for processed requests, and fetches the local history of the returned
        /// documents once. It then runs the per-agenda overload with these shared results. Agendas
        /// with no lines are skipped.
        /// </summary>
        public List<ResultadosFaturacao> VerificaRecuperaDocumentos(List<Agenda> LstAgendas,
                             string CnnIdent, AcessoServico DadosAcesso, bool Mocambique, string Utilizador)
        {
            List<int> Ids = LstAgendas.Select(x => x.ID).ToList();
            var DcIdAgendaLinhas = GetDicIdAgendaLinhasAgenda(Ids);
            List<ResultadosFaturacao> lstResults = new List<ResultadosFaturacao>();

            List<DocRequestInfo> LProcessados = GetListaGuidPedidosProcessados(LstAgendas, DcIdAgendaLinhas, DadosAcesso);
            List<string> IdsParaProcurarDocs = LProcessados.Select(x => x.IDdoc).Distinct().ToList();
            var DcIdDocDocsMae = new Dictionary<string, DocumentosHistorico>();
            if (IdsParaProcurarDocs.Count > 0)
            {
                var ServDocs = new FaturacaoService();
                var FiltroDocs = new DadosFiltro(IdsParaProcurarDocs);
                DcIdDocDocsMae = ServDocs.GetDicIdDocDocumentosHistorico(CnnIdent, FiltroDocs);

            }

            foreach (var Ag in LstAgendas)
            {
                if (DcIdAgendaLinhas.ContainsKey(Ag.ID))
                {
                    List<LinhaAgenda> LinhasAgenda = DcIdAgendaLinhas[Ag.ID];
                    lstResults.AddRange(VerificaRecuperaDocumentos(Ag, LinhasAgenda, CnnIdent, DadosAcesso, DcIdDocDocsMae, LProcessados, Utilizador));
                }
            }

            return lstResults;
        }
        /// <summary>
        /// Recovers documents for one agenda's pending requests. With no processed requests at all,
        /// every pending GUID is cleared. Otherwise, a line whose GUID has no processed request has
        /// its GUID cleared. A line whose request produced an invoice or invoice-receipt found in
        /// DcDocCli gets the document ID and name. Other lines are left as they are. Changed lines
        /// are saved, then each recovered document is recorded against the agenda.
        /// </summary>
        public List<ResultadosFaturacao> VerificaRecuperaDocumentos(Agenda Ag, List<LinhaAgenda> LinhasAgenda,
             string CnnIdent, AcessoServico DadosAcesso, Dictionary<string, DocumentosHistorico> DcDocCli,
             List<DocRequestInfo> LProcessados, string Utilizador)
        {
            List<ResultadosFaturacao> lstResults = new List<ResultadosFaturacao>();

            var TipoDocFatura = Faturacao.Helpers.Utils.GetEnumDescription(TipoDocumento.Fatura);
            var TipoDocFaturaRecibo = Faturacao.Helpers.Utils.GetEnumDescription(TipoDocumento.FaturaRecibo);
            List<GuidPedidos> LstGuids = GetListaGuidsSemDocumento(Ag, LinhasAgenda);

            // LProcessados holds the result for all agendas of the batch, so an empty list means
            // no request anywhere was processed.
            if (LProcessados.Count == 0)
            {
                List<string> LsGuiIds = LstGuids.Select(x => x.Guid).ToList().Distinct().ToList();
                CorrigeListaGuidsSemDocumento(LsGuiIds, LinhasAgenda);
                return lstResults;
            }

            #region Verifica documentos processados
            List<string> LGuids = LstGuids.Select(x => x.Guid).Distinct().ToList();
            List<LinhaAgenda> LstReferencias = LinhasAgenda.FindAll(x => LGuids.Contains(x.LinhaGuid));

            List<string> LstIdsGuidsAlocados = new List<string>();
            List<DocumentosHistorico> LsDocumentosParaGravar = new List<DocumentosHistorico>();
            List<LinhaAgenda> LstLinhasAgenda = new List<LinhaAgenda>();

            foreach (var Lag in LstReferencias)
            {
                // A line that already has a document ID never matches, so it is treated as
                // unprocessed and its GUID is cleared.
                DocRequestInfo Docreq = LProcessados.Find(x => x.LinhaAgGuid == Lag.LinhaGuid && string.IsNullOrEmpty(Lag.IDdoc) && string.IsNullOrEmpty(Lag.IdDocNC));
                if (Docreq == null)
                {
                    LstIdsGuidsAlocados.Add(Lag.LinhaGuid);
                    continue;
                }
                // Only invoices and invoice-receipts are recovered. Other documents, or ones
                // missing from local history, keep their request untouched, here and below.
                if (Docreq.TipoDoc != TipoDocFatura && Docreq.TipoDoc != TipoDocFaturaRecibo)
                {
                    continue;
                }
                if (!DcDocCli.ContainsKey(Docreq.IDdoc))
                {
                    continue;
                }
                var DadosDocMae = DcDocCli[Docreq.IDdoc];
                // Setting IDdoc and the description locks the line against editing; it is saved
                // with the others after the loop.
                Lag.IDdoc = Docreq.IDdoc;
                Lag.DescricaoDocumento = DadosDocMae.GetNomeDoc();

                LsDocumentosParaGravar.Add(DadosDocMae);
                LstLinhasAgenda.Add(Lag);
                lstResults.Add(new ResultadosFaturacao("", "", true, "Doc. recuperado com sucesso", DadosDocMae.NomeEnt, DadosDocMae.NIF,
                                                      DadosDocMae.GetNomeDoc(), DadosDocMae.Iddoc, DadosDocMae.TipoDoc, DadosDocMae.NumDoc,
                                                      DadosDocMae.Serie, DadosDocMae.Entidade, DadosDocMae.TipoDoc));
            }

            CorrigeListaGuidsSemDocumento(LstIdsGuidsAlocados, LinhasAgenda);
            //Verifica se tem alguma linha no historico de agendas com ID referencia mas sem documento
            List<LinhaAgenda> LstLinhasComIdGuidPorOAlocar = LinhasAgenda.FindAll(x => !string.IsNullOrEmpty(x.LinhaGuid) && string.IsNullOrEmpty(x.IDdoc) && !LGuids.Contains(x.LinhaGuid));
            foreach (var Li in LstLinhasComIdGuidPorOAlocar)
            {
                Li.LinhaGuid = "";
                LstLinhasAgenda.Add(Li);
            }
            foreach (var Li in LstLinhasAgenda)
            {
                SaveLinhaAgenda(Li, "RecuperarDocumentos");
            }
            #endregion Verifica documentos processados

            #region Guarda Documentos
            // Documents are recorded only after all line changes have been saved.
            if (LsDocumentosParaGravar.Count > 0)
            {
                FaturacaoService ServFat = new FaturacaoService();
                foreach (var D in LsDocumentosParaGravar)
                {
                    ServFat.GravaDocumentoVendaNaAgenda(D, Ag.ID, DadosAcesso, CnnIdent, Utilizador, Ag.IdAluno, "", "", false);
                }
            }
            #endregion Guarda Documentos

            return lstResults;
        }

        #region LinhasAgenda
        /// <summary>
        /// Deletes every line first, then every agenda.
        /// </summary>
        public void RemoveAllAgenda()
        {
            RemoveAllLinhaAgenda();
            DeleteAll<Agenda>();
        }
        public List<LinhaAgenda> GetLinhasAgendas(int idAgenda)
        {
            return Get<LinhaAgenda>(ag => ag.AgendaID == idAgenda);
        }
        public List<LinhaAgenda> GetLinhasAgendas()
        {
            return Get<LinhaAgenda>();
        }
        /// <summary>
        /// Groups the lines of the period by AgendaID; agendas without lines in the period get no
        /// key.
        /// </summary>
        public Dictionary<int, List<LinhaAgenda>> GetDicIdAgendaLinhasAgendaPeriodo(DateTime DataInicio, DateTime DataFim)
        {
            var DcIdAgendaLinhasAgenda = new Dictionary<int, List<LinhaAgenda>>();
            foreach (LinhaAgenda Li in GetLinhasAgendasPeriodo(DataInicio, DataFim))
            {
                if (!DcIdAgendaLinhasAgenda.ContainsKey(Li.AgendaID))
                {
                    DcIdAgendaLinhasAgenda.Add(Li.AgendaID, new List<LinhaAgenda>());
                }
                DcIdAgendaLinhasAgenda[Li.AgendaID].Add(Li);
            }
            return DcIdAgendaLinhasAgenda;
        }
        public Dictionary<int, List<LinhaAgenda>> GetDicIdAgendaLinhasAgenda()
        {
            var DcIdAgendaLinhasAgenda = new Dictionary<int, List<LinhaAgenda>>();
            // Same grouping over every line of every agenda.
            foreach (LinhaAgenda Li in GetLinhasAgendas())
            {
                if (!DcIdAgendaLinhasAgenda.ContainsKey(Li.AgendaID))
                {
                    DcIdAgendaLinhasAgenda.Add(Li.AgendaID, new List<LinhaAgenda>());
                }
                DcIdAgendaLinhasAgenda[Li.AgendaID].Add(Li);
            }
            return DcIdAgendaLinhasAgenda;
        }
        public Dictionary<int, List<LinhaAgenda>> GetDicIdAgendaLinhasAgenda(List<int> LstIdsAgendas)
        {
            var DcIdAgendaLinhasAgenda = new Dictionary<int, List<LinhaAgenda>>();
            // An empty ID list returns an empty dictionary without querying.
            if (LstIdsAgendas.Count == 0)
            {
                return DcIdAgendaLinhasAgenda;
            }
            foreach (LinhaAgenda Li in GetLinhasAgendas(LstIdsAgendas))
            {
                if (!DcIdAgendaLinhasAgenda.ContainsKey(Li.AgendaID))
                {
                    DcIdAgendaLinhasAgenda.Add(Li.AgendaID, new List<LinhaAgenda>());
                }
                DcIdAgendaLinhasAgenda[Li.AgendaID].Add(Li);
            }
            return DcIdAgendaLinhasAgenda;
        }
        public LinhaAgenda SaveLinhaAgenda(LinhaAgenda p, string Utilizador)
        {
            return Save(p, Utilizador);
        }
        public void RemoveAllLinhaAgenda()
        {
            DeleteAll<LinhaAgenda>();
        }

        #endregion LinhasAgenda

        /// <summary>
        /// Finds the access configuration for the document type by its enum description. Returns
        /// that type's default series, or an empty string when the type is not configured.
        /// </summary>
        string GetSeriePorDefeito(AcessoServico Ac, TipoDocumento TipoDocumento)
        {
            String TipoDoc = Faturacao.Helpers.Utils.GetEnumDescription(TipoDocumento);
            var Serie = "";

            ConfigTipoDoc TpDoc = Ac.TipoDocs.Find(x => x.CodTipoDoc == TipoDoc);
            if (TpDoc != null)
            {
                Serie = TpDoc.SeriePorDefeito;
            }
            return Serie;
        }

        /// <summary>
        /// Builds credit notes from invoiced lines flagged NC. A line qualifies when it has an
        /// invoice ID but no credit-note document, and 0 &lt; ValorNC &lt;= Valor. Its invoice must
        /// have no entry in DcIdDocEstado and must be in DcIdDoc with invoice type. Lines are
        /// grouped into one document per customer NIF, series and original invoice. Nothing is sent
        /// or saved, and each document line keeps a reference to its agenda line.
        /// </summary>
        public List<Documento> GeraNotasCreditoProcessar(AcessoServico Ac, Dictionary<int, PlanoPagamento> DcPlanos,
             DateTime DataDocumento, Dictionary<string, EstadoDocumento> DcIdDocEstado,
             Dictionary<string, DocumentoDeVenda> DcIdDoc, Agenda Ag, List<LinhaAgenda> LinhasAgenda, string SerieDoc)
        {
            // A null list is loaded from the database for the agenda.
            if (LinhasAgenda == null)
            {
                LinhasAgenda = GetLinhasAgendas(Ag.ID);
            }
            var TipoDocFatura = Faturacao.Helpers.Utils.GetEnumDescription(TipoDocumento.Fatura);
            var TipoDocSaft = Faturacao.Helpers.Utils.GetEnumDescription(TipoDocumento.NotaDeCredito);

            var LstReferenciasAser = LinhasAgenda.FindAll(x =>
                                                x.NC &&
                                                string.IsNullOrWhiteSpace(x.IdDocNC) &&
                                                !string.IsNullOrWhiteSpace(x.IDdoc) &&
                                                x.ValorNC <= x.Valor &&
                                                x.ValorNC > 0 &&
                                                !DcIdDocEstado.ContainsKey(x.IDdoc));

            // Lines are processed in order of their document description, which sets the order of
            // the documents returned.
            LstReferenciasAser = LstReferenciasAser.OrderBy(x => x.DescricaoDocumento).ToList();
            List<Documento> LstDocumentos = new List<Documento>();

            foreach (var Lag in LstReferenciasAser)
            {
                if (DcIdDoc.ContainsKey(Lag.IDdoc))
                {
                    if (DcIdDocEstado.ContainsKey(Lag.IDdoc))
                    {
                        continue;
                    }
                    DocumentoDeVenda Doc = DcIdDoc[Lag.IDdoc];
                    // Only invoices get credit notes here; other document types are skipped.
                    if (Doc.TipoDoc != TipoDocFatura)
                    {
                        continue;
                    }
                    string Serie = SerieDoc;

                    if (DcPlanos.ContainsKey(Lag.IdPlano))
                    {
                        PlanoPagamento Pl = DcPlanos[Lag.IdPlano];
                        // A plan may override the series of this line. SerieDoc is the fallback.
                        Serie = Pl.EscolheSeriePlano(TipoDocSaft, SerieDoc);
                    }

                    string Contribuinte = Doc.NIFEntidade;
                    string Nome = Doc.NomeEntidade;
                    // Example: NC lines of 10 and 5 on the same invoice and series give one credit
                    // note with both lines. The second match only appends its line and recomputes
                    // the total.
                    Documento DocRef = LstDocumentos.Find(x => x.Cliente.Nif == Contribuinte && x.Serie == Serie && x.NumDocOriginal == Lag.IDdoc);
                    if (DocRef == null)
                    {
                        DocRef = new Documento();
                        // The header uses the agenda's school year as economic year and keeps the
                        // agenda ID as reference. The issue and due dates are both DataDocumento.
                        DocRef.AnoEconomico = Ag.AnoLetivo.ToString();
                        DocRef.RefIdAgenda = Ag.ID;
                        DocRef.Obs = "";
                        DadosCliente Cliente = new DadosCliente();
                        Cliente.Nif = Contribuinte;
                        Cliente.Nome = Nome;
                        DocRef.DataDoc = DataDocumento;
                        DocRef.DataVencimento = DataDocumento;
                        DocRef.LinhasDoc = new List<Faturacao.ExternalServices.Domain.LinhasDocumento>();
                        DocRef.TipoDocumento = TipoDocSaft;
                        DocRef.Serie = Serie;

                        // The credit-note line is a conversion of the agenda line, with its value
                        // replaced by the absolute credit amount.
                        Faturacao.ExternalServices.Domain.LinhasDocumento LinhaDoc = Lag.ConvertLinhaDocumento(Lag.Referencia);

                        LinhaDoc.Valor = Lag.ValorNC;
                        LinhaDoc.Iva = Lag.Iva;
                        LinhaDoc.RefLinhaAgenda = Lag;
                        DocRef.Cliente = Cliente;
                        DocRef.NifResponsavel = "";
                        LinhaDoc.Valor = Math.Abs(LinhaDoc.Valor);

                        LinhaDoc.IDDoc = Lag.IDdoc;

                        DocRef.LinhasDoc.Add(LinhaDoc);
                        DocRef.TotalDocumento = DocRef.LinhasDoc.Sum(x => x.Valor);
                        DocRef.NumDocOriginal = Lag.IDdoc;
                        DocRef.DescricaoDoc = Doc.GetDescricaoDoc();

                        //Cria Leinha com comentario
                        Faturacao.ExternalServices.Domain.LinhasDocumento LinhaComent = new Faturacao.ExternalServices.Domain.LinhasDocumento();
                        LinhaComent.Descricao = "REF.Doc. " + DocRef.DescricaoDoc;
                        LinhaComent.LinhaComentario = true;
                        DocRef.LinhasDoc.Add(LinhaComent);

                        LstDocumentos.Add(DocRef);
                    }
                    else
                    {
                        Faturacao.ExternalServices.Domain.LinhasDocumento LinhaDoc = Lag.ConvertLinhaDocumento(Lag.Referencia);

                        LinhaDoc.Valor = Lag.ValorNC;
                        LinhaDoc.Iva = Lag.Iva;
                        LinhaDoc.RefLinhaAgenda = Lag;
                        LinhaDoc.Valor = Math.Abs(LinhaDoc.Valor);
                        LinhaDoc.IDDoc = Lag.IDdoc;

                        DocRef.LinhasDoc.Add(LinhaDoc);
                        DocRef.TotalDocumento = DocRef.LinhasDoc.Sum(x => x.Valor);
                    }
                }
            }
            return LstDocumentos;
        }

        /// <summary>
        /// Turns the product lines of an existing invoice or invoice-receipt into agenda lines for
        /// the given agenda, without saving them. Throws if the document is of another type, is
        /// already linked to an agenda, or has no lines in DcIdDocLinhasDoc. Lines without a
        /// reference are skipped. Each line gets plan 0, guardian 0, the document date, the line
        /// total and a product ID looked up by reference. It is then bound to the document with
        /// AplicaDocumento.
        /// </summary>
        public List<LinhaAgenda> CriaLinhasDocumento(Faturacao.ExternalServices.Domain.DocumentosHistorico Doc, string CnnIdent, Dictionary<string, List<LinhaPendentes>> DcIdDocLinhasDoc, Agenda Agenda)
        {
            // Only invoices ("FA") and invoice-receipts ("FR"), in our codes, are accepted. Anything
            // else throws before any lookup is made.
            var Lst = new List<string> { "FA", "FR" };

            bool Comparar = Lst.Contains(TipoDocumentosHelper.GetNossoTipoDoc(Doc.TipoDoc, CnnIdent));
            if (!Comparar)
            {
                throw new Exception("Doc. " + Doc.GetNomeDoc() + ". Só é possivel inserir registos do Tipo Fatura e Fatura recibo");
            }

            List<LinhaAgenda> Linhas = new List<LinhaAgenda>();
            AgendaService Serv = new AgendaService();
            DocumentosGeralService ServDocGeral = new DocumentosGeralService();
            // A found agenda means the document is already attached to one, so it is rejected
            // instead of being imported a second time.
            int IdAgendaRef = ServDocGeral.GetIdAgendaDoDocumento(Doc.Iddoc);
            Agenda AgendaRef = Serv.GetAgenda(IdAgendaRef);
            if (AgendaRef != null)
            {
                throw new Exception("Este documento " + Doc.GetNomeDoc() + " já existe em agendas");
            }

            if (!DcIdDocLinhasDoc.ContainsKey(Doc.Iddoc))
            {
                throw new Exception("Este documento " + Doc.GetNomeDoc() + " não tem produtos");
            }
            List<LinhaPendentes> LstLinhas = DcIdDocLinhasDoc[Doc.Iddoc];
            if (LstLinhas.Count == 0)
            {
                throw new Exception("Este documento " + Doc.GetNomeDoc() + " não tem produtos");
            }
            ArtigosServicos ServArtigos = new ArtigosServicos(CnnIdent);

            foreach (LinhaPendentes LinPend in LstLinhas)
            {
                if (!string.IsNullOrEmpty(LinPend.Referencia))
                {
                    // IdProd stays 0 when no article has this reference, leaving the line without
                    // a product.
                    int IdProd = 0;
                    Artigos ArtBd = ServArtigos.Get(LinPend.Referencia);
                    if (ArtBd != null)
                    {
                        IdProd = ArtBd.Id;
                    }
                    LinhaAgenda Ag = new LinhaAgenda(0, Agenda.ID, 0, IdProd, LinPend.Descricao, LinPend.Descricao,
                                                     LinPend.Referencia, 0, Doc.DataDoc, LinPend.TotalLinha,
                                                         0, Doc.DataDoc, 0, "", LinPend.TotalLinha, 1, false, 0, "", new DateTime(1900, 1, 1), false,
                                                         "", "", 0, false, "", "", "", Guid.NewGuid().ToString(), "", "", 0, false);
                    Ag.AplicaDocumento(Doc);

                    Linhas.Add(Ag);
                }
            }

            return Linhas;
        }
        /// <summary>
        /// Reports groups of duplicate unbilled lines. The query counts lines with an empty IdDoc
        /// per agenda, plan, date, product, description, guardian and student, and keeps groups of
        /// two or more. It joins the student table for the name. A group is reported only if the
        /// passed list has a line with the same agenda, plan, product, date and guardian. Example:
        /// two unbilled lines of one product on the same day and guardian give N = 2 and one
        /// message. Errors are rethrown.
        /// </summary>
        public List<string> ValidaProdutosRepetidos(List<LinhaAgenda> LinhasAgenda, string CnnIdent)
        {

            //Busca produtos iguais de uma agenda num determinado dia e mesmo produto com o IDdoc = vazio
            List<string> LsRespostas = new List<string>();

            try
            {
                List<int> LstIdAgendaBd = LinhasAgenda.Select(x => x.AgendaID).Distinct().ToList();
                if (LstIdAgendaBd.Count == 0)
                    return LsRespostas;
                string SQL = "SELECT COUNT(FATURACAO_LinhaAgenda.Id) AS N, \r\n                AgendaID,IdPlano,DataFaturacaoEsperada,IdProduto,Descricao,IdAluno,NOME,IdResponsavel \r\n                FROM FATURACAO_LinhaAgenda\r\n                INNER JOIN FATURACAO_Agenda ON FATURACAO_Agenda.ID=FATURACAO_LinhaAgenda.AgendaID\r\n                INNER JOIN I_IdentAluno ON I_IdentAluno.PK_IdentAluno=IdAluno\r\n                WHERE ISNULL(IdDoc,'')='' \r\n                AND AgendaID IN {0}\r\n                GROUP BY AgendaID,IdPlano,DataFaturacaoEsperada,IdProduto,Descricao,IdAluno,NOME,IdResponsavel\r\n                HAVING COUNT(FATURACAO_LinhaAgenda.Id)>1";

                // The {0} placeholder receives the IN list built from the distinct agenda IDs of
                // the input.
                SQL = string.Format(SQL, Faturacao.Helpers.Utils.BuildIN(LstIdAgendaBd, ""));

                DataTable Dt = InovarMais.Core.SQL.Q(CnnIdent, SQL);

                if (Dt.Rows.Count == 0)
                    return LsRespostas;

                // Lines of agendas present in the result are filtered first, so the per-row search
                // scans fewer items.
                HashSet<int> hashIdsAgendaAnalisar = new HashSet<int>(Dt.ColumnAsList<int>("AgendaID").Distinct());
                List<LinhaAgenda> LstAgendaAanalisar = LinhasAgenda.FindAll(x => hashIdsAgendaAnalisar.Contains(x.AgendaID));

                foreach (DataRow Row in Dt.Rows)
                {
                    int N = Row.Try("N", 0);
                    if (N <= 1)
                        continue;
                    int IdAgenda = Row.Try("AgendaID", 0);
                    if (IdAgenda == 0)
                        continue;
                    DateTime DataFaturacaoEsperada = Row.Try("DataFaturacaoEsperada", new DateTime(1900, 1, 1));
                    int IdProduto = Row.Try("IdProduto", 0);
                    int IdPlano = Row.Try("IdPlano", 0);
                    int IdResponsavel = Row.Try("IdResponsavel", 0);
                    if (LstAgendaAanalisar.Exists(x => x.AgendaID == IdAgenda && x.IdPlano == IdPlano && x.IdProduto == IdProduto && x.DataFaturacaoEsperada == DataFaturacaoEsperada && x.IdResponsavel == IdResponsavel))
                    {
                        string DescricaoProduto = Row.Try("Descricao", "");
                        string NomeAluno = Row.Try("NOME", "");

                        string Msg = string.Format("Para o Aluno {0} existem ({1}) produtos iguais para a mesma data ({2}) com a descrição {3}",
                                                        NomeAluno, N, DataFaturacaoEsperada.ToString("dd-MM-yyyy"), DescricaoProduto);
                        LsRespostas.Add(Msg);
                    }

                }

            }
            catch
            {
                throw;
            }
            return LsRespostas;
        }


        /// <summary>
        /// Returns the distinct original document IDs that the settlement document's lines refer
        /// to.
        /// </summary>
        public List<string> GetIdsDocumentoDoRecibo(string IdRec)
        {
            DocumentosLiquidacaoService ServDocsLiquidacao = new DocumentosLiquidacaoService();
            List<LinhaDocumentoDeLiquidacao> LinhasDocumento = ServDocsLiquidacao.GetLinhasDocumento(IdRec);
            return LinhasDocumento.Select(x => x.IdDocOrig).Distinct().ToList();

        }

        public List<LinhaAgenda> GetLinhasAgendasDocumento(string IdDoc)
        {
            return Get<LinhaAgenda>(ag => ag.IDdoc == IdDoc);
        }

        /// <summary>
        /// Wraps the dictionary version for one student. A student with no agenda, or no lines in
        /// the period, gets an empty list.
        /// </summary>
        public List<LinhaAgenda> GetLinhasAgendasParaFaturar(int idAluno, DateTime inicio, DateTime fim)
        {
            var lstIdsAluno = new List<int>();
            lstIdsAluno.Add(idAluno);

            var res = GetDicIdAlunoLinhasAgendasParaFaturar(lstIdsAluno, inicio, fim);

            if (!res.ContainsKey(idAluno))
            {
                return new List<LinhaAgenda>();
            }

            return res[idAluno];
        }
        /// <summary>
        /// Returns the lines to invoice in the period, grouped by student. The students' agendas
        /// are loaded first, then all their lines in one query. Each agenda's lines go under its
        /// student, so a student with several agendas gets them combined. Students with an agenda
        /// but no lines get an empty list; students without agendas get no key.
        /// </summary>
        public Dictionary<int, List<LinhaAgenda>> GetDicIdAlunoLinhasAgendasParaFaturar(List<int> idsAluno, DateTime inicio, DateTime fim)
        {
            var res = new Dictionary<int, List<LinhaAgenda>>();
            if (idsAluno.Count == 0)
            {
                return res;
            }

            List<Agenda> LstAgendas = GetAgendasLstIdsAlunos(idsAluno);
            if (LstAgendas.Count == 0)
            {
                return res;
            }

            var idsAgenda = LstAgendas.Select(ag => ag.ID).Distinct().ToList();

            var linhasParaFaturar = GetLinhasAgendasParaFaturar(idsAgenda, inicio, fim);

            foreach (Agenda ag in LstAgendas)
            {
                if (!res.ContainsKey(ag.IdAluno))
                {
                    res.Add(ag.IdAluno, new List<LinhaAgenda>());
                }
                List<LinhaAgenda> linhasDaAgenda = linhasParaFaturar.FindAll(x => x.AgendaID == ag.ID);
                if (linhasDaAgenda.Count > 0)
                {
                    res[ag.IdAluno].AddRange(linhasDaAgenda);
                    foreach (var item in linhasDaAgenda)
                    {
                        // Matched lines are removed from the working list, so later agendas scan
                        // fewer lines and no line is assigned twice.
                        linhasParaFaturar.Remove(item);
                    }
                }
            }


            return res;
        }

        // aux pq nao queremos retornar o cliente final que tem dados incompletos, se sim nao fazer aux
        private Dictionary<string, Responsavel> GetDicIdDocResponsaveisParaEnvioEmail(List<string> lstIdsDocs, TipoDocumento tipoDoc)
        {
            // Maps each document ID of one document type to the first active guardian found among
            // its rows from GetDocsEmailsResponsaveis. Rows without a guardian or document ID, and
            // guardians missing from GetDc, are skipped. An inactive guardian is also skipped, so
            // a later active row for the same document can still be used. The guardian service
            // gets the connection string of the opened connection.
            if (lstIdsDocs.Count == 0)
            {
                return new Dictionary<string, Responsavel>();
            }

            using (IDbConnection db = DBFactory.Open())
            {
                var dc = new Dictionary<string, Responsavel>();

                List<DocumentosEmail> lstDocsEs = GetDocsEmailsResponsaveis(lstIdsDocs, tipoDoc);
                if (lstDocsEs.Count == 0)
                {
                    return dc;
                }

                Faturacao.API.V1.ResponsaveisFinanceiros servResps = new Faturacao.API.V1.ResponsaveisFinanceiros(db.ConnectionString);

                // filtro validos
                List<DocumentosEmail> lstDocsComResp = lstDocsEs.FindAll(x => x.IdResponsavel > 0);

                //idsRespAuxDEST
                List<int> lstIdsResps = lstDocsComResp.Select(x => x.IdResponsavel).Distinct().ToList();

                //responsaveisDEST
                Dictionary<int, Responsavel> dcResps = servResps.GetDc(lstIdsResps);

                Responsavel resp;
                foreach (DocumentosEmail dE in lstDocsComResp)
                {
                    if (!string.IsNullOrEmpty(dE.IDdoc) && dE.IdResponsavel > 0 && dcResps.ContainsKey(dE.IdResponsavel))
                    {
                        resp = dcResps[dE.IdResponsavel];
                        if (!dc.ContainsKey(dE.IDdoc) && !resp.Inativo) // so adiciona se tiver ativo, logo o c# assume um activo como default no ext site
                        {
                            dc.Add(dE.IDdoc, resp);
                        }
                    }
                }

                return dc;
            }
        }
        /// <summary>
        /// Finds the guardian to email for each document by trying invoice, receipt, credit-note
        /// and debit-note rows in that order. A document keeps the first guardian found. Each later
        /// stage runs only while some IDs still lack a guardian, judged by comparing counts. If
        /// lstIdsDocs holds duplicates the counts never match, so every stage runs.
        /// </summary>
        public Dictionary<string, Responsavel> GetDicIdDocResponsaveisParaEnvioEmail(List<string> lstIdsDocs)
        {
            var dc = new Dictionary<string, Responsavel>();

            if (lstIdsDocs.Count == 0)
            {
                return dc;
            }

            dc = GetDicIdDocResponsaveisParaEnvioEmail(lstIdsDocs, TipoDocumento.Fatura);
            if (dc.Count == lstIdsDocs.Count) // ja tem todos os responsaveis
            {
                return dc;
            }

            // buscar a recibo nao queremos fazer excepcao to not in porque poderemos ter um array grande de ids!
            var dcR = GetDicIdDocResponsaveisParaEnvioEmail(lstIdsDocs, TipoDocumento.Recibo);
            foreach (string idDoc in dcR.Keys)
            {
                if (!dc.ContainsKey(idDoc))
                {
                    dc.Add(idDoc, dcR[idDoc]);
                }
            }
            if (dc.Count == lstIdsDocs.Count) // ja tem todos os responsaveis
            {
                return dc;
            }

            // buscar a NC
            var dcNC = GetDicIdDocResponsaveisParaEnvioEmail(lstIdsDocs, TipoDocumento.NotaDeCredito);
            foreach (string idDoc in dcNC.Keys)
            {
                if (!dc.ContainsKey(idDoc))
                {
                    dc.Add(idDoc, dcNC[idDoc]);
                }
            }
            if (dc.Count == lstIdsDocs.Count) // ja tem todos os responsaveis
            {
                return dc;
            }

            // buscar a ND
            var dcND = GetDicIdDocResponsaveisParaEnvioEmail(lstIdsDocs, TipoDocumento.NotaDeDebito);
            foreach (string idDoc in dcND.Keys)
            {
                if (!dc.ContainsKey(idDoc))
                {
                    dc.Add(idDoc, dcND[idDoc]);
                }
            }

            return dc;
        }

        /// <summary>
        /// Row shape read by GetDocsEmailsResponsaveis: a document with its guardian, agenda,
        /// student and email. IDdoc and Email start as empty strings rather than null.
        /// </summary>
        public class DocumentosEmail
        {
            public int IdResponsavel { get; set; }
            public string IDdoc { get; set; }
            public int AgendaID { get; set; }
            public string Email { get; set; }
            public int IdAluno { get; set; }

            public DocumentosEmail()
            {
                Email = "";
                IDdoc = "";
            }
        }
        /// <summary>
        /// Carries a success flag together with a message.
        /// </summary>
        public class Resp
        {
            public bool OK { get; set; }
            public string Msg { get; set; }
        }
    }
}
