// Stand-in for the Sheridan Data Widgets grid ActiveX (interop assemblies SSDataWidgets_B and
// AxSSDataWidgets_B): the OCX cannot be had here, and Mono's AxHost hosts no ActiveX.
// AxSSDBGrid keeps columns, groups and rows filled with AddItem (tab-separated values), as
// Sheridan's grid is filled, paints its caption, headers and rows, and exports them as HTML;
// only the members src/ (ClassOrdemGrid*, GridExportar*SSDBGRID, GridImprimirSSDBGRID) call.

namespace SSDataWidgets_B
{
  public enum Constants_ExportType
  {
    ssExportTypeHTML = 1
  }

  /// <summary>As opções de exportação não são lidas: os chamadores pedem todas as linhas, por cima do arquivo.</summary>
  [System.Flags]
  public enum Constants_ExportFlags
  {
  }

  public enum Constants_CaptionAlignment
  {
    ssCaptionAlignmentLeft = 0,
    ssCaptionAlignmentRight = 1,
    ssCaptionAlignmentCenter = 2
  }

  public class Column
  {
    private readonly AxSSDataWidgets_B.AxSSDBGrid fGrid;
    private string fCaption = string.Empty;
    private float fWidth = 80;
    private bool fVisible = true;
    private Constants_CaptionAlignment fAlignment;
    private int fHeadForeColor = System.Drawing.SystemColors.ControlText.ToArgb();

    internal Column(AxSSDataWidgets_B.AxSSDBGrid grid)
    {
      fGrid = grid;
      NumberFormat = string.Empty;
    }

    public string Caption
    {
      get { return fCaption; }
      set { Mudar(ref fCaption, value); }
    }

    public float Width
    {
      get { return fWidth; }
      set { Mudar(ref fWidth, value); }
    }

    public bool Visible
    {
      get { return fVisible; }
      set { Mudar(ref fVisible, value); }
    }

    public Constants_CaptionAlignment Alignment
    {
      get { return fAlignment; }
      set { Mudar(ref fAlignment, value); }
    }

    public string NumberFormat { get; set; }

    /// <summary>Cor do texto do cabeçalho, como Color.ToArgb().</summary>
    public int HeadForeColor
    {
      get { return fHeadForeColor; }
      set { Mudar(ref fHeadForeColor, value); }
    }

    /// <summary>O texto desta coluna na linha do <paramref name="bookmark"/> (de GetBookmark).</summary>
    public string CellText(object bookmark)
    {
      string[] linha = fGrid.Linha((int)bookmark);
      int indice = fGrid.Columns.IndexOf(this);
      return indice < linha.Length ? linha[indice] : string.Empty;
    }

    /// <summary>Muda o que a grade pinta e a repinta.</summary>
    private void Mudar<T>(ref T campo, T valor)
    {
      campo = valor;
      fGrid.Invalidate();
    }
  }

  public class Columns
  {
    private readonly AxSSDataWidgets_B.AxSSDBGrid fGrid;
    private readonly System.Collections.Generic.List<Column> fColunas = new System.Collections.Generic.List<Column>();

    internal Columns(AxSSDataWidgets_B.AxSSDBGrid grid)
    {
      fGrid = grid;
    }

    public int Count
    {
      get { return fColunas.Count; }
    }

    public Column this[int index]
    {
      get { return fColunas[index]; }
    }

    public Column Add(int index)
    {
      Column coluna = new Column(fGrid);
      fColunas.Insert(index, coluna);
      fGrid.Invalidate();
      return coluna;
    }

    internal int IndexOf(Column coluna)
    {
      return fColunas.IndexOf(coluna);
    }
  }

  public class Group
  {
    internal Group()
    {
      Caption = string.Empty;
      Width = 80;
      Visible = true;
    }

    public string Caption { get; set; }

    public float Width { get; set; }

    public bool Visible { get; set; }

    public Constants_CaptionAlignment CaptionAlignment { get; set; }
  }

  public class Groups
  {
    private readonly System.Collections.Generic.List<Group> fGrupos = new System.Collections.Generic.List<Group>();

    public int Count
    {
      get { return fGrupos.Count; }
    }

    public Group this[int index]
    {
      get { return fGrupos[index]; }
    }

    public Group Add(int index)
    {
      Group grupo = new Group();
      fGrupos.Insert(index, grupo);
      return grupo;
    }
  }
}

namespace AxSSDataWidgets_B
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.IO;
  using System.Net;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Windows.Forms;
  using SSDataWidgets_B;

  /// <summary>A grade: Text é o título; Columns, Groups e as linhas de AddItem, pintados de cima para baixo.</summary>
  public class AxSSDBGrid : Control, ISupportInitialize
  {
    private readonly List<string[]> fLinhas = new List<string[]>();

    public AxSSDBGrid()
    {
      Columns = new Columns(this);
      Groups = new Groups();
      BackColor = SystemColors.Window;
      DoubleBuffered = true;
    }

    #region Propriedades

    /// <summary>
    /// Only stored in this stub and never read, unlike the AxHost wrapper of a real ActiveX, where
    /// setting OcxState loads the saved properties into the control.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AxHost.State OcxState { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Columns Columns { get; private set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Groups Groups { get; private set; }

    public int Cols
    {
      get { return Columns.Count; }
    }

    public int Rows
    {
      get { return fLinhas.Count; }
    }

    public int hWnd
    {
      get { return (int)Handle.ToInt64(); }
    }

    #endregion

    #region Métodos

    /// <summary>Acrescenta uma linha: os valores das colunas separados por tabulação.</summary>
    public void AddItem(string item)
    {
      fLinhas.Add(item.Split('\t'));
      Invalidate();
    }

    /// <summary>O marcador da linha <paramref name="row"/> (0 a Rows - 1), para Column.CellText.</summary>
    public object GetBookmark(int row)
    {
      return row;
    }

    internal string[] Linha(int row)
    {
      return fLinhas[row];
    }

    /// <summary>
    /// Grava em <paramref name="file"/> o modelo <paramref name="template"/> com {SSREPLACE CAPTION} trocado pelo título
    /// e {SSREPLACE TABLE ...} por uma tabela HTML das colunas visíveis: cabeçalhos se pedir COLHEAD, linhas se pedir DATA,
    /// alinhadas se pedir ALIGN.
    /// </summary>
    public void Export(Constants_ExportType type, Constants_ExportFlags flags, string file, string template)
    {
      if (type != Constants_ExportType.ssExportTypeHTML)
      {
        throw new NotSupportedException(type.ToString());
      }
      string texto = File.ReadAllText(template, Encoding.Default).Replace("{SSREPLACE CAPTION}", WebUtility.HtmlEncode(Text));
      texto = Regex.Replace(texto, @"\{SSREPLACE TABLE([^}]*)\}", m => TabelaHtml(" " + m.Groups[1].Value.ToUpperInvariant() + " "));
      File.WriteAllText(file, texto, Encoding.Default);
    }

    private string TabelaHtml(string opcoes)
    {
      List<Column> visiveis = ColunasVisiveis();
      bool alinhar = opcoes.Contains(" ALIGN ");
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("<TABLE BORDER=\"1\" CELLSPACING=\"0\">");
      if (opcoes.Contains(" COLHEAD "))
      {
        sb.Append("<TR>");
        foreach (Column coluna in visiveis)
        {
          sb.AppendFormat("<TH{0}>{1}</TH>", alinhar ? AlinhamentoHtml(coluna) : string.Empty, WebUtility.HtmlEncode(coluna.Caption));
        }
        sb.AppendLine("</TR>");
      }
      if (opcoes.Contains(" DATA "))
      {
        for (int linha = 0; linha < Rows; linha++)
        {
          sb.Append("<TR>");
          foreach (Column coluna in visiveis)
          {
            sb.AppendFormat("<TD{0}>{1}</TD>", alinhar ? AlinhamentoHtml(coluna) : string.Empty, WebUtility.HtmlEncode(coluna.CellText(GetBookmark(linha))));
          }
          sb.AppendLine("</TR>");
        }
      }
      sb.Append("</TABLE>");
      return sb.ToString();
    }

    private static string AlinhamentoHtml(Column coluna)
    {
      switch (coluna.Alignment)
      {
        case Constants_CaptionAlignment.ssCaptionAlignmentRight: return " ALIGN=\"RIGHT\"";
        case Constants_CaptionAlignment.ssCaptionAlignmentCenter: return " ALIGN=\"CENTER\"";
        default: return " ALIGN=\"LEFT\"";
      }
    }

    private List<Column> ColunasVisiveis()
    {
      List<Column> visiveis = new List<Column>();
      for (int c = 0; c < Columns.Count; c++)
      {
        if (Columns[c].Visible)
        {
          visiveis.Add(Columns[c]);
        }
      }
      return visiveis;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      int altura = Font.Height + 4;
      int y = 0;
      if (!string.IsNullOrEmpty(Text))
      {
        Rectangle titulo = new Rectangle(0, 0, Width, altura);
        e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, titulo);
        Escrever(e.Graphics, Text, titulo, SystemColors.ActiveCaptionText, Constants_CaptionAlignment.ssCaptionAlignmentCenter);
        y += altura;
      }
      float x = 0;
      foreach (Column coluna in ColunasVisiveis())
      {
        Rectangle celula = new Rectangle((int)x, y, (int)coluna.Width, altura);
        e.Graphics.FillRectangle(SystemBrushes.Control, celula);
        e.Graphics.DrawRectangle(SystemPens.ControlDark, celula);
        Escrever(e.Graphics, coluna.Caption, celula, Color.FromArgb(coluna.HeadForeColor), coluna.Alignment);
        for (int linha = 0; linha < Rows && celula.Bottom < Height; linha++)
        {
          celula.Offset(0, altura);
          e.Graphics.DrawRectangle(SystemPens.ControlLight, celula);
          Escrever(e.Graphics, coluna.CellText(GetBookmark(linha)), celula, ForeColor, coluna.Alignment);
        }
        x += coluna.Width;
      }
    }

    private void Escrever(Graphics g, string texto, Rectangle celula, Color cor, Constants_CaptionAlignment alinhamento)
    {
      using (StringFormat formato = new StringFormat(StringFormatFlags.NoWrap))
      using (SolidBrush pincel = new SolidBrush(cor))
      {
        formato.LineAlignment = StringAlignment.Center;
        formato.Trimming = StringTrimming.EllipsisCharacter;
        formato.Alignment = alinhamento == Constants_CaptionAlignment.ssCaptionAlignmentRight ? StringAlignment.Far
          : alinhamento == Constants_CaptionAlignment.ssCaptionAlignmentCenter ? StringAlignment.Center : StringAlignment.Near;
        g.DrawString(texto, Font, pincel, celula, formato);
      }
    }

    void ISupportInitialize.BeginInit() { }
    void ISupportInitialize.EndInit() { }

    #endregion
  }
}
