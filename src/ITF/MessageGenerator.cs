using System;

namespace PlaceBlockGroup.ITF
{
    /// <summary>
    /// Hands each message, or an exception as its type, message and stack trace, to the channel it
    /// is built on.
    /// </summary>
    public class MessageGenerator
    {
        private readonly LogMessage channel;

        public MessageGenerator(LogMessage channel)
        {
            this.channel = channel;
        }

        public void SendMessageToUser(string message)
        {
            this.channel.Send(message);
        }

        public void SendExceptionToUser(Exception ex)
        {
            this.channel.Send(ex.GetType() + ": " + ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }
}
