/*
 * Log entry whose default constructor stamps Data with local time, DateTime.Now, and starts Id and
 * FKUtilizador at 0.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class FacLog
    {
        public int Id { get; set; }
        public string log { get; set; }
        public DateTime Data { get; set; }
        public int FKUtilizador { get; set; }

        public FacLog()
        {
            Id = 0;
            log = "";
            Data = DateTime.Now;
            FKUtilizador = 0;
        }
    }
}
