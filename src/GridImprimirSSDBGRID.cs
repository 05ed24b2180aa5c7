/*
 * Renders the rows of an AxSSDBGrid as a paginated text listing, either into a PdfSharp document
 * that is then saved through a file dialog, or to a printer through a PrintDocument. Imprimir
 * stores the three title lines and the version text, shows the print options dialog and picks one
 * of the two paths. Both paths share the layout fields (line height, lines per page, current grid
 * row, page counter, scaled column list) and the progress form fStatus. Every page repeats the
 * same layout: three title lines with a right-aligned banner and page number, a rule, an optional
 * row of group captions, a row of column captions, then data rows until the page is full or the
 * grid runs out. On the printer path, BeginPrint creates the pen, the first PrintPage creates the
 * font and the layout, and EndPrint releases them.
 */
using AxSSDataWidgets_B;
using PdfSharp;
using PdfSharp.Pdf;
using SSDataWidgets_B;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XFont = PdfSharp.Drawing.XFont;
using XGraphics = PdfSharp.Drawing.XGraphics;
using XPen = PdfSharp.Drawing.XPen;
using XSize = PdfSharp.Drawing.XSize;
using XStringFormat = PdfSharp.Drawing.XStringFormat;

namespace Garlavel
{
    /// <summary>
    /// The layout fields below are recomputed at the start of each PDF job and on the first printed
    /// page, so at any moment they describe only the job that is running.
    /// </summary>
    public class GridImprimirSSDBGRID
    {
        AxSSDataWidgets_B.AxSSDBGrid fGrid;

        // Dados da própria impressão
        PrintDocument fPrinter;
        /// <summary>
        /// Horizontal padding taken off each side of a cell before its text is drawn, so text in
        /// neighbouring columns does not touch.
        /// </summary>
        int MARGEM_COLUNA = 2;
        /// <summary>
        /// fLinhas is the grid row count plus one, so data stops once fLinha reaches fGrid.Rows.
        /// fLinha is the zero-based grid row to draw next and carries over from page to page.
        /// fPaginas is only an estimate shown by the progress form.
        /// </summary>
        int fLinhasPorPagina, fLinhas, fLinha, fPagina, fPaginas;
        /// <summary>
        /// fLinhaHeight is the vertical step between lines, measured from the height of "X" in the
        /// body font. fLarguraPagina is the width that the visible columns are stretched to fill.
        /// </summary>
        float fLinhaHeight, fLarguraPagina;
        /// <summary>
        /// Number of data rows between rules, taken from the options dialog; zero or less draws no
        /// rules.
        /// </summary>
        int fIntervaloLinhas;
        /// <summary>
        /// Title lines repeated at the top of every page; fVersao goes into the right-aligned
        /// banner on the first line.
        /// </summary>
        string fLinha1 = string.Empty, fLinha2 = string.Empty, fLinha3 = string.Empty;
        string fVersao = string.Empty;

        /// <summary>
        /// Progress form with a cancel flag, shared by both paths; whichever path ends the job
        /// disposes it and sets the field back to null.
        /// </summary>
        FormImpressaoStatus fStatus;

        /// <summary>
        /// Printer-path font, created on the first page of a job and disposed in EndPrint.
        /// </summary>
        System.Drawing.Font fTextFont;
        /// <summary>
        /// Printer-path rule pen, created in BeginPrint and disposed in EndPrint.
        /// </summary>
        System.Drawing.Pen fLinhaSeparadora;

        HostInfo fHostInfo;

        /// <summary>
        /// Visible columns to draw, as (grid column index, width in page units); after setup the
        /// widths add up to the page width in use.
        /// </summary>
        List<Tuple<int, float>> fColunas = new List<Tuple<int, float>>();
        #region Impressão PDF
        /// <summary>
        /// PDF-path counterparts of the font, page graphics and rule pen; xCurrentG is replaced for
        /// every new PDF page.
        /// </summary>
        PdfSharp.Drawing.XFont xTextFont;
        PdfSharp.Drawing.XGraphics xCurrentG;
        PdfSharp.Drawing.XPen xLinhaSeparadora;
        /// <summary>
        /// Set when the user cancels through the progress form; it stops the save dialog from being
        /// shown.
        /// </summary>
        bool xErro;
        #endregion

        /// <summary>
        /// Only keeps the grid and the host information; nothing is measured until Imprimir runs.
        /// </summary>
        public GridImprimirSSDBGRID(HostInfo hostInfo, AxSSDBGrid grid)
        {
            fGrid = grid;
            fHostInfo = hostInfo;
        }

        /// <summary>
        /// Returns true whether the options dialog was confirmed or dismissed. The title texts are
        /// stored first because both paths read them from the fields on every page.
        /// </summary>
        public Boolean Imprimir(string linha1, string linha2, string linha3, string versao)
        {
            fLinha1 = linha1;
            fLinha2 = linha2;
            fLinha3 = linha3;
            fVersao = versao;

            using (FormImpressao formImpressao = new FormImpressao(fHostInfo))
            {
                if (TemaUtil.ShowDialog(formImpressao, null) == DialogResult.OK)
                {
                    // Read before branching because both paths use it to space the rules between
                    // data rows.
                    fIntervaloLinhas = formImpressao.IntervaloLinhas;
                    if (formImpressao.IsPDFPrinter)
                    {
                        // The grid's Text is passed on and becomes the suggested PDF file name.
                        ImpressaoPDF(fGrid.Text, formImpressao.Landscape);
                    }
                    else
                    {
                        fPrinter = new PrintDocument();
                        // StandardPrintController prints without the default printing status
                        // dialog of PrintDocument; fStatus shows progress instead.
                        fPrinter.PrintController = new StandardPrintController();
                        fPrinter.DefaultPageSettings.Landscape = formImpressao.Landscape;
                        fPrinter.PrinterSettings.PrinterName = formImpressao.PrinterName;
                        fPrinter.DocumentName = fGrid.Text;
                        fPrinter.PrintPage += new PrintPageEventHandler(fPrinter_PrintPage);
                        fPrinter.BeginPrint += new PrintEventHandler(fPrinter_BeginPrint);
                        fPrinter.EndPrint += new PrintEventHandler(fPrinter_EndPrint);
                        // Print raises BeginPrint, then PrintPage until HasMorePages is false or
                        // the page event is cancelled, and then EndPrint.
                        fPrinter.Print();
                    }

                }
                return true;

            }
        }

        /// <summary>
        /// Builds the whole PDF in memory, one page per ImpressaoPDF_Page call, then asks where to
        /// save it unless the user cancelled.
        /// </summary>
        private void ImpressaoPDF(string documentName, bool landscape)
        {
            var document = new PdfDocument();
            var pdf = document.AddPage();
            pdf.Orientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait;

            fPagina = 1;
            xLinhaSeparadora = new PdfSharp.Drawing.XPen(PdfSharp.Drawing.XColors.Black, 0.5);
            xCurrentG = PdfSharp.Drawing.XGraphics.FromPdfPage(pdf);
            xTextFont = new PdfSharp.Drawing.XFont("Times New Roman", 9.5f);
            // The line step is the height of a single "X" in the body font, enlarged by 3.1%; for
            // example a measured 10 points gives 10.31.
            XSize xTextSize = xCurrentG.MeasureString("X", xTextFont);
            // Zero, so NewRectangle leaves every PDF rectangle where it is.
            DIF_TOP = 0;
            fLinhaHeight = (float)xTextSize.Height;
            fLinhaHeight = fLinhaHeight * 1.031f;
            fLarguraPagina = getPageWidth((float)pdf.Width);
            // The page height plus twice the top trim margin, divided by the line step plus 3,
            // truncated; for example 842 points with no trim and a 10-point step give 842 / 13 =
            // 64 lines.
            fLinhasPorPagina = (int)(((float)pdf.Height + (float)(pdf.TrimMargins.Top * 2)) / (fLinhaHeight + 3));
            fLinhas = fGrid.Rows + 1;
            fColunas.Clear();
            // Hidden columns are skipped; widths are first collected in grid units.
            for (int i = 0; i < fGrid.Columns.Count; i++)
            {
                if (fGrid.Columns[i].Visible)
                {
                    fColunas.Add(new Tuple<int, float>(i, fGrid.Columns[i].Width));
                }
            }
            float totalWidth = fColunas.Sum(f => f.Item2);
            // Each width becomes its share of the total times the page width; for example widths
            // 100 and 300 on a 490-unit page become 122.5 and 367.5.
            for (int c = 0; c < fColunas.Count; c++) { fColunas[c] = new Tuple<int, float>(fColunas[c].Item1, fColunas[c].Item2 / totalWidth * fLarguraPagina); }
            fLinha = 0;
            // The estimate allows four header lines per page; for example 201 lines with 64 per
            // page give 201 / 60 = 3 by integer division.
            fPaginas = fLinhas / (fLinhasPorPagina - 4);

            xErro = false;
            // A progress form already showing is kept instead of creating a second one.
            if (fPaginas > 0 && fStatus == null)
            {
                fStatus = new FormImpressaoStatus();
                fStatus.Mostrar(fPaginas);
            }
            // Each call fills the current page and returns true only when rows remain, so a fresh
            // page and graphics are created before the next call; fLinha carries the grid position
            // between calls.
            while (ImpressaoPDF_Page(pdf))
            {
                fPagina++;
                pdf = document.AddPage();
                xCurrentG = PdfSharp.Drawing.XGraphics.FromPdfPage(pdf);
            }

            // Fechar a janela de status
            if (fStatus != null)
            {
                fStatus.Dispose();
                fStatus = null;
            }

            // After a cancel, nothing is offered for saving.
            if (!xErro)
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Title = "Salvar como";
                    dialog.Filter = "Arquivo PDF (*.pdf)|*.pdf";
                    // The dialog's own overwrite prompt is off because the code below asks itself;
                    // answering No returns without saving.
                    dialog.CheckPathExists = false;
                    dialog.CheckFileExists = false;
                    dialog.OverwritePrompt = false;
                    // Starts in a PDF folder beside the directory of the host's database file.
                    dialog.InitialDirectory = Path.Combine(Path.GetDirectoryName(fHostInfo.DbArquivo), "PDF");
                    dialog.FileName = fGrid.Text;
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        if (File.Exists(dialog.FileName))
                        {
                            if (MessageBox.Show(string.Format("{0} já existe.\nDeseja substituí-lo?", dialog.FileName), "Garlavel", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            {
                                return;
                            }
                        }

                        // Any exception from Save shows a Retry/Cancel prompt; Retry saves again
                        // to the same name, and Cancel gives up.
                        while (true)
                        {
                            try
                            {
                                document.Save(dialog.FileName);
                                // Offering to open the file is done only when it is actually found
                                // on disk after saving.
                                if (File.Exists(dialog.FileName))
                                {
                                    if (MessageBox.Show(string.Format("O arquivo PDF foi criado com sucesso.\n{0}\n\nVocê deseja abri-lo?", dialog.FileName), "Garlavel", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                    {
                                        System.Diagnostics.Process.Start(dialog.FileName);
                                    }
                                }
                                break;
                            }
                            catch (Exception)
                            {
                                if (MessageBox.Show(string.Format("Erro ao copiar o documento para o arquivo de destino.\n\nPor favor, feche o arquivo '{0}' se estiver aberto e tente novamente.", dialog.FileName), "Garlavel", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vertical offset that NewRectangle adds to every PDF rectangle built through it.
        /// </summary>
        float DIF_TOP = 0;

        RectangleF NewRectangle(float x, float y, float width, float height)
        {
            return new RectangleF(x, y + DIF_TOP, width, height);
        }

        /// <summary>
        /// Draws one PDF page starting at grid row fLinha and returns true only when the page
        /// filled up and rows remain. The single format object is shared by every string, so each
        /// branch below sets its alignment before it is used.
        /// </summary>
        bool ImpressaoPDF_Page(PdfPage page)
        {
            XStringFormat format = new XStringFormat();
            int i = 0;
            // Drawn without the format, so the first title line stays left-aligned while the
            // banner shares its line on the right.
            xCurrentG.DrawString(fLinha1, xTextFont, Brushes.Black, NewRectangle(0, i * fLinhaHeight, getPageWidth((float)page.Width), fLinhaHeight));
            format.Alignment = PdfSharp.Drawing.XStringAlignment.Far;
            RectangleF rect = NewRectangle(0, i * fLinhaHeight, getPageWidth((float)page.Width), fLinhaHeight);
            // Banner with the version, the current time and the page number, drawn right-aligned
            // in the same rectangle as the first title line.
            xCurrentG.DrawString(string.Format("Garlavel - Gestão Comercial {0} - {1:dd/MM/yyyy - HH:mm} - Pág. {2}", fVersao, DateTime.Now, fPagina), xTextFont, PdfSharp.Drawing.XBrushes.Black, rect, format);
            i = 1;
            rect = NewRectangle(0, i * fLinhaHeight, getPageWidth((float)page.Width), fLinhaHeight);
            xCurrentG.DrawString(fLinha2, xTextFont, Brushes.Black, rect);
            i = 2;
            rect = NewRectangle(0, i * fLinhaHeight, getPageWidth((float)page.Width), fLinhaHeight);
            xCurrentG.DrawString(fLinha3, xTextFont, PdfSharp.Drawing.XBrushes.Black, rect);
            // Rule along the top edge of the third title line, spanning that line's width.
            xCurrentG.DrawLine(xLinhaSeparadora, new PointF(rect.Left, rect.Top), new PointF(rect.Right - rect.Left, rect.Top));
            RectangleF r = new RectangleF();
            float columnWidth = 0;
            float groupWidth = 0;
            float scale = 1;

            {
                // The group caption row is drawn only when at least one group is visible, and it
                // pushes the column captions and data down by one line.
                if (fGrid.Groups.Count > 0)
                {
                    List<int> groupsIndex = new List<int>();
                    for (int ig = 0; ig < fGrid.Groups.Count; ig++)
                    {
                        if (fGrid.Groups[ig].Visible)
                        {
                            groupWidth += fGrid.Groups[ig].Width;
                            groupsIndex.Add(ig);
                        }
                    }
                    // Groups are only ever scaled down: visible groups totalling 1000 on a
                    // 490-unit page give scale 0.49, while a total that fits keeps scale 1.
                    if (groupWidth > getPageWidth((float)page.Width))
                    {
                        scale = getPageWidth((float)page.Width) / groupWidth;
                    }

                    if (groupsIndex.Count > 0)
                    {
                        i++;
                        foreach (int gi in groupsIndex)
                        {
                            // Center, left and right map to the matching alignment; any other
                            // value falls back to left.
                            if (fGrid.Groups[gi].CaptionAlignment == Constants_CaptionAlignment.ssCaptionAlignmentCenter)
                            {
                                format.Alignment = PdfSharp.Drawing.XStringAlignment.Center;
                            }
                            else if (fGrid.Groups[gi].CaptionAlignment == Constants_CaptionAlignment.ssCaptionAlignmentLeft)
                            {
                                format.Alignment = PdfSharp.Drawing.XStringAlignment.Near;
                            }
                            else if (fGrid.Groups[gi].CaptionAlignment == Constants_CaptionAlignment.ssCaptionAlignmentRight)
                            {
                                format.Alignment = PdfSharp.Drawing.XStringAlignment.Far;
                            }
                            else
                            {
                                format.Alignment = PdfSharp.Drawing.XStringAlignment.Near;
                            }

                            r = new RectangleF(columnWidth, i * fLinhaHeight, fGrid.Groups[gi].Width * scale, fLinhaHeight);
                            // Shrink by the padding on both sides for drawing, then restore so r
                            // describes the full cell again.
                            r.Inflate(-MARGEM_COLUNA, 0);
                            xCurrentG.DrawString(fGrid.Groups[gi].Caption, xTextFont, Brushes.Black, r, format);
                            r.Inflate(MARGEM_COLUNA, 0);
                            columnWidth += fGrid.Groups[gi].Width * scale;
                        }
                    }
                }
                // Line for the column captions, which are laid out from the left edge again using
                // the scaled column widths.
                i++;
                columnWidth = 0;
                foreach (var gi in fColunas)
                {
                    if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentCenter)
                    {
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Center;
                    }
                    else if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentLeft)
                    {
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Near;
                    }
                    else if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentRight)
                    {
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Far;
                    }
                    else
                    {
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Near;
                    }
                    r = NewRectangle(columnWidth, i * fLinhaHeight, gi.Item2, fLinhaHeight);
                    r.Inflate(-MARGEM_COLUNA, 0);
                    xCurrentG.DrawString(fGrid.Columns[gi.Item1].Caption, xTextFont, PdfSharp.Drawing.XBrushes.Black, r, format);
                    r.Inflate(MARGEM_COLUNA, 0);
                    columnWidth += gi.Item2;
                }
            }
            i++;
            int gLinha = 0;
            // Nothing is left after the headers, for example an empty grid where fLinhas is 1 and
            // fLinha is 0.
            if (fLinha >= fLinhas - 1) { return false; }
            do
            {
                // Cancellation is checked before every data row, so a long page stops promptly.
                if (fStatus != null)
                {
                    if (fStatus.Cancelada)
                    {
                        xErro = true;
                        return false;
                    }
                }
                columnWidth = 0;
                foreach (var gi in fColunas)
                {
                    if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentCenter)
                    {
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Center;
                    }
                    else if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentLeft)
                    {
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Near;
                    }
                    else if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentRight)
                    {
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Far;
                    }
                    else
                    {
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Near;
                    }
                    // Reads the cell through the grid's bookmark for absolute row fLinha;
                    // string.Format turns a null value into an empty string.
                    string s = string.Format("{0}", fGrid.Columns[gi.Item1].CellText(fGrid.GetBookmark(fLinha)));

                    r = NewRectangle(columnWidth, i * fLinhaHeight, gi.Item2, fLinhaHeight);
                    r.Inflate(-MARGEM_COLUNA, 0);
                    xCurrentG.DrawString(s, xTextFont, PdfSharp.Drawing.XBrushes.Black, r, format);
                    r.Inflate(MARGEM_COLUNA, 0);
                    columnWidth += gi.Item2;
                }
                gLinha++;
                // With an interval of 3, rules fall under the 3rd, 6th and 9th data row of the
                // page; the count restarts on each page because gLinha is local.
                if (fIntervaloLinhas > 0 && gLinha == fIntervaloLinhas)
                {
                    xCurrentG.DrawLine(xLinhaSeparadora, new PointF(0, r.Bottom + DIF_TOP), new PointF(rect.Right - rect.Left, r.Bottom + DIF_TOP));
                    gLinha = 0;
                }
                i++;
                fLinha++;
                // Stops as soon as the last grid row is drawn: with Rows = 3, fLinhas is 4, and
                // rows 0, 1 and 2 are drawn before fLinha reaches 3.
                if (fLinha >= fLinhas - 1) { return false; }
            }
            while (i < fLinhasPorPagina);
            // Progress advances only for a page that filled up with rows still to come.
            if (fStatus != null)
            {
                fStatus.Atualizar(fPagina);
            }
            return true;
        }

        /// <summary>
        /// Runs after the last page and releases what BeginPrint and the first page created,
        /// including the progress form.
        /// </summary>
        void fPrinter_EndPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            fLinhaSeparadora.Dispose();
            fTextFont?.Dispose();
            if (fStatus != null)
            {
                fStatus.Dispose();
                fStatus = null;
            }
        }

        void fPrinter_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            fLinhaSeparadora = new Pen(Brushes.Black, 0.5f);
            // Resetting the counter makes the next PrintPage call count as page 1, which rebuilds
            // the font and layout.
            fPagina = 0;
        }

        /// <summary>
        /// Draws one printed page. The first call of a job also measures the font and builds the
        /// column layout, and every call moves fLinha further through the grid.
        /// </summary>
        void fPrinter_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            StringFormat format = new StringFormat();
            // Em pontos: na impressora, o Mono (libgdiplus) só põe o texto no lugar nessa unidade,
            // e não troca largura e altura de PageBounds na orientação paisagem
            e.Graphics.PageUnit = GraphicsUnit.Point;
            // PageBounds is in hundredths of an inch; multiplying by 72/100 gives points, for
            // example 850 becomes 612.
            Rectangle pageBounds = new Rectangle(0, 0, e.PageBounds.Width * 72 / 100, e.PageBounds.Height * 72 / 100);
            // In landscape, a taller-than-wide result is turned so the width is the longer side.
            if (e.PageSettings.Landscape && pageBounds.Width < pageBounds.Height)
            {
                pageBounds = new Rectangle(0, 0, pageBounds.Height, pageBounds.Width);
            }

            fPagina++;
            if (fPagina == 1)
            {
                fTextFont = new System.Drawing.Font("Times New Roman", 9.5f);
                SizeF textSize = e.Graphics.MeasureString("X", fTextFont);
                fLinhaHeight = textSize.Height;
                fLarguraPagina = pageBounds.Width;
                // Same formula as the PDF path, with the top margin also converted from hundredths
                // of an inch to points.
                fLinhasPorPagina = (int)(((float)pageBounds.Height + (e.MarginBounds.Top * 72 / 100 * 2)) / (fLinhaHeight + 3));
                // A última linha tem de caber na página (em paisagem, a conta acima passa dela)
                fLinhasPorPagina = Math.Min(fLinhasPorPagina, (int)(pageBounds.Height / fLinhaHeight));
                // As on the PDF path, the extra one makes the data loop stop once fLinha reaches
                // the grid row count.
                fLinhas = fGrid.Rows + 1;
                fColunas.Clear();
                for (int ic = 0; ic < fGrid.Cols; ic++)
                {
                    if (fGrid.Columns[ic].Visible)
                    {
                        fColunas.Add(new Tuple<int, float>(ic, fGrid.Columns[ic].Width));
                    }
                }
                float totalWidth = fColunas.Sum(f => f.Item2);
                // Same proportional split as the PDF path, but spread over the full page width
                // rather than 98% of it.
                for (int c = 0; c < fColunas.Count; c++) { fColunas[c] = new Tuple<int, float>(fColunas[c].Item1, fGrid.Columns[fColunas[c].Item1].Width / totalWidth * fLarguraPagina); }
                fLinha = 0;
                // Same estimate as the PDF path, allowing four header lines per page.
                fPaginas = fLinhas / (fLinhasPorPagina - 4);

                // The progress form is created once per job, on the first page, and only when the
                // estimate is above zero.
                if (fPaginas > 0)
                {
                    if (fStatus == null)
                    {
                        fStatus = new FormImpressaoStatus();
                        fStatus.Mostrar(fPaginas);
                    }
                }
            }
            int i = 0;
            e.Graphics.DrawString(fLinha1, fTextFont, Brushes.Black, new RectangleF(0, i * fLinhaHeight, pageBounds.Width, fLinhaHeight));
            format.Alignment = StringAlignment.Far;
            RectangleF rect = new RectangleF(0, i * fLinhaHeight, pageBounds.Width, fLinhaHeight);
            // The banner is right-aligned through the shared format, so the left-aligned first
            // title line and the banner share one line.
            e.Graphics.DrawString(string.Format("Garlavel - Gestão Comercial {0} - {1:dd/MM/yyyy - HH:mm} - Pág. {2}", fVersao, DateTime.Now, fPagina), fTextFont, Brushes.Black, rect, format);
            i = 1;
            rect = new RectangleF(0, i * fLinhaHeight, pageBounds.Width, fLinhaHeight);
            e.Graphics.DrawString(fLinha2, fTextFont, Brushes.Black, rect);
            i = 2;
            rect = new RectangleF(0, i * fLinhaHeight, pageBounds.Width, fLinhaHeight);
            e.Graphics.DrawString(fLinha3, fTextFont, Brushes.Black, rect);
            // Rule along the top edge of the third title line.
            e.Graphics.DrawLine(fLinhaSeparadora, new PointF(rect.Left, rect.Top), new PointF(rect.Right - rect.Left, rect.Top));
            RectangleF r = new RectangleF();
            float columnWidth = 0;
            float groupWidth = 0;
            float scale = 1;

            // Cabeçalho grid
            {
                if (fGrid.Groups.Count > 0)
                {
                    List<int> groupsIndex = new List<int>();
                    for (int ig = 0; ig < fGrid.Groups.Count; ig++)
                    {
                        if (fGrid.Groups[ig].Visible)
                        {
                            groupWidth += fGrid.Groups[ig].Width;
                            groupsIndex.Add(ig);
                        }
                    }
                    // Groups wider than the page are shrunk in proportion; narrower ones keep
                    // their grid widths.
                    if (groupWidth > pageBounds.Width)
                    {
                        scale = pageBounds.Width / groupWidth;
                    }

                    if (groupsIndex.Count > 0)
                    {
                        i++;
                        foreach (int gi in groupsIndex)
                        {
                            if (fGrid.Groups[gi].CaptionAlignment == Constants_CaptionAlignment.ssCaptionAlignmentCenter)
                            {
                                format.Alignment = StringAlignment.Center;
                            }
                            else if (fGrid.Groups[gi].CaptionAlignment == Constants_CaptionAlignment.ssCaptionAlignmentLeft)
                            {
                                format.Alignment = StringAlignment.Near;
                            }
                            else if (fGrid.Groups[gi].CaptionAlignment == Constants_CaptionAlignment.ssCaptionAlignmentRight)
                            {
                                format.Alignment = StringAlignment.Far;
                            }
                            else
                            {
                                format.Alignment = StringAlignment.Near;
                            }

                            r = new RectangleF(columnWidth, i * fLinhaHeight, fGrid.Groups[gi].Width * scale, fLinhaHeight);
                            r.Inflate(-MARGEM_COLUNA, 0);
                            e.Graphics.DrawString(fGrid.Groups[gi].Caption, fTextFont, Brushes.Black, r, format);
                            r.Inflate(MARGEM_COLUNA, 0);
                            columnWidth += fGrid.Groups[gi].Width * scale;
                        }
                    }
                }
                // Column captions start again at the left edge, whether or not a group row was
                // drawn.
                i++;
                columnWidth = 0;
                foreach (var gi in fColunas)
                {
                    if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentCenter)
                    {
                        format.Alignment = StringAlignment.Center;
                    }
                    else if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentLeft)
                    {
                        format.Alignment = StringAlignment.Near;
                    }
                    else if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentRight)
                    {
                        format.Alignment = StringAlignment.Far;
                    }
                    else
                    {
                        format.Alignment = StringAlignment.Near;
                    }
                    r = new RectangleF(columnWidth, i * fLinhaHeight, gi.Item2, fLinhaHeight);
                    r.Inflate(-MARGEM_COLUNA, 0);
                    e.Graphics.DrawString(fGrid.Columns[gi.Item1].Caption, fTextFont, Brushes.Black, r, format);
                    r.Inflate(MARGEM_COLUNA, 0);
                    columnWidth += gi.Item2;
                }
            }
            i++;

            // Colunas (dados)
            int gLinha = 0;
            // With no rows left after the headers, the job ends on this page.
            if (fLinha >= fLinhas - 1) { e.HasMorePages = false; return; }
            do
            {
                if (fStatus != null)
                {
                    if (fStatus.Cancelada)
                    {
                        // Cancelling the page event stops the print job without further pages.
                        e.Cancel = true;
                        return;
                    }
                }
                columnWidth = 0;
                foreach (var gi in fColunas)
                {
                    if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentCenter)
                    {
                        format.Alignment = StringAlignment.Center;
                    }
                    else if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentLeft)
                    {
                        format.Alignment = StringAlignment.Near;
                    }
                    else if (fGrid.Columns[gi.Item1].Alignment == Constants_CaptionAlignment.ssCaptionAlignmentRight)
                    {
                        format.Alignment = StringAlignment.Far;
                    }
                    else
                    {
                        format.Alignment = StringAlignment.Near;
                    }
                    string texto = string.Format("{0}", fGrid.Columns[gi.Item1].CellText(fGrid.GetBookmark(fLinha)));
                    // Cell rectangle uses the scaled width stored in fColunas, so the columns
                    // always fill the page width.
                    r = new RectangleF(columnWidth, i * fLinhaHeight, gi.Item2, fLinhaHeight);
                    r.Inflate(-MARGEM_COLUNA, 0);
                    e.Graphics.DrawString(texto, fTextFont, Brushes.Black, r, format);
                    r.Inflate(MARGEM_COLUNA, 0);
                    columnWidth += gi.Item2;
                }
                gLinha++;
                if (fIntervaloLinhas > 0 && gLinha == fIntervaloLinhas)
                {
                    // The rule sits on the bottom edge of the row just drawn and spans the width
                    // of the title line.
                    e.Graphics.DrawLine(fLinhaSeparadora, new PointF(0, r.Bottom), new PointF(rect.Right - rect.Left, r.Bottom));
                    gLinha = 0;
                }
                i++;
                fLinha++;
                // Ends the job right after the last grid row, even if the page still has room.
                if (fLinha >= fLinhas - 1) { e.HasMorePages = false; return; }
            }
            while (i < fLinhasPorPagina);
            if (fStatus != null)
            {
                fStatus.Atualizar(fPagina);
            }
            // Asks for another PrintPage call, which continues from the current fLinha.
            e.HasMorePages = true;
        }

        /// <summary>
        /// Returns 98% of the width, leaving a 2% strip on the right because columns start at x =
        /// 0; for example 600 gives 588.
        /// </summary>
        private float getPageWidth(float width)
        {
            return width * 0.98f;
        }
    }
}
