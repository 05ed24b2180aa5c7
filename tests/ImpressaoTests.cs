/*
 * End-to-end tests that print DataGridView grids through GridImprimir and AxSSDBGrid grids through
 * GridImprimirSSDBGRID. Each test then extracts the resulting PDF's text with pdftotext and checks
 * that the header lines, page numbers and every row are present. Conduzir runs the print call
 * while a WinForms Timer fills in and closes the modal windows that the call opens. ImprimirCups
 * polls the cups-pdf output folder, ImprimirPdf gives a file name in the save window, and
 * Orientacao checks page sizes with pdfinfo. The constructor creates the placeholder DLL and shows
 * the host form, and Dispose removes both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AxSSDataWidgets_B;
using Xunit;

namespace Garlavel.Tests
{
    /// <summary>
    /// GridImprimir e GridImprimirSSDBGRID pela impressora "PDF" do CUPS (.ci/printer.sh) e pela "Garlavel PDF".
    /// Um Timer responde às janelas: FormImpressao, a de salvar, as mensagens e a de status.
    /// </summary>
    [Collection("Base")]
    public class ImpressaoTests : IDisposable
    {
        /// <summary>
        /// Must match the printer name that the test machine has installed, or ImprimirCups fails
        /// its first assertion.
        /// </summary>
        const string CUPS = "PDF";
        /// <summary>
        /// cups-pdf writes into a per-user folder, which ImprimirCups empties and then polls.
        /// </summary>
        static readonly string SaidaCups = Path.Combine("/var/spool/cups-pdf", Environment.UserName);

        /// <summary>
        /// Every grid built by the tests is added to this shown form, so each grid sits in a
        /// visible window while it is printed.
        /// </summary>
        readonly Form fTela = new Form();
        readonly HostInfo fHost;
        readonly string fPasta, fGarlavelPdf;

        /// <summary>GarlavelPDF.dll ao lado da base do host: FormImpressao mostra a "Garlavel PDF"</summary>
        public ImpressaoTests(BaseTeste baseTeste)
        {
            fHost = new HostInfo(baseTeste.Host());
            fPasta = baseTeste.Pasta;
            fGarlavelPdf = Path.Combine(fPasta, "GarlavelPDF.dll");
            // The file is written empty, because only its presence in the folder matters.
            File.WriteAllBytes(fGarlavelPdf, new byte[0]);
            fTela.Show();
        }

        public void Dispose()
        {
            fTela.Dispose();
            File.Delete(fGarlavelPdf);
        }

        [Fact]
        public void GridImprimir_CupsComDetalhe_TodasAsLinhasEmPaisagem()
        {
            // Each order i gets 1 + i % 2 detail rows: odd codes get two and even codes get one.
            // So 150 orders give 225 rows, with Qtd of 1.5 or 3.0.
            DataTable itens = new DataTable();
            itens.Columns.Add("Codigo", typeof(int));
            itens.Columns.Add("Produto", typeof(string));
            itens.Columns.Add("Qtd", typeof(decimal));
            for (int i = 1; i <= 150; i++)
                for (int j = 1; j <= 1 + i % 2; j++)
                    itens.Rows.Add(i, String.Format("Produto {0:000}-{1}", i, j), j * 1.5m);
            DataGridView detalhe = Grade(itens);
            detalhe.Columns["Qtd"].DefaultCellStyle.Format = "N2";

            // The wait ends on "Produto 150-1" because order 150 is even and that row is its only
            // detail line, the last one printed.
            string texto = ImprimirCups(() => new GridImprimir(fHost, Grade(Pedidos(150)), detalhe, "Codigo").Imprimir("Linha 1", "Linha 2", "Linha 3", "9.9"), true, "Produto 150-1");
            Conferir(texto, 150, "Cliente", "Produto", "Qtd");
            foreach (DataRow item in itens.Rows)
                Assert.Contains((string)item["Produto"], texto);
            // 3.0 formatted with the current culture's N2 shows that the detail column's format
            // reaches the printout.
            Assert.Contains(3m.ToString("N2"), texto);
        }

        [Fact]
        public void GridImprimir_GarlavelPdf_TodasAsLinhas()
        {
            DataGridView grade = Grade(Pedidos(200));
            string texto = ImprimirPdf(() => new GridImprimir(fHost, grade).Imprimir("Linha 1", "Linha 2", "Linha 3", "9.9"), false, 200);
            Conferir(texto, 200, "Codigo", "Cliente", "Valor");
        }

        [Fact]
        public void GridImprimirSSDBGRID_Cups_TodasAsLinhas()
        {
            AxSSDBGrid grade = Sheridan(180);
            string texto = ImprimirCups(() => new GridImprimirSSDBGRID(fHost, grade).Imprimir("Linha 1", "Linha 2", "Linha 3", "9.9"), false, "Cliente 180");
            Conferir(texto, 180, "Código", "Cliente", "Valor");
        }

        [Fact]
        public void GridImprimirSSDBGRID_GarlavelPdf_EmPaisagem()
        {
            AxSSDBGrid grade = Sheridan(180);
            string texto = ImprimirPdf(() => new GridImprimirSSDBGRID(fHost, grade).Imprimir("Linha 1", "Linha 2", "Linha 3", "9.9"), true, 180);
            Conferir(texto, 180, "Código", "Cliente", "Valor");
        }

        [Fact]
        public void GridImprimirSSDBGRID_CancelarNoStatus_NaoSalva()
        {
            // 20000 rows keep the printing busy long enough for the status window to appear and
            // receive the Cancel click.
            AxSSDBGrid grade = Sheridan(20000);
            FormImpressao.MostrarImpressoraPDF = true;
            // No file name is given and Cancel is clicked in the status window. Conduzir returning
            // false means the save window never opened.
            Assert.False(Conduzir(() => new GridImprimirSSDBGRID(fHost, grade).Imprimir("", "", "", ""), "Garlavel PDF", false, null, true));
            Assert.Empty(Application.OpenForms.OfType<FormImpressaoStatus>());
        }

        [Fact]
        public void GradeSemLinhas_ImprimeSoOCabecalho()
        {
            // With zero rows, ImprimirPdf's separator range becomes 0 minus the page count up to
            // 0, so only the header lines are allowed.
            Assert.Contains("Cliente", ImprimirPdf(() => new GridImprimir(fHost, Grade(Pedidos(0))).Imprimir("Linha 1", "", "", ""), false, 0));
            Assert.Contains("Cliente", ImprimirPdf(() => new GridImprimirSSDBGRID(fHost, Sheridan(0)).Imprimir("Linha 1", "", "", ""), false, 0));
            Assert.Contains("Linha 1", ImprimirCups(() => new GridImprimirSSDBGRID(fHost, Sheridan(0)).Imprimir("Linha 1", "", "", ""), false, "Cliente"));
        }

        [Fact]
        public void MesmoObjeto_ImprimeDeNovoIgual()
        {
            var grid = new GridImprimir(fHost, Grade(Pedidos(100)));
            var sheridan = new GridImprimirSSDBGRID(fHost, Sheridan(100));
            // The same two printer objects are used for every call, so each evaluation prints a
            // second time with whatever state the first run left.
            Func<string> imprimir = () => ImprimirCups(() => grid.Imprimir("", "", "", ""), false, "Cliente 100")
                + ImprimirPdf(() => sheridan.Imprimir("", "", "", ""), false, 100)
                + ImprimirCups(() => sheridan.Imprimir("", "", "", ""), false, "Cliente 100");
            // Both sides run the three prints in full, and the counts of "Cliente" must agree
            // between the two runs.
            Assert.Equal(Regex.Matches(imprimir(), "Cliente").Count, Regex.Matches(imprimir(), "Cliente").Count);
        }

        #region Apoio

        static DataTable Pedidos(int linhas)
        {
            DataTable t = new DataTable();
            t.Columns.Add("Codigo", typeof(int));
            t.Columns.Add("Cliente", typeof(string));
            t.Columns.Add("Valor", typeof(decimal));
            for (int i = 1; i <= linhas; i++)
                t.Rows.Add(i, String.Format("Cliente {0:000}", i), i * 10);
            return t;
        }

        DataGridView Grade(DataTable tabela)
        {
            // AllowUserToAddRows is off so the grid has no trailing blank row, and only the
            // table's rows are counted.
            DataGridView grade = new DataGridView { AllowUserToAddRows = false, Text = "Pedidos" };
            fTela.Controls.Add(grade);
            grade.DataSource = new DataView(tabela);
            return grade;
        }

        AxSSDBGrid Sheridan(int linhas)
        {
            AxSSDBGrid grade = new AxSSDBGrid { Text = "Pedidos" };
            string[] titulos = { "Código", "Cliente", "Valor" };
            for (int c = 0; c < titulos.Length; c++)
                grade.Columns.Add(c).Caption = titulos[c];
            for (int i = 1; i <= linhas; i++)
                grade.AddItem(String.Format("{0}\tCliente {0:000}\t{1}", i, i * 10));
            fTela.Controls.Add(grade);
            return grade;
        }

        /// <summary>As três linhas, o cabeçalho da página, os títulos e todas as linhas, em várias páginas</summary>
        static void Conferir(string texto, int linhas, params string[] titulos)
        {
            // "Pág. 3" requires at least three pages. The title line carries the version "9.9"
            // that the tests pass as the fourth argument to Imprimir.
            foreach (string s in new[] { "Linha 1", "Linha 2", "Linha 3", "Garlavel - Gestão Comercial 9.9", "Pág. 3" }.Concat(titulos))
                Assert.Contains(s, texto);
            // Rows are checked by their zero-padded "Cliente NNN" text, the same format that
            // Pedidos and Sheridan produce.
            for (int i = 1; i <= linhas; i++)
                Assert.Contains(String.Format("Cliente {0:000}", i), texto);
        }

        /// <summary>Pela impressora do CUPS; devolve o texto do PDF que o cups-pdf gravou</summary>
        string ImprimirCups(Action imprimir, bool paisagem, string ultima)
        {
            Assert.Contains(CUPS, PrinterSettings.InstalledPrinters.Cast<string>()); // .ci/printer.sh
            Directory.CreateDirectory(SaidaCups);
            // Old PDFs are deleted so that the poll below can only find output from this print.
            foreach (string f in Directory.GetFiles(SaidaCups, "*.pdf"))
                File.Delete(f);
            // No file name is passed: CUPS output does not go through the save window, and if that
            // window opens, the timer cancels it.
            Conduzir(imprimir, CUPS, paisagem, null, false);
            Assert.Empty(Application.OpenForms.OfType<FormImpressaoStatus>());

            // Up to 600 polls of 100 ms, about 60 seconds, before giving up.
            for (int espera = 0; espera < 600; espera++)
            {
                foreach (string f in Directory.GetFiles(SaidaCups, "*.pdf"))
                {
                    string texto = Rodar("pdftotext", "\"" + f + "\" -");
                    // A file counts only once it contains the expected last row and ends with
                    // %%EOF, so a PDF still being written is skipped.
                    if (texto.Contains(ultima) && File.ReadAllText(f).TrimEnd().EndsWith("%%EOF"))
                    {
                        Orientacao(f, paisagem);
                        return texto;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("O cups-pdf não gravou o PDF em " + SaidaCups);
        }

        /// <summary>Pela "Garlavel PDF"; confere as linhas separadoras (a cada 5) e devolve o texto do PDF</summary>
        string ImprimirPdf(Action imprimir, bool paisagem, int linhasImpressas)
        {
            // A fresh GUID name in the test folder keeps runs from reading each other's files.
            string arquivo = Path.Combine(fPasta, Guid.NewGuid().ToString("N") + ".pdf");
            FormImpressao.MostrarImpressoraPDF = true;
            // The save window must open here, otherwise the file would never be written.
            Assert.True(Conduzir(imprimir, "Garlavel PDF", paisagem, arquivo, false));
            Assert.Empty(Application.OpenForms.OfType<FormImpressaoStatus>());
            Orientacao(arquivo, paisagem);

            // Uma linha no cabeçalho de cada página e uma a cada 5 linhas (a contagem recomeça em cada página)
            string pdf = File.ReadAllText(arquivo);
            // The trailing space stops "/Type /Pages" from being counted as a page.
            int paginas = Regex.Matches(pdf, "/Type /Page ").Count;
            // Each " l S" stroke is a drawn line. Taking one header line per page away leaves the
            // separators, which number between N/5 − pages and N/5 because the count restarts on
            // each page. For example, 200 rows on 5 pages must give 35 to 40.
            Assert.InRange(Regex.Matches(pdf, " l S\n").Count - paginas, linhasImpressas / 5 - paginas, linhasImpressas / 5);
            string texto = Rodar("pdftotext", "\"" + arquivo + "\" -");
            File.Delete(arquivo);
            return texto;
        }

        /// <summary>Todas as páginas A4 (em pontos), deitadas ou em pé, sem rotação</summary>
        static void Orientacao(string arquivo, bool paisagem)
        {
            // -l 99 makes pdfinfo report a size line for each page up to page 99, not just the
            // first.
            string info = Rodar("pdfinfo", "-l 99 \"" + arquivo + "\"");
            // Only the integer parts of width and height are captured, since A4 is fractional in
            // points.
            MatchCollection paginas = Regex.Matches(info, @"size:\s+(\d+)[.\d]* x (\d+)[.\d]* pts");
            Assert.NotEmpty(paginas);
            foreach (Match m in paginas)
                Assert.Equal(paisagem ? "841x595" : "595x841", m.Groups[1].Value + "x" + m.Groups[2].Value.Replace("842", "841"));
            // Any page reporting a non-zero rotation fails, so orientation must come from the page
            // size alone.
            Assert.DoesNotMatch(@"rot:\s+[1-9]", info);
        }

        /// <summary>
        /// Roda a impressão com um Timer que escolhe a impressora, a orientação e 5 linhas em FormImpressao,
        /// dá o arquivo na janela de salvar (sem arquivo, a cancela), responde "No"/"OK" às mensagens e,
        /// se pedido, clica Cancelar no status. Devolve se a janela de salvar abriu.
        /// </summary>
        static bool Conduzir(Action imprimir, string impressora, bool paisagem, string arquivo, bool cancelar)
        {
            // Set when the save window is seen, and returned to the caller.
            bool salvar = false;
            // A WinForms Timer ticks on the UI thread through the message loop that the modal
            // windows opened by imprimir keep running. This is what lets the handler reach those
            // windows.
            using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                // Guards against setting up FormImpressao again on later ticks while it is still
                // visible.
                bool escolheu = false;
                timer.Tick += (s, e) =>
                {
                    // The open forms are copied into an array first, because clicking buttons can
                    // close forms while the loop runs.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray())
                    {
                        List<Control> c = Telas.Todos(f).ToList();
                        Func<string, Control> nome = n => c.First(x => x.Name == n);
                        Func<string, Button> botao = t => c.OfType<Button>().First(x => x.Text == t);
                        // Searches every ListView on the form for an item whose text equals the
                        // printer name. It is null when the form has no such item.
                        ListViewItem item = c.OfType<ListView>().SelectMany(l => l.Items.Cast<ListViewItem>()).FirstOrDefault(i => i.Text == impressora);
                        if (f is FormImpressao && item != null && !escolheu)
                        {
                            escolheu = true;
                            item.Selected = true;
                            ((RadioButton)nome("opPaisagem")).Checked = paisagem;
                            ((RadioButton)nome("opRetrato")).Checked = !paisagem;
                            nome("textoLinhas").Text = "5";
                            ((Button)nome("botaoImprimir")).PerformClick();
                        }
                        else if (f is FormImpressaoStatus && cancelar)
                            ((Button)nome("botaoCancelar")).PerformClick();
                        else if (f.GetType().Name == "DialogForm")
                        {
                            salvar = true;
                            // The ComboBox whose text has no "*." pattern is taken to be the file
                            // name box, not the file type filter.
                            c.OfType<ComboBox>().First(x => x.GetType() == typeof(ComboBox) && !x.Text.Contains("*.")).Text = arquivo;
                            // A null file name clicks Cancel, so the save window is dismissed
                            // without writing anything.
                            botao(arquivo == null ? "Cancel" : "Save").PerformClick();
                        }
                        else if (f.GetType().Name == "MessageBoxForm")
                            c.OfType<Button>().First(x => x.Text == "No" || x.Text == "OK").PerformClick();
                    }
                };
                timer.Start();
                // The finally block resets MostrarImpressoraPDF even when printing throws, so the
                // flag does not carry over to the next test.
                try
                {
                    imprimir();
                }
                finally
                {
                    FormImpressao.MostrarImpressoraPDF = false;
                }
            }
            return salvar;
        }

        static string Rodar(string programa, string argumentos)
        {
            // Output redirection needs UseShellExecute set to false.
            ProcessStartInfo psi = new ProcessStartInfo(programa, argumentos) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                // The output is read to the end before WaitForExit, so a full pipe cannot leave
                // the child blocked while this code waits for it.
                string saida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return saida;
            }
        }

        #endregion
    }
}
