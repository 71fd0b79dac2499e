using Faturacao.API.V1;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using InovarMais.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.Services
{
    public class DocumentosPendentesParaMultaService
    {
        string CnnIdent;
        AcessoServico DadosAcesso;
        API.V1.AcessoAoServico ApiAcesso;
        int AnoLetivo;

        public DocumentosPendentesParaMultaService(string cnnIdent, int anoLetivo)
        {
            this.CnnIdent = cnnIdent;
            this.AnoLetivo = anoLetivo;
            ApiAcesso = new API.V1.AcessoAoServico(this.CnnIdent);
            // The service access data is loaded once, here, and reused for every billing call this
            // instance makes.
            this.DadosAcesso = ApiAcesso.Get(1);
        }
        /// <summary>
        /// Multa is a fraction when ByMontante is false, and a fixed amount in euros when it is
        /// true.
        /// </summary>
        class MultaCobrar
        {
            public decimal Multa { get; set; }
            public Boolean ByMontante { get; set; }


        }
        /// <summary>
        /// Only documents with a positive fine are returned. Credit notes ("NCR") are never fined.
        /// </summary>
        public List<DocumentoComMulta> GetDocumentosPendentesComMulta()
        {
            MultasServices multasSrv = new MultasServices(CnnIdent);
            List<Multa> confMultas = multasSrv.GetMultas();

            //calcular os artigos validos (com dim válida)
            ArtigosServicos srcArt = new ArtigosServicos(CnnIdent);
            Dictionary<string, Artigos> dcArt = new Dictionary<string, Artigos>();
            //nota: aqui vamos buscar os artigos inclusivo os inactivos ... pq? pq os documentos problema - são documentos passados que podem utilizar 
            //artigos inactivos e a grande maioria é referência da inscrição.
            var dcArtServ = srcArt.GetDcArtigosReferencia(false);
            //vou transferir todas as referências para upper de forma as comparações efectuar-se correctamente.
            foreach (var k in dcArtServ.Keys)
                dcArt[k.ToUpper()] = dcArtServ[k];

            WsFaturacaoDocumentosV2 srvFatDoc = new WsFaturacaoDocumentosV2(DadosAcesso);

            var result = srvFatDoc.GetDocumentosPendentesParaMultas();
            List<DocumentoComMulta> documentos = new List<DocumentoComMulta>();

            foreach (var doc in result)
            {
                if (doc.TipoDoc == "NCR")
                    continue;
                //remover linhas com descrição e/ou artigos invalidas.
                doc.LinhasPendentes.RemoveAll(x => !dcArt.ContainsKey(x.Referencia.Trim().ToUpper()));
                // A document left with no lines is skipped. If none of its lines has an active
                // credit note, the base is only the pending amount.
                if (doc.LinhasPendentes.Count == 0)
                    //documento sem linhas válidas -> bye
                    continue;

                //vamos buscar o total das notas de crédito ativas
                var lstLinhasNcr = doc.LinhasPendentes.Where(x => x.TemNotaDeCreditoAssociada && x.CabecalhoNotaDeCreditoAtiva);
                Double totalNotasCreditoAtivas = 0;
                if (lstLinhasNcr.Any())
                {
                    totalNotasCreditoAtivas = lstLinhasNcr.Select(x => x.TotalLinhaNotaDeCredito).Sum();
                }
                Double valoPendente = doc.Pendente;//inclui as nc e recibos
                // Adding back the active credit note lines gives the amount the fine is based on.
                // For example, 100 pending plus 20 in active credit notes gives a base of 120, and
                // a 0.02 rate gives a fine of 2.40.
                Double valorBaseParaMulta = valoPendente + totalNotasCreditoAtivas;

                // The due date is expected as day-month-year separated by '-'. Any other shape
                // skips the document silently. Parts that fail to parse become 0, and then the
                // DateTime constructor throws.
                string[] datestr = doc.DataVencStr.Split('-');
                if (datestr.Length == 3)
                {
                    //o utimo caracter é o ano
                    int dia = 0, mes = 0, ano = 0;
                    int.TryParse(datestr[0], out dia);
                    int.TryParse(datestr[1], out mes);
                    int.TryParse(datestr[2], out ano);
                    DateTime dataDoc = new System.DateTime(ano, mes, dia);

                    var multaInfo = GetMulta(dataDoc, confMultas);
                    int diasDesdeVencimento = multaInfo.Item1;
                    MultaCobrar cobrarMulta = multaInfo.Item2;


                    decimal taxaJuro = cobrarMulta.Multa;
                    // A zero rate or zero amount means no range applied, so the document gets no
                    // fine.
                    if (taxaJuro == 0)
                        continue;

                    double valor;
                    if (cobrarMulta.ByMontante)
                        valor = (double)cobrarMulta.Multa;
                    else
                        valor = Math.Round(valorBaseParaMulta * (double)cobrarMulta.Multa, 2, MidpointRounding.AwayFromZero);

                    // A percentage can still round down to 0.00 on a small base, so this check is
                    // needed as well as the one above.
                    if (valor == 0)
                        continue;//desprezar . bye se não tem valor em multa

                    string descricao;
                    if (cobrarMulta.ByMontante)
                        descricao = string.Format("Multa por falta de pagamento {0}€", cobrarMulta.Multa);
                    else
                        descricao = string.Format("Multa por falta de pagamento em {0}%", (cobrarMulta.Multa) * 100);

                    //montar documento tem multa
                    var docComMulta = new DocumentoComMulta()
                    {
                        DataDoc = dataDoc,
                        DiasAtraso = diasDesdeVencimento,
                        IdDoc = doc.IdDoc,
                        Nif = doc.Nif,
                        Nome = doc.NomeCliente,
                        ValorEmDivida = valorBaseParaMulta,
                        ValorMulta = valor,
                        ValorTotalDivida = doc.Total,
                        LinhasPendentes = doc.LinhasPendentes,
                        DescricaoParaRecibo = descricao,
                        Doc = doc.Documento,
                        PerMulta = cobrarMulta.Multa,
                        TemMultaPendente = doc.TemMultaPendente,
                        TipoMulta = cobrarMulta.ByMontante ? "€" : "%"
                    };
                    documentos.Add(docComMulta);
                }
            }
            return documentos;
        }


        /// <summary>
        /// Cria documentos de multa
        /// </summary>
        /// <param name="documentosAMultar"></param>
        /// <returns></returns>
        public List<ResultadoOperacao> CriarMultas(string Serie, List<DocumentoComMulta> documentosAMultar, string utilizador)
        {

            MultasServices multasSrv = new MultasServices(CnnIdent);
            List<Multa> confMultas = multasSrv.GetMultas();
            //tem que estar forçosamente definidas as configurações de multas
            //pq não temos! byebye
            if (confMultas == null || !confMultas.Any())
                return new List<ResultadoOperacao>()
                {
                    new ResultadoOperacao(){
                        Mensagem="Falta configurar as multas",
                        Sucesso=false
                    }
                };



            //vou criar as faturas de multa
            string tipoDoc = Utils.GetEnumDescription(Faturacao.ExternalServices.TipoDocumento.Fatura);
            WsFaturacaoDocumentosV2 srvFaturacao = new WsFaturacaoDocumentosV2(DadosAcesso);
            //devo criar a fatura de multa e referencia do documento a quem se foi cobrado multa (AlertaOriginal)
            List<ResultadoOperacao> operacoes = new List<ResultadoOperacao>();
            foreach (var docMulta in documentosAMultar)
            {
                DadosCliente cliente = new DadosCliente()
                {
                    Nome = docMulta.Nome,
                    Nif = docMulta.Nif,
                    NumProcesso = docMulta.NumProcesso,
                    Country = "MZ"
                };
                var referenciaMulta = "PR0006";
                LinhasDocumento linhaDoc = new LinhasDocumento(){Descricao = "Multa referente ao documento "+docMulta.Doc,
                    Referencia = referenciaMulta,
                    Quantidade = 1,
                    Valor = docMulta.ValorMulta};

                var doc = new Documento(cliente, new List<LinhasDocumento>() { linhaDoc })
                {
                    Serie = Serie,
                    CDU_ANO = docMulta.AnoCurricular,
                    CDU_TURMA = docMulta.Turma,
                    TipoDocumento = tipoDoc,
                    TotalDocumento = linhaDoc.Valor,
                    DocGuid = Guid.NewGuid().ToString(),
                    NifResponsavel = docMulta.Nif
                };

                var result = srvFaturacao.CriaDocumento(doc, CnnIdent, utilizador);

                if (result.Success && result.Dados != null)
                {
                    // The reference is built as type, series and number, for example "FT A/12".
                    string referenciaDoc = result.Dados.TipoDocumento + " " + result.Dados.Serie + "/" + result.Dados.Numero;
                    result.Dados.NifResponsavel = docMulta.Nif;
                    result.Dados.DocGuid = doc.DocGuid;
                    operacoes.Add(new ResultadoOperacao()
                    {
                        Mensagem = String.Format(" Multa referente ao documento {0} gerada com sucesso {1}", docMulta.Doc, referenciaDoc),
                        Sucesso = true
                    });
                    
                }
                else
                {
                    operacoes.Add(new ResultadoOperacao()
                    {
                        Mensagem = result.Message,
                        Sucesso = false
                    });
                }
            }
            return operacoes;
        }

        private Tuple<int, decimal> GetPercentagemMulta(DateTime dataDoc, List<Multa> confMultas)
        {
            int dias = (int)Math.Ceiling((DateTime.Now.Date - dataDoc).TotalDays);

            //atenção que em teoria deveria de ser solo.
            //se na configuração das multas foram indicado o numero de days sobrepostos então o critério do ultrapassar foi fixado
            //se não foi definida nenhuma multa então não multar
            var multaInfo = confMultas.FirstOrDefault(x => dias >= x.DiaDe && dias <= x.DiaAte);
            if (multaInfo != null)
            {
                return Tuple.Create(dias, (multaInfo.Taxa / 100));
            }
            //tem que ter dias superiores à semana então normalmente tem DiaAte = 0
            multaInfo = confMultas.FirstOrDefault(x => dias >= x.DiaDe && x.DiaAte == 0);
            if (multaInfo != null)
            {
                return Tuple.Create(dias, (multaInfo.Taxa / 100));
            }

            return Tuple.Create(dias, (decimal)0);
        }

        private Tuple<int, MultaCobrar> GetMulta(DateTime dataDoc, List<Multa> confMultas)
        {
            // Days late are counted from today's date: a document due yesterday is 1 day late.
            int dias = (int)Math.Ceiling((DateTime.Now.Date - dataDoc).TotalDays);

            //atenção que em teoria deveria de ser solo.
            //se na configuração das multas foram indicado o numero de days sobrepostos então o critério do ultrapassar foi fixado
            //se não foi definida nenhuma multa então não multar
            var multaInfo = confMultas.FirstOrDefault(x => dias >= x.DiaDe && dias <= x.DiaAte);
            MultaCobrar multaCobrar = new MultaCobrar();
            if (multaInfo != null)
            {
                if (multaInfo.ByMontante)
                {
                    multaCobrar.Multa = multaInfo.Montante;
                    multaCobrar.ByMontante = true;
                }
                else
                {
                    // Taxa is stored as a percentage and turned into a fraction here, so 2 becomes
                    // 0.02. For a fixed amount, Montante is used as it stands.
                    multaCobrar.Multa = (multaInfo.Taxa / 100);
                    multaCobrar.ByMontante = false;
                }
                return Tuple.Create(dias, multaCobrar);
            }
            //tem que ter dias superiores à semana então normalmente tem DiaAte = 0
            multaInfo = confMultas.FirstOrDefault(x => dias >= x.DiaDe && x.DiaAte == 0);
            if (multaInfo != null)
            {
                if (multaInfo.ByMontante)
                {
                    multaCobrar.Multa = multaInfo.Montante;
                    multaCobrar.ByMontante = true;
                }
                else
                {
                    multaCobrar.Multa = (multaInfo.Taxa / 100);
                    multaCobrar.ByMontante = false;
                }
                return Tuple.Create(dias, multaCobrar);

            }

            // With no matching range the fine is zero, and the caller skips the document.
            multaCobrar.Multa = 0;
            multaCobrar.ByMontante = false;
            return Tuple.Create(dias, multaCobrar);
        }
    }
}
