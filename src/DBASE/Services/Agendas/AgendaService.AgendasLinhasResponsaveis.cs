using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.DBASE.Services.Agendas
{
    public partial class AgendaService
    {
        #region Agendas

        /// <summary>
        /// A agenda do aluno no ano letivo, ou null quando ainda não existe.
        /// </summary>
        public Agenda GetAgenda(int idAluno, int anoLetivo)
        {
            return Get<Agenda>(ag => ag.IdAluno == idAluno && ag.AnoLetivo == anoLetivo).FirstOrDefault();
        }
        public List<Agenda> GetAgendasAnoLetivo(int anoLetivo)
        {
            return Get<Agenda>(ag => ag.AnoLetivo == anoLetivo);
        }
        public List<Agenda> GetAgendasLstIds(List<int> ids)
        {
            return Get<Agenda>(ag => ids.Contains(ag.ID));
        }
        public List<Agenda> GetAgendasLstIdsAlunos(List<int> idsAlunos)
        {
            return Get<Agenda>(ag => idsAlunos.Contains(ag.IdAluno));
        }
        /// <summary>
        /// Agendas com pelo menos uma linha do plano, faturada ou não.
        /// </summary>
        public List<Agenda> GetAgendasComPlano(int idPlano)
        {
            List<int> idsAgendas = Get<LinhaAgenda>(ag => ag.IdPlano == idPlano).Select(x => x.AgendaID).Distinct().ToList();
            return GetAgendasLstIds(idsAgendas);
        }
        /// <summary>
        /// Planos (sem o 0 das linhas manuais) usados nas linhas das agendas dadas.
        /// </summary>
        public List<int> GetIdsPlanoEmAgendas(List<int> idsAgendas)
        {
            return GetLinhasAgendas(idsAgendas).Select(x => x.IdPlano).Where(x => x > 0).Distinct().ToList();
        }
        /// <summary>
        /// O responsável está em alguma linha de agenda, e por isso não pode ser apagado.
        /// </summary>
        public bool ExisteResponsavelAgendas(int idResponsavel)
        {
            return Get<LinhaAgenda>(ag => ag.IdResponsavel == idResponsavel).Count > 0;
        }

        #endregion Agendas

        #region LinhasAgenda

        public List<LinhaAgenda> GetLinhasAgendas(List<int> idsAgendas)
        {
            if (idsAgendas.Count == 0)
            {
                return new List<LinhaAgenda>();
            }
            return Get<LinhaAgenda>(ag => idsAgendas.Contains(ag.AgendaID));
        }
        /// <summary>
        /// Linhas com data de faturação esperada entre as duas datas, inclusive.
        /// </summary>
        public List<LinhaAgenda> GetLinhasAgendasPeriodo(DateTime dataInicio, DateTime dataFim)
        {
            return Get<LinhaAgenda>(ag => ag.DataFaturacaoEsperada >= dataInicio && ag.DataFaturacaoEsperada <= dataFim);
        }
        /// <summary>
        /// Linhas das agendas dadas ainda por faturar (sem documento nem pedido enviado) com data
        /// de faturação esperada entre inicio e fim, inclusive.
        /// </summary>
        public List<LinhaAgenda> GetLinhasAgendasParaFaturar(List<int> idsAgendas, DateTime inicio, DateTime fim)
        {
            return GetLinhasAgendas(idsAgendas).FindAll(x => string.IsNullOrEmpty(x.IDdoc) && string.IsNullOrEmpty(x.DescricaoDocumento)
                                                          && string.IsNullOrEmpty(x.LinhaGuid)
                                                          && x.DataFaturacaoEsperada >= inicio && x.DataFaturacaoEsperada <= fim);
        }
        /// <summary>
        /// Linhas faturadas por um dos documentos dados (IDdoc) que já têm nota de crédito.
        /// </summary>
        public List<LinhaAgenda> GetLinhasAgendasComNotasCredito(List<string> idsDocs)
        {
            HashSet<string> hashIdsDocs = new HashSet<string>(idsDocs);
            return Get<LinhaAgenda>(ag => !string.IsNullOrEmpty(ag.IDdoc) && hashIdsDocs.Contains(ag.IDdoc) && !string.IsNullOrEmpty(ag.IdDocNC));
        }
        /// <summary>
        /// Apaga as linhas da agenda sem documento cujo ID não vem na lista. Linhas faturadas
        /// ficam sempre.
        /// </summary>
        public void RemoveLinhasSemDocumentoQueNaoEstaoNaLista(int idAgenda, List<LinhaAgenda> linhasAgenda)
        {
            HashSet<int> idsNaLista = new HashSet<int>(linhasAgenda.Select(x => x.ID));
            foreach (LinhaAgenda Li in GetLinhasAgendas(idAgenda))
            {
                if (string.IsNullOrEmpty(Li.IDdoc) && string.IsNullOrEmpty(Li.DescricaoDocumento) && !idsNaLista.Contains(Li.ID))
                {
                    RemoveLinhaAgenda(Li.ID);
                }
            }
        }
        /// <summary>
        /// Grava a nova referência do produto na linha; origem fica como autor da alteração.
        /// </summary>
        public void AtualizaReferenciaProdutoLinhasAgenda(string referencia, int idLinhaAgenda, string origem)
        {
            LinhaAgenda Linha = GetLinhaAgenda(idLinhaAgenda);
            if (Linha == null)
            {
                return;
            }
            Linha.Referencia = referencia;
            SaveLinhaAgenda(Linha, origem);
        }

        #endregion LinhasAgenda

        #region Responsaveis dos documentos

        /// <summary>
        /// O responsável da primeira linha de agenda faturada pelo documento que tem responsável,
        /// ou null.
        /// </summary>
        public Responsavel GeResponsavelDoDocumento(string idDoc)
        {
            if (string.IsNullOrEmpty(idDoc))
            {
                return null;
            }
            LinhaAgenda Linha = GetLinhasAgendasDocumento(idDoc).Find(x => x.IdResponsavel > 0);
            if (Linha == null)
            {
                return null;
            }
            Faturacao.API.V1.ResponsaveisFinanceiros servResps = new Faturacao.API.V1.ResponsaveisFinanceiros(DBFactory.ConnectionString);
            return servResps.Get(Linha.IdResponsavel);
        }

        /// <summary>
        /// Uma linha por documento pedido e responsável, tirada das linhas de agenda: faturas pelo
        /// IDdoc, notas de crédito pelo IdDocNC, notas de débito pelo IdDocND e recibos pelas
        /// faturas que liquidam. Documentos sem linhas de agenda não aparecem.
        /// </summary>
        public List<DocumentosEmail> GetDocsEmailsResponsaveis(List<string> idsDocs, TipoDocumento tipoDoc)
        {
            var res = new List<DocumentosEmail>();
            // documento pedido -> documento das linhas de agenda
            var pares = idsDocs.Distinct().Select(id => new KeyValuePair<string, string>(id, id)).ToList();
            if (tipoDoc == TipoDocumento.Recibo)
            {
                HashSet<string> hashIdsRecibos = new HashSet<string>(idsDocs);
                DocumentosLiquidacaoService ServDocsLiquidacao = new DocumentosLiquidacaoService();
                pares = ServDocsLiquidacao.GetLinhasDocumentos().FindAll(x => hashIdsRecibos.Contains(x.ExternalIDRecibo))
                                          .Select(x => new KeyValuePair<string, string>(x.ExternalIDRecibo, x.IdDocOrig)).Distinct().ToList();
            }
            Func<LinhaAgenda, string> idDocLinha = x => x.IDdoc;
            if (tipoDoc == TipoDocumento.NotaDeCredito)
            {
                idDocLinha = x => x.IdDocNC;
            }
            else if (tipoDoc == TipoDocumento.NotaDeDebito)
            {
                idDocLinha = x => x.IdDocND;
            }

            HashSet<string> hashIdsLinhas = new HashSet<string>(pares.Select(x => x.Value).Where(x => !string.IsNullOrEmpty(x)));
            if (hashIdsLinhas.Count == 0)
            {
                return res;
            }
            List<LinhaAgenda> Linhas = Get<LinhaAgenda>(ag => hashIdsLinhas.Contains(idDocLinha(ag)));
            ILookup<string, LinhaAgenda> LinhasPorDoc = Linhas.ToLookup(idDocLinha);
            Dictionary<int, Agenda> DcAgendas = GetAgendasLstIds(Linhas.Select(x => x.AgendaID).Distinct().ToList()).ToDictionary(x => x.ID);

            HashSet<string> jaAdicionados = new HashSet<string>();
            foreach (var par in pares)
            {
                foreach (LinhaAgenda Li in LinhasPorDoc[par.Value])
                {
                    // Um documento com várias linhas do mesmo responsável dá uma só linha.
                    if (!jaAdicionados.Add(par.Key + "|" + Li.IdResponsavel))
                    {
                        continue;
                    }
                    DocumentosEmail dE = new DocumentosEmail();
                    dE.IDdoc = par.Key;
                    dE.IdResponsavel = Li.IdResponsavel;
                    dE.AgendaID = Li.AgendaID;
                    dE.IdAluno = DcAgendas.ContainsKey(Li.AgendaID) ? DcAgendas[Li.AgendaID].IdAluno : 0;
                    res.Add(dE);
                }
            }
            return res;
        }

        #endregion Responsaveis dos documentos
    }
}
