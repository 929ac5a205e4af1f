/*
 * The tests start the built sendmail.exe under mono in a fresh temp directory and pass it
 * arguments made by Call. Each test then checks either the mail captured by a netDumbster SMTP
 * server on port 25 or the text the program leaves in result.txt in that directory. Run closes
 * stdin and waits up to a minute, and it requires exit code 0 even for calls that fail, so
 * failures can only be detected through result.txt and the printed output. The last test drives
 * the Arguments parser directly, without a process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using netDumbster.smtp;
using QuareVel.CommandLine.Utility;
using Xunit;

namespace QuareVel.Sendmail.Tests
{
    #region SendmailTests

    /// <summary>
    /// Runs the built sendmail.exe under mono, as a user does, against netDumbster on port 25.
    /// All tests stay in this class so that they never run at the same time.
    /// </summary>
    public class SendmailTests : IDisposable
    {
        /// <summary>
        /// The relative path climbs five levels from the test output directory to the repository
        /// root, then goes down into the Debug net48 build of the Sendmail project.
        /// </summary>
        static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../src/Sendmail/bin/Debug/net48/sendmail.exe"));
        const string Usage = "Start mit: sendmail";

        /// <summary>
        /// Each test instance gets its own directory, which is also the process working directory;
        /// Dispose deletes it with everything in it.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("sendmail").FullName;

        public SendmailTests()
        {
            File.WriteAllText(Path.Combine(dir, "att.txt"), "attached data");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Exe);
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                // Closing the redirected stdin gives the program end-of-input at once.
                process.StandardInput.Close();
                // Reading stdout to the end before WaitForExit keeps a full pipe buffer from
                // blocking the child process.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>
        /// Argument indices are fixed: 0 is "-body", 1 the body, 2 "-f", 3 the sender, 4 "-to", 5
        /// the recipient. The filters in IncompleteCallPrintsUsage depend on these positions.
        /// </summary>
        static string[] Call(string body = "body.txt", string from = "sender@example.com", string attach = "att.txt")
        {
            return new[] { "-body", body, "-f", from, "-to", "rcpt@example.com", "-server", "localhost",
                           "-u", "user", "-pw", "geheim", "-subject", "Betreff", "-attach", attach };
        }

        string Result()
        {
            string file = Path.Combine(dir, "result.txt");
            // Null means the program left no result file.
            return File.Exists(file) ? File.ReadAllText(file, Encoding.Latin1) : null;
        }

        [Fact]
        public void SendsMailWithBodyAndAttachment()
        {
            // The 'ä' at byte 1023 crosses the body file's first 1024-byte read.
            string text = new string('a', 1023) + "äöü\nZeile zwei Grüße ß";
            File.WriteAllText(Path.Combine(dir, "body.txt"), text, new UTF8Encoding(false));
            // Seeding a stale result file shows that a successful send removes it, which is
            // checked after the server block.
            File.WriteAllText(Path.Combine(dir, "result.txt"), "earlier run");

            using (SimpleSmtpServer server = SimpleSmtpServer.Start(25))
            {
                Run(Call());

                Assert.Equal(1, server.ReceivedEmailCount);
                MimeMessage mail = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(server.ReceivedEmail[0].Data)));
                Assert.Equal("sender@example.com", mail.From.Mailboxes.Single().Address);
                Assert.Equal("rcpt@example.com", mail.To.Mailboxes.Single().Address);
                Assert.Equal("Betreff", mail.Subject);
                // A BOM is trimmed before comparing, and the first text part that is not an
                // attachment is taken as the body.
                Assert.Equal(text, mail.BodyParts.OfType<TextPart>().First(p => !p.IsAttachment).Text.TrimStart('\uFEFF'));
                MimePart attachment = mail.Attachments.OfType<MimePart>().Single();
                Assert.Equal("att.txt", attachment.FileName);
                MemoryStream content = new MemoryStream();
                attachment.Content.DecodeTo(content);
                Assert.Equal("attached data", Encoding.ASCII.GetString(content.ToArray()));
            }
            Assert.Null(Result());
        }

        [Fact]
        public void IncompleteCallPrintsUsage()
        {
            Assert.Contains(Usage, Run("-f", "sender@example.com", "-to", "rcpt@example.com"));
            Assert.Null(Result());

            // Dropping index 3 removes only the sender value, so "-f" is followed directly by
            // "-to".
            Assert.Contains(Usage, Run(Call().Where((arg, i) => i != 3).ToArray()));
            Assert.Equal("Parameter FROM cannot be null or Empty", Result());

            // Dropping indices 4 and 5 removes the "-to" switch together with its value.
            Assert.Contains(Usage, Run(Call().Where((arg, i) => i != 4 && i != 5).ToArray()));
            Assert.Equal("Parameter TO cannot be null or Empty", Result());
        }

        [Fact]
        public void FailuresGoToResultFile()
        {
            File.WriteAllText(Path.Combine(dir, "body.txt"), "Text");

            using (SimpleSmtpServer server = SimpleSmtpServer.Start(25))
            {
                Run(Call(from: "kein-absender"));
                string result = Result();
                Assert.Contains("e-mail address", result);
                // The result echoes the whole call but shows the password as 'password' instead of
                // its value.
                Assert.Contains("program call was :sendmail -body body.txt -f kein-absender -to rcpt@example.com", result);
                Assert.Contains("-pw 'password'", result);
                Assert.DoesNotContain("geheim", result);

                Run(Call(attach: ""));
                Assert.False(string.IsNullOrEmpty(Result()));

                Run(Call(attach: "fehlt.att"));
                Assert.Contains("fehlt.att", Result());

                Run(Call(body: ""));
                Assert.False(string.IsNullOrEmpty(Result()));

                Run(Call(body: "fehlt.txt"));
                Assert.Contains("Could not find file", Result());
                Assert.Contains("fehlt.txt", Result());
                // None of the failing calls above may have reached the server.
                Assert.Equal(0, server.ReceivedEmailCount);
            }

            // With the server disposed, this otherwise valid call has nothing listening on port 25
            // to talk to.
            Run(Call());
            string refused = Result();
            Assert.Contains("Message:", refused);
            Assert.Contains("Statuscode: ", refused);
            Assert.Contains("program call was :sendmail", refused);
            Assert.DoesNotContain("geheim", refused);
        }

        [Fact]
        public void ArgumentsParsesSwitches()
        {
            // The inputs cover "-", "--" with "=", and "/" prefixes, as well as quoted values and
            // switches with no value.
            Arguments parsed = new Arguments(new[] { "-a", "1", "--b=2", "/c", "'3'", "-flag", "-A", "x",
                                                     "-d", "\"4", "-e=f=g", "-pw", "h=i", "-last" });

            Assert.Equal("1", parsed["a"]);
            // "-A" reads back the "1" given to "-a", so keys ignore case and the later "x" does
            // not replace the first value.
            Assert.Equal("1", parsed["A"]);
            Assert.Equal("2", parsed["b"]);
            Assert.Equal("3", parsed["c"]);
            Assert.Equal("true", parsed["flag"]);
            Assert.Equal("4", parsed["d"]);
            // Only the first "=" splits name from value: "-e=f=g" gives "f=g".
            Assert.Equal("f=g", parsed["e"]);
            Assert.Equal("h=i", parsed["pw"]);
            Assert.Equal("true", parsed["last"]);
            Assert.Null(parsed["missing"]);
        }
    }

    #endregion
}
