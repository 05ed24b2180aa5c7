using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AxSSDataWidgets_B;
using AxXtremeCommandBars;
using AxXtremeSuiteControls;
using XtremeCommandBars;
using Xunit;

namespace Garlavel.Tests
{
    public class ActiveXTests
    {
        // O host da tela: HostInfo e DbConfig leem estas propriedades por reflexão.
        public class Host : Control
        {
            public string DbArquivo { get; set; }
            public int DbTipo { get; set; }
            public string DbServidor { get; set; }
            public string LicNomeFilial { get; set; }
            public string LicVersao { get; set; }
        }

        public class Consulta : ExConsulta
        {
            public readonly AxCommandBars Barra = new AxCommandBars();
            public string Executado;

            public Consulta()
            {
                Controls.Add(Barra);
                OnMenu(Barra, Repositorio.Current.Icons);
            }

            protected override void OnExecutar(string parametros) { Executado = parametros; }
        }

        #region Apoio

        // Roda a ação numa thread de interface (STA) e repassa a exceção dela.
        static void NaTela(Action acao)
        {
            Exception erro = null;
            var thread = new Thread(() => { try { acao(); } catch (Exception e) { erro = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(120000), "a tela não terminou");
            if (erro != null) throw new Exception(erro.Message, erro);
        }

        // Abre (abrir bloqueia num diálogo modal) e, a cada tique de um Timer, tenta o passo da vez até ele dar true.
        // Um passo que abre outro diálogo modal deve fazê-lo por BeginInvoke, para o Timer continuar.
        static void Passos(Action abrir, params Func<bool>[] passos)
        {
            int passo = 0;
            Exception erro = null;
            var inicio = DateTime.Now;
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    try
                    {
                        if (passo < passos.Length && passos[passo]()) passo++;
                        if (DateTime.Now - inicio > TimeSpan.FromSeconds(30)) throw new TimeoutException("passo " + passo);
                    }
                    catch (Exception ex)
                    {
                        timer.Stop();
                        erro = ex;
                        foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.Close();
                    }
                };
                timer.Start();
                abrir();
            }
            if (erro != null) throw new Exception(erro.Message, erro);
            Assert.Equal(passos.Length, passo);
        }

        static Form Aberto(string tipo)
        {
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == tipo);
        }

        static IEnumerable<Control> Todos(Control pai)
        {
            return pai.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Todos(c)));
        }

        static T Ache<T>(Control pai, string nome) where T : Control
        {
            return Todos(pai).OfType<T>().First(c => c.Name == nome || c.Text == nome);
        }

        // Responde o diálogo (MessageBox ou SaveFileDialog do Mono) que estiver aberto; false enquanto não houver.
        static bool Responder(string tipo, string botao, string arquivo = null)
        {
            Form dialogo = Aberto(tipo);
            if (dialogo == null) return false;
            if (arquivo != null) Todos(dialogo).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = arquivo;
            Ache<Button>(dialogo, botao).PerformClick();
            return true;
        }

        static CommandBarControl Botao(AxCommandBars barra, int id)
        {
            return barra.Items.OfType<CommandBarControl>().Single(b => b.Id == id);
        }

        static AxSSDBGrid Grade(params string[] colunas)
        {
            var grade = new AxSSDBGrid { Size = new Size(400, 120) };
            for (int c = 0; c < colunas.Length; c++) grade.Columns.Add(c).Caption = colunas[c];
            return grade;
        }

        static string NovaPasta()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "garlavel-ax-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        #endregion

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FormExportarExcelHml_EscolheEExporta(bool html)
        {
            string pasta = NovaPasta();
            string arquivo = Path.Combine(pasta, html ? "vendas.html" : "vendas.xls");
            NaTela(() =>
            {
                var grid = new DataGridView { Parent = new Form { Text = "Vendas" } };
                grid.Columns.Add("produto", "Produto");
                grid.Rows.Add("Parafuso");
                var form = new FormExportarExcelHml(new HostInfo(new Host { DbArquivo = Path.Combine(pasta, "Garlavel.mdb") }));
                Passos(() => form.Exportar("Vendas", null, grid),
                    () =>
                    {
                        var barra = Ache<AxCommandBars>(form, "axCommandBars");
                        Assert.True(Botao(barra, 84).Checked && Ache<PictureBox>(form, "pictureExcel").Visible);
                        Botao(barra, 83).PerformClick();
                        Assert.True(Botao(barra, 83).Checked && !Botao(barra, 84).Checked);
                        Assert.True(Ache<PictureBox>(form, "pictureHtml").Visible && Ache<Control>(form, "labelHtml").Visible);
                        Assert.False(Ache<PictureBox>(form, "pictureExcel").Visible);
                        if (!html) Botao(barra, 84).PerformClick();
                        var confirmar = Ache<AxPushButton>(form, "Confirmar");
                        form.BeginInvoke((Action)confirmar.PerformClick);
                        return true;
                    },
                    () => Responder("DialogForm", "Save", arquivo),
                    () => Responder("MessageBoxForm", "No"));
                Assert.Equal(DialogResult.OK, form.DialogResult);
            });
            if (html)
            {
                Assert.Contains("Parafuso", File.ReadAllText(arquivo));
            }
            else
            {
                Assert.False(File.Exists(arquivo)); // GridExportarXls não inicia o Excel aqui
            }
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
                        Assert.Equal(PrinterSettings.InstalledPrinters.Cast<string>(), Enumerable.Range(1, lista.ListItems.Count).Select(i => lista.ListItems[i].Text));
                        var retrato = Ache<AxRadioButton>(form, "Retrato");
                        var paisagem = Ache<AxRadioButton>(form, "Paisagem");
                        Assert.True(retrato.Value && !paisagem.Value);
                        paisagem.PerformClick();
                        Assert.True(paisagem.Value && !retrato.Value);
                        Ache<Control>(form, "textoLinhas").Text = "5";
                        for (int i = 1; i <= lista.ListItems.Count; i++) lista.ListItems[i].Selected = false;
                        Assert.Null(lista.SelectedItem);
                        form.BeginInvoke((Action)Ache<AxPushButton>(form, "Imprimir").PerformClick);
                        return true;
                    },
                    () => Responder("MessageBoxForm", "OK"),
                    () =>
                    {
                        Assert.True(form.Landscape);
                        Assert.Equal(5, form.IntervaloLinhas);
                        Assert.Null(form.PrinterName);
                        Ache<AxPushButton>(form, "Cancelar").PerformClick();
                        return true;
                    });
                Assert.Equal(DialogResult.Cancel, resultado);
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
                Assert.Equal(new[] { 0, 10, 4 }, new[] { barra.Min, barra.Max, barra.Value });
                Assert.Equal("Imprimindo 4/10", Ache<Label>(status, "label1").Text);
                status.Atualizar(12);
                Assert.Equal(10, barra.Value);
                status.DrawToBitmap(new Bitmap(status.Width, status.Height), new Rectangle(Point.Empty, status.Size));
                Assert.False(status.Cancelada);
                Ache<AxPushButton>(status, "Cancelar").PerformClick();
                Assert.True(status.Cancelada);
                status.Ocultar();
            });
        }

        [Fact]
        public void ExConsulta_FavoritosStartIdEOutros()
        {
            NaTela(() =>
            {
                var consulta = new Consulta();
                var eventos = new List<string>();
                consulta.FavoritosChecked += (id, marcado) => eventos.Add(id + ":" + marcado);
                consulta.StartChecked += (id, marcado) => eventos.Add(id + ":" + marcado);
                consulta.Executar("FAVORITOS:=TRUE");
                consulta.Executar("START:=FALSE");
                consulta.Executar("ID:=7");
                consulta.Executar("FILTRO:=X");
                CommandBarControl favoritos = Botao(consulta.Barra, 503), start = Botao(consulta.Barra, 508);
                Assert.True(favoritos.Checked && !start.Checked);
                favoritos.PerformClick();
                start.PerformClick();
                Assert.Equal(new[] { "503:False", "508:True" }, eventos);
                Assert.True(!favoritos.Checked && start.Checked);
                Assert.Equal(7, consulta.ID);
                Assert.Equal("FILTRO:=X", consulta.Executado);
            });
        }

        [Fact]
        public void ClassOrdemGrids_OrdenaEPintaOCabecalho()
        {
            NaTela(() =>
            {
                var ex = new ExBase();
                ex.SetHost(new Host { DbTipo = (int)Tipos.SQLServer, DbServidor = "127.0.0.1,1" });
                AxSSDBGrid grade1 = Grade("A", "B", "C"), grade2 = Grade("D", "E");
                var ordem = new ClassOrdemGrids(ex);
                ordem.Configurar(grade1, 0, 901, 902, 0);
                ordem.Configurar(grade2, 0, 903, 904, 0);
                ordem.Ordenar(grade1, 2);
                Assert.True(ordem.GetColLastOrder(grade1) == 2 && ordem.GetLastOrder(grade1));
                ordem.Ordenar(grade1, 2);
                Assert.False(ordem.GetLastOrder(grade1));
                Assert.Equal(0, ordem.GetColLastOrder(grade2));
                ordem.Atualizar();
                Assert.Equal(new[] { SystemColors.ControlText.ToArgb(), SystemColors.ControlText.ToArgb(), Color.Red.ToArgb() },
                    Enumerable.Range(0, 3).Select(c => grade1.Columns[c].HeadForeColor));
                Assert.Equal(Color.Red.ToArgb(), grade2.Columns[0].HeadForeColor);

                var imagem = new Bitmap(grade1.Width, grade1.Height);
                grade1.DrawToBitmap(imagem, new Rectangle(Point.Empty, imagem.Size));
                Func<int, bool> vermelho = x => Enumerable.Range(0, 20).Any(y => { Color p = imagem.GetPixel(x, y); return p.R > 180 && p.G < 90 && p.B < 90; });
                Assert.True(Enumerable.Range(160, 80).Any(vermelho) && !Enumerable.Range(0, 160).Any(vermelho));
            });
        }

        [Fact]
        public void GridExportarHtmlSSDBGRID_TabelaERodapes()
        {
            string arquivo = Path.Combine(NovaPasta(), "grade.html");
            NaTela(() =>
            {
                var grade = Grade("Produto", "Custo", "Qtde");
                grade.Text = "Estoque";
                grade.Parent = new Form { Text = "Relatório" };
                grade.Columns[1].Visible = false;
                grade.Columns[2].Alignment = SSDataWidgets_B.Constants_CaptionAlignment.ssCaptionAlignmentRight;
                grade.AddItem("Parafuso\t1,50\t3");
                grade.AddItem("Porca\t0,20\t8");
                var host = new HostInfo(new Host { LicNomeFilial = "Loja 1", LicVersao = "9.1" });
                Assert.True(new GridExportarHtmlSSDBGRID(grade, host).Exportar(arquivo, new[] { "Total: 11" }));
            });
            string html = File.ReadAllText(arquivo);
            Assert.Contains("Loja 1  - Garlavel - Gestão Comercial Versão 9.1", html);
            Assert.Contains("Relatório [Estoque]", html);
            Assert.Contains("<TH ALIGN=\"LEFT\">Produto</TH><TH ALIGN=\"RIGHT\">Qtde</TH>", html);
            Assert.Contains("<TD ALIGN=\"LEFT\">Porca</TD><TD ALIGN=\"RIGHT\">8</TD>", html);
            Assert.DoesNotContain("1,50", html);
            Assert.True(html.IndexOf("Total: 11") > html.IndexOf("</TABLE>"));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(arquivo), "Template.html")));
        }
    }
}
