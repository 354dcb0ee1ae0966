/*
 * Holds the per-handler event-group mask, a caller tag and the overridable notification methods
 * for elements, and keeps a registry of named behaviors. Each Behavior puts itself at the head of
 * a static singly linked list when constructed and unlinks itself in Dispose. Find walks that list
 * from the newest entry to choose a handler by name and by QueryAttach.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Security;

namespace HTMLayout 
{

	/**
	 * Class to process control notifications. 
	 *
	 * All functions return false by default.
	 */
	public unsafe partial class ElementEvents
	{
		/// <summary>
		/// The GCHandle starts unallocated. Constructors that take no EventGroups leave
		/// m_subscribed at its default of 0.
		/// </summary>
		public ElementEvents(EventGroups sub, object tag)
		{
			m_tag = tag;
			m_subscribed = sub;
			m_attachedhandle = new GCHandle();
		}

		public ElementEvents(EventGroups sub)
		{
			m_subscribed = sub;
			m_attachedhandle = new GCHandle();
			m_tag = null;

		}
		
		public ElementEvents(object tag)
		{
			m_tag = tag;
			m_attachedhandle = new GCHandle();
		}

		public ElementEvents()
		{
			m_attachedhandle = new GCHandle();
			m_tag = null;
		}

		public EventGroups Subscriptions
		{
			set{m_subscribed = value;}
			get{return m_subscribed;}
		}
		
		public object Tag
		{
			set{m_tag = value;}
			get{return m_tag;}
		}
		
		public virtual void OnAttached (bool sinking, Element elem) { }
		
		public virtual void OnDetached (bool sinking, Element elem) { }

		public virtual bool OnMeasure(Element elem) { return false; }

		public virtual bool OnMouse (bool sinking, Element elem, Element target, 
			Point pt, MouseEvents evt, MouseButtons btns, KeyboardStates keys) { return false; }

		public virtual bool OnKey (bool sinking, Element elem, Element target, 
			KeyEvents evt, uint keycode, KeyboardStates keystates) { return false; }

		public virtual bool OnFocus (bool sinking, Element elem, Element target, 
			bool getting_focus) { return false; }

		public virtual bool OnTimer(Element elem) { return false; }

		public virtual bool OnSize(Element elem) { return false; }

		public virtual bool OnScroll (bool sinking, Element elem, Element target, 
			ScrollEvents evt, uint pos, bool vertical) { return false; }

		public virtual bool OnDraw (bool sinking, Element elem, DrawEvents evt, 
			Graphics g, Rectangle r) { return false; }

		public virtual bool OnEvent (bool sinking, Element elem, Element target, 
			BehaviorEvents evt, EventReasons reason) { return false; }

		public virtual bool OnMethod (Element elem, BehaviorMethodIdentifiers method_id) { return false; }

		// --------------------

		internal object m_tag;
		internal EventGroups m_subscribed;
		/// <summary>
		/// The field is static, so this one list is shared by all handlers.
		/// </summary>
		internal static ArrayList m_attached;
		internal GCHandle m_attachedhandle;
		internal cbs cb;   
	}
	
	/**
	 * You should inherit this class if you want to implement notifications you need.
	 * Do not forget to Dispose the behavior after you do not need it.
	 */
	public unsafe class Behavior: ElementEvents, IDisposable
	{
		public Behavior(string name, EventGroups grps)
		:base(grps)
		{
			m_name = name;
			// A new behavior goes to the head of the list, so later registrations are found first.
			m_next = m_root;
			m_root = this;
		}

		public virtual void Dispose()
		{
			// If this behavior is not in the list, the walk reaches the end without changing
			// anything. Its m_next is not cleared.
			if(m_root == this) {
				m_root = m_root.m_next;
			}
			else {
				Behavior behavior = m_root;
				
				while(behavior != null) 
				{
					if(behavior.m_next == this) {
						behavior.m_next = behavior.m_next.m_next;
						break;
					}
					
					behavior = behavior.m_next;
				}
			}
		}

		public virtual bool QueryAttach(Element elem) 
		{
			return true;
		}

		/// <summary>
		/// With two behaviors named "grid", the later-constructed one is returned unless its
		/// QueryAttach returns false, in which case the earlier one is checked.
		/// </summary>
		public static Behavior Find(string name, Element elem) 
		{
			Behavior behavior = m_root;
			
			while(behavior != null) 
			{
				// CompareTo is culture-sensitive, and a behavior with a null m_name throws here.
				if((behavior.m_name.CompareTo(name) == 0) && behavior.QueryAttach(elem)) {
					return behavior;
				}
				
				behavior = behavior.m_next;
			}
			
			return null;
		}

		static Behavior m_root = null;
		Behavior m_next = null;
		string m_name;
	}
}
