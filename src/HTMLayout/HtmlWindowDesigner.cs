/*
 * Designer for HtmlWindow: when it is attached to a component, it marks the HtmlWindow so that the
 * control hands nothing to the engine. It also hides many inherited properties and events from the
 * design-time lists. The flag it sets is read by HtmlWindow's handle creation, message forwarding,
 * resize and text loading.
 */
namespace HTMLayout
{
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	
	public class HtmlWindowDesigner : ControlDesigner
	{
		private HtmlWindow m_HtmlWindow;
		
		public HtmlWindowDesigner ()
		{
			m_HtmlWindow = null;
		}
		
		public override void Initialize ( IComponent component )
		{
			base.Initialize( component );
			// The "as" cast yields null for a component that is not an HtmlWindow, so the flag is
			// left alone and only the base designer behaviour applies.
			m_HtmlWindow = component as HtmlWindow;
			if( null != m_HtmlWindow )
			{
				// With this flag set, OnHandleCreated skips installing the engine callback,
				// WndProc and OnSizeChanged skip forwarding to the engine, and LoadText returns
				// without loading Text.
				m_HtmlWindow.m_InDesigner = true;
			}
		}
		
		protected override void PostFilterProperties ( IDictionary props )
		{
			// Removing a name hides that property from the designer. IDictionary.Remove leaves the
			// dictionary unchanged for a name it does not hold.
			props.Remove( "Cursor" );
			props.Remove( "Font" );
			props.Remove( "ForeColor" );
			props.Remove( "BackColor" );
			props.Remove( "CausesValidation" );
			props.Remove( "ImeMode" );
			props.Remove( "AccessibleDescription" );
			props.Remove( "AccessibleName" );
			props.Remove( "AccessibleRole" );
			props.Remove( "AllowDrop" );
			props.Remove( "AutoScroll" );
			props.Remove( "AutoScrollMargin" );
			props.Remove( "AutoScrollMinSize" );
			props.Remove( "RightToLeft" );
			props.Remove( "BackgroundImage" );
			base.PostFilterProperties (props);
		}

		
		protected override void PostFilterEvents ( IDictionary events )
		{
			// Only the inherited Control events named here are hidden. HtmlWindow's own events,
			// such as LinkClicked and DocumentComplete, stay listed.
			events.Remove( "Paint" );
			events.Remove( "Click" );
			events.Remove( "DoubleClick" );
			events.Remove( "ChangeUICues" );
			events.Remove( "HelpRequested" );
			events.Remove( "ImeModeChanged" );
			events.Remove( "Load" );
			events.Remove( "QueryAccessibilityHelp" );
			events.Remove( "StyleChanged" );
			events.Remove( "SystemColorsChanged" );
			
			events.Remove( "DragDrop" );
			events.Remove( "DragEnter" );
			events.Remove( "DragLeave" );
			events.Remove( "DragOver" );
			events.Remove( "QueryContinueDrag" );
			events.Remove( "Enter" );
			events.Remove( "Leave" );
			events.Remove( "Validated" );
			events.Remove( "Validating" );

			events.Remove( "KeyDown" );
			events.Remove( "KeyUp" );
			events.Remove( "KeyPress" );

			events.Remove( "Layout" );
			events.Remove( "Move" );
			events.Remove( "Resize" );
			
			events.Remove( "MouseDown" );
			events.Remove( "MouseEnter" );
			events.Remove( "MouseHover" );
			events.Remove( "MouseLeave" );
			events.Remove( "MouseMove" );

			events.Remove( "BackColorChanged" );
			events.Remove( "BackgroundImageChanged" );
			events.Remove( "CausesValidationChanged" );
			events.Remove( "ContextMenuChanged" );
			events.Remove( "DockChanged" );
			events.Remove( "CursorChanged" );
			events.Remove( "EnabledChanged" );
			events.Remove( "FontChanged" );
			events.Remove( "LocationChanged" );
			events.Remove( "ParentChanged" );
			events.Remove( "RightToLeftChanged" );
			events.Remove( "SizeChanged" );
			events.Remove( "TabIndexChanged" );
			events.Remove( "TabStopChanged" );
			events.Remove( "VisibleChanged" );
			events.Remove( "BindingContextChanged" );

			base.PostFilterEvents (events);
		}
	}
}
