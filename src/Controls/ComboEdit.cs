/*
 * A ComboBox that adds a DataField name, type-ahead search for drop-down lists, and a label
 * overlay shown while disabled. In DropDownList style with the list closed, letters and digits
 * typed less than a second apart build up in fFiltro. Each key selects the first entry whose text
 * starts with that prefix, ignoring case, and a one-second timer clears the prefix after a pause.
 * When the control is disabled, tmpDisable covers the text area and shows the current Text in the
 * label's own colors.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garlavel.Controls
{
    public class ComboEdit : ComboBox, IDataField
    {
        private string fDataField;

        [System.ComponentModel.Category("Data")]
        public string DataField
        {
            get { return fDataField; }
            set { fDataField = value; }
        }


        #region teclas+
        /// <summary>
        /// Typed prefix so far; fTimer_Tick empties it.
        /// </summary>
        private string fFiltro = "";
        private Timer fTimer;
        #endregion teclas
        #region desativar
        private Label tmpDisable;
        #endregion desativar


        #region construtor
        public ComboEdit()
            : base()
        {
            #region estilo
            fTimer = new Timer();
            // A gap of 1000 ms between keys ends the current search.
            fTimer.Interval = 1000;
            fTimer.Enabled = false;
            fTimer.Tick += new EventHandler(fTimer_Tick);

            #endregion estilo
            #region desativar
            tmpDisable = new Label();
            tmpDisable.AutoSize = false;
            tmpDisable.ResetText();
            tmpDisable.BackColor = this.BackColor;
            tmpDisable.Visible = false;
            tmpDisable.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(tmpDisable);
            #endregion desativar
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            #region desativar
            // Inset 2 pixels from the edges and kept 21 pixels short of the right edge so the
            // drop-down button stays uncovered; very small sizes keep the earlier dimensions.
            tmpDisable.Location = new Point(2, 2);
            if (this.Height > 4)
            {
                tmpDisable.Height = this.Height - 4;   
            }

            if (this.Width > 21)
            {
                tmpDisable.Width = this.Width - 21;   
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            tmpDisable.Visible = !this.Enabled;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Keeps the overlay's text in step so the disabled view shows the current value.
            tmpDisable.Text = this.Text;
        }

        #endregion desativar
        #endregion construtor

        private void fTimer_Tick(object sender, EventArgs e)
        {
            fTimer.Enabled = false;
            fFiltro = "";
        }


        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            pevent.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            base.OnPaintBackground(pevent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            base.OnPaint(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            base.OnDrawItem(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (this.DropDownStyle == ComboBoxStyle.DropDownList)
            {
                if (char.IsDigit(e.KeyChar) || char.IsLetter(e.KeyChar))
                {
                    if (!this.DroppedDown)
                    {
                        if (!fTimer.Enabled)
                        {
                            fTimer.Start();
                        }
                        else
                        {
                            // Stop followed by Start restarts the one-second countdown on every
                            // key.
                            fTimer.Stop();
                            fTimer.Start();
                        }
                        fFiltro += e.KeyChar.ToString();

                        // Bound lists are searched in the DataView by DisplayMember and selected
                        // through ValueMember; unbound lists compare each item's ToString.
                        // Example: typing "s" then "a" quickly searches for "SA" and selects the
                        // first entry such as "Santos".
                        if (!string.IsNullOrEmpty(this.DisplayMember) && this.DataSource is System.Data.DataView)
                        {
                            #region tratamento tipo datasource
                            try
                            {

                                System.Data.DataView dv = (this.DataSource as System.Data.DataView);
                                for (int c = 0; c < dv.Count; c++)
                                {
                                    if (dv[c][this.DisplayMember].ToString().ToUpper().StartsWith(fFiltro.ToUpper()))
                                    {
                                        this.SelectedValue = dv[c][this.ValueMember];
                                        break;
                                    }
                                }
                                // Handled is set only after the search completes, so the key is
                                // not passed to the native control's own selection; if the search
                                // throws, the key stays unhandled.
                                e.Handled = true;
                            }
                            catch (Exception) { }
                            #endregion tratamento tipo datasource
                        }
                        else
                        {
                            #region tratamento normal
                            if (this.Items.Count > 0)
                            {
                                try
                                {
                                    for (int c = 0; c < this.Items.Count; c++)
                                    {
                                        if (this.Items[c].ToString().ToUpper().StartsWith(fFiltro.ToUpper()))
                                        {
                                            this.SelectedIndex = c;
                                            break;
                                        }
                                    }
                                    e.Handled = true;
                                }
                                catch (Exception) { }
                            }
                            #endregion tratamento normal
                        }
                    }
                }
            }
            base.OnKeyPress(e);
        }


    }
}
