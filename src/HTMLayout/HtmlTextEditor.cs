/*
 * Edits an HTML string in a modal dialog with a live preview. HtmlTextEditor is a design-time
 * UITypeEditor: it hands the current value to HtmlTextEditorForm through TextToEdit, shows the
 * form through the Windows Forms editor service, and reads TextToEdit back only when the dialog
 * ends with OK. On Load the form builds its preview control, and from then on every change in the
 * text box is copied into that preview's Text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace HTMLayout {
	public partial class HtmlTextEditorForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Button SaveBtn;
		private System.Windows.Forms.Button CancelBtn;
		private System.Windows.Forms.TextBox HtmlText;
		private System.Windows.Forms.Panel ButtonPanel; 
		private System.Windows.Forms.Panel HtmlPanel;
		private System.Windows.Forms.Splitter Split;
		private System.Windows.Forms.Control Html;
		/// <summary>
		/// Carries the string both ways: the caller sets it before the form is shown, and only Save
		/// overwrites it.
		/// </summary>
		public string TextToEdit;
		
		private System.ComponentModel.Container components = null;
		
		public HtmlTextEditorForm () {
			Html = null;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
		private void InitializeComponent()
		{
         		this.ButtonPanel = new System.Windows.Forms.Panel();
         		this.CancelBtn = new System.Windows.Forms.Button();
         		this.SaveBtn = new System.Windows.Forms.Button();
         		this.HtmlText = new System.Windows.Forms.TextBox();
         		this.HtmlPanel = new System.Windows.Forms.Panel();
         		this.Split = new System.Windows.Forms.Splitter();
         		this.ButtonPanel.SuspendLayout();
         		this.SuspendLayout();
         		// 
         		// ButtonPanel
         		// 
         		this.ButtonPanel.Controls.Add(this.CancelBtn);
         		this.ButtonPanel.Controls.Add(this.SaveBtn);
         		this.ButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
         		this.ButtonPanel.Location = new System.Drawing.Point(0, 403);
         		this.ButtonPanel.Name = "ButtonPanel";
         		this.ButtonPanel.Size = new System.Drawing.Size(600, 40);
         		this.ButtonPanel.TabIndex = 0;
         		// 
         		// CancelBtn
         		// 
         		this.CancelBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
         		this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         		this.CancelBtn.Location = new System.Drawing.Point(303, 8);
         		this.CancelBtn.Name = "CancelBtn";
         		this.CancelBtn.TabIndex = 1;
         		this.CancelBtn.Text = "Cancel";
         		// 
         		// SaveBtn
         		// 
         		this.SaveBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
         		this.SaveBtn.Location = new System.Drawing.Point(223, 8);
         		this.SaveBtn.Name = "SaveBtn";
         		this.SaveBtn.TabIndex = 0;
         		this.SaveBtn.Text = "Save";
         		this.SaveBtn.Click += new System.EventHandler(this.SaveBtn_Click);
         		// 
         		// HtmlText
         		// 
         		this.HtmlText.AcceptsReturn = true;
         		this.HtmlText.AcceptsTab = true;
         		this.HtmlText.AutoSize = false;
         		this.HtmlText.Dock = System.Windows.Forms.DockStyle.Fill;
         		this.HtmlText.HideSelection = false;
         		this.HtmlText.Location = new System.Drawing.Point(0, 200);
         		this.HtmlText.Multiline = true;
         		this.HtmlText.Name = "HtmlText";
         		this.HtmlText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
         		this.HtmlText.Size = new System.Drawing.Size(600, 203);
         		this.HtmlText.TabIndex = 1;
         		this.HtmlText.Text = "";
         		this.HtmlText.TextChanged += new System.EventHandler(this.HtmlText_TextChanged);
         		// 
         		// HtmlPanel
         		// 
         		this.HtmlPanel.Dock = System.Windows.Forms.DockStyle.Top;
         		this.HtmlPanel.Location = new System.Drawing.Point(0, 0);
         		this.HtmlPanel.Name = "HtmlPanel";
         		this.HtmlPanel.Size = new System.Drawing.Size(600, 192);
         		this.HtmlPanel.TabIndex = 2;
         		// 
         		// Split
         		// 
         		this.Split.Cursor = System.Windows.Forms.Cursors.HSplit;
         		this.Split.Dock = System.Windows.Forms.DockStyle.Top;
         		this.Split.Location = new System.Drawing.Point(0, 192);
         		this.Split.Name = "Split";
         		this.Split.Size = new System.Drawing.Size(600, 8);
         		this.Split.TabIndex = 3;
         		this.Split.TabStop = false;
         		// 
         		// HtmlTextEditorForm
         		// 
         		this.AcceptButton = this.SaveBtn;
         		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         		this.CancelButton = this.CancelBtn;
         		this.ClientSize = new System.Drawing.Size(600, 443);
         		this.Controls.Add(this.HtmlText);
         		this.Controls.Add(this.Split);
         		this.Controls.Add(this.HtmlPanel);
         		this.Controls.Add(this.ButtonPanel);
         		this.MinimizeBox = false;
         		this.Name = "HtmlTextEditorForm";
         		this.ShowInTaskbar = false;
         		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
         		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         		this.Text = "HtmlTextEditorForm";
         		this.Load += new System.EventHandler(this.HtmlTextEditorForm_Load);
         		this.ButtonPanel.ResumeLayout(false);
         		this.ResumeLayout(false);
		} 
		#endregion
		
		private void HtmlTextEditorForm_Load(object sender, System.EventArgs e) {
			// The preview goes in first: HtmlText_TextChanged writes to it.
			Html = new HtmlWindow();
			Html.Dock = DockStyle.Fill;
			HtmlPanel.Controls.Add(Html);
			// Assigning the text raises TextChanged, so the preview shows the starting value
			// without a separate call.
			HtmlText.Text = TextToEdit;
		}
		
		private void HtmlText_TextChanged(object sender, System.EventArgs e) {
			Html.Text = HtmlText.Text;
		}
		
		private void SaveBtn_Click(object sender, System.EventArgs e) {
			TextToEdit = HtmlText.Text;
			// EditValue checks for OK. Cancel ends the dialog with its own DialogResult and leaves
			// TextToEdit as it was passed in.
			this.DialogResult = DialogResult.OK;
			Close();
		}
	}

  public class HtmlTextEditor : System.Drawing.Design.UITypeEditor {
		
		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(
			System.ComponentModel.ITypeDescriptorContext ctx) 
		{
			return System.Drawing.Design.UITypeEditorEditStyle.Modal;
		}
		
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext ctx,
			IServiceProvider provider, object value) 
		{
			System.Windows.Forms.Design.IWindowsFormsEditorService service =
				(System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(
				typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
			
			using(HtmlTextEditorForm form = new HtmlTextEditorForm()) {
				// A value that is not a string arrives here as null.
				form.TextToEdit = value as string;
				if(service.ShowDialog(form) == DialogResult.OK)
					return form.TextToEdit;
			}
			
			// Any result other than OK returns the original object, so the property keeps its old
			// value.
			return value;
		}
	}
}
