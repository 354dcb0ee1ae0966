/*
 * Tests for the design-time pieces. The text editor is run against a fake editor service that
 * fills in the dialog, and a designer subclass exposes its protected property and event filters.
 * Each test checks the dictionaries or values these pieces hand back.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using HTMLayout;
using Xunit;

namespace HTMLayout.Tests
{
	public class DesignTests
	{
		/// <summary>
		/// The property grid's side: shows the form, checks what it shows, types and presses a button.
		/// </summary>
		class EditorService : IWindowsFormsEditorService, IServiceProvider
		{
			/// <summary>
			/// Shown and Preview are filled in by ShowDialog. Typed and Save must be set before
			/// EditValue is called, and a null Typed fails at its Length.
			/// </summary>
			public string Shown, Preview, Typed;
			public bool Save;

			/// <summary>
			/// Returns itself only for the editor service type, which is how EditValue reaches
			/// ShowDialog.
			/// </summary>
			public object GetService(Type type) { return type == typeof(IWindowsFormsEditorService) ? this : null; }
			public void CloseDropDown() { }
			public void DropDownControl(Control control) { }

			/// <summary>
			/// Shows the editor form without blocking and types Typed into its first TextBox. It
			/// then reads the preview window's root text and clicks accept or cancel by Save,
			/// returning the form's resulting DialogResult.
			/// </summary>
			public DialogResult ShowDialog(Form form)
			{
				form.Show();
				TextBox text = (TextBox)Find(form, typeof(TextBox));
				Shown = text.Text;
				// Each prefix is set in turn, so "<p>" arrives as "<", "<p" and then "<p>", one
				// text change per character.
				for(int i = 1; i <= Typed.Length; i++)
					text.Text = Typed.Substring(0, i);
				Preview = ((HtmlWindow)Find(form, typeof(HtmlWindow))).GetRootElement().InnerText;
				(Save ? form.AcceptButton : form.CancelButton).PerformClick();
				return form.DialogResult;
			}

			/// <summary>
			/// Searches depth-first in Controls order and returns the first control of the type, or
			/// null if none matches.
			/// </summary>
			static Control Find(Control parent, Type type)
			{
				foreach(Control c in parent.Controls) {
					Control found = type.IsInstanceOfType(c) ? c : Find(c, type);
					if(found != null)
						return found;
				}
				return null;
			}
		}

		[Fact]
		public void TheTextEditorReturnsWhatWasSavedOnly()
		{
			EditorService service = new EditorService();
			service.Typed = "<p>new text</p>";
			service.Save = true;
			// The editor shows the old value, and its preview renders the typed markup as the text
			// "new text".
			Assert.Equal("<p>new text</p>", new HtmlTextEditor().EditValue(null, service, "<p>old</p>"));
			Assert.Equal("<p>old</p>", service.Shown);
			Assert.Equal("new text", service.Preview);
			service.Save = false;
			// When the dialog is cancelled, the value passed in comes back unchanged.
			Assert.Equal("<p>old</p>", new HtmlTextEditor().EditValue(null, service, "<p>old</p>"));
		}

		class Designer : HtmlWindowDesigner
		{
			public void Filter(IDictionary props, IDictionary events)
			{
				PostFilterProperties(props);
				PostFilterEvents(events);
			}
		}

		[Fact]
		public void TheDesignerDropsTheNamesItLists()
		{
			Hashtable props = new Hashtable { { "Font", 1 }, { "Text", 2 } };
			Hashtable events = new Hashtable { { "Click", 1 }, { "DocumentComplete", 2 } };
			new Designer().Filter(props, events);
			// Font and Click are removed while Text and DocumentComplete survive. The keys are
			// compared in Hashtable order, which a single remaining key makes fixed.
			Assert.Equal(new object[] { "Text" }, props.Keys);
			Assert.Equal(new object[] { "DocumentComplete" }, events.Keys);
		}
	}
}
