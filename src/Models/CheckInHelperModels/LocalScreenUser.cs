/*
 * Plain data for one participant of a screen, written by InsertUsers and read back by QueyUsers
 * and QueryUserByUserId.
 */
namespace WeiXinScreen.Models.CheckInHelperModels
{
    public class LocalScreenUser
    {
        public string UserId { get; set; }
        public string UserRealName { get; set; }
        public string FullName { get; set; }
        public string ShowName { get; set; }
        public string HeadImgUrl { get; set; }
        public string PhoneNumber { get; set; }
    }
}
