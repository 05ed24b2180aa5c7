namespace Garlavel
{
    partial class FormImpressao
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormImpressao));
            this.opPaisagem = new AxXtremeSuiteControls.AxRadioButton();
            this.opRetrato = new AxXtremeSuiteControls.AxRadioButton();
            this.axTabControlPage = new AxXtremeSuiteControls.AxTabControlPage();
            this.grupoLinha = new AxXtremeSuiteControls.AxGroupBox();
            this.grupoOrientacao = new AxXtremeSuiteControls.AxGroupBox();
            this.listImpressoras = new AxXtremeSuiteControls.AxListView();
            this.grupoImpressora = new AxXtremeSuiteControls.AxGroupBox();
            this.axTabControl = new AxXtremeSuiteControls.AxTabControl();
            this.botaoCancelar = new AxXtremeSuiteControls.AxPushButton();
            this.botaoImprimir = new AxXtremeSuiteControls.AxPushButton();
            this.ckGarlavelPDF = new Garlavel.Controls.CheckBoxEdit();
            this.labelLinhas2 = new Garlavel.Controls.LabelEdit();
            this.textoLinhas = new Garlavel.Controls.InteitoEdit();
            this.labelLinhas = new Garlavel.Controls.LabelEdit();
            ((System.ComponentModel.ISupportInitialize)(this.opPaisagem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.opRetrato)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axTabControlPage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grupoLinha)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grupoOrientacao)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listImpressoras)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grupoImpressora)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axTabControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoCancelar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoImprimir)).BeginInit();
            this.SuspendLayout();
            // 
            // opPaisagem
            // 
            this.opPaisagem.Location = new System.Drawing.Point(21, 193);
            this.opPaisagem.Name = "opPaisagem";
            this.opPaisagem.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("opPaisagem.OcxState")));
            this.opPaisagem.Size = new System.Drawing.Size(85, 20);
            this.opPaisagem.TabIndex = 6;
            this.opPaisagem.Text = "Paisagem";
            this.opPaisagem.ClickEvent += new System.EventHandler(this.opPaisagem_ClickEvent);
            // 
            // opRetrato
            // 
            this.opRetrato.Location = new System.Drawing.Point(21, 172);
            this.opRetrato.Name = "opRetrato";
            this.opRetrato.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("opRetrato.OcxState")));
            this.opRetrato.Size = new System.Drawing.Size(85, 20);
            this.opRetrato.TabIndex = 5;
            this.opRetrato.Text = "Retrato";
            this.opRetrato.ClickEvent += new System.EventHandler(this.opRetrato_ClickEvent);
            // 
            // axTabControlPage
            // 
            this.axTabControlPage.Enabled = true;
            this.axTabControlPage.Location = new System.Drawing.Point(295, 183);
            this.axTabControlPage.Name = "axTabControlPage";
            this.axTabControlPage.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axTabControlPage.OcxState")));
            this.axTabControlPage.Size = new System.Drawing.Size(69, 47);
            this.axTabControlPage.TabIndex = 9;
            this.axTabControlPage.TabStop = false;
            // 
            // grupoLinha
            // 
            this.grupoLinha.Location = new System.Drawing.Point(120, 156);
            this.grupoLinha.Name = "grupoLinha";
            this.grupoLinha.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("grupoLinha.OcxState")));
            this.grupoLinha.Size = new System.Drawing.Size(169, 64);
            this.grupoLinha.TabIndex = 4;
            this.grupoLinha.Text = "Linhas";
            // 
            // grupoOrientacao
            // 
            this.grupoOrientacao.Location = new System.Drawing.Point(12, 156);
            this.grupoOrientacao.Name = "grupoOrientacao";
            this.grupoOrientacao.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("grupoOrientacao.OcxState")));
            this.grupoOrientacao.Size = new System.Drawing.Size(97, 64);
            this.grupoOrientacao.TabIndex = 3;
            this.grupoOrientacao.Text = "Orientação";
            // 
            // listImpressoras
            // 
            this.listImpressoras.Location = new System.Drawing.Point(21, 51);
            this.listImpressoras.Name = "listImpressoras";
            this.listImpressoras.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("listImpressoras.OcxState")));
            this.listImpressoras.Size = new System.Drawing.Size(487, 90);
            this.listImpressoras.TabIndex = 2;
            // 
            // grupoImpressora
            // 
            this.grupoImpressora.Location = new System.Drawing.Point(12, 33);
            this.grupoImpressora.Name = "grupoImpressora";
            this.grupoImpressora.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("grupoImpressora.OcxState")));
            this.grupoImpressora.Size = new System.Drawing.Size(505, 118);
            this.grupoImpressora.TabIndex = 1;
            this.grupoImpressora.TabStop = false;
            this.grupoImpressora.Text = "Impressora";
            // 
            // axTabControl
            // 
            this.axTabControl.Location = new System.Drawing.Point(6, 6);
            this.axTabControl.Name = "axTabControl";
            this.axTabControl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axTabControl.OcxState")));
            this.axTabControl.Size = new System.Drawing.Size(530, 228);
            this.axTabControl.TabIndex = 0;
            this.axTabControl.TabStop = false;
            // 
            // botaoCancelar
            // 
            this.botaoCancelar.Location = new System.Drawing.Point(439, 240);
            this.botaoCancelar.Name = "botaoCancelar";
            this.botaoCancelar.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("botaoCancelar.OcxState")));
            this.botaoCancelar.Size = new System.Drawing.Size(94, 21);
            this.botaoCancelar.TabIndex = 11;
            this.botaoCancelar.Text = "Cancelar";
            this.botaoCancelar.ClickEvent += new System.EventHandler(this.botaoCancelar_ClickEvent);
            // 
            // botaoImprimir
            // 
            this.botaoImprimir.Location = new System.Drawing.Point(340, 240);
            this.botaoImprimir.Name = "botaoImprimir";
            this.botaoImprimir.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("botaoImprimir.OcxState")));
            this.botaoImprimir.Size = new System.Drawing.Size(94, 21);
            this.botaoImprimir.TabIndex = 10;
            this.botaoImprimir.Text = "Imprimir";
            this.botaoImprimir.ClickEvent += new System.EventHandler(this.botaoImprimir_ClickEvent);
            // 
            // ckGarlavelPDF
            // 
            this.ckGarlavelPDF.AutoSize = true;
            this.ckGarlavelPDF.BackColor = System.Drawing.Color.Transparent;
            this.ckGarlavelPDF.Location = new System.Drawing.Point(295, 158);
            this.ckGarlavelPDF.Name = "ckGarlavelPDF";
            this.ckGarlavelPDF.Size = new System.Drawing.Size(229, 17);
            this.ckGarlavelPDF.TabIndex = 12;
            this.ckGarlavelPDF.Text = "Definir Garlavel PDF como impressora padrão";
            this.ckGarlavelPDF.UseVisualStyleBackColor = false;
            this.ckGarlavelPDF.CheckedChanged += new System.EventHandler(this.ckGarlavelPDF_CheckedChanged);
            // 
            // labelLinhas2
            // 
            this.labelLinhas2.AutoSize = true;
            this.labelLinhas2.Location = new System.Drawing.Point(247, 186);
            this.labelLinhas2.Name = "labelLinhas2";
            this.labelLinhas2.Size = new System.Drawing.Size(34, 13);
            this.labelLinhas2.TabIndex = 8;
            this.labelLinhas2.Text = "linhas";
            // 
            // textoLinhas
            // 
            this.textoLinhas.DataField = null;
            this.textoLinhas.EditValue = null;
            this.textoLinhas.Location = new System.Drawing.Point(213, 183);
            this.textoLinhas.Name = "textoLinhas";
            this.textoLinhas.Size = new System.Drawing.Size(30, 20);
            this.textoLinhas.TabIndex = 8;
            this.textoLinhas.Value = 0;
            // 
            // labelLinhas
            // 
            this.labelLinhas.AutoSize = true;
            this.labelLinhas.Location = new System.Drawing.Point(127, 186);
            this.labelLinhas.Name = "labelLinhas";
            this.labelLinhas.Size = new System.Drawing.Size(85, 13);
            this.labelLinhas.TabIndex = 7;
            this.labelLinhas.Text = "Impressa a cada";
            // 
            // FormImpressao
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(541, 268);
            this.Controls.Add(this.ckGarlavelPDF);
            this.Controls.Add(this.labelLinhas2);
            this.Controls.Add(this.textoLinhas);
            this.Controls.Add(this.labelLinhas);
            this.Controls.Add(this.opPaisagem);
            this.Controls.Add(this.opRetrato);
            this.Controls.Add(this.axTabControlPage);
            this.Controls.Add(this.grupoLinha);
            this.Controls.Add(this.grupoOrientacao);
            this.Controls.Add(this.listImpressoras);
            this.Controls.Add(this.grupoImpressora);
            this.Controls.Add(this.axTabControl);
            this.Controls.Add(this.botaoCancelar);
            this.Controls.Add(this.botaoImprimir);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormImpressao";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Imprimir";
            ((System.ComponentModel.ISupportInitialize)(this.opPaisagem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.opRetrato)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axTabControlPage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grupoLinha)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grupoOrientacao)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listImpressoras)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grupoImpressora)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axTabControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoCancelar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoImprimir)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private AxXtremeSuiteControls.AxPushButton botaoImprimir;
        private AxXtremeSuiteControls.AxPushButton botaoCancelar;
        private AxXtremeSuiteControls.AxTabControl axTabControl;
        private AxXtremeSuiteControls.AxGroupBox grupoImpressora;
        private AxXtremeSuiteControls.AxListView listImpressoras;
        private AxXtremeSuiteControls.AxGroupBox grupoLinha;
        private AxXtremeSuiteControls.AxGroupBox grupoOrientacao;
        private AxXtremeSuiteControls.AxTabControlPage axTabControlPage;
        private AxXtremeSuiteControls.AxRadioButton opRetrato;
        private AxXtremeSuiteControls.AxRadioButton opPaisagem;
        private Garlavel.Controls.InteitoEdit textoLinhas;
        private Garlavel.Controls.LabelEdit labelLinhas;
        private Garlavel.Controls.LabelEdit labelLinhas2;
        private Garlavel.Controls.CheckBoxEdit ckGarlavelPDF;
    }
}
