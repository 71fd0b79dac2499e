using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using Faturacao.DAL;
using Faturacao.API.V2;
using SisoDb;
using System.Collections.Generic;

namespace Faturacao.API.V2
{
    public class MandatosCliente : API
    {
        string CnnStr;

        public MandatosCliente(string identCnn): base(identCnn)
        {
            CnnStr = identCnn;
        }

        //Mandatos
        public Mandatos Get(int id)
        {
            using (var dbSession = DB.GetSession())
                return dbSession.GetById<Mandatos>(id);
        }

        /// <summary>
        /// Obtem toda a informacao dos Mandatos existentes
        /// </summary>
        /// <returns></returns>
        public List<Mandatos> Get()
        {
            using (var dbSession = DB.GetSession())
                return dbSession.Query<Mandatos>().ToList();
        }

        /// <summary>
        /// Retorna um Dictionary Id_Mandato, Mandato
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, Mandatos> GetDcIdMandato()
        {
            Dictionary<int, Mandatos> dcMandatos = new Dictionary<int, Mandatos>();

            var listaMandatos = Get();

            foreach (var mand in listaMandatos)
            {
                if (! dcMandatos.ContainsKey(mand.Id))
                {
                    dcMandatos.Add(mand.Id, mand);
                }
            }

            return dcMandatos;
        }

        /// <summary>
        /// Retorna um Dictionary MandatoStr, Mandato
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Mandatos> GetDcIdStrMandato()
        {
            Dictionary<string, Mandatos> dcMandatos = new Dictionary<string, Mandatos>();

            var listaMandatos = Get();
            string mandStr;
            foreach (var mand in listaMandatos)
            {
                mandStr = mand.GetMandatoStr();
                // Mandates that produce the same string keep only the first one read.
                if (!dcMandatos.ContainsKey(mandStr))
                {
                    dcMandatos.Add(mandStr, mand);
                }
            }

            return dcMandatos;
        }

        /// <summary>
        /// Get Nifs Mandatos Ativos
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Mandatos> GetDcNifsAtivos()
        {
            Dictionary<string, Mandatos> dcMandatos = new Dictionary<string, Mandatos>();

            var listaMandatos = GetAtivos();
            foreach (var mand in listaMandatos)
            {
                // If a NIF has more than one active mandate, only the first one read is kept.
                if (!dcMandatos.ContainsKey(mand.NIF))
                {
                    dcMandatos.Add(mand.NIF, mand);
                }
            }

            return dcMandatos;
        }

        /// <summary>
        /// Obtem toda a informacao dos Mandatos do NIF
        /// </summary>
        /// <returns></returns>
        public List<Mandatos> GetNIF(String NIF)
        {
            using (var dbSession = DB.GetSession())
                return dbSession.Query<Mandatos>().Where(x => x.NIF == NIF).ToList();
        }

        /// <summary>
        /// Obtem toda a informacao dos Mandatos activos
        /// </summary>
        /// <returns></returns>
        public List<Mandatos> GetAtivos()
        {
            using (var dbSession = DB.GetSession())
                return dbSession.Query<Mandatos>().Where(x => x.AutorizacaoAtiva == true).ToList();
        }

        /// <summary>
        /// Obtem toda a informacao dos Mandatos activos com pedido de cobrança não efectuado
        /// </summary>
        /// <returns></returns>
        public List<Mandatos> GetAtivosPrimeiraCobranca()
        {
            using (var dbSession = DB.GetSession())
                return dbSession.Query<Mandatos>().Where(x => x.AutorizacaoAtiva == true 
                                                                     && (x.EstadoEnvio == "" || x.EstadoEnvio == "FRST")).ToList();
        }

        /// <summary>
        /// Get Mandato Ativo
        /// </summary>
        /// <param name="NIF"></param>
        /// <returns></returns>
        public Mandatos GetNIFAtivo(String NIF)
        {
            using (var dbSession = DB.GetSession())
                return dbSession.Query<Mandatos>().Where(x => x.NIF == NIF && x.AutorizacaoAtiva == true).FirstOrDefault();
        }

        public void Delete(int Id)
        {
            using (var dbSession = DB.GetSession())
                dbSession.DeleteById<Mandatos>(Id);
        }

        /// <summary>
        /// Todos os mandatos do mesmo NIF como inativos e este fica ativo
        /// Se o Mandato for alterado para inativo, os mandatos anteriores do nif não ficam ativos
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public Mandatos SetAtivo(int Id)
        {
            // Get may yield no mandate for this Id, in which case reading its NIF below fails
            // before anything is changed.
            Mandatos mandato = Get(Id);

            //Desactiva todos os mandatos do NIF
            var listaMand = GetNIF(mandato.NIF);
            // The list includes the mandate being activated, so every mandate of the NIF is
            // deactivated first and this one is switched on afterwards; reversing the order would
            // leave the NIF with no active mandate. Each Save opens its own session, so a failure
            // part way leaves earlier saves in place.
            foreach (var mand in listaMand)
            {
                mand.EstadoEnvio = "FRST";
                mand.AutorizacaoAtiva = false;
                Save(mand);
            }

            //Ativa o Mandato
            mandato.EstadoEnvio = "FRST";
            mandato.AutorizacaoAtiva = true;
            Save(mandato);            

            return mandato;
        }

        /// <summary>
        /// Mudar estado de mandatos que são Ativos e Pendentes de 1ª Cobrança para o tipo de Cobrança
        /// </summary>
        /// <param name="ListaIdsMand"></param>
        public void MudaEstadoTipoCobranca(List<int> ListaIdsMand)
        {
            // An empty list returns at once, without querying the database.
            if (ListaIdsMand.Count == 0) return;

            var listaMand = GetAtivosPrimeiraCobranca();
            // Ids that are inactive or already past their first collection are dropped here and
            // left unchanged.
            listaMand = listaMand.FindAll(x => ListaIdsMand.Contains(x.Id));
            
            foreach (var mand in listaMand)
            {
                mand.EstadoEnvio = mand.TipoCobranca;
                Save(mand);
            }
        }

        public Mandatos Save(Mandatos Dados)
        {
            using (var dbSession = DB.GetSession())
            {
                // An Id already stored is updated, any other Id is inserted; the same object is
                // returned either way.
                if (dbSession.Exists<Mandatos>(Dados.Id))
                    dbSession.Update<Mandatos>(Dados);
                else
                    dbSession.Insert<Mandatos>(Dados);
                return Dados;
            }
        }
    }
}
