/*
 * Mirrors Win32 constants, message numbers, style and flag bits, interop structs and callback
 * delegates. The structs with fields are handed to native calls, so their field order and types
 * set the memory layout the native side reads; reordering a field breaks that. Flag groups are
 * plain integers combined with bitwise OR. Several groups work together: GWL indices select where
 * WS and WSX bits live, and WM.NCCALCSIZE pairs with NCCALCSIZE_PARAMS and WVR results.
 */
using System;

namespace RENVATRA
{
    /// <summary>
    /// GETCHECK returns one of the BST values, and SETCHECK takes one as its wParam.
    /// </summary>
    public struct BM
    {
        public const int GETCHECK = 240;
        public const int SETCHECK = 241;
    }

    /// <summary>
    /// AUTOCHECKBOX makes the checkbox toggle its own state when clicked.
    /// </summary>
    public struct BS
    {
        public const int AUTOCHECKBOX = 3;
    }

    /// <summary>
    /// INDETERMINATE arises only for three-state buttons; a two-state checkbox reports 0 or 1.
    /// </summary>
    public enum BST
    {
        UNCHECKED = 0,
        CHECKED = 1,
        INDETERMINATE = 2
    }

    /// <summary>
    /// Font character-set ids for font creation; DEFAULT lets the system pick one from the current
    /// locale.
    /// </summary>
    public struct CHARSET
    {
        public const int ANSI = 0;
        public const int DEFAULT = 1;
        public const int OEM = 255;
    }

    /// <summary>
    /// LH_ANGLES (1 &lt;&lt; 4 = 16) and EMBEDDED (8 &lt;&lt; 4 = 128) sit above the low four bits,
    /// so either can be ORed with a precision value such as STROKE_PRECIS.
    /// </summary>
    public struct CLIP
    {
        public const int DEFAULT_PRECIS = 0;
        public const int EMBEDDED = 128;
        public const int LH_ANGLES = 16;
        public const int STROKE_PRECIS = 2;
    }

    /// <summary>
    /// Passed by pointer in the lParam of WM.COPYDATA, with cbData giving the byte count at data.
    /// The receiver reads that buffer during the call, so the sender must keep it alive until
    /// SendMessage returns.
    /// </summary>
    public struct CopyDataStruct
    {
        public int dwData;
        public int cbData;
        public IntPtr data;
    }

    /// <summary>
    /// Single bits meant for combining. For example, WINDOW | CACHE | CLIPSIBLINGS = 1 + 2 + 16 =
    /// 19 asks for a cached DC covering the whole window, with siblings clipped out.
    /// </summary>
    public struct DCX
    {
        public const int WINDOW = 1;
        public const int CACHE = 2;
        public const int NORESETATTRS = 4;
        public const int CLIPCHILDREN = 8;
        public const int CLIPSIBLINGS = 16;
        public const int PARENTCLIP = 32;
        public const int EXCLUDERGN = 64;
        public const int INTERSECTRGN = 128;
        public const int EXCLUDEUPDATE = 256;
        public const int INTERSECTUPDATE = 512;
        public const int LOCKWINDOWUPDATE = 1024;
        public const int VALIDATE = 2097152;
    }

    /// <summary>
    /// cbSize must be set to the struct's byte size, 5 × 4 = 20, before the native call fills in
    /// the rest; the callee uses it to tell which layout it was given.
    /// </summary>
    public struct DLLVersionInfo
    {
        public int cbSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformID;
    }

    /// <summary>
    /// CUT through UNDO are the generic clipboard messages 768 to 772. CANPASTE and GETTEXTLENGTHEX
    /// are WM.USER + 50 and WM.USER + 95 (1024 + 50 = 1074, 1024 + 95 = 1119).
    /// </summary>
    public struct EM
    {
        public const int CUT = 768;
        public const int COPY = 769;
        public const int PASTE = 770;
        public const int CLEAR = 771;
        public const int UNDO = 772;
        public const int CANUNDO = 198;
        public const int CANPASTE = 1074;
        public const int GETTEXTLENGTHEX = 1119;
    }

    /// <summary>
    /// Part id for edit boxes in visual-style drawing; the ETS values are states of this part.
    /// </summary>
    public struct EP
    {
        public const int EDITTEXT = 1;
    }

    /// <summary>
    /// SUCCESS is 0, so any nonzero result is a failure code; 668 and 631 come from dial-up
    /// connection calls.
    /// </summary>
    public struct ERROR
    {
        public const int SUCCESS = 0;
        public const int INVALID_PARAMETER = 87;
        public const int NO_CONNECTION = 668;
        public const int USER_DISCONNECTION = 631;
    }

    /// <summary>
    /// These states are ids, not bits: DISABLED 4 and READONLY 6 share bit 4, so compare with ==
    /// rather than masking.
    /// </summary>
    public struct ETS
    {
        public const int DISABLED = 4;
        public const int NORMAL = 1;
        public const int READONLY = 6;
    }

    /// <summary>
    /// Family values live in the upper four bits of the pitch-and-family byte (ROMAN = 1 &lt;&lt; 4
    /// = 16) and are ORed with a PITCH value, e.g. SWISS | VARIABLE = 32 + 2 = 34.
    /// </summary>
    public struct FF
    {
        public const int ROMAN = 16;
        public const int SWISS = 32;
        public const int MODERN = 48;
        public const int SCRIPT = 64;
        public const int DECORATIVE = 80;
    }

    /// <summary>
    /// NORMAL and REGULAR, SEMIBOLD and DEMIBOLD, and other pairs share values, so turning a number
    /// back into a name is not unique; DONTCARE (0) lets the font mapper choose.
    /// </summary>
    public struct FW
    {
        public const int DONTCARE = 0;
        public const int THIN = 100;
        public const int EXTRALIGHT = 200;
        public const int ULTRALIGHT = 200;
        public const int LIGHT = 300;
        public const int NORMAL = 400;
        public const int REGULAR = 400;
        public const int MEDIUM = 500;
        public const int SEMIBOLD = 600;
        public const int DEMIBOLD = 600;
        public const int BOLD = 700;
        public const int EXTRABOLD = 800;
        public const int ULTRABOLD = 800;
        public const int HEAVY = 900;
        public const int BLACK = 900;
    }

    /// <summary>
    /// Passed by pointer in the wParam of EM.GETTEXTLENGTHEX; uiFlags chooses how the length is
    /// counted and uiCodePage the code page used for byte counts.
    /// </summary>
    public struct GETTEXTLENGTHEX
    {
        public int uiFlags;
        public int uiCodePage;
    }

    /// <summary>
    /// Negative indices for reading or writing a window's style words: STYLE holds WS bits and
    /// EXSTYLE holds WSX bits.
    /// </summary>
    public struct GWL
    {
        public const int STYLE = -16;
        public const int EXSTYLE = -20;
    }

    /// <summary>
    /// The delegate instance passed to native code must stay referenced for as long as the hook is
    /// installed; otherwise the garbage collector can free it while native code still calls it.
    /// </summary>
    public delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Separate bits 0x2000, 0x4000 and 0x8000, combined with OR.
    /// </summary>
    public struct INTERNET_DIAL
    {
        public const int FORCE_PROMPT = 8192;
        public const int SHOW_OFFLINE = 16384;
        public const int DIAL_UNATTENDED = 32768;
    }

    /// <summary>
    /// Flags marks the values as combinable. A configured LAN link reports LAN | Configured = 2 +
    /// 64 = 66, so test members with a mask or HasFlag rather than ==.
    /// </summary>
    [Flags]
    public enum InternetConnectionState : uint
    {
        Configured = 64u,
        LAN = 2u,
        Modem = 1u,
        ModemBusy = 8u,
        Offline = 32u,
        Proxy = 4u,
        RASInstalled = 16u
    }

    /// <summary>
    /// Read through the ref parameter of LowLevelKeyboardProc: vkCode is the virtual key, flags
    /// carries bits such as key-up and injected, and time is in milliseconds.
    /// </summary>
    public struct KBDLLHOOKSTRUCT
    {
        public int vkCode;
        public int scanCode;
        public int flags;
        public int time;
        public int dwExtraInfo;
    }

    /// <summary>
    /// The ref parameter lets the marshaller hand the native struct in directly, so the callback
    /// needs no pointer read.
    /// </summary>
    public delegate int LowLevelKeyboardProc(int nCode, IntPtr wParam, ref KBDLLHOOKSTRUCT lParam);

    public delegate int LowLevelMouseProc(int nCode, IntPtr wParam, ref MSLLHOOKSTRUCT lParam);

    /// <summary>
    /// pt is in screen coordinates. For WM.MOUSEWHEEL the wheel delta sits in the high word of
    /// mouseData; one notch forward puts 120 there.
    /// </summary>
    public struct MSLLHOOKSTRUCT
    {
        public POINT pt;
        public int mouseData;
        public int flags;
        public int time;
        public int dwExtraInfo;
    }

    /// <summary>
    /// This is the lParam of WM.NCCALCSIZE when wParam is true. On entry rgrc0 holds the proposed
    /// window rectangle, and on return it must hold the client rectangle. rgrc1 and rgrc2 matter
    /// only if the handler returns WVR.VALIDRECTS.
    /// </summary>
    public struct NCCALCSIZE_PARAMS
    {
        public RECT rgrc0;
        public RECT rgrc1;
        public RECT rgrc2;
        public IntPtr lppos;
    }

    /// <summary>
    /// Header that begins every WM.NOTIFY payload: code identifies the notification, and hwndFrom
    /// and idFrom identify the sending control. Larger notification structs start with these same
    /// fields.
    /// </summary>
    public struct NMHDR
    {
        public IntPtr hwndFrom;
        public uint idFrom;
        public int code;
    }

    /// <summary>
    /// Open and save dialog option bits, one per power of two and combined with OR; ENABLEHOOK
    /// makes the dialog call the supplied hook procedure.
    /// </summary>
    public struct OFN
    {
        public const int READONLY = 1;
        public const int OVERWRITEPROMPT = 2;
        public const int HIDEREADONLY = 4;
        public const int NOCHANGEDIR = 8;
        public const int SHOWHELP = 16;
        public const int ENABLEHOOK = 32;
        public const int ENABLETEMPLATE = 64;
        public const int ENABLETEMPLATEHANDLE = 128;
        public const int NOVALIDATE = 256;
        public const int ALLOWMULTISELECT = 512;
        public const int EXTENSIONDIFFERENT = 1024;
        public const int PATHMUSTEXIST = 2048;
        public const int FILEMUSTEXIST = 4096;
        public const int CREATEPROMPT = 8192;
        public const int SHAREAWARE = 16384;
        public const int NOREADONLYRETURN = 32768;
        public const int NOTESTFILECREATE = 65536;
        public const int NONETWORKBUTTON = 131072;
        public const int NOLONGNAMES = 262144;
        public const int EXPLORER = 524288;
        public const int NODEREFERENCELINKS = 1048576;
        public const int LONGNAMES = 2097152;
        public const int ENABLEINCLUDENOTIFY = 4194304;
        public const int ENABLESIZING = 8388608;
        public const int DONTADDTORECENT = 33554432;
        public const int FORCESHOWHIDDEN = 268435456;
    }

    /// <summary>
    /// A delegate passed with OFN.ENABLEHOOK must stay referenced for as long as the dialog is
    /// open.
    /// </summary>
    public delegate int OFNHookProcDelegate(IntPtr hdlg, int msg, int wParam, int lParam);

    /// <summary>
    /// Output precision ids; these are whole values, not bits, so only one is chosen.
    /// </summary>
    public struct OUT
    {
        public const int DEFAULT_PRECIS = 0;
        public const int DEVICE_PRECIS = 5;
        public const int OUTLINE_PRECIS = 8;
        public const int RASTER_PRECIS = 6;
        public const int STRING_PRECIS = 1;
        public const int STROKE_PRECIS = 3;
        public const int TT_ONLY_PRECIS = 7;
        public const int TT_PRECIS = 4;
    }

    /// <summary>
    /// Occupies the low two bits of the pitch-and-family byte, beneath an FF value.
    /// </summary>
    public struct PITCH
    {
        public const int DEFAULT = 0;
        public const int FIXED = 1;
        public const int VARIABLE = 2;
    }

    /// <summary>
    /// NOREMOVE is 0, so leaving out REMOVE means peeking only; NOYIELD may be ORed with either.
    /// </summary>
    public struct PM
    {
        public const int NOREMOVE = 0;
        public const int REMOVE = 1;
        public const int NOYIELD = 2;
    }

    /// <summary>
    /// Two 32-bit ints in X, Y order, matching the native layout it is embedded in, as in
    /// MSLLHOOKSTRUCT.pt.
    /// </summary>
    public struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// lParam flags of WM.PRINT and WM.PRINTCLIENT; e.g. CLIENT | ERASEBKGND | CHILDREN = 4 + 8 +
    /// 16 = 28 paints the background, the client area and the children.
    /// </summary>
    public struct PRF
    {
        public const int CHECKVISIBLE = 1;
        public const int NONCLIENT = 2;
        public const int CLIENT = 4;
        public const int ERASEBKGND = 8;
        public const int CHILDREN = 16;
        public const int OWNED = 32;
    }

    /// <summary>
    /// Font output quality ids, chosen singly, not combined.
    /// </summary>
    public struct QUALITY
    {
        public const int DEFAULT = 0;
        public const int DRAFT = 1;
        public const int PROOF = 2;
        public const int NONANTIALIASED = 3;
        public const int ANTIALIASED = 4;
    }

    /// <summary>
    /// INVALIDATE | ERASE | ALLCHILDREN = 1 + 4 + 128 = 133 invalidates and erases the window and
    /// every descendant; adding UPDATENOW (256) makes the painting happen before the call returns.
    /// </summary>
    public struct RDW
    {
        public const uint INVALIDATE = 1u;
        public const uint INTERNALPAINT = 2u;
        public const uint ERASE = 4u;
        public const uint VALIDATE = 8u;
        public const uint NOINTERNALPAINT = 16u;
        public const uint NOERASE = 32u;
        public const uint NOCHILDREN = 64u;
        public const uint ALLCHILDREN = 128u;
        public const uint UPDATENOW = 256u;
        public const uint ERASENOW = 512u;
        public const uint FRAME = 1024u;
        public const uint NOFRAME = 2048u;
    }

    /// <summary>
    /// A rectangle in pixels, as GetWindowRect and WM.NCCALCSIZE give it; Right and Bottom lie
    /// just outside it.
    /// </summary>
    public struct RECT
    {
        /// <summary>
        /// Width is Right - Left with no + 1: Left 10 and Right 110 give 100 pixels.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Two groups share this struct: LINEUP to THUMBTRACK are request codes from WM.HSCROLL and
    /// WM.VSCROLL, while HORZ to BOTH choose a bar. LINEUP and HORZ are both 0, so which meaning
    /// applies depends on the argument that carries the value.
    /// </summary>
    public struct SB
    {
        public const int LINEUP = 0;
        public const int LINEDOWN = 1;
        public const int THUMBPOSITION = 4;
        public const int THUMBTRACK = 5;
        public const int HORZ = 0;
        public const int VERT = 1;
        public const int CTL = 2;
        public const int BOTH = 3;
    }

    /// <summary>
    /// WM.SYSCOMMAND wParam values. The system uses the low four bits itself, so mask with 0xFFF0
    /// before comparing: MAXIMIZE2 61490 &amp; 0xFFF0 = 61488 = MAXIMIZE, and RESTORE2 61730 &amp;
    /// 0xFFF0 = 61728 = RESTORE.
    /// </summary>
    public struct SC
    {
        public const int SIZE = 61440;
        public const int MOVE = 61456;
        public const int MINIMIZE = 61472;
        public const int MAXIMIZE = 61488;
        public const int MAXIMIZE2 = 61490;
        public const int NEXTWINDOW = 61504;
        public const int PREVWINDOW = 61520;
        public const int CLOSE = 61536;
        public const int VSCROLL = 61552;
        public const int HSCROLL = 61568;
        public const int MOUSEMENU = 61584;
        public const int KEYMENU = 61696;
        public const int ARRANGE = 61712;
        public const int RESTORE = 61728;
        public const int RESTORE2 = 61730;
        public const int TASKLIST = 61744;
        public const int SCREENSAVE = 61760;
        public const int HOTKEY = 61776;
        public const int DEFAULT = 61792;
        public const int MONITORPOWER = 61808;
        public const int CONTEXTHELP = 61824;
        public const int SEPARATOR = 61455;
    }

    /// <summary>
    /// Bits telling the scroll-info calls which fields to read or fill: RANGE 1, PAGE 2, POS 4,
    /// TRACKPOS 16.
    /// </summary>
    public struct SIF
    {
        public const uint RANGE = 1u;
        public const uint PAGE = 2u;
        public const uint POS = 4u;
        public const uint DISABLENOSCROLL = 8u;
        public const uint TRACKPOS = 16u;
        public const uint ALL = 31u;
    }

    /// <summary>
    /// Pointed to by the lParam of WM.STYLECHANGING and WM.STYLECHANGED, with wParam holding a GWL
    /// index; during STYLECHANGING, styleNew may be altered to change the style that gets applied.
    /// </summary>
    public struct STYLESTRUCT
    {
        public uint styleOld;
        public uint styleNew;
    }

    /// <summary>
    /// NOSIZE | NOMOVE | NOZORDER | FRAMECHANGED = 1 + 2 + 4 + 32 = 39 keeps position, size and
    /// order but makes the frame be recalculated, which sends WM.NCCALCSIZE.
    /// </summary>
    public struct SWP
    {
        public const uint NOSIZE = 1u;
        public const uint NOMOVE = 2u;
        public const uint NOZORDER = 4u;
        public const uint NOACTIVATE = 16u;
        public const uint FRAMECHANGED = 32u;
        public const uint SHOWWINDOW = 64u;
        public const uint NOOWNERZORDER = 512u;
        public const uint NOSENDCHANGING = 1024u;
    }

    /// <summary>
    /// HOVER asks for WM.MOUSEHOVER and LEAVE for WM.MOUSELEAVE, and adding NONCLIENT (16) asks for
    /// the NC versions instead. Tracking ends once the message is delivered, so it must be
    /// requested again.
    /// </summary>
    public struct TME
    {
        public const int HOVER = 1;
        public const int LEAVE = 2;
        public const int NONCLIENT = 16;
    }

    /// <summary>
    /// WM.USER + 24 = 1048; setting a maximum width this way lets long tip text wrap.
    /// </summary>
    public struct TTM
    {
        public const int SETMAXTIPWIDTH = 1048;
    }

    /// <summary>
    /// Tree view style bits, set through GWL.STYLE.
    /// </summary>
    public struct TVS
    {
        public const int NOHSCROLL = 32768;
        public const int NONEVENHEIGHT = 16384;
        public const int NOTOOLTIPS = 128;
    }

    /// <summary>
    /// Hook type ids for installing a hook. MOUSE_LL (14) and KEYBOARD_LL (13) see input
    /// system-wide yet run on the installing thread, which must keep pumping messages.
    /// </summary>
    public struct WH
    {
        public const int MOUSE = 7;
        public const int KEYBOARD = 2;
        public const int MOUSE_LL = 14;
        public const int KEYBOARD_LL = 13;
    }

    /// <summary>
    /// KEYFIRST to KEYLAST (256 to 264) and MOUSEFIRST to MOUSELAST (512 to 525) bound ranges used
    /// for filtering; numbers from USER (1024) up are left for a window class's own messages.
    /// </summary>
    public struct WM
    {
        public const int KEYFIRST = 256;
        public const int KEYLAST = 264;
        public const int NULL = 0;
        public const int CREATE = 1;
        public const int DESTROY = 2;
        public const int MOVE = 3;
        public const int SIZE = 5;
        public const int ACTIVATE = 6;
        public const int SETFOCUS = 7;
        public const int KILLFOCUS = 8;
        public const int ENABLE = 10;
        public const int SETREDRAW = 11;
        public const int SETTEXT = 12;
        public const int GETTEXT = 13;
        public const int GETTEXTLENGTH = 14;
        public const int PAINT = 15;
        public const int CLOSE = 16;
        public const int QUIT = 18;
        public const int ERASEBKGND = 20;
        public const int SYSCOLORCHANGE = 21;
        public const int SHOWWINDOW = 24;
        public const int COPYDATA = 74;
        public const int ACTIVATEAPP = 28;
        public const int SETCURSOR = 32;
        public const int MOUSEACTIVATE = 33;
        public const int GETMINMAXINFO = 36;
        public const int CONTEXTMENU = 123;
        public const int STYLECHANGING = 124;
        public const int STYLECHANGED = 125;
        public const int DISPLAYCHANGE = 126;
        public const int GETICON = 127;
        public const int SETICON = 128;
        public const int GETDLGCODE = 135;
        public const int SYNCPAINT = 136;
        public const int KEYDOWN = 256;
        public const int KEYUP = 257;
        public const int CHAR = 258;
        public const int SYSKEYDOWN = 260;
        public const int SYSKEYUP = 261;
        public const int SYSCOMMAND = 274;
        public const int CHANGEUISTATE = 295;
        public const int UPDATEUISTATE = 296;
        public const int QUERYUISTATE = 297;
        public const int MOUSEFIRST = 512;
        public const int MOUSEMOVE = 512;
        public const int LBUTTONDOWN = 513;
        public const int LBUTTONUP = 514;
        public const int LBUTTONDBLCLK = 515;
        public const int RBUTTONDOWN = 516;
        public const int RBUTTONUP = 517;
        public const int RBUTTONDBLCLK = 518;
        public const int MBUTTONDOWN = 519;
        public const int MBUTTONUP = 520;
        public const int MBUTTONDBLCLK = 521;
        public const int MOUSEWHEEL = 522;
        public const int MOUSELAST = 525;
        public const int NEXTMENU = 531;
        public const int SIZING = 532;
        public const int CAPTURECHANGED = 533;
        public const int MOVING = 534;
        public const int ENTERSIZEMOVE = 561;
        public const int EXITSIZEMOVE = 562;
        public const int MDIACTIVATE = 546;
        public const int WINDOWPOSCHANGED = 71;
        public const int WINDOWPOSCHANGING = 70;
        public const int NOTIFY = 78;
        public const int CANCELMODE = 31;
        public const int PARENTNOTIFY = 528;
        public const int ENTERMENULOOP = 529;
        public const int EXITMENULOOP = 530;
        public const int PRINT = 791;
        public const int PRINTCLIENT = 792;
        public const int HSCROLL = 276;
        public const int VSCROLL = 277;
        public const int NCCREATE = 129;
        public const int NCDESTROY = 130;
        public const int NCCALCSIZE = 131;
        public const int NCHITTEST = 132;
        public const int NCPAINT = 133;
        public const int NCACTIVATE = 134;
        public const int NCMOUSEMOVE = 160;
        public const int NCLBUTTONDOWN = 161;
        public const int NCLBUTTONUP = 162;
        public const int NCLBUTTONDBLCLK = 163;
        public const int NCRBUTTONDOWN = 164;
        public const int NCRBUTTONUP = 165;
        public const int NCRBUTTONDBLCLK = 166;
        public const int NCMBUTTONDOWN = 167;
        public const int NCMBUTTONUP = 168;
        public const int NCMBUTTONDBLCLK = 169;
        public const int MOUSELEAVE = 675;
        public const int MOUSEHOVER = 673;
        public const int NCMOUSEHOVER = 672;
        public const int NCMOUSELEAVE = 674;
        public const int THEMECHANGED = 794;
        public const int INITDIALOG = 272;
        public const int SETFONT = 48;
        public const int GETFONT = 49;
        public const int USER = 1024;
        public const int COMMAND = 273;
    }

    /// <summary>
    /// POPUP is bit 31 (0x80000000), which fits a signed int only as -2147483648. The composites
    /// are ORs: OVERLAPPEDWINDOW = CAPTION | SYSMENU | THICKFRAME | MINIMIZEBOX | MAXIMIZEBOX =
    /// 12582912 + 524288 + 262144 + 131072 + 65536 = 13565952.
    /// </summary>
    public struct WS
    {
        public const int OVERLAPPED = 0;
        public const int POPUP = -2147483648;
        public const int CHILD = 1073741824;
        public const int MINIMIZE = 536870912;
        public const int VISIBLE = 268435456;
        public const int DISABLED = 134217728;
        public const int CLIPSIBLINGS = 67108864;
        public const int CLIPCHILDREN = 33554432;
        public const int MAXIMIZE = 16777216;
        /// <summary>
        /// CAPTION is BORDER | DLGFRAME (8388608 + 4194304), so test with (style &amp; CAPTION) ==
        /// CAPTION, since a nonzero result alone may mean only one of the two.
        /// </summary>
        public const int CAPTION = 12582912;
        public const int BORDER = 8388608;
        public const int DLGFRAME = 4194304;
        public const int VSCROLL = 2097152;
        public const int HSCROLL = 1048576;
        public const int SYSMENU = 524288;
        public const int THICKFRAME = 262144;
        public const int GROUP = 131072;
        public const int TABSTOP = 65536;
        /// <summary>
        /// Shares its bit with GROUP, as MAXIMIZEBOX does with TABSTOP; the box meanings apply to
        /// top-level windows with a system menu, the group and tab meanings to dialog controls.
        /// </summary>
        public const int MINIMIZEBOX = 131072;
        public const int MAXIMIZEBOX = 65536;
        public const int TILED = 0;
        public const int ICONIC = 536870912;
        public const int SIZEBOX = 262144;
        public const int TILEDWINDOW = 13565952;
        public const int OVERLAPPEDWINDOW = 13565952;
        /// <summary>
        /// POPUP | BORDER | SYSMENU: -2147483648 + 8388608 + 524288 = -2138570752.
        /// </summary>
        public const int POPUPWINDOW = -2138570752;
        public const int CHILDWINDOW = 1073741824;
    }

    /// <summary>
    /// Extended style bits for GWL.EXSTYLE. LEFT, LTRREADING and RIGHTSCROLLBAR are 0, so they are
    /// the defaults and cannot be detected by masking.
    /// </summary>
    public struct WSX
    {
        public const int DLGMODALFRAME = 1;
        public const int NOPARENTNOTIFY = 4;
        public const int TOPMOST = 8;
        public const int ACCEPTFILES = 16;
        public const int TRANSPARENT = 32;
        public const int MDICHILD = 64;
        public const int TOOLWINDOW = 128;
        public const int WINDOWEDGE = 256;
        public const int CLIENTEDGE = 512;
        public const int CONTEXTHELP = 1024;
        public const int RIGHT = 4096;
        public const int LEFT = 0;
        public const int RTLREADING = 8192;
        public const int LTRREADING = 0;
        public const int LEFTSCROLLBAR = 16384;
        public const int RIGHTSCROLLBAR = 0;
        public const int CONTROLPARENT = 65536;
        public const int STATICEDGE = 131072;
        public const int APPWINDOW = 262144;
        /// <summary>
        /// WINDOWEDGE | CLIENTEDGE = 256 + 512 = 768; PALETTEWINDOW below is WINDOWEDGE |
        /// TOOLWINDOW | TOPMOST = 256 + 128 + 8 = 392.
        /// </summary>
        public const int OVERLAPPEDWINDOW = 768;
        public const int PALETTEWINDOW = 392;
        public const int LAYERED = 524288;
        public const int NOINHERITLAYOUT = 1048576;
        public const int LAYOUTRTL = 4194304;
        public const int COMPOSITED = 33554432;
        public const int NOACTIVATE = 134217728;
    }

    /// <summary>
    /// Values a WM.NCCALCSIZE handler may return when wParam is true. REDRAW = HREDRAW | VREDRAW =
    /// 256 + 512 = 768. VALIDRECTS has the system use rgrc1 and rgrc2 of NCCALCSIZE_PARAMS as the
    /// valid destination and source areas.
    /// </summary>
    public struct WVR
    {
        public const int ALIGNTOP = 16;
        public const int ALIGNLEFT = 32;
        public const int ALIGNBOTTOM = 64;
        public const int ALIGNRIGHT = 128;
        public const int HREDRAW = 256;
        public const int VREDRAW = 512;
        public const int REDRAW = 768;
        public const int VALIDRECTS = 1024;
    }
}
