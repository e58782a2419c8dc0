namespace TestGwd
{
    partial class Form1
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnRecord = new System.Windows.Forms.Button();
            this.btnMonkey = new System.Windows.Forms.Button();
            this.checkFast = new System.Windows.Forms.CheckBox();
            this.comboLoop = new System.Windows.Forms.NumericUpDown();
            this.treeViewTCs = new TestGwd.MyTreeView();
            this.labelProgress = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.comboLoop)).BeginInit();
            this.SuspendLayout();
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(0, -1);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(84, 48);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(90, -1);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(84, 48);
            this.btnStop.TabIndex = 0;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnRecord
            // 
            this.btnRecord.Location = new System.Drawing.Point(180, -1);
            this.btnRecord.Name = "btnRecord";
            this.btnRecord.Size = new System.Drawing.Size(84, 48);
            this.btnRecord.TabIndex = 0;
            this.btnRecord.Text = "Record";
            this.btnRecord.UseVisualStyleBackColor = true;
            this.btnRecord.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnMonkey
            // 
            this.btnMonkey.Location = new System.Drawing.Point(270, -1);
            this.btnMonkey.Name = "btnMonkey";
            this.btnMonkey.Size = new System.Drawing.Size(84, 48);
            this.btnMonkey.TabIndex = 0;
            this.btnMonkey.Text = "Monkey";
            this.btnMonkey.UseVisualStyleBackColor = true;
            this.btnMonkey.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // checkFast
            // 
            this.checkFast.AutoSize = true;
            this.checkFast.Location = new System.Drawing.Point(368, 14);
            this.checkFast.Name = "checkFast";
            this.checkFast.Size = new System.Drawing.Size(48, 16);
            this.checkFast.TabIndex = 1;
            this.checkFast.Text = "Fast";
            this.checkFast.UseVisualStyleBackColor = true;
            this.checkFast.CheckedChanged += new System.EventHandler(this.checkFast_CheckedChanged);
            // 
            // comboLoop
            // 
            this.comboLoop.Location = new System.Drawing.Point(422, 12);
            this.comboLoop.Name = "comboLoop";
            this.comboLoop.Size = new System.Drawing.Size(55, 21);
            this.comboLoop.TabIndex = 4;
            this.comboLoop.ValueChanged += new System.EventHandler(this.comboLoop_ValueChanged);
          
            // 
            // treeViewTCs
            // 
            this.treeViewTCs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewTCs.CheckBoxes = true;
            this.treeViewTCs.Location = new System.Drawing.Point(0, 58);
            this.treeViewTCs.Name = "treeViewTCs";
            this.treeViewTCs.Size = new System.Drawing.Size(675, 625);
            this.treeViewTCs.TabIndex = 3;
            this.treeViewTCs.Tag = "";
            this.treeViewTCs.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeViewTCs_AfterCheck);
       
            // 
            // labelProgress
            // 
            this.labelProgress.AutoSize = true;
            this.labelProgress.Location = new System.Drawing.Point(499, 8);
            this.labelProgress.Name = "labelProgress";
            this.labelProgress.Size = new System.Drawing.Size(0, 12);
            this.labelProgress.TabIndex = 5;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(675, 683);
            this.Controls.Add(this.labelProgress);
            this.Controls.Add(this.comboLoop);
            this.Controls.Add(this.treeViewTCs);
            this.Controls.Add(this.checkFast);
            this.Controls.Add(this.btnMonkey);
            this.Controls.Add(this.btnRecord);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Name = "Form1";
            this.Text = "GWD test";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.comboLoop)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnRecord;
        private System.Windows.Forms.Button btnMonkey;
        private System.Windows.Forms.CheckBox checkFast;
        private System.Windows.Forms.NumericUpDown comboLoop;
        private MyTreeView treeViewTCs;
        private System.Windows.Forms.Label labelProgress;
    }
}
