/*
 * Carries one installer message to MsiMessage subscribers and carries back the Result they choose,
 * which is returned to the installer.
 */
using System;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;

namespace OrionInstallerLib
{
    public class MsiMessageEventArgs : EventArgs
    {
        public MsiMessageType MessageType { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Subscribers set this; MsiExecutor starts it at OK.
        /// </summary>
        public MessageResult Result { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxIcon RawIcon { get; set; }
        public MessageBoxDefaultButton DefaultButton { get; set; }
        /// <summary>
        /// Falls back to an icon chosen from MessageType only when RawIcon is None: Fatal and Error
        /// give Error, Warning gives Warning, and User, Display and Log give Information.
        /// </summary>
        public MessageBoxIcon Icon
        {
            get
            {
                if (RawIcon != MessageBoxIcon.None)
                {
                    return RawIcon;
                }
                switch (MessageType)
                {
                    case MsiMessageType.Fatal:
                    case MsiMessageType.Error:
                        return MessageBoxIcon.Error;
                    case MsiMessageType.Warning:
                        return MessageBoxIcon.Warning;
                    case MsiMessageType.User:
                    case MsiMessageType.Display:
                    case MsiMessageType.Log:
                        return MessageBoxIcon.Information;
                    default:
                        return RawIcon;
                }
            }
        }
    }
}
