/*
 * Defines the argument classes for the layout control's events. Each derives from
 * HandledEventArgs, whose Handled flag starts false so that a handler can mark the event as dealt
 * with. Most of them carry read-only data fixed at construction. AttachBehaviorEventArgs and
 * CreateControlEventArgs also have settable properties, through which a handler hands back a
 * behavior, a control or an abort request for the raiser to read.
 */
using System;
using System.Windows.Forms;


namespace HTMLayout
{
	public class HandledEventArgs : EventArgs  
	{
		private bool m_handled;

		public HandledEventArgs() 
		{
			m_handled = false;
		}

		public bool Handled
		{
			get {return m_handled;}
			set {m_handled = value;} 
		}
	}

	public class UrlEventArgs : HandledEventArgs
	{
		private string	m_url;

		public UrlEventArgs(string url) :
			base()
		{
			m_url = url;
		}
		
		public string Url {get {return m_url;}}
	}

	
	public class LinkClickedEventArgs : UrlEventArgs
	{
	  private Element	m_elem;

	  public LinkClickedEventArgs( string url, Element elem ) :
	    base( url )
	  {
	    m_elem = elem;
	  }
	  
	  public Element Element 
	  {
	    get { return m_elem; }
	  }
	}

	public class ButtonClickedEventArgs : HandledEventArgs
	{
		private Element	m_elem;

		public ButtonClickedEventArgs(Element elem) :
			base()
		{
			m_elem = elem;
		}
		
		/// <summary>
		/// Reads Id from the stored element on each access rather than copying it when the object
		/// is constructed.
		/// </summary>
		public string Id {get {return m_elem.Id;}}
		public Element Element {get {return m_elem;}}
	}


	public class AttachBehaviorEventArgs : HandledEventArgs	{	  
	  private string	      m_name;
	  private Element	      m_elem;
	  private ElementEvents	m_eventhandler;

	  public AttachBehaviorEventArgs(string name, Element elem) 
	  {	    
	    m_name = name;
	    m_elem = elem;
	  }
	  
	  public string Name {get {return m_name;}}
	  public Element Element {get {return m_elem;}}

	  /// <summary>
	  /// Starts null. A handler sets it, and the raiser of the event reads it back afterwards.
	  /// </summary>
	  public ElementEvents Behavior
	    {get {return m_eventhandler;} set {m_eventhandler = value;}}
	}


	public class CreateControlEventArgs : HandledEventArgs
	{
	  private Element	    m_elem;
	  private Control	    m_parent;
	  private Control	    m_child;
	  private bool		      m_abort;
	  
	  public CreateControlEventArgs(Element elem, Control parent) : base()
	  {
	    m_elem   = elem;
	    m_parent = parent;
	    m_abort  = false;
	  }
	  
	  public Element Element {get {return m_elem;}}
	  public Control Parent {get {return m_parent;}}
	  /// <summary>
	  /// Starts null. A handler may set the control it built for this element and parent.
	  /// </summary>
	  public Control Control {get {return m_child;} set {m_child = value;}}
	  /// <summary>
	  /// Starts false, as set in the constructor. A handler can set it to true.
	  /// </summary>
	  public bool AbortCreation {get {return m_abort;} set {m_abort = value;}}
	}

	public class ControlCreatedEventArgs : HandledEventArgs
	{
	  private Element	    m_elem;
	  private Control	    m_parent;
	  private Control	    m_control;
	  
	  public ControlCreatedEventArgs(Element elem, Control parent, Control control) 
	  {
	    m_elem     = elem;
	    m_parent   = parent;
	    m_control  = control;
	  }
	  
	  public Element Element {get {return m_elem;}}
	  public Control Parent {get {return m_parent;}}
	  public Control Control {get {return m_control;}}
	}

	
	public class DestroyControlEventArgs : HandledEventArgs
	{
	  private Control m_control;
	  
	  public DestroyControlEventArgs(Control control) 
	  {
	    m_control  = control;
	  }
	  
	  public Control Control {get {return m_control;}}
	}
}
