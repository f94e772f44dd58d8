/*
 * Carries one received UDP message to ReceiveMessageEvent handlers, along with an IsHandled flag;
 * the download server's handler neither reads nor sets that flag.
 */
using System;
using System.Net.Sockets;

namespace MailChatHelper
{
    public class MCLANUdpReceiveMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Starts false for each new event.
        /// </summary>
        bool _b_IsHandled = false;
        public bool IsHandled
        {
            get { return _b_IsHandled; }
            set { _b_IsHandled = value; }
        }
        MCLANUdpMessage _mclumMessage;
        public MCLANUdpMessage Message
        {
            get { return _mclumMessage; }
            set { _mclumMessage = value; }
        }

        public MCLANUdpReceiveMessageEventArgs(MCLANUdpMessage mclumMessage)
        {
            Message = mclumMessage;
        }
    }
}
