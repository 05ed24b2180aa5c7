/*
 * Prints one grid, optionally with a linked second grid, page by page from a PrintDocument
 * PrintPage handler. The first call measures the font and the page and sets the state that fields
 * keep between calls. Each call then draws a three-line header, the column titles and as many
 * fGrid1 rows as fit, each followed by its fGrid2 rows found through fCampoRelacao. It sets
 * HasMorePages to ask for another page.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;


namespace Garlavel
{
    public partial class GridImprimir
    {
        #region Impressão na impressora

        /// <summary>
        /// Imprime uma página: as três linhas do cabeçalho, os títulos das colunas e as linhas
        /// de fGrid1 (com as de fGrid2 relacionadas por fCampoRelacao) que couberem nela.
        /// </summary>
        void fPrinter_PrintPage(object sender, PrintPageEventArgs e)
        {
            StringFormat stringFormat = new StringFormat();
            RectangleF area = new RectangleF(), celula = new RectangleF();
            int y = 0;
            int intervaloSeparador = 0;

            // Em pontos: na impressora, o Mono (libgdiplus) só põe o texto no lugar nessa unidade,
            // e não troca largura e altura de PageBounds na orientação paisagem
            e.Graphics.PageUnit = GraphicsUnit.Point;
            // PageBounds is in hundredths of an inch and a point is 1/72 inch, hence 0.72: an 850
            // x 1100 Letter page becomes 612 x 792 points.
            SizeF pagina = new SizeF(e.PageBounds.Width * 0.72f, e.PageBounds.Height * 0.72f);
            if (e.PageSettings.Landscape && pagina.Width < pagina.Height)
                pagina = new SizeF(pagina.Height, pagina.Width);

            // fPagina and fLinha survive between calls; only the first page sets the font, line
            // height and page counts.
            fPagina++;
            if (fPagina == 1)
            {
                fTextFont = new Font("Times New Roman", 9.5f);
                SizeF sizef = e.Graphics.MeasureString("X", fTextFont);
                fLinhaHeight = sizef.Height;
                fLarguraPagina = pagina.Width;
                // Example: height 792, top margin 100 (72 points) and an 11-point line give (792 +
                // 144) / 14 = 66; the cap below is 792 / 11 = 72, so 66 stays.
                fLinhasPorPagina = (int)((pagina.Height + (e.MarginBounds.Top * 0.72f * 2)) / (fLinhaHeight + 3));
                // A última linha tem de caber na página (em paisagem, a conta acima passa dela)
                fLinhasPorPagina = Math.Min(fLinhasPorPagina, (int)(pagina.Height / fLinhaHeight));

                fLinhas = fGrid1.Rows.Count + 1;

                AjustarColunas();

                fLinha = 0;
                // Only an estimate for the progress form, allowing 4 header lines per page: 200
                // rows give 201 / 62 = 3 pages, enough to show it.
                fPaginas = fLinhas / (fLinhasPorPagina - 4);

                if (fPaginas > 2 && fStatus == null)
                {
                    fStatus = new FormImpressaoStatus();
                    fStatus.Mostrar(fPaginas);
                }
            }

            // Cabeçalho da página
            area = new RectangleF(0, y * fLinhaHeight, pagina.Width, fLinhaHeight);
            e.Graphics.DrawString(fLinha1, fTextFont, Brushes.Black, area);

            String versao = String.Format("Garlavel - Gestão Comercial {0} - {1:dd/MM/yyyy - HH:mm} - Pág. {2}", fVersao, DateTime.Now, fPagina);
            stringFormat.Alignment = StringAlignment.Far;
            e.Graphics.DrawString(versao, fTextFont, Brushes.Black, area, stringFormat);

            y = 1;
            area = new RectangleF(0, y * fLinhaHeight, pagina.Width, fLinhaHeight);
            e.Graphics.DrawString(fLinha2, fTextFont, Brushes.Black, area);

            y = 2;
            area = new RectangleF(0, y * fLinhaHeight, pagina.Width, fLinhaHeight);
            e.Graphics.DrawString(fLinha3, fTextFont, Brushes.Black, area);

            // Drawn along the top of the third header line, across the full width since area.Left
            // is 0.
            e.Graphics.DrawLine(fLinhaSeparadora, new PointF(area.Left, area.Top), new PointF((area.Right - area.Left), area.Top));

            // Títulos das colunas
            y = 3;
            float tab = 0;
            foreach (var col in fColunas1)
            {
                stringFormat.Alignment = getAlign(col.Item1.HeaderCell.InheritedStyle.Alignment);
                DesenharCelula(e.Graphics, col.Item1.HeaderText, tab, y, col.Item2, stringFormat);
                tab += col.Item2;
            }

            if (fGrid2 != null)
            {
                y++;
                tab = Tab_Grid2;
                foreach (var col in fColunas2)
                {
                    stringFormat.Alignment = getAlign(col.Item1.HeaderCell.InheritedStyle.Alignment);
                    DesenharCelula(e.Graphics, col.Item1.HeaderText, tab, y, col.Item2, stringFormat);
                    tab += col.Item2;
                }
                y++;
            }

            y++;
            int primeiraLinha = y;

            // Linhas, enquanto couberem na página
            while (fLinha < fLinhas - 1)
            {
                if ((fStatus != null) && fStatus.Cancelada)
                {
                    e.Cancel = true;
                    e.HasMorePages = false;
                    return;
                }

                DataRow[] r = new DataRow[0];
                if (fGrid2 != null)
                    r = ((DataView)this.fGrid2.DataSource).Table.Select(fCampoRelacao + " = " + ((DataView)this.fGrid1.DataSource)[fLinha][fCampoRelacao].ToString());

                // A linha e as suas relacionadas vão juntas para a próxima página, se não couberem nesta
                if ((y >= fLinhasPorPagina) || ((y > primeiraLinha) && (y + r.Length >= fLinhasPorPagina)))
                {
                    if (fStatus != null)
                        fStatus.Atualizar(fPagina);
                    e.HasMorePages = true;
                    return;
                }

                tab = 0;
                foreach (var col in fColunas1)
                {
                    stringFormat.Alignment = getAlign(col.Item1.DefaultCellStyle.Alignment);
                    // Main rows use the grid's FormattedValue, looked up by column name. Related
                    // rows come straight from the DataTable and go through TextoCelula.
                    String linha = String.Format("{0}", this.fGrid1.Rows[fLinha].Cells[col.Item1.Name].FormattedValue);
                    celula = DesenharCelula(e.Graphics, linha, tab, y, col.Item2, stringFormat);
                    tab += col.Item2;
                }

                SeparadorIntervalo(e.Graphics, ref intervaloSeparador, celula);

                for (int ln = 0; ln < r.Length; ln++)
                {
                    y++;
                    tab = Tab_Grid2;
                    foreach (var col in fColunas2)
                    {
                        stringFormat.Alignment = getAlign(col.Item1.DefaultCellStyle.Alignment);
                        celula = DesenharCelula(e.Graphics, TextoCelula(col.Item1, r[ln]), tab, y, col.Item2, stringFormat);
                        tab += col.Item2;
                    }

                    SeparadorIntervalo(e.Graphics, ref intervaloSeparador, celula);
                }

                y++;
                fLinha++;
            }

            e.HasMorePages = false;
        }

        /// <summary>
        /// Escreve o texto na célula da linha y, descontadas as margens da coluna; devolve a célula inteira
        /// </summary>
        RectangleF DesenharCelula(Graphics g, string texto, float tab, int y, float largura, StringFormat stringFormat)
        {
            // Example: tab 100, width 80 and a margin of 2 put the text in 102 to 178, but the
            // returned cell spans 100 to 180 for the separator.
            RectangleF celula = new RectangleF(tab, y * fLinhaHeight, largura, fLinhaHeight);
            celula.Inflate(-MARGEM_COLUNA, 0);
            g.DrawString(texto, fTextFont, Brushes.Black, celula, stringFormat);
            celula.Inflate(MARGEM_COLUNA, 0);
            return celula;
        }

        /// <summary>
        /// Traça a linha separadora abaixo da célula a cada fIntervaloLinhas linhas
        /// </summary>
        void SeparadorIntervalo(Graphics g, ref int intervaloSeparador, RectangleF celula)
        {
            // The counter is local to one page, so it restarts at 0 each page and counts main and
            // related lines alike. With fIntervaloLinhas 3 a line goes under every third printed
            // line; 0 turns the lines off.
            intervaloSeparador++;
            if ((fIntervaloLinhas > 0) && (intervaloSeparador == fIntervaloLinhas))
            {
                g.DrawLine(fLinhaSeparadora, new PointF(0, celula.Bottom), new PointF(fLarguraPagina, celula.Bottom));
                intervaloSeparador = 0;
            }
        }

        /// <summary>
        /// Texto de um campo da linha relacionada (fGrid2), no formato da coluna
        /// </summary>
        static string TextoCelula(DataGridViewColumn coluna, DataRow row)
        {
            object d = row[coluna.DataPropertyName];
            string f = coluna.DefaultCellStyle.Format;
            // A null format or a value that isn't IFormattable falls back to String.Format, which
            // gives empty text for DBNull. Otherwise, e.g. a decimal with N2 is formatted in the
            // current culture, as the provider is null.
            if (String.IsNullOrEmpty(f) || !(d is IFormattable))
                return String.Format("{0}", d);
            return ((IFormattable)d).ToString(f, null);
        }

        #endregion
    }
}
