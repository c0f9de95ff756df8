using System.Windows.Forms;

namespace HL7Sender
{
    partial class MessageEditor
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.spMain = new System.Windows.Forms.SplitContainer();
            this.tvStruct = new System.Windows.Forms.TreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.txtMessage = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tmrMain = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.lblStatus = new System.Windows.Forms.Label();
            this.spMain.Panel1.SuspendLayout();
            this.spMain.Panel2.SuspendLayout();
            this.spMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // spMain
            // 
            this.spMain.BackColor = System.Drawing.Color.LightGray;
            this.spMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spMain.Location = new System.Drawing.Point(0, 0);
            this.spMain.Margin = new System.Windows.Forms.Padding(0);
            this.spMain.Name = "spMain";
            // 
            // spMain.Panel1
            // 
            this.spMain.Panel1.Controls.Add(this.tvStruct);
            this.spMain.Panel1.Controls.Add(this.label1);
            // 
            // spMain.Panel2
            // 
            this.spMain.Panel2.BackColor = System.Drawing.Color.White;
            this.spMain.Panel2.Controls.Add(this.lblStatus);
            this.spMain.Panel2.Controls.Add(this.txtMessage);
            this.spMain.Panel2.Controls.Add(this.label2);
            this.spMain.Size = new System.Drawing.Size(897, 219);
            this.spMain.SplitterDistance = 300;
            this.spMain.SplitterWidth = 5;
            this.spMain.TabIndex = 0;
            // 
            // tvStruct
            // 
            this.tvStruct.BackColor = System.Drawing.Color.White;
            this.tvStruct.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvStruct.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvStruct.FullRowSelect = true;
            this.tvStruct.HideSelection = false;
            this.tvStruct.HotTracking = true;
            this.tvStruct.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.tvStruct.Location = new System.Drawing.Point(0, 26);
            this.tvStruct.Margin = new System.Windows.Forms.Padding(0);
            this.tvStruct.Name = "tvStruct";
            this.tvStruct.ShowNodeToolTips = true;
            this.tvStruct.Size = new System.Drawing.Size(300, 193);
            this.tvStruct.TabIndex = 1;
            this.tvStruct.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvStruct_NodeMouseClick);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.LightGray;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(300, 26);
            this.label1.TabIndex = 3;
            this.label1.Text = "Message structure";
            // 
            // txtMessage
            // 
            this.txtMessage.BackColor = System.Drawing.Color.White;
            this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtMessage.HideSelection = false;
            this.txtMessage.Location = new System.Drawing.Point(0, 26);
            this.txtMessage.Margin = new System.Windows.Forms.Padding(0);
            this.txtMessage.Multiline = true;
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtMessage.Size = new System.Drawing.Size(592, 193);
            this.txtMessage.TabIndex = 2;
            this.txtMessage.WordWrap = false;
            this.txtMessage.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtMessageKeyUp);
            this.txtMessage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtMessageDown);
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.LightGray;
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(592, 26);
            this.label2.TabIndex = 4;
            this.label2.Text = "Message text";
            // 
            // tmrMain
            // 
            this.tmrMain.Tick += new System.EventHandler(this.tmrMain_Tick);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.BackColor = System.Drawing.Color.LightGray;
            this.lblStatus.Location = new System.Drawing.Point(115, 2);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(457, 19);
            this.lblStatus.TabIndex = 5;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // MessageEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.spMain);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "MessageEditor";
            this.Size = new System.Drawing.Size(897, 219);
            this.spMain.Panel1.ResumeLayout(false);
            this.spMain.Panel2.ResumeLayout(false);
            this.spMain.Panel2.PerformLayout();
            this.spMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private SplitContainer spMain;
        private TextBox txtMessage;
        private TreeView tvStruct;
        private Timer tmrMain;
        private Label label1;
        private Label label2;
        private ToolTip toolTip;
        private Label lblStatus;
    }
}
