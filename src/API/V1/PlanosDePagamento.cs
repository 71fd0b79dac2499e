using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SisoDb;
using Faturacao.DAL;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.API.V1 {
	public class PlanosDePagamento : API {
		
		private string CnnStr;
		
		public PlanosDePagamento(string identCnn)
			: base(identCnn) {
			CnnStr = identCnn;
		}

		/// <summary>
		/// Inserir/Atualizar um Plano de Pagamento
		/// </summary>
		/// <param name="plano">Plano de Pagamento</param>
		public int Save(PlanoPagamento plano) {
			using (var session = DB.GetSession()) {
				// Whether to update or insert is decided by whether the Id already exists in
				// storage, so one call handles both creation and editing.
				if (session.Exists<PlanoPagamento>(plano.Id))
					session.Update(plano);
				else
					session.Insert(plano);
				return plano.Id;
			}
		}
		/// <summary>
		/// Inserir/Atualiza lista de planos de pagamento
		/// </summary>
		/// <param name="LstPlanos">Lista de Planos de Pagamento</param>
		public void SaveAll(List<PlanoPagamento> LstPlanos) {
			// A null list is ignored. Each plan is saved in its own session, so a failure partway
			// leaves the earlier plans already saved.
			if (LstPlanos == null) { return; }
			foreach (PlanoPagamento plano in LstPlanos) {
				Save(plano);
			}
		}
		/// <summary>
		/// Verifica se existe um plano com o mesmo nome
		/// </summary>
		/// <param name="IdPlano">Id do plano</param>
		/// <param name="NomePlano">Nome do plano</param>
		/// <param name="AnoLetivo">Ano letivo do plano</param>
		public bool ExisteNomePlano(int IdPlano, string NomePlano, int AnoLetivo) {
			using (ISession mySession = DB.GetSession()) {
				// The plan's own Id is excluded, so renaming a plan to its current name does not
				// count as a duplicate.
				return mySession.Query<PlanoPagamento>().Where(x => x.Nome == NomePlano
					&& x.AnoLetivo == AnoLetivo
					&& x.Id != IdPlano).ToList().Count() > 0;
			}
		}
		/// <summary>
		/// Copiar um plano para outro ano letivo
		/// </summary>
		/// <param name="Plano">Plano de pagamento a copiar</param>
		/// <param name="AnoLetivoDestino">Novo ano letivo do plano</param>
		/// <returns>Devolve o novo plano</returns>
		public PlanoPagamento CopiarPlano(PlanoPagamento Plano, int AnoLetivoDestino) {
			// The year shift is computed from the first four digits of each academic year, so a
			// value such as 20232024 is read as 2023; a value of four digits or fewer is used
			// whole.
			int SrcAnoLetivo = Plano.AnoLetivo;
			string SrcAnoLetivoFull = SrcAnoLetivo.ToString();
			string DestAnoLetivoFull = AnoLetivoDestino.ToString();

			int DestAnoLetivo = AnoLetivoDestino;
			int OrigemAnoLetivo = SrcAnoLetivo;

			if (SrcAnoLetivoFull.Length > 4) {
				OrigemAnoLetivo = Convert.ToInt32(SrcAnoLetivoFull.Substring(0, 4));
			}
			if (DestAnoLetivoFull.Length > 4) {
				DestAnoLetivo = Convert.ToInt32(DestAnoLetivoFull.Substring(0, 4));
			}
			// Whole years to move every line date, e.g. from 20232024 to 20252026 gives 2, so a
			// line due in September 2023 becomes September 2025.
			int DiferencaAnos = DestAnoLetivo - OrigemAnoLetivo;
			PlanoPagamento NewPlano = Plano.Clone();
			// Copying into the same academic year appends " (1)" to the name, and DiferencaAnos is then
			// zero, so the line dates stay as they were.
			if (Plano.AnoLetivo == AnoLetivoDestino) {
				NewPlano.Nome = NewPlano.Nome + " (1)"; // Adicionar uma extensão (1) para o nome não ficar repetido
			}
			NewPlano.AnoLetivo = AnoLetivoDestino;
			// The first save gives the clone its Id, which the lines need as IdPlano below; the
			// second save stores the shifted lines.
			Save(NewPlano);

			foreach (LinhasPlano rowePlano in NewPlano.LinhasPlano) {
				// AddYears keeps the month and day, except that 29 February becomes 28 February
				// when the target year is not a leap year.
				rowePlano.AplicavelAte = rowePlano.AplicavelAte.AddYears(DiferencaAnos);
				rowePlano.DataFaturacaoEsperada = rowePlano.DataFaturacaoEsperada.AddYears(DiferencaAnos);
				// For credit note lines, the expected credit note date follows the shifted billing
				// date instead of being shifted on its own.
				if (rowePlano.NotaCredito) {
					rowePlano.DataPrevNC = rowePlano.DataFaturacaoEsperada;
				}
				rowePlano.IdPlano = NewPlano.Id;
			}
			Save(NewPlano);
			return NewPlano;
		}
		/// <summary>
		/// Verifica se existe uma linha de plano no plano com esse produto e essa data de faturação esperada
		/// </summary>
		/// <param name="IdPlano">Id do plano de pagamento</param>
		/// <param name="IdProduto">Id do produto na linha do plano</param>
		/// <param name="DataFaturacaoEsperada">Data de faturação esperada do produto na linha do plano</param>
		public bool ExisteLinhaPlano(int IdPlano, int IdProduto, DateTime DataFaturacaoEsperada) {
			PlanoPagamento plano = this.Get(IdPlano);
			if (plano == null) { return false; }

			// The date is matched exactly, including the time part, so a line with the same day
			// but a different time is not found.
			LinhasPlano linha = plano.LinhasPlano.Find(x => x.IdProduto == IdProduto && x.DataFaturacaoEsperada == DataFaturacaoEsperada);
			if (linha == null) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Obter todos os planos de pagamento
		/// </summary>
		/// <returns>Lista de Planos de Pagamento</returns>
		public List<PlanoPagamento> Get() {
			using (ISession session = DB.GetSession()) {
				return session.Query<PlanoPagamento>().ToList().ToList();
			}
		}
		/// <summary>
		/// Valor de um plano de pagamento
		/// </summary>
		/// <param name="idPlano">Identificador do plano</param>
		/// <returns>Plano de pagamento selecionado</returns>
		public PlanoPagamento Get(int idPlano) {
			using (ISession session = DB.GetSession()) {
				return session.GetById<PlanoPagamento>(idPlano);
			}
		}
		/// <summary>
		/// Planos de pagamento com estes identificadores
		/// </summary>
		public List<PlanoPagamento> GetPorIds(List<int> ids) {
			using (ISession session = DB.GetSession()) {
				return session.Query<PlanoPagamento>().Where(x => ids.Contains(x.Id)).ToList().ToList();
			}
		}
		/// <summary>
		/// Verifica se algum plano de pagamento tem uma linha com este produto
		/// </summary>
		public bool ExitePlanosComProduto(int idProduto) {
			return this.Get().Any(x => x.LinhasPlano != null && x.LinhasPlano.Any(y => y.IdProduto == idProduto));
		}
		/// <summary>
		/// Obter os planos de pagamento pelo estado ativo ou inativo
		/// </summary>
		/// <param name="Ativos">Ativo ou inativo</param>
		/// <returns>Lista de Planos de Pagamento ativos/inativos</returns>
		public List<PlanoPagamento> GetAtivos(bool Ativos) {
			using (ISession mySession = DB.GetSession()) {
				return mySession.Query<PlanoPagamento>().
					Where(x => x.Ativo == Ativos).ToList().ToList();
			}
		}
		/// <summary>
		/// Obter os planos de pagamento pelo AnoLetivo
		/// </summary>
		/// <param name="AnoLetivo">Ano letivo do plano de pagamento</param>
		/// <returns>Lista de Planos de Pagamento</returns>
		public List<PlanoPagamento> GetAnoLetivo(int AnoLetivo) {
			using (ISession mySession = DB.GetSession()) {
				return mySession.Query<PlanoPagamento>().
					Where(x => x.AnoLetivo == AnoLetivo).ToList().ToList();
			}
		}
		/// <summary>
		/// Obter os planos de pagamento por ano letivo num intervalo de datas
		/// </summary>
		/// <param name="Inicio">Data Inicio</param>
		/// <param name="Fim">Data Fim</param>
		/// <returns>Lista de Planos</returns>
		public List<PlanoPagamento> GetPeriodo(DateTime Inicio, DateTime Fim) {
			using (ISession mySession = DB.GetSession()) {
				return mySession.Query<PlanoPagamento>().
					Where(x => x.AnoLetivo >= Inicio.Year && x.AnoLetivo <= Fim.Year).ToList().ToList();
			}
		}
		/// <summary>
		/// Apagar por identificador único
		/// </summary>
		/// <param name="idPlano">Identificador</param>
		public void Delete(int idPlano) {
			using (ISession session = DB.GetSession()) {
				session.DeleteById<PlanoPagamento>(idPlano);
			}
		}
		/// <summary>
		/// Remover as linhas de um plano de pagamento
		/// </summary>
		/// <param name="IdPlano">Identificador</param>
		public void DeleteLinhasPlano(int IdPlano) {
			PlanoPagamento plano = this.Get(IdPlano);
			if (plano != null && plano.LinhasPlano != null) {
				plano.LinhasPlano.Clear();
				this.Save(plano);
			}
		}
		/// <summary>
		/// Retornar o número de alunos associados ao plano de pagamento
		/// </summary>
		/// <param name="IdPlano">Identificador do plano</param>
		/// <returns>Número de alunos associados</returns>
		public int GetNumAlunosAssociados(int IdPlano) {
			AgendaService Ag = new AgendaService();
			List<Agenda> ListAgendas = Ag.GetAgendasComPlano(IdPlano);
			// Distinct makes a student with several agendas on the same plan count once.
			return ListAgendas.Select(x => x.IdAluno).Distinct().ToList().Count;
		}
		/// <summary>
		/// Dicionário que devolve para cada plano uma lista de alunos associados e se estão associados SÓ com faturas.
		/// </summary>
		/// <returns>Dicionário
		/// Key - Id do plano de pagamento
		/// Value - Lista de IdAlunos associados ao plano</returns>
		public Dictionary<int, List<AlunoPlanoPagamento>> GetDcIdsAlunosAssociados() {

			// Plans with no associated student get no key at all, so callers must check
			// ContainsKey and not expect an empty list.
			Dictionary<int, List<AlunoPlanoPagamento>> DcAlunosPlanosPagamentos = new Dictionary<int, List<AlunoPlanoPagamento>>();
			List<PlanoPagamento> LstPlanosPagamentos = Get();
			AgendaService AgService = new AgendaService();
			List<Agenda> ListAgendas = AgService.GetAgendas();
			Dictionary<int, List<LinhaAgenda>> DcLinhasAgenda = AgService.GetDicIdAgendaLinhasAgenda();
			foreach (PlanoPagamento plano in LstPlanosPagamentos) {
				foreach (Agenda ag in ListAgendas) {
					if (DcLinhasAgenda.ContainsKey(ag.ID)) {
						List<LinhaAgenda> LstLinhasAgenda = DcLinhasAgenda[ag.ID];
						// An agenda is tied to a plan when any of its lines points to that plan.
						// Agendas with no lines in the dictionary are skipped.
						bool existe = LstLinhasAgenda.Exists(x => x.IdPlano == plano.Id);
						if (existe) {
							if (!DcAlunosPlanosPagamentos.ContainsKey(plano.Id)) {
								List<AlunoPlanoPagamento> LstAlunosPlanoPagamento = new List<AlunoPlanoPagamento>();
								// Verificar se o aluno está associado a este plano apenas a faturar. Termina a associação no final do ano
								bool PlanoComFatura = AgService.PlanoNaAgendaSoComFatura(ag, plano.Id, LstLinhasAgenda);
								LstAlunosPlanoPagamento.Add(new AlunoPlanoPagamento(ag.IdAluno, PlanoComFatura));
								DcAlunosPlanosPagamentos.Add(plano.Id, LstAlunosPlanoPagamento);
							} else {
								List<AlunoPlanoPagamento> LstAlunosPlanoPagamento = DcAlunosPlanosPagamentos[plano.Id];
								// verificar se o aluno já está na lista
								if (!LstAlunosPlanoPagamento.Exists(x => x.IdAluno == ag.IdAluno)) {
									// Verificar se o aluno está associado a este plano apenas a faturar. Termina a associação no final do ano
									bool PlanoComFatura = AgService.PlanoNaAgendaSoComFatura(ag, plano.Id, LstLinhasAgenda);
									DcAlunosPlanosPagamentos[plano.Id].Add(new AlunoPlanoPagamento(ag.IdAluno, PlanoComFatura));
								}
							}
						}
					}
				}
			}
			return DcAlunosPlanosPagamentos;
		}
		/// <summary>
		/// Apagar plano de pagamento por plano
		/// </summary>
		/// <param name="plano">Plano</param>
		public void Delete(PlanoPagamento plano) {
			using (ISession session = DB.GetSession()) {
				session.DeleteById<PlanoPagamento>(plano.Id);
			}
		}
		/// <summary>
		/// Recalcular as séries dos planos, por defeito as que estão nas definições do acesso a serviço (aplica para todos os planos)
		/// </summary>
		public void RecalcularSeriesPlanos() {
			List<PlanoPagamento> lstPlanosPagamento = Get();
			AcessoAoServico servReq = new AcessoAoServico(CnnStr);
			// The settings with Id 1 supply the default series. They are fetched once and shared
			// by every plan.
			AcessoServico ServicoResquisicao = servReq.Get(1);
			foreach (PlanoPagamento plano in lstPlanosPagamento) {
				// This overwrites the series of every plan, including plans that already had
				// series set.
				plano.SetTiposSeriesDefault(CnnStr, ServicoResquisicao);
				this.Save(plano);
			}
		}
		/// <summary>
		/// Aplicar as séries aos planos que não têm nenhuma série associada
		/// </summary>
		public void AplicarSeriesPlanosSemSeries() {
			List<PlanoPagamento> lstPlanosPagamento = Get();
			// Apenas os planos que não têm nenhuma série associada
			lstPlanosPagamento = lstPlanosPagamento.FindAll(x => x.LstTiposSeries.Count == 0);
			AcessoAoServico servReq = new AcessoAoServico(CnnStr);
			AcessoServico ServicoResquisicao = servReq.Get(1);
			foreach (PlanoPagamento plano in lstPlanosPagamento) {
				plano.SetTiposSeriesDefault(CnnStr, ServicoResquisicao);
				this.Save(plano);
			}
		}

	}
}
