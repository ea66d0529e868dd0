/*
 * Holds one line of text in a single settable string property.
 */
namespace text2
{
    public class Cstring
    {
        public string lineString { get; set; }
    }
}
