/*
 * Pairs a task id with the checkpoint kept for that task.
 */
namespace WeiXinScreen.Models
{
    public class UserPersonalized
    {
        public int TaskId { get; set; }
        public string CheckPointId { get; set; }
    }
}
