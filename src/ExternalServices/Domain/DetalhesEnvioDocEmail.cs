/*
 * Holds two plain data carriers. One records the outcome of sending a document by e-mail: the
 * document id, how many sends were made and the error texts. The other bundles an agenda entry and
 * one of its lines with a student's process number, name, school year, class, fine flag,
 * requisition document and warning text.
 */
using System;
using System.Collections.Generic;
using Faturacao.DAL;
using Faturacao.Helpers;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.Domain.SIGE;

namespace Faturacao.ExternalServices.Domain
{
    public class DetalhesEnvioDocEmail
    {
        public string IdDoc { get; set; }
        public int NumEnvios { get; set; }
        public List<String> Erros { get; set; }

        public DetalhesEnvioDocEmail(string IdDoc, int NumEnvios, List<String> Erros)
        {
            this.IdDoc = IdDoc;
            this.NumEnvios = NumEnvios;
            this.Erros = Erros;
        }

        /// <summary>
        /// Reads Erros.Count directly, so an object built with a null Erros list throws here
        /// instead of answering false.
        /// </summary>
        public bool TemErros
        {
            get
            {
                return Erros.Count > 0;
            }
        }
    }

    public class AgendaAlunoLinha
    {
        public Faturacao.DBASE.Models.Agenda.Agenda Ag { get; set; }
        public LinhaAgenda Linha { get; set; }

        public long Processo { get; set; }
        public string NomeAluno { get; set; }
        public string AnoEscolar { get; set; }
        public string Turma { get; set; }
        public bool ComMulta { get; set; }
        public DocRequisicoes Requisicao { get; set; }
        public string Avisos { get; set; }

        /// <summary>
        /// The constructor's parameter order (process first, agenda and line after the student
        /// fields) differs from the property order.
        /// </summary>
        public AgendaAlunoLinha(long processo, string nomeAluno, string anoEscolar, string turma, Faturacao.DBASE.Models.Agenda.Agenda ag,
                        LinhaAgenda linha, bool comMulta, DocRequisicoes requisicao, string avisos)
        {
            NomeAluno = nomeAluno;
            Processo = processo;
            Ag = ag;
            Linha = linha;
            AnoEscolar = anoEscolar;
            Turma = turma;
            ComMulta = comMulta;
            Requisicao = requisicao;
            Avisos = avisos;
        }
    }
}
