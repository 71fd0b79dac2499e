namespace Faturacao.ExternalServices.Primavera.Requests
{
    /// <summary>
    /// Body of a report download: the report's name and its parameters.
    /// </summary>
    public class DescarregarRelatorio<TNome, TParametros>
    {
        public TNome NomeRelatorio { get; set; }
        public TParametros Parametros { get; set; }

        public DescarregarRelatorio(TNome nomeRelatorio, TParametros parametros)
        {
            NomeRelatorio = nomeRelatorio;
            Parametros = parametros;
        }
    }
}
