/*
 * Lists the report maps the application offers and forwards report and data requests to a remote
 * IMapas service. The constructor resolves that service once from the access data through
 * WsGerais.GetService. Each printing or query method passes its arguments to the service unchanged
 * and returns its result, adding no checks of its own. The listing methods build fresh lists on
 * every call from fixed entries, each pairing a code, a display text and a TipoMapa value.
 */
using System;
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.API.V1;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Mapas
{
    public class MapasBase : IMapas
    {
        /// <summary>
        /// Set only in the constructor and used by every forwarding method below.
        /// </summary>
        private IMapas Service;

        public MapasBase(AcessoServico acesso)
        {
            this.Service = WsGerais.GetService<IMapas>(acesso);
        }    

        /// <summary>
        /// Retorna a lista dos mapas existentes
        /// </summary>
        /// <returns></returns>
        public List<InfoMapas> GetListaMapasCCDisponiveis ()
        {
            // A new list is built per call, so callers may change the returned list without
            // affecting later calls.
            List<InfoMapas> Lista = new List<InfoMapas>();

            Lista.Add(new InfoMapas("DOCS_EMITIDOS_CC", "Documentos emitidos de conta corrente", TipoMapa.DocsEmitidosContaCorrente));
            Lista.Add(new InfoMapas("EXTRATO_CC", "Extrato de conta corrente", TipoMapa.ExtratoContaCorrente));
            Lista.Add(new InfoMapas("REC_FORMAPAG", "Recebimentos por forma de pagamento", TipoMapa.RecebimentosFormaPag));
            Lista.Add(new InfoMapas("PLANOPAG_ALUNO", "Planos de pagamento por Aluno", TipoMapa.PlanosPagamentosPorAluno));
            Lista.Add(new InfoMapas("REL_DOC_PROCESS", "Relação de documentos processados", TipoMapa.RelDocumentosProcessados));
            Lista.Add(new InfoMapas("ALUNS_ASSOC_PLANO", "Alunos associados a cada plano (Excel)", TipoMapa.AlunosAssocPlano));


            Lista.Add(new InfoMapas("PROD_POR_ALUNO", "Produtos associados a cada aluno (Excel)", TipoMapa.ProdutosPorAluno));        

            return Lista;
        }


        /// <summary>
        /// Retorna a lista dos mapas existentes (módulo vendas)
        /// </summary>
        /// <returns></returns>
        public List<InfoMapas> GetListaMapasVendasDisponiveis()
        {
            // Sales module maps. None of these codes appears in the current-account list, so
            // combining the two lists gives no duplicate codes.
            List<InfoMapas> Lista = new List<InfoMapas>();

            Lista.Add(new InfoMapas("ESTAT_VENDAS", "Estatisticas de vendas", TipoMapa.EstatisticaVendas));
            Lista.Add(new InfoMapas("PEND_CLI", "Pendentes de Cliente", TipoMapa.PendentesCliente));
            Lista.Add(new InfoMapas("DOCS_EMITIDOS", "Documentos de Venda Emitidos", TipoMapa.DocsVendaEmitidos));
            Lista.Add(new InfoMapas("AN_LIQ_VENDAS", "Análise de liquidações de vendas", TipoMapa.AnaliseLiquidacoesVendas));
            Lista.Add(new InfoMapas("MAPA_IVA", "Mapa de IVA", TipoMapa.MapaIva));
            Lista.Add(new InfoMapas("RESP_FINANCEIROS", "Responsáves financeiros", TipoMapa.ResponsaveisFinaceiros));
            Lista.Add(new InfoMapas("DECLA_RENDIMENTOS", "Declaração de rendimentos", TipoMapa.DeclaracaoRendimentos));

            return Lista;
        }


        /// <summary>
        /// Mixes four current-account maps with two sales maps (PEND_CLI and DECLA_RENDIMENTOS),
        /// reusing the same codes and texts. This list is not part of GetListaMapasDisponiveis.
        /// </summary>
        public List<InfoMapas> GetListaMapasAlunosDisponiveis()
        {
            List<InfoMapas> Lista = new List<InfoMapas>();

            Lista.Add(new InfoMapas("DOCS_EMITIDOS_CC", "Documentos emitidos de conta corrente", TipoMapa.DocsEmitidosContaCorrente));
            Lista.Add(new InfoMapas("EXTRATO_CC", "Extrato de conta corrente", TipoMapa.ExtratoContaCorrente));
            Lista.Add(new InfoMapas("PLANOPAG_ALUNO", "Planos de pagamento por Aluno", TipoMapa.PlanosPagamentosPorAluno));
            Lista.Add(new InfoMapas("REL_DOC_PROCESS", "Relação de documentos processados", TipoMapa.RelDocumentosProcessados));
            Lista.Add(new InfoMapas("PEND_CLI", "Pendentes de Cliente", TipoMapa.PendentesCliente));
            Lista.Add(new InfoMapas("DECLA_RENDIMENTOS", "Declaração de rendimentos", TipoMapa.DeclaracaoRendimentos));

            return Lista;
        }



        /// <summary>
        /// Retorna todos os mapas disponíveis, de todos módulos
        /// </summary>
        /// <returns></returns>
        public List<InfoMapas> GetListaMapasDisponiveis()
        {
            // Concatenates the current-account list (7 entries) and the sales list (7 entries) in
            // that order, giving 14 entries, one for each TipoMapa value.
            List<InfoMapas> Lista = new List<InfoMapas>();
            Lista.AddRange(this.GetListaMapasCCDisponiveis());
            Lista.AddRange(this.GetListaMapasVendasDisponiveis());
            return Lista;
        }


        /// <summary>
        /// Returns the report bytes produced by the remote service; Mapa is passed through as a
        /// plain int.
        /// </summary>
        public byte[] ImprimirEstatisticas(int Ano, int MesInicial, int MesFinal, int Mapa, bool incluirAnulados)
        {
            return this.Service.ImprimirEstatisticas(Ano, MesInicial, MesFinal, Mapa, incluirAnulados);
        }

        public byte[] ImprimirDocumentosEmitidos(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim, bool IncluirAnulados)
        {
            return this.Service.ImprimirDocumentosEmitidos(Ano, NifCliente, DataInicio, DataFim, IncluirAnulados);
        }

        public byte[] ImprimirAnaliseLiquidacoesVendas(int Ano, string NifCliente)
        {
            return this.Service.ImprimirAnaliseLiquidacoesVendas(Ano, NifCliente);
        }

        public byte[] ImprimirDocumentosEmitidosContaCorrente(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim)
        {
            return this.Service.ImprimirDocumentosEmitidosContaCorrente(Ano, NifCliente, DataInicio, DataFim);
        }


        public string GetNomeEmpresaFaturacao()
        {
            return this.Service.GetNomeEmpresaFaturacao();
        }

        /// <summary>
        /// Msg is passed by reference, so the remote call can return a message alongside the list.
        /// </summary>
        public List<EstatReceitas> GetEstatisticaReceitas(int Ano, int Mes, ref String Msg)
        {
            return this.Service.GetEstatisticaReceitas(Ano, Mes, ref Msg);
        }

        public List<MapaIva> GetListaMapaIva(DateTime DataInicio, DateTime DataFim)
        {
            return this.Service.GetListaMapaIva(DataInicio, DataFim);
        }

        public APIResponse<DadosEmpresa> GetDadosEmpresa()
        {
            return this.Service.GetDadosEmpresa();
        }

        /// <summary>
        /// Describes one selectable map: Codigo is the key string, Descricao the display text and
        /// Tipo the enum value.
        /// </summary>
        public class InfoMapas
        {
            public string Codigo { get; set; }
            public string Descricao { get; set; }
            public TipoMapa Tipo { get; set; }

            /// <summary>
            /// Starts with empty strings; Tipo keeps the enum default, EstatisticaVendas, which has
            /// value 0.
            /// </summary>
            public InfoMapas()
            {
                this.Codigo = "";
                this.Descricao = "";
            }

            public InfoMapas(string Codigo, string Descricao, TipoMapa Tipo)
            {
                this.Codigo = Codigo;
                this.Descricao = Descricao;
                this.Tipo = Tipo;                
            }
        }

        /// <summary>
        /// Members take implicit values from 0 upwards in declaration order. Inserting or
        /// reordering members changes the numeric value of every later one.
        /// </summary>
        public enum TipoMapa
        {
            EstatisticaVendas,
            PendentesCliente,
            DocsVendaEmitidos,
            AnaliseLiquidacoesVendas,
            DocsEmitidosContaCorrente,
            ExtratoContaCorrente,
            RecebimentosFormaPag,
            PlanosPagamentosPorAluno,
            RelDocumentosProcessados,
            AlunosAssocPlano,
            ProdutosPorAluno,
            MapaIva,
            ResponsaveisFinaceiros,
            DeclaracaoRendimentos
        }

    }
}
