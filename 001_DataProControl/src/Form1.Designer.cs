namespace DataProControl
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.uxProtocol = new System.Windows.Forms.GroupBox();
            this.uxProt900 = new System.Windows.Forms.RadioButton();
            this.uxProt800 = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.uxCustom = new System.Windows.Forms.ComboBox();
            this.uxDesigner = new System.Windows.Forms.GroupBox();
            this.uxDebugMode = new System.Windows.Forms.CheckBox();
            this.uxDisableComms = new System.Windows.Forms.CheckBox();
            this.uxProtocol.SuspendLayout();
            this.uxDesigner.SuspendLayout();
            this.SuspendLayout();
            // 
            // uxProtocol
            // 
            this.uxProtocol.Controls.Add(this.uxProt900);
            this.uxProtocol.Controls.Add(this.uxProt800);
            this.uxProtocol.Location = new System.Drawing.Point(12, 12);
            this.uxProtocol.Name = "uxProtocol";
            this.uxProtocol.Size = new System.Drawing.Size(142, 74);
            this.uxProtocol.TabIndex = 0;
            this.uxProtocol.TabStop = false;
            this.uxProtocol.Text = "Contoso CAN Bus Network";
            // 
            // uxProt900
            // 
            this.uxProt900.AutoSize = true;
            this.uxProt900.Location = new System.Drawing.Point(15, 42);
            this.uxProt900.Name = "uxProt900";
            this.uxProt900.Size = new System.Drawing.Size(99, 17);
            this.uxProt900.TabIndex = 1;
            this.uxProt900.TabStop = true;
            this.uxProt900.Text = "ST900 Protocol";
            this.uxProt900.UseVisualStyleBackColor = true;
            this.uxProt900.CheckedChanged += new System.EventHandler(this.uxProt900_CheckedChanged);
            // 
            // uxProt800
            // 
            this.uxProt800.AutoSize = true;
            this.uxProt800.Location = new System.Drawing.Point(15, 19);
            this.uxProt800.Name = "uxProt800";
            this.uxProt800.Size = new System.Drawing.Size(99, 17);
            this.uxProt800.TabIndex = 0;
            this.uxProt800.TabStop = true;
            this.uxProt800.Text = "ST800 Protocol";
            this.uxProt800.UseVisualStyleBackColor = true;
            this.uxProt800.CheckedChanged += new System.EventHandler(this.uxProt800_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 89);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Version:";
            // 
            // uxCustom
            // 
            this.uxCustom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uxCustom.FormattingEnabled = true;
            this.uxCustom.Items.AddRange(new object[] {
            "Drag",
            "Commercial",
            "Standard"});
            this.uxCustom.Location = new System.Drawing.Point(12, 105);
            this.uxCustom.Name = "uxCustom";
            this.uxCustom.Size = new System.Drawing.Size(121, 21);
            this.uxCustom.TabIndex = 2;
            this.uxCustom.SelectedIndexChanged += new System.EventHandler(this.uxCustom_SelectedIndexChanged);
            // 
            // uxDesigner
            // 
            this.uxDesigner.Controls.Add(this.uxDisableComms);
            this.uxDesigner.Controls.Add(this.uxDebugMode);
            this.uxDesigner.Location = new System.Drawing.Point(160, 12);
            this.uxDesigner.Name = "uxDesigner";
            this.uxDesigner.Size = new System.Drawing.Size(121, 74);
            this.uxDesigner.TabIndex = 3;
            this.uxDesigner.TabStop = false;
            this.uxDesigner.Text = "Designer";
            // 
            // uxDebugMode
            // 
            this.uxDebugMode.AutoSize = true;
            this.uxDebugMode.Location = new System.Drawing.Point(6, 19);
            this.uxDebugMode.Name = "uxDebugMode";
            this.uxDebugMode.Size = new System.Drawing.Size(58, 17);
            this.uxDebugMode.TabIndex = 4;
            this.uxDebugMode.Text = "Debug";
            this.uxDebugMode.UseVisualStyleBackColor = true;
            this.uxDebugMode.CheckedChanged += new System.EventHandler(this.uxDebugMode_CheckedChanged);
            // 
            // uxDisableComms
            // 
            this.uxDisableComms.AutoSize = true;
            this.uxDisableComms.Location = new System.Drawing.Point(6, 42);
            this.uxDisableComms.Name = "uxDisableComms";
            this.uxDisableComms.Size = new System.Drawing.Size(98, 17);
            this.uxDisableComms.TabIndex = 5;
            this.uxDisableComms.Text = "Disable Comms";
            this.uxDisableComms.UseVisualStyleBackColor = true;
            this.uxDisableComms.CheckedChanged += new System.EventHandler(this.uxDisableComms_CheckedChanged);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightYellow;
            this.ClientSize = new System.Drawing.Size(295, 138);
            this.Controls.Add(this.uxDesigner);
            this.Controls.Add(this.uxCustom);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.uxProtocol);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "DataPro Control Panel";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.uxProtocol.ResumeLayout(false);
            this.uxProtocol.PerformLayout();
            this.uxDesigner.ResumeLayout(false);
            this.uxDesigner.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox uxProtocol;
        private System.Windows.Forms.RadioButton uxProt900;
        private System.Windows.Forms.RadioButton uxProt800;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox uxCustom;
        private System.Windows.Forms.GroupBox uxDesigner;
        private System.Windows.Forms.CheckBox uxDisableComms;
        private System.Windows.Forms.CheckBox uxDebugMode;
    }
}
