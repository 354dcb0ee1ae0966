/*
 * Declares the native entry points of the htmlayout engine and the static callbacks through which
 * the engine calls back into managed code. Each import returns the engine's int result code, which
 * ElementException maps from 0 ("No error.") through 5 to a message. The callbacks receive an
 * untyped pointer that is the IntPtr form of a GCHandle. They turn it back into the managed object
 * it targets, wrap each raw element handle in a new Element, and turn the handler's bool result
 * into 1 or 0. cbs keeps delegates bound to these callbacks so that native function pointers can
 * be made from them. The structs at the end mirror the engine's native records, field for field.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using HTMLayout;
/// <summary>
/// Static holder for every import and callback; it has no instance state, and the only shared state
/// touched here is the static ElementEvents.m_attached list.
/// </summary>
internal class Module
{
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayout_UseElement(void* he);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayout_UnuseElement(void* he);
    /// <summary>
    /// Functions that produce an element handle write it through a void** out parameter and report
    /// success only through the returned code; tag names are narrow byte strings (sbyte*) while
    /// text values are 16-bit character strings (ushort*).
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutCreateElement(sbyte* tag, ushort* text, void** he);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutCloneElement(void* p0, void** p1);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetParentElement(void* he, void** parent);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetNthChild(void* he, uint n, void** child);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetElementIndex(void* p0, uint* p1);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetChildrenCount(void* he, uint* count);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetElementType(void* p0, sbyte** p1);
    /// <summary>
    /// The value comes back through a ushort** pointing into native memory; wcslen below counts its
    /// 16-bit units up to the terminating zero.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetAttributeByName(void* he, sbyte* name, ushort** value);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetElementLocation(void* p0, tagRECT* p1, uint p2);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutDetachElement(void* he);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutDeleteElement(void* he);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutUpdateElement(void* he, int render_now);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetCapture(void* he);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int ReleaseCapture();
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutScrollToView(void* he, int top);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetScrollInfo(void* p0, tagPOINT* p1, tagRECT* p2, tagSIZE* p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetScrollPos(void* p0, tagPOINT p1, int p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetElementHwnd(void* p0, HWND__** p1, int p2);
    /// <summary>
    /// Inner text and HTML travel as byte buffers, and the setters take an explicit length rather
    /// than relying on a terminator.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetElementInnerText(void* he, byte** text);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetElementInnerText(void* he, byte* text, uint length);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetElementHtml(void* p0, byte** p1, int p2);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetElementHtml(void* he, byte* html, uint length, uint where);
    /// <summary>
    /// Timer notifications arrive in ElementEventProc under EventGroups.Timer and go to OnTimer.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetTimer(void* he, uint milliseconds);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSendEvent(void* p0, uint p1, void* p2, uint p3, int* p4);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutPostEvent(void* he, uint code, void* source, uint reason);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutShowPopup(void* he, void* anchor, uint placement);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutShowPopupAt(void* p0, tagPOINT p1, int p2);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutHidePopup(void* he);
    /// <summary>
    /// Walks up from he looking for an ancestor matching the CSS selector, limited by depth, and
    /// writes the match through found.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSelectParent(void* he, sbyte* css, uint depth, void** found);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutInsertElement(void* he, void* parent, uint index);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetAttributeCount(void* he, uint* count);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetAttributeByName(void* he, sbyte* name, ushort* value);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutClearAttributes(void* he);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetNthAttribute(void* he, uint n, sbyte** name, ushort** value);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetStyleAttribute(void* he, sbyte* name, ushort** value);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetStyleAttribute(void* he, sbyte* name, ushort* value);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetElementState(void* he, uint* state);
    /// <summary>
    /// Takes two bit masks, one of state bits to set and one to clear, plus a flag for whether to
    /// update the display.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetElementState(void* he, uint toset, uint toclear, int update);
    /// <summary>
    /// Accepts any parameter struct whose first field is a uint methodID; the Init*Params helpers
    /// below fill that field so larger structs can be passed after a cast.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutCallBehaviorMethod(void* he, METHOD_PARAMS* prms);
    /// <summary>
    /// Counts 16-bit units before the first zero, giving the length of ushort* strings returned by
    /// the engine.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint wcslen(ushort* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _DllMainCRTStartup(void* p0, uint p1, void* p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InterlockedExchange(int* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentThreadId();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutDataReady(HWND__* p0, ushort* p1, byte* p2, uint p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint HTMLayoutGetMinWidth(HWND__* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint HTMLayoutGetMinHeight(HWND__* p0, uint p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutFindElement(HWND__* p0, tagPOINT p1, void** p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetFocusElement(HWND__* p0, void** p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void HTMLayoutSetMode(HWND__* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSelectionExist(HWND__* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe byte* HTMLayoutGetSelectedHTML(HWND__* p0, uint* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutClipboardCopy(HWND__* p0);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutGetRootElement(HWND__* hwnd, void** root);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool HTMLayoutLib_GetMasterCSS(sbyte** p0, uint* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetCSS(HWND__* p0, byte* p1, uint p2, ushort* p3, ushort* p4);
    /// <summary>
    /// Takes window message arguments with wParam as uint and lParam as int, so messages are passed
    /// in 32-bit form.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutProc(HWND__* hwnd, uint msg, uint wParam, int lParam);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool Initialize_HTMLayoutLib(sbyte* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool HTMLayoutLib_FindDefaultBehavior(tagNMHL_ATTACH_BEHAVIOR* p0);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutLoadHtml(HWND__* hwnd, byte* html, uint length);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutLoadFile(HWND__* p0, ushort* p1);
    /// <summary>
    /// NotificationCallback below expects param to be the IntPtr form of a GCHandle targeting an
    /// HtmlWindow.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSetCallback(HWND__* hwnd, void* callback, void* param);
    /// <summary>
    /// The callback/param pair here and in SelectElements matches ElementCallback, which reads
    /// param as a GCHandle to an ElementCallbackData.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutVisitElements(void* he, sbyte* tag, sbyte* attr, ushort* value, void* callback, void* param, uint depth);
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutSelectElements(void* he, sbyte* css, void* callback, void* param);
    /// <summary>
    /// The proc/tag pair matches ElementEventProc, which reads tag as a GCHandle to an
    /// ElementEvents; groups selects which event groups are delivered.
    /// </summary>
    [DllImport("htmlayout")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HTMLayoutAttachEventHandlerEx(void* he, void* proc, void* tag, uint groups);

    // Use for managed->native callbacks...
    public static unsafe int ElementCallback(void* he, void* param) {
        HTMLayout.Element.ElementCallbackData callbackData;
        HTMLayout.Element e;
        GCHandle callbackDataHandle;
        // The untyped param is turned back into the GCHandle it was made from, and its Target
        // holds the managed callback and its user value.
        callbackDataHandle = (GCHandle)new IntPtr(param);
        // The handle must target an ElementCallbackData; with any other target the as-cast yields
        // null and the call below throws.
        callbackData = callbackDataHandle.Target
            as HTMLayout.Element.ElementCallbackData;
        // A fresh Element wrapper is made around the native handle on every call.
        e = new HTMLayout.Element(he);
        // The delegate's bool result is reported to the engine as 1 for true and 0 for false.
        return (callbackData.callback(e, callbackData.param)) ? 1 : 0;
    }
    // Use for native->managed callbacks, one call per event...
    public static unsafe int ElementEventProc(void* tag, void* he, uint evtg, void* prms) {
        // Dispatches a single engine event to the ElementEvents object named by tag, picking the
        // handler by event group and reading that group's fields from prms as consecutive 32-bit
        // ints.
        HTMLayout.ElementEvents events;
        int ret;
        HTMLayout.Element e;
        // tag is the IntPtr form of a GCHandle whose Target must be an ElementEvents; e is the
        // element the handler is attached to, while each branch reads the event's target element
        // from prms.
        GCHandle eventsHandle = (GCHandle)new IntPtr(tag);
        events = eventsHandle.Target as HTMLayout.ElementEvents;
        e = new HTMLayout.Element(he);
        // Setup default return value...
        ret = 0;
        // Any group not matched here leaves ret at 0.
        switch (evtg) {
        case (uint)EventGroups.Timer:
        {
            ret = (events.OnTimer(e)) ? 1 : 0;
            break;
        }
        case (uint)EventGroups.Initialization:
        {
            uint evt;
            bool sinking;
            // The static list is created lazily on the first initialization event and is shared by
            // all handlers.
            if (ElementEvents.m_attached == null) {
                ElementEvents.m_attached = new System.Collections.ArrayList();
            }
            // The first int is the event code; 1 means attach and 0 means detach, and any other
            // value only reaches ret = 1.
            evt = (uint)((int*)prms)[0];
            if (evt == 1) {
                // Save this object...
                ElementEvents.m_attached.Add(events);
                // Fire OnAttached event...
                sinking = (((int*)prms)[0] & 0x8000) == 0x8000;
                events.OnAttached(sinking, e);
            }
            else if (evt == 0) {
                // Remove saved object as part of cleanup...
                ElementEvents.m_attached.Remove(events);
                // Fire OnDetached event...
                sinking = (((int*)prms)[0] & 0x8000) == 0x8000;
                events.OnDetached(sinking, e);
            }
            ret = 1; // We are always handled...
            break;
        }
        case (uint)EventGroups.Mouse:
        {
            HTMLayout.Element target;
            uint evt;
            bool sinking;
            MouseEvents cmd;
            MouseButtons buttons;
            KeyboardStates keys;
            System.Drawing.Point pos;
            // Mouse layout: [0] code, [1] target handle, [2] and [3] position, [6] buttons, [7]
            // keyboard state; slots 4 and 5 are not read.
            target = new HTMLayout.Element((void*)((int*)prms)[1]);
            evt = (uint)((int*)prms)[0];
            sinking = (evt & 0x8000) == 0x8000;
            // cmd is cast from the unmasked code, so a sinking event keeps the 0x8000 bit; for
            // example 0x8001 gives sinking true and a MouseEvents value of 0x8001.
            cmd = (HTMLayout.MouseEvents)evt;
            pos = new System.Drawing.Point();
            pos.X = ((int*)prms)[2];
            pos.Y = ((int*)prms)[3];
            buttons = (MouseButtons)((int*)prms)[6];
            keys = (KeyboardStates)((int*)prms)[7];
            ret = (events.OnMouse(sinking, e, target, pos, cmd, buttons,
                keys)) ? 1 : 0;
            break;
        }
        case (uint)EventGroups.Key:
        {
            HTMLayout.Element target;
            uint evt;
            bool sinking;
            KeyEvents cmd;
            uint code;
            KeyboardStates keys;
            // Key layout: [1] target handle, [2] key code, [3] keyboard state.
            target = new HTMLayout.Element((void*)((int*)prms)[1]);
            evt = (uint)((int*)prms)[0];
            sinking = (evt & 0x8000) == 0x8000;
            cmd = (KeyEvents)evt;
            code = (uint)((int*)prms)[2];
            keys = (KeyboardStates)((int*)prms)[3];
            ret = (events.OnKey(sinking, e, target, cmd, code, keys)) ? 1 : 0;
            break;
        }
        case (uint)EventGroups.Focus:
        {
            HTMLayout.Element target;
            uint evt;
            bool sinking, entering;
            target = new HTMLayout.Element((void*)((int*)prms)[1]);
            evt = (uint)((int*)prms)[0];
            sinking = (evt & 0x8000) == 0x8000;
            // Bit 0x0001 marks focus entering; a code of 0x8001 gives sinking and entering both
            // true, and 0x8000 gives sinking with focus leaving.
            entering = (evt & 0x0001) == 0x0001;
            ret = (events.OnFocus(sinking, e, target, entering)) ? 1 : 0;
            break;
        }
        case (uint)EventGroups.Scroll:
        {
            HTMLayout.Element target;
            uint evt;
            bool sinking;
            ScrollEvents cmd;
            uint pos;
            bool vertical;
            target = new HTMLayout.Element((void*)((int*)prms)[1]);
            evt = (uint)((int*)prms)[0];
            sinking = (evt & 0x8000) == 0x8000;
            cmd = (ScrollEvents)evt;
            // Scroll layout: [2] position read as unsigned, [3] nonzero for vertical scrolling.
            pos = (uint)((int*)prms)[2];
            vertical = ((int*)prms)[3] != 0;
            ret = (events.OnScroll(sinking, e, target, cmd, pos, vertical)) ?
                1 : 0;
            break;
        }
        case (uint)EventGroups.Size:
        {
            // Size and Timer events pass only the element and read nothing from prms.
            ret = (events.OnSize(e)) ? 1 : 0;
            break;
        }
        case (uint)EventGroups.Draw:
        {
            IntPtr ptr;
            System.Drawing.Graphics g;
            System.Drawing.Rectangle rect;
            uint evt;
            bool sinking;
            // Draw layout: [1] device context handle, [2] to [5] left, top, right and bottom.
            ptr = new IntPtr(((int*)prms)[1]);
            g = System.Drawing.Graphics.FromHdc(ptr);
            rect = new System.Drawing.Rectangle();
            rect.X = ((int*)prms)[2];
            rect.Y = ((int*)prms)[3];
            // Width and height are edge differences: left 10, top 20, right 110, bottom 70 give a
            // rectangle at (10, 20) sized 100 by 50.
            rect.Width = ((int*)prms)[4] - ((int*)prms)[2];
            rect.Height = ((int*)prms)[5] - ((int*)prms)[3];
            evt = (uint)((int*)prms)[0];
            sinking = (evt & 0x8000) == 0x8000;
            ret = (events.OnDraw(sinking, e, (HTMLayout.DrawEvents)evt, g,
                rect)) ? 1 : 0;
            // The Graphics is disposed as soon as OnDraw returns, so the handler must not keep it.
            g.Dispose();
            break;
        }
        case (uint)EventGroups.MethodCall:
        {
            // Only the method identifier in the first int is passed on; the rest of the parameter
            // block is not read here.
            ret = (events.OnMethod(e, (HTMLayout.BehaviorMethodIdentifiers)
                ((int*)prms)[0])) ? 1 : 0;
            break;
        }
        case (uint)EventGroups.BehaviorEvent:
        {
            HTMLayout.Element targetElement;
            uint evt;
            bool sinking;
            // Behavior event layout: [1] target handle, [3] reason; slot 2 is not read.
            targetElement = new HTMLayout.Element((void*)((int*)prms)[1]);
            evt = (uint)((int*)prms)[0];
            sinking = (evt & 0x8000) == 0x8000;
            ret = (events.OnEvent(sinking, e, targetElement, 
                (HTMLayout.BehaviorEvents)evt, (HTMLayout.EventReasons)
                ((int*)prms)[3])) ? 1 : 0;
            break;
        }}
        // Each handler's bool becomes 1 or 0; Initialization always yields 1 and unknown groups
        // yield 0.
        return ret;
    }

    /// <summary>
    /// Sets only methodID, leaves every other field as the caller left it, and returns the same
    /// pointer so the call can be nested in a behavior method call.
    /// </summary>
    public static unsafe TEXT_EDIT_REPLACE_SELECTION_PARAMS* InitReplaceSelectionParams(TEXT_EDIT_REPLACE_SELECTION_PARAMS* e) { e->methodID = (uint)BehaviorMethodIdentifiers.TextEditReplaceSelection; return e; }
    /// <summary>
    /// to_set picks the set identifier, otherwise the get identifier, so the same struct serves
    /// both directions.
    /// </summary>
    public static unsafe TEXT_EDIT_SELECTION_PARAMS* InitSelectionParams(TEXT_EDIT_SELECTION_PARAMS* e, [MarshalAs(UnmanagedType.U1)] bool to_set) { e->methodID = (uint)(to_set ? BehaviorMethodIdentifiers.TextEditSetSelection : BehaviorMethodIdentifiers.TextEditGetSelection); return e; }
    public static unsafe TEXT_VALUE_PARAMS* InitTextValueParams(TEXT_VALUE_PARAMS* e, [MarshalAs(UnmanagedType.U1)] bool to_set) { e->methodID = (uint)(to_set ? BehaviorMethodIdentifiers.SetTextValue : BehaviorMethodIdentifiers.GetTextValue); return e; }

    // Notification callback from HTMLayoutLib.dll...
    public static unsafe int NotificationCallback(uint uMsg, uint wParam, IntPtr lParam, void* vParam) {
        GCHandle that;
        // vParam must be the IntPtr form of a GCHandle whose Target is an HtmlWindow; the window's
        // own handler builds the return value.
        that = (GCHandle)new IntPtr(vParam);
        // Pass notifications to HTMLayout.HtmlWindow notification handler...
        return (that.Target as HTMLayout.HtmlWindow)
            .HtmlNotification(uMsg, wParam, lParam);
    }
}

// Delegates through which the engine calls back into Module; their owner holds them so that they live as
// long as it does.
internal unsafe class cbs
{
    /// <summary>
    /// The three signatures match Module.ElementCallback, Module.ElementEventProc and
    /// Module.NotificationCallback, so native code can call those methods through pointers made
    /// from these delegates.
    /// </summary>
    public delegate int ElementCallbackProc(void* he, void* param);
    public delegate int ElementEventProcedure(void* tag, void* he, uint evtg, void* prms);
    public delegate int NotificationProc(uint uMsg, uint wParam, IntPtr lParam, void* vParam);

    /// <summary>
    /// Each cbs instance binds its own delegate to each static callback.
    /// </summary>
    public ElementCallbackProc elementCallback = new ElementCallbackProc(Module.ElementCallback);
    public ElementEventProcedure elementEventProc = new ElementEventProcedure(Module.ElementEventProc);
    public NotificationProc notificationCallback = new NotificationProc(Module.NotificationCallback);

    /// <summary>
    /// The returned pointer stays valid only while the delegate it came from is reachable.
    /// </summary>
    public static void* Pointer(Delegate d) { return Marshal.GetFunctionPointerForDelegate(d).ToPointer(); }
}

// Native types of the engine's interface.
internal struct HWND__ { public int unused; }
/// <summary>
/// The Draw branch of ElementEventProc reads a rectangle in this same left, top, right, bottom
/// order.
/// </summary>
internal struct tagRECT { public int left, top, right, bottom; }
internal struct tagPOINT { public int x, y; }
internal struct tagSIZE { public int cx, cy; }
/// <summary>
/// Shared header of every behavior method parameter block; the three structs that follow also start
/// with methodID, so pointers to them can be cast to this one.
/// </summary>
internal struct METHOD_PARAMS { public uint methodID; }
internal struct TEXT_VALUE_PARAMS { public uint methodID; }
/// <summary>
/// selection_start and selection_end are read or written according to whether the set or get
/// identifier was chosen.
/// </summary>
internal struct TEXT_EDIT_SELECTION_PARAMS { public uint methodID, selection_start, selection_end; }
internal struct TEXT_EDIT_REPLACE_SELECTION_PARAMS { public uint methodID; }
/// <summary>
/// Common header that begins each tagNMHL_* record below.
/// </summary>
internal unsafe struct tagNMHDR { public void* hwndFrom; public IntPtr idFrom; public uint code; }
/// <summary>
/// Like the other notification records, it starts with a tagNMHDR, so all of them share their
/// leading layout.
/// </summary>
internal unsafe struct tagNMHL_ATTACH_BEHAVIOR
{
    public tagNMHDR hdr;
    public void* element;
    public sbyte* behaviorName;
    public void* elementProc;
    public void* elementTag;
    public uint elementEvents;
}
internal unsafe struct tagNMHL_CREATE_CONTROL
{
    public tagNMHDR hdr;
    public void* element;
    public void* inHwndParent;
    public void* outControlHwnd;
}
internal unsafe struct tagNMHL_DESTROY_CONTROL
{
    public tagNMHDR hdr;
    public void* element;
    public void* inoutControlHwnd;
}
internal unsafe struct tagNMHL_LOAD_DATA
{
    public tagNMHDR hdr;
    public ushort* uri;
    /// <summary>
    /// outData and outDataSize are output fields, while uri and dataType describe the request.
    /// </summary>
    public void* outData;
    public uint outDataSize;
    public uint dataType;
    public void* principal;
}
