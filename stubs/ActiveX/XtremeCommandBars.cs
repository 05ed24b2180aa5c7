// Stand-in for Codejock's Command Bars ActiveX (interop assemblies XtremeCommandBars and
// AxXtremeCommandBars): the OCX cannot be had here, and Mono's AxHost hosts no ActiveX.
// AxCommandBars is a ToolStrip docked at the top of its form, its buttons CommandBarControls;
// only the members src/ (ExConsulta, FormExportarExcelHml) and Garlavel.MenuInfo call.

namespace XtremeCommandBars
{
  using System;
  using System.Windows.Forms;

  public enum XTPBarPosition
  {
    xtpBarTop = 0
  }

  public enum XTPButtonStyle
  {
    xtpButtonIcon = 2,
    xtpButtonIconAndCaption = 3
  }

  [Flags]
  public enum XTPControlFlags
  {
    xtpFlagRightAlign = 1
  }

  /// <summary>O conjunto de ícones das barras: o mesmo objeto serve às Suite Controls (FormImpressao o converte).</summary>
  public class ImageManagerIcons : XtremeSuiteControls.ImageManagerIcons
  {
  }

  /// <summary>Um botão da barra; seu clique chega a AxCommandBars.Execute.</summary>
  public class CommandBarControl : ToolStripButton
  {
    private XTPButtonStyle fStyle;
    private XTPControlFlags fFlags;

    public CommandBarControl(int id, string caption)
    {
      Id = id;
      Text = caption;
      Style = XTPButtonStyle.xtpButtonIconAndCaption;
    }

    public int Id { get; private set; }

    public string Caption
    {
      get { return Text; }
      set { Text = value; }
    }

    public string TooltipText
    {
      get { return ToolTipText; }
      set { ToolTipText = value; }
    }

    public XTPButtonStyle Style
    {
      get { return fStyle; }
      set
      {
        fStyle = value;
        DisplayStyle = value == XTPButtonStyle.xtpButtonIcon ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
      }
    }

    public XTPControlFlags Flags
    {
      get { return fFlags; }
      set
      {
        fFlags = value;
        Alignment = (value & XTPControlFlags.xtpFlagRightAlign) != 0 ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left;
      }
    }
  }
}

namespace AxXtremeCommandBars
{
  using System.ComponentModel;
  using System.Windows.Forms;
  using XtremeCommandBars;

  public delegate void _DCommandBarsEvents_ExecuteEventHandler(object sender, _DCommandBarsEvents_ExecuteEvent e);

  public class _DCommandBarsEvents_ExecuteEvent
  {
    public CommandBarControl control;

    public _DCommandBarsEvents_ExecuteEvent(CommandBarControl control)
    {
      this.control = control;
    }
  }

  /// <summary>
  /// A barra de comandos no alto do formulário. Os botões são CommandBarControls postos em Items; cada um recebe
  /// o ícone do seu Id em Icons, e o clique num deles levanta Execute com ele.
  /// </summary>
  public class AxCommandBars : ToolStrip, ISupportInitialize
  {
    public event _DCommandBarsEvents_ExecuteEventHandler Execute;

    public AxCommandBars()
    {
      Dock = DockStyle.Top;
      GripStyle = ToolStripGripStyle.Hidden;
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AxHost.State OcxState { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ImageManagerIcons Icons { get; set; }

    protected override void OnItemAdded(ToolStripItemEventArgs e)
    {
      base.OnItemAdded(e);
      CommandBarControl control = e.Item as CommandBarControl;
      if (control != null)
      {
        if (Icons != null)
        {
          control.Image = Icons.GetImage(control.Id, ImageScalingSize.Width);
        }
        control.Click += (sender, args) =>
        {
          if (Execute != null)
          {
            Execute(this, new _DCommandBarsEvents_ExecuteEvent(control));
          }
        };
      }
    }

    void ISupportInitialize.BeginInit() { }
    void ISupportInitialize.EndInit() { }
  }
}
