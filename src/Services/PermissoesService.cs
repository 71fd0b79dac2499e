/*
 * Builds the feature-permission configuration for staff members. Employees are read from the users
 * database (CnnUtilizadores), and saved permissions are read and written through APIPermissoes on
 * the CnnIdent connection. For each employee, PermissoesFuncionario merges the saved rows into a
 * complete list with exactly one entry per TipoFuncionalidade value. A feature with no saved row
 * appears with Permite false. Static helpers separately map user ids to display names or logins,
 * after removing ids that are not integers.
 */
using Faturacao.API.V1;
using Faturacao.API.V2;
using Faturacao.Helpers;
using Faturacao.ExternalServices.Domain;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Faturacao.Services
{
    public class PermissoesService
    {
        /// <summary>
        /// Both API objects are built once in the constructor on the CnnIdent connection and reused
        /// by every call.
        /// </summary>
        private APIPermissoes APIPermissoes;
        private AcessoAoServico ApiAcesso;

        private AcessoServico DadosAcesso;
        private string CnnUtilizadores;
        private string CnnIdent;


        /// <summary>
        /// Also loads access record 1. When it is missing, an empty record with id 0 and false
        /// flags is used instead, and a null WsUrl is replaced by "", so later reads of DadosAcesso
        /// never meet null there.
        /// </summary>
        public PermissoesService(string cnnIdent, string cnnUtilizadores)
        {
            CnnUtilizadores = cnnUtilizadores;
            CnnIdent = cnnIdent;

            APIPermissoes = new APIPermissoes(CnnIdent);
            ApiAcesso = new AcessoAoServico(CnnIdent);
            DadosAcesso = ApiAcesso.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            if (DadosAcesso.WsUrl == null)
            {
                DadosAcesso.WsUrl = "";
            }
        }

        /// <summary>
        /// Saved permissions are fetched once for everyone and then filtered in memory per
        /// employee, which avoids one query per employee. The result is sorted by name. If the
        /// users connection is blank, GetFuncionarios returns nothing and so does this method.
        /// </summary>
        public List<FuncionarioPermissoes> GetAllPessoalConfiguracoes()
        {
            var permissoes = APIPermissoes.Get();
            var funcionarios = GetFuncionarios();
            var result = new List<FuncionarioPermissoes>();
            foreach (var funcionario in funcionarios)
            {
                FuncionarioPermissoes PermissoesLista = new FuncionarioPermissoes
                {
                    FK_Funcionario = funcionario.PK_Funcionario,
                    Nome = funcionario.Nome
                };
                var lista = permissoes.FindAll(x => x.FK_Func == funcionario.PK_Funcionario).ToList();

                PermissoesLista.Permissoes = PermissoesFuncionario(funcionario, lista);
                result.Add(PermissoesLista);
            }
            return result.OrderBy(x => x.Nome).ToList();
        }

        /// <summary>
        /// When the user is not found, GetFuncionario returns an empty Funcionario. Its key, not
        /// fkFuncionario, is then used for matching and for FK_Func, so the saved rows do not match
        /// and every feature comes back as not allowed.
        /// </summary>
        public FuncionarioPermissoes GetFuncionarioConfiguracoes(int fkFuncionario)
        {
            var permissoes = APIPermissoes.Get(fkFuncionario);
            var funcionario = GetFuncionario(fkFuncionario);


            FuncionarioPermissoes config = new FuncionarioPermissoes
            {
                Nome = funcionario.Nome,
                FK_Funcionario = funcionario.PK_Funcionario
            };
            config.Permissoes = PermissoesFuncionario(funcionario, permissoes);
            return config;
        }

        /// <summary>
        /// Each employee's Permissoes is replaced in place with what SaveAll returns. The same list
        /// object that was passed in is returned.
        /// </summary>
        public List<FuncionarioPermissoes> SetFuncionariosConfiguracoes(List<FuncionarioPermissoes> conf)
        {
            foreach (var func in conf)
            {
                func.Permissoes = APIPermissoes.SaveAll(func.Permissoes);
            }
            return conf;
        }

        public void DeleteAll()
        {
            APIPermissoes.DeleteAll();
        }

        /// <summary>
        /// Walks Enum.GetValues, so the list follows the enum's value order and has one entry per
        /// feature. A saved row is reused only when both the employee key and the feature match. If
        /// several saved rows match, Find takes the first. Saved rows for features that are not
        /// enum values are left out.
        /// </summary>
        private List<PermissaoFuncionario> PermissoesFuncionario(Funcionario funcionario, List<PermissaoFuncionario> permissoesGuardadas)
        {
            var listasTotais = new List<PermissaoFuncionario>();

            foreach (var tipo in Enum.GetValues(typeof(TipoFuncionalidade)))
            {
                PermissaoFuncionario p;
                // A null list means nothing is saved, so every feature defaults to Permite =
                // false.
                if (permissoesGuardadas == null)
                {
                    p = new PermissaoFuncionario
                    {
                        FK_Func = funcionario.PK_Funcionario,
                        Funcionalidade = (TipoFuncionalidade)tipo,
                        Permite = false
                    };
                }
                else
                {
                    p = permissoesGuardadas
                        .Find(x => x.FK_Func == funcionario.PK_Funcionario && x.Funcionalidade == (TipoFuncionalidade)tipo);

                    if (p == null)
                    {
                        p = new PermissaoFuncionario
                        {
                            FK_Func = funcionario.PK_Funcionario,
                            Funcionalidade = (TipoFuncionalidade)tipo,
                            Permite = false
                        };
                    }
                }
                listasTotais.Add(p);
            }
            return listasTotais;
        }

        /// <summary>
        /// Keeps only ids that int.TryParse accepts, so only integer text reaches the SQL IN list.
        /// For example, {"12", "abc", "3.5"} becomes {"12"}. A null input is passed back as null.
        /// ToList runs the filter once, right here.
        /// </summary>
        private static IEnumerable<string> FiltrarIdsNumericos(IEnumerable<string> ids)
        {
            if (ids == null)
            {
                return ids;
            }

            return ids.Where(id =>
            {
                int n;
                return int.TryParse(id, out n);
            }).ToList();
        }

        /// <summary>
        /// Maps user id to display name for the given ids, limited to users who hold a profile in
        /// some application. A blank connection string returns an empty map without running a
        /// query.
        /// </summary>
        public static Dictionary<string, string> GetUtilizadores(IEnumerable<string> idsUtilizadores, String conUsers)
        {
            var result = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(conUsers))
            {
                return result;
            }

            var query = string.Format(@"select distinct u.PK_Utilizador , nu.Nome
                         from utilizador u 
	                        inner join NomesUtilizadores nu on nu.FK_Utilizador = u.PK_Utilizador
	                        inner join UtilizadorNoPerfil unp on unp.FK_Utilizador = u.PK_Utilizador
	                        inner join PerfilDaAplicacao pda on pda.PK_PerfilDaAplicacao = unp.FK_PerfilDaAplicacao
	                        inner join Aplicacao app on app.PK_Aplicacao = pda.FK_Aplicacao
                        where PK_Utilizador  in {0}
                        order by nu.Nome", Utils.BuildIn(FiltrarIdsNumericos(idsUtilizadores)));


            var utilizadoresDT = SQL.Q(conUsers, query);

            foreach (DataRow r in utilizadoresDT.Rows)
            {
                // The indexer overwrites, so if one id comes back with two names, the row read
                // last wins.
                result[r.Try("PK_Utilizador")] = r.Try("Nome");
            }

            return result;
        }

        /// <summary>
        /// Same approach as GetUtilizadores, but maps id to Login and reads only the utilizador
        /// table, with no profile join.
        /// </summary>
        public static Dictionary<string, string> GetLogin(IEnumerable<string> idsUtilizadores, String conUsers)
        {
            var result = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(conUsers))
            {
                return result;
            }

            var query = string.Format(@"select distinct u.PK_Utilizador , Login
                         from utilizador u 
	                         where PK_Utilizador  in {0}", Utils.BuildIn(FiltrarIdsNumericos(idsUtilizadores)));


            var utilizadoresDT = SQL.Q(conUsers, query);

            foreach (DataRow r in utilizadoresDT.Rows)
            {
                result[r.Try("PK_Utilizador")] = r.Try("Login");
            }

            return result;
        }

        /// <summary>
        /// Ids of users in the profile named 'Pessoal Administrativo' of application 3.
        /// GetFuncionarios uses these to include a user even when they are a teacher.
        /// </summary>
        private HashSet<int> GetIdsUtilzPerfilPessoalAdministrativo()
        {
            var q = @" select FK_Utilizador from UtilizadorNoPerfil
                inner join PerfilDaAplicacao on FK_PerfilDaAplicacao=PK_PerfilDaAplicacao
                where FK_Aplicacao=3 and nome='Pessoal Administrativo'";

            var dtIdsUtilze = SQL.Q(CnnUtilizadores, q);
            return new HashSet<int>(dtIdsUtilze.ColumnAsList<int>("FK_Utilizador"));
        }

        private List<Funcionario> GetFuncionarios()
        {
            // This check runs before both helper queries use the connections.
            if (string.IsNullOrWhiteSpace(CnnUtilizadores))
            {
                return new List<Funcionario>();
            }

            // Teacher ids come from the CnnIdent database, while the employee query runs on
            // CnnUtilizadores.
            var idsDocentes = new HashSet<int>(GetDocentes());
            var pessoalAdm = GetIdsUtilzPerfilPessoalAdministrativo();

            // Returns one row per user, name and profile in application 3, so one person can
            // appear several times with different NomePerfil values. User 5 is excluded.
            var query = @"select distinct u.PK_Utilizador AS 'PK_Funcionario', nu.Nome,pda.Nome AS NomePerfil
                         from utilizador u 
	                        inner join NomesUtilizadores nu on nu.FK_Utilizador = u.PK_Utilizador
	                        inner join UtilizadorNoPerfil unp on unp.FK_Utilizador = u.PK_Utilizador
	                        inner join PerfilDaAplicacao pda on pda.PK_PerfilDaAplicacao = unp.FK_PerfilDaAplicacao
	                        inner join Aplicacao app on app.PK_Aplicacao = pda.FK_Aplicacao
                            where app.PK_Aplicacao = 3 and PK_Utilizador <> 5
                         order by nu.Nome";

            var funcionariosDT = SQL.Q(CnnUtilizadores, query);


            var result = new List<Funcionario>();

            var filtroRep = new HashSet<string>();

            foreach (DataRow r in funcionariosDT.Rows)
            {
                var pk_func = r.Try("PK_Funcionario", 0);
                var nome = r.Try("Nome");
                var nomePerfil = r.Try<string>("NomePerfil", "");
                // The deduplication key combines id and name, for example "42#Ana". It is recorded
                // only when a row is accepted, so a row rejected for a 'Docente' profile does not
                // block a later row for the same user.
                var key = pk_func + "#" + nome;
                if (filtroRep.Contains(key))
                {
                    continue;
                }

                // && binds tighter than ||, so the test reads: (profile name lacks "Docente" and
                // the user is not a teacher) or the user is administrative staff. For example, a
                // teacher who is also in 'Pessoal Administrativo' is kept. Contains is
                // case-sensitive.
                if (nomePerfil.Contains("Docente") == false && !idsDocentes.Contains(pk_func) || pessoalAdm.Contains(pk_func))
                {
                    var f = new Funcionario();
                    f.PK_Funcionario = pk_func;
                    f.Nome = nome;
                    result.Add(f);
                    filtroRep.Add(key);
                }
            }

            return result;
            
        }

        /// <summary>
        /// FK_Funcionario is an int, so only a number is formatted into the query. This uses the
        /// same application 3 filter and user 5 exclusion as GetFuncionarios, but without the
        /// teacher filtering.
        /// </summary>
        private Funcionario GetFuncionario(int FK_Funcionario)
        {
            var query = string.Format(@"select distinct u.PK_Utilizador, nu.Nome
                    from utilizador u 
	                inner join NomesUtilizadores nu on nu.FK_Utilizador = u.PK_Utilizador
	                inner join UtilizadorNoPerfil unp on unp.FK_Utilizador = u.PK_Utilizador
	                inner join PerfilDaAplicacao pda on pda.PK_PerfilDaAplicacao = unp.FK_PerfilDaAplicacao
	                inner join Aplicacao app on app.PK_Aplicacao = pda.FK_Aplicacao
                    where app.PK_Aplicacao = 3 and PK_Utilizador <> 5
                        AND u.PK_Utilizador = {0}
                order by nu.Nome", FK_Funcionario);

            var funcionarioDt = SQL.Q(CnnUtilizadores, query);

            // A user who is not found gives a default Funcionario instead of null, so callers can
            // read Nome without a null check.
            if (funcionarioDt.Rows.Count == 0)
            {
                return new Funcionario();
            }

            var r = funcionarioDt.Rows[0];
            return new Funcionario
            {
                PK_Funcionario = r.Try("PK_Utilizador", 0),
                Nome = r.Try("Nome", "")
            };
        }

        /// <summary>
        /// Every user linked to a teacher record, read from the CnnIdent database. The distinct
        /// values are taken from the FK_Utilizador column.
        /// </summary>
        private List<int> GetDocentes()
        {
           var queryDoc = @" select distinct FK_Utilizador
	                      from D_LigacaoUtilizadorProfessor up 
		                    inner join D_Professor p on p.PK_Professor = up.FK_Professor";

            var docenteDt = SQL.Q(CnnIdent, queryDoc);

            return docenteDt.Distinct("FK_Utilizador").ToList();
        }

        /// <summary>
        /// Passes straight through to APIPermissoes, which reports whether any permission
        /// configuration has been saved.
        /// </summary>
        public bool TemPermisssoesConfiguradas()
        {
            return APIPermissoes.HaConfiguracoesGuardadas();
        }


    }
}
