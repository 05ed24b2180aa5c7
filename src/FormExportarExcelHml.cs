/*
 * A modal dialog that exports a DataGridView to an Excel .xls file or an HTML page. Exportar
 * stores the title, the suggested file name and the grid, then shows the dialog. On load, a
 * command bar with two entries is built and Excel is selected by default; each entry shows its own
 * icon, picture and label and hides the other set. On confirm, the checked entry chooses the
 * output folder beside the database file, the save-dialog filter and the exporter class.
 * Confirming needs fInfo, which is set by the HostInfo constructor.
 */
namespace Garlavel
{
  using System;
  using System.Drawing;
  using System.Diagnostics;
  using System.ComponentModel;
  using System.Windows.Forms;
  using Garlavel.Garlavel_Util;
  using Garlavel.Controls;

  /// <summary>
  /// Summary description for FormExportarExcelHml.
  /// </summary>
  public class FormExportarExcelHml : System.Windows.Forms.Form
  {
    private AxXtremeCommandBars.AxCommandBars axCommandBars;
    private HostInfo fInfo;
    /// <summary>
    /// Created in criarMenu. Its checked state for IDs 84 (Excel) and 83 (HTML) is the only record
    /// of the chosen format.
    /// </summary>
    private MenuInfo menuInfo;
    private PictureBox pictureExcel;
    private PictureBox pictureHtml;
    private PictureBox iconeExcel;
    private PictureBox iconeHtml;
    private LabelEdit labelExcel;
    private LabelEdit labelHtml;
    private AxXtremeSuiteControls.AxPushButton botaoConfirmar;
    private DataGridView fGrid;
    /// <summary>
    /// Suggested file name for the save dialog. It falls back to the dialog title when empty.
    /// </summary>
    private string fArquivo;
    
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public FormExportarExcelHml()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // Runs after InitializeComponent so the designer controls already exist when fonts are
      // standardized.
      UtilFormulario.PadronizarControles(this, "Segoe UI", 8, FontStyle.Regular, false);
    }

    public FormExportarExcelHml(HostInfo info) : this()
    {
      fInfo = info;
    }

    public DialogResult Exportar(string texto, string arquivo, DataGridView grid)
    {
      // For example, Exportar("Clientes", null, grid) suggests "Clientes" as the file name.
      if (string.IsNullOrEmpty(arquivo))
      {
        arquivo = texto;
      }

      Text = texto;
      fArquivo = arquivo;
      fGrid = grid;
      return TemaUtil.ShowDialog(this, null);
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      criarMenu();

      // Both control sets share the same positions because only one set is visible at a time. With
      // the designer sizes, the picture x is (348 - 187) / 2 = 80.
      iconeExcel.Location = new Point(6, 45);
      iconeHtml.Location = iconeExcel.Location;
      pictureExcel.Location = new Point((ClientSize.Width - pictureExcel.Width) / 2, 90);
      pictureHtml.Location = pictureExcel.Location;
      labelExcel.Location = new Point(44, 54);
      labelHtml.Location = labelExcel.Location;
    }

    private void criarMenu()
    {
      menuInfo = new MenuInfo(axCommandBars, Repositorio.Current.Icons, true, XtremeCommandBars.XTPBarPosition.xtpBarTop, true);

      menuInfo.AdicionarControle(84, "&Excel", "Exporta para Excel", true, false, false);
      menuInfo.AdicionarControle(83, "&Html", "Exporta para Html", true, false, false);
      menuInfo.Execute += menuInfo_Execute;

      // Calling the handler directly selects Excel before the user acts. It must follow
      // AdicionarControle, since SetChecked refers to those IDs.
      menuInfo_Execute(menuInfo, new MenuInfoEventArgs(84));
    }

    /// <summary>
    /// Any ID other than 84 or 83 leaves the check marks and visibility unchanged.
    /// </summary>
    void menuInfo_Execute(object sender, MenuInfoEventArgs e)
    {
      if (e.IconeID == 84)
      {
        menuInfo.SetChecked(84, true);
        menuInfo.SetChecked(83, false);

        iconeExcel.Visible = true;
        pictureExcel.Visible = true;
        labelExcel.Visible = true;

        iconeHtml.Visible = false;
        pictureHtml.Visible = false;
        labelHtml.Visible = false;
      }
      else if (e.IconeID == 83)
      {
        menuInfo.SetChecked(84, false);
        menuInfo.SetChecked(83, true);

        iconeExcel.Visible = false;
        pictureExcel.Visible = false;
        labelExcel.Visible = false;

        iconeHtml.Visible = true;
        pictureHtml.Visible = true;
        labelHtml.Visible = true;
      }
    }

    private void botaoConfirmar_ClickEvent(object sender, EventArgs e)
    {
      // The format is read from the menu check mark, not from control visibility.
      bool html = menuInfo.GetChecked(83);

      string arquivo = null;
      string pastaExportacao = System.IO.Path.GetDirectoryName(fInfo.DbArquivo);

      if (html)
      {
        pastaExportacao = System.IO.Path.Combine(pastaExportacao, "Html"); // NOXLATE
      }
      else
      {
        pastaExportacao = System.IO.Path.Combine(pastaExportacao, "Excel"); // NOXLATE
      }

      if (!ArquivoUtil.ExisteDiretorio(pastaExportacao))
      {
        ArquivoUtil.CriarDiretorio(pastaExportacao);
      }

      // If creating the folder failed, the dialog falls back to the parent folder, which is the
      // database directory.
      if (!ArquivoUtil.ExisteDiretorio(pastaExportacao))
      {
        pastaExportacao = System.IO.Path.GetDirectoryName(pastaExportacao);
      }

      using (SaveFileDialog dlgSalvarArquivo = new SaveFileDialog())
      {
        dlgSalvarArquivo.Title = "Exportar relatório";
        dlgSalvarArquivo.FileName = fArquivo;
        dlgSalvarArquivo.InitialDirectory = pastaExportacao;

        if (html)
        {
          dlgSalvarArquivo.Filter = "Arquivo html (*.html, *.htm)|*.html;*.htm";
        }
        else
        {
          dlgSalvarArquivo.Filter = "Arquivo xls (*.xls)|*.xls";
        }

        // Cancelling leaves arquivo null, so nothing is exported and the dialog stays open.
        if (dlgSalvarArquivo.ShowDialog() == DialogResult.OK)
        {
          arquivo = dlgSalvarArquivo.FileName;
        }
      }

      if (!string.IsNullOrEmpty(arquivo))
      {
        Cursor.Current = Cursors.WaitCursor;

        string nomeLoja = "";
        // The report title is the text of the grid's parent control.
        string nomeTabela = string.Format("{0}", fGrid.Parent.Text);
        string lojas = "";

        if (fInfo != null)
        {
          // A unit above zero adds a two-digit store number, so IDUnidade 3 prints "Loja: 03".
          if (fInfo.IDUnidade > 0)
          {
            nomeLoja = string.Format("{0} Loja: {1:00} - Garlavel - Gestão Comercial Versão {2} - {3:dd/MM/yyyy HH:mm} ", fInfo.LicNome, fInfo.IDUnidade, fInfo.LicVersao, DateTime.Now);
          }
          else
          {
            nomeLoja = string.Format("{0} - Garlavel - Gestão Comercial Versão {1} - {2:dd/MM/yyyy HH:mm} ", fInfo.LicNome, fInfo.LicVersao, DateTime.Now);
          }
        }

        if (html)
        {
          new GridExportarHtml(fGrid).Exportar(nomeLoja, nomeTabela, lojas, arquivo);
        }
        else
        {
          new GridExportarXls(fGrid).Exportar(nomeLoja, nomeTabela, lojas, arquivo);
        }

        Cursor.Current = Cursors.Default;

        if (MessageBox.Show(string.Format("Arquivo de exportação gerado com sucesso.\n{0}\n\nVocê deseja abrí-lo?", arquivo), "Garlavel", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
        {
          // Starting the file path opens it with whatever application is associated with its
          // extension.
          Process.Start(arquivo);
        }

        // Setting DialogResult closes the modal form, so Exportar returns OK.
        this.DialogResult = DialogResult.OK;
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormExportarExcelHml));
      this.axCommandBars = new AxXtremeCommandBars.AxCommandBars();
      this.pictureExcel = new System.Windows.Forms.PictureBox();
      this.pictureHtml = new System.Windows.Forms.PictureBox();
      this.iconeExcel = new System.Windows.Forms.PictureBox();
      this.iconeHtml = new System.Windows.Forms.PictureBox();
      this.botaoConfirmar = new AxXtremeSuiteControls.AxPushButton();
      this.labelHtml = new Garlavel.Controls.LabelEdit();
      this.labelExcel = new Garlavel.Controls.LabelEdit();
      ((System.ComponentModel.ISupportInitialize)(this.axCommandBars)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureExcel)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureHtml)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.iconeExcel)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.iconeHtml)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.botaoConfirmar)).BeginInit();
      this.SuspendLayout();
      // 
      // axCommandBars
      // 
      this.axCommandBars.Enabled = true;
      this.axCommandBars.Location = new System.Drawing.Point(12, 12);
      this.axCommandBars.Name = "axCommandBars";
      this.axCommandBars.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axCommandBars.OcxState")));
      this.axCommandBars.Size = new System.Drawing.Size(24, 24);
      this.axCommandBars.TabIndex = 0;
      // 
      // pictureExcel
      // 
      this.pictureExcel.Image = ((System.Drawing.Image)(resources.GetObject("pictureExcel.Image")));
      this.pictureExcel.Location = new System.Drawing.Point(21, 52);
      this.pictureExcel.Name = "pictureExcel";
      this.pictureExcel.Size = new System.Drawing.Size(187, 113);
      this.pictureExcel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this.pictureExcel.TabIndex = 1;
      this.pictureExcel.TabStop = false;
      // 
      // pictureHtml
      // 
      this.pictureHtml.Image = ((System.Drawing.Image)(resources.GetObject("pictureHtml.Image")));
      this.pictureHtml.Location = new System.Drawing.Point(53, 78);
      this.pictureHtml.Name = "pictureHtml";
      this.pictureHtml.Size = new System.Drawing.Size(187, 113);
      this.pictureHtml.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this.pictureHtml.TabIndex = 2;
      this.pictureHtml.TabStop = false;
      // 
      // iconeExcel
      // 
      this.iconeExcel.Image = ((System.Drawing.Image)(resources.GetObject("iconeExcel.Image")));
      this.iconeExcel.Location = new System.Drawing.Point(76, 14);
      this.iconeExcel.Name = "iconeExcel";
      this.iconeExcel.Size = new System.Drawing.Size(32, 32);
      this.iconeExcel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this.iconeExcel.TabIndex = 3;
      this.iconeExcel.TabStop = false;
      // 
      // iconeHtml
      // 
      this.iconeHtml.Image = ((System.Drawing.Image)(resources.GetObject("iconeHtml.Image")));
      this.iconeHtml.Location = new System.Drawing.Point(114, 14);
      this.iconeHtml.Name = "iconeHtml";
      this.iconeHtml.Size = new System.Drawing.Size(32, 32);
      this.iconeHtml.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this.iconeHtml.TabIndex = 4;
      this.iconeHtml.TabStop = false;
      // 
      // botaoConfirmar
      // 
      this.botaoConfirmar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.botaoConfirmar.Location = new System.Drawing.Point(251, 226);
      this.botaoConfirmar.Name = "botaoConfirmar";
      this.botaoConfirmar.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("botaoConfirmar.OcxState")));
      this.botaoConfirmar.Size = new System.Drawing.Size(91, 21);
      this.botaoConfirmar.TabIndex = 6;
      this.botaoConfirmar.Text = "Confirmar";
      this.botaoConfirmar.ClickEvent += new System.EventHandler(this.botaoConfirmar_ClickEvent);
      // 
      // labelHtml
      // 
      this.labelHtml.AutoSize = true;
      this.labelHtml.Location = new System.Drawing.Point(84, 224);
      this.labelHtml.Name = "labelHtml";
      this.labelHtml.Size = new System.Drawing.Size(163, 13);
      this.labelHtml.TabIndex = 5;
      this.labelHtml.Text = "Exporta dados para Página WEB";
      // 
      // labelExcel
      // 
      this.labelExcel.AutoSize = true;
      this.labelExcel.Location = new System.Drawing.Point(72, 198);
      this.labelExcel.Name = "labelExcel";
      this.labelExcel.Size = new System.Drawing.Size(183, 13);
      this.labelExcel.TabIndex = 5;
      this.labelExcel.Text = "Exporta dados para o Microsoft Excel";
      // 
      // FormExportarExcelHml
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.ClientSize = new System.Drawing.Size(348, 253);
      this.Controls.Add(this.botaoConfirmar);
      this.Controls.Add(this.labelHtml);
      this.Controls.Add(this.labelExcel);
      this.Controls.Add(this.iconeHtml);
      this.Controls.Add(this.iconeExcel);
      this.Controls.Add(this.pictureHtml);
      this.Controls.Add(this.pictureExcel);
      this.Controls.Add(this.axCommandBars);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormExportarExcelHml";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "#";
      ((System.ComponentModel.ISupportInitialize)(this.axCommandBars)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureExcel)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureHtml)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.iconeExcel)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.iconeHtml)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.botaoConfirmar)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
