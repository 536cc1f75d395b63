/*
 * Plain data for one prize winner: which prize (GoodsId, GoodsTitle), who won, and when. The tests
 * expect a null RewardTime to be replaced by the insert time.
 */
namespace WeiXinScreen.Models.CheckInHelperModels
{
    public class RewardInfo
    {
        public string RewardGuid { get; set; }
        public string GoodsId { get; set; }
        public string GoodsTitle { get; set; }
        public string UserId { get; set; }
        public string UserRealName { get; set; }
        public string FullName { get; set; }
        public string HeadImgUrl { get; set; }
        public string PhoneNumber { get; set; }
        public string RewardTime { get; set; }
    }
}
