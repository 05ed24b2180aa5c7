/*
 * Drives, through xUnit, the Garlavel screens and helpers built on the ActiveX-style controls
 * (command bars, grids, list views, push buttons), sharing the Base collection fixture for its
 * temporary folder and database host. Form tests run inside NaTela on an STA thread. Modal dialogs
 * are scripted by Passos, whose Timer ticks run one step function after another while the dialog's
 * own message loop is running. Exceptions raised in ticks, delayed clicks or the thread are parked
 * in the static fErro and rethrown by Repassar on the calling thread, so a failing step becomes
 * the test's failure. The other tests call the controls directly and check state, written files or
 * painted pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AxSSDataWidgets_B;
using AxXtremeCommandBars;
using AxXtremeSuiteControls;
using XtremeCommandBars;
using Xunit;

namespace Garlavel.Tests
{
    // As telas e classes que usam os substitutos dos ActiveX (stubs/ActiveX).
    [Collection("Base")]
    public class ActiveXTests
    {
        /// <summary>
        /// Used by the ClassOrdemGrids test to empty the shared tables and to build a host that
        /// points at the fixture's server.
        /// </summary>
        readonly BaseTeste fBase;
        /// <summary>
        /// The fixture's temporary folder, shared by every test in the collection. Export files are
        /// written here under fixed names, and the asserts check for leftover files here.
        /// </summary>
        readonly string fPasta;

        public ActiveXTests(BaseTeste baseTeste)
        {
            fBase = baseTeste;
            fPasta = baseTeste.Pasta;
        }

        /// <summary>
        /// A minimal ExConsulta with its own AxCommandBars, so the menu built by OnMenu has a bar
        /// the test can reach. It also records what reaches OnExecutar.
        /// </summary>
        public class Consulta : ExConsulta
        {
            public readonly AxCommandBars Barra = new AxCommandBars();
            public string Executado;

            public Consulta()
            {
                Controls.Add(Barra);
                // Fills the bar created above with the menu items, using the icons from
                // Repositorio.Current. The Favoritos (503) and Start (508) buttons the test looks
                // up come from here.
                OnMenu(Barra, Repositorio.Current.Icons);
            }

            /// <summary>
            /// Overwritten on every call, so after a run of Executar calls it holds only the last
            /// string that got through to OnExecutar.
            /// </summary>
            protected override void OnExecutar(string parametros) { Executado = parametros; }
        }

        #region Apoio

        // Roda numa thread de interface (STA) e repassa a exceção dela.
        static void NaTela(Action acao)
        {
            // An exception thrown on this thread would not fail the xUnit test, so it is stored in
            // fErro and rethrown after Join.
            var thread = new Thread(() => { try { acao(); } catch (Exception e) { fErro = e; } });
            // Windows Forms dialogs and the controls hosted here expect a single-threaded
            // apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Two minutes is the outer cap, so a dialog that never closes fails the test with this
            // message instead of hanging the run. Passos' own 30-second check normally trips
            // first.
            Assert.True(thread.Join(120000), "a tela não terminou");
            // Rethrows whatever the UI thread stored, including errors from Passos steps that
            // closed the windows.
            Repassar();
        }

        // Chama abrir (modal) e, a cada tique de um Timer, tenta o passo da vez até ele dar true; um erro fecha as janelas.
        // O passo que abre outro diálogo modal clica com Clicar.
        static void Passos(Action abrir, params Func<bool>[] passos)
        {
            // Index of the next step. It advances only when a step returns true, so a step that
            // returns false (for example Responder before its dialog has opened) is simply retried
            // on the next tick, 50 ms later.
            int passo = 0;
            // One 30-second budget for the whole sequence, not per step.
            DateTime limite = DateTime.Now.AddSeconds(30);
            // A Windows Forms Timer ticks through the message loop of the thread that started it,
            // so it keeps firing while abrir() sits in a modal dialog's loop. Disposing it at the
            // end of the using block stops it.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    try
                    {
                        // Checked first so an error stored by a Clicar callback on an earlier tick
                        // ends the sequence before the next step runs.
                        Repassar();
                        // Once every step has run, ticks only do the timeout check below.
                        if (passo < passos.Length && passos[passo]()) passo++;
                        // Still checked after the last step, so a dialog that stays open fails
                        // too. The message gives the index of the step that was stuck.
                        if (DateTime.Now > limite) throw new TimeoutException("passo " + passo);
                    }
                    catch (Exception ex)
                    {
                        timer.Stop();
                        fErro = ex;
                        // Closes forms newest first, so the innermost modal dialog unwinds before
                        // its owner. abrir() then returns, and the error stays in fErro for
                        // Repassar.
                        foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.Close();
                    }
                };
                timer.Start();
                // Blocks until the modal form closes. All steps run inside this call, driven by
                // the timer.
                abrir();
            }
            Repassar();
            // Catches a dialog that closed before every step had run, which leaves no stored
            // error.
            Assert.Equal(passos.Length, passo);
        }

        /// <summary>
        /// One static slot shared by NaTela, Passos, Clicar and Repassar. Only the last stored
        /// exception survives, and Repassar clears it.
        /// </summary>
        static Exception fErro;

        static void Repassar()
        {
            Exception erro = fErro;
            fErro = null;
            // Wrapped in a new Exception with the original as InnerException, so the throw carries
            // this thread's stack while the original's stays readable.
            if (erro != null) throw new Exception(erro.Message, erro);
        }

        // Clica depois do tique, para o Timer seguir enquanto o clique abre um diálogo modal.
        static void Clicar(Button botao) => botao.BeginInvoke((Action)(() => { try { botao.PerformClick(); } catch (Exception e) { fErro = e; } }));

        // O controle pelo nome ou pelo texto.
        static T Ache<T>(Control pai, string nome) where T : Control => Telas.Todos(pai).OfType<T>().First(c => c.Name == nome || c.Text == nome);

        // Responde a mensagem (conferindo o texto) ou a janela de salvar do Mono, se aberta.
        static bool Responder(string tipo, string botao, string texto = null, string arquivo = null)
        {
            // LastOrDefault picks the most recently opened form of that type name, which is the
            // topmost dialog. Returning false while none is open lets Passos retry on the next
            // tick.
            Form dialogo = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == tipo);
            if (dialogo == null) return false;
            // The message text is read from the form's private msgbox_text field by reflection.
            // Only MessageBoxForm calls pass a text.
            if (texto != null) Assert.Equal(texto, dialogo.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialogo));
            // The file name goes into the dialog's editable (DropDown-style) combo, which is the
            // only combo this picks; Single-style combos are skipped.
            if (arquivo != null) Telas.Todos(dialogo).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = arquivo;
            Ache<Button>(dialogo, botao).PerformClick();
            return true;
        }

        /// <summary>
        /// Single throws when the bar has no item with that id, or more than one.
        /// </summary>
        static CommandBarControl Botao(AxCommandBars barra, int id) => barra.Items.OfType<CommandBarControl>().Single(b => b.Id == id);

        static AxSSDBGrid Grade(params string[] colunas)
        {
            var grade = new AxSSDBGrid { Size = new Size(400, 120) };
            // Columns are added at indexes 0, 1, 2… in the order of the captions. The tests later
            // address them by these indexes.
            for (int c = 0; c < colunas.Length; c++) grade.Columns.Add(c).Caption = colunas[c];
            return grade;
        }

        #endregion

        /// <summary>
        /// Runs twice: true switches the form to HTML before confirming, and false switches back to
        /// Excel.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FormExportarExcelHml_EscolheEExporta(bool html)
        {
            string arquivo = Path.Combine(fPasta, html ? "vendas.html" : "vendas.xls");
            NaTela(() =>
            {
                var grid = new DataGridView { Parent = new Form { Text = "Vendas" } };
                grid.Columns.Add("produto", "Produto");
                grid.Rows.Add("Parafuso");
                // Only DbArquivo is set on the host, pointing into the fixture folder; no server
                // settings are given.
                var form = new FormExportarExcelHml(new HostInfo(new HostTeste { DbArquivo = Path.Combine(fPasta, "Garlavel.mdb") }));
                // Step one checks and drives the form, step two fills and confirms the save
                // dialog, and step three answers No to the message box that follows.
                Passos(() => form.Exportar("Vendas", null, grid),
                    () =>
                    {
                        var barra = Ache<AxCommandBars>(form, "axCommandBars");
                        Func<string, bool> visivel = nome => Ache<Control>(form, nome).Visible;
                        // The form opens with button 84 checked and the Excel picture and label
                        // showing.
                        Assert.True(Botao(barra, 84).Checked && visivel("pictureExcel") && visivel("labelExcel"));
                        Botao(barra, 83).PerformClick();
                        // Buttons 83 and 84 behave as a radio pair: checking one clears the other,
                        // and the visible picture and label follow.
                        Assert.True(Botao(barra, 83).Checked && !Botao(barra, 84).Checked);
                        Assert.True(visivel("pictureHtml") && visivel("labelHtml") && !visivel("pictureExcel"));
                        if (!html) Botao(barra, 84).PerformClick();
                        // Clicar instead of PerformClick, because Confirmar opens the modal save
                        // dialog, and a direct click would block this tick so later steps never
                        // ran.
                        Clicar(Ache<AxPushButton>(form, "Confirmar"));
                        return true;
                    },
                    () => Responder("DialogForm", "Save", null, arquivo),
                    () => Responder("MessageBoxForm", "No"));
                // The form ends with OK even in the Excel run, where no file is written.
                Assert.Equal(DialogResult.OK, form.DialogResult);
            });
            if (html)
                Assert.Matches("<table.*<td.*Produto.*<td.*Parafuso", File.ReadAllText(arquivo));
            else
                Assert.False(File.Exists(arquivo)); // GridExportarXls não consegue abrir o Excel aqui
        }

        [Fact]
        public void FormImpressao_ListaOrientaLinhasEAvisa()
        {
            NaTela(() =>
            {
                var form = new FormImpressao();
                DialogResult resultado = DialogResult.None;
                Passos(() => resultado = form.ShowDialog(),
                    () =>
                    {
                        var lista = Ache<AxListView>(form, "listImpressoras");
                        // The list view's items are 1-based (1..Count). They must match the
                        // installed printers, in the same order.
                        Assert.Equal(PrinterSettings.InstalledPrinters.Cast<string>(), Enumerable.Range(1, lista.ListItems.Count).Select(i => lista.ListItems[i].Text));
                        AxRadioButton retrato = Ache<AxRadioButton>(form, "Retrato"), paisagem = Ache<AxRadioButton>(form, "Paisagem");
                        // Retrato is the default orientation.
                        Assert.True(retrato.Value && !paisagem.Value);
                        paisagem.PerformClick();
                        Assert.True(paisagem.Value && !retrato.Value);
                        Ache<Control>(form, "textoLinhas").Text = "5";
                        // With every printer deselected, Imprimir has nothing to print to and
                        // shows a warning instead of closing.
                        for (int i = 1; i <= lista.ListItems.Count; i++) lista.ListItems[i].Selected = false;
                        // Delayed click, since the warning is a modal message box that the next
                        // step must answer.
                        Clicar(Ache<AxPushButton>(form, "Imprimir"));
                        return true;
                    },
                    () => Responder("MessageBoxForm", "OK", "Nenhuma impressora selecionada!"),
                    () =>
                    {
                        // After the warning the form is still open. The chosen orientation and the
                        // line interval of 5 are kept, and PrinterName stays null.
                        Assert.True(form.Landscape && form.IntervaloLinhas == 5 && form.PrinterName == null && form.Visible);
                        // A direct click is fine here, because Cancelar closes the form instead of
                        // opening a dialog.
                        Ache<AxPushButton>(form, "Cancelar").PerformClick();
                        return true;
                    });
                Assert.Equal(DialogResult.Cancel, resultado);
            });
        }

        [Fact]
        public void FormImpressao_SemImpressoraMarcaPdfELinhasNaoNumericas()
        {
            NaTela(() =>
            {
                // A static switch, set before the form is built so the PDF checkbox it checks
                // below is there.
                FormImpressao.MostrarImpressoraPDF = true;
                var form = new FormImpressao();
                try
                {
                    Passos(() => form.ShowDialog(),
                        () =>
                        {
                            var lista = Ache<AxListView>(form, "listImpressoras");
                            for (int i = 1; i <= lista.ListItems.Count; i++) lista.ListItems[i].Selected = false;
                            Ache<CheckBox>(form, "ckGarlavelPDF").Checked = true;
                            Ache<Control>(form, "textoLinhas").Text = "abc";
                            // No dialog is expected here: with the PDF box ticked, Imprimir closes
                            // the form, so a direct click ends ShowDialog and Passos.
                            Ache<AxPushButton>(form, "Imprimir").PerformClick();
                            return true;
                        });
                }
                finally
                {
                    // Reset in finally because the flag is static and would otherwise carry into
                    // later FormImpressao tests.
                    FormImpressao.MostrarImpressoraPDF = false;
                }
                // The non-numeric interval "abc" comes back as 0, not as an error.
                Assert.True(form.DialogResult == DialogResult.OK && form.IsPDFPrinter && form.IntervaloLinhas == 0);
            });
        }

        [Fact]
        public void FormImpressaoStatus_ProgressoECancelar()
        {
            NaTela(() =>
            {
                var status = new FormImpressaoStatus();
                status.Mostrar(10);
                status.Atualizar(4);
                var barra = Ache<AxProgressBar>(status, "progressBar1");
                // Expects Min 0, Max 10 set by Mostrar, Value 4 from Atualizar, and the label text
                // "Imprimindo 4/10".
                Assert.Equal("0 10 4 Imprimindo 4/10", String.Join(" ", barra.Min, barra.Max, barra.Value, Ache<Label>(status, "label1").Text));
                status.Atualizar(12);
                status.DrawToBitmap(new Bitmap(status.Width, status.Height), new Rectangle(Point.Empty, status.Size)); // pinta pictureImpressao
                // Atualizar(12) goes past the maximum; the bar holds at Max (10), and the job is
                // not marked as cancelled.
                Assert.True(barra.Value == 10 && !status.Cancelada);
                Ache<AxPushButton>(status, "Cancelar").PerformClick();
                // Only the Cancelar click sets Cancelada.
                Assert.True(status.Cancelada);
                status.Ocultar();
            });
        }

        [Fact]
        public void ExConsulta_FavoritosStartIdEOutros()
        {
            // Built on the test thread without NaTela; no dialog is shown.
            var consulta = new Consulta();
            var eventos = new List<string>();
            consulta.FavoritosChecked += (id, marcado) => eventos.Add(id + ":" + marcado);
            consulta.StartChecked += (id, marcado) => eventos.Add(id + ":" + marcado);
            // Each parameter has the NAME:=VALUE form. FAVORITOS and START set the check state of
            // their buttons, ID sets the ID property, and FILTRO reaches OnExecutar.
            foreach (string p in new[] { "FAVORITOS:=TRUE", "START:=FALSE", "ID:=7", "FILTRO:=X" }) consulta.Executar(p);
            CommandBarControl favoritos = Botao(consulta.Barra, 503), start = Botao(consulta.Barra, 508);
            Assert.True(favoritos.Checked && !start.Checked);
            favoritos.PerformClick();
            start.PerformClick();
            // Each click toggles the button and raises its event with the id and the new state:
            // 503 goes from checked to False, and 508 from unchecked to True.
            Assert.Equal(new[] { "503:False", "508:True" }, eventos);
            Assert.True(!favoritos.Checked && start.Checked && consulta.ID == 7 && consulta.Executado == "FILTRO:=X");
        }

        [Fact]
        public void ClassOrdemGrids_OrdenaEPintaOCabecalho()
        {
            // Empties the shared tables, so no stored ordering from earlier tests is read back.
            fBase.Preparar();
            var ex = new ExBase();
            ex.SetHost(fBase.Host());
            AxSSDBGrid grade1 = Grade("A", "B", "C"), grade2 = Grade("D", "E");
            var ordem = new ClassOrdemGrids(ex);
            ordem.Configurar(grade1, 0, 901, 902, 0);
            ordem.Configurar(grade2, 0, 903, 904, 0);
            ordem.Ordenar(grade1, 2);
            // The first Ordenar on a column makes it the last ordered column with direction true.
            Assert.True(ordem.GetColLastOrder(grade1) == 2 && ordem.GetLastOrder(grade1));
            ordem.Ordenar(grade1, 2);
            // Ordering the same column again keeps the column and flips the direction. grade2,
            // never ordered, still reports column 0.
            Assert.True(ordem.GetColLastOrder(grade1) == 2 && !ordem.GetLastOrder(grade1) && ordem.GetColLastOrder(grade2) == 0);
            ordem.Atualizar();
            int texto = SystemColors.ControlText.ToArgb(), vermelho = Color.Red.ToArgb();
            // After Atualizar, only the header of the ordered column (index 2) is red. The others
            // use ControlText.
            Assert.Equal(new[] { texto, texto, vermelho }, Enumerable.Range(0, 3).Select(c => grade1.Columns[c].HeadForeColor));
            // grade2's column 0, its current ordering column, is painted red as well.
            Assert.Equal(new[] { vermelho, texto }, Enumerable.Range(0, 2).Select(c => grade2.Columns[c].HeadForeColor));

            // Colunas de 80: o cabeçalho da 3ª (x de 160 a 240) é pintado de vermelho, e só ele
            var imagem = new Bitmap(grade1.Width, grade1.Height);
            grade1.DrawToBitmap(imagem, new Rectangle(Point.Empty, imagem.Size));
            // An x counts as red when any of its top 16 pixels has R above 180 and G and B below
            // 90, which allows for some blending at the edges.
            Func<int, bool> vermelha = x => Enumerable.Range(0, 16).Select(y => imagem.GetPixel(x, y)).Any(p => p.R > 180 && p.G < 90 && p.B < 90);
            Assert.True(Enumerable.Range(160, 80).Any(vermelha) && !Enumerable.Range(0, 160).Any(vermelha));

            // Layout 1 só na grade1: a grade2 segue no layout 0
            ordem.Configurar(grade1, 1, 905, 906, 1);
            ordem.SetLayout(1);
            // grade2 is ordered after the layout switch, on a column it has not used, so it starts
            // fresh with direction true.
            ordem.Ordenar(grade2, 1);
            Assert.True(ordem.GetColLastOrder(grade2) == 1 && ordem.GetLastOrder(grade2));
        }

        [Fact]
        public void GridExportarHtmlSSDBGRID_TabelaERodapes()
        {
            string arquivo = Path.Combine(fPasta, "grade.html");
            var grade = Grade("Produto", "Custo", "Qtde");
            grade.Text = "Estoque";
            grade.Parent = new Form { Text = "Relatório" };
            // The hidden Custo column must not appear anywhere in the output, not even its values.
            grade.Columns[1].Visible = false;
            grade.Columns[2].Alignment = SSDataWidgets_B.Constants_CaptionAlignment.ssCaptionAlignmentRight;
            // AddItem takes one row with the cells separated by tabs.
            grade.AddItem("Parafuso\t1,50\t3");
            grade.AddItem("Porca\t0,20\t8");
            // The strings in the array become footer lines under the table.
            Assert.True(new GridExportarHtmlSSDBGRID(grade, new HostInfo(null)).Exportar(arquivo, new[] { "Total: 11" }));
            string html = File.ReadAllText(arquivo);
            // The title combines the parent form's text and the grid text in brackets. Headers and
            // cells carry each visible column's alignment. Newlines are replaced so . can match
            // across lines.
            Assert.Matches("Relatório \\[Estoque\\].*<TABLE.*<TR><TH ALIGN=\"LEFT\">Produto</TH><TH ALIGN=\"RIGHT\">Qtde</TH></TR>\\s*"
                + "<TR><TD ALIGN=\"LEFT\">Parafuso</TD><TD ALIGN=\"RIGHT\">3</TD></TR>\\s*<TR>.*Porca.*</TR>\\s*</TABLE>\\s*<BR>\\s*Total: 11<BR>", html.Replace("\n", " "));
            // Besides the missing hidden value, no Template.html may be left behind in the output
            // folder.
            Assert.False(html.Contains("1,50") || File.Exists(Path.Combine(fPasta, "Template.html")));
        }

        [Fact]
        public void GridExportarXlsSSDBGRID_SemExcelOuSemPasta_DevolveFalso()
        {
            var grade = Grade("Produto");
            grade.Parent = new Form { Text = "Relatório" };
            grade.AddItem("Parafuso");
            var exportar = new GridExportarXlsSSDBGRID(grade, new HostInfo(null));
            // o Excel não abre aqui: sem exceção, e o html temporário é apagado
            Assert.False(exportar.Exportar(Path.Combine(fPasta, "grade.xls"), new[] { "Total: 1" }));
            Assert.False(File.Exists(Path.Combine(fPasta, "Temp.html")));
            // A target inside a folder that does not exist also yields false instead of an
            // exception.
            Assert.False(exportar.Exportar(Path.Combine(fPasta, "nao-existe", "grade.xls"), new[] { "Total: 1" }));
        }
    }
}
