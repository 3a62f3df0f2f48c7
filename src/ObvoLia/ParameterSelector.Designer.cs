using System.Drawing;
using System.Windows.Forms;

namespace ObvoLia
{
    partial class ParameterSelector
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox parameterComboBox;
        private System.Windows.Forms.Button yesButton;
        private System.Windows.Forms.Button noButton;
        private System.Windows.Forms.Label selectLabel;
        public System.Windows.Forms.CheckBox RegexCheckBox;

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
            var componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(ParameterSelector));
            parameterComboBox = new System.Windows.Forms.ComboBox();
            RegexCheckBox = new System.Windows.Forms.CheckBox();
            yesButton = new System.Windows.Forms.Button();
            noButton = new System.Windows.Forms.Button();
            selectLabel = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // comboBox1
            // 
            parameterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            parameterComboBox.FormattingEnabled = true;
            parameterComboBox.Location = new System.Drawing.Point(12, 39);
            parameterComboBox.Name = "comboBox1";
            parameterComboBox.Size = new System.Drawing.Size(349, 21);
            parameterComboBox.TabIndex = 0;
            parameterComboBox.SelectedIndexChanged += ParameterComboBox_SelectedIndexChanged;
            // 
            // ckRGX
            // 
            RegexCheckBox.AutoSize = true;
            RegexCheckBox.Location = new System.Drawing.Point(12, 92);
            RegexCheckBox.Name = "ckRGX";
            RegexCheckBox.Size = new System.Drawing.Size(170, 17);
            RegexCheckBox.TabIndex = 1;
            RegexCheckBox.Text = "Can accept regex expression";
            RegexCheckBox.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            yesButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            yesButton.Location = new System.Drawing.Point(286, 86);
            yesButton.Name = "button1";
            yesButton.Size = new System.Drawing.Size(75, 23);
            yesButton.TabIndex = 2;
            yesButton.Text = "Yes";
            yesButton.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            noButton.DialogResult = System.Windows.Forms.DialogResult.No;
            noButton.Click += (sender, e) => ParameterItem = null;
            noButton.Location = new System.Drawing.Point(205, 86);
            noButton.Name = "button2";
            noButton.Size = new System.Drawing.Size(75, 23);
            noButton.TabIndex = 2;
            noButton.Text = "No";
            noButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            selectLabel.AutoSize = true;
            selectLabel.Location = new System.Drawing.Point(13, 17);
            selectLabel.Name = "label1";
            selectLabel.Size = new System.Drawing.Size(90, 13);
            selectLabel.TabIndex = 3;
            selectLabel.Text = "Select Parameter";
            // 
            // ParameterSelector
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(373, 121);
            Controls.Add(selectLabel);
            Controls.Add(noButton);
            Controls.Add(yesButton);
            Controls.Add(RegexCheckBox);
            Controls.Add(parameterComboBox);
            Icon = ((System.Drawing.Icon)(componentResourceManager.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ParameterSelector";
            Text = "Clear All Exsiting Values?";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
