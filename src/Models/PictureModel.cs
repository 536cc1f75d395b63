/*
 * Pairs a picture id with its URL for the picture cache.
 */
namespace WeiXinScreen.Models
{
    public class PictureModel
    {
        public string PictureId { get; set; }
        public string PictureUrl { get; set; }
    }
}
