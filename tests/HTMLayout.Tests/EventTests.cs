/*
 * Tests of how input, timers, popups, scrolling and loading reach behaviors and the window's
 * events. Messages are fed to the window as a user's mouse and keys would make them. A Probe
 * behavior is registered under the name used in markup styles, and each test compares its log or
 * the event handlers' lists with the expected order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using HTMLayout;
using Xunit;

namespace HTMLayout.Tests
{
	public class EventTests
	{
		/// <summary>
		/// WM_MOUSEMOVE is sent with MK_MBUTTON to report a held middle button, which logs as
		/// "Middle".
		/// </summary>
		const int WM_SIZE = 0x0005, WM_MOUSEMOVE = 0x0200, WM_KEYDOWN = 0x0100, WM_CHAR = 0x0102, MK_MBUTTON = 0x10;

		/// <summary>
		/// A behaviour that writes down what reaches it and handles what Handles names.
		/// </summary>
		class Probe : Behavior
		{
			public List<string> Log = new List<string>();
			public string Handles = "";
			/// <summary>
			/// Counts down on each tick. The second tick returns false, and the behavior test logs
			/// exactly two ticks.
			/// </summary>
			public int Timers = 2;

			public Probe(string name) : base(name, EventGroups.Mouse | EventGroups.Key | EventGroups.Focus | EventGroups.Scroll |
				EventGroups.Timer | EventGroups.Size | EventGroups.BehaviorEvent | EventGroups.MethodCall)
			{
			}

			bool Note(string what)
			{
				Log.Add(what);
				// With Handles empty nothing is handled. Otherwise a note beginning with Handles,
				// such as "ButtonClick eaten" for "ButtonClick", returns true.
				return Handles.Length != 0 && what.StartsWith(Handles);
			}

			public override void OnAttached(bool sinking, Element elem) { Note("attached " + elem.Id); }
			public override void OnDetached(bool sinking, Element elem) { Note("detached " + elem.Id); }
			public override bool OnMouse(bool sinking, Element elem, Element target, Point pt, MouseEvents evt, MouseButtons btns, KeyboardStates keys)
			{
				// Logs only in the bubbling pass and only when the element itself is the target,
				// so clicks on child elements are not noted here.
				return !sinking && elem == target && Note(evt + " " + btns + " " + target.Id);
			}
			public override bool OnKey(bool sinking, Element elem, Element target, KeyEvents evt, uint keycode, KeyboardStates keystates)
			{
				return !sinking && Note(evt + " " + keycode + " " + keystates);
			}
			public override bool OnFocus(bool sinking, Element elem, Element target, bool getting_focus)
			{
				return !sinking && elem == target && Note("focus " + getting_focus);
			}
			public override bool OnTimer(Element elem) { Note("timer"); return --Timers > 0; }
			public override bool OnSize(Element elem) { return Note("size"); }
			public override bool OnScroll(bool sinking, Element elem, Element target, ScrollEvents evt, uint pos, bool vertical)
			{
				return Note(evt + " " + pos + " " + vertical);
			}
			public override bool OnEvent(bool sinking, Element elem, Element target, BehaviorEvents evt, EventReasons reason)
			{
				return !sinking && Note(evt + " " + target.Id);
			}
			public override bool OnMethod(Element elem, BehaviorMethodIdentifiers method_id) { return Note(method_id.ToString()); }
		}

		[Fact]
		public void ClicksOnLinksAndButtonsRaiseTheWindowsEvents()
		{
			using(Probe eat = new Probe("eat"))
			using(Page page = new Page("<a href='next.html'>link</a><button id='ok'>OK</button><button id='eaten' style='behavior:eat'>E</button>")) {
				List<string> clicks = new List<string>();
				page.Html.LinkClicked += delegate(object sender, LinkClickedEventArgs e) { clicks.Add(e.Url + " " + (e.Element == page.Find("a"))); };
				page.Html.ButtonClicked += delegate(object sender, ButtonClickedEventArgs e) { clicks.Add(e.Id); };
				// The eaten button's behavior claims its click, which then never reaches
				// ButtonClicked. Clicks give the link and "ok" twice, as the assertion expects.
				eat.Handles = "ButtonClick";
				page.Html.ClickAt(5, 5);
				page.Html.ClickAt(5, 25);
				page.Html.Key(0x0D);
				page.Html.ClickAt(5, 45);
				page.Html.Send(0x0201, 1, 5, 25);
				page.Html.Send(0x0202, 0, 5, 5);
				Assert.Equal(new[] { "next.html True", "ok", "ok" }, clicks);
				Assert.Contains("ButtonClick eaten", eat.Log);
			}
		}

		[Fact]
		public void ABehaviorSeesTheUsersInputAndTheElementsCalls()
		{
			using(Probe probe = new Probe("probe"))
			using(Page page = new Page("<div id='t' style='behavior:probe'>text<button id='b'>B</button></div>")) {
				Element div = page.Find("#t");
				// The logged order traces each input: the held-button move gives Enter and Move,
				// the click gives Down, focus and Up, and 0x10 with 'a' log as 16 and 97.
				page.Html.Send(WM_MOUSEMOVE, MK_MBUTTON, 5, 5);
				page.Html.ClickAt(5, 5);
				page.Html.Send(WM_KEYDOWN, 0x10, 0, 0);
				page.Html.Send(WM_CHAR, 'a', 0, 0);
				// The click lands on button b, so the div loses focus and sees b's ButtonClick,
				// while its own mouse filter drops b's mouse events.
				page.Html.ClickAt(5, 25);
				div.PostEvent(256, div, 0);
				page.Form.Width += 10;
				// Each pass sleeps and sends a move, during which the timer ticks; moving onto the
				// button logs Leave.
				div.SetTimer(1);
				for(int i = 0; i < 3; i++) {
					Thread.Sleep(5);
					page.Html.Send(WM_MOUSEMOVE, 0, 5, 25);
				}
				// Claiming the method lets SetSelection succeed on a div, where DomTests expects
				// "Operation failed." without a behavior.
				probe.Handles = "TextEditSetSelection";
				EditElement.FromElement(div).SetSelection(0, 1);
				// Loading new markup detaches the behavior, the last entry.
				page.Html.LoadHtml("<p>other</p>");
				Assert.Equal(new[] {
					"attached t", "Enter Middle t", "Move Middle t", "Down Left t", "focus True", "Up Left t",
					"Down 16 Shift", "Char 97 Shift", "focus False", "ButtonClick b", "FirstApplicationEventCode t",
					"size", "timer", "Leave 0 t", "timer", "TextEditSetSelection", "detached t" }, probe.Log);
			}
		}

		[Fact]
		public void AnUnregisteredNameAsksTheWindowForItsBehavior()
		{
			Probe probe = new Probe("gone");
			// Disposing unregisters the name, so the style's names go to the AttachBehavior event
			// in style order. Returning null for "other" attaches nothing.
			probe.Dispose();
			using(Page page = new Page(null)) {
				List<string> asked = new List<string>();
				page.Html.AttachBehavior += delegate(object sender, AttachBehaviorEventArgs e) {
					asked.Add(e.Name + " " + e.Element.Id);
					e.Behavior = (e.Name == "gone") ? probe : null;
				};
				page.Html.LoadHtml("<p id='x' style='color: red; behavior: gone other'>x</p>");
				Assert.Equal(new[] { "gone x", "other x" }, asked);
				Assert.Equal(new[] { "attached x" }, probe.Log);
			}
		}

		[Fact]
		public void WidgetsGetTheControlsTheWindowIsGiven()
		{
			using(Page page = new Page(null)) {
				List<string> log = new List<string>();
				TextBox box = new TextBox();
				bool abort = false, keep = false;
				// The first two loads get the box, and the third sets AbortCreation. The log then
				// shows no created entry for u.
				page.Html.CreateControl += delegate(object sender, CreateControlEventArgs e) {
					log.Add("create " + e.Element.Id);
					if(abort)
						e.AbortCreation = true;
					else
						e.Control = box;
				};
				page.Html.ControlCreated += delegate(object sender, ControlCreatedEventArgs e) { log.Add("created " + (e.Control == box)); };
				// When Handled stays false the window removes and disposes the control, as the
				// final asserts for the u load show.
				page.Html.DestroyControl += delegate(object sender, DestroyControlEventArgs e) { log.Add("destroy " + (e.Control == box)); e.Handled = keep; };
				page.Html.LoadHtml("<widget id='w'></widget>");
				Assert.True(page.Html.Controls.Contains(box));
				keep = true;
				page.Html.LoadHtml("<widget id='v'></widget>");
				Assert.True(page.Html.Controls.Contains(box));
				abort = true;
				keep = false;
				page.Html.LoadHtml("<widget id='u'></widget>");
				Assert.False(page.Html.Controls.Contains(box));
				Assert.True(box.IsDisposed);
				Assert.Equal(new[] { "create w", "created True", "destroy True", "create v", "created True", "destroy True", "create u" }, log);
			}
		}

		[Fact]
		public void ImagesAndStyleSheetsAreRequested()
		{
			using(Page page = new Page(null)) {
				List<string> urls = new List<string>();
				page.Html.ResourceRequested += delegate(object sender, UrlEventArgs e) { urls.Add(e.Url); e.Handled = true; };
				page.Html.LoadHtml("<html><head><link rel='stylesheet' href='s.css'><link rel='icon' href='i.ico'></head><body><img src='a.png'><img></body></html>");
				// Only the stylesheet link and the image with a source are requested, not the icon
				// or the image without one.
				Assert.Equal(new[] { "s.css", "a.png" }, urls);
			}
		}

		[Fact]
		public void PopupsCaptureAndScrollingReachTheirHandlers()
		{
			using(Probe root = new Probe("root"))
			using(Probe popup = new Probe("popup"))
			using(Page page = new Page("<html style='behavior:root'><body><p id='a'>a</p><p id='b'>b</p><p id='c'>c</p>" +
				"<div id='pop' style='behavior:popup'>menu</div></body></html>")) {
				Element pop = page.Find("#pop"), c = page.Find("#c");
				pop.ShowPopup(page.Find("#a"), AnchorStyles.Bottom);
				pop.HidePopup();
				// Showing and hiding log PopupReady and PopupDismissed after the attach.
				Assert.Equal(new[] { "attached pop", "PopupReady pop", "PopupDismissed pop" }, popup.Log);
				// While captured, a move over paragraph a reaches the popup as Enter and Move. The
				// move after release gives Leave, and GetRange skips the first three entries.
				pop.SetCapture();
				page.Html.Send(WM_MOUSEMOVE, 0, 5, 5);
				pop.ReleaseCapture();
				page.Html.Send(WM_MOUSEMOVE, 0, 5, 5);
				Assert.Equal(new[] { "Enter 0 pop", "Move 0 pop", "Leave 0 pop" }, popup.Log.GetRange(3, 3));
				// The resize makes the view small enough to scroll. Bringing c into view top- or
				// bottom-aligned logs positions 30 and 40 in the root's behavior.
				page.Html.Send(WM_SIZE, 0, 100, 30);
				c.ScrollToView(false);
				c.ScrollToView(true);
				Assert.Equal(new[] { "Pos 30 True", "Pos 40 True" }, root.Log.FindAll(s => s.StartsWith("Pos")));
			}
		}
	}
}
