/*
 * Shows one blog post, comment or favorite as a list view row and keeps the row's look in step
 * with its data. Each constructor links the data object back to this row, keeps it under its own
 * type and in the shared IItem field, then fills five cells: title, date, author, subject and a
 * group cell. Read state sets the font and icon, group state recolours the last cell, and the
 * indent goes through a native list view message, so it needs the row to be in a list already.
 * Posts with comments can expand into indented comment rows below them, run on the list's own
 * thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BlogReader
{
    public class LVIItem : ListViewItem
    {

        #region IndentLevel

        /// <summary>
        /// Base values of the common-control message and notification ranges; ListViewItemComparer
        /// builds its header messages from HDM_FIRST. HDN_FIRST is derived from LVN_FIRST: -100 -
        /// 200 = -300.
        /// </summary>
        public enum BaseCodes
        {
            LVM_FIRST = 0x1000,
            TV_FIRST = 0x1100,
            HDM_FIRST = 0x1200,
            TCM_FIRST = 0x1300,
            PGM_FIRST = 0x1400,
            ECM_FIRST = 0x1500,
            BCM_FIRST = 0x1600,
            CBM_FIRST = 0x1700,
            CCM_FIRST = 0x2000,  // common controls
            NM_FIRST = 0, // generic to all controls
            LVN_FIRST = -100,
	  HDN_FIRST = BaseCodes.LVN_FIRST - 200,
        }
        /// <summary>
        /// List view message codes, each LVM_FIRST plus an offset, e.g. LVM_SETITEMA = 0x1000 + 6 =
        /// 0x1006. SetListViewItemIndent sends LVM_SETITEMA and ListViewItemComparer sends
        /// LVM_GETHEADER.
        /// </summary>
        public enum W32_LVM //:uint
        {
            LVM_FIRST = 0x1000,
            LVM_GETBKCOLOR = LVM_FIRST + 0,
            LVM_SETBKCOLOR = LVM_FIRST + 1,
            LVM_GETIMAGELIST = LVM_FIRST + 2,
            LVM_SETIMAGELIST = LVM_FIRST + 3,
            LVM_GETITEMCOUNT = LVM_FIRST + 4,
            LVM_GETITEMA = LVM_FIRST + 5,
            LVM_GETITEMW = LVM_FIRST + 75,
            LVM_SETITEMA = LVM_FIRST + 6,
            LVM_SETITEMW = LVM_FIRST + 76,
            LVM_INSERTITEMA = LVM_FIRST + 7,
            LVM_INSERTITEMW = LVM_FIRST + 77,
            LVM_DELETEITEM = LVM_FIRST + 8,
            LVM_DELETEALLITEMS = LVM_FIRST + 9,
            LVM_GETCALLBACKMASK = LVM_FIRST + 10,
            LVM_SETCALLBACKMASK = LVM_FIRST + 11,
            LVM_GETNEXTITEM = LVM_FIRST + 12,
            LVM_FINDITEMA = LVM_FIRST + 13,
            LVM_FINDITEMW = LVM_FIRST + 83,
            LVM_GETITEMRECT = LVM_FIRST + 14,
            LVM_SETITEMPOSITION = LVM_FIRST + 15,
            LVM_GETITEMPOSITION = LVM_FIRST + 16,
            LVM_GETSTRINGWIDTHA = LVM_FIRST + 17,
            LVM_GETSTRINGWIDTHW = LVM_FIRST + 87,
            LVM_HITTEST = LVM_FIRST + 18,
            LVM_ENSUREVISIBLE = LVM_FIRST + 19,
            LVM_SCROLL = LVM_FIRST + 20,
            LVM_REDRAWITEMS = LVM_FIRST + 21,
            LVM_ARRANGE = LVM_FIRST + 22,
            LVM_EDITLABELA = LVM_FIRST + 23,
            LVM_EDITLABELW = LVM_FIRST + 118,
            LVM_GETEDITCONTROL = LVM_FIRST + 24,
            LVM_GETCOLUMNA = LVM_FIRST + 25,
            LVM_GETCOLUMNW = LVM_FIRST + 95,
            LVM_SETCOLUMNA = LVM_FIRST + 26,
            LVM_SETCOLUMNW = LVM_FIRST + 96,
            LVM_INSERTCOLUMNA = LVM_FIRST + 27,
            LVM_INSERTCOLUMNW = LVM_FIRST + 97,
            LVM_DELETECOLUMN = LVM_FIRST + 28,
            LVM_GETCOLUMNWIDTH = LVM_FIRST + 29,
            LVM_SETCOLUMNWIDTH = LVM_FIRST + 30,
            LVM_GETHEADER = LVM_FIRST + 31,
            LVM_CREATEDRAGIMAGE = LVM_FIRST + 33,
            LVM_GETVIEWRECT = LVM_FIRST + 34,
            LVM_GETTEXTCOLOR = LVM_FIRST + 35,
            LVM_SETTEXTCOLOR = LVM_FIRST + 36,
            LVM_GETTEXTBKCOLOR = LVM_FIRST + 37,
            LVM_SETTEXTBKCOLOR = LVM_FIRST + 38,
            LVM_GETTOPINDEX = LVM_FIRST + 39,
            LVM_GETCOUNTPERPAGE = LVM_FIRST + 40,
            LVM_GETORIGIN = LVM_FIRST + 41,
            LVM_UPDATE = LVM_FIRST + 42,
            LVM_SETITEMSTATE = LVM_FIRST + 43,
            LVM_GETITEMSTATE = LVM_FIRST + 44,
            LVM_GETITEMTEXTA = LVM_FIRST + 45,
            LVM_GETITEMTEXTW = LVM_FIRST + 115,
            LVM_SETITEMTEXTA = LVM_FIRST + 46,
            LVM_SETITEMTEXTW = LVM_FIRST + 116,
            LVM_SETITEMCOUNT = LVM_FIRST + 47,
            LVM_SORTITEMS = LVM_FIRST + 48,
            LVM_SETITEMPOSITION32 = LVM_FIRST + 49,
            LVM_GETSELECTEDCOUNT = LVM_FIRST + 50,
            LVM_GETITEMSPACING = LVM_FIRST + 51,
            LVM_GETISEARCHSTRINGA = LVM_FIRST + 52,
            LVM_GETISEARCHSTRINGW = LVM_FIRST + 117,
            LVM_SETICONSPACING = LVM_FIRST + 53,
            LVM_SETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 54, // optional wParam == mask
            LVM_GETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 55,
            LVM_GETSUBITEMRECT = LVM_FIRST + 56,
            LVM_SUBITEMHITTEST = LVM_FIRST + 57,
            LVM_SETCOLUMNORDERARRAY = LVM_FIRST + 58,
            LVM_GETCOLUMNORDERARRAY = LVM_FIRST + 59,
            LVM_SETHOTITEM = LVM_FIRST + 60,
            LVM_GETHOTITEM = LVM_FIRST + 61,
            LVM_SETHOTCURSOR = LVM_FIRST + 62,
            LVM_GETHOTCURSOR = LVM_FIRST + 63,
            LVM_APPROXIMATEVIEWRECT = LVM_FIRST + 64,
            LVM_SETWORKAREAS = LVM_FIRST + 65,
            LVM_GETWORKAREAS = LVM_FIRST + 70,
            LVM_GETNUMBEROFWORKAREAS = LVM_FIRST + 73,
            LVM_GETSELECTIONMARK = LVM_FIRST + 66,
            LVM_SETSELECTIONMARK = LVM_FIRST + 67,
            LVM_SETHOVERTIME = LVM_FIRST + 71,
            LVM_GETHOVERTIME = LVM_FIRST + 72,
            LVM_SETTOOLTIPS = LVM_FIRST + 74,
            LVM_GETTOOLTIPS = LVM_FIRST + 78,
            LVM_SORTITEMSEX = LVM_FIRST + 81,
            LVM_SETBKIMAGEA = LVM_FIRST + 68,
            LVM_SETBKIMAGEW = LVM_FIRST + 138,
            LVM_GETBKIMAGEA = LVM_FIRST + 69,
            LVM_GETBKIMAGEW = LVM_FIRST + 139,
            LVM_SETSELECTEDCOLUMN = LVM_FIRST + 140,
            LVM_SETTILEWIDTH = LVM_FIRST + 141,
            LVM_SETVIEW = LVM_FIRST + 142,
            LVM_GETVIEW = LVM_FIRST + 143,
            LVM_INSERTGROUP = LVM_FIRST + 145,
            LVM_SETGROUPINFO = LVM_FIRST + 147,
            LVM_GETGROUPINFO = LVM_FIRST + 149,
            LVM_REMOVEGROUP = LVM_FIRST + 150,
            LVM_MOVEGROUP = LVM_FIRST + 151,
            LVM_MOVEITEMTOGROUP = LVM_FIRST + 154,
            LVM_SETGROUPMETRICS = LVM_FIRST + 155,
            LVM_GETGROUPMETRICS = LVM_FIRST + 156,
            LVM_ENABLEGROUPVIEW = LVM_FIRST + 157,
            LVM_SORTGROUPS = LVM_FIRST + 158,
            LVM_INSERTGROUPSORTED = LVM_FIRST + 159,
            LVM_REMOVEALLGROUPS = LVM_FIRST + 160,
            LVM_HASGROUP = LVM_FIRST + 161,
            LVM_SETTILEVIEWINFO = LVM_FIRST + 162,
            LVM_GETTILEVIEWINFO = LVM_FIRST + 163,
            LVM_SETTILEINFO = LVM_FIRST + 164,
            LVM_GETTILEINFO = LVM_FIRST + 165,
            LVM_SETINSERTMARK = LVM_FIRST + 166,
            LVM_GETINSERTMARK = LVM_FIRST + 167,
            LVM_INSERTMARKHITTEST = LVM_FIRST + 168,
            LVM_GETINSERTMARKRECT = LVM_FIRST + 169,
            LVM_SETINSERTMARKCOLOR = LVM_FIRST + 170,
            LVM_GETINSERTMARKCOLOR = LVM_FIRST + 171,
            LVM_SETINFOTIP = LVM_FIRST + 173,
            LVM_GETSELECTEDCOLUMN = LVM_FIRST + 174,
            LVM_ISGROUPVIEWENABLED = LVM_FIRST + 175,
            LVM_GETOUTLINECOLOR = LVM_FIRST + 176,
            LVM_SETOUTLINECOLOR = LVM_FIRST + 177,
            LVM_CANCELEDITLABEL = LVM_FIRST + 179,
            LVM_MAPINDEXTOID = LVM_FIRST + 180,
            LVM_MAPIDTOINDEX = LVM_FIRST + 181
        }
        /// <summary>
        /// Native list view item record passed by reference to SendMessage; the sequential layout
        /// keeps the fields in the order the control reads them, so fields must not be reordered or
        /// removed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct LVITEM
        {
            /// <summary>
            /// Tells the control which of the following fields to read; SetListViewItemIndent sets
            /// only the indent flag, so the other fields are ignored.
            /// </summary>
            public ListViewItemFlags mask;
            public int iItem;       // item index
            public int iSubItem;    // sub item index
            public uint state;       // state
            public uint stateMask;   // changed flag
            public IntPtr pszText;     // text
            public int cchTextMax;  // size of text
            public int iImage;
            public IntPtr lParam;   // app value (LPARAM, pointer-sized)
            public int iIndent;
            
        }

        /* ListViewFlags */


            public enum ListViewItemFlags
        {
             /* LVITEM flags */
		 LVIF_TEXT = 0x0001,
        LVIF_IMAGE = 0x0002,
        LVIF_PARAM = 0x0004,
        LVIF_STATE = 0x0008,
	    /// <summary>
	    /// The only flag this class sends, which makes the control apply just iIndent from the
	    /// record.
	    /// </summary>
	    LVIF_INDENT = 0x0010,
	    LVIF_NORECOMPUTE = 0x0800,
        }
        
        #region SendMessage
        /// <summary>
        /// The <b>SendMessage</b> function sends the specified message to a window or windows. It calls the window procedure for the specified window and does not return until the window procedure has processed the message. To send a message and return immediately, use the SendMessageCallback or SendNotifyMessage function. To post a message to a thread's message queue and return immediately, use the PostMessage or PostThreadMessage function.
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="wMsg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint="SendMessage")]
        internal static extern int SendMessage(
         IntPtr hWnd,
   	     W32_LVM wMsg,
	     int wParam,                // Unsigned int == error
         ref LVITEM lParam);
        #endregion

        /// <summary>
        /// Builds a record holding only this row's position and the indent, then sends it to the
        /// list's window handle. Index is the row's current position, so the call must come after
        /// the row is inserted; AddCommentItem sets IndentLevel only after Insert for that reason.
        /// </summary>
        void SetListViewItemIndent( int level )
		{
			LVITEM	 pitem = new LVITEM();
			pitem.iItem   = Index;
			pitem.iIndent = level;
			pitem.mask	  = ListViewItemFlags.LVIF_INDENT;
			SendMessage( ListView.Handle, W32_LVM.LVM_SETITEMA, 0, ref pitem);

		}

        /// <summary>
        /// Last indent asked for; the native control is only told about values above zero.
        /// </summary>
        int _IndentLevel = 0;
        /// <summary>
        /// Exactly one of these three typed fields is set, by whichever constructor ran;
        /// FillListViewItem picks the extra cells by checking which one is non-null.
        /// </summary>
        private Item _Item = null;
        private CommentItem _CommentItem = null;
        private FavoriteItem _FavoriteItem = null;
        /// <summary>
        /// Set by every constructor, so code that only needs the common data (date, author, read
        /// flag) can use it for any row kind.
        /// </summary>
        private IItem _IItem = null;

        /// <summary>
        /// Setting 0 or less only stores the value; the indent already shown by the control is left
        /// as it was.
        /// </summary>
        public int IndentLevel
		{
            get {
                return _IndentLevel;
            }
            set 
            {
                _IndentLevel = value;
                if( _IndentLevel > 0 )
                    SetListViewItemIndent(_IndentLevel);
            }
		}
	#endregion
        /// <summary>
        /// Subscribed only for posts that had comments at construction; RefreshLviItem raises it.
        /// </summary>
        public event EventHandler CommentItemGot;
        /// <summary>
        /// Post row. A link of "Error" marks the error row RefreshChannelThread writes into a
        /// channel, drawn in red. Posts with comments get state image 0 and the handler that can
        /// later expand them.
        /// </summary>
        public LVIItem(Item item)
            : base(item.Title)
        {
            _Item = item;
            _Item.LVIItem = this;
            _IItem = item;
            FillListViewItem(_IItem);

            if (item.Link.Equals("Error"))
                ForeColor = Color.Red;

            if (item.NumComments > 0)
            {

                StateImageIndex = 0;
                CommentItemGot += new EventHandler(lviItem_CommentItemGot);

            }
        }


        /// <summary>
        /// Favorite row: subject shown, group cell left empty, no comment handling.
        /// </summary>
        public LVIItem(FavoriteItem item)
            : base(item.Title)
        {

            _FavoriteItem = item;
            _FavoriteItem.LVIItem = this;
            _IItem = item;
            FillListViewItem(_IItem);

        }

        /// <summary>
        /// Raises CommentItemGot with this row as the argument; only rows built from a post with
        /// comments have a handler attached.
        /// </summary>
        public void RefreshLviItem()
        {
            CommentItemGot(this, new LVIItemEventArgs(this));
        }


        /// <summary>
        /// The event may be raised off the UI thread, so the expansion is passed to the list's
        /// thread through Invoke, which waits until it has run.
        /// </summary>
        private void lviItem_CommentItemGot(object sender, EventArgs e)
        {

            this.ListView.Invoke(new MethodInvoker( this.AddCommentItem));
        }

        /// <summary>
        /// Replaces the row directly below this one with one indented row per comment.
        /// </summary>
        private void AddCommentItem()
        {
            // Stops when the row is not in a list (Index is -1) or its state image is still 0, the
            // value the post constructor gives; expansion only runs once that index has been
            // changed from 0.
            if (this.Index == -1 || StateImageIndex == 0)
                return;


            this.ListView.Items.RemoveAt(this.Index + 1);
            if (_Item.CommentItems.Count > 0)
            {
                // Walks the comments backwards and inserts each right below this row, so they end
                // up in list order: for comments A, B, C it inserts C, then B above it, then A,
                // giving A, B, C.
                for (int intCiCount = _Item.CommentItems.Count-1; intCiCount >=0 ; intCiCount--)
                {
                    LVIItem newLviItem = new LVIItem(_Item.CommentItems[intCiCount]);
                    this.ListView.Items.Insert(this.Index + 1, newLviItem);
                    newLviItem.IndentLevel = 1;
                }
            }
        }




        /// <summary>
        /// Comment row: subject and group cells are left empty.
        /// </summary>
        public LVIItem(CommentItem commentItem)
            : base(commentItem.Title)
        {
            _CommentItem = commentItem;
            _CommentItem.LVIItem = this;
            _IItem = commentItem;
            FillListViewItem(_IItem);
        }

        /// <summary>
        /// Cell order is title (from the base constructor), publish date, author, subject, group,
        /// so every row kind has five cells and UpdateGroupState can treat the last one as the
        /// group cell.
        /// </summary>
        private void FillListViewItem(IItem iItem)
        {
            // Runs first so the font it picks is the one passed to each cell added below.
            UpdateReadState(iItem);

            if (_Item != null)
            {
                // Only post rows need their cells to keep their own colours, so the group cell can
                // show its colour instead of the row style.
                UseItemStyleForSubItems = false;
            }
            base.SubItems.Add(iItem.PubDate.ToString(), ForeColor, BackColor, this.Font);
            base.SubItems.Add(iItem.Author, ForeColor, BackColor, this.Font);

            if (_Item != null)
            {
                base.SubItems.Add(_Item.Subject, ForeColor, BackColor, this.Font);
                // int.MaxValue means no group: the cell stays empty and white. Any other value is
                // written as text in white on GroupColor's colour.
                if (_Item.Group != int.MaxValue)
                    base.SubItems.Add(_Item.Group.ToString(), Color.White, GroupColor(_Item.Group), this.Font);
                else
                    base.SubItems.Add("", Color.White, Color.White, this.Font);
            }
            else if (_FavoriteItem != null)
            {
                base.SubItems.Add(_FavoriteItem.Subject);
                base.SubItems.Add("");
            }
            else
            {
                base.SubItems.Add("");
                base.SubItems.Add("");
            }
        }


        /// <summary>
        /// Group 0 gives red; every other value, including the listed 1 to 9, gives black, so post
        /// groups show as white text on red or on black.
        /// </summary>
        private Color GroupColor(int group)
        {
            switch (group)
            {
                case 0:
                    return Color.Red;
                case 1:
                    return Color.Black;
                case 2:
                    return Color.Black;
                case 3:
                    return Color.Black;
                case 4:
                    return Color.Black;
                case 5:
                    return Color.Black;
                case 6:
                    return Color.Black;
                case 7:
                    return Color.Black;
                case 8:
                    return Color.Black;
                case 9:
                    return Color.Black;
                default:
                    return Color.Black;
            }
        }

        /// <summary>
        /// Rewrites the last cell, which FillListViewItem makes the group cell, from the post's
        /// current group; with no group it clears the text and takes the row's background.
        /// </summary>
        public void UpdateGroupState(Item item)
        {
            int indexOfSubItems = this.SubItems.Count - 1;
            if (item.Group != int.MaxValue)
            {
                this.SubItems[indexOfSubItems].Text = item.Group.ToString();
                this.SubItems[indexOfSubItems].BackColor = GroupColor(item.Group);
            }
            else
            {
                this.SubItems[indexOfSubItems].Text = "";
                this.SubItems[indexOfSubItems].BackColor = this.BackColor;
            }

        }

        /// <summary>
        /// Unread: bold font and image 2. Read: image 3, with a regular font only when every
        /// comment is known and read, otherwise italic. Example: a read post with NumComments 3 but
        /// 2 comments loaded is italic, since the counts differ and the comments are not checked.
        /// </summary>
        public void UpdateReadState(IItem iItem)
        {
            if (iItem.IsReaded == false)
            {
                this.Font = new Font("SimSun", 9, FontStyle.Bold);
                this.ImageIndex = 2;
            }
            else
            {
                bool isAllReaded = true;

                // Non-post rows have no comments to check, so a read comment or favorite is always
                // regular.
                Item item = iItem as Item;
                if (item != null)
                {
                    if (item.NumComments > 0)
                    {
                        if (item.NumComments == item.CommentItems.Count)
                        {
                            foreach (CommentItem ci in item.CommentItems)
                            {
                                if (ci.IsReaded == false)
                                {
                                    isAllReaded = false;
                                    break;
                                }

                            }
                        }
                        else
                        {
                            isAllReaded = false;
                        }

                    }
                }

                if (isAllReaded)
                    this.Font = new Font("SimSun", 9, FontStyle.Regular);
                else
                    this.Font = new Font("SimSun", 9, FontStyle.Italic);
                this.ImageIndex = 3;
            }
            // The cells keep their own font, so they follow the row's read state too.
            foreach (ListViewSubItem subItem in this.SubItems)
                subItem.Font = this.Font;
        }

        public Item Item
        {
            get { return _Item; }
        }

        public CommentItem CommentItem
        {
            get { return _CommentItem; }
        }

        public FavoriteItem FavoriteItem
        {
            get { return _FavoriteItem; }
        }

        public IItem IItem
        {
            get { return _IItem; }
        }
    }
}
