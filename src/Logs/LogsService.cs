/*
 * Records user actions as JSON log rows and reads them back as typed objects. Each GravaLog*
 * writer wraps a small model in a GenericLog<T>. Save then serializes that model to JSON and
 * passes a LogFat row to LogDBService. Most writers discard any exception, so a failed log never
 * interrupts the caller. The readers ask LogDBService for rows by class name, user or date range,
 * parse DataMember back into the matching model, and copy row fields such as the user ID onto it.
 * The e-mail reader keeps a static cache that later calls extend rather than reload, and ReadAll
 * over a date range merges every kind into LogGeral entries with resolved logins.
 */
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.ExternalServices;
using Faturacao.Helpers;
using Faturacao.Logs.Models;
using Faturacao.Services;
using ServiceStack;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
namespace Faturacao.Logs
{
    /// <summary>
    /// The class holds no instance state, and each call creates its own LogDBService, so instances
    /// can be created freely. The one exception is ReadAllEnvioDeEmail, which shares the static
    /// Envios cache across all instances.
    /// </summary>
    public class LogsService
    {
        public const string EMAIL_ENVIADO = "Enviado";
        public const string EMAIL_NAO_ENVIADO = "Não Enviado";
        /// <summary>
        /// Serializes log.Model with ServiceStack's SerializeToString into DataMember and copies
        /// the envelope fields into a LogFat row. Exceptions from serialization or the database
        /// propagate from here; each GravaLog* wrapper decides whether to swallow them.
        /// </summary>
        public void Save<T>(GenericLog<T> log, string Utilizador) where T : IDesc
        {
            // The JSON text is the only stored copy of the model's fields, and the readers rebuild
            // the object from it with FromJson. If a model property is renamed, older rows leave
            // that property at its default when read back.
            string json = log.Model.SerializeToString();
            var addlog = new Faturacao.DBASE.Models.LogFat
            {
                DataMember = json,
                ClassName = log.ClassName,
                IDUtilizador = log.IDUtilizador,
                Data = log.Data,
                ActionDetailsDescription = log.ActionDetailsDescription,
                FromMenu = log.FromMenu
            };
            // A fresh LogDBService is used for each call, and Utilizador is passed to it
            // separately from log.IDUtilizador.
            LogDBService srvice = new LogDBService();
            srvice.Save(addlog,Utilizador);
        }

        /// <summary>
        /// Asks LogDBService for the user IDs found in logs with the given class names between
        /// start and ends. It then resolves those IDs through PermissoesService.GetUtilizadores
        /// against the user database connection string conUsers.
        /// </summary>
        public Dictionary<string, string> GetDicNomeUtilizador(string conUsers,string[] logName, DateTime start, DateTime ends)
        {
            var idsUser = new LogDBService().Users(logName, start, ends);
            return PermissoesService.GetUtilizadores(idsUser, conUsers);
        }

        /// <summary>
        /// Returns both EmissaoFaturaRecibo and EmissaoRecibo rows for one user, each parsed into
        /// the EmissaoFaturaRecibo shape. An EmissaoRecibo row fills the same IDDoc, NumDoc,
        /// TipoDoc and Serie fields, because both writers below set exactly those four.
        /// </summary>
        public IEnumerable<EmissaoFaturaRecibo> GetEmissaoFaturaRecibo(string idUser)
        {
            var list = new List<EmissaoFaturaRecibo>();
            var logss = new LogDBService().ReadAll(new string[] { new EmissaoFaturaRecibo().GetType().Name, new EmissaoRecibo().GetType().Name },idUser).ToList();
            
            foreach (var item in logss)
            {
                // The writers never set IDUser on the model, so it is restored from the row's
                // IDUtilizador column.
                EmissaoFaturaRecibo obj = item.DataMember.FromJson<EmissaoFaturaRecibo>();
                obj.IDUser = item.IDUtilizador;
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// Applies the same pattern to EmissaoPendente rows for one user ID. These are the rows
        /// GravaLogDocumento routes to GravaLogEmissaoDocumentoPend.
        /// </summary>
        public IEnumerable<EmissaoPendente> GetEmissaoPendentes(string idUser)
        {
            var list = new List<EmissaoPendente>();
            var logss = new LogDBService().ReadAll(new string[] { new EmissaoPendente().GetType().Name, new EmissaoPendente().GetType().Name }, idUser).ToList();

            foreach (var item in logss)
            {
                EmissaoPendente obj = item.DataMember.FromJson<EmissaoPendente>();
                obj.IDUser = item.IDUtilizador;
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// Overload with no user filter: it returns every EmissaoPendente row LogDBService gives
        /// back, with each object's IDUser taken from its row.
        /// </summary>
        public IEnumerable<EmissaoPendente> GetEmissaoPendentes()
        {
            var list = new List<EmissaoPendente>();
            var logss = new LogDBService().ReadAll(new string[] { new EmissaoPendente().GetType().Name, new EmissaoPendente().GetType().Name }).ToList();

            foreach (var item in logss)
            {
                EmissaoPendente obj = item.DataMember.FromJson<EmissaoPendente>();
                obj.IDUser = item.IDUtilizador;
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// Returns EmissaoFaturaRecibo and EmissaoRecibo rows with no user filter, both parsed as
        /// EmissaoFaturaRecibo as in GetEmissaoFaturaRecibo.
        /// </summary>
        public IEnumerable<EmissaoFaturaRecibo> ReadAll()
        {
            var list = new List<EmissaoFaturaRecibo>();
            var logss = new LogDBService().ReadAll(new string[] { new EmissaoFaturaRecibo().GetType().Name, new EmissaoRecibo().GetType().Name}).ToList();

            foreach (var item in logss)
            {
                EmissaoFaturaRecibo obj = item.DataMember.FromJson<EmissaoFaturaRecibo>();
                obj.IDUser = item.IDUtilizador;
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// Static cache of parsed e-mail logs, shared by every LogsService instance and kept for
        /// the life of the process. ReadAllEnvioDeEmail fills it and returns it directly.
        /// </summary>
        private static List<EnvioDeEmail> Envios { get; set; }
        /// <summary>
        /// The first call, or any call while the cache is empty, loads all EnvioDeEmail rows. Later
        /// calls pass the largest cached Data to LogDBService.ReadAll, and only the rows it returns
        /// for that cut-off are parsed and appended. Callers receive the cache list itself, so a
        /// list they hold can grow on later calls.
        /// </summary>
        public IEnumerable<EnvioDeEmail> ReadAllEnvioDeEmail()
        {
            var name1 = new EnvioDeEmail().GetType().Name;
            var name2 = new EnvioDeEmail().GetType().Name;
            var names = new String[] {name1, name2 };

            List<LogFat> logs = new List<LogFat>();

            // An empty cache is treated like a missing one, so while there are no e-mail logs
            // every call repeats the full query.
            if (Envios == null || !Envios.Any())
            {
                logs = new LogDBService().ReadAll(names).ToList();
                Envios = new List<EnvioDeEmail>();
            }
            else
            {
                // Because Data is overwritten with CreatedOn below, this is the newest creation
                // time already cached. For example, cached entries at 09:00 and 11:30 on one day
                // give a dataMax of 11:30.
                var dataMax = Envios.Max(o => o.Data);
                logs = new LogDBService().ReadAll(names, dataMax).ToList();
            }

            foreach (var item in logs)
            {
                EnvioDeEmail obj = item.DataMember.FromJson<EnvioDeEmail>();
                // The row's CreatedOn replaces the Data stored in the JSON, so the cut-off above
                // follows the database timestamp rather than the time the model was built.
                obj.Data = item.CreatedOn;
                obj.IDUser = item.IDUtilizador;
                // Null text fields become empty strings and a null document list becomes an empty
                // list. Consumers of the cache can therefore read Erro, Estado and Documentos
                // without null checks.
                if (string.IsNullOrEmpty(obj.Erro))
                    obj.Erro = "";
                if (string.IsNullOrEmpty(obj.Estado))
                    obj.Estado = "";
                if (obj.Documentos == null)
                    obj.Documentos = new List<EnvioDeEmail.DocsEmail>();
                Envios.Add(obj);
            }

            return Envios;
        }

        /// <summary>
        /// Chooses the log kind by comparing DadosDoc.TipoDocumento with the enum descriptions of
        /// TipoDocumento values, using ordinal, case-sensitive string equality. A value equal to
        /// the FaturaRecibo description goes to GravaLogEmissaoFaturaRecibo. Recibo or
        /// RecebimentoClientes2 go to GravaLogEmissaoRecibo, and Fatura or NotaDeCredito go to
        /// GravaLogEmissaoDocumento. Any other text, including null, goes to
        /// GravaLogEmissaoDocumentoPend.
        /// </summary>
        public void GravaLogDocumento(Faturacao.ExternalServices.Domain.Documento DadosDoc, string IDUtilizador, string FromMenu, string Utilizador)
        {
            try
            {
                string descricaoFatura = TipoDocumento.Fatura.GetEnumDescription();
                string descricaoFaturaRecibo = TipoDocumento.FaturaRecibo.GetEnumDescription();
                string descricaoRecibo = TipoDocumento.Recibo.GetEnumDescription();
                string descricaoRecibo2 = TipoDocumento.RecebimentoClientes2.GetEnumDescription();
                string descricaoNotaCredito = TipoDocumento.NotaDeCredito.GetEnumDescription();

                if (DadosDoc.TipoDocumento == descricaoFaturaRecibo)
                {
                    GravaLogEmissaoFaturaRecibo(DadosDoc, IDUtilizador, FromMenu, Utilizador);
                }
                else if (DadosDoc.TipoDocumento == descricaoRecibo || DadosDoc.TipoDocumento == descricaoRecibo2)
                {
                    GravaLogEmissaoRecibo(DadosDoc, IDUtilizador, FromMenu, Utilizador);
                }
                else if (DadosDoc.TipoDocumento == descricaoFatura || DadosDoc.TipoDocumento == descricaoNotaCredito)
                {
                    GravaLogEmissaoDocumento(DadosDoc, IDUtilizador, FromMenu, Utilizador);
                }
                else
                {
                    GravaLogEmissaoDocumentoPend(DadosDoc, IDUtilizador, FromMenu, Utilizador);
                }
            }
            catch (Exception)
            {
            }
            
        }
        
        /// <summary>
        /// Writes an EmissaoFaturaRecibo log for the document. It has no try/catch of its own, so a
        /// save failure propagates to a direct caller, though not to callers going through
        /// GravaLogDocumento.
        /// </summary>
        public void GravaLogEmissaoFaturaRecibo(Faturacao.ExternalServices.Domain.Documento DadosDoc, string IDUtilizador, string FromMenu, string Utilizador)
        {
            var log = new GenericLog<EmissaoFaturaRecibo>();
            {
                // The braces below are a plain statement block, not an object initializer, so the
                // assignments run in order and Model must be created before its fields are set.
                // Data keeps only the date part: an action at 14:35 is stored with midnight of
                // that day.
                log.Data = DateTime.Now.Date;
                log.IDUtilizador = IDUtilizador;
                log.FromMenu = FromMenu;
                log.Model = new EmissaoFaturaRecibo();
                log.Model.IDDoc = DadosDoc.IDdoc;
                log.Model.NumDoc = DadosDoc.Numero.ToString();
                log.Model.TipoDoc = DadosDoc.TipoDocumento;
                log.Model.Serie = DadosDoc.Serie;
            };
            
            this.Save(log,Utilizador);
        }

        /// <summary>
        /// Stores the same four document fields as the fatura-recibo writer but under the
        /// EmissaoRecibo model, which the readers above parse back as EmissaoFaturaRecibo.
        /// </summary>
        public void GravaLogEmissaoRecibo(Faturacao.ExternalServices.Domain.Documento DadosDoc, string IDUtilizador, string FromMenu, string Utilizador)
        {
            var log = new GenericLog<EmissaoRecibo>();
            {
                log.Data = DateTime.Now.Date;
                log.IDUtilizador = IDUtilizador;
                log.FromMenu = FromMenu;
                log.Model = new EmissaoRecibo();
                log.Model.IDDoc = DadosDoc.IDdoc;
                log.Model.NumDoc = DadosDoc.Numero.ToString();
                log.Model.TipoDoc = DadosDoc.TipoDocumento;
                log.Model.Serie = DadosDoc.Serie;
            };

            this.Save(log,Utilizador);
        }

        /// <summary>
        /// Receives the Fatura and NotaDeCredito types from GravaLogDocumento. ReadAll over a date
        /// range parses these rows as EmissaoDocumento.
        /// </summary>
        public void GravaLogEmissaoDocumento(Faturacao.ExternalServices.Domain.Documento DadosDoc, string IDUtilizador, string FromMenu, string Utilizador)
        {
            var log = new GenericLog<EmissaoDocumento>();
            {
                log.Data = DateTime.Now.Date;
                log.IDUtilizador = IDUtilizador;
                log.FromMenu = FromMenu;
                log.Model = new EmissaoDocumento();
                log.Model.IDDoc = DadosDoc.IDdoc;
                log.Model.NumDoc = DadosDoc.Numero.ToString();
                log.Model.TipoDoc = DadosDoc.TipoDocumento;
                log.Model.Serie = DadosDoc.Serie;
            };

            this.Save(log,Utilizador);
        }

        /// <summary>
        /// Fallback target of GravaLogDocumento for any TipoDocumento it does not match.
        /// GetEmissaoPendentes reads these rows back.
        /// </summary>
        public void GravaLogEmissaoDocumentoPend(Faturacao.ExternalServices.Domain.Documento DadosDoc, string IDUtilizador, string FromMenu, string Utilizador)
        {
            var log = new GenericLog<EmissaoPendente>();
            {
                log.Data = DateTime.Now.Date;
                log.IDUtilizador = IDUtilizador;
                log.FromMenu = FromMenu;
                log.Model = new EmissaoPendente();
                log.Model.IDDoc = DadosDoc.IDdoc;
                log.Model.NumDoc = DadosDoc.Numero.ToString();
                log.Model.TipoDoc = DadosDoc.TipoDocumento;
                log.Model.Serie = DadosDoc.Serie;
            };

            this.Save(log,Utilizador);
        }


        /// <summary>
        /// Records a cancellation together with the outcome text ResuldadoOperacao. As in
        /// GravaLogDocumento, any exception is discarded.
        /// </summary>
        public void GravaLogAnularDocumento(Faturacao.ExternalServices.Domain.Documento DadosDoc, string IDUtilizador, string FromMenu, string ResuldadoOperacao, string Utilizador)
        {
            try
            {
                var log = new GenericLog<AnularDocumento>();
                {
                    log.Data = DateTime.Now.Date;
                    log.IDUtilizador = IDUtilizador;
                    log.FromMenu = FromMenu;
                    log.Model = new AnularDocumento();
                    log.Model.IDDoc = DadosDoc.IDdoc;
                    log.Model.NumDoc = DadosDoc.Numero.ToString();
                    log.Model.TipoDoc = DadosDoc.TipoDocumento;
                    log.Model.Serie = DadosDoc.Serie;
                    log.Model.Resultado = ResuldadoOperacao;
                };

                this.Save(log,Utilizador);
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// IdsAlunos is serialized inside Save before this method returns, so later changes to the
        /// list are not reflected in the stored row.
        /// </summary>
        public void GravaLogAplicarPlano(int IdPlano, string IDUtilizador, string FromMenu, List<int> IdsAlunos, string Utilizador)
        {
            try
            {
                var log = new GenericLog<AplicarPlano>();
                {
                    log.Data = DateTime.Now.Date;
                    log.IDUtilizador = IDUtilizador;
                    log.FromMenu = FromMenu;
                    log.Model = new AplicarPlano();
                    log.Model.IDPlano = IdPlano;
                    log.Model.IdsAlunos = IdsAlunos;
                };

                this.Save(log,Utilizador);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Stores the plan ID, the agenda entry ID and the plan name together in the JSON. Any
        /// exception is discarded.
        /// </summary>
        public void GravaLogRetirarPlanoAgenda(int IdPlano, int IdAgenda,string NomePlano, string IDUtilizador, string FromMenu, string Utilizador)
        {
            try
            {
                var log = new GenericLog<PlanoRetiradoAgenda>();
                {
                    log.Data = DateTime.Now.Date;
                    log.IDUtilizador = IDUtilizador;
                    log.FromMenu = FromMenu;
                    log.Model = new PlanoRetiradoAgenda();
                    log.Model.IDPlano = IdPlano;
                    log.Model.IdAgenda = IdAgenda;
                    log.Model.NomePlano = NomePlano;
                };

                this.Save(log, Utilizador);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Combines the four document fields used by the emission logs with the agenda entry ID and
        /// a free-text Mensagem.
        /// </summary>
        public void GravaLogAuxInserirDocumentoAgenda(Faturacao.ExternalServices.Domain.Documento DadosDoc, int IdAgenda,string IDUtilizador, string FromMenu, string Mensagem, string Utilizador)
        {
            try
            {
                var log = new GenericLog<AuxInseriuDocAgenda>();
                {
                    log.Data = DateTime.Now.Date;
                    log.IDUtilizador = IDUtilizador;
                    log.FromMenu = FromMenu;
                    log.Model = new AuxInseriuDocAgenda();
                    log.Model.IDDoc = DadosDoc.IDdoc;
                    log.Model.NumDoc = DadosDoc.Numero.ToString();
                    log.Model.TipoDoc = DadosDoc.TipoDocumento;
                    log.Model.Serie = DadosDoc.Serie;
                    log.Model.IdAgenda = IdAgenda;
                    log.Model.Mensagem = Mensagem;
                };

                this.Save(log,Utilizador);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Unlike the other writers, Data here keeps the full time of day and is copied into
        /// Model.Data, and the built log is returned after saving. There is no try/catch, so a
        /// failed save throws before anything is returned.
        /// </summary>
        public GenericLog<EnvioDeEmail> GravaLogEnvioDocumentoEmail(List<EnvioDeEmail.DocsEmail> Ldocs, string EmailPara,string Estado,string Nif,string NomeCli, string Erro, string IDUtilizador, string FromMenu, string Utilizador)
        {
            var log = new GenericLog<EnvioDeEmail>();
            {
                log.Data = DateTime.Now;
                log.IDUtilizador = IDUtilizador;
                log.FromMenu = FromMenu;
                log.Model = new EnvioDeEmail();
                log.Model.Data = log.Data;
                log.Model.EmailPara = EmailPara;
                log.Model.Estado = Estado;
                log.Model.NIF = Nif;
                log.Model.Erro = Erro;
                log.Model.NomeCliente = NomeCli;
                log.Model.Documentos = Ldocs;
            };

            this.Save(log,Utilizador);
            return log;
        }
        
        /// <summary>
        /// Detalhes is stored as a list of strings in the JSON, and any exception is discarded.
        /// </summary>
        public void GravaLogCriouDocProdutosRepetidos(string IDUtilizador, string FromMenu,List<string> Detalhes, string Utilizador)
        {
            try
            {
                var log = new GenericLog<AfirmouCriarDocProdutosRepetidos>();
                {
                    log.Data = DateTime.Now.Date;
                    log.IDUtilizador = IDUtilizador;
                    log.FromMenu = FromMenu;
                    log.Model = new AfirmouCriarDocProdutosRepetidos();
                    log.Model.Detalhes = Detalhes; 
                };

                this.Save(log,Utilizador);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Stores IdTabela, Tipo and Descricao in the JSON, and any exception is discarded.
        /// </summary>
        public void GravaLogGravarProdutoComDataForaAnoLetivoAgenda(string IDUtilizador, string FromMenu,int IdTabela, string Tipo,string Descricao, string Utilizador)
        {
            try
            {
                var log = new GenericLog<AfirmouGravarProdutoAnoLetivoDiferente>();
                {
                    log.Data = DateTime.Now.Date;
                    log.IDUtilizador = IDUtilizador;
                    log.FromMenu = FromMenu;
                    log.Model = new AfirmouGravarProdutoAnoLetivoDiferente();
                    log.Model.Descricao = Descricao;
                    log.Model.IdTabela = IdTabela;
                    log.Model.Tipo = Tipo;
                };

                this.Save(log,Utilizador);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The Titulo goes to the Generalizado constructor. ReadAll over a date range has no branch
        /// for this class, so it shows the raw JSON as the description.
        /// </summary>
        public void GravaLogGeneralizado(string IDUtilizador, string FromMenu, string Titulo,string Descricao, string Utilizador)
        {
            try
            {
                var log = new GenericLog<Generalizado>();
                {
                    log.Data = DateTime.Now.Date;
                    log.IDUtilizador = IDUtilizador;
                    log.FromMenu = FromMenu;
                    log.Model = new Generalizado(Titulo);
                    log.Model.Descricao = Descricao;
                };
                this.Save(log, Utilizador);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// The Descricao argument is stored in the model's Detalhes field. GetSincRefeicoesSIGE
        /// returns these rows unparsed.
        /// </summary>
        public void GravaLogSincRefeicoesConsumidas(string IDUtilizador, string FromMenu,  string Descricao, string Utilizador)
        {
            try
            {
                var log = new GenericLog<RefeicoesConsumidas>();
                {
                    log.Data = DateTime.Now.Date;
                    log.IDUtilizador = IDUtilizador;
                    log.FromMenu = FromMenu;
                    log.Model = new RefeicoesConsumidas();
                    log.Model.Detalhes = Descricao;
                };

                this.Save(log,Utilizador);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Returns the raw rows without deserializing them.
        /// </summary>
        public IEnumerable<LogFat> GetSincRefeicoesSIGE()
        {
            // Filters by the RefeicoesConsumidas short type name alone, with no user or date
            // limits, so callers must parse DataMember themselves.
            var names = new String[] { new RefeicoesConsumidas().GetType().Name};
            return new LogDBService().ReadAll(names);
        }

        /// <summary>
        /// Stores the agenda line IDs, student ID, process number and name, responsavel, e-mail
        /// address, details and error text of one notice e-mail. Any exception is discarded.
        /// </summary>
        public void GravaLogEmailAvisoFaturacao(string IDUtilizador, string fromMenu, string detalhes, string erro,List<int> idsLinhaAgenda,int idAluno,int processo,string nomeAluno, string responsavel,string email, string utilizador)
        {
            try
            {
                var log = new GenericLog<AvisosFaturacaoEmail>();
                {
                    log.Data = DateTime.Now.Date;
                    log.IDUtilizador = IDUtilizador;
                    log.FromMenu = fromMenu;
                    log.Model = new AvisosFaturacaoEmail();
                    log.Model.Detalhes = detalhes;
                    log.Model.IdsLinhaAg = idsLinhaAgenda;
                    log.Model.NomeAluno = nomeAluno;
                    log.Model.Responsavel = responsavel;
                    log.Model.NumProcesso = processo;
                    log.Model.IdAluno = idAluno;
                    log.Model.Email = email;
                    log.Model.Erro = erro;
                };

                this.Save(log,utilizador);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parses every AvisosFaturacaoEmail row. Unlike the other readers, it also copies the
        /// row's CreatedOn and CreatedBy into CriadoEm and CriadoPor.
        /// </summary>
        public IEnumerable<AvisosFaturacaoEmail> GetLogEmailAvisoFaturacao()
        {
            var list = new List<AvisosFaturacaoEmail>();
            var names = new String[] { new AvisosFaturacaoEmail().GetType().Name };
            var logss = new LogDBService().ReadAll(names);

            foreach (var item in logss)
            {
                AvisosFaturacaoEmail obj = item.DataMember.FromJson<AvisosFaturacaoEmail>();
                obj.IDUser = item.IDUtilizador;
                obj.CriadoEm = item.CreatedOn;
                obj.CriadoPor = item.CreatedBy;
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// Works like the overload above but also passes inicio and fim to LogDBService.ReadAll to
        /// limit the rows by date.
        /// </summary>
        public IEnumerable<AvisosFaturacaoEmail> GetLogEmailAvisoFaturacao(DateTime inicio, DateTime fim)
        {
            var list = new List<AvisosFaturacaoEmail>();
            var names = new String[] { new AvisosFaturacaoEmail().GetType().Name };
            var logss = new LogDBService().ReadAll(names,inicio,fim);

            foreach (var item in logss)
            {
                AvisosFaturacaoEmail obj = item.DataMember.FromJson<AvisosFaturacaoEmail>();
                obj.IDUser = item.IDUtilizador;
                obj.CriadoEm = item.CreatedOn;
                obj.CriadoPor = item.CreatedBy;
                list.Add(obj);
            }
            return list;
        }


        /// <summary>
        /// Builds one list across all log kinds between DataInicio and DataFim. It fills missing
        /// FromMenu and CreatedBy, parses each row by ClassName, and pairs the model's
        /// GetDescricaoParaLog text with the row in a LogGeral. For example, an EmissaoRecibo row
        /// matches names and is parsed as EmissaoFaturaRecibo, while a Generalizado or
        /// RefeicoesConsumidas row matches no branch and keeps its raw JSON as the description.
        /// </summary>
        public List<LogGeral> ReadAll(DateTime DataInicio, DateTime DataFim, string CnnUtilizadores)
        {
            var list = new List<LogGeral>();
            var nomeFaturaRecibo = new EmissaoFaturaRecibo().GetType().Name;
            var nomeRecibo = new EmissaoRecibo().GetType().Name;
            var names = new String[] { nomeFaturaRecibo, nomeRecibo};
            // This query filters by date only, so names is used below for matching rows rather
            // than for filtering the query.
            var logss = new LogDBService().ReadAll(DataInicio,DataFim);

            // The unqualified Documento resolves through this file's usings, not to the
            // ExternalServices.Domain.Documento the writers take. No writer in this class stores
            // rows under this name.
            string DocumentoLog = new Documento().GetType().Name;
            string EmissaoDocLog = new EmissaoDocumento().GetType().Name;
            string EmissaoPendenteLog = new EmissaoPendente().GetType().Name;
            string EnvioEmailLog = new EnvioDeEmail().GetType().Name;
            string AnularDoc = new AnularDocumento().GetType().Name;
            string AplicarPlanoLog = new AplicarPlano().GetType().Name;
            string AfirmouCriarDocProdutosRepetidosLog = new AfirmouCriarDocProdutosRepetidos().GetType().Name;
            string AuxInseriuDocAgendaLog = new AuxInseriuDocAgenda().GetType().Name;
            string AfirmouGravarProdutoAnoLetivoDiferenteLog = new AfirmouGravarProdutoAnoLetivoDiferente().GetType().Name;
            string RetirarPlanoAgendaLog = new PlanoRetiradoAgenda().GetType().Name;
            string EmailAvisoFaturacaoClasse = new AvisosFaturacaoEmail().GetType().Name;

            #region Logins dos utilizadores que deram entrada pelas logs
            // Logins are resolved in one call for the distinct user IDs in the range rather than
            // once per row, and usersLog maps a user ID to its login.
            var idsUtilizadores = logss.Select(x => x.IDUtilizador).Distinct().ToList();
            var usersLog = PermissoesService.GetLogin(idsUtilizadores, CnnUtilizadores);
            #endregion

            foreach (var item in logss)
            {
                // These assignments change the LogFat objects returned by LogDBService in place,
                // before each one is wrapped in a LogGeral.
                if(string.IsNullOrEmpty(item.FromMenu))
                    item.FromMenu = "";
          
                // A stored CreatedBy is kept. Only an empty one is replaced by the resolved login,
                // and it stays an empty string when the user ID has no entry in usersLog.
                if (string.IsNullOrEmpty(item.CreatedBy))
                {
                    item.CreatedBy = "";
                    if (usersLog.ContainsKey(item.IDUtilizador))
                        item.CreatedBy = usersLog[item.IDUtilizador];
                }

                // Both the fatura-recibo and recibo class names are parsed as EmissaoFaturaRecibo,
                // matching the readers above.
                if (names.Contains(item.ClassName))
                {
                    EmissaoFaturaRecibo obj = item.DataMember.FromJson<EmissaoFaturaRecibo>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == DocumentoLog)
                {
                    Documento obj = item.DataMember.FromJson<Documento>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog())); 
                }
                else if (item.ClassName == EmissaoDocLog)
                {
                    EmissaoDocumento obj = item.DataMember.FromJson<EmissaoDocumento>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == EmissaoPendenteLog)
                {
                    EmissaoPendente obj = item.DataMember.FromJson<EmissaoPendente>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == EnvioEmailLog)
                {
                    EnvioDeEmail obj = item.DataMember.FromJson<EnvioDeEmail>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == AnularDoc)
                {
                    AnularDocumento obj = item.DataMember.FromJson<AnularDocumento>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == AplicarPlanoLog)
                {
                    AplicarPlano obj = item.DataMember.FromJson<AplicarPlano>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == AfirmouCriarDocProdutosRepetidosLog)
                {
                    AfirmouCriarDocProdutosRepetidos obj = item.DataMember.FromJson<AfirmouCriarDocProdutosRepetidos>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == AuxInseriuDocAgendaLog)
                {
                    AuxInseriuDocAgenda obj = item.DataMember.FromJson<AuxInseriuDocAgenda>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == AfirmouGravarProdutoAnoLetivoDiferenteLog)
                {
                    AfirmouGravarProdutoAnoLetivoDiferente obj = item.DataMember.FromJson<AfirmouGravarProdutoAnoLetivoDiferente>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == RetirarPlanoAgendaLog)
                {
                    PlanoRetiradoAgenda obj = item.DataMember.FromJson<PlanoRetiradoAgenda>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else if (item.ClassName == EmailAvisoFaturacaoClasse)
                {
                    AvisosFaturacaoEmail obj = item.DataMember.FromJson<AvisosFaturacaoEmail>();
                    obj.IDUser = item.IDUtilizador;
                    list.Add(new LogGeral(item, obj.GetDescricaoParaLog()));
                }
                else
                {
                    // When the class name matches no branch, the stored JSON text itself becomes
                    // the description.
                    list.Add(new LogGeral(item, item.DataMember));
                }
            }
            return list;
        }
    }

}
