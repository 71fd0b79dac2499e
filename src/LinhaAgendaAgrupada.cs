/*
 * Groups schedule lines under a main line (LinhaPrincipal) and an optional list (Linhas), and
 * derives their billing state: a status colour, invoice descriptions, totals, counts and document
 * id lists. When Linhas is null, LinhaPrincipal is treated as the only line. Otherwise most
 * methods read only Linhas, and some also fold in LinhaPrincipal. Several methods first call
 * AtualizaNulosFatura, so later checks can compare descriptions with "" directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.ExternalServices.Domain;
using System.Drawing;

namespace Faturacao
{
    public class LinhaAgendaAgrupada
    {

        /// <summary>
        /// Gathers the lines that carry a document id: those in Linhas plus LinhaPrincipal. Cor
        /// classifies only these lines.
        /// </summary>
        private List<LinhaAgenda> TodasAsLinhaComDocumento()
        {
            List<LinhaAgenda> LstLinhas = new List<LinhaAgenda>();

            if (Linhas != null)
                LstLinhas.AddRange(Linhas.Where(x => !string.IsNullOrEmpty(x.IDdoc)));

            if (!string.IsNullOrEmpty(LinhaPrincipal.IDdoc))
                LstLinhas.Add(LinhaPrincipal);

            return LstLinhas;
        }


        /// <summary>
        /// Picks the status colour from the documents' annulment and payment state. Example:
        /// pending 0 (paid) and 50 of 100 gives orange. Pending 100 of 100 with 0 gives white,
        /// because one document is neither paid nor partial.
        /// </summary>
        public Color Cor(IEnumerable<ValorPendente> docs, HashSet<string> IdDocsAnulados)
        {
            List<LinhaAgenda> LstLinhas = TodasAsLinhaComDocumento();

            if (!LstLinhas.Any())
                return Color.White;

            // Verificar se ALL das linhas estão anuladas
            bool bAllLinhasAnulados = LstLinhas.All(x => IdDocsAnulados.Contains(x.IDdoc, StringComparer.OrdinalIgnoreCase));

            if (bAllLinhasAnulados)
                return Color.FromArgb(204, 204, 204);

            // Both sides are lowercased, so this match ignores case, as the annulment check does
            // with OrdinalIgnoreCase.
            IEnumerable<string> LidsDoc = LstLinhas.Select(x => x.IDdoc.ToLower()).Distinct();

            IEnumerable<ValorPendente> SubSetDocs = docs.Where(x => LidsDoc.Contains(x.IdDoc.ToLower()));

            // SubSetDocs is a deferred query. Count, All and Any below each run the filter again
            // over docs.
            if (SubSetDocs.Count() == 0)
            {
                //Não tem documentos criados, o que é estranho
                return Color.White;
            }
            else
            {
                //Pintar Verde - Pago
                bool bAllPago = SubSetDocs.All(x => x.Pendente == 0);
                if (bAllPago)
                    return Color.FromArgb(51, 204, 51);

                //Pintar Laranja - Pago Parcialmente
                bool bPagoParcial = SubSetDocs.Any(x => x.Pendente > 0 && x.Pendente < x.TotalDocumento);
                if (bPagoParcial)
                    return Color.FromArgb(255, 230, 179);



                return Color.White;
            }
        }


        public LinhaAgenda LinhaPrincipal { get; set; }
        public List<LinhaAgenda> Linhas { get; set; }

        public List<string> Faturas { get; set; }

        public bool SaoNotasDeCredito { get; set; }

        /// <summary>
        /// Only Faturas is created here. LinhaPrincipal and Linhas stay null until set.
        /// </summary>
        public LinhaAgendaAgrupada()
        {
            Faturas = new List<string>();
        }

        /// <summary>
        /// Turns null descriptions into "" so the callers below can test emptiness with != ""
        /// alone; does nothing when LinhaPrincipal is null, and only LinhaPrincipal when Linhas is null.
        /// </summary>
        public void AtualizaNulosFatura()
        {
            if (LinhaPrincipal == null) return;

            if (LinhaPrincipal.DescricaoDocumento == null) LinhaPrincipal.DescricaoDocumento = "";
            if (Linhas == null) return;

            foreach (LinhaAgenda linhaAgenda in Linhas)
            {
                if (linhaAgenda.DescricaoDocumento == null) linhaAgenda.DescricaoDocumento = "";
            }
        }

        /// <summary>
        /// Rebuilds Faturas as the distinct non-empty descriptions from Linhas, then appends
        /// LinhaPrincipal's description if it is not already there. In the list branch, Faturas is
        /// replaced by a new list, so references held to the old list do not see the result.
        /// </summary>
        public void AtualizaInfoFaturas()
        {
            Faturas.Clear();
            AtualizaNulosFatura();
            if (Linhas == null)
            {
                if (LinhaPrincipal.DescricaoDocumento != "") Faturas.Add(LinhaPrincipal.DescricaoDocumento);
            }
            else
            {
                Faturas = Linhas.FindAll(x => x.DescricaoDocumento != "").Select(y => y.DescricaoDocumento).Distinct().ToList();
                if (LinhaPrincipal.DescricaoDocumento != "" && Faturas.Contains(LinhaPrincipal.DescricaoDocumento) == false) Faturas.Add(LinhaPrincipal.DescricaoDocumento);
            }
        }


        /// <summary>
        /// Sums Valor over lines that have a description. LinhaPrincipal adds its value only when
        /// no line in Linhas shares its description. Example: Linhas (10,"F1") and (5,""),
        /// principal (20,"F2") gives 30. With principal "F1" it gives 10.
        /// </summary>
        public double DevolveTotalFaturado()
        {
            double d = 0;

            AtualizaNulosFatura();


            if (Linhas == null)
            {
                if (LinhaPrincipal.DescricaoDocumento != "") d = LinhaPrincipal.Valor;

            }
            else
            {
                d = Linhas.FindAll(x => x.DescricaoDocumento != "").Sum(x => x.Valor);

                if (LinhaPrincipal.DescricaoDocumento != "")
                {
                    if (Linhas.Exists(x => x.DescricaoDocumento == LinhaPrincipal.DescricaoDocumento) == false) d += LinhaPrincipal.Valor;
                }

            }

            return d;

        }

        /// <summary>
        /// Unlike DevolveTotalFaturado, this ignores descriptions, and it ignores LinhaPrincipal
        /// whenever Linhas is set.
        /// </summary>
        public double DevolveTotal()
        {
            double d = 0;

            AtualizaNulosFatura();


            if (Linhas == null)
            {
                d = LinhaPrincipal.Valor;

            }
            else
            {
                d = Linhas.Sum(x => x.Valor);


            }

            return d;

        }

        /// <summary>
        /// Calls AtualizaInfoFaturas first so the joined text reflects current descriptions.
        /// Returns "" when there are none.
        /// </summary>
        public string DaDescricaoFaturas(string CaracterSeparador)
        {
            AtualizaInfoFaturas();

            return String.Join(CaracterSeparador, Faturas);
        }

        /// <summary>
        /// Counts lines with a description, without removing duplicates, unlike Faturas.
        /// LinhaPrincipal counts only when Linhas is null.
        /// </summary>
        public int DevNumeroLinhasFaturadas()
        {
            AtualizaNulosFatura();

            if (Linhas == null)
            {
                if (LinhaPrincipal.DescricaoDocumento != "") return 1;
                return 0;

            }
            else
            {
               return Linhas.FindAll(x => x.DescricaoDocumento != "").Count;
            }

        }

        /// <summary>
        /// Complements DevNumeroLinhasFaturadas: the two results add up to Linhas.Count, or to 1
        /// when Linhas is null.
        /// </summary>
        public int DevQuantasFaltamFaturar()
        {
            AtualizaNulosFatura();

            if (Linhas == null)
            {
                if (LinhaPrincipal.DescricaoDocumento == "") return 1;
                return 0;

            }
            else
            {
               return Linhas.FindAll(x => x.DescricaoDocumento == "").Count ;
            }

        }


        /// <summary>
        /// Editable only when these are not credit notes and no line has a description or a
        /// LinhaGuid. Whitespace-only values count as empty. LinhaPrincipal is checked only when
        /// Linhas is null.
        /// </summary>
        public bool PodeEditar()
        {
            if (SaoNotasDeCredito == true)
                return false;
                
            if (Linhas == null)
                return string.IsNullOrWhiteSpace(LinhaPrincipal.DescricaoDocumento) && string.IsNullOrWhiteSpace(LinhaPrincipal.LinhaGuid);


            if (Linhas.Exists(x => !string.IsNullOrWhiteSpace(x.DescricaoDocumento)))
                return false;

            if (Linhas.Exists(x => !string.IsNullOrWhiteSpace(x.LinhaGuid)))
                return false;

            return true;

        }


        /// <summary>
        /// Collects IdDocNC only from lines flagged NC, with duplicates removed using the default
        /// case-sensitive comparer.
        /// </summary>
        public List<string> GetListaIdsNotaCredito()
        {
            List<string> LstRes = new List<string>();
            if (LinhaPrincipal.NC == true && string.IsNullOrEmpty(LinhaPrincipal.IdDocNC) == false)
            {
                LstRes.Add(LinhaPrincipal.IdDocNC);
            }

            if (Linhas != null)
            {
                LstRes.AddRange(Linhas.FindAll(x => x.NC == true && string.IsNullOrEmpty(x.IdDocNC) == false).Select(y => y.IdDocNC));
            }

            return LstRes.Distinct().ToList();
        }


        /// <summary>
        /// Unlike GetListaIdsNotaCredito, this takes IdDocNC and IDdoc from every line whatever its
        /// NC flag, and LinhaPrincipal is included even when Linhas is set.
        /// </summary>
        public List<string> GetListaIdsDocumento()
        {
            List<string> LstDocs = new List<string>();
            if (string.IsNullOrEmpty(LinhaPrincipal.IdDocNC) == false)
            {
                LstDocs.Add(LinhaPrincipal.IdDocNC);
            }
            if (string.IsNullOrEmpty(LinhaPrincipal.IDdoc) == false)
            {
                LstDocs.Add(LinhaPrincipal.IDdoc);
            }

            if (Linhas != null)
            {
                LstDocs.AddRange(Linhas.FindAll(x => string.IsNullOrEmpty(x.IdDocNC) == false).Select(y => y.IdDocNC));

                LstDocs.AddRange(Linhas.FindAll(x => string.IsNullOrEmpty(x.IDdoc) == false).Select(y => y.IDdoc));
            }

            return LstDocs.Distinct().ToList();
        }

        /// <summary>
        /// Returns a new list, so adding or removing items in it does not change Linhas.
        /// </summary>
        public List<LinhaAgenda> GetLinhasSeparadas()
        {
            List<LinhaAgenda> LstLinhs = new List<LinhaAgenda>();


            if (Linhas == null)
            {
                LstLinhs.Add(LinhaPrincipal);
            }
            else
            {
                LstLinhs.AddRange(Linhas);
            }
            return LstLinhs;
        }


        /// <summary>
        /// A line is waiting when it has a LinhaGuid but no description. This uses IsNullOrEmpty,
        /// so unlike PodeEditar, whitespace counts as a value.
        /// </summary>
        public bool TemLinhasEmEspera()
        {
            if (Linhas == null)
                return string.IsNullOrEmpty(LinhaPrincipal.DescricaoDocumento) && !string.IsNullOrEmpty(LinhaPrincipal.LinhaGuid);


            return Linhas.Exists(x => !string.IsNullOrEmpty(x.LinhaGuid) && string.IsNullOrEmpty(x.DescricaoDocumento));
        }
    }
}
