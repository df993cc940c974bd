/*
 * Plain record holding a title, content and time, all as strings.
 */
namespace Renmenia.Models
{
    public class RecordData
    {
        public string title { set; get; }
        public string content { set; get; }
        public string time { set; get; }
    }
}
