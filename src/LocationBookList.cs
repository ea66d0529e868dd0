/*
 * Plain data types with no behavior. LocationBookList describes one book entry with a cover image
 * and text fields, AllBook holds the catalog of book names plus a size and a time, and ReadHisTory
 * holds the names of books already read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
 
namespace text2
{
    public class LocationBookList
    {
        public System.Windows.Media.Imaging.BitmapImage Source { get; set; }
        public string per { get; set; }
        public string Text { get; set; }
        public string Name { get; set; }
        public string Name1 { get; set; }
        public string sBookTitle { get; set; }
        public string Size { get; set; }
        public string Time { get; set; }
        public string sType { get; set; }
    }
    public class AllBook
    {
        public string Size { get; set; }
        public string Time { get; set; }
        private bool bEpub { get; set; }
        public List<string> ALLBookName = new List<string>();
    }
    public class  ReadHisTory
    {
        public List<string> ReadedBookName = new List<string>();
    }
}
