/*
 * Holds a chat's replies together with the display type chosen for showing them.
 */
using System.Collections.Generic;

namespace cysafen
{
    public class AiChatLog
    {
        public AiChatReplyDisplayType AiChatReplyDisplayType { get; set; }
        
        public List<AiChatReply> AiChatReplies = new List<AiChatReply>();
    }
}
