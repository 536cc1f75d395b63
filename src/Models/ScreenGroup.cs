/*
 * Plain data for a group of screens tied to one task. RewardRelationTaskIds lists the screen ids
 * the group covers, and its times are text.
 */
using System.Collections.Generic;

namespace WeiXinScreen.Models
{
    public class ScreenGroup
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int RelatedTaskId { get; set; }
        public List<string> RewardRelationTaskIds { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
    }
}
