/*
 * Each test builds a Page and reads elements through its root. Send and the two helpers push
 * synthesized messages straight into the window procedure, so input arrives synchronously.
 */
using System;
using System.Windows.Forms;
using HTMLayout;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HTMLayout.Tests
{
	/// <summary>
	/// A shown Form with a docked HtmlWindow that takes the window messages a user's mouse and keys make.
	/// </summary>
	public class Page : IDisposable
	{
		public readonly Form Form = new Form();
		public readonly Window Html = new Window();

		public Page(string html)
		{
			Html.Dock = DockStyle.Fill;
			Form.Controls.Add(Html);
			Form.Show();
			if(html != null)
				Html.LoadHtml(html);
		}

		public Element Root { get { return Html.GetRootElement(); } }

		public Element Find(string css) { return Root.FindOneByCSS(css); }

		public void Dispose() { Form.Dispose(); }

		public class Window : HtmlWindow
		{
			public void Send(int msg, int wParam, int x, int y)
			{
				// Coordinates are packed as y in the high word and x in the low, so x 5, y 25
				// gives 0x00190005.
				Message m = Message.Create(Handle, msg, (IntPtr)wParam, (IntPtr)((y << 16) | (x & 0xFFFF)));
				WndProc(ref m);
			}

			public void ClickAt(int x, int y)
			{
				// A button press then release at one point, which the behavior test logs as Down
				// and Up.
				Send(0x0201, 1, x, y);
				Send(0x0202, 0, x, y);
			}

			public void Key(int code)
			{
				Send(0x0100, code, 0, 0);
				Send(0x0101, code, 0, 0);
			}
		}
	}
}
