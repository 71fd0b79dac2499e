/*
 * SeriesDocs describes a document series (TipoDoc, Serie, validity dates, AT data and
 * communication state) and converts it to and from two SIGE shapes. ToSIGESimplificado copies
 * fields directly. ToSIGECompleto turns the text TipoDoc into SIGE.TiposDoc through a static map
 * that is built once under a lock and then shared, and uses Indefinido for unknown codes.
 * SIGEsimplificado.ToSerieDocs builds a SeriesDocs back from the simplified form.
 * GetDescricaoEstadoComunicacao gives Portuguese labels for EstadoComunicacao, and
 * GetEstadosComunicacao uses it to build the full list, so both always use the same text.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class SeriesDocs
    {

        #region Variáveis
        /// <summary>
        /// Filled once on first use, under _tipoDocGalmelio_SIGELock, and then shared by every caller.
        /// </summary>
        private static Dictionary<string, Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc> _tipoDocGalmelio_SIGE;
        /// <summary>
        /// Static readonly, so every caller of GetTipoDocGalmelio_SIGE locks the same object.
        /// </summary>
        private static readonly object _tipoDocGalmelio_SIGELock = new object();

        #endregion

        #region Propriedades
        /// <summary>
        /// tipo de documento que pertence esta serie
        /// </summary>
        public string TipoDoc { get; set; }
        /// <summary>
        /// Descrição fiscal
        /// </summary>
        public string DescricaoFiscal { get; set; }
        public string Descricao { get; set; }
        public string Serie { get; set; }
        public DateTime DataFinal { get; set; }
        public DateTime DataInicial { get; set; }
        public string DescricaoSerie { get; set; }
        public string CAEsugerido { get; set; }
        /// <summary>
        /// Neither constructor sets this; SIGEsimplificado.ToSerieDocs fills it through an object
        /// initializer.
        /// </summary>
        public string IdExterno { get; set; }
        public string CodigoAT { get; set; }
        public string RespostaComAT { get; set; }
        public bool Inativa { get; set; }
        /// <summary>
        /// If it is never assigned, it holds NaoComunicada, because that member has the value 0;
        /// the instance GetDescricaoEstadoComunicacao() reads it.
        /// </summary>
        public Domain.SeriesDocs.EstadoComunicacao EstadoCom { get; set; }

        /// <summary>
        /// Modulo
        /// </summary>
        public string Modulo { get; set; }


        #endregion
        #region Construtores
        /// <summary>
        /// The five strings start empty, not null, so the ContainsKey lookup in ToSIGECompleto gets
        /// a valid key (a null key would throw ArgumentNullException). CAEsugerido, IdExterno,
        /// CodigoAT, RespostaComAT and Modulo stay null, and both dates stay DateTime.MinValue.
        /// </summary>
        public SeriesDocs()
        {
            TipoDoc = "";
            DescricaoFiscal = "";
            Descricao = "";
            Serie = "";
            DescricaoSerie = "";
        }
        /// <summary>
        /// dataInicial comes before dataFinal in the parameter list even though the assignments are
        /// written the other way round. IdExterno, CodigoAT, RespostaComAT, Inativa, EstadoCom and
        /// Modulo keep their defaults.
        /// </summary>
        public SeriesDocs(string tipoDoc, string descricaoFiscal, string descricao, string serie, DateTime dataInicial, DateTime dataFinal, string descricaoSerie, string caeSugerido)
        {
            TipoDoc = tipoDoc;
            DescricaoFiscal = descricaoFiscal;
            Descricao = descricao;
            Serie = serie;
            DataFinal = dataFinal;
            DataInicial = dataInicial;
            DescricaoSerie = descricaoSerie;
            CAEsugerido = caeSugerido;
        }


        #endregion
        #region Funções
        /// <summary>
        /// Relação entre os tipos de Documentos da Galmelio e do SIGE
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc> GetTipoDocGalmelio_SIGE()
        {
            // Both the check and the fill run under the lock. The field is assigned before its
            // entries are added, so without the lock a second caller could get a half-filled map.
            lock (_tipoDocGalmelio_SIGELock)
            {
            // Every later call returns this same instance, so any change a caller makes to the
            // returned dictionary is seen by all later lookups.
            if (_tipoDocGalmelio_SIGE != null)
            {
                return _tipoDocGalmelio_SIGE;
            }

            _tipoDocGalmelio_SIGE = new Dictionary<string, Domain.SeriesDocs.SIGE.TiposDoc>();

            // Keys are case-sensitive. Both RE and RGA map to Recibo, so the map cannot be
            // inverted without losing a code. FacturaSimplificada and Restituicao are never
            // produced here.
            _tipoDocGalmelio_SIGE["FA"] =   Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc.Factura_a_Cliente;
            _tipoDocGalmelio_SIGE["NC"] =   Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc.Nota_de_Credito; 
            _tipoDocGalmelio_SIGE["ND"] =   Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc.Nota_de_Debito     ;
            _tipoDocGalmelio_SIGE["RE"] =   Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc.Recibo  ;
            _tipoDocGalmelio_SIGE["RAD"] =  Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc.Reciboadiantamento  ;
            _tipoDocGalmelio_SIGE["DI"] =   Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc.DocumentoInterno  ;
            _tipoDocGalmelio_SIGE["DIC"] =  Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc.DocumentoInternoEstorno  ;
            _tipoDocGalmelio_SIGE["RGA"] =  Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc.Recibo;

            return _tipoDocGalmelio_SIGE;
            }

        }
        #endregion




        /// <summary>
        /// Uses the caller's id. Codigo is always empty, refTipoDocumento is null, and TipoDoc is
        /// passed as raw text rather than as the enum. The SIGEsimplificado constructor replaces a
        /// DataFinal of 1900-01-01 with DateTime.MaxValue.
        /// </summary>
        public SIGEsimplificado ToSIGESimplificado(long id)
        {
            return new SIGEsimplificado(
                id:             id,
                nome:           DescricaoSerie,
                sigla :         this.Serie,
                codigo:         "",
                datainicio:     this.DataInicial,
                datafim:        DataFinal,
                tipoDocumento:  this.TipoDoc,
                refTipoDocumento : null
                ); 
        }

        /// <summary>
        /// Fixed values go in for the full form: id 0, Demo false, Activa true, FimActivo true, one
        /// copy and IsFaturaSimplificada false. TipoDoc is passed both as the mapped enum and as
        /// raw text in CodigoDocumento.
        /// </summary>
        public SIGEcompleto ToSIGECompleto()
        {
            var lstTipoDoc = GetTipoDocGalmelio_SIGE();
            var tipoDocumento = Faturacao.ExternalServices.Domain.SeriesDocs.SIGE.TiposDoc.Indefinido;
            // Example: TipoDoc "RGA" gives Recibo (6). "XX" is not a key, so tipoDocumento stays
            // Indefinido (-1000) and no exception is thrown.
            if (lstTipoDoc.ContainsKey(this.TipoDoc))
            {
                 tipoDocumento = lstTipoDoc[this.TipoDoc];
            }
            return new SIGEcompleto(
                0,
                null,
                this.DescricaoSerie,
                Serie,
                false,
                true,
                null,
                null,
                this.DataInicial,
                DataFinal,
                true,
                null,
                null,
                1,
                false,
                tipoDocumento,
                TipoDoc
                   );
        }

        /// <summary>
        /// Classe simplificada devido a grande complexidade da classe completa
        /// Despesado se utilizada pelo SIGE !
        /// </summary>
        public class SIGEsimplificado
        {
            public long Id { get; set; }
            public string Nome { get; set; }
            public string Sigla { get; set; }
            public string Codigo { get; set; }
            public DateTime? DataInicio { get; set; }
            public DateTime? DataFim { get; set; }
            public string TipoDocumento { get; set; }

            public long? refTipoDocumento { get; set; } //tabela TiposDocumento

            /// <summary>
            /// DataFim is normalised: null or 1900-01-01 becomes DateTime.MaxValue, which marks an
            /// open-ended series. DataInicio is kept as given, even when it is null.
            /// </summary>
            public SIGEsimplificado(long id, string nome, string sigla, string codigo, DateTime? datainicio, DateTime? datafim, string tipoDocumento, long? refTipoDocumento)
            {
                this.Id = id;
                this.Nome = nome;   
                this.Sigla = sigla;
                this.Codigo = codigo;
                this.DataInicio = datainicio;
                this.DataFim = datafim;
                if(DataFim == null || DataFim.Value == new DateTime(1900,1,1))
                {
                    this.DataFim = DateTime.MaxValue;
                }
                this.TipoDocumento = tipoDocumento;
                this.refTipoDocumento = refTipoDocumento;
            }
            /// <summary>
            /// Property initializers and deserializers run after this constructor, so DataFim is
            /// still null here and is always set to 9998-12-31 (DateTime.MaxValue.Date minus one
            /// year). Any later assignment replaces that value.
            /// </summary>
            public SIGEsimplificado()
            {
                if (DataFim == null || DataFim.Value == new DateTime(1900, 1, 1))
                {
                    this.DataFim = DateTime.MaxValue.Date.AddYears(-1); ;
                }
            }

            /// <summary>
            /// Nome fills DescricaoFiscal, Descricao and DescricaoSerie, CAEsugerido is empty, and
            /// IdExterno comes from the caller. Reading DataInicio.Value or DataFim.Value throws
            /// InvalidOperationException when that date is null.
            /// </summary>
            public Domain.SeriesDocs ToSerieDocs(string idExterno)
            {
                return new Domain.SeriesDocs(
                    this.TipoDocumento,
                    this.Nome,
                    this.Nome,
                    this.Sigla,
                    this.DataInicio.Value,
                    this.DataFim.Value,
                    this.Nome,
                     "")
                     {
                         IdExterno = idExterno,
                     } ;

            }
        }


        /// <summary>
        /// Série do SIGE Completa
        /// </summary>
        public class SIGEcompleto
        {
            public long TipoDocumentoSerieID { get; set; }

            public long? refTipoDocumento { get; set; } //tabela TiposDocumento

            public string Nome { get; set; }
            public string Sigla { get; set; }

            public bool? Demo { get; set; }

            public bool Activa { get; set; }

            public long? refEstablecimento { get; set; } //tabela Estabelecimentos

            public string NomeEstabelecimento { get; set; }

            public DateTime? DataInicio { get; set; }

            public DateTime? DataFim { get; set; }

            public bool FimActivo { get; set; }

            public long? refEntidade { get; set; }
            public long? refSerieNaoSimplificada { get; set; }
            public int? Copias { get; set; }

            public SeriesDocs.SIGE.TiposDoc TiposDocumento { get; set; }

            public string CodigoDocumento { get; set; }

            //Fatura Simplificada
            public bool IsFaturaSimplificada { get; set; }

            /// <summary>
            /// Assigns each argument to its property in the order given: ativa goes to Activa, and
            /// tiposDocumentoEnum and codigoTipoDocumento go to TiposDocumento and CodigoDocumento.
            /// Unlike SIGEsimplificado, it keeps a null or 1900-01-01 dataFim unchanged.
            /// </summary>
            public SIGEcompleto(
                long tipoDocumentoSerieID,
                long? refTipoDocumento,
                string nome,
                string sigla,
                bool? demo,
                bool ativa,
                long? refEstablecimento,
                       string nomeEstabelecimento,
                DateTime? dataInicio,
                DateTime? dataFim,
                bool fimActivo,
                long? refEntidade,
                long? refSerieNaoSimplificada,
                int? copias,
                       bool isFaturaSimplificada,
                SeriesDocs.SIGE.TiposDoc tiposDocumentoEnum,
                string codigoTipoDocumento)
            {
                this.TipoDocumentoSerieID = tipoDocumentoSerieID;
                this.refTipoDocumento = refTipoDocumento;
                this.Nome = nome;
                this.Sigla = sigla;
                this.Demo = demo;
                this.Activa = ativa;
                this.refEstablecimento = refEstablecimento;
                this.NomeEstabelecimento = nomeEstabelecimento;
                this.DataInicio = dataInicio;
                this.DataFim = dataFim;
                this.FimActivo = fimActivo;
                this.refEntidade = refEntidade;
                this.refSerieNaoSimplificada = refSerieNaoSimplificada;
                this.Copias = copias;
                this.IsFaturaSimplificada = isFaturaSimplificada;
                this.TiposDocumento = tiposDocumentoEnum;
                this.CodigoDocumento = codigoTipoDocumento;

            }

            /// <summary>
            /// Leaves every property at its default. TiposDocumento becomes 0, which matches no
            /// named TiposDoc member.
            /// </summary>
            public SIGEcompleto()
            {
            }
        }



        #region Sib-Classes

        public enum EstadoComunicacao
        {
            Todos = -1,
            NaoComunicada = 0,
            Ativa = 1,
            Anulada = 2,
            Finalizada = 3,
        }



        public class SIGE
        {
            /// <summary>
            /// The values are explicit and not contiguous. Indefinido (-1000) is what
            /// ToSIGECompleto uses for a TipoDoc with no entry in the forward map.
            /// </summary>
            public enum TiposDoc
            {
                Factura_a_Cliente = 2,
                FacturaSimplificada = 3,
                Recibo = 6,
                Nota_de_Credito = 7,
                Nota_de_Debito = 8,
                Restituicao = 24,
                Reciboadiantamento = 25,
                Indefinido = -1000,
                DocumentoInterno = 26,
                DocumentoInternoEstorno = 27
            }

            /// <summary>
            /// Unlike the cached forward map, this builds a new dictionary on each call, so callers
            /// may change it freely. It covers only five types: DocumentoInterno,
            /// DocumentoInternoEstorno, FacturaSimplificada, Restituicao and Indefinido have no
            /// code here, and Recibo always maps back to RE, never to RGA.
            /// </summary>
            public static Dictionary<TiposDoc, string> GetTipoDocSIGE_Galmelio()
            {
                return new Dictionary<TiposDoc, string>
                {
                    { TiposDoc.Factura_a_Cliente        , "FA" },
                    { TiposDoc.Nota_de_Credito          , "NC" },
                    { TiposDoc.Nota_de_Debito           , "ND" },
                    { TiposDoc.Recibo                   , "RE" },
                    { TiposDoc.Reciboadiantamento       , "RAD" },
                };
            }
        }






        #endregion

        /// <summary>
        /// Labels this series' EstadoCom through the static overload.
        /// </summary>
        public string GetDescricaoEstadoComunicacao()
        {
            return GetDescricaoEstadoComunicacao(this.EstadoCom);
        }

        public static string GetDescricaoEstadoComunicacao(SeriesDocs.EstadoComunicacao estado)
        {
            var texto = "Todos";

            switch (estado)
            {
                case EstadoComunicacao.Todos:
                    texto = "Todos";
                    break;
                case EstadoComunicacao.NaoComunicada:
                    texto = "Não comunicada";
                    break;
                case EstadoComunicacao.Ativa:
                    texto = "Ativa";
                    break;
                case EstadoComunicacao.Anulada:
                    texto = "Anulada";
                    break;
                case EstadoComunicacao.Finalizada:
                    texto = "Finalizada";
                    break;
            }

            return texto;
        }

        /// <summary>
        /// Builds a new dictionary of all five states on every call. The labels come from
        /// GetDescricaoEstadoComunicacao, so the list and the single-value lookup always agree.
        /// </summary>
        public static Dictionary<Domain.SeriesDocs.EstadoComunicacao, string> GetEstadosComunicacao()
        {
            var lista = new Dictionary<Domain.SeriesDocs.EstadoComunicacao, string>();
            lista[Domain.SeriesDocs.EstadoComunicacao.Todos] = GetDescricaoEstadoComunicacao(Domain.SeriesDocs.EstadoComunicacao.Todos);
            lista[Domain.SeriesDocs.EstadoComunicacao.NaoComunicada] = GetDescricaoEstadoComunicacao(Domain.SeriesDocs.EstadoComunicacao.NaoComunicada);
            lista[Domain.SeriesDocs.EstadoComunicacao.Ativa] = GetDescricaoEstadoComunicacao(Domain.SeriesDocs.EstadoComunicacao.Ativa);
            lista[Domain.SeriesDocs.EstadoComunicacao.Anulada] = GetDescricaoEstadoComunicacao(Domain.SeriesDocs.EstadoComunicacao.Anulada);
            lista[Domain.SeriesDocs.EstadoComunicacao.Finalizada] = GetDescricaoEstadoComunicacao(Domain.SeriesDocs.EstadoComunicacao.Finalizada);

            return lista;
        }
    }
}
