namespace DraneBex
{
    partial class ContactInfoControl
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
            this.buttonCalendar = new System.Windows.Forms.Button();
            this.buttonTask = new System.Windows.Forms.Button();
            this.buttonMemo = new System.Windows.Forms.Button();
            this.buttonJournal = new System.Windows.Forms.Button();
            this.labelDragInstructions = new System.Windows.Forms.Label();
            this.buttonCreateContact = new System.Windows.Forms.Button();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCalendar
            // 
            this.buttonCalendar.AllowDrop = true;
            this.buttonCalendar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCalendar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCalendar.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCalendar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonCalendar.ImageIndex = 0;
            this.buttonCalendar.Location = new System.Drawing.Point(0, 28);
            this.buttonCalendar.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCalendar.Name = "buttonCalendar";
            this.buttonCalendar.Size = new System.Drawing.Size(285, 101);
            this.buttonCalendar.TabIndex = 1;
            this.buttonCalendar.Text = "Calendar";
            this.buttonCalendar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonCalendar.UseVisualStyleBackColor = true;
            this.buttonCalendar.Click += new System.EventHandler(this.buttonEvent_Click);
            // 
            // buttonTask
            // 
            this.buttonTask.AllowDrop = true;
            this.buttonTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonTask.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonTask.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonTask.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonTask.ImageIndex = 0;
            this.buttonTask.Location = new System.Drawing.Point(0, 129);
            this.buttonTask.Margin = new System.Windows.Forms.Padding(0);
            this.buttonTask.Name = "buttonTask";
            this.buttonTask.Size = new System.Drawing.Size(285, 101);
            this.buttonTask.TabIndex = 2;
            this.buttonTask.Text = "Task";
            this.buttonTask.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonTask.UseVisualStyleBackColor = true;
            this.buttonTask.Click += new System.EventHandler(this.buttonTask_Click);
            // 
            // buttonMemo
            // 
            this.buttonMemo.AllowDrop = true;
            this.buttonMemo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonMemo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonMemo.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonMemo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonMemo.ImageIndex = 0;
            this.buttonMemo.Location = new System.Drawing.Point(0, 230);
            this.buttonMemo.Margin = new System.Windows.Forms.Padding(0);
            this.buttonMemo.Name = "buttonMemo";
            this.buttonMemo.Size = new System.Drawing.Size(285, 101);
            this.buttonMemo.TabIndex = 3;
            this.buttonMemo.Text = "Memo";
            this.buttonMemo.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonMemo.UseVisualStyleBackColor = true;
            this.buttonMemo.Click += new System.EventHandler(this.buttonMemo_Click);
            // 
            // buttonJournal
            // 
            this.buttonJournal.AllowDrop = true;
            this.buttonJournal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonJournal.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonJournal.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonJournal.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonJournal.ImageIndex = 0;
            this.buttonJournal.Location = new System.Drawing.Point(0, 331);
            this.buttonJournal.Margin = new System.Windows.Forms.Padding(0);
            this.buttonJournal.Name = "buttonJournal";
            this.buttonJournal.Size = new System.Drawing.Size(285, 101);
            this.buttonJournal.TabIndex = 4;
            this.buttonJournal.Text = "Journal";
            this.buttonJournal.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonJournal.UseVisualStyleBackColor = true;
            this.buttonJournal.Click += new System.EventHandler(this.buttonJournal_Click);
            // 
            // labelDragInstructions
            // 
            this.labelDragInstructions.AutoSize = true;
            this.labelDragInstructions.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDragInstructions.Location = new System.Drawing.Point(0, 0);
            this.labelDragInstructions.Margin = new System.Windows.Forms.Padding(0);
            this.labelDragInstructions.Name = "labelDragInstructions";
            this.labelDragInstructions.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.labelDragInstructions.Size = new System.Drawing.Size(285, 28);
            this.labelDragInstructions.TabIndex = 5;
            this.labelDragInstructions.Text = "Drag and drop email to create:";
            // 
            // buttonCreateContact
            // 
            this.buttonCreateContact.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCreateContact.Location = new System.Drawing.Point(8, 24);
            this.buttonCreateContact.Name = "buttonCreateContact";
            this.buttonCreateContact.Size = new System.Drawing.Size(239, 44);
            this.buttonCreateContact.TabIndex = 4;
            this.buttonCreateContact.Text = "Create new contact";
            this.buttonCreateContact.UseVisualStyleBackColor = true;
            this.buttonCreateContact.Click += new System.EventHandler(this.buttonCreateContact_Click);
            // 
            // flowLayoutPanelButtons
            // 
            this.flowLayoutPanelButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanelButtons.AutoScroll = true;
            this.flowLayoutPanelButtons.AutoSize = true;
            this.flowLayoutPanelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanelButtons.Controls.Add(this.labelDragInstructions);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonCalendar);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonTask);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonMemo);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonJournal);
            this.flowLayoutPanelButtons.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelButtons.Location = new System.Drawing.Point(0, 820);
            this.flowLayoutPanelButtons.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            this.flowLayoutPanelButtons.Size = new System.Drawing.Size(285, 432);
            this.flowLayoutPanelButtons.TabIndex = 7;
            this.flowLayoutPanelButtons.WrapContents = false;
            this.flowLayoutPanelButtons.SizeChanged += new System.EventHandler(this.flowLayoutPanelButtons_SizeChanged);
            // 
            // ContactInfoControl
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Controls.Add(this.buttonCreateContact);
            this.Controls.Add(this.flowLayoutPanelButtons);
            this.Name = "ContactInfoControl";
            this.Size = new System.Drawing.Size(354, 1252);
            this.SizeChanged += new System.EventHandler(this.ContactInfoControl_SizeChanged);
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.flowLayoutPanelButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonCalendar;
        private System.Windows.Forms.Button buttonTask;
        private System.Windows.Forms.Button buttonMemo;
        private System.Windows.Forms.Button buttonJournal;
        private System.Windows.Forms.Label labelDragInstructions;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelButtons;
        private System.Windows.Forms.Button buttonCreateContact;
    }
}
