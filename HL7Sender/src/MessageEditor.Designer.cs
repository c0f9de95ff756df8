namespace CommonControls;

partial class MessageView
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Timer tmrMain;
    private System.Windows.Forms.ToolTip toolTip;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.SplitContainer spMain;
    private System.Windows.Forms.TreeView tvStruct;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox txtMessage;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label lblStatus;
    private System.Windows.Forms.SplitContainer splStructure;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TreeView tvEventStructure;
    private System.Windows.Forms.Label lblEventStructrure;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.tmrMain = new System.Windows.Forms.Timer(this.components);
        this.toolTip = new System.Windows.Forms.ToolTip(this.components);
        this.splitContainer1 = new System.Windows.Forms.SplitContainer();
        this.spMain = new System.Windows.Forms.SplitContainer();
        this.splStructure = new System.Windows.Forms.SplitContainer();
        this.tvStruct = new System.Windows.Forms.TreeView();
        this.label3 = new System.Windows.Forms.Label();
        this.tvEventStructure = new System.Windows.Forms.TreeView();
        this.lblEventStructrure = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.txtMessage = new System.Windows.Forms.TextBox();
        this.label2 = new System.Windows.Forms.Label();
        this.lblStatus = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
        this.splitContainer1.Panel1.SuspendLayout();
        this.splitContainer1.Panel2.SuspendLayout();
        this.splitContainer1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.spMain)).BeginInit();
        this.spMain.Panel1.SuspendLayout();
        this.spMain.Panel2.SuspendLayout();
        this.spMain.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.splStructure)).BeginInit();
        this.splStructure.Panel1.SuspendLayout();
        this.splStructure.Panel2.SuspendLayout();
        this.splStructure.SuspendLayout();
        this.SuspendLayout();
        // 
        // tmrMain
        // 
        this.tmrMain.Tick += new System.EventHandler(this.tmrMain_Tick);
        // 
        // splitContainer1
        // 
        this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
        this.splitContainer1.IsSplitterFixed = true;
        this.splitContainer1.Location = new System.Drawing.Point(0, 0);
        this.splitContainer1.Name = "splitContainer1";
        this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
        // 
        // splitContainer1.Panel1
        // 
        this.splitContainer1.Panel1.Controls.Add(this.spMain);
        // 
        // splitContainer1.Panel2
        // 
        this.splitContainer1.Panel2.Controls.Add(this.lblStatus);
        this.splitContainer1.Size = new System.Drawing.Size(673, 178);
        this.splitContainer1.SplitterDistance = 149;
        this.splitContainer1.TabIndex = 0;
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
        this.spMain.Panel1.Controls.Add(this.splStructure);
        this.spMain.Panel1.Controls.Add(this.label1);
        // 
        // spMain.Panel2
        // 
        this.spMain.Panel2.BackColor = System.Drawing.Color.White;
        this.spMain.Panel2.Controls.Add(this.txtMessage);
        this.spMain.Panel2.Controls.Add(this.label2);
        this.spMain.Size = new System.Drawing.Size(673, 149);
        this.spMain.SplitterDistance = 225;
        this.spMain.TabIndex = 1;
        // 
        // splStructure
        // 
        this.splStructure.Dock = System.Windows.Forms.DockStyle.Fill;
        this.splStructure.Location = new System.Drawing.Point(0, 0);
        this.splStructure.Name = "splStructure";
        this.splStructure.Orientation = System.Windows.Forms.Orientation.Horizontal;
        // 
        // splStructure.Panel1
        // 
        this.splStructure.Panel1.Controls.Add(this.tvStruct);
        this.splStructure.Panel1.Controls.Add(this.label3);
        // 
        // splStructure.Panel2
        // 
        this.splStructure.Panel2.Controls.Add(this.tvEventStructure);
        this.splStructure.Panel2.Controls.Add(this.lblEventStructrure);
        this.splStructure.Size = new System.Drawing.Size(225, 149);
        this.splStructure.SplitterDistance = 74;
        this.splStructure.TabIndex = 4;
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
        this.tvStruct.Location = new System.Drawing.Point(0, 18);
        this.tvStruct.Margin = new System.Windows.Forms.Padding(0);
        this.tvStruct.Name = "tvStruct";
        this.tvStruct.ShowNodeToolTips = true;
        this.tvStruct.Size = new System.Drawing.Size(225, 56);
        this.tvStruct.TabIndex = 1;
        this.tvStruct.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvStruct_NodeMouseClick);
        // 
        // label3
        // 
        this.label3.Dock = System.Windows.Forms.DockStyle.Top;
        this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.label3.Location = new System.Drawing.Point(0, 0);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(225, 18);
        this.label3.TabIndex = 2;
        this.label3.Text = "Current messages structure";
        // 
        // tvEventStructure
        // 
        this.tvEventStructure.BackColor = System.Drawing.Color.White;
        this.tvEventStructure.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.tvEventStructure.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tvEventStructure.FullRowSelect = true;
        this.tvEventStructure.HideSelection = false;
        this.tvEventStructure.HotTracking = true;
        this.tvEventStructure.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.tvEventStructure.Location = new System.Drawing.Point(0, 18);
        this.tvEventStructure.Margin = new System.Windows.Forms.Padding(0);
        this.tvEventStructure.Name = "tvEventStructure";
        this.tvEventStructure.ShowNodeToolTips = true;
        this.tvEventStructure.Size = new System.Drawing.Size(225, 53);
        this.tvEventStructure.TabIndex = 4;
        // 
        // lblEventStructrure
        // 
        this.lblEventStructrure.Dock = System.Windows.Forms.DockStyle.Top;
        this.lblEventStructrure.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.lblEventStructrure.Location = new System.Drawing.Point(0, 0);
        this.lblEventStructrure.Name = "lblEventStructrure";
        this.lblEventStructrure.Size = new System.Drawing.Size(225, 18);
        this.lblEventStructrure.TabIndex = 3;
        // 
        // label1
        // 
        this.label1.BackColor = System.Drawing.Color.LightGray;
        this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
        this.label1.Location = new System.Drawing.Point(0, 0);
        this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(225, 149);
        this.label1.TabIndex = 3;
        this.label1.Text = "Message structure";
        // 
        // txtMessage
        // 
        this.txtMessage.BackColor = System.Drawing.Color.White;
        this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.txtMessage.Dock = System.Windows.Forms.DockStyle.Fill;
        this.txtMessage.HideSelection = false;
        this.txtMessage.Location = new System.Drawing.Point(0, 0);
        this.txtMessage.Margin = new System.Windows.Forms.Padding(0);
        this.txtMessage.MaxLength = 1000000;
        this.txtMessage.Multiline = true;
        this.txtMessage.Name = "txtMessage";
        this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.txtMessage.Size = new System.Drawing.Size(444, 149);
        this.txtMessage.TabIndex = 2;
        this.txtMessage.WordWrap = false;
        this.txtMessage.Click += new System.EventHandler(this.txtMessage_Click);
        this.txtMessage.DoubleClick += new System.EventHandler(this.txtMessage_DoubleClick);
        this.txtMessage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtMessage_KeyDown);
        this.txtMessage.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtMessageKeyUp);
        this.txtMessage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtMessageDown);
        // 
        // label2
        // 
        this.label2.BackColor = System.Drawing.Color.LightGray;
        this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
        this.label2.Location = new System.Drawing.Point(0, 0);
        this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(444, 149);
        this.label2.TabIndex = 4;
        this.label2.Text = "Message text";
        // 
        // lblStatus
        // 
        this.lblStatus.BackColor = System.Drawing.Color.LightGray;
        this.lblStatus.Dock = System.Windows.Forms.DockStyle.Fill;
        this.lblStatus.Location = new System.Drawing.Point(0, 0);
        this.lblStatus.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblStatus.Name = "lblStatus";
        this.lblStatus.Size = new System.Drawing.Size(673, 25);
        this.lblStatus.TabIndex = 5;
        this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // MessageEditor
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.White;
        this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.Controls.Add(this.splitContainer1);
        this.Name = "MessageEditor";
        this.Size = new System.Drawing.Size(673, 178);
        this.splitContainer1.Panel1.ResumeLayout(false);
        this.splitContainer1.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
        this.splitContainer1.ResumeLayout(false);
        this.spMain.Panel1.ResumeLayout(false);
        this.spMain.Panel2.ResumeLayout(false);
        this.spMain.Panel2.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.spMain)).EndInit();
        this.spMain.ResumeLayout(false);
        this.splStructure.Panel1.ResumeLayout(false);
        this.splStructure.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splStructure)).EndInit();
        this.splStructure.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
