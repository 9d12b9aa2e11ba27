namespace Buring
{
    partial class Form1
    {
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // textBox1
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Multiline = true;
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(520, 300);
            // button1
            this.button1.Location = new System.Drawing.Point(12, 324);
            this.button1.Size = new System.Drawing.Size(124, 30);
            this.button1.Text = "Update RTS5420";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // button2
            this.button2.Location = new System.Drawing.Point(144, 324);
            this.button2.Size = new System.Drawing.Size(124, 30);
            this.button2.Text = "Update RTS5411";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // button3
            this.button3.Location = new System.Drawing.Point(276, 324);
            this.button3.Size = new System.Drawing.Size(124, 30);
            this.button3.Text = "Update RTD2142";
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // button4
            this.button4.Location = new System.Drawing.Point(408, 324);
            this.button4.Size = new System.Drawing.Size(124, 30);
            this.button4.Text = "Install ST driver";
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // Form1
            this.ClientSize = new System.Drawing.Size(544, 366);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button4);
            this.Text = "Buring";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;
    }
}
