/*
 * Runs WPFEmailer against SmtpSink, a fake SMTP server on loopback, and checks the received DATA
 * for recipients, subject, body and attachment. Each test starts the sink's listener before
 * calling SendEmail, so the client's connection can wait until ReceiveAsync accepts it. Failures
 * are read from the SendFailed event through SendFailure, which waits a bounded time. A missing
 * attachment and a closed port must each be reported there.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EmailSendWPF;
using Xunit;

namespace LFStudio.Tests
{
    public class WPFEmailerTests
    {
        /// <summary>A one-message SMTP server on a free loopback port: no AUTH, no STARTTLS.</summary>
        private sealed class SmtpSink : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port; Port reads the chosen one back after
            /// Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public SmtpSink() { listener.Start(); }

            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            /// <summary>
            /// Takes one connection and returns the DATA text, or null when no connection
            /// arrives within the timeout. A dialogue that stalls throws instead.
            /// </summary>
            public async Task<string> ReceiveAsync(TimeSpan timeout)
            {
                // One timeout covers the accept and every read. A silent client therefore ends the
                // dialogue with OperationCanceledException instead of hanging the test.
                using (CancellationTokenSource cts = new CancellationTokenSource(timeout))
                {
                    TcpClient client;
                    // Only a timeout during the accept becomes null, meaning no connection came.
                    try { client = await listener.AcceptTcpClientAsync(cts.Token); }
                    catch (OperationCanceledException) { return null; }
                    using (client)
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                        // SMTP replies end in CR LF. AutoFlush sends each reply at once; otherwise
                        // the greeting would sit in the buffer while the client waits for it.
                        StreamWriter writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
                        await writer.WriteLineAsync("220 localhost ready");
                        while (true)
                        {
                            string line = await reader.ReadLineAsync(cts.Token);
                            if (line == null) throw new IOException("The client closed before DATA.");
                            // Every command other than DATA and QUIT, such as EHLO, MAIL FROM and
                            // RCPT TO, gets a plain 250. No extension like AUTH or STARTTLS is
                            // ever offered.
                            string verb = line.Split(' ')[0].ToUpperInvariant();
                            if (verb == "QUIT") { await writer.WriteLineAsync("221 bye"); throw new IOException("QUIT before DATA."); }
                            if (verb != "DATA") { await writer.WriteLineAsync("250 OK"); continue; }
                            await writer.WriteLineAsync("354 end with <CRLF>.<CRLF>");
                            StringBuilder data = new StringBuilder();
                            // The message ends at a line that holds a lone dot.
                            while ((line = await reader.ReadLineAsync(cts.Token)) != ".")
                            {
                                if (line == null) throw new IOException("The client closed inside DATA.");
                                // Undoes dot-stuffing, so a line sent as "..x" is stored as ".x".
                                // Lines are rejoined with CR LF, which Headers splits on.
                                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            }
                            await writer.WriteLineAsync("250 queued");
                            // The message is in; the QUIT that may follow is not needed.
                            return data.ToString();
                        }
                    }
                }
            }

            /// <summary>
            /// Stopping frees the port; UnreachableServerIsReported relies on nothing listening
            /// there afterwards.
            /// </summary>
            public void Dispose() { listener.Stop(); }
        }

        private static readonly TimeSpan MessageWait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// UseSSL is off because the sink offers no TLS; Host and Port point at the sink.
        /// </summary>
        private static WPFEmailer Emailer(int port, string cc, string attachmentPath)
        {
            return new WPFEmailer
            {
                Host = "127.0.0.1", Port = port, UseSSL = false, AuthenticationMode = 0,
                From = "from@example.com", To = "to@example.com", CC = cc,
                Subject = "Test subject", Body = "Test body", AttachmentPath = attachmentPath,
            };
        }

        /// <summary>Sends and returns what SendFailed reported, or null when it was not raised in time.</summary>
        private static Exception SendFailure(WPFEmailer emailer, TimeSpan timeout)
        {
            // Subscribing before SendEmail also catches a failure raised during the call.
            // TrySetResult ignores a second report instead of throwing.
            TaskCompletionSource<Exception> failed = new TaskCompletionSource<Exception>();
            emailer.SendFailed += ex => failed.TrySetResult(ex);
            emailer.SendEmail();
            // Blocks for up to the timeout; null means SendFailed did not fire in that time.
            return failed.Task.Wait(timeout) ? failed.Task.Result : null;
        }

        private static string[] Headers(string data)
        {
            // Headers end at the first empty line. If the data has no empty line, IndexOf returns
            // -1 and Substring throws.
            return data.Substring(0, data.IndexOf("\r\n\r\n", StringComparison.Ordinal)).Split("\r\n");
        }

        [Fact]
        public async Task SendsToCcSubjectBodyAndAttachment()
        {
            // A GUID in the name gives each run its own attachment file.
            string attachment = Path.Combine(Path.GetTempPath(), "wpfemailer-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(attachment, "attached");
            try
            {
                using (SmtpSink sink = new SmtpSink())
                {
                    Emailer(sink.Port, "cc@example.com", attachment).SendEmail();
                    string data = await sink.ReceiveAsync(MessageWait);

                    Assert.NotNull(data);
                    string[] headers = Headers(data);
                    Assert.Contains("To: to@example.com", headers);
                    Assert.Contains("Cc: cc@example.com", headers);
                    Assert.Contains("Subject: Test subject", headers);
                    Assert.Contains("Test body", data);
                    Assert.Contains(Path.GetFileName(attachment), data);
                }
            }
            finally
            {
                File.Delete(attachment);
            }
        }

        [Fact]
        public async Task EmptyCcSendsNoCcHeader()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                Emailer(sink.Port, "", "").SendEmail();
                string data = await sink.ReceiveAsync(MessageWait);

                Assert.NotNull(data);
                // An empty CC must leave out the Cc header entirely, in any letter case.
                Assert.DoesNotContain(Headers(data), h => h.StartsWith("Cc:", StringComparison.OrdinalIgnoreCase));
            }
        }

        [Fact]
        public async Task MissingAttachmentSendsNothingAndReportsIt()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                string missing = Path.Combine(Path.GetTempPath(), "wpfemailer-missing-" + Guid.NewGuid().ToString("N") + ".txt");

                // The failure must be a FileNotFoundException. After it, the sink must see no
                // connection for two seconds.
                Assert.IsType<FileNotFoundException>(SendFailure(Emailer(sink.Port, "cc@example.com", missing), MessageWait));
                Assert.Null(await sink.ReceiveAsync(TimeSpan.FromSeconds(2)));
            }
        }

        [Fact]
        public void UnreachableServerIsReported()
        {
            // The sink is disposed at once, so its port has no listener when the emailer connects,
            // and the failure must arrive as an SmtpException.
            int port;
            using (SmtpSink sink = new SmtpSink())
            {
                port = sink.Port;
            }

            Assert.IsType<System.Net.Mail.SmtpException>(SendFailure(Emailer(port, "", ""), MessageWait));
        }
    }
}
