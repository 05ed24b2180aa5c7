/*
 * Shows a one-line combo box whose drop-down is a checked list of units read from
 * TABELA_UNIDADE_NEGOCIO, limited to those the current user may consult. SetConfig must run before
 * Carregar. Carregar queries the database, fills Table and the list with a leading "(Todas)"
 * entry, checks the initial units and sizes the popup. Opening grows the control upward by the
 * popup height and closing shrinks it back, so the box itself stays in place. The ItemCheck
 * handler keeps "(Todas)" consistent with the individual units, and AtualizarDescricao rebuilds
 * the painted summary after each change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Garlavel.Garlavel_Util;

namespace Garlavel.Controls
{
    public class ComboCheckUN : UserControl
    {
        #region Cabeçalho e parâmetros

        /// <summary>
        /// Hidden until OpenDropDown, then placed at the top of the enlarged control.
        /// </summary>
        private CheckedListBoxEdit fListBox;
        private IContainer components;
        /// <summary>
        /// Decides how the control paints and resizes, and whether a click opens or closes the
        /// list.
        /// </summary>
        private bool fIsOpenDropDown;
        /// <summary>
        /// Height of the closed box, set to 21 by OnResize; OnPaint draws the box in the bottom
        /// fNormalHeight pixels, so it stays put while the control is taller.
        /// </summary>
        private int fNormalHeight;
        protected bool mousePressed = false;
        /// <summary>
        /// Height actually added on open, remembered so CloseDropDown removes exactly the same
        /// amount.
        /// </summary>
        private int fAtualPopupHeight;
        /// <summary>
        /// Requested list height; Carregar recomputes it as 16 pixels per row.
        /// </summary>
        private int fPopupHeight = 64;
        private DbConfig fConfig;
        private DataTable fTable;
        /// <summary>
        /// Guards against reentry: SetItemChecked inside the ItemCheck handler raises ItemCheck
        /// again, and those nested events are ignored while this is true.
        /// </summary>
        private bool fMarcando;
        /// <summary>
        /// Text painted in the box: "Todas", a comma-separated list of checked units, or empty.
        /// </summary>
        private string fSelectionText = string.Empty;

        /// <summary>
        /// Combined into permission ids in ListaUnidades.
        /// </summary>
        private enum Permissoes 
        { 
            Cadastros = 1,
            Operacoes = 2,
            Consultas = 3,
            ConsultasEstoque = 5,
            Financeiro = 4 
        }
        



        public ComboCheckUN()
        {
            InitializeComponent();

            #region padroniza componente
            UtilFormulario.PadronizarControles(this, "Segoe UI", 8, FontStyle.Regular, false);
            #endregion padroniza componente

            #region controles
            this.SetStyle(ControlStyles.ContainerControl, true);
            this.SetStyle(ControlStyles.Selectable, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);

            if (fListBox == null)
            {
                fListBox = new CheckedListBoxEdit();
                fListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                fListBox.CheckOnClick = true;
                fListBox.Visible = false;
                fListBox.KeyDown += new KeyEventHandler(fListBox_KeyDown);
                // Wired so the "(Todas)" rules apply to every check change in the list.
                fListBox.ItemCheck += new ItemCheckEventHandler(fListBox_ItemCheck);
                fListBox.IntegralHeight = true;

                Controls.Add(fListBox);
            }
            #endregion controles
        }
        
        #endregion cabeçalho e parâmetros

        #region Métodos
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }

        #endregion Component Designer generated code

        /// <summary>
        /// On paint component
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            base.OnPaint(e);

            // The box takes the bottom fNormalHeight pixels; while the list is open it fills the
            // space above.
            Rectangle rectangle = new Rectangle(0, Height - fNormalHeight, Width, fNormalHeight);

            // When focused and closed, the inner area gets the highlight fill and highlight text;
            // otherwise it gets a window-colored fill.
            if (Focused && !fIsOpenDropDown)
            {
                Rectangle largerRectangle = rectangle;
                largerRectangle.Inflate(-3, -2);
                e.Graphics.FillRectangle(SystemBrushes.Highlight, largerRectangle);
                ControlPaint.DrawBorder3D(e.Graphics, largerRectangle, Border3DStyle.Adjust);
            }
            else
            {
                Rectangle largerRectangle = rectangle;
                largerRectangle.Inflate(-3, -2);
                e.Graphics.FillRectangle(SystemBrushes.Window, largerRectangle);
            }
            ControlPaint.DrawBorder3D(e.Graphics, rectangle, Border3DStyle.Sunken);

            // Button area 18 pixels wide at the right edge, inset 2 pixels from the box's top and
            // bottom.
            Rectangle rectangle2 = new Rectangle(Width - 19, rectangle.Top + 2, 18, fNormalHeight - 4);
            TextRenderer.DrawText(e.Graphics, fSelectionText, Font, new Point(rectangle.X, rectangle.Y + 3), Focused && !fIsOpenDropDown ? SystemColors.HighlightText : ForeColor, TextFormatFlags.WordEllipsis);
            ControlPaint.DrawComboButton(e.Graphics, rectangle2, (Enabled) ? ButtonState.Normal : ButtonState.Inactive);
        }

        /// <summary>
        /// On mouse down
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // A click anywhere on the control toggles the list.
            mousePressed = true;

            if (!fIsOpenDropDown)
                OpenDropDown();
            else
                CloseDropDown();

            Invalidate();
        }

        /// <summary>
        /// Rutina para abrir o listbox
        /// </summary>
        public void OpenDropDown()
        {
            if (!fIsOpenDropDown)
            {
                fIsOpenDropDown = true;

                SuspendLayout();
  
                fListBox.Visible = true;
                fListBox.Location = new System.Drawing.Point(0, 0);
                fListBox.IntegralHeight = true;
                // IntegralHeight can shrink the list to a whole number of rows, so the actual
                // height is read back below instead of relying on fPopupHeight.
                fListBox.Size = new System.Drawing.Size(this.Width - 1, fPopupHeight);

                #region Ajusta tamanho
                if (fListBox.Size.Height < fPopupHeight) { fAtualPopupHeight = fListBox.Size.Height; }
                else { fAtualPopupHeight = fPopupHeight; }

                // Moving the top up and growing the height by the same amount keeps the box's
                // bottom edge fixed, so the list opens above it. Example: top 200, height 21 and
                // popup 80 give top 120 and height 101.
                this.Location = new System.Drawing.Point(this.Location.X, this.Location.Y - (fAtualPopupHeight));
                this.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height + (fAtualPopupHeight));
                #endregion ajusta tamanho

                // Highlights the first checked entry, "(Todas)" if that is checked, so keyboard
                // movement starts there.
                if (fListBox.Items.Count > 0)
                {
                    //se o primeiro estiver marcado seleciono ele
                    if (fListBox.GetItemChecked(0))
                    {
                        fListBox.SetSelected(0, true);
                    }
                    else
                    {
                        //seleciona a primeira unidade marcada
                        for (int c = 1; c < fListBox.Items.Count; c++)
                        {
                            if (fListBox.GetItemChecked(c))
                            {
                                fListBox.SetSelected(c, true);
                                break;
                            }
                        }
                    }
                }

                this.ResumeLayout(true);
                // Focus moves to the list so Return reaches fListBox_KeyDown.
                fListBox.Focus();
            }
        }

        /// <summary>
        /// Rutina para fechar o listbox
        /// </summary>
        public void CloseDropDown()
        {
            if (fIsOpenDropDown)
            {
                fIsOpenDropDown = false;
                this.SuspendLayout();
                fListBox.Visible = false;

                // Reverses OpenDropDown using the stored fAtualPopupHeight.
                this.Location = new System.Drawing.Point(this.Location.X, this.Location.Y + (fAtualPopupHeight));
                this.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height - (fAtualPopupHeight));

                BringToFront();
                this.ResumeLayout(true);
                Invalidate();
            }
        }
        #endregion metodos

        #region Eventos
        /// <summary>
        /// On key down
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape && fIsOpenDropDown)
                CloseDropDown();
        }

        /// <summary>
        /// On got focus
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }


        /// <summary>
        /// On lost focus
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Leaving the control closes the list so the enlarged area does not stay over other
            // controls.
            if (fIsOpenDropDown)
                CloseDropDown();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        /// <summary>
        /// On resize component
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (!fIsOpenDropDown)
            {
                // While closed the height is pinned to 21 whatever size was requested; while open,
                // the enlarged height from OpenDropDown is left alone.
                Height = 21;
                fNormalHeight = Height;
            }
        }

        /// <summary>
        /// Setar o DbConfig da classe
        /// </summary>
        /// <param name="config"></param>
        public void SetConfig(DbConfig config)
        {
            fConfig = config; 
        }

        /// <summary>
        /// Dataset de unidades
        /// </summary>
        private DataTable Table
        {
            get
            {
                // Built on first use. Completo is a computed column that holds Nome alone when
                // Codigo is null and otherwise combines the code and the name.
                if (fTable == null)
                {
                    fTable = new DataTable("Unidades");
                    fTable.Columns.Add("Codigo", typeof(int));
                    fTable.Columns.Add("Nome", typeof(string));
                    fTable.Columns.Add("Completo", typeof(string), "IIF(Codigo IS NULL, Nome, Codigo + ' - ' + Nome)");
                }

                return fTable;
            }
        }

        /// <summary>
        /// Carregar as unidades
        /// </summary>
        public void Carregar()
        {
            string cmd = "";
            // Only units the user may consult are listed. An empty list switches to a query on
            // CODIGO = -1, so the same fill path runs without an IN clause.
            string[] lista = ListaUnidades();
            if (lista.Length > 0)
            {
                cmd = string.Format("SELECT DESCRICAO, CODIGO FROM TABELA_UNIDADE_NEGOCIO WHERE CODIGO IN ({0}) ORDER BY DESCRICAO", string.Join(", ", lista));
            }
            else
            {
                cmd = "SELECT DESCRICAO, CODIGO FROM TABELA_UNIDADE_NEGOCIO WHERE CODIGO = -1";
            }


            // Table and list are cleared before the query, so a failed or empty result leaves the
            // control empty.
            Table.Rows.Clear();
            Table.AcceptChanges();
            fListBox.Items.Clear();
            
            ItemResult<DataTable> r = new ItemResult<DataTable>();
            using (DbSql sql = new DbSql(fConfig))
            {
                r = sql.FillResult(cmd);
            }
            if (r.Sucesso && r.Dados.Rows.Count > 0)
            {
                // "(Todas)" with code 0 is added only when at least one unit came back, and always
                // at index 0; the check rules and summaries depend on that position.
                Table.Rows.Add(0, "(Todas)");
                foreach (DataRow row in r.Dados.Rows)
                {
                    Table.Rows.Add(row["Codigo"], row["Descricao"]);
                }
            }

            foreach (DataRow row in Table.Rows)
            {
                fListBox.Items.Add(new ItemLista() { Codigo = Convert.ToInt32(row["Codigo"]), Nome = row["Nome"].ToString() }); 
            }

            // The PermissoesV6 result for 9073 decides whether every entry starts checked;
            // otherwise only the entry matching fConfig.IdUnidade is checked.
            bool todas = new DbSeguranca().PermissoesV6(9073, 0, false, false);
            MarcarUNInicial(todas);
            AtualizarDescricao();

            int tam = Table.Rows.Count;
            // Example: 4 units plus "(Todas)" give 5 rows and an 80-pixel popup; an empty table
            // counts as 2 rows (32 pixels) and one row as 3 (48 pixels).
            if (tam < 2) { tam += 2; }
            fPopupHeight = tam * 16;


            BringToFront ();
        }

        /// <summary>
        /// Marcar as unidades iniciais (a unidade que virá logada)
        /// </summary>
        private void MarcarUNInicial(bool todas)
        {
            if (!fMarcando)
            {
                // All checks are cleared first so a reload does not keep earlier choices.
                for (int c = 0; c < fListBox.Items.Count; c++)
                {
                    fListBox.SetItemChecked(c, false);
                }

                for (int c = 0; c < fListBox.Items.Count; c++)
                {
                    // With todas true every entry is checked, "(Todas)" included.
                    if ((fListBox.Items[c] as ItemLista).Codigo == fConfig.IdUnidade || todas)
                    {
                        fListBox.SetItemChecked(c, true); 
                    }
                }

                fMarcando = false;
            }
        }
        
        /// <summary>
        /// Lista de unidades de acordo com o usuário e com os dados no banco
        /// </summary>
        /// <returns></returns>
        private string[] ListaUnidades()
        {
            DbSql s = new DbSql(fConfig);
            List<string> lista = new List<string>();

            string cmd = "SELECT CODIGO FROM TABELA_UNIDADE_NEGOCIO";
            using (s)
            using (ItemResult<DataTable> r = s.FillResult(cmd))
            {
                if (r.Sucesso)
                {
                    DbSeguranca sg = new DbSeguranca(fConfig);
                    foreach (DataRow row in r.Dados.Rows)
                    {
                        int un = Convert.ToInt32(row["Codigo"]);
                        // Example: unit 12 is tested with id 7000000 + 10000 × 3 + 12 = 7030012
                        // for the current user. Units that pass are returned as strings for the IN
                        // list.
                        if (sg.PermissoesV6((7000000 + (10000 * (int)Permissoes.Consultas)) + un, fConfig.IdUsuario, false, true))
                        {
                            lista.Add(row["Codigo"].ToString());
                        }
                    }
                }
            }

            return lista.ToArray();
        }

        void fListBox_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);

            // Return closes the list; every key is also passed through OnKeyDown, where Escape
            // closes it.
            if (e.KeyCode == Keys.Return)
            {
                CloseDropDown();
            }
        }

        void fListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!fMarcando)
            {
                // Set before any nested SetItemChecked so the events those calls raise fall
                // through the guard.
                fMarcando = true;
                //se todas estiver marcada quando clico na primeira deixa marcado
                if (e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Unchecked && e.Index == 0 && ((fListBox.Items[0] as ItemLista).Codigo == 0))
                {
                    e.NewValue = CheckState.Checked;
                    fListBox.SetItemChecked(e.Index, true);
                    fMarcando = false;
                    AtualizarDescricao();
                }
                //se ela não estiver marcada desmarco ela.
                else if (e.Index > 0 && e.NewValue == CheckState.Unchecked && ((fListBox.Items[0] as ItemLista).Codigo == 0))
                {
                    //se for o último item marcado, ele não será desmarcado.
                    if(fListBox.CheckedItems.Count == 1) 
                    {
                        e.NewValue = CheckState.Checked;
                        fListBox.SetItemChecked(e.Index, true);
                        fMarcando = false;
                    }
                    else
                    {
                        // Unchecking any single unit also clears "(Todas)", since not all units
                        // remain chosen.
                        fListBox.SetItemChecked(0, false);
                        fListBox.SetItemChecked(e.Index, e.NewValue == CheckState.Checked);
                        fMarcando = false;
                    }

                    AtualizarDescricao();
                }
                //se a primeira opção clicada for todos. marca todas as unidades.
                else if (e.NewValue == CheckState.Checked && e.Index == 0 && ((fListBox.Items[0] as ItemLista).Codigo == 0))
                {
                    // Checking "(Todas)" checks every unit.
                    for (int c = 0; c < fListBox.Items.Count; c++)
                    {
                        fListBox.SetItemChecked(c, true);
                    }

                    fListBox.SetItemChecked(e.Index, true);
                    fMarcando = false;
                    AtualizarDescricao();
                }
                else
                {
                    //se marcar tudo marca a opção também
                    if ((fListBox.Items[0] as ItemLista).Codigo == 0 && e.Index > 0 && e.NewValue == CheckState.Checked)
                    {
                        bool marcou = true;

                        // e.Index is skipped because its new state is not yet applied. Example:
                        // with units at indexes 1..3 and 1 and 3 checked, checking 2 leaves marcou
                        // true, so "(Todas)" is checked too.
                        for (int c = 1; c < fListBox.Items.Count; c++)
                        {
                            if (e.Index != c)
                            {
                                marcou = marcou && fListBox.GetItemChecked(c);
                            }
                        }

                        if (marcou)
                        {
                            fListBox.SetItemChecked(0, true);
                        }
                    }

                    // Also applies when index 0 is not a "(Todas)" entry; the click then takes
                    // effect as is.
                    fListBox.SetItemChecked(e.Index, e.NewValue == CheckState.Checked);
                    fMarcando = false;
                    AtualizarDescricao();
                }
            }
        }

        /// <summary>
        /// Rotina para atualizar a lista de nomes exibidos
        /// </summary>
        private void AtualizarDescricao()
        {
            if (fListBox.Items.Count > 0)
            {
                // Example: "Norte - 3" and "Sul - 5" checked without "(Todas)" give "Norte - 3,
                // Sul - 5", using ItemLista.ToString.
                if ((fListBox.Items[0] as ItemLista).Codigo == 0 && fListBox.GetItemChecked(0))
                {
                    fSelectionText = "Todas";
                }
                else
                {
                    List<string> unidades = new List<string>();
                    for (int c = 1; c < fListBox.Items.Count; c++)
                    {
                        if (fListBox.GetItemChecked(c))
                        {
                            unidades.Add(fListBox.Items[c].ToString());
                        }
                    }
                    fSelectionText = string.Join(", ", unidades.ToArray());
                }
            }
            else
            {
                fSelectionText = string.Empty;
            }
            Invalidate();
        }

        #endregion eventos

        #region Properties

        /// <summary>
        /// Lista de unidades marcadas no Combobox
        /// </summary>
        public string UNsMarcadas
        {
            get
            {
                List<string> unidades = new List<string>();
                // Starts at index 1, skipping "(Todas)". Returns the checked codes joined by ", ",
                // for example "3, 5", or an empty string when none are checked.
                for (int c = 1; c < fListBox.Items.Count; c++)
                {
                    if (fListBox.GetItemChecked(c))
                    {
                        unidades.Add((fListBox.Items[c] as ItemLista).Codigo.ToString());
                    }
                }

                return string.Join(", ", unidades.ToArray()); 
            }
        }

        /// <summary>
        /// Lista de unidades marcadas, com o nome e picklist
        /// </summary>
        public string UNsMarcadasDescritas
        {
            get
            {
                int quant = 0;
                List<string> unidades = new List<string>();
                for (int c = 1; c < fListBox.Items.Count; c++)
                {
                    if (fListBox.GetItemChecked(c))
                    {
                        unidades.Add((fListBox.Items[c] as ItemLista).Nome + " - " + (fListBox.Items[c] as ItemLista).Codigo.ToString());
                        quant++;
                    }

                    // Tested inside the loop: once the number of checked units reaches Items.Count
                    // - 1, every entry past index 0, the list is replaced by "Todas UNs". Example:
                    // three units all checked give "Todas UNs"; two of three give "Norte - 3, Sul
                    // - 5".
                    if (quant == (fListBox.Items.Count - 1))
                    {
                        unidades.Clear();
                        unidades.Add("Todas UNs");
                    }
                }

                return string.Join(", ", unidades.ToArray());
            }
        }

        #endregion properties
    }

    /// <summary>
    /// List entry for fListBox; code 0 marks the "(Todas)" entry.
    /// </summary>
    class ItemLista
    {
        public int Codigo
        {
            get;
            set;
        }

        public string Nome
        {
            get;
            set;
        }

        public override string ToString()
        {
            // Code 0 prints the name alone; other codes print "Nome - Codigo", for example "Sul -
            // 5".
            if (Codigo == 0)
            {
                return Nome;
            }
            else
            {
                return string.Format("{0} - {1}", Nome, Codigo);
            }
        }
    }
}
