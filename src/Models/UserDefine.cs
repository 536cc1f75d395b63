/*
 * Plain data for a local account, including its password in Pwd.
 */
namespace WeiXinScreen.Models
{
    public class UserDefine
    {
        public string Id { get; set; }
        public string NickName { get; set; }
        public string Phone { get; set; }
        public string Pwd { get; set; }
    }
}
