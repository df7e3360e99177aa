/*
 * Holds the title, text, icon, buttons and three caller-defined objects for one message, and
 * builds a one-button OK alert from a title and text.
 */
namespace cysafen
{
    public class MessageAlert
    {
        // ===================================================================
        // properties
        // ===================================================================
        public string sTitle = "";
        public string sMessage = "";
        public object UserObject1 = "";
        public object UserObject2 = "";
        public object UserObject3 = "";
        public StMessageBoxIcon MbIcon = StMessageBoxIcon.Exclamation;               // icon type for this message
        public StMessageBoxButtons MbButtons;           // button type for this message

        /// <summary>
        /// Returns a new alert whose only button is OK; the icon assignment repeats the field's
        /// default, and the three user objects keep their empty-string defaults.
        /// </summary>
        public static MessageAlert SimpleOKConfirmation(string sTitle, string sPrompt)
        {
            MessageAlert m = new MessageAlert();
            m.sTitle = sTitle;
            m.sMessage = sPrompt;
            m.MbIcon = StMessageBoxIcon.Exclamation;
            m.MbButtons = StMessageBoxButtons.OK;
            return m;
        }

    }
}
