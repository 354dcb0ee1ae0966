/*
 * A WinForms host opens an HtmlWindow filling a form and prints the window's document, link and
 * button events to the console. The page comes from the file named by the first argument, or from
 * the built-in markup.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace HTMLayout.Example
{
	static class Program
	{
		const string Page = "<html><body><p><a href='next.html'>Next page</a></p><button id='ok'>OK</button></body></html>";

		[STAThread]
		static void Main(string[] args)
		{
			Form form = new Form();
			HtmlWindow html = new HtmlWindow();
			
			html.Dock = DockStyle.Fill;
			// The handlers only log, so a link click changes nothing here.
			html.DocumentComplete += delegate { Console.WriteLine("DocumentComplete"); };
			html.LinkClicked += delegate(object sender, LinkClickedEventArgs e) { Console.WriteLine("LinkClicked " + e.Url); };
			html.ButtonClicked += delegate(object sender, ButtonClickedEventArgs e) { Console.WriteLine("ButtonClicked " + e.Id); };
			form.Controls.Add(html);
			form.Text = "HTMLayout example";
			// With no argument the built-in page loads. File.ReadAllText throws if the named file
			// is missing, before any window is shown.
			html.Text = (args.Length > 0) ? File.ReadAllText(args[0]) : Page;
			Application.Run(form);
		}
	}
}
