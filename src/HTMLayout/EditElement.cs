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
		
		public static EditElement FromElement(Element elem) 
		{
			// The new wrapper takes its own use of the same handle, so both objects must be
			// disposed independently.
			if(elem != null)
				return new EditElement(elem.m_elem);
			else
				return null;
		}

		public void SetSelection(int start) 
		{
			// UInt16.MaxValue is passed as the end position to select up to the end.
			SetSelection(start, UInt16.MaxValue);
		}

		public void SetSelection() 
		{
			SetSelection(0, UInt16.MaxValue);
		}
	}
}
