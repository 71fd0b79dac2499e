using System;

namespace Faturacao
{
    public class FicheiroSEPA
    {
        public int Id { get; set; }
        public string NomeFicheiro{ get; set; }
        //data em que efetuou a criação do ficheiro
        public DateTime DataCriacao { get; set; }
        //identificador do documento tem de ter no mínimo 1 caracter e no máximo 35
        //é o campo que usa na ident do grupo de pagamento todo
        public string MsgId { get; set; }
        public string PathFile { get; set; }

        /// <summary>
        /// The 1900-01-01 date and Id 0 give a MsgId of "19000101000000-0" until SetMsgId is called
        /// again.
        /// </summary>
        public FicheiroSEPA()
        {
            this.NomeFicheiro = "";
            this.DataCriacao = new DateTime(1900, 1, 1);
            this.MsgId = "";
            this.PathFile = "";
            this.Id = 0;
            SetMsgId();
        }

        public FicheiroSEPA(int Id, string NomeFicheiro, DateTime DataCriacao, string PathFile)
        {
            this.Id = Id;
            this.NomeFicheiro = NomeFicheiro;
            this.DataCriacao = DataCriacao;
            this.PathFile = PathFile;
            SetMsgId();
        }

        /// <summary>
        /// Example: 2023-05-04 13:07:09 with Id 42 gives "20230504130709-42". Length is 15 plus the
        /// digits of Id, which stays within 35.
        /// </summary>
        public void SetMsgId()
        {
            MsgId = DataCriacao.ToString("yyyyMMddHHmmss") + "-" + Id;
        }
    }
}
