/*
 * Sends one email through System.Net.Mail on a background thread. Callers set the public fields,
 * then call SendEmail, which starts a thread running SendMessage and returns at once. SendMessage
 * builds the message and SMTP client from the fields and sends, and it reports any exception
 * through SendFailed instead of throwing, so a caller learns of failure only by subscribing.
 */
using System;
using WeldeNix.CodeLib.Net.Dns;

namespace EmailSendWPF
{
    class WPFEmailer
    {
        
        //Fields for the email
        public string From = string.Empty;
        public string To = string.Empty;
        public string User = string.Empty;
        public string Password = string.Empty;
        public string Subject = string.Empty;
        public string Body = string.Empty;
        public string AttachmentPath = string.Empty;
        public string Host = "127.0.0.1";
        public int Port = 25;
        public string CC = string.Empty;
        public bool UseSSL = true;
        /// <summary>
        /// Any value above zero makes SendMessage attach a NetworkCredential built from User and
        /// Password, and zero or less sends without credentials. With the default of 1, empty User
        /// and Password are still supplied unless they are set.
        /// </summary>
        public int AuthenticationMode = 1;


        public bool IsHtml;
        /// <summary>
        /// SendMessage maps this to a delivery method: 0 is network, 1 is the IIS pickup directory
        /// and 2 is a specified pickup directory. Any other value falls back to network.
        /// </summary>
        public int SendUsing;

        // Raised on the sending thread when the message could not be built or sent.
        public event Action<Exception> SendFailed;


        public WPFEmailer() { }
        /// <summary>
        /// Use threading to send email
        /// </summary>
        public void SendEmail()
        {
            // SendEmail does not wait for the thread, so set the fields before calling it.
            // Handlers of SendFailed that touch WPF controls must dispatch to the UI thread.
            System.Threading.Thread th = new System.Threading.Thread(new System.Threading.ThreadStart(SendMessage));
            th.Start();
        }

        /// <summary>
        /// Send the message
        /// </summary>
        private void SendMessage()
        {
            try
            {
                //create mail message
                System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
                //create smtp client
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(Host);

                msg.From = new System.Net.Mail.MailAddress(From);
                // MailAddressCollection.Add accepts a comma-separated list, so To and CC may each
                // hold several addresses.
                msg.To.Add(To);
                msg.Subject = Subject;
                msg.IsBodyHtml = IsHtml;
                msg.Body = Body;
                if (CC != string.Empty)
                {
                    msg.CC.Add(CC);
                }

                switch (SendUsing)
                {
                    case 0:
                        client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                        break;
                    case 1:
                        client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.PickupDirectoryFromIis;
                        break;
                    case 2:
                        client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        break;
                    default:
                        client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                        break;
                }
                
                if (AuthenticationMode > 0)
                {
                    //client requires Authentication
                    client.Credentials = new System.Net.NetworkCredential(User, Password);
                }
                
                //Port
                client.Port = Port;

                //Enable SSL
                client.EnableSsl = UseSSL;

                //check to see if attachment is required then add it
                if (AttachmentPath != string.Empty)
                {
                    msg.Attachments.Add(new System.Net.Mail.Attachment(AttachmentPath));
                }
                try
                {
                    //send message
                    client.Send(msg);
                }
                catch(Exception er)
                {
                    // With no subscriber the exception is dropped and nothing reports the failure.
                    if (SendFailed != null)
                    {
                        SendFailed(er);
                    }
                }
                finally
                {
                    // Disposing the message closes the attachment's file.
                    msg.Dispose();
                    client.Dispose();
                }
                
            }
            catch(Exception ew)
            {
                // Catches errors raised while the message or client is being built, such as a
                // malformed address or an unreadable attachment path, before any send is tried.
                if (SendFailed != null)
                {
                    SendFailed(ew);
                }
            }
        } 
    }
}
