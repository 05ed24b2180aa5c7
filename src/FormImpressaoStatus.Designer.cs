namespace Garlavel {
    partial class FormImpressaoStatus {

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormImpressaoStatus));
            this.pictureImpressao = new System.Windows.Forms.PictureBox();
            this.botaoCancelar = new AxXtremeSuiteControls.AxPushButton();
            this.progressBar1 = new AxXtremeSuiteControls.AxProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureImpressao)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoCancelar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureImpressao
            // 
            this.pictureImpressao.Image = ((System.Drawing.Image)(resources.GetObject("pictureImpressao.Image")));
            this.pictureImpressao.Location = new System.Drawing.Point(19, 19);
            this.pictureImpressao.Name = "pictureImpressao";
            this.pictureImpressao.Size = new System.Drawing.Size(64, 64);
            this.pictureImpressao.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureImpressao.TabIndex = 0;
            this.pictureImpressao.TabStop = false;
            // 
            // botaoCancelar
            // 
            this.botaoCancelar.Location = new System.Drawing.Point(440, 51);
            this.botaoCancelar.Name = "botaoCancelar";
            this.botaoCancelar.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("botaoCancelar.OcxState")));
            this.botaoCancelar.Size = new System.Drawing.Size(95, 23);
            this.botaoCancelar.TabIndex = 2;
            this.botaoCancelar.TabStop = false;
            this.botaoCancelar.Text = "Cancelar";
            this.botaoCancelar.ClickEvent += new System.EventHandler(this.botaoCancelar_ClickEvent);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(103, 51);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("progressBar1.OcxState")));
            this.progressBar1.Size = new System.Drawing.Size(331, 23);
            this.progressBar1.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(98, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(431, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Mensagem";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(547, 96);
            this.panel1.TabIndex = 5;
            // 
            // FormImpressaoStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(547, 96);
            this.Controls.Add(this.pictureImpressao);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.botaoCancelar);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormImpressaoStatus";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FormImpressaoStatus";
            ((System.ComponentModel.ISupportInitialize)(this.pictureImpressao)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoCancelar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureImpressao;
        private AxXtremeSuiteControls.AxPushButton botaoCancelar;
        private AxXtremeSuiteControls.AxProgressBar progressBar1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
    }
}
