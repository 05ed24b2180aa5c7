// Stand-in for Codejock's Suite Controls ActiveX (interop assemblies XtremeSuiteControls and
// AxXtremeSuiteControls): the OCX cannot be had here, and Mono's AxHost hosts no ActiveX.
// Each control is the nearest Windows Forms control, with only the members src/ calls,
// OcxState (kept, never read: the OCX's persisted state means nothing here) and
// ISupportInitialize for the designer code.

namespace XtremeSuiteControls
{
  using System.Collections.Generic;
  using System.Drawing;

  #region ImageManagerIcons

  public interface IImageManagerIcons
  {
    /// <summary>A imagem do ícone <paramref name="id"/> com <paramref name="width"/> pixels de lado.</summary>
    Image GetImage(int id, int width);
  }

  /// <summary>
  /// Conjunto de ícones. Não há arte aqui: todo ícone é um quadrado em branco (transparente) do tamanho pedido.
  /// </summary>
  public class ImageManagerIcons : IImageManagerIcons
  {
    private readonly Dictionary<int, Image> fEmBranco = new Dictionary<int, Image>();

    public Image GetImage(int id, int width)
    {
      Image imagem;
      // The id is ignored: every id of one width shares one blank bitmap, where the Codejock image
      // manager gives each icon its own picture.
      if (!fEmBranco.TryGetValue(width, out imagem))
      {
        imagem = new Bitmap(width, width, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        fEmBranco.Add(width, imagem);
      }
      return imagem;
    }
  }

  #endregion

  #region ListView

  /// <summary>Item de AxListView, sobre um item da ListView do Windows Forms.</summary>
  public class ListViewItem
  {
    private readonly AxXtremeSuiteControls.AxListView fLista;
    private int fIcon;

    internal ListViewItem(AxXtremeSuiteControls.AxListView lista, string text)
    {
      fLista = lista;
      Item = new System.Windows.Forms.ListViewItem(text);
      Item.Tag = this;
    }

    internal System.Windows.Forms.ListViewItem Item { get; private set; }

    public string Text
    {
      get { return Item.Text; }
      set { Item.Text = value; }
    }

    public int Icon
    {
      get { return fIcon; }
      set
      {
        fIcon = value;
        Item.ImageKey = fLista.ChaveDoIcone(value);
      }
    }

    public bool Selected
    {
      get { return Item.Selected; }
      set { Item.Selected = value; }
    }
  }

  /// <summary>Os itens de AxListView, numerados a partir de 1 como no Codejock.</summary>
  public class ListViewItems
  {
    private readonly AxXtremeSuiteControls.AxListView fLista;

    internal ListViewItems(AxXtremeSuiteControls.AxListView lista)
    {
      fLista = lista;
    }

    public int Count
    {
      get { return fLista.Items.Count; }
    }

    public ListViewItem this[int index]
    {
      get { return (ListViewItem)fLista.Items[index - 1].Tag; }
    }

    /// <summary>Acrescenta um item na posição <paramref name="index"/> (1 a Count + 1; Missing.Value para o fim).
    /// <paramref name="key"/> não é guardada: ninguém procura itens por chave.</summary>
    public ListViewItem Add(object index, object key, string text, object icon)
    {
      ListViewItem item = new ListViewItem(fLista, text);
      if (index is int)
      {
        fLista.Items.Insert((int)index - 1, item.Item);
      }
      else
      {
        fLista.Items.Add(item.Item);
      }
      if (icon is int)
      {
        item.Icon = (int)icon;
      }
      return item;
    }

    public void Clear()
    {
      fLista.Items.Clear();
    }
  }

  #endregion
}

namespace AxXtremeSuiteControls
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;

  public class AxPushButton : Button, ISupportInitialize
  {
    public event EventHandler ClickEvent;

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AxHost.State OcxState { get; set; }

    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      if (ClickEvent != null)
      {
        ClickEvent(this, e);
      }
    }

    /// <summary>
    /// Empty: nothing is deferred between BeginInit and EndInit, unlike AxHost, whose EndInit
    /// finishes creating the ActiveX control.
    /// </summary>
    void ISupportInitialize.BeginInit() { }
    void ISupportInitialize.EndInit() { }
  }

  /// <summary>
  /// Botão de opção que, como o do Codejock, não desmarca os irmãos: quem o usa mantém a exclusão no ClickEvent.
  /// </summary>
  public class AxRadioButton : RadioButton, ISupportInitialize
  {
    public event EventHandler ClickEvent;

    public AxRadioButton()
    {
      AutoCheck = false;
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AxHost.State OcxState { get; set; }

    public bool Value
    {
      get { return Checked; }
      set { Checked = value; }
    }

    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      Checked = true; // depois da base: a do Mono, sem AutoCheck, inverte Checked
      if (ClickEvent != null)
      {
        ClickEvent(this, e);
      }
    }

    void ISupportInitialize.BeginInit() { }
    void ISupportInitialize.EndInit() { }
  }

  public class AxGroupBox : GroupBox, ISupportInitialize
  {
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AxHost.State OcxState { get; set; }

    void ISupportInitialize.BeginInit() { }
    void ISupportInitialize.EndInit() { }
  }

  /// <summary>
  /// A bordered panel with no tab strip: its pages are plain panels that nothing shows or hides,
  /// where the Codejock control switches pages by tab.
  /// </summary>
  public class AxTabControl : Panel, ISupportInitialize
  {
    public AxTabControl()
    {
      BorderStyle = BorderStyle.FixedSingle;
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AxHost.State OcxState { get; set; }

    void ISupportInitialize.BeginInit() { }
    void ISupportInitialize.EndInit() { }
  }

  public class AxTabControlPage : Panel, ISupportInitialize
  {
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AxHost.State OcxState { get; set; }

    void ISupportInitialize.BeginInit() { }
    void ISupportInitialize.EndInit() { }
  }

  public class AxProgressBar : ProgressBar, ISupportInitialize
  {
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AxHost.State OcxState { get; set; }

    public int Min
    {
      get { return Minimum; }
      set { Minimum = value; }
    }

    public int Max
    {
      get { return Maximum; }
      set { Maximum = value; }
    }

    void ISupportInitialize.BeginInit() { }
    void ISupportInitialize.EndInit() { }
  }

  /// <summary>Lista de um só item selecionado, com ícones de <see cref="Icons"/>.</summary>
  public class AxListView : ListView, ISupportInitialize
  {
    private const int LADO_ICONE = 16;

    private XtremeSuiteControls.ImageManagerIcons fIcons;

    public AxListView()
    {
      View = View.List;
      MultiSelect = false;
      HideSelection = false;
      SmallImageList = new ImageList();
      SmallImageList.ImageSize = new Size(LADO_ICONE, LADO_ICONE);
      SmallImageList.ColorDepth = ColorDepth.Depth32Bit;
      ListItems = new XtremeSuiteControls.ListViewItems(this);
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AxHost.State OcxState { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public XtremeSuiteControls.ListViewItems ListItems { get; private set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public XtremeSuiteControls.ImageManagerIcons Icons
    {
      get { return fIcons; }
      set
      {
        fIcons = value;
        SmallImageList.Images.Clear();
        foreach (System.Windows.Forms.ListViewItem item in Items)
        {
          item.ImageKey = ChaveDoIcone(((XtremeSuiteControls.ListViewItem)item.Tag).Icon);
        }
      }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public XtremeSuiteControls.ListViewItem SelectedItem
    {
      get { return SelectedItems.Count == 0 ? null : (XtremeSuiteControls.ListViewItem)SelectedItems[0].Tag; }
    }

    /// <summary>A chave do ícone na lista de imagens, que o recebe de Icons na primeira vez; sem Icons, nenhuma.</summary>
    internal string ChaveDoIcone(int id)
    {
      if (fIcons == null)
      {
        return string.Empty;
      }
      string chave = id.ToString();
      if (!SmallImageList.Images.ContainsKey(chave))
      {
        SmallImageList.Images.Add(chave, fIcons.GetImage(id, LADO_ICONE));
      }
      return chave;
    }

    void ISupportInitialize.BeginInit() { }
    void ISupportInitialize.EndInit() { }
  }
}
