/*
 * Prints maintenance records through WPF. StampaRegistro fills a FlowDocument from a
 * RegistroManutenzione, while StampaSchedaVuota prints the same layout with blank lines to fill in
 * by hand. Each entry point shows the print dialog first and returns without building anything if
 * it is cancelled. It then sizes the document to the printer's printable area and sends its
 * paginator. The builder methods append paragraphs to doc.Blocks in sequence, so call order fixes
 * printed order, and helpers derive a register number and job name from the record's date text.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using RegistroManutenzioniPC.Models;

namespace RegistroManutenzioniPC.Services
{
    public static class RegistroPrintService
    {
        public static void StampaRegistro(RegistroManutenzione r)
        {
            var pd = new PrintDialog();

            // ShowDialog returns bool?, so cancel and a closed dialog both end the method here,
            // before the document is built or anything is sent to the printer.
            if (pd.ShowDialog() != true)
                return;

            // The document is built first with its own fonts and margins; page width and height
            // are then taken from the chosen printer so pagination matches its printable area.
            var doc = CreaDocumentoRegistro(r);
            doc.PageWidth = pd.PrintableAreaWidth;
            doc.PageHeight = pd.PrintableAreaHeight;
            doc.PagePadding = new System.Windows.Thickness(40);
            // An infinite column width keeps the text in one column across the page; a
            // FlowDocument otherwise splits a wide page into several columns.
            doc.ColumnWidth = double.PositiveInfinity;

            // FlowDocument implements IDocumentPaginatorSource, and this cast exposes the
            // paginator that PrintDocument needs.
            IDocumentPaginatorSource source = doc;

            // The job name joins the register number, the record date reformatted as yyyy-MM-dd
            // and the cleaned equipment name; with Id 7 and NomeMezzo "Gru à torre" it reads
            // registro_manutenzione_<year>-0007_GRU_A_TORRE_<yyyy-MM-dd>.
            string numeroRegistro = GetNumeroRegistro(r);
            string dataIso = ToIsoDate(r.DataRegistrazione);
            string attrezzo = SanitizeFileNamePart(r.NomeMezzo);

            string nomeDocumento = $"registro_manutenzione_{numeroRegistro}_{attrezzo}_{dataIso}";

            pd.PrintDocument(source.DocumentPaginator, nomeDocumento);
        }

        /// <summary>
        /// Uses the same dialog handling and page setup as StampaRegistro, but takes no record, so
        /// the job name is fixed.
        /// </summary>
        public static void StampaSchedaVuota()
        {
            var pd = new PrintDialog();

            if (pd.ShowDialog() != true)
                return;

            var doc = CreaDocumentoSchedaVuota();
            doc.PageWidth = pd.PrintableAreaWidth;
            doc.PageHeight = pd.PrintableAreaHeight;
            doc.PagePadding = new System.Windows.Thickness(40);
            doc.ColumnWidth = double.PositiveInfinity;

            IDocumentPaginatorSource source = doc;
            pd.PrintDocument(source.DocumentPaginator, "scheda_manutenzione_vuota");
        }

        /// <summary>
        /// Builds the filled register from top to bottom: title, header fields, intervention type,
        /// four checks with SI/NO boxes, attachments, print date and signatures. Header values are
        /// concatenated as they are, so a null or empty field prints only its label, unlike
        /// sections, notes and attachments, which print "-".
        /// </summary>
        private static FlowDocument CreaDocumentoRegistro(RegistroManutenzione r)
        {
            var doc = new FlowDocument
            {
                FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
                FontSize = 12,
                TextAlignment = System.Windows.TextAlignment.Left,
                ColumnWidth = double.PositiveInfinity
            };

            // Derived from the same record by the same helper as in StampaRegistro, so the printed
            // number matches the one in the job name.
            string numeroRegistro = GetNumeroRegistro(r);

            doc.Blocks.Add(new Paragraph(new Run("REGISTRO UFFICIALE DI MANUTENZIONE"))
            {
                FontSize = 20,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 10)
            });

            // Thickness takes left, top, right, bottom; header lines sit 4 apart, and the last one
            // leaves 18 before the first section.
            doc.Blocks.Add(new Paragraph(new Run("N. registro: " + numeroRegistro)) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Data registrazione: " + r.DataRegistrazione)) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Operatore: " + r.Operatore)) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Attrezzatura: " + r.NomeMezzo)) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Modello: " + r.ModelloMezzo)) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Targa / Matricola: " + r.TargaMezzo)) { Margin = new System.Windows.Thickness(0, 0, 0, 18) });

            AggiungiSezione(doc, "Tipologia di intervento", r.TipoInterventoNote);
            // Each check passes its esito text and notes; AggiungiControlloConCaselle turns "SI"
            // or "NO" into a marked box.
            AggiungiControlloConCaselle(doc, "Controllo visivo", r.ControlloVisivoEsito, r.ControlloVisivoNote);
            AggiungiControlloConCaselle(doc, "Controllo funzionalità", r.ControlloFunzionalitaEsito, r.ControlloFunzionalitaNote);
            AggiungiControlloConCaselle(doc, "Integrità e funzionalità sistemi di sicurezza", r.SistemiSicurezzaEsito, r.SistemiSicurezzaNote);
            AggiungiControlloConCaselle(doc, "Lubrificazione", r.LubrificazioneEsito, r.LubrificazioneNote);

            doc.Blocks.Add(new Paragraph(new Run("Allegati"))
            {
                FontSize = 15,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 10, 0, 8)
            });

            // Attachment paths are printed as plain text; no image or file content is included.
            doc.Blocks.Add(new Paragraph(new Run("Foto: " + ValoreONessuno(r.FotoPath))) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Scheda scansionata: " + ValoreONessuno(r.AllegatoScansionePath))) { Margin = new System.Windows.Thickness(0, 0, 0, 20) });
            // The print date comes from the current local clock, not from the record.
            doc.Blocks.Add(new Paragraph(new Run($"Data stampa: {DateTime.Now:dd/MM/yyyy}")) { Margin = new System.Windows.Thickness(0, 12, 0, 28) });

            AggiungiBloccoFirme(doc);
            return doc;
        }

        /// <summary>
        /// Mirrors CreaDocumentoRegistro block for block, replacing values with underscore lines
        /// and empty boxes, so the handwritten form and the printed register share one layout;
        /// keeping the two builders in step keeps the forms matching.
        /// </summary>
        private static FlowDocument CreaDocumentoSchedaVuota()
        {
            var doc = new FlowDocument
            {
                FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
                FontSize = 12,
                TextAlignment = System.Windows.TextAlignment.Left,
                ColumnWidth = double.PositiveInfinity
            };

            doc.Blocks.Add(new Paragraph(new Run("SCHEDA UFFICIALE DI MANUTENZIONE"))
            {
                FontSize = 20,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 14)
            });

            doc.Blocks.Add(new Paragraph(new Run("Data: ______________________________")) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Operatore: _________________________")) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Attrezzatura: ______________________")) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Modello: ___________________________")) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Targa / Matricola: ________________")) { Margin = new System.Windows.Thickness(0, 0, 0, 14) });

            AggiungiSezioneVuota(doc, "Tipologia di intervento");
            AggiungiControlloVuoto(doc, "Controllo visivo");
            AggiungiControlloVuoto(doc, "Controllo funzionalità");
            AggiungiControlloVuoto(doc, "Integrità e funzionalità sistemi di sicurezza");
            AggiungiControlloVuoto(doc, "Lubrificazione");

            doc.Blocks.Add(new Paragraph(new Run("Allegati"))
            {
                FontSize = 15,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 10, 0, 8)
            });

            doc.Blocks.Add(new Paragraph(new Run("Foto: ______________________________________________")) { Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            doc.Blocks.Add(new Paragraph(new Run("Scheda scansionata: _________________________________")) { Margin = new System.Windows.Thickness(0, 0, 0, 20) });
            doc.Blocks.Add(new Paragraph(new Run($"Data stampa: {DateTime.Now:dd/MM/yyyy}")) { Margin = new System.Windows.Thickness(0, 12, 0, 28) });

            AggiungiBloccoFirme(doc);
            return doc;
        }

        /// <summary>
        /// Called last by both builders, so the two signature lines always end the document; the
        /// final line has no margin at all.
        /// </summary>
        private static void AggiungiBloccoFirme(FlowDocument doc)
        {
            doc.Blocks.Add(new Paragraph(new Run("Firma operatore"))
            {
                Margin = new System.Windows.Thickness(0, 18, 0, 6),
                FontWeight = System.Windows.FontWeights.SemiBold
            });

            doc.Blocks.Add(new Paragraph(new Run("________________________________________"))
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 18)
            });

            doc.Blocks.Add(new Paragraph(new Run("Firma responsabile"))
            {
                Margin = new System.Windows.Thickness(0, 6, 0, 6),
                FontWeight = System.Windows.FontWeights.SemiBold
            });

            doc.Blocks.Add(new Paragraph(new Run("________________________________________"))
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 0)
            });
        }

        /// <summary>
        /// Writes a bold heading followed by one free-text paragraph; null, empty or
        /// whitespace-only content prints as "-".
        /// </summary>
        private static void AggiungiSezione(FlowDocument doc, string titolo, string contenuto)
        {
            doc.Blocks.Add(new Paragraph(new Run(titolo))
            {
                FontSize = 15,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 10, 0, 6)
            });

            doc.Blocks.Add(new Paragraph(new Run(string.IsNullOrWhiteSpace(contenuto) ? "-" : contenuto))
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 8)
            });
        }

        /// <summary>
        /// Two underscore lines leave room for a handwritten description under the heading.
        /// </summary>
        private static void AggiungiSezioneVuota(FlowDocument doc, string titolo)
        {
            doc.Blocks.Add(new Paragraph(new Run(titolo))
            {
                FontSize = 15,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 10, 0, 6)
            });

            doc.Blocks.Add(new Paragraph(new Run("______________________________________________________________"))
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 4)
            });

            doc.Blocks.Add(new Paragraph(new Run("______________________________________________________________"))
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 8)
            });
        }

        /// <summary>
        /// Writes a heading, one SI/NO row with boxes, and a notes line.
        /// </summary>
        private static void AggiungiControlloConCaselle(FlowDocument doc, string titolo, string esito, string note)
        {
            doc.Blocks.Add(new Paragraph(new Run(titolo))
            {
                FontSize = 15,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 10, 0, 6)
            });

            // Null becomes empty, then trimming and upper-casing let " si " match "SI"; any other
            // value, including empty, leaves both boxes unmarked, so at most one box is ticked.
            string e = (esito ?? "").Trim().ToUpperInvariant();
            bool isOk = e == "SI";
            bool isNonOk = e == "NO";

            doc.Blocks.Add(new Paragraph(new Run(Box(isOk) + " SI     " + Box(isNonOk) + " NO"))
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 4)
            });

            doc.Blocks.Add(new Paragraph(new Run("Note: " + ValoreONessuno(note)))
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 8)
            });
        }

        /// <summary>
        /// Both boxes are left empty and the notes line is blank, matching the layout of
        /// AggiungiControlloConCaselle.
        /// </summary>
        private static void AggiungiControlloVuoto(FlowDocument doc, string titolo)
        {
            doc.Blocks.Add(new Paragraph(new Run(titolo))
            {
                FontSize = 15,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 10, 0, 6)
            });

            doc.Blocks.Add(new Paragraph(new Run("[ ] SI     [ ] NO"))
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 4)
            });

            doc.Blocks.Add(new Paragraph(new Run("Note: _________________________________________________"))
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 8)
            });
        }

        /// <summary>
        /// Both forms are three characters, like the literal "[ ]" boxes on the blank form.
        /// </summary>
        private static string Box(bool isChecked)
        {
            return isChecked ? "[X]" : "[ ]";
        }

        /// <summary>
        /// Used for notes and attachment paths: null, empty or whitespace prints as "-", and other
        /// values are printed unchanged and untrimmed.
        /// </summary>
        private static string ValoreONessuno(string valore)
        {
            return string.IsNullOrWhiteSpace(valore) ? "-" : valore;
        }

        /// <summary>
        /// The year from DataRegistrazione is joined to Id, zero-padded to four digits: Id 7 in
        /// year Y gives "Y-0007", while Id 12345 is not truncated and gives "Y-12345". If the date
        /// does not parse, the current year is used, so the number then depends on when it is
        /// printed.
        /// </summary>
        private static string GetNumeroRegistro(RegistroManutenzione r)
        {
            var anno = ExtractYear(r.DataRegistrazione);
            return $"{anno}-{r.Id:D4}";
        }

        /// <summary>
        /// Accepts only the exact dd/MM/yyyy pattern under the invariant culture; anything else,
        /// including null, falls back to today's date, so the job name still carries a date.
        /// </summary>
        private static string ToIsoDate(string data)
        {
            if (DateTime.TryParseExact(
                    data ?? "",
                    "dd/MM/yyyy",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out var dt))
            {
                return dt.ToString("yyyy-MM-dd");
            }

            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Uses the same parsing rule as ToIsoDate but returns only the year, falling back to the
        /// current year.
        /// </summary>
        private static int ExtractYear(string data)
        {
            if (DateTime.TryParseExact(
                    data ?? "",
                    "dd/MM/yyyy",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out var dt))
            {
                return dt.Year;
            }

            return DateTime.Now.Year;
        }

        /// <summary>
        /// Turns free text into a file-name part. It upper-cases, strips accents, keeps letters and
        /// digits of any script, maps spaces, '-' and '_' to '_' and drops every other character.
        /// Runs of '_' collapse to one and are trimmed from both ends: "  Gru-à  torre/2 " becomes
        /// "GRU_A_TORRE2". Null, blank input, or text with nothing left falls back to
        /// "ATTREZZATURA".
        /// </summary>
        private static string SanitizeFileNamePart(string value)
        {
            var v = (value ?? "").Trim().ToUpperInvariant();

            if (string.IsNullOrWhiteSpace(v))
                return "ATTREZZATURA";

            v = RemoveDiacritics(v);

            var sb = new System.Text.StringBuilder();

            foreach (var ch in v)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    sb.Append(ch);
                }
                else if (char.IsWhiteSpace(ch) || ch == '-' || ch == '_')
                {
                    sb.Append('_');
                }
            }

            var result = sb.ToString();

            // The loop repeats because a single Replace pass turns "___" into "__", not "_".
            while (result.Contains("__"))
                result = result.Replace("__", "_");

            result = result.Trim('_');

            return string.IsNullOrWhiteSpace(result) ? "ATTREZZATURA" : result;
        }

        /// <summary>
        /// FormD splits an accented letter into its base letter plus combining marks. Dropping
        /// NonSpacingMark characters and recomposing with FormC leaves the base letters, so "À"
        /// becomes "A"; characters with no decomposition pass through unchanged.
        /// </summary>
        private static string RemoveDiacritics(string text)
        {
            var normalized = text.Normalize(System.Text.NormalizationForm.FormD);
            var sb = new System.Text.StringBuilder();

            foreach (var ch in normalized)
            {
                var uc = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch);
                if (uc != System.Globalization.UnicodeCategory.NonSpacingMark)
                    sb.Append(ch);
            }

            return sb.ToString().Normalize(System.Text.NormalizationForm.FormC);
        }
    }
}
