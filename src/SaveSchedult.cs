/*
 * Holds one book's saved reading state: a current position and a second position as long offsets,
 * the file size, first-line and schedule text, page and cover flags, bookmark offsets in Bookm,
 * and EpubSign entries used with Epubmode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace text2
{
    public class SaveSchedult
    {
        public bool Epubmode;
        public long iPosition { get; set; }
        public long iLast_20_iPotion { get; set; }
        public long filesize { get; set; }
        public bool B_readHisy { get; set; }
        public string FirstLine { get; set; }
        public string SSchedule { get; set; }
        public int iCoverflg { get; set; }
        public int Ipageflg { get; set; }
        /// <summary>
        /// Initialized inline, so bookmarks can be appended without a null check.
        /// </summary>
        public List<long> Bookm = new List<long>();
        public List<EpubSign> Ep_List = new List<EpubSign>();
        public int i { get; set; }
    }
}
