using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BlogReader
{
    class ListViewItemComparer : System.Collections.IComparer
    {
        private int _ColumnIndex;
        private SortOrder _SortOrder = SortOrder.Ascending;

        private ListViewItemComparer() { }

        public ListViewItemComparer(int columnIndex, SortOrder sortOrder)
        {
            this._SortOrder = sortOrder;
            this._ColumnIndex = columnIndex;
        }

        /// <summary>
        /// Represents the HD_ITEM Structure
        /// </summary>
        /// <see cref="http://msdn.microsoft.com/en-us/library/bb775247(v=vs.85).aspx"/>
        [StructLayout(LayoutKind.Sequential)]
        public class HDITEM
        {
            // Array of flags that indicate which of the other structure members contain valid data.
            public int mask;
            // New width or height of the item, in pixels.
            public int cxy = 0;
            // Address of a null-terminated string that contains item text, or the
            // address of a buffer that receives item text if the HDI_TEXT value is set in
            // the mask member.
            public IntPtr pszText;
            // Bitmap handle.
            public IntPtr hbm;
            // Size of the buffer pointed to by pszText, in characters.
            public int cchTextMax;
            // Array of bit flags that specify characteristics of items.
            public int fmt;
            // 32-bit application-defined value.
            public int lParam = 0;
            // Image list index of the item's image.
            public int iImage = 0;
            // Index of the item in the header's order array.
            public int iOrder = 0;
        }


        [DllImport("user32", EntryPoint = "SendMessage")]
        internal static extern IntPtr SendMessage(IntPtr Handle, int msg, IntPtr wParam, HDITEM lParam);

        [DllImport("user32", EntryPoint = "SendMessage")]
        internal static extern IntPtr SendMessage(IntPtr Handle, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("gdi32")]
        internal static extern bool DeleteObject(IntPtr hObject);

        private System.Drawing.Bitmap GetBitmap(SortOrder sortOrder)
        {
            //Make Images
            // ˅ UpArrow  = DownArrow (v for small screens)
            // ^ DownArrow = UpArrow  (^ for small screens)
            System.Drawing.Bitmap flag = new System.Drawing.Bitmap(8, 8);
            System.Drawing.Graphics flagGraphics = System.Drawing.Graphics.FromImage(flag);

            System.Drawing.Pen lightPen = System.Drawing.SystemPens.ControlLightLight;
            System.Drawing.Pen darkPen = System.Drawing.SystemPens.ControlDark;

            //First clear the bitmap and give it the Control Color as the background
            flagGraphics.FillRectangle(System.Drawing.SystemBrushes.ControlLight, 0, 0, 8, 8);

            if (sortOrder == SortOrder.Ascending)
            {
                //Draw Up Arrow
                flagGraphics.DrawLine(lightPen, 0, 7, 7, 7);
                flagGraphics.DrawLine(lightPen, 7, 7, 4, 0);
                flagGraphics.DrawLine(darkPen, 3, 0, 0, 7);
            }
            else if (sortOrder == SortOrder.Descending)
            {
                //Draw Down Arrow
                flagGraphics.DrawLine(lightPen, 4, 7, 7, 0);
                flagGraphics.DrawLine(darkPen, 3, 7, 0, 0);
                flagGraphics.DrawLine(darkPen, 0, 0, 7, 0);
            }
            flagGraphics.Dispose();

            return flag;
        }

        /// <summary>
        /// Marks the sorted column header with an arrow bitmap and gives the other headers a blank
        /// bitmap. The GDI bitmap a header had before is deleted once it is replaced, and each text
        /// string is freed once the next one replaces it or the loop ends.
        /// </summary>
        public void RefreshSortMarks(ListView listView)
        {
            // get the list view's header control item            
            int mMsgGetHeader = (int)LVIItem.W32_LVM.LVM_GETHEADER;
            int mMsgGetItemW = (int)LVIItem.BaseCodes.HDM_FIRST + 11;
            int mMsgSetItemW = (int)LVIItem.BaseCodes.HDM_FIRST + 12;
            int mMsgHDIBITMAP = 4;
            int mMsgHDITEMBitmapFormat = 16;
            int mMsgHDITEMFormat = 2;
            IntPtr hHeader = SendMessage(listView.Handle, mMsgGetHeader, IntPtr.Zero, IntPtr.Zero);

            if (hHeader != IntPtr.Zero)
            {
                HDITEM hdi = new HDITEM();

                hdi.mask = mMsgHDIBITMAP | mMsgHDITEMBitmapFormat | mMsgHDITEMFormat;
                hdi.cchTextMax = 255;   //for columns up to 255 chars

                for (int i = 0; i < listView.Columns.Count; i++)
                {
                    if (SendMessage(hHeader, mMsgGetItemW, (IntPtr)i, hdi).ToInt32() > 0)
                    {
                        IntPtr oldBitmap = hdi.hbm;
                        Marshal.FreeHGlobal(hdi.pszText);
                        hdi.pszText = Marshal.StringToHGlobalAuto(listView.Columns[i].Text);
                        hdi.mask = mMsgHDIBITMAP | mMsgHDITEMBitmapFormat | mMsgHDITEMFormat;
                        if (i == _ColumnIndex)
                        {
                            // These are format bits added to the header item's format. Once set,
                            // they are never cleared here.
                            hdi.fmt |= 0x7000;
                            if (_SortOrder == SortOrder.Ascending)
                            {
                                using (System.Drawing.Bitmap bitmap = GetBitmap(_SortOrder)) hdi.hbm = bitmap.GetHbitmap();
                            }
                            else if (_SortOrder == SortOrder.Descending)
                            {
                                using (System.Drawing.Bitmap bitmap = GetBitmap(_SortOrder)) hdi.hbm = bitmap.GetHbitmap();
                            }

                        }
                        else
                        {
                            using (System.Drawing.Bitmap bitmap = GetBitmap(SortOrder.None)) hdi.hbm = bitmap.GetHbitmap();
                            hdi.fmt |= 0x4000;
                        }


                        SendMessage(hHeader, mMsgSetItemW, (IntPtr)i, hdi);
                        if (oldBitmap != IntPtr.Zero && oldBitmap != hdi.hbm) DeleteObject(oldBitmap);
                    }
                }
                Marshal.FreeHGlobal(hdi.pszText);
            }
        }
        #region IComparer interface implementation

        /// <summary>
        /// Compares two <see cref="BlogReader.LVIItem"/> depending on the column chosen by the user and his preferences
        /// </summary>
        /// <param name="Item1">First item to compare</param>
        /// <param name="Item2">Second item to compare</param>
        /// <returns></returns>
        public int Compare(object Item1, object Item2)
        {
            // Column 1 sorts by the real date and not by its text. All other columns compare the
            // cell text.
            switch (_ColumnIndex)
            {
                //Sort by Date if it's set to be :)
                case 1:
                    if (this._SortOrder == SortOrder.Ascending)
                        return DateTime.Compare(((LVIItem)Item1).IItem.PubDate, ((LVIItem)Item2).IItem.PubDate);
                    else
                    {
                        int i = DateTime.Compare(((LVIItem)Item1).IItem.PubDate, ((LVIItem)Item2).IItem.PubDate);
                        return -i;
                    }
                //Default case for lather column
                case 0:
                case 2:
                case 3:
                default:
                    if (this._SortOrder == SortOrder.Ascending)
                        return String.Compare(((ListViewItem)Item1).SubItems[_ColumnIndex].Text,
                                               ((ListViewItem)Item2).SubItems[_ColumnIndex].Text);
                    else
                    {
                        int i = String.Compare(((ListViewItem)Item1).SubItems[_ColumnIndex].Text,
                                               ((ListViewItem)Item2).SubItems[_ColumnIndex].Text);
                        return -i;
                    }
            }
        }

        #endregion
    }

}
