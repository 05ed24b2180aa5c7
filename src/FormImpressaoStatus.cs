/*
 * Borderless progress window for a print run: Mostrar sets the bar range and shows the form,
 * Atualizar is called for each step, and the caller reads Cancelada, which the Cancel button sets,
 * to stop. Ocultar closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garlavel;
using Garlavel.Garlavel_Util;

namespace Garlavel {
    public partial class FormImpressaoStatus : Form {
    
        public FormImpressaoStatus() {
            InitializeComponent();
            Cancelada = false;
            UtilFormulario.PadronizarControles(this, "Segoe UI", 8, FontStyle.Regular, false);
        }

        public Boolean Cancelada {
            get;
            set;
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            Rectangle r = new Rectangle(0, 0, this.Size.Width - 1, this.Size.Height - 1);
            e.Graphics.DrawRectangle(Pens.Black, r);
            // The picture is redrawn with its top-left pixel colour made transparent, over the
            // black one-pixel border drawn for the borderless form.
            using (Bitmap bitmap = new Bitmap(this.pictureImpressao.Image)) {
                bitmap.MakeTransparent(bitmap.GetPixel(0, 0));
                e.Graphics.DrawImage(bitmap, pictureImpressao.Location);
            }
        }
       
        public void Mostrar(int total) {
            this.progressBar1.Value = 0;
            this.progressBar1.Min = 0;
            this.progressBar1.Max = total;
            label1.Text = "Imprimindo... ";
            TemaUtil.Show(this);
        }

        /// <summary>
        /// The label shows the raw position, so 12 of 10 reads "Imprimindo 12/10", while the bar
        /// value is clamped to Max. DoEvents lets a Cancel click be handled during the caller's
        /// loop.
        /// </summary>
        public void Atualizar(int posicao) {
            label1.Text = String.Format("Imprimindo {0}/{1}", posicao, this.progressBar1.Max);
            if (posicao > this.progressBar1.Max) {
                posicao = this.progressBar1.Max;
            }
            progressBar1.Value = posicao;
            Application.DoEvents();
        }

        public void Ocultar() {
            this.Close();
        }

        private void botaoCancelar_ClickEvent(object sender, EventArgs e) {
            Cancelada = true;
        }

    }
}
