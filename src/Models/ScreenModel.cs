/*
 * Plain data for one screen. RelatedTask and RelatedGroup hold the task and group ids as text.
 */
namespace WeiXinScreen.Models
{
    public class ScreenModel
    {
        public int TaskId { get; set; }
        public string Title { get; set; }
        public int TaskSubType { get; set; }
        public string BackgroundUrl { get; set; }
        public string RelatedTask { get; set; }
        public string RelatedGroup { get; set; }
    }
}
