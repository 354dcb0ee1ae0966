/*
 * Wraps an engine element handle as an edit element whose text selection can be set. Each
 * SetSelection overload ends in the three-argument form, which fills a selection structure on the
 * stack, passes it to the element's behavior method and throws ElementException on a non-zero
 * result.
 */
using System;
using System.Windows.Forms;

namespace HTMLayout 
{
	public unsafe partial class EditElement: Element 
	{
		public EditElement(void *elem): base(elem)
		{
		}

		public EditElement(): base((void*)null)
		{
		}
		
		/// <summary>
		/// The new wrapper goes through the base constructor's TransferPointer, so it takes its own
		/// use reference on the same handle and can be disposed independently of elem; a null elem
		/// gives null.
		/// </summary>
		public static EditElement FromElement(Element elem) 
		{
			if(elem != null)
				return new EditElement(elem.m_elem);
			else
				return null;
		}

		public void SetSelection(int start) 
		{
			// With no end given, the end is UInt16.MaxValue (65535), so SetSelection(5) sends
			// start 5 and end 65535.
			SetSelection(start, UInt16.MaxValue);
		}

		public void SetSelection() 
		{
			SetSelection(0, UInt16.MaxValue);
		}

		public void SetSelection(int start, int end) 
		{
			TEXT_EDIT_SELECTION_PARAMS p;
			
			Module.InitSelectionParams(&p, true);
			// Both casts are unchecked, so a negative int becomes a large uint, for example -1
			// becomes 4294967295.
			p.selection_start = (uint)start;
			p.selection_end = (uint)end;
			if((m_lasterror = Module.HTMLayoutCallBehaviorMethod(m_elem, (METHOD_PARAMS*)&p)) != 0) {
				throw new ElementException(m_lasterror);
			}
		}
	}
}
