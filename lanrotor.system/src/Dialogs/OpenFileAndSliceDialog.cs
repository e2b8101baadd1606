/*
 * Shows the Win32 Open File dialog through GetOpenFileName and adds a "Slice Images" checkbox to
 * it. ShowDialog fills an OPENFILENAME structure with HookProc as the hook. The hook creates the
 * checkbox, already checked, when the dialog initialises, stores its state in m_Slice when a file
 * is accepted, and destroys it when the dialog goes away. Callers read FileName and SliceImage
 * after ShowDialog returns true.
 */
using System.Runtime.InteropServices;
using System;
using System.IO;
using RENVATRA;
using OPENFILENAME = RENVATRA.Dialogs.OPENFILENAME;
namespace LANROTOR.Dialogs
{
    public sealed class OpenFileAndSliceDialog
    {

        private String m_Filter = "";
        private String m_DefaultExt = "";

        private String m_FileName = "";

        const int CBS_DROPDOWNLIST = 0x3;
        const int CBS_HASSTRINGS = 0x200;
        const int CB_ADDSTRING = 0x143;
        const int CB_SETCURSEL = 0x14E;
        const int CB_GETCURSEL = 0x147;

        const int CDN_FILEOK = -606;


        /// <summary>
        /// Window handle of the added checkbox; it is 0 until WM_INITDIALOG creates the checkbox.
        /// </summary>
        private int m_CheckHandle;

        /// <summary>
        /// Returning 0 leaves every message to the dialog's default handling as well.
        /// </summary>
        int HookProc(IntPtr hdlg, int msg, int wParam, int lParam)
        {
            switch (msg)
            {
                case NativeMethods.WM_DESTROY:
                    {
                        if (m_CheckHandle != 0)
                        {
                            NativeMethods.DestroyWindow(m_CheckHandle);
                        }
                    }
                    break;
                case NativeMethods.WM_NOTIFY:
                    {
                        NMHDR nmh = (NMHDR)Marshal.PtrToStructure(new IntPtr(lParam), typeof(NMHDR));
                        // CDN_FILEOK arrives when the user accepts a file, so the checkbox is read
                        // while it still exists; a BM_GETCHECK result of 1 means checked.
                        if (nmh.code == OpenFileAndSliceDialog.CDN_FILEOK)
                        {
                            const int BST_CHECKED = 1;
                            int checkState = NativeMethods.SendMessage(
                                 m_CheckHandle, NativeMethods.BM_GETCHECK, 0, 0);
                            m_Slice = (checkState == BST_CHECKED);
                        }
                    }
                    break;
                case NativeMethods.WM_INITDIALOG:
                    {

                        RECT rect = new RECT();
                        // The checkbox goes on the hook dialog's parent window, 30 pixels above
                        // its bottom edge; only the height of the parent's rect is used.
                        IntPtr hWndParent = RENVATRA.NativeMethods.GetParent(hdlg);
                        RENVATRA.NativeMethods.GetWindowRect(hWndParent, ref rect);

                        int replaceCombo = RENVATRA.NativeMethods.GetDlgItem(hWndParent, NativeMethods.cmb1);


                        m_CheckHandle = RENVATRA.NativeMethods.CreateWindowEx(0, "BUTTON", "checkSlice",
                                  (uint)(WindowStyles.WS_CHILD  | WindowStyles.WS_VISIBLE | WindowStyles.WS_TABSTOP | 3 /* Check box */), 195,
                                                      rect.Bottom - rect.Top - 30, 200, 16, hWndParent, 0, 0, 0);
                        RENVATRA.NativeMethods.SetWindowText(m_CheckHandle, "&Slice Images");

                        RENVATRA.NativeMethods.SendMessage(m_CheckHandle,
                                      NativeMethods.BM_SETCHECK, 1, 0);

                        // Copies the font of the cmb1 combo box so the checkbox text matches the
                        // dialog's own controls.
                        int fontHandle = RENVATRA.NativeMethods.SendMessage(replaceCombo,
                                            NativeMethods.WM_GETFONT, 0, 0);
                        RENVATRA.NativeMethods.SendMessage(m_CheckHandle, NativeMethods.WM_SETFONT, fontHandle, 0);
                    }
                    break;
            }

            return 0;
        }

        public String DefaultExt
        {
            get
            {
                return m_DefaultExt;
            }
            set
            {
                m_DefaultExt = value;
            }
        }

        public String Filter
        {
            get
            {
                return m_Filter;
            }
            set
            {
                m_Filter = value;
            }
        }

        public String FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                m_FileName = value;
            }
        }


        /// <summary>
        /// Starts true and changes only on CDN_FILEOK, so a cancelled dialog leaves the previous
        /// value.
        /// </summary>
        private bool m_Slice = true;

        public bool SliceImage
        {
            get 
            {
                return m_Slice; 
            }
        }

        public bool? ShowDialog()
        {

            OPENFILENAME ofn = new OPENFILENAME();

            ofn.lStructSize = Marshal.SizeOf(ofn);
            // Win32 filters are null-separated pairs, so "Images|*.png" becomes "Images", NUL,
            // "*.png", NUL.
            ofn.lpstrFilter = m_Filter.Replace('|', '\0') + '\0';
            // The name is padded with CBS_HASSTRINGS (0x200, so 512) spaces to leave room for the
            // returned path, and nMaxFile gives the padded length.
            ofn.lpstrFile = m_FileName + new String(' ', OpenFileAndSliceDialog.CBS_HASSTRINGS);
            ofn.nMaxFile = ofn.lpstrFile.Length;
            ofn.lpstrFileTitle = Path.GetFileName(m_FileName) + new String(' ', OpenFileAndSliceDialog.CBS_HASSTRINGS);
            ofn.nMaxFileTitle = ofn.lpstrFileTitle.Length;
            ofn.lpstrTitle = "Open Image";
            ofn.lpstrDefExt = m_DefaultExt;
            ofn.Flags = 0x00090826;
            ofn.lpfnHook = HookProc;

            // Non-NT common dialogs expect the older, shorter OPENFILENAME size.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                ofn.lStructSize = ofn.lStructSize - 12;


            // A false result with an extended error of 0 means the user cancelled, and the method
            // returns false; any other code is thrown as an ApplicationException.
            if (!NativeMethods.GetOpenFileName(ref ofn))
            {
                int errorCode = NativeMethods.CommDlgExtendedError();

                if (errorCode != 0)
                    throw new ApplicationException("Couldn't show file open dialog - " + errorCode);

                return false;
            }
            m_FileName = ofn.lpstrFile;
            return true;
        }
    }
}
