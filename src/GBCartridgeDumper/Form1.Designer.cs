using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;

namespace GBCartridgeDumper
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
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cBSerialPorts = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.bConnetti = new System.Windows.Forms.Button();
            this.bDisconnetti = new System.Windows.Forms.Button();
            this.tBInfo = new System.Windows.Forms.TextBox();
            this.bInfo = new System.Windows.Forms.Button();
            this.bDump = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.bRAMDump = new System.Windows.Forms.Button();
            this.saveFileDialog2 = new System.Windows.Forms.SaveFileDialog();
            this.bRAMWrite = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(436, 115);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(92, 93);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // cBSerialPorts
            // 
            this.cBSerialPorts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cBSerialPorts.FormattingEnabled = true;
            this.cBSerialPorts.Location = new System.Drawing.Point(328, 46);
            this.cBSerialPorts.Name = "cBSerialPorts";
            this.cBSerialPorts.Size = new System.Drawing.Size(191, 21);
            this.cBSerialPorts.TabIndex = 1;
            this.cBSerialPorts.SelectedIndexChanged += new System.EventHandler(this.cBSerialPorts_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(325, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Porta seriale";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 314);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(550, 22);
            this.statusStrip1.TabIndex = 5;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(142, 17);
            this.toolStripStatusLabel1.Text = "Dispositivo non connesso";
            // 
            // bConnetti
            // 
            this.bConnetti.Enabled = false;
            this.bConnetti.Location = new System.Drawing.Point(328, 73);
            this.bConnetti.Name = "bConnetti";
            this.bConnetti.Size = new System.Drawing.Size(91, 23);
            this.bConnetti.TabIndex = 6;
            this.bConnetti.Text = "Connetti";
            this.bConnetti.UseVisualStyleBackColor = true;
            this.bConnetti.Click += new System.EventHandler(this.bConnetti_Click);
            // 
            // bDisconnetti
            // 
            this.bDisconnetti.Enabled = false;
            this.bDisconnetti.Location = new System.Drawing.Point(428, 73);
            this.bDisconnetti.Name = "bDisconnetti";
            this.bDisconnetti.Size = new System.Drawing.Size(91, 23);
            this.bDisconnetti.TabIndex = 6;
            this.bDisconnetti.Text = "Disconnetti";
            this.bDisconnetti.UseVisualStyleBackColor = true;
            this.bDisconnetti.Click += new System.EventHandler(this.bDisconnetti_Click);
            // 
            // tBInfo
            // 
            this.tBInfo.BackColor = System.Drawing.SystemColors.Info;
            this.tBInfo.Location = new System.Drawing.Point(22, 30);
            this.tBInfo.Multiline = true;
            this.tBInfo.Name = "tBInfo";
            this.tBInfo.ReadOnly = true;
            this.tBInfo.Size = new System.Drawing.Size(280, 250);
            this.tBInfo.TabIndex = 7;
            // 
            // bInfo
            // 
            this.bInfo.Enabled = false;
            this.bInfo.Location = new System.Drawing.Point(328, 119);
            this.bInfo.Name = "bInfo";
            this.bInfo.Size = new System.Drawing.Size(91, 23);
            this.bInfo.TabIndex = 8;
            this.bInfo.Text = "Leggi Info";
            this.bInfo.UseVisualStyleBackColor = true;
            this.bInfo.Click += new System.EventHandler(this.bInfo_Click);
            // 
            // bDump
            // 
            this.bDump.Enabled = false;
            this.bDump.Location = new System.Drawing.Point(428, 225);
            this.bDump.Name = "bDump";
            this.bDump.Size = new System.Drawing.Size(91, 23);
            this.bDump.TabIndex = 8;
            this.bDump.Text = "Salva ROM";
            this.bDump.UseVisualStyleBackColor = true;
            this.bDump.Click += new System.EventHandler(this.bDump_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(21, 287);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(507, 16);
            this.progressBar1.Step = 1;
            this.progressBar1.TabIndex = 9;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "File gb|*.gb|Tutti i file|*.*";
            this.saveFileDialog1.Title = "Salva ROM";
            // 
            // bRAMDump
            // 
            this.bRAMDump.Enabled = false;
            this.bRAMDump.Location = new System.Drawing.Point(328, 225);
            this.bRAMDump.Name = "bRAMDump";
            this.bRAMDump.Size = new System.Drawing.Size(91, 23);
            this.bRAMDump.TabIndex = 10;
            this.bRAMDump.Text = "Salva RAM";
            this.bRAMDump.UseVisualStyleBackColor = true;
            this.bRAMDump.Click += new System.EventHandler(this.bRAMDump_Click);
            // 
            // saveFileDialog2
            // 
            this.saveFileDialog2.Filter = "File sav|*.sav|Tutti i file|*.*";
            this.saveFileDialog2.Title = "Salva RAM";
            // 
            // bRAMWrite
            // 
            this.bRAMWrite.Enabled = false;
            this.bRAMWrite.Location = new System.Drawing.Point(328, 254);
            this.bRAMWrite.Name = "bRAMWrite";
            this.bRAMWrite.Size = new System.Drawing.Size(91, 23);
            this.bRAMWrite.TabIndex = 10;
            this.bRAMWrite.Text = "Scrivi RAM";
            this.bRAMWrite.UseVisualStyleBackColor = true;
            this.bRAMWrite.Click += new System.EventHandler(this.bRAMWrite_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "File sav|*.sav|Tutti i file|*.*";
            this.openFileDialog1.Title = "Scrivi RAM";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 336);
            this.Controls.Add(this.bRAMWrite);
            this.Controls.Add(this.bRAMDump);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.bDump);
            this.Controls.Add(this.bInfo);
            this.Controls.Add(this.tBInfo);
            this.Controls.Add(this.bDisconnetti);
            this.Controls.Add(this.bConnetti);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cBSerialPorts);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "GB Cartridge Dumper v.1.12";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private PictureBox pictureBox1;
        private ComboBox cBSerialPorts;
        private Label label1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private Button bConnetti;
        private Button bDisconnetti;
        private TextBox tBInfo;
        private Button bInfo;
        private Button bDump;
        private ProgressBar progressBar1;
        private SaveFileDialog saveFileDialog1;
        private Button bRAMDump;
        private SaveFileDialog saveFileDialog2;
        private Button bRAMWrite;
        private OpenFileDialog openFileDialog1;
    }
}
