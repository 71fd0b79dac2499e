/*
 * Hands out service implementations by interface type, choosing one of two implementation sets
 * from the NIF in the access data. GetService takes the lock, rebuilds the shared dictionary for
 * the given access data and reads the entry for the requested interface before releasing the lock,
 * so another caller's rebuild cannot replace that entry in between.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using Faturacao.ExternalServices.WebServiceFaturacao.SIGE;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
public class WsGerais : GeraisBase
{
    private AcessoServico DadosAcesso;
    /// <summary>
    /// Static and shared by all callers: every lookup rebuilds all entries for the latest access
    /// data, under _servicesLock, so concurrent calls for different clients wait for each other.
    /// </summary>
    private static Dictionary<object, object> _services;
    private static readonly object _servicesLock = new object();

    public WsGerais()
    {
    }

    public WsGerais(AcessoServico DadosAcesso) : base(DadosAcesso)
    {
        this.DadosAcesso = DadosAcesso;
    }

    /// <summary>
    /// Creates new instances of all seven services on every call and overwrites the existing keys
    /// instead of adding new ones. It is only called under _servicesLock, which also guards the
    /// lazy creation below.
    /// </summary>
    static Dictionary<object, object> GetTiposServicos(AcessoServico acesso)
    {
        if (_services == null)
        {
            _services = new Dictionary<object, object>();
        }

        // A NIF equal to this FaturacaoService constant selects the SIGE classes; every other NIF,
        // including null, gets the second set.
        if (acesso.Nif == Services.FaturacaoService.NIFDorbezo)
        {
            _services[typeof(Familias.IFamilias)] = new SIGE.FamiliasService(acesso);
            _services[typeof(Produtos.IProdutos)] = new SIGE.ProdutosService(acesso);
            _services[typeof(Clientes.IClientes)] = new SIGE.ClientesService(acesso);
            _services[typeof(Mapas.IMapas)] = new SIGE.MapasService(acesso);
            _services[typeof(Documentos.IDocumentosV2)] = new SIGE.DocumentosServiceV2(acesso);
            _services[typeof(Documentos.IDocumentosV3)] = new SIGE.DocumentosServiceV3(acesso);
            _services[typeof(IGerais)] = new SIGE.GeraisService(acesso);

            return _services;
        }
        _services[typeof(Familias.IFamilias)] = new Primavera.FamiliasService(acesso);
        _services[typeof(Produtos.IProdutos)] = new Primavera.ProdutosService(acesso);
        _services[typeof(Clientes.IClientes)] = new Primavera.ClienteService(acesso);
        _services[typeof(Mapas.IMapas)] = new Primavera.MapasService(acesso);
        _services[typeof(Documentos.IDocumentosV2)] = new Primavera.DocumentosServiceV2(acesso);
        _services[typeof(Documentos.IDocumentosV3)] = new Primavera.DocumentosServiceV3(acesso);
        _services[typeof(IGerais)] = new Primavera.GeraisService(acesso);
        return _services;

    }

    public static T GetService<T>(AcessoServico acesso)
    {
        lock (_servicesLock)
        try
        {
            var tiposServicos = GetTiposServicos(acesso);
            // Requesting any type other than the seven interfaces registered above fails the
            // lookup, and the failure is reported as an ApplicationException.
            return (T) tiposServicos[typeof(T)];
        }
        catch (KeyNotFoundException)
        {
            throw new ApplicationException("O serviço solicitado não esta registado.");
        }
    }
}
}
