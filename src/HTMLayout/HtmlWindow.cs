using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Runtime.InteropServices;

namespace HTMLayout
{
	/// <summary>
	/// The control that shows an HTML document: its Text is the page, loaded by the engine.
	/// </summary>
	[Designer(typeof(HtmlWindowDesigner))]
	public unsafe class HtmlWindow : Control
	{
		public event DocumentCompleteHandler DocumentComplete;
		public event LinkClickedHandler LinkClicked;
		public event ButtonClickedHandler ButtonClicked;
		public event AttachBehaviorHandler AttachBehavior;
		public new event CreateControlHandler CreateControl;
		public event ControlCreatedHandler ControlCreated;
		public event DestroyControlHandler DestroyControl;
		public event ResourceRequestedHandler ResourceRequested;

		[Editor(typeof(HtmlTextEditor), typeof(UITypeEditor))]
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
				// Before the handle exists the page is loaded when it is made.
				if(IsHandleCreated)
					LoadText();
			}
		}

		public void LoadHtml(string html)
		{
			Text = html;
		}

		public Element GetRootElement()
		{
			void* root;
			
			if((Element.m_lasterror = Module.HTMLayoutGetRootElement((HWND__*)Handle.ToPointer(), &root)) != 0) {
				throw new ElementException(Element.m_lasterror);
			}
			
			return new Element(root);
		}

		/// <summary>
		/// Called by Module.NotificationCallback for each notification of the engine.
		/// </summary>
		internal int HtmlNotification(uint msg, uint wParam, IntPtr lParam)
		{
			tagNMHDR* hdr = (tagNMHDR*)lParam.ToPointer();
			
			switch(hdr->code) {
				case HLN_CREATE_CONTROL:
				{
					tagNMHL_CREATE_CONTROL* nm = (tagNMHL_CREATE_CONTROL*)hdr;
					CreateControlEventArgs args = new CreateControlEventArgs(new Element(nm->element), this);
					
					if(CreateControl != null)
						CreateControl(this, args);
					if(args.AbortCreation) {
						nm->outControlHwnd = (void*)1;
					}
					else if(args.Control != null) {
						Controls.Add(args.Control);
						nm->outControlHwnd = args.Control.Handle.ToPointer();
					}
					break;
				}
				case HLN_CONTROL_CREATED:
				{
					tagNMHL_CREATE_CONTROL* nm = (tagNMHL_CREATE_CONTROL*)hdr;
					
					if(ControlCreated != null)
						ControlCreated(this, new ControlCreatedEventArgs(new Element(nm->element), this,
							Control.FromHandle(new IntPtr(nm->outControlHwnd))));
					break;
				}
				case HLN_DESTROY_CONTROL:
				{
					tagNMHL_DESTROY_CONTROL* nm = (tagNMHL_DESTROY_CONTROL*)hdr;
					Control control = Control.FromHandle(new IntPtr(nm->inoutControlHwnd));
					DestroyControlEventArgs args = new DestroyControlEventArgs(control);
					
					if(DestroyControl != null)
						DestroyControl(this, args);
					if(args.Handled) {
						nm->inoutControlHwnd = null;
					}
					else if(control != null) {
						Controls.Remove(control);
						control.Dispose();
					}
					break;
				}
				case HLN_LOAD_DATA:
				{
					UrlEventArgs args = new UrlEventArgs(new string((char*)((tagNMHL_LOAD_DATA*)hdr)->uri));
					
					if(ResourceRequested != null)
						ResourceRequested(this, args);
					return args.Handled ? LOAD_DISCARD : LOAD_OK;
				}
				case HLN_ATTACH_BEHAVIOR:
				{
					tagNMHL_ATTACH_BEHAVIOR* nm = (tagNMHL_ATTACH_BEHAVIOR*)hdr;
					Element element = new Element(nm->element);
					string name = new string(nm->behaviorName);
					ElementEvents behavior = Behavior.Find(name, element);
					
					if(behavior == null) {
						AttachBehaviorEventArgs args = new AttachBehaviorEventArgs(name, element);
						if(AttachBehavior != null)
							AttachBehavior(this, args);
						behavior = args.Behavior;
					}
					if(behavior != null) {
						nm->elementTag = Attachable(behavior);
						nm->elementProc = cbs.Pointer(behavior.cb.elementEventProc);
						nm->elementEvents = (uint)behavior.Subscriptions;
					}
					break;
				}
				case HLN_DOCUMENT_COMPLETE:
				{
					// The window's own handler turns the page's clicks into its events.
					if(m_events == null)
						m_events = new WindowEvents(this);
					
					void* tag = Attachable(m_events);
					if((Element.m_lasterror = Module.HTMLayoutAttachEventHandlerEx(GetRootElement().m_elem, cbs.Pointer(m_events.cb.elementEventProc), tag, (uint)m_events.Subscriptions)) != 0) {
						throw new ElementException(Element.m_lasterror);
					}
					
					if(DocumentComplete != null)
						DocumentComplete(this, EventArgs.Empty);
					break;
				}
			}
			
			return 0;
		}

		/// <summary>
		/// Pins a handler for the engine and makes the delegate it is called through; gives the pin's pointer.
		/// </summary>
		private static void* Attachable(ElementEvents events)
		{
			if(!events.m_attachedhandle.IsAllocated)
				events.m_attachedhandle = GCHandle.Alloc(events);
			if(events.cb == null)
				events.cb = new cbs();
			
			return GCHandle.ToIntPtr(events.m_attachedhandle).ToPointer();
		}

		private class WindowEvents : ElementEvents
		{
			public WindowEvents(HtmlWindow window) : base(EventGroups.BehaviorEvent, window)
			{
			}

			public override bool OnEvent(bool sinking, Element elem, Element target, BehaviorEvents evt, EventReasons reason)
			{
				HtmlWindow window = (HtmlWindow)Tag;
				
				if(evt == BehaviorEvents.HyperlinkClick && window.LinkClicked != null) {
					LinkClickedEventArgs args = new LinkClickedEventArgs(target.Attributes["href"], target);
					window.LinkClicked(window, args);
					return args.Handled;
				}
				if(evt == BehaviorEvents.ButtonClick && window.ButtonClicked != null) {
					ButtonClickedEventArgs args = new ButtonClickedEventArgs(target);
					window.ButtonClicked(window, args);
					return args.Handled;
				}
				
				return false;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if(m_InDesigner)
				return;
			
			if(!m_self.IsAllocated)
				m_self = GCHandle.Alloc(this);
			
			Module.HTMLayoutSetCallback((HWND__*)Handle.ToPointer(), cbs.Pointer(m_cb.notificationCallback), GCHandle.ToIntPtr(m_self).ToPointer());
			if(Text.Length != 0)
				LoadText();
		}

		protected override void WndProc(ref Message m)
		{
			if(!m_InDesigner)
				Module.HTMLayoutProc((HWND__*)m.HWnd.ToPointer(), (uint)m.Msg, (uint)m.WParam.ToInt64(), (int)m.LParam.ToInt64());
			
			base.WndProc(ref m);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Mono's window system sends the control no WM_SIZE, so the engine hears of a new size here.
			if(IsHandleCreated && !m_InDesigner)
				Module.HTMLayoutProc((HWND__*)Handle.ToPointer(), WM_SIZE, 0, (ClientSize.Height << 16) | (ClientSize.Width & 0xFFFF));
		}

		protected override void Dispose(bool disposing)
		{
			if(m_self.IsAllocated)
				m_self.Free();
			
			base.Dispose(disposing);
		}

		private void LoadText()
		{
			if(m_InDesigner)
				return;
			
			byte[] html = Element.ToBytes(Text);
			
			fixed(byte* phtml = html) {
				if((Element.m_lasterror = Module.HTMLayoutLoadHtml((HWND__*)Handle.ToPointer(), phtml, (uint)html.Length - 1)) != 0) {
					throw new ElementException(Element.m_lasterror);
				}
			}
		}

		private const uint WM_SIZE = 0x0005;
		private const uint HLN_CREATE_CONTROL = 0xB00;
		private const uint HLN_LOAD_DATA = 0xB01;
		private const uint HLN_CONTROL_CREATED = 0xB02;
		private const uint HLN_DOCUMENT_COMPLETE = 0xB04;
		private const uint HLN_DESTROY_CONTROL = 0xB06;
		private const uint HLN_ATTACH_BEHAVIOR = 0xB07;
		private const int LOAD_OK = 0;
		private const int LOAD_DISCARD = 1;

		internal bool m_InDesigner; // set by HtmlWindowDesigner: nothing is handed to the engine
		private cbs m_cb = new cbs();
		private GCHandle m_self;
		private WindowEvents m_events;
	}

	/// <summary>
	/// Three drawing layers, in the order their values run: Background 0, Content 1, Foreground 2.
	/// </summary>
	public enum DrawEvents
	{
		Background = 0,       // Background, works with HtmlWindow.BackgroundImage
		Content = 1,          // Content, works with HtmlWindow.ContentImage
		Foreground = 2        // Foreground, works with HtmlWindow.ForegroundImage
	};

	public enum SetTextType
	{
		InsideReplace = 0,      // replaces content of the element  
		InsideInsertAtStart = 1, // inserts subelements at start of content, if there were no text then it becomes content  
		InsideAppendAfterLast = 2, // appends subelements at end of content, if there were no text then it becomes content  
		OutsideReplace = 3,  // replaces the element with set of subelements  
		OutsideInsertBefore = 4, // inserts subelements before this element  
		OutsideInsertAfter = 5  // inserts subelements after this element  
	} ;

	/// <summary>
	/// Bit flags, so states combine, e.g. Hover|Focus = 0x0A.
	/// </summary>
	[FlagsAttribute]
	public enum ElementStates 
	{
		None	=	0x00000000,
		Link       = 0x00000001, // anchor, link
		Hover      = 0x00000002, // mouse hover over the element
		Active     = 0x00000004, // element is activated by mouse-down or by key-stroke (space or enter)
		Focus      = 0x00000008, // element got input focus
		Visited    = 0x00000010, // link is visited
		Current    = 0x00000020, // current item, i.e. current <option> in &lt;select&gt;, current &lt;li&gt; in &lt;ul&gt;
		Checked    = 0x00000040, // element is "checked": check-box, selected option, radio-button
		Disabled   = 0x00000080, // element is disabled
		ReadOnly   = 0x00000100, // readonly
		Expanded   = 0x00000200, // element is in expanded state
		Collapsed  = 0x00000400, // element is in collapsed state
		Incomplete = 0x00000800, // element is resources, image is still being loaded or being graphically decoded
		Animating  = 0x00001000, // element is executing graphical transitions, CSS transitions, element is being scrolled or scrolling action is on load
		Focusable  = 0x00002000, // accept focus
		/// <summary>
		/// Link and Anchor are separate bits, so a test for one does not match the other.
		/// </summary>
		Anchor	   = 0x00004000  // anchor, link
	}

	/// <summary>
	/// Mixes bits and a value field: the low two bits select relative-to-root or relative-to-self,
	/// and 0x10..0x60 select the box area, so Border|RootRelative = 0x21. Area values are not
	/// single bits and should not be tested with a plain AND.
	/// </summary>
	[FlagsAttribute]
	public enum LocationAreas
	{	// index of HELEMENT_AREAS enumeration	
		/// <summary>
		/// Content is zero, so a value that carries only relation bits refers to the content box.
		/// </summary>
		Content				=	0,		// content 
		RootRelative		=	(1 << 0),	// or this bit this location is relative to the root of the document
		SelfRelative		=	(1 << 1),	// otherwise it is relative to the origin of the element
		Padding				=	0x10,
		Border				=	0x20,
		Margin				=	0x30,	
		BackImage			=	0x40,
		ForeImage			=	0x50,
		Scrollable			=	( 0x60 )
	}

	/// <summary>
	/// Initialization is 0 and cannot be tested as a flag; the other groups are single bits that
	/// combine, e.g. Mouse|Key = 0x03.
	/// </summary>
	[FlagsAttribute]
	public enum EventGroups
	{	
		Initialization	= 0x0000,	// BEHAVIOR_EVENT_INITIALIZATION,
		Mouse			= 0x0001,	// BEHAVIOR_EVENT_GROUPS.HANDLE_MOUSE,
		Key				= 0x0002,	// BEHAVIOR_EVENT_GROUPS.HANDLE_KEY, 
		Focus			= 0x0004,	// BEHAVIOR_EVENT_GROUPS.HANDLE_FOCUS 
		Scroll			= 0x0008,	// BEHAVIOR_EVENT_GROUPS.HANDLE_SCROLL
		Timer			= 0x0010,	// BEHAVIOR_EVENT_GROUPS.HANDLE_TIMER
		Size			= 0x0020,	// BEHAVIOR_EVENT_GROUPS.HANDLE_SIZE, 
		Draw			= 0x0040,	// BEHAVIOR_EVENT_GROUPS.HANDLE_DRAW
		DataArrived		= 0x0080,	// BEHAVIOR_EVENT_GROUPS.HANDLE_DATA_ARRIVED , 
		BehaviorEvent	= 0x0100,	// BEHAVIOR_EVENT_GROUPS.HANDLE_BEHAVIOR_EVENT
		MethodCall		= 0x0200	// BEHAVIOR_EVENT_GROUPS.HANDLE_METHOD_CALL
	}

	public delegate void ControlCreatedHandler(object sender, ControlCreatedEventArgs args);

	public delegate void CreateControlHandler(object sender, CreateControlEventArgs args);

	public delegate void DestroyControlHandler(object sender, DestroyControlEventArgs args);

	public enum ResourceType
	{
		HTML  = 0,
		Image = 1,
		Style = 2,
		Cursor = 3
	}

	public delegate void ResourceRequestedHandler(object sender, UrlEventArgs args);

	[ FlagsAttribute ]
	public enum KeyboardStates 
	{
		None			= 0x00,
		Control			= 0x01,
		Shift			= 0x01 << 1,
		Alt				= 0x01 << 2
	} ;

	public enum KeyEvents
	{	// event constants for ProcessKeyEvents method
		Down			= 0,
		Up				= 1,
		Char			= 2
	}

	/// <summary>
	/// The engine's button flags: left 1, right 2, middle 4.
	/// </summary>
	[FlagsAttribute]
	public enum MouseButtons
	{
		Left			= 1,
		Right			= 2,
		Middle			= 4
	}

	/// <summary>
	/// Values repeat: the edit reasons reuse 0..2, so ByInsChar equals ByMouseClick and so on. What
	/// a value means depends on which notification carries it, and ToString may give either name.
	/// </summary>
	public enum EventReasons
	{	// constants for input events notifications 

		ByMouseClick	= 0,	//Source of events is mouse click.
		ByKeyClick		= 1,	//Source of events is key press.
		Synthesized		= 2,	//Source of events is synthesized.

		// edit adjustment reasons
		ByInsChar		= 0,	//char(s) were inserted after/before of the cursor position.
		ByInsChars		= 1,    //characers were inserted from string
		ByDelChar		= 2,    //char(s) were deleted after/before of the cursor position.
		ByDelChars		= 3,	//characters were deleted from the selection upon completion of the mouse/key drag-drop. 
	};
	
	/// <summary>
	/// No explicit values, so the codes run from 0 (Home) to 6 (Pos); inserting or reordering
	/// members shifts every later code.
	/// </summary>
	public enum ScrollEvents
	{	// scroll event constants passed in datafield "code" 
		Home,     	// scroll to start 
		End, 		// scroll to end 
		StepPlus,	// line down 
		StepMinus,	// line up 
		PagePlus,	// page down 
		PageMinus,	// page up 
		Pos			// set position 
	} ;

	/// <summary>
	/// Sequential codes rather than flags; exactly one applies per event.
	/// </summary>
	public enum MouseEvents
	{
		Enter     = 0x0000,
		Leave     = 0x0001,
		Move      = 0x0002,
		Up        = 0x0003,
		Down      = 0x0004,
		DoubleClick=0x0005,
		Wheel     = 0x0006,
		Tick      = 0x0007  // mouse tick while pressed over behavior active zone
	}

	public delegate void LinkClickedHandler(object sender, LinkClickedEventArgs args);

	public delegate void ButtonClickedHandler(object sender, ButtonClickedEventArgs args);


	/// <summary>
	/// Codes from 256 up are application-defined, and 128..130 are a separate range, so values
	/// 10..127 have no name here.
	/// </summary>
	public enum BehaviorEvents
	{
		// Button, Hyperlink click, click on button  
		ButtonClick = 0, // fired on click   
		// fired on mouse down and secondary (right) button click 
		ButtonPress = 1, // fired on mouse down   
		// fired after new state of behavior is applied to the target 
		ButtonStateChanged = 2, // fired on any button state change   
		// editable value change events: before change & after change 
		// cancelable: 
		EditValueChanging = 3, // before change, canceable 
		EditValueChanged = 4, // after change, not cancelable 
		// selection changed  
		SelectSelectionChanged = 5, // selection change   
		SelectStateChanged = 6, // node state change - e.g. nodeIndex    
		PopupRequest = 7, // request to show popup just received here in behavior:on handler 
		PopupReady = 8, // popup element has been measured and ready to be shown on screen 
		PopupDismissed = 9, // popup element is closed   
		HyperlinkClick = 128, // hyperlink click
		//TABLE control 
		TableHeaderClick = 129, // click on table header
		TableRowClick = 130, // row_index contains row index   
		FirstApplicationEventCode = 256 // first application-defined event code
	}

	public delegate void AttachBehaviorHandler(object sender, AttachBehaviorEventArgs args);

	/// <summary>
	/// Method ids from 256 up are application-defined; 0..7 are the built-in methods.
	/// </summary>
	public enum BehaviorMethodIdentifiers
	{	// generic methods
		DoClick			= 0,		// nearly universal method that performs "click" action on the element.
		GetTextValue	= 1,		// returns text in the indeterminate format: string, SValue, value object
		SetTextValue	= 2,		// sets text that should be interpreted according to behavior's logic. i.e. according to behavior's grammar and syntax. Generic function.
		
		// text edit methods
		// note: behavior should be attached to an INPUT or TD (as in grid control demo)
		TextEditGetSelection		= 3,		// returns start and end position of the selection
		TextEditSetSelection		= 4,		// sets start and end position for the selection
		TextEditReplaceSelection	= 5,		// replaces selected text with the given text

		// scroll:
		// attach this behavior to obtain access to currently visible scroll bar object
		ScrollBarGetValue = 6,	// returns current scroll bar value
		ScrollBarSetValue = 7,		// sets current scroll bar value

		FirstApplicationMethodId = 256	// first application-defined method id
	}

	/// <summary>
	/// Callback invoked with each element and a caller-supplied parameter.
	/// </summary>
	public delegate bool ElementCallbackHandler(Element elem, object param);

	public delegate void DocumentCompleteHandler(object sender, EventArgs args);
}
