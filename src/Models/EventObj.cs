/*
 * Plain data for one global task, with its begin and end as text.
 */
namespace WeiXinScreen.Models
{
    public class EventObj
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
    }
}
