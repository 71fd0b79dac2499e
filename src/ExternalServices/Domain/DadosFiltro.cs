using SIGE = Faturacao.ExternalServices.Domain.DadosFiltro.SIGE;
using Faturacao.Helpers;
using System.Collections.Generic;
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class DadosFiltro
    {
        /// <summary>
        /// Tipo de data a filtrar ex: Data do documento ou Data de liquidação
        /// </summary>
        public enum DataPesquisa { DataDoc, DataLiquidacao, Nenhum}
        /// <summary>
        /// LstEntidades a utilizar na filtragem apenas filtra se ignorarLstEntidades = false, ver propriedade abaixo
        /// </summary>
        public List<string> LstEntidades { get; set; }
        /// <summary>
        /// Data a utilizar como referencia do inicio do filtro do tipo DataPesquisa 
        /// </summary>
        public DateTime DataInicio { get; set; }
        /// <summary>
        /// Data a utilizar como referencia do fim do filtro do tipo DataPesquisa
        /// </summary>
        public DateTime DataFim { get; set; }
        /// <summary>
        /// Indica se para a pesquisa atual e para os campos definidos anteriormente, 
        /// os utiliza-mos na filtragem ou ignoramos a lista LstEntidades e as datas, e pesquisamos por tudo, 
        /// true - Pesquisa por tudo, false Pesquisa pela lista de LstEntidades de acordo com as datas
        /// </summary>
        public bool IgnorarLstEntidades { get; set; }
        /// <summary>
        /// Caso seja null, ignora filtragem por tipos de documentos
        /// Caso venha preenchido filtra por cada tipodoc da lista
        /// </summary>
        public List<string> TiposDoc {get;set;}
        /// <summary>
        /// Caso venha preenchido, filtra por cada id da lista,
        /// </summary>
        public List<string> LstIdsDoc { get; set; }
        /// <summary>
        /// Tipo de data a filtrar ver comentários da enum
        /// </summary>
        public DataPesquisa TipoDataFiltrar { get; set; }
#region VariosConstrutores
        /// <summary>
        /// By default the entities and dates are ignored, TiposDoc and LstIdsDoc are null, and the
        /// range runs from 2000-01-01 to 31 December of the current year.
        /// </summary>
        public DadosFiltro()
        {
            this.TipoDataFiltrar = DataPesquisa.Nenhum;
            this.LstEntidades = new List<string>();
            this.IgnorarLstEntidades = true;
            this.DataInicio = new DateTime(2000, 1, 1);
            this.DataFim = new DateTime(DateTime.Today.Year,12,31);
        }

        /// <summary>
        /// Lists are stored by reference, not copied.
        /// </summary>
        public DadosFiltro(List<string> LstEntidades, DateTime DataInicio, DateTime DataFim, bool IgnorarLstEntidades, List<string> TiposDoc, List<string> LstIdsDoc, DataPesquisa TipoDataFiltrar)
        {
            this.LstEntidades = LstEntidades;
            this.DataInicio = DataInicio;
            this.DataFim = DataFim;
            this.IgnorarLstEntidades = IgnorarLstEntidades;
            this.TiposDoc = TiposDoc;
            this.LstIdsDoc = LstIdsDoc;
            this.TipoDataFiltrar = TipoDataFiltrar;
        }

        public DadosFiltro(List<string> LstEntidades, bool IgnorarLstEntidades, List<string> TiposDoc, List<string> LstIdsDoc)
        {
            this.LstEntidades = LstEntidades;
            this.DataInicio = new DateTime(2000, 1, 1);
            this.DataFim = new DateTime(DateTime.Today.Year,12,31);
            this.IgnorarLstEntidades = IgnorarLstEntidades;
            this.TiposDoc = TiposDoc;
            this.LstIdsDoc = LstIdsDoc;
            this.TipoDataFiltrar = DataPesquisa.Nenhum;
        }

        /// <summary>
        /// Filters only by document ids and ignores entities and document types.
        /// </summary>
        public DadosFiltro(List<string> LstIdsDoc)
        {
            this.LstEntidades = new List<string>();
            this.DataInicio = new DateTime(2000, 1, 1);
            this.DataFim = new DateTime(DateTime.Today.Year, 12, 31);
            this.IgnorarLstEntidades = true;
            this.LstIdsDoc = LstIdsDoc;
            this.TiposDoc = null;
            this.TipoDataFiltrar = DataPesquisa.Nenhum;
        }
#endregion VariosConstrutores

        /// <summary>
        /// Maps the filter to the shape sent to the external billing service. Null fields there
        /// mean no filtering on that criterion.
        /// </summary>
        public SIGE ToSige()
        {
            List<long> lst = null;
            // Ids that do not parse, or that parse to 0, are dropped. A non-null list with no
            // valid ids still becomes an empty, non-null list.
            if(this.LstIdsDoc != null)
            {
                lst = new List<long>();
                for (int i =0; i < LstIdsDoc.Count; i++)
                {
                    long idocInt = Utils.TryLong(LstIdsDoc[i]);
                    if(idocInt != 0)
                    {
                        lst.Add(idocInt);
                    }
                }
            }

            List<string> destinatarios = null;

            // Entities are sent only when the list is non-empty and not ignored. Otherwise null is
            // sent, which means all clients.
            if(this.LstEntidades != null && this.LstEntidades.Count > 0 && !this.IgnorarLstEntidades)
            {
                destinatarios = this.LstEntidades;
            }

            DateTime? dtInicio = this.DataInicio;
            DateTime? dtFim = this.DataFim;
            // Filtering by ids overrides the dates: both are sent as null, even when the id list
            // ended up empty.
            if(lst != null)
            {
                dtInicio = null;
                dtFim = null;
            }
            
            return new SIGE(destinatarios, dtInicio, dtFim, this.TiposDoc,lst);
        }

        /// <summary>
        /// Wire shape expected by the external service, using nullable dates and numeric ids.
        /// </summary>
        public class SIGE
        {
            public List<string> LstClientes { get; set; }
            public DateTime? DataInicio { get; set; }
            public DateTime? DataFim { get; set; }
            public List<string> TiposDoc { get; set; }
            public List<long> LstIdsDoc { get; set; }

            public SIGE(List<string> lstClientes, DateTime? dataInicio, DateTime? dataFim, List<string> tiposDoc, List<long> lstIdsDoc)
            {
                this.LstClientes = lstClientes;
                this.DataInicio = dataInicio;
                this.DataFim = dataFim;
                this.TiposDoc = tiposDoc;
                this.LstIdsDoc = lstIdsDoc;
            }

            /// <summary>
            /// Parameterless constructor for deserialization.
            /// </summary>
            public SIGE()
            {
            }
        }
    }
}
