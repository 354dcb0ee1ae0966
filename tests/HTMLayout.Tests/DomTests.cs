/*
 * Tests of the element model over a shown page: loading, CSS lookups, markup edits, creating,
 * moving and deleting elements, attributes, styles, states and selection. Most tests load the Doc
 * markup into a fresh Page, look elements up by selector, change them and compare joined inner
 * texts. Failures are checked through the ElementException messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using HTMLayout;
using Xunit;

namespace HTMLayout.Tests
{
	public class DomTests
	{
		/// <summary>
		/// A div#a holds two paragraphs, p1 with a bold child, and is followed by a two-item list
		/// and an input. The input has exactly three attributes, which the attribute and state
		/// tests rely on.
		/// </summary>
		const string Doc = "<html><body><div id='a' class='box main'><p id='p1'>one <b>bold</b></p><p class='x'>two</p></div>" +
			"<ul><li>1</li><li title='it is'>2</li></ul><input id='in' type='text' value='hello'></body></html>";

		/// <summary>
		/// Joins InnerText with "|". An element with no text adds an empty part, so the input gives
		/// the trailing "|" in "one bold|two|".
		/// </summary>
		static string Texts(IEnumerable elements)
		{
			List<string> texts = new List<string>();
			foreach(Element e in elements)
				texts.Add(e.InnerText);
			return String.Join("|", texts);
		}

		[Fact]
		public void LoadingTextRaisesDocumentCompleteAndGivesTheRoot()
		{
			using(Page page = new Page(null)) {
				int complete = 0;
				page.Html.DocumentComplete += delegate { complete++; };
				page.Html.Text = Doc;
				// DocumentComplete fires once per load, including loads through LoadHtml.
				Assert.Equal(1, complete);
				Assert.True(page.Root.MatchesCSS("html"));
				page.Html.LoadHtml("<p id='q'>again</p>");
				Assert.Equal(2, complete);
				Assert.Equal("again", page.Root.GetElementById("q").InnerText);
				// Markup holding only a comment still yields an html root.
				page.Html.LoadHtml("<!-- note -->");
				Assert.Equal(3, complete);
				Assert.True(page.Root.MatchesCSS("html"));
			}
		}

		[Fact]
		public void TextSetBeforeTheHandleLoadsWhenItIsMade()
		{
			using(Form form = new Form()) {
				HtmlWindow html = new HtmlWindow();
				// The text is set while the control has no form yet. It is loaded once Show
				// creates the handle.
				html.Text = "<p id='early'>early</p>";
				form.Controls.Add(html);
				form.Show();
				Assert.Equal("early", html.GetRootElement().GetElementById("early").InnerText);
			}
		}

		[Fact]
		public void FindsElements()
		{
			using(Page page = new Page(Doc)) {
				Element root = page.Root, b = page.Find("b");
				Assert.Equal("one bold", root.GetElementById("p1").InnerText);
				Assert.Null(root.GetElementById("none"));
				// The selector is a format string, so "#{0}" with "p1" becomes "#p1". Two lookups
				// of one element compare equal with ==.
				Assert.True(root.FindOneByCSS("#{0}", "p1") == root.GetElementById("p1"));
				// A Hashtable lookup succeeds with a second wrapper for the same b, so wrappers of
				// one element act as equal keys.
				Assert.True(new Hashtable { { b, 1 } }.ContainsKey(page.Find("b")));
				Assert.Equal("one bold|two", Texts(root.FindAllByCSS("div.{0} p", "box")));
				Assert.Equal("a", b.FindOneParentByCSS("div").Id);
				// Ancestors come nearest first: p1 and then div a.
				Assert.Equal("p1|a", String.Join("|", Array.ConvertAll(b.FindAllParentsByCSS("[id]").ToArray(), e => ((Element)e).Id)));
				Assert.True(page.Find("li[title='it is']").MatchesCSS("ul > li"));
				Assert.False(b.MatchesCSS("p"));
				Assert.Equal("one bold|two", Texts(root.GetElementById("a").Children));
			}
		}

		[Fact]
		public void SelectorsFollowCombinatorsAndLists()
		{
			using(Page page = new Page(Doc)) {
				Element root = page.Root;
				// Both paragraphs sit inside the div, so none is a direct child of body, though
				// two are descendants.
				Assert.Empty(root.FindAllByCSS("body > p"));
				Assert.Equal(2, root.FindAllByCSS("body p").Count);
				// A selector list returns matches in document order, the text-less input adding an
				// empty part.
				Assert.Equal("one bold|two|", Texts(root.FindAllByCSS("p, #in")));
				Assert.Equal("2", page.Find("li[title=\"it is\"]").InnerText);
				Assert.Null(root.FindOneByCSS("div.box.other"));
				Assert.NotNull(root.FindOneByCSS("*.main.box"));
				// A malformed selector throws instead of returning nothing.
				ElementException e = Assert.Throws<ElementException>(() => root.FindAllByCSS("p["));
				Assert.Equal("Invalid parameter", e.Message);
			}
		}

		[Fact]
		public void ChangesTextAndMarkup()
		{
			using(Page page = new Page(Doc)) {
				Element div = page.Find("#a"), p = page.Find("p.x");
				// The text is formatted first, so "{0} {{x}}" with 3 becomes "3 {x}".
				p.SetInnerText("{0} {{x}}", 3);
				Assert.Equal("3 {x}", p.InnerText);
				// InnerText takes plain text, so "<i>" stays literal and no i element appears.
				p.InnerText = "<i>";
				Assert.Equal("<i>", p.InnerText);
				Assert.Null(page.Find("i"));
				p.ReplaceHtml("<i>m</i>");
				p.AppendHtml("<i>z</i>");
				p.InsertHtml("<i>{0}</i>", "a");
				// Replace leaves "m", append gives "mz", and insert puts "a" in front for "amz".
				Assert.Equal("amz", p.InnerText);
				p.InsertBefore("<span>before</span>");
				p.InsertAfter("<span>after</span>");
				Assert.Equal("one bold|before|amz|after", Texts(div.Children));
				p.ReplaceOuterHtml("<em>new</em>");
				Assert.Equal("one bold|before|new|after", Texts(div.Children));
				div.Update();
				// The root has no parent to insert beside, so this fails.
				ElementException e = Assert.Throws<ElementException>(() => page.Root.InsertBefore("<p>x</p>"));
				Assert.Equal("Invalid parameter", e.Message);
			}
		}

		[Fact]
		public void CreatesMovesAndDeletesElements()
		{
			using(Page page = new Page(Doc)) {
				// Built elements are detached until inserted; "0" is the text of the first.
				Element ul = page.Find("ul"), first = new Element("li", "0"), plain = new Element("li");
				ul.Children.Insert(0, first);
				// Index 9 is past the three current children, and the element lands at the end.
				ul.Children.Insert(9, plain);
				plain.InnerText = "3";
				Assert.Equal("0|1|2|3", Texts(ul.Children));
				// Detaching removes the element from the list but keeps it usable, and it is
				// inserted again below.
				first.DetachFromDOM();
				Assert.Equal("1|2|3", Texts(ul.Children));
				ul.Children.Insert(1, first);
				Assert.Equal("1|0|2|3", Texts(ul.Children));
				Element other = page.Find("li");
				// Other was found before the delete and points to the same first li, so its handle
				// becomes invalid.
				page.Find("li").Delete();
				Assert.Equal("0|2|3", Texts(ul.Children));
				ElementException e = Assert.Throws<ElementException>(() => other.InnerText);
				Assert.Equal("Invalid handle.", e.Message);
				// Inserting the list into its own item would put an ancestor under its descendant,
				// so the call fails.
				e = Assert.Throws<ElementException>(() => page.Find("li").Children.Insert(0, ul));
				Assert.Equal("Invalid parameter", e.Message);
				// After the root is deleted, a mouse move and a resize still leave the window able
				// to load new markup.
				page.Root.Delete();
				page.Html.Send(0x0200, 0, 5, 5);
				page.Form.Width += 10;
				page.Html.LoadHtml("<p>after</p>");
				Assert.Equal("after", page.Root.InnerText);
			}
		}

		[Fact]
		public void ReadsAndWritesAttributesAndStyles()
		{
			using(Page page = new Page(Doc)) {
				Element input = page.Find("input");
				List<string> pairs = new List<string>();
				foreach(KeyValuePair<string, string> pair in input.Attributes)
					pairs.Add(pair.Key + "=" + pair.Value);
				// Attributes enumerate in source order.
				Assert.Equal("id=in|type=text|value=hello", String.Join("|", pairs));
				input.Attributes["value"] = "\u00e9t\u00e9";
				Assert.Equal("\u00e9t\u00e9", input.Attributes["value"]);
				// Setting null removes the attribute.
				input.Attributes["type"] = null;
				Assert.Null(input.Attributes["type"]);
				input.StyleAttributes["color"] = "red";
				input.StyleAttributes["width"] = "10px";
				input.StyleAttributes["color"] = "blue";
				Assert.Equal("blue", input.StyleAttributes["color"]);
				// Setting color again moves it after width: color, then width, then color gives
				// "width: 10px; color: blue;".
				Assert.Equal("width: 10px; color: blue;", input.Attributes["style"]);
				input.StyleAttributes["width"] = null;
				Assert.Null(input.StyleAttributes["width"]);
				// Clear also drops id, so Id reads null.
				input.Attributes.Clear();
				Assert.Null(input.Id);
				Assert.False(input.Attributes.GetEnumerator().MoveNext());
			}
		}

		[Fact]
		public void SetsAndClearsStates()
		{
			using(Page page = new Page(Doc)) {
				Element input = page.Find("input");
				input.States.Checked = true;
				input.States.Disabled = true;
				Assert.True(input.States.Checked && input.States.Disabled);
				input.States.Checked = false;
				Assert.False(input.States.Checked);
				Assert.True(input.States.Disabled);
				// The first mask is set and the second cleared. Checked was already false, and
				// Collapsed is never set.
				input.States.SetAllStates(ElementStates.Expanded | ElementStates.ReadOnly, ElementStates.Disabled);
				Assert.True(input.States.Expanded && input.States.ReadOnly);
				Assert.False(input.States.Disabled || input.States.Collapsed);
			}
		}

		[Fact]
		public void SetsTheSelectionOnlyWhereSomethingTakesIt()
		{
			using(Page page = new Page(Doc)) {
				// An input takes a range or a bare call, while a div has nothing to take a
				// selection and reports failure.
				EditElement.FromElement(page.Find("input")).SetSelection(1, 3);
				EditElement.FromElement(page.Find("input")).SetSelection();
				ElementException e = Assert.Throws<ElementException>(() => EditElement.FromElement(page.Find("div")).SetSelection(0));
				Assert.Equal("Operation failed.", e.Message);
			}
		}
	}
}
