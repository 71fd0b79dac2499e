using Faturacao.DBASE.Models;

namespace Faturacao.Logs.Models
{
    public class LogGeral
    {
        public LogFat Log { get; set; }
        public string DetalhesLog { get; set; }//Campo que se utiliza quando na alteração onde muda o valor anterior para o novo
        /// <summary>
        /// Stores both values as given; DetalhesLog may hold the old and new value of a change.
        /// </summary>
        public LogGeral(LogFat Log, string DetalhesLog)
        {
            this.Log = Log;
            this.DetalhesLog = DetalhesLog;
        }

    }
}
