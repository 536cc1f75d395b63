/*
 * Plain data for one prize: Total available, PerDrawCount per draw, and BeRewardCount already won.
 */
namespace WeiXinScreen.Models
{
    public class TaskReward
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string ImgUrl { get; set; }
        public int Total { get; set; }
        public int PerDrawCount { get; set; }
        public int BeRewardCount { get; set; }
    }
}
