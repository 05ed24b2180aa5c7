/*
 * Shows a dialog where the user picks an installed printer, portrait or landscape, and a line
 * interval, and hands the choice back through read-only properties once the dialog returns OK.
 * OnLoad fills the printer list from the system's installed printers and, when the static
 * MostrarImpressoraPDF flag allows it, adds a "Garlavel PDF" entry whose default-printer checkbox
 * is read from and passed back to DbSeguranca.PermissoesV6 with code 1070199. The checkbox handler
 * swaps icons between the system default printer and the PDF entry. Callers set the three static
 * Mostrar flags before showing the form.
 */
using System;
using System.Windows.Forms;
using Garlavel.Garlavel_Util;
using System.Reflection;
using System.Drawing;
using System.Drawing.Printing;


namespace Garlavel
{
    public partial class FormImpressao : Form
    {

        private const int ICON_GARLAVEL_PDF_NORMAL = 504;
        private const int ICON_GARLAVEL_PDF_PADRAO = 505;
        private const int ICON_GARLAVEL_PDF_NAO_INSTALADO = 506;
        private const int ICON_GARLAVEL_PDF_ATUALIZAR = 507;

        private const string PDF_PRINTER_NOME = "Garlavel PDF";

        /// <summary>
        /// Kept from OnLoad so the checkbox handler can change the icons and selection of the
        /// system default printer and the PDF entry later; either stays null if that entry was not
        /// added.
        /// </summary>
        private XtremeSuiteControls.ListViewItem vItemPadrao;
        private XtremeSuiteControls.ListViewItem vItemGarlavelPDF;

        private HostInfo fHostInfo;
        private DbSeguranca fSeguranca;

        /// <summary>
        /// Static fields, so a value set here applies to every FormImpressao instance in the
        /// process until changed again, including when OnLoad clears MostrarImpressoraPDF.
        /// </summary>
        public static bool MostrarImpressoraPDF = false;
        public static bool MostrarOrientacao = true;
        public static bool MostrarLinhas = true;


        /// <summary>
        /// Without a HostInfo, OnLoad skips the PermissoesV6 lookup and the DLL check, and the
        /// checkbox handler does not pass its state on.
        /// </summary>
        public FormImpressao(HostInfo hostInfo) : this()
        {
            this.fHostInfo = hostInfo;
        }

        /// <summary>
        /// Default of 3 is put into textoLinhas at load; botaoImprimir replaces it with the edited
        /// value, or 0 when the lines group is hidden.
        /// </summary>
        private int fIntervaloLinhas = 3;
        public FormImpressao()
        {
            InitializeComponent();
            UtilFormulario.PadronizarControles(this, "Segoe UI", 8, FontStyle.Regular, false);
        }

        public int IntervaloLinhas
        {
            get
            {
                return fIntervaloLinhas;
            }
        }

        public Boolean Landscape
        {
            get
            {
                return fLandscape;
            }
        }

        private Boolean fLandscape;

        public String PrinterName
        {
            get
            {
                return fPrinterName;
            }
        }

        private String fPrinterName;


        private String fNome;
        /// <summary>
        /// The getter never returns null: an unset or null value is replaced by an empty string and
        /// stored.
        /// </summary>
        public String Nome
        {
            get
            {
                if (fNome == null)
                {
                    fNome = String.Empty;
                }
                return fNome;
            }
            set
            {
                fNome = value;
            }
        }

        public Boolean IsPDFPrinter
        {
            get
            {
                // Compared by exact name with the list entry text, so it is true only when the PDF
                // entry was the selected item.
                return fPrinterName == PDF_PRINTER_NOME;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Setting Checked below can raise ckGarlavelPDF_CheckedChanged, but vItemGarlavelPDF
            // is still null at that point, so the handler returns at once.
            textoLinhas.Text = IntervaloLinhas.ToString();
            XtremeSuiteControls.IImageManagerIcons imageManager = Repositorio.Current.Icons as XtremeSuiteControls.IImageManagerIcons;
            listImpressoras.Icons = (XtremeSuiteControls.ImageManagerIcons)imageManager;            
            opRetrato.Value = true;

            this.axTabControlPage.SendToBack();
            this.axTabControl.SendToBack();

            if (fHostInfo != null)
            {
                fSeguranca = new DbSeguranca(new DbConfig(fHostInfo.HostContainer));
                // The PDF option is turned off for good, since the flag is static, when
                // GarlavelPDF.dll is not in the same folder as the host's DbArquivo.
                if ((MostrarImpressoraPDF) && (!System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fHostInfo.DbArquivo), "GarlavelPDF.dll"))))
                {
                    MostrarImpressoraPDF = false;
                }
                if (MostrarImpressoraPDF)
                {
                    if (fSeguranca.PermissoesV6(1070199, fHostInfo.IDUsuario, false, false))
                    {
                        this.ckGarlavelPDF.Checked = true;
                    }
                    else
                    {
                        this.ckGarlavelPDF.Checked = false;
                    }
                }
            }

            int icone = 74;
            bool bImpDefault = false;
            
            listImpressoras.ListItems.Clear();
            // A new PrinterSettings starts with the system default printer's name, which is used
            // to spot that printer in the loop.
            PrinterSettings PrinterPadrao = new PrinterSettings();
            foreach (String impressora in PrinterSettings.InstalledPrinters)
            {                
                if (PrinterPadrao.PrinterName == impressora)
                {
                    bImpDefault = true;
                    // The default printer gets icon 88 unless the PDF entry is shown and checked
                    // as default; otherwise icon keeps 74, from its start value or from the
                    // previous non-default printer.
                    if ((!MostrarImpressoraPDF) || (!this.ckGarlavelPDF.Checked))
                    {
                        icone = 88;
                    }
                }
                else
                {
                    bImpDefault = false;
                    icone = 74;
                }
                
                listImpressoras.ListItems.Add(Missing.Value, Missing.Value, impressora, icone);
                if (bImpDefault)
                {
                    // The item just added is fetched at index Count, so this collection is indexed
                    // from 1.
                    vItemPadrao = listImpressoras.ListItems[listImpressoras.ListItems.Count];
                    vItemPadrao.Selected = true;
                }
            }

            if (MostrarImpressoraPDF)
            {
                ckGarlavelPDF.Visible = true;
                if ((fSeguranca != null) &&  (fSeguranca.PermissoesV6(1070199, fHostInfo.IDUsuario, false, false)))
                {
                    this.ckGarlavelPDF.Checked = true;
                }
                else
                {
                    this.ckGarlavelPDF.Checked = false;
                }
                // Added after the loop, so the PDF entry is always last in the list; it is
                // selected only when its checkbox is checked.
                vItemGarlavelPDF = listImpressoras.ListItems.Add(Missing.Value, Missing.Value, Garlavel.FormImpressao.PDF_PRINTER_NOME, GetIconGarlavelPDF());
                if (ckGarlavelPDF.Checked)
                {
                    vItemGarlavelPDF.Selected = true;
                }                
            }
            else
            {
                ckGarlavelPDF.Visible = false;
            }

            // The lines controls are hidden while the orientation controls stay visible but
            // disabled.
            grupoLinha.Visible = labelLinhas.Visible = labelLinhas2.Visible = textoLinhas.Visible = MostrarLinhas;
            grupoOrientacao.Enabled = opRetrato.Enabled = opPaisagem.Enabled = MostrarOrientacao;
           
        }

        private int GetIconGarlavelPDF()
        {
            if (ckGarlavelPDF.Checked)
            {
                return FormImpressao.ICON_GARLAVEL_PDF_PADRAO;
            }
            else
            {
                return FormImpressao.ICON_GARLAVEL_PDF_NORMAL;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Buttons are anchored to the bottom-right corner. With the designer's 541x268 client
            // area and 94x21 buttons, Cancelar sits at left 541-94-7=440 and top 268-21-7=240, and
            // Imprimir at 440-94-6=340. The Office 2013 branch measures from the outer Width and
            // also sizes and shows axTabControlPage inside the tab control.
            if (TemaUtil.Atual is TemaOffice2013)
            {
                botaoCancelar.Left = this.Width - botaoCancelar.Width - 9;
                botaoImprimir.Left = botaoCancelar.Left - botaoImprimir.Width - 6;
                botaoCancelar.Top = ClientSize.Height - botaoCancelar.Height - 7;
                botaoImprimir.Top = botaoCancelar.Top;
                axTabControl.Left = 1;
                axTabControl.Width = this.Width - 4;
                axTabControl.Height = ClientSize.Height - 41;
                axTabControlPage.Top = axTabControl.Top + 21;
                axTabControlPage.Left = axTabControl.Left + 2;
                axTabControlPage.Width = axTabControl.Width - 4;
                axTabControlPage.Height = axTabControl.Height - 23;
                axTabControlPage.Visible = true;
            }
            else
            {
                botaoCancelar.Left = ClientSize.Width - botaoCancelar.Width - 7;
                botaoImprimir.Left = botaoCancelar.Left - botaoImprimir.Width - 6;
                botaoCancelar.Top = ClientSize.Height - botaoCancelar.Height - 7;
                botaoImprimir.Top = botaoCancelar.Top;
                axTabControl.Left = 1;
                axTabControl.Width = this.ClientSize.Width - 2;
                axTabControl.Height = ClientSize.Height - 41;
                axTabControlPage.Top = axTabControl.Top + 21;
                axTabControlPage.Visible = false;
            }
        }

        /// <summary>
        /// Orientation and line interval are stored before the printer check, so a refused click
        /// still updates them; without a selection DialogResult is left unset and the dialog stays
        /// open.
        /// </summary>
        private void botaoImprimir_ClickEvent(object sender, EventArgs e)
        {
            fLandscape = opPaisagem.Value;
            if( grupoLinha.Visible)
            {
              fIntervaloLinhas = textoLinhas.Value;
            }
            else
            {
                fIntervaloLinhas = 0;
            }

            if (listImpressoras.SelectedItem == null)
            {
                MessageBox.Show("Nenhuma impressora selecionada!", "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            fPrinterName = listImpressoras.SelectedItem.Text;

            DialogResult = DialogResult.OK;
        }

        private void botaoCancelar_ClickEvent(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The two radio buttons are kept exclusive by hand: choosing one clears the other.
        /// </summary>
        private void opRetrato_ClickEvent(object sender, EventArgs e)
        {
            if (opRetrato.Value)
            {
                opPaisagem.Value = false;
            }
        }

        private void opPaisagem_ClickEvent(object sender, EventArgs e)
        {
            if (opPaisagem.Value)
            {
                opRetrato.Value = false;
            }
        }


        /// <summary>
        /// Swaps icons so that only one of the system default printer and the PDF entry shows its
        /// default icon, then reselects the PDF entry, the default printer and finally the item
        /// that was selected before the change. When checked, the PDF entry ends up selected. The
        /// new state is then passed to PermissoesV6 with true as its third argument.
        /// </summary>
        private void ckGarlavelPDF_CheckedChanged(object sender, EventArgs e)
        {
            if (vItemGarlavelPDF == null)
            {
                return;
            }

            // Captured before any Selected toggling below can change which item is current.
            XtremeSuiteControls.ListViewItem itemSelecionado = null;
            itemSelecionado = this.listImpressoras.SelectedItem;

            if (ckGarlavelPDF.Checked)
            {
                if (vItemPadrao != null)
                {
                    vItemPadrao.Icon = 74;
                }
                

                if (vItemGarlavelPDF.Icon == ICON_GARLAVEL_PDF_NORMAL)
                {
                    vItemGarlavelPDF.Icon = ICON_GARLAVEL_PDF_PADRAO;
                }
            }
            else
            {
                if (vItemGarlavelPDF.Icon == ICON_GARLAVEL_PDF_PADRAO)
                {
                    vItemGarlavelPDF.Icon = ICON_GARLAVEL_PDF_NORMAL;
                }
                if (vItemPadrao != null)
                {
                    vItemPadrao.Icon = 88;
                } 
            }
            if ((vItemGarlavelPDF.Icon == ICON_GARLAVEL_PDF_NAO_INSTALADO) || (vItemGarlavelPDF.Icon == ICON_GARLAVEL_PDF_ATUALIZAR))
            {
                if (GarlavelPDF_Atualizado())
                {
                    vItemGarlavelPDF.Icon = this.GetIconGarlavelPDF();
                }
            }
            vItemGarlavelPDF.Selected = false;
            vItemGarlavelPDF.Selected = true;

            if (vItemPadrao != null)
            {
                vItemPadrao.Selected = false;
                vItemPadrao.Selected = true;
            }
            
            if (itemSelecionado != null)
            {
                itemSelecionado.Selected = false;
                itemSelecionado.Selected = true;
            }
            if ((ckGarlavelPDF.Checked) && (!vItemGarlavelPDF.Selected))
            {
                vItemGarlavelPDF.Selected = true;
            }
            if (fSeguranca != null)
            {
                fSeguranca.PermissoesV6(1070199, this.fHostInfo.IDUsuario, true, ckGarlavelPDF.Checked);
            }
        }

        private Boolean GarlavelPDF_Atualizado()
        {
            return true;
        }


    }
}
