/*
 * Shows a Revit document's stored numbering settings in a tree. On load, a drop-down list gets
 * five PropertyId values and selects the first, which raises the change handler. That handler
 * reads the settings through GlobalNumberingEx inside a transaction and rebuilds the tree, with
 * one root node per key and one child per character of its value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ObvoLia
{
	public class StorageChecker : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;

        private Document _doc
        {
            get;
            set;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="doc">The active Revit document.</param>
		public StorageChecker(Document doc)
		{
			InitializeComponent();
			_doc = doc;
		}

        /// <summary>
        /// Event handler of value changed for combo-box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCboKeyChanged(object sender, EventArgs e)
        {
			// Nothing is selected here, for example while the data source binds, so the tree is
			// left unchanged.
			if(cbo.SelectedValue == null)
            {
                return;
            }

			IDictionary<String, String> settings = new Dictionary<String, String>();
			// GetSettings is called inside a transaction that is started and then committed on the
			// document.
			using(Transaction t = new Transaction(_doc, StringLookup.crr(196851)))
			{
				t.Start();
				settings = GlobalNumberingEx.GetSettings(_doc);
				t.Commit();
			}

			// Clearing first keeps repeated selections from stacking duplicate nodes.
			tree.Nodes.Clear();
			foreach(var kvp in settings)
			{
				TreeNode node = new TreeNode(kvp.Key);
				String value = kvp.Value;
				// A value "AB" gives the key node children "A" and "B"; an empty value leaves the
				// key node with no children.
				for(int x = 0; x < value.Length; x++)
				{
					char ch = value[x];

					TreeNode characterNode = new TreeNode(ch.ToString());
					node.Nodes.Add(characterNode);
				}
				tree.Nodes.Add(node);
			}
		}

        /// <summary>
        /// Event handler for form load event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, EventArgs e)
        {
			List<PropertyId> propertyIds = new List<PropertyId>
			{
				PropertyId.RefPriSysNo1,
				PropertyId.RefPriSysNo2,
				PropertyId.RefCompOccNo,
				PropertyId.RefCompTypeNo1,
				PropertyId.RefCompTypeNo2
			};

			cbo.DataSource = propertyIds;
			// Setting index 0 raises SelectedIndexChanged, which fills the tree for the first
			// time.
			cbo.SelectedIndex = 0;
        }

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
			this.tree = new System.Windows.Forms.TreeView();
			this.cbo = new System.Windows.Forms.ComboBox();
			this.btn = new System.Windows.Forms.Button();
			this.SuspendLayout();

			this.tree.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.tree.Location = new System.Drawing.Point(13, 40);
			this.tree.Name = "tree";
			this.tree.Size = new System.Drawing.Size(369, 369);
			this.tree.TabIndex = 0;
			this.cbo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbo.FormattingEnabled = true;
			this.cbo.Location = new System.Drawing.Point(13, 13);
			this.cbo.Name = "cbo";
			this.cbo.Size = new System.Drawing.Size(186, 21);
			this.cbo.TabIndex = 1;
			this.cbo.SelectedIndexChanged += new EventHandler(OnCboKeyChanged);
			this.btn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btn.Location = new System.Drawing.Point(307, 415);
			this.btn.Name = StringLookup.crr(224633);
			this.btn.Size = new System.Drawing.Size(75, 23);
			this.btn.TabIndex = 2;
			this.btn.Text = StringLookup.crr(224633);
			this.btn.UseVisualStyleBackColor = true;

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(394, 450);
			this.Controls.Add(this.btn);
			this.Controls.Add(this.cbo);
			this.Controls.Add(this.tree);
			this.Name = "OBVANEX Storage Checker";
			this.Text = "OBVANEX Storage Checker";
			this.Load += new EventHandler(OnLoaded);

			this.ResumeLayout(false);

		}

        private System.Windows.Forms.TreeView tree;
        private System.Windows.Forms.ComboBox cbo;
        private System.Windows.Forms.Button btn;
	}
}
