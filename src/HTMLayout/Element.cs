/*
 * Wraps a native layout-engine element handle in a reference-counted .NET object and exposes DOM
 * editing, HTML and text replacement, searching, popups, timers, attributes, styles and state
 * flags on top of it. Every wrapper acquires its handle through TransferPointer, which releases
 * the previous handle and takes a use reference on the new one, so Dispose, SetTo, Invalidate and
 * Delete all pass through that one method. Engine calls return a status code that is stored in the
 * static m_lasterror and turned into an ElementException when it is non-zero. Searches hand a
 * GCHandle-wrapped ElementCallbackData through the engine to the caller's delegate, and the nested
 * collections re-read the element through its live Element reference on every access.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace HTMLayout
{
	public unsafe partial class Element : IDisposable
	{
		public Element()
		{
			m_elem = null;
		}

		public Element(string tag, string value) 
		{
			m_elem = null;
			Create(tag, value);
		}
		
		public Element(string tag) 
		{
			m_elem = null;
			Create(tag);
		}

		/// <summary>
		/// Adopting through TransferPointer means this wrapper holds its own use reference,
		/// independent of whoever supplied the pointer. If taking the reference fails, the wrapper
		/// is left invalid instead of throwing.
		/// </summary>
		public Element(void* elem)
		{
			m_elem = null;
			TransferPointer(elem);
		}

		/// <summary>
		/// Equality is by handle, so two wrappers built separately around the same native element
		/// compare equal. The casts to object keep the null checks from calling this operator
		/// recursively, and two nulls are equal.
		/// </summary>
		static public bool operator == (Element e1, Element e2) 
		{
			if((object)e1 == null)
				if((object)e2 == null) return true;
				else return false;
			
			if((object)e2 == null)
				return false;
			
			return e1.m_elem == e2.m_elem;
		}

		static public bool operator != (Element e1, Element e2) 
		{
			if((object)e1 == null)
				if((object)e2 == null) return false;
				else return true;
			
			if((object)e2 == null)
				return true;
			
			return e1.m_elem != e2.m_elem;
		}

		/// <summary>
		/// After this call both wrappers hold separate references to one handle. The old handle of
		/// this wrapper is released first.
		/// </summary>
		public void SetTo(Element elem)
		{
			if(elem == null) 
				throw new ArgumentNullException();

			TransferPointer(elem.m_elem);
		}

		/// <summary>
		/// Calling this again is harmless, because TransferPointer only releases a handle when
		/// m_elem is not null.
		/// </summary>
		public virtual void Dispose()
		{
			TransferPointer(null);
		}

		private void Create(string tag)
		{
			Create(tag, null);
		}

		/// <summary>
		/// A null tag or text turns into a null pointer through fixed. The new handle is adopted
		/// only after the engine call succeeds, so on failure m_elem keeps its previous value,
		/// which is null when called from the constructors.
		/// </summary>
		private void Create(string tag, string text)
		{
			void* elem;
			
			fixed(byte* ptag = ToBytes(tag))
			fixed(char* ptext = text) {
				if((m_lasterror = Module.HTMLayoutCreateElement((sbyte*)ptag, (ushort*)ptext, &elem)) != 0) {
					throw new ElementException(m_lasterror);
				}
			}
			
			TransferPointer(elem);
		}

		public bool IsValid()
		{
			return m_elem != null;
		}

		public void Invalidate()
		{
			TransferPointer(null);
		}

		public void DetachFromDOM()
		{
			if((m_lasterror = Module.HTMLayoutDetachElement(m_elem)) != 0) {
				throw new ElementException(m_lasterror);
			}
		}

		public void Delete()
		{
			// The handle is dropped only after the engine reports success; on an error the wrapper
			// still holds it.
			if((m_lasterror = Module.HTMLayoutDeleteElement(m_elem)) != 0) {
				throw new ElementException(m_lasterror);
			}
			
			TransferPointer(null);
		}
		
		public void Update()
		{
			Update(true);
		}
	
		public void Update(bool render_now)
		{
			if((m_lasterror = Module.HTMLayoutUpdateElement(m_elem, render_now?1:0)) != 0) {
				throw new ElementException(m_lasterror);
			}
		}

		public void SetCapture()
		{
			if((m_lasterror = Module.HTMLayoutSetCapture(m_elem)) != 0) {
				throw new ElementException(m_lasterror);
			}
		}

		public void ReleaseCapture()
		{
			// This neither uses this element's handle nor checks a result.
			Module.ReleaseCapture();
		}

		public void ScrollToView(bool TopOfView)
		{
			if((m_lasterror = Module.HTMLayoutScrollToView(m_elem, TopOfView?1:0)) != 0) {
				throw new ElementException(m_lasterror);
			}
		}

		public void SetInnerText(string value, params object [] pparams)
		{
			// The value goes through String.Format, so literal braces must be doubled, as in
			// "{{x}}".
			this.InnerText = String.Format(value, pparams);
		}

		public string InnerText
		{
			get
			{
				byte* text;
				
				// The engine returns a zero-terminated UTF-8 pointer; FromUtf8 turns a null
				// pointer into a null string.
				if((m_lasterror = Module.HTMLayoutGetElementInnerText(m_elem, &text)) != 0) {
					throw new ElementException(m_lasterror);
				}
				
				return FromUtf8(text);
			}
			set
			{
				byte[] text = ToBytes(value);
				
				fixed(byte* ptext = text) {
					// The length excludes the terminator that ToBytes appends, so "abc" is sent as
					// 4 bytes with length 3. A null value makes ToBytes return null, and
					// text.Length then throws NullReferenceException.
					if((m_lasterror = Module.HTMLayoutSetElementInnerText(m_elem, ptext, (uint)text.Length - 1)) != 0) {
						throw new ElementException(m_lasterror);
					}
				}
			}
		}

		public void SetHtml(SetTextType type, string value)
		{
			byte[] html = ToBytes(value);
			
			fixed(byte* phtml = html) {
				// The same length rule applies here. The placement comes from the SetTextType
				// value cast to uint, and each wrapper below fixes one such value.
				if((m_lasterror = Module.HTMLayoutSetElementHtml(m_elem, phtml, (uint)html.Length - 1, (uint)type)) != 0) {
					throw new ElementException(m_lasterror);
				}
			}
		}

		public void SetHtml(SetTextType type, string value, params object [] pparams)
		{
			// A call with only type and value binds to the two-argument overload, so text without
			// extra arguments is never formatted and its braces pass through unchanged. The same
			// holds for each formatting pair below.
			SetHtml(type, String.Format(value, pparams));
		}

		public void ReplaceHtml(string value, params object [] pparams)
		{
			ReplaceHtml(String.Format(value, pparams));
		}
		
		public void ReplaceHtml(string value)
		{
			SetHtml(SetTextType.InsideReplace, value);
		}

		public void AppendHtml(string value, params object [] pparams)
		{
			AppendHtml(String.Format(value, pparams));
		}
		
		public void AppendHtml(string value)
		{
			SetHtml(SetTextType.InsideAppendAfterLast, value);
		}

		public void InsertHtml(string value, params object [] pparams)
		{
			InsertHtml(String.Format(value, pparams));
		}
		
		public void InsertHtml(string value)
		{
			SetHtml(SetTextType.InsideInsertAtStart, value);
		}

		public void ReplaceOuterHtml(string value, params object [] pparams)
		{
			ReplaceOuterHtml(String.Format(value, pparams));
		}
		
		public void ReplaceOuterHtml(string value)
		{
			SetHtml(SetTextType.OutsideReplace, value);
		}

		public void InsertBefore(string value, params object [] pparams)
		{
			InsertBefore(String.Format(value, pparams));
		}
		
		public void InsertBefore(string value)
		{
			SetHtml(SetTextType.OutsideInsertBefore, value);
		}

		public void InsertAfter(string value, params object [] pparams)
		{
			InsertAfter(String.Format(value, pparams));
		}
		
		public void InsertAfter(string value)
		{
			SetHtml(SetTextType.OutsideInsertAfter, value);
		}

		public void SetTimer(uint milliseconds)
		{
			if((m_lasterror = Module.HTMLayoutSetTimer(m_elem, milliseconds)) != 0) {
				throw new ElementException(m_lasterror);
			}
		}

		public void PostEvent(uint AppCode, Element Source, uint Reason) 
		{
			if(Source == null)
				throw new ArgumentNullException();
			
			if((m_lasterror = Module.HTMLayoutPostEvent(m_elem,AppCode,Source.m_elem,Reason)) != 0) {
				throw new ElementException(m_lasterror);
			}
		}
		
		/// <summary>
		/// Anchor must not be null, because its handle is passed to the engine as the popup anchor.
		/// </summary>
		public void ShowPopup(Element Anchor, AnchorStyles AnchorStyle) 
		{
			uint anchor = 0;
			
			if(Anchor == null)
				throw new ArgumentNullException();

			// A single side maps to a fixed code: Top 8, Bottom 2, Left 4, Right 6. None, each
			// listed two-side combination and any other value, such as three sides, leave anchor
			// at 0; for example Top|Left sends 0.
			switch(AnchorStyle) {
				case AnchorStyles.None: 
					break;

				case AnchorStyles.Top: 
					anchor = 8; 
					break;

				case AnchorStyles.Bottom: 
					anchor = 2; 
					break;

				case (AnchorStyles.Top|AnchorStyles.Bottom): 
					break;

				case AnchorStyles.Left: 
					anchor = 4; 
					break;

				case (AnchorStyles.Left|AnchorStyles.Right): 
					break;

				case (AnchorStyles.Left|AnchorStyles.Top): 
					break;
					
				case (AnchorStyles.Right|AnchorStyles.Top): 
					break;

				case (AnchorStyles.Right|AnchorStyles.Bottom): 
					break;

				case (AnchorStyles.Bottom|AnchorStyles.Left): 
					break;

				case AnchorStyles.Right: 
					anchor = 6; 
					break;
			}

			if((m_lasterror = Module.HTMLayoutShowPopup(m_elem,Anchor.m_elem,anchor)) != 0) {
				throw new ElementException(m_lasterror);
			}
		}

		public void HidePopup()
		{
			if((m_lasterror = Module.HTMLayoutHidePopup(m_elem)) != 0) {
				throw new ElementException(m_lasterror);
			}
		}

		// Predefined callbacks

		public class ElementCallbackData
		{
			public ElementCallbackHandler callback = null;
			public Element elem = null;
			public object param = null;
		}
	    
		/// <summary>
		/// This copies the visited element's handle into the Element passed as param. Param must be
		/// an Element, otherwise the `as` cast yields null and SetTo throws. It returns true,
		/// whereas _FindAllCallback returns false.
		/// </summary>
		public bool _FindFirstCallback(Element elem, object param)
		{
			(param as Element).SetTo(elem);
			return true;
		}
	       	
		/// <summary>
		/// The ArrayList passed as param receives each visited Element object as handed to the
		/// callback.
		/// </summary>
		public bool _FindAllCallback(Element elem, object param)
		{
			(param as ArrayList).Add(elem);
			return false;
		}

		public void VisitElements(string tag, string attr, string value, ElementCallbackHandler callback, object param, int depth)
		{
			// This call must come first, because it creates cb, which the engine call's argument
			// list reads.
			GCHandle data = NewCallbackData(callback, param);
			
			try {
				// A null tag or attr becomes a null pointer.
				fixed(byte* ptag = ToBytes(tag), pattr = ToBytes(attr))
				fixed(char* pvalue = value) {
					m_lasterror = Module.HTMLayoutVisitElements(m_elem, (sbyte*)ptag, (sbyte*)pattr, (ushort*)pvalue, cbs.Pointer(cb.elementCallback), GCHandle.ToIntPtr(data).ToPointer(), (uint)depth);
				}
			}
			finally {
				// The handle is freed in finally so that it is released even when an exception
				// escapes. The stored error is checked only afterwards, so nothing leaks before
				// the throw.
				data.Free();
			}
			
			if(m_lasterror != 0) {
				throw new ElementException(m_lasterror);
			}
		}

		public void SelectElements(string css, ElementCallbackHandler callback, object param)
		{
			GCHandle data = NewCallbackData(callback, param);
			
			try {
				fixed(byte* pcss = ToBytes(css)) {
					// The CSS selector is passed as zero-terminated UTF-8 from ToBytes.
					m_lasterror = Module.HTMLayoutSelectElements(m_elem, (sbyte*)pcss, cbs.Pointer(cb.elementCallback), GCHandle.ToIntPtr(data).ToPointer());
				}
			}
			finally {
				data.Free();
			}
			
			if(m_lasterror != 0) {
				throw new ElementException(m_lasterror);
			}
		}

		/// <summary>
		/// Pins the data that Module.ElementCallback hands to the callback; the caller frees the handle.
		/// </summary>
		private GCHandle NewCallbackData(ElementCallbackHandler callback, object param)
		{
			ElementCallbackData data = new ElementCallbackData();
			
			data.callback = callback;
			// This lets the callback side see which element started the search.
			data.elem = this;
			data.param = param;
			// cb is created on first use and then kept on this instance for later searches.
			if(cb == null)
				cb = new cbs();
			
			return GCHandle.Alloc(data);
		}

		public Element GetElementById(string Id)
		{
			if(Id == null)
				throw new ArgumentNullException();

			// The placeholder starts with no handle and only gets one if the callback calls SetTo
			// on it. Depth 0 and a null tag are passed to the visit.
			Element found = new Element();
			
			VisitElements(null, "id", Id, new ElementCallbackHandler(_FindFirstCallback), found, 0);
			
			if(found.m_elem != null)
				return found;
			
			// Disposing an empty placeholder releases nothing, because its handle is null.
			found.Dispose();
			return null;
		}

		public Element FindOneByCSS(string css, params object [] pparams)
		{
			return FindOneByCSS(String.Format(css, pparams));
		}

		public Element FindOneByCSS(string css)
		{
			if(css == null)
				throw new ArgumentNullException();

			Element found = new Element();
			
			SelectElements(css, new ElementCallbackHandler(_FindFirstCallback), found);
			
			// No match leaves found with a null handle, so the caller gets null instead of an
			// invalid wrapper.
			if(found.m_elem == null) {
				found.Dispose();
				return null;
			}
			
			return found;
		}

		public ArrayList FindAllByCSS(string css, params object [] pparams)
		{
			return FindAllByCSS(String.Format(css, pparams));
		}

		public ArrayList FindAllByCSS(string css)
		{
			if(css == null)
				throw new ArgumentNullException();

			ArrayList found = new ArrayList();
			
			SelectElements(css, new ElementCallbackHandler(_FindAllCallback), found);
			
			// The list is empty, not null, when nothing matches.
			return found;
		}

		public Element FindOneParentByCSS(string css, params object [] pparams)
		{
			return FindOneParentByCSS(String.Format(css, pparams));
		}

		public Element FindOneParentByCSS(string css)
		{
			// The search starts at the parent, so this element itself is never returned even if it
			// matches.
			void* parent;
			void* found = null;
			
			if((m_lasterror = Module.HTMLayoutGetParentElement(m_elem, &parent)) != 0) {
				throw new ElementException(m_lasterror);
			}
			
			// An element without a parent returns null without calling the selector.
			if(parent == null)
				return null;
			
			fixed(byte* pcss = ToBytes(css)) {
				if((m_lasterror = Module.HTMLayoutSelectParent(parent, (sbyte*)pcss, 0, &found)) != 0) {
					throw new ElementException(m_lasterror);
				}
			}
			
			// The new wrapper takes its own use reference on the found handle.
			return (found != null) ? new Element(found) : null;
		}

		public ArrayList FindAllParentsByCSS(string css, params object [] pparams)
		{
			return FindAllParentsByCSS(String.Format(css, pparams));
		}

		public ArrayList FindAllParentsByCSS(string css)
		{
			ArrayList parents = new ArrayList();
			
			// Each hit becomes the start of the next search, and FindOneParentByCSS begins at that
			// hit's parent. Hits are added in the order found, and the loop ends at the first
			// search that returns null.
			for(Element parent = FindOneParentByCSS(css); parent != null; parent = parent.FindOneParentByCSS(css))
				parents.Add(parent);
			
			return parents;
		}

		public bool MatchesCSS(string css, params object [] pparams)
		{
			return MatchesCSS(String.Format(css, pparams));
		}

		public bool MatchesCSS(string css)
		{
			void* found = null;
			
			fixed(byte* pcss = ToBytes(css)) {
				// The method returns true only when the search with argument 1 returns this very
				// handle.
				if((m_lasterror = Module.HTMLayoutSelectParent(m_elem, (sbyte*)pcss, 1, &found)) != 0) {
					throw new ElementException(m_lasterror);
				}
			}
			
			return found == m_elem;
		}

		/// <summary>
		/// This holds the Element object, not its handle, so a later SetTo on the parent changes
		/// what the collection reads.
		/// </summary>
		public class ElementChildrenCollection : IEnumerable 
		{
			private Element m_elem;
		    
			public ElementChildrenCollection(Element parent) 
			{
				m_elem = parent;
			}
		    
			public void Insert(int index, Element child) 
			{
				if(child == null) {
					throw new ArgumentNullException();
				}
				
				// The index is cast to uint, so a negative index becomes a very large position.
				if((m_lasterror = Module.HTMLayoutInsertElement(child.m_elem,m_elem.m_elem,(uint)index)) != 0) {
					throw new ElementException(m_lasterror);
				}
		    	}
		    
			public virtual System.Collections.IEnumerator GetEnumerator() 
			{
				return new ElementChildrenCollectionEnumerator(m_elem);
			}
		    
			/* Inner enumerator class */
			public partial class ElementChildrenCollectionEnumerator : IEnumerator 
			{
				private Element m_elem;
		        	private uint m_idx;

				public ElementChildrenCollectionEnumerator(Element elem) 
				{
					m_elem = elem;
					// The index starts at UInt32.MaxValue so that the first ++ wraps to 0 under
					// unchecked arithmetic. With 2 children, MoveNext returns true for 0 and 1 and
					// false at 2.
					m_idx = UInt32.MaxValue;
				}
			 	
				public virtual void Reset() 
				{
					m_idx = UInt32.MaxValue;
				}

				public virtual bool MoveNext() 
				{
					uint count;
					
					// The child count is read again on every step, so children added or removed
					// during the loop change where it stops.
					if((m_lasterror = Module.HTMLayoutGetChildrenCount(m_elem.m_elem, &count)) != 0) {
						throw new ElementException(m_lasterror);
					}
					
					return ++m_idx < count;
				}
				
				public virtual object Current 
				{
					get
					{
						void* child;
						
						if((m_lasterror = Module.HTMLayoutGetNthChild(m_elem.m_elem, m_idx, &child)) != 0) {
							throw new ElementException(m_lasterror);
						}
						
						// Each read of Current creates a new wrapper holding its own use
						// reference, which the caller is left to dispose.
						return new Element(child);
					}
				}
			}
		}

		public class ElementAttributesCollection : IEnumerable
		{
			private Element m_elem;

			public ElementAttributesCollection(Element elem) 
			{
				m_elem = elem;
			}

			public void Clear() 
			{
				m_lasterror = Module.HTMLayoutClearAttributes(m_elem.m_elem);
				if(m_lasterror != 0) {
					throw new ElementException(m_lasterror);
				}
			}

			public string this[string name]
			{
				get
				{
					ushort* value;
					
					fixed(byte* pname = ToBytes(name)) {
						if((m_lasterror = Module.HTMLayoutGetAttributeByName(m_elem.m_elem, (sbyte*)pname, &value)) != 0) {
							throw new ElementException(m_lasterror);
						}
					}
					
					// The engine returns a zero-terminated UTF-16 pointer, and a null pointer
					// means the attribute is absent, so null is returned.
					return (value != null) ? new string((char*)value) : null;
				}
				set
				{
					fixed(byte* pname = ToBytes(name))
					fixed(char* pvalue = value) {
						if((m_lasterror = Module.HTMLayoutSetAttributeByName(m_elem.m_elem, (sbyte*)pname, (ushort*)pvalue)) != 0) {
							throw new ElementException(m_lasterror);
						}
					}
				}
			}

			public virtual System.Collections.IEnumerator GetEnumerator() 
			{
				return new ElementAttributesCollectionEnumerator(m_elem);
			}
		    
			/* Inner enumerator class */
			public partial class ElementAttributesCollectionEnumerator : IEnumerator 
			{
				private Element m_elem;
		        	private uint m_idx;

				public ElementAttributesCollectionEnumerator(Element elem) 
				{
					m_elem = elem;
					m_idx = UInt32.MaxValue;
				}
			 	
				public virtual void Reset() 
				{
					m_idx = UInt32.MaxValue;
				}

				public virtual bool MoveNext() 
				{
					uint count;
					
					if((m_lasterror = Module.HTMLayoutGetAttributeCount(m_elem.m_elem, &count)) != 0) {
						throw new ElementException(m_lasterror);
					}
					
					return ++m_idx < count;
				}
				
				public virtual object Current 
				{
					get
					{
						sbyte* name;
						ushort* value;
						
						if((m_lasterror = Module.HTMLayoutGetNthAttribute(m_elem.m_elem, m_idx, &name, &value)) != 0) {
							throw new ElementException(m_lasterror);
						}
						
						// The name is read as zero-terminated 8-bit text and the value as UTF-16,
						// and the pair is returned boxed as object.
						return new KeyValuePair<string, string>(new string(name), new string((char*)value));
					}
				}
			}
		}

		/// <summary>
		/// This works like the attribute indexer but reads and writes style attributes through the
		/// engine's style calls.
		/// </summary>
		public class ElementStyleCollection
		{
			private Element m_elem;

			public ElementStyleCollection(Element elem) 
			{
				m_elem = elem;
			}

			public string this[string name]
			{
				get
				{
					ushort* value;
					
					fixed(byte* pname = ToBytes(name)) {
						if((m_lasterror = Module.HTMLayoutGetStyleAttribute(m_elem.m_elem, (sbyte*)pname, &value)) != 0) {
							throw new ElementException(m_lasterror);
						}
					}
					
					return (value != null) ? new string((char*)value) : null;
				}
				set
				{
					fixed(byte* pname = ToBytes(name))
					fixed(char* pvalue = value) {
						if((m_lasterror = Module.HTMLayoutSetStyleAttribute(m_elem.m_elem, (sbyte*)pname, (ushort*)pvalue)) != 0) {
							throw new ElementException(m_lasterror);
						}
					}
				}
			}
		}

		/* Element states collection */
		public partial class ElementStatesCollection
		{
			private Element m_elem;

			public ElementStatesCollection(Element elem) 
			{
				m_elem = elem;
			}

			public bool GetState(ElementStates index) 
			{
				uint state;
				
				if((m_lasterror = Module.HTMLayoutGetElementState(m_elem.m_elem, &state)) != 0) {
					throw new ElementException(m_lasterror);
				}
				
				// With a combined mask the result is true when any bit is set, so Hover|Focus is
				// true if either state is on.
				return (state & (uint)index) != 0;
			}

			public void SetState(ElementStates index, bool val) 
			{
				// For true it sets index and clears nothing; for false it sets nothing and clears
				// index. The update argument is always 1 here.
				if((m_lasterror = Module.HTMLayoutSetElementState(m_elem.m_elem,(uint)(val?index:0),(uint)(val?ElementStates.None:index),1)) != 0) {
					throw new ElementException(m_lasterror);
				}
			}
	    
			public void SetAllStates(ElementStates toset, ElementStates toclear, bool update) 
			{
				if((m_lasterror = Module.HTMLayoutSetElementState(m_elem.m_elem,(uint)toset,(uint)toclear, update?1:0)) != 0) {
					throw new ElementException(m_lasterror);
				}
			}
	    
			public void SetAllStates(ElementStates toset, ElementStates toclear) 
			{
				SetAllStates(toset, toclear, true);
			}

			public void SetAllStates(ElementStates toset) 
			{
				SetAllStates(toset, ElementStates.None, true);
			}
		    
			
			/// <summary>
			/// Each flag getter fetches the whole state mask anew, and each setter changes just
			/// that one bit.
			/// </summary>
			public bool Link { get { return GetState(ElementStates.Link); }	set {SetState(ElementStates.Link, value);}	}
        		
			public bool Hover { get { return GetState(ElementStates.Hover); } set {SetState(ElementStates.Hover, value);}	}
			
			public bool Active { get { return GetState(ElementStates.Active); } set {SetState(ElementStates.Active, value);}	}
			
			public bool Focus { get { return GetState(ElementStates.Focus); } set {SetState(ElementStates.Focus, value);}	}
			
			public bool Visited { get { return GetState(ElementStates.Visited); } set {SetState(ElementStates.Visited, value);}	}
			
			public bool Current { get { return GetState(ElementStates.Current); } set {SetState(ElementStates.Current, value);}	}
			
			public bool Checked { get { return GetState(ElementStates.Checked); } set {SetState(ElementStates.Checked, value);}	}
			
			public bool Disabled { get { return GetState(ElementStates.Disabled); } set {SetState(ElementStates.Disabled, value);}	}
			
			public bool ReadOnly { get { return GetState(ElementStates.ReadOnly); } set {SetState(ElementStates.ReadOnly, value);}	}
			
			public bool Expanded { get { return GetState(ElementStates.Expanded); } set {SetState(ElementStates.Expanded, value);}	}
			
			public bool Collapsed { get { return GetState(ElementStates.Collapsed); } set {SetState(ElementStates.Collapsed, value);}	}
			
			public bool Incomplete { get { return GetState(ElementStates.Incomplete); } set {SetState(ElementStates.Incomplete, value);}	}
			
			public bool Animating { get { return GetState(ElementStates.Animating); } set {SetState(ElementStates.Animating, value);}	}
			
			public bool Focusable { get { return GetState(ElementStates.Focusable); } set {SetState(ElementStates.Focusable, value);}	}
			
			public bool Anchor { get { return GetState(ElementStates.Anchor); } set {SetState(ElementStates.Anchor, value);}	}
		}
		
		/* Public interface */

		public static new bool Equals(object obj1,object obj2)
		{	
			// Unlike ==, two nulls give false here, because both arguments must be non-null
			// Elements.
			Element elem1,elem2;

			if(((elem1 = (obj1 as Element)) != null) && ((elem2 = (obj2 as Element)) != null))
				return (elem1.m_elem == elem2.m_elem);
			
			return false;
		}

        	public override bool Equals(object obj)
		{
			Element elem;
			if(((elem = (obj as Element)) == null))
				return false;
			
			return m_elem == elem.m_elem;
	    	}

		public override int GetHashCode()
		{
			// The hash comes from the handle pointer, so elements that are equal share a hash; an
			// empty wrapper hashes to 0.
			return (int)m_elem;
		}

		// Public interface

		public ElementChildrenCollection Children
		{
			get
			{
				// Every access builds a fresh view bound to this wrapper, and Attributes,
				// StyleAttributes and States do the same.
				return new ElementChildrenCollection(this);
			}
		}

		public ElementAttributesCollection Attributes
		{
			get
			{
				return new ElementAttributesCollection(this);
			}
		}

		public ElementStyleCollection StyleAttributes
		{
			get
			{
				return new ElementStyleCollection(this);
			}
		}

		public ElementStatesCollection States
		{
			get
			{
				return new ElementStatesCollection(this);
			}
		}

		public string Id
		{
			get
			{
				// This is null when the element has no id attribute.
				return Attributes["id"];
			}
		}

		// Private interface

		internal void *m_elem; // handle

		/// <summary>
		/// The field is static, so every Element and nested collection writes to this one field,
		/// and it holds the status of the most recent engine call made anywhere.
		/// </summary>
		internal static int m_lasterror;

		internal cbs cb;	    

		/// <summary>
		/// UTF-8 bytes of s ending in a zero, or null for null, for the engine's char* parameters.
		/// </summary>
		internal static byte[] ToBytes(string s)
		{
			// The terminator is appended before encoding, so "abc" becomes 4 bytes ending in 0.
			return (s != null) ? Encoding.UTF8.GetBytes(s + "\0") : null;
		}

		internal static string FromUtf8(byte* s)
		{
			int length = 0;
			
			if(s == null)
				return null;
			
			// The loop scans up to the first zero byte, so the terminator is excluded from the
			// decoded length.
			while(s[length] != 0)
				length++;
			
			return Encoding.UTF8.GetString(s, length);
		}
		
		internal void TransferPointer(void *elem)
		{
			// The old reference is released before the new one is taken. The release status is
			// stored in m_lasterror but never checked.
			if(m_elem != null) {
				m_lasterror = Module.HTMLayout_UnuseElement(m_elem); 
			}
			
			m_elem = elem;
			
			if(m_elem != null) {
				if((m_lasterror = Module.HTMLayout_UseElement(m_elem)) != 0) {
					// If taking a reference fails, the wrapper becomes invalid (IsValid returns
					// false), and the error stays in m_lasterror without being thrown.
					m_elem = null;
				}
			}
		}
	}
}
