/*
 * Prints the rows of one DataGridView, optionally each followed by its matching child rows from a
 * second grid, either to a printer through PrintDocument or into a PDF built with PdfSharp.
 * Imprimir stores the header texts, shows the print dialog and picks the path from the user's
 * choice. On the PDF path, ImpressaoPDF measures the font, derives line height and lines per page,
 * and has AjustarColunas scale the visible columns to the page width. It then calls
 * ImpressaoPDF_Page once per page, and the shared field fLinha carries the next grid row from one
 * page to the next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;


namespace Garlavel
{
    public partial class GridImprimir
    {
        #region Variaveis

        /// <summary>
        /// Horizontal padding, in drawing units, trimmed from each side of a cell before its text
        /// is drawn and restored afterwards, so the running x offset of the next column is not
        /// affected.
        /// </summary>
        int MARGEM_COLUNA = 2;

        DataGridView fGrid1;
        DataGridView fGrid2;

        PrintDocument fPrinter;
        /// <summary>
        /// fLinhas is the first grid's row count plus one, fLinha is the index of the next row to
        /// print and survives across pages, and fPagina is the page number shown in the heading.
        /// </summary>
        int fLinhasPorPagina, fLinhas, fLinha, fPagina, fPaginas;
        string fLinha1 = string.Empty;
        string fLinha2 = string.Empty;
        string fLinha3 = string.Empty;
        string fVersao = string.Empty;
        float fLinhaHeight;
        float fLarguraPagina;
        /// <summary>
        /// Number of printed lines between separator lines, taken from the print dialog; zero or
        /// less draws no separators.
        /// </summary>
        int fIntervaloLinhas;
        /// <summary>
        /// Starting x offset for the child grid's columns on each line.
        /// </summary>
        float Tab_Grid2;
        /// <summary>
        /// Each entry pairs a visible column with its width after scaling to the page width.
        /// </summary>
        List<Tuple<DataGridViewColumn, float>> fColunas1 = new List<Tuple<DataGridViewColumn, float>>();
        List<Tuple<DataGridViewColumn, float>> fColunas2 = new List<Tuple<DataGridViewColumn, float>>();
        /// <summary>
        /// Column name present in both grids' data, used to select the child rows of each master
        /// row.
        /// </summary>
        string fCampoRelacao = String.Empty;
        /// <summary>
        /// Progress window, created only when the page estimate exceeds two; its Cancelada flag
        /// stops page generation.
        /// </summary>
        FormImpressaoStatus fStatus;
        Font fTextFont;
        Pen fLinhaSeparadora;

        HostInfo fHostInfo;

        XFont xTextFont;
        XGraphics xCurrentG;
        XPen xLinhaSeparadora;
        /// <summary>
        /// Set when the user cancels in the progress window; while it is set, the PDF is not
        /// offered for saving.
        /// </summary>
        bool xErro = false;
        /// <summary>
        /// Vertical offset added by NewRectangle to every y coordinate; the PDF path resets it to
        /// zero.
        /// </summary>
        float DIF_TOP = 0F;

        #endregion

        #region Construtor

        public GridImprimir(HostInfo hostInfo, DataGridView grid1)
        {
            fGrid1 = grid1;
            fHostInfo = hostInfo;
        }

        /// <summary>
        /// Master-detail form: grid2 holds the child rows and campoRelacao names the linking
        /// column.
        /// </summary>
        public GridImprimir(HostInfo hostInfo, DataGridView grid1, DataGridView grid2, string campoRelacao)
            : this(hostInfo, grid1)
        {
            fGrid2 = grid2;
            fCampoRelacao = campoRelacao;
        }

        #endregion

        #region Implementação da Impressão

        /// <summary>
        /// O método de impressão principal
        /// </summary>
        public bool Imprimir(string linha1, string linha2, string linha3, string versao)
        {
            // Stored before the dialog so both output paths read the same header texts.
            fLinha1 = linha1;
            fLinha2 = linha2;
            fLinha3 = linha3;
            fVersao = versao;

            using (FormImpressao dlgPrint = new FormImpressao(fHostInfo))
                if (TemaUtil.ShowDialog(dlgPrint) == DialogResult.OK)
                {
                    // Read before branching because ImpressaoPDF_Page uses it to place separator
                    // lines.
                    fIntervaloLinhas = dlgPrint.IntervaloLinhas;

                    if (dlgPrint.IsPDFPrinter)
                    {
                        ImpressaoPDF(fGrid1.Text, dlgPrint.Landscape);
                    }
                    else
                    {
                        fPrinter = new PrintDocument();
                        // StandardPrintController sends pages to the printer without the status
                        // dialog that the default print controller shows.
                        fPrinter.PrintController = new StandardPrintController();
                        fPrinter.DefaultPageSettings.Landscape = dlgPrint.Landscape;
                        fPrinter.PrinterSettings.PrinterName = dlgPrint.PrinterName;
                        fPrinter.DocumentName = fGrid1.Text;
                        // Handlers are attached before Print so that BeginPrint creates the pen
                        // that EndPrint later disposes.
                        fPrinter.PrintPage += new PrintPageEventHandler(fPrinter_PrintPage);
                        fPrinter.BeginPrint += new PrintEventHandler(fPrinter_BeginPrint);
                        fPrinter.EndPrint += new PrintEventHandler(fPrinter_EndPrint);
                        fPrinter.Print();
                    }
                }
            // Returns true whether the dialog was confirmed or cancelled.
            return true;
        }

        /// <summary>
        /// Identifica as colunas visíveis das grids e ajusta as larguras à largura da página
        /// </summary>
        private void AjustarColunas()
        {
            // Cleared first so repeated calls do not accumulate columns.
            fColunas1.Clear();
            fColunas2.Clear();

            // Identificar as colunas visíveis.
            foreach (DataGridViewColumn o in fGrid1.Columns)
                if (o.Visible)
                    fColunas1.Add(new Tuple<DataGridViewColumn, float>(o, o.Width));

            if (fGrid2 != null)
                foreach (DataGridViewColumn o in fGrid2.Columns)
                    if (o.Visible)
                        fColunas2.Add(new Tuple<DataGridViewColumn, float>(o, o.Width));


            // Ajustar larguras válidas de colunas
            float totalWidth = fColunas1.Sum(f => f.Item2);
            // Each width becomes its share of the page width: visible widths 100 and 300 on a
            // 600-wide page give 150 and 450. With no visible columns the sum is zero but the loop
            // has nothing to divide.
            foreach (var col in fColunas1)
                col.Item2 = ((float)col.Item1.Width / totalWidth) * fLarguraPagina;

            totalWidth = fColunas2.Sum(f => f.Item2);
            foreach (var col in fColunas2)
                col.Item2 = ((float)col.Item1.Width / totalWidth) * fLarguraPagina;
        }

        /// <summary>
        /// Builds the whole PDF in memory, page by page, and only then asks where to save it.
        /// </summary>
        private void ImpressaoPDF(string documentName, bool landscape)
        {
            PdfDocument document = new PdfDocument();
            PdfPage page = document.AddPage();
            page.Orientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
            fPagina = 1;
            xLinhaSeparadora = new XPen(XColors.Black, 0.5);
            xCurrentG = XGraphics.FromPdfPage(page);
            xTextFont = new XFont("Times New Roman", 9.5);
            XSize sizef = xCurrentG.MeasureString("X", xTextFont);
            DIF_TOP = 0;
            fLinhaHeight = (float)sizef.Height;
            // Adds about 3% of spacing to the measured height of one line of text.
            fLinhaHeight *= 1.031F;
            fLarguraPagina = (float)page.Width;
            // Lines per page is the page height plus twice the top trim margin, divided by the
            // line height plus 3. For example, an 842-high page with no trim and a line height of
            // 11 gives 842 / 14 = 60 lines.
            fLinhasPorPagina = (int)(((float)(page.Height + page.TrimMargins.Top * 2)) / (fLinhaHeight + 3));

            // The extra one means the page loop stops once fLinha reaches Rows.Count.
            fLinhas = fGrid1.Rows.Count + 1;

            AjustarColunas();

            fLinha = 0;
            // Integer page estimate that allows for about four heading lines per page; for
            // example, 121 lines and 60 lines per page give 121 / 56 = 2. It only decides whether
            // the progress window appears.
            fPaginas = fLinhas / (fLinhasPorPagina - 4);
            xErro = false;

            if (fPaginas > 2 && fStatus == null)
            {
                fStatus = new FormImpressaoStatus();
                fStatus.Mostrar(fPaginas);
            }

            // Processar todas as páginas
            while (ImpressaoPDF_Page(page))
            {
                // Each true result means rows remain, so a new page and a new XGraphics are
                // created while fLinha keeps its position.
                fPagina++;
                page = document.AddPage();
                xCurrentG = XGraphics.FromPdfPage(page);
                continue;
            }

            // Fechar a janela de status
            if (fStatus != null)
            {
                // Closed before the save dialog so it does not stay on screen behind it.
                fStatus.Dispose();
                fStatus = null;
            }

            // Salvar
            if (!xErro)
            {
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Title = "Salvar como";
                    dlg.Filter = "Arquivo PDF (*.pdf)|*.pdf";
                    dlg.CheckPathExists = false;
                    dlg.CheckFileExists = false;
                    // The built-in overwrite prompt is off because the next step asks for
                    // overwrite confirmation itself.
                    dlg.OverwritePrompt = false;
                    // Starts in a PDF folder next to the database file; CheckPathExists is false,
                    // so a folder that does not exist yet is accepted.
                    dlg.InitialDirectory = Path.Combine(Path.GetDirectoryName(fHostInfo.DbArquivo), "PDF");
                    dlg.FileName = fGrid1.Text;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        if (File.Exists(dlg.FileName) && MessageBox.Show(String.Format("{0} já existe.\nDeseja substituí-lo?", dlg.FileName), "Garlavel", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            return;

                        // If saving throws, for example because a viewer has the file open, the
                        // user can choose Retry to save again or Cancel to give up.
                        while (true)
                        {
                            try
                            {
                                document.Save(dlg.FileName);
                                // Offers to open the file only if it exists after saving;
                                // Process.Start opens it with the program associated with .pdf
                                // files.
                                if (File.Exists(dlg.FileName))
                                    if (MessageBox.Show(String.Format("O arquivo PDF foi criado com sucesso.\n{0}\n\nVocê deseja abri-lo?", dlg.FileName), "Garlavel", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                        Process.Start(dlg.FileName);
                                break;
                            }
                            catch (Exception)
                            {
                                if (MessageBox.Show(String.Format("Erro ao copiar o documento para o arquivo de destino.\n\nPor favor, feche o arquivo '{0}' se estiver aberto e tente novamente.", dlg.FileName), "Garlavel", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                                    break;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Shifts the rectangle down by DIF_TOP so every line drawn through it respects the common
        /// vertical offset.
        /// </summary>
        private RectangleF NewRectangle(float x, float y, float width, float height)
        {
            return new RectangleF(x, y + DIF_TOP, width, height);
        }

        /// <summary>
        /// Draws one page: the three header lines, the column headings, then grid rows starting at
        /// fLinha until the page fills or the rows run out. Returns true only when rows remain, and
        /// false when the rows are finished or printing was cancelled.
        /// </summary>
        private bool ImpressaoPDF_Page(PdfPage page)
        {
            XStringFormat stringFormat = new XStringFormat();
            RectangleF area = new RectangleF(), celula = new RectangleF();
            int y = 0;
            int intervaloSeparador = 0;
            Action incIntervaloLinhas = new Action(() =>
            {
                intervaloSeparador++;
                if ((fIntervaloLinhas > 0) && (intervaloSeparador == fIntervaloLinhas))
                {
                    xCurrentG.DrawLine(
                      xLinhaSeparadora,
                      new PointF(0, celula.Bottom + DIF_TOP),
                      new PointF(area.Right - area.Left, celula.Bottom + DIF_TOP)
                      );
                    intervaloSeparador = 0;
                }
            });

            // y counts text lines, and y * fLinhaHeight gives a line's top edge.
            xCurrentG.DrawString(fLinha1, xTextFont, Brushes.Black,
                NewRectangle(0, y * fLinhaHeight, (float)page.Width, fLinhaHeight));

            // Right-aligned on the first header line: product name, version, the current date and
            // time, and the page number.
            String versao = String.Format("Garlavel - Gestão Comercial {0} - {1:dd/MM/yyyy - HH:mm} - Pág. {2}", fVersao, DateTime.Now, fPagina);
            stringFormat.Alignment = XStringAlignment.Far;
            area = new RectangleF(0, y * fLinhaHeight, (float)page.Width, fLinhaHeight);
            xCurrentG.DrawString(versao, xTextFont, XBrushes.Black, area, stringFormat);

            y = 1;
            area = NewRectangle(0, y * fLinhaHeight, (float)page.Width, fLinhaHeight);

            xCurrentG.DrawString(fLinha2, xTextFont, Brushes.Black, area);

            y = 2;
            area = NewRectangle(0, y * fLinhaHeight, (float)page.Width, fLinhaHeight);

            xCurrentG.DrawString(fLinha3, xTextFont, XBrushes.Black, area);

            // Separator drawn along the top of the third header line.
            xCurrentG.DrawLine(xLinhaSeparadora, new PointF(area.Left, area.Top), new PointF((area.Right - area.Left), area.Top));

            y = 3;

            // tab is the running x offset; each column starts where the previous one ended.
            float tab = 0;
            foreach (var col in fColunas1)
            {
                // Headings take their alignment from the header cell's inherited style.
                stringFormat.Alignment = getAlignX(col.Item1.HeaderCell.InheritedStyle.Alignment);
                celula = NewRectangle(tab, y * fLinhaHeight, col.Item2, fLinhaHeight);
                celula.Inflate(-MARGEM_COLUNA, 0);
                xCurrentG.DrawString(col.Item1.HeaderText, xTextFont, XBrushes.Black, celula, stringFormat);
                celula.Inflate(MARGEM_COLUNA, 0);

                tab += col.Item2;
            }

            // When there is a child grid, its headings go on a second row, starting at Tab_Grid2.
            if (fGrid2 != null)
            {
                y++;

                tab = Tab_Grid2;
                celula = new RectangleF();
                foreach (var col in fColunas2)
                {
                    stringFormat.Alignment = getAlignX(col.Item1.HeaderCell.InheritedStyle.Alignment);
                    celula = NewRectangle(tab, y * fLinhaHeight, col.Item2, fLinhaHeight);
                    celula.Inflate(-MARGEM_COLUNA, 0);
                    xCurrentG.DrawString(col.Item1.HeaderText, xTextFont, XBrushes.Black, celula, stringFormat);
                    celula.Inflate(MARGEM_COLUNA, 0);

                    tab += col.Item2;
                }
                y++;
            }


            // Leaves one blank line between the headings and the data.
            y++;

            // imprimir páginas enquanto as linhas não terminarem
            if (fLinha >= fLinhas - 1)
                return false;
            // Each pass prints one master row and then its child rows. The page bound y <
            // fLinhasPorPagina is checked only after the whole group has been drawn.
            do
            {
                // Checked before each master row; setting xErro here prevents the save step.
                if ((fStatus != null) && fStatus.Cancelada)
                {
                    xErro = true;
                    return false;
                }

                tab = 0;
                foreach (var col in fColunas1)
                {
                    stringFormat.Alignment = getAlignX(col.Item1.DefaultCellStyle.Alignment);

                    // FormattedValue applies the grid's own cell formatting to master values.
                    String linha = String.Format("{0}", this.fGrid1.Rows[fLinha].Cells[col.Item1.Name].FormattedValue);

                    celula = NewRectangle(tab, y * fLinhaHeight, col.Item2, fLinhaHeight);
                    celula.Inflate(-MARGEM_COLUNA, 0);
                    xCurrentG.DrawString(linha, xTextFont, XBrushes.Black, celula, stringFormat);
                    celula.Inflate(MARGEM_COLUNA, 0);

                    tab += col.Item2;
                }

                // Counts the master line for the separator interval.
                incIntervaloLinhas();

                if (fGrid2 != null)
                {
                    // Both grids must be bound to DataViews. The filter is the linking column, " =
                    // ", and the master row's value as text, for example "ID = 15", applied to the
                    // child grid's whole table.
                    DataRow[] r = ((DataView)this.fGrid2.DataSource).Table.Select(fCampoRelacao + " = " + ((DataView)this.fGrid1.DataSource)[fLinha][fCampoRelacao].ToString());

                    String linha = null;
                    for (int ln = 0; ln < r.Length; ln++)
                    {
                        // Counted before the child line is drawn, so a separator falls under the
                        // previously drawn cell.
                        incIntervaloLinhas();

                        y++;
                        tab = Tab_Grid2;
                        foreach (var col in fColunas2)
                        {
                            stringFormat.Alignment = getAlignX(col.Item1.DefaultCellStyle.Alignment);

                            // With no Format set, the raw value is converted with String.Format.
                            // Otherwise the format is applied to float, decimal, int, long and
                            // DateTime values, and any other type uses plain ToString.
                            if (String.IsNullOrEmpty(col.Item1.DefaultCellStyle.Format))
                            {
                                linha = String.Format("{0}", r[ln][col.Item1.DataPropertyName]);
                            }
                            else
                            {
                                string f = col.Item1.DefaultCellStyle.Format;
                                object d = r[ln][col.Item1.DataPropertyName];
                                if (d is float)
                                    linha = ((float)d).ToString(f);
                                else if (d is decimal)
                                    linha = ((decimal)d).ToString(f);
                                else if (d is int)
                                    linha = ((int)d).ToString(f);
                                else if (d is long)
                                    linha = ((long)d).ToString(f);
                                else if (d is DateTime)
                                    linha = ((DateTime)d).ToString(f);
                                else
                                    linha = d.ToString();
                            }
                            celula = new RectangleF(tab, y * fLinhaHeight, col.Item2, fLinhaHeight);
                            celula.Inflate(-MARGEM_COLUNA, 0);
                            xCurrentG.DrawString(linha, xTextFont, Brushes.Black, celula, stringFormat);
                            celula.Inflate(MARGEM_COLUNA, 0);

                            tab += col.Item2;
                        }
                    }
                }

                y++;
                // Advances the shared cursor so the next page, or the next pass, continues from
                // the following master row.
                fLinha++;

                // Stopping here after the last row means the loop in ImpressaoPDF adds no trailing
                // empty page.
                if (fLinha >= fLinhas - 1)
                    return false;

            } while (y < fLinhasPorPagina);

            // Progress is reported only when the page ends with rows still left to print.
            if (fStatus != null)
                fStatus.Atualizar(fPagina);

            return true;
        }

        /// <summary>
        /// Releases the pen created in BeginPrint, the font if one was set, and the progress
        /// window.
        /// </summary>
        void fPrinter_EndPrint(object sender, PrintEventArgs e)
        {
            fLinhaSeparadora.Dispose();
            fTextFont?.Dispose();
            if (fStatus != null)
            {
                fStatus.Dispose();
                fStatus = null;
            }
        }

        void fPrinter_BeginPrint(object sender, PrintEventArgs e)
        {
            fLinhaSeparadora = new Pen(Brushes.Black, 0.5f);
            // Page numbering restarts for each print job.
            fPagina = 0;
        }

        /// <summary>
        /// Maps a grid alignment by its enum name. "Center" is tested first, so MiddleCenter gives
        /// Center, MiddleRight gives Far, TopLeft gives Near, and NotSet falls through to Near.
        /// </summary>
        StringAlignment getAlign(DataGridViewContentAlignment align)
        {
            if (align.ToString().Contains("Center"))
                return StringAlignment.Center;
            else if (align.ToString().Contains("Left"))
                return StringAlignment.Near;
            else if (align.ToString().Contains("Right"))
                return StringAlignment.Far;
            return StringAlignment.Near;
        }

        /// <summary>
        /// Same name-based mapping as getAlign, but returns the PdfSharp alignment used for PDF
        /// drawing.
        /// </summary>
        XStringAlignment getAlignX(DataGridViewContentAlignment align)
        {
            if (align.ToString().Contains("Center"))
                return XStringAlignment.Center;
            else if (align.ToString().Contains("Left"))
                return XStringAlignment.Near;
            else if (align.ToString().Contains("Right"))
                return XStringAlignment.Far;
            return XStringAlignment.Near;
        }


        #endregion
    }
}
