/*
 * Sends one email over SMTP, built from command-line switches. Main clears the log file,
 * CheckArguments parses and checks the switches into static fields, and Sendingmail then builds
 * the message, reads the body file as UTF-8, adds the attachment and sends it. CheckArguments must
 * run first, because Sendingmail reads only those static fields. Failures are written to the log
 * file through AddText, and each step returns as soon as one fails. Where the logged text repeats
 * the program call, the password is masked.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.IO;
using System.Net;
using QuareVel.CommandLine.Utility;

namespace QuareVel.Sendmail
{
    #region Main

    class Program
    {


        /// <summary>
        /// These static fields are set by CheckArguments from the switches f, to, server, u, pw,
        /// subject, attach and body; a switch that is not given leaves its field null.
        /// </summary>
        static string from;
        static string to;
        static string server;
        static string login;
        static string password;
        static string subject;
        static string attach;
        static string body;
        /// <summary>
        /// Log file for errors, relative to the working directory; it must be set before
        /// CheckArguments, which can write to it.
        /// </summary>
        static string path;

        [STAThread]
        static void Main(string[] args)
        {
            #region Sendmail
            /*
             * Main: Pruefe die Übergebenen Argumente mittels CheckArguments()
             * wenn die Uebergabe der Parameter ok ist , verschicke die mail
            */

            path = "result.txt";                                //stelle sicher, dass die Datei noch nicht existiert    
            // File.Delete does not fail when the file is absent. Clearing the file matters because
            // the writers open it with OpenOrCreate, which writes from offset zero without
            // truncating, so text from an earlier run could otherwise stay behind.
            File.Delete(path);

            // A run that passes the checks returns right away; only the usage path waits for a
            // key.
            if (CheckArguments(args) == true)
            {
                Sendingmail();
                return;
            }
            else
            {
                Console.WriteLine("Start mit: sendmail -body 'bodyfile' -f 'sender' -to 'reciever' " +
                                        "-server 'server' -u 'username' -pw 'password' " +
                                        "-subject 'Betreff' -attach 'Attachment'");
            }

            Console.ReadKey();
            #endregion
        }

        static void Sendingmail()
        {
            #region sendingmail

            /* 
             * setze das Zu versendende MailObject zusammen  
             * MailObjekt mit from und to beschreiben, selbige mit subject vervollstaendigen
             * Bodyencoding auf UTF8 setzen, dann wird der Text in UTF8 uebertragen
            */

            MailMessage Gesendet;
            try
            {
                // The sender and recipient strings are parsed here, so a malformed address ends in
                // the FormatException handler. Body starts empty so that the file chunks can be
                // appended to it.
                Gesendet = new MailMessage(from, to
                    )
                {
                    Subject = subject,
                    BodyEncoding = System.Text.Encoding.UTF8,
                    Body = "",


                };
            }
            catch (FormatException fe)
            {
                #region exception1
                FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                if (!(string.IsNullOrEmpty(fe.Message)))
                {
                    AddText(fs, fe.Message + "\r\n");
                    // This line repeats the call with the password replaced by a fixed literal.
                    AddText(fs, "program call was :sendmail -body " + body + " -f " + from + " -to " + to + " -server " + server + " -u " +
                                            login + " -pw 'password' -subject " + subject + " -attach " + attach + "\r\n");
                }
                fs.Close();
                return;
                #endregion

            }
            catch (ArgumentNullException ane)
            {
                #region excpetion2
                FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                if (!(string.IsNullOrEmpty(ane.Message)))
                {
                    AddText(fs, ane.Message + "\r\n");
                    AddText(fs, "program call was :sendmail -body " + body + " -f " + from + " -to " + to + " -server " + server + " -u " +
                                       login + " -pw 'password' -subject " + subject + " -attach " + attach + "\r\n");
                }
                fs.Close();
                return;
                #endregion
            }
            try
            {
                #region opentextfile
                // A null body path raises ArgumentNullException, which the ArgumentException
                // filter below catches; a missing file raises FileNotFoundException, which is an
                // IOException.
                using (FileStream fileStream = File.Open(body, FileMode.Open))
                {
                    Byte[] b = new Byte[1024];
                    UTF8Encoding enc = new UTF8Encoding(true);
                    // One decoder for all chunks keeps a character whose bytes cross two chunks.
                    Decoder dec = enc.GetDecoder();
                    // This buffer is sized for the most characters that 1024 bytes can decode to,
                    // so GetChars never overflows it.
                    char[] c = new char[enc.GetMaxCharCount(b.Length)];
                    int read;

                    // Example: if "é" (bytes C3 A9) straddles bytes 1023 and 1024, the decoder
                    // keeps C3 and emits "é" with the next chunk.
                    while ((read = fileStream.Read(b, 0, b.Length)) > 0)
                    {
                        Gesendet.Body += new string(c, 0, dec.GetChars(b, 0, read, c, 0));
                    }
                    // The flush call with zero bytes releases any incomplete trailing sequence
                    // still held by the decoder.
                    Gesendet.Body += new string(c, 0, dec.GetChars(b, 0, 0, c, 0, true));
                }
                #endregion
            }
            catch (Exception fle) when (fle is IOException || fle is ArgumentException)
            {
                #region exception3
                FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                if (!String.IsNullOrEmpty((fle.Message)))
                {
                    AddText(fs, fle.Message + "\r\n");
                }
                fs.Close();
                return;
                #endregion

            }
            #region opensendingfile

            try
            {
                // The attachment is effectively required: with no -attach the path is null, and
                // the method logs the error and returns without sending.
                Gesendet.Attachments.Add(new Attachment(attach));
            }
            catch (ArgumentNullException ane)
            {
                #region exception4
                FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                if (!(string.IsNullOrEmpty(ane.Message)))
                {
                    AddText(fs, ane.Message + "\r\n");
                }
                fs.Close();
                return;
                #endregion

            }
            catch (Exception ae) when (ae is ArgumentException || ae is IOException)
            {
                #region exception5
                FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                if (!(string.IsNullOrEmpty(ae.Message)))
                {
                    AddText(fs, ae.Message + "\r\n");
                }
                fs.Close();
                return;
                #endregion

            }
            #endregion


            /*
             * erzeuge ein Smtp_client-Objekt mit der IP Adresse des Servers
             * erzeuge ein Credential-Opjekt, mit Kontaninformationen 
             */


            SmtpClient Versand = new SmtpClient(server);
            // Login and password come straight from -u and -pw and are passed to the server as
            // they are.
            NetworkCredential Authen = new NetworkCredential(login, password);
            Versand.Credentials = Authen;

            try
            {
                #region sendmessage
                /*
                 * Verschicke die Message
                 */


                Versand.Send(Gesendet);
                #endregion

            }
            catch (ArgumentNullException ane)
            {
                #region exception7
                // wenn Message empty, dann AngumentNull Exception

                FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                // Each send handler writes the inner exception's message first, then the outer
                // message, then the masked program call.
                if ((ane.InnerException != null) && (!(string.IsNullOrEmpty(ane.InnerException.Message))))
                {
                    AddText(fs, "InnterExceptionMessage: " + ane.InnerException.Message + "\r\n");
                }
                if (!(string.IsNullOrEmpty(ane.Message)))
                {
                    AddText(fs, "Message:" + ane.Message + "\r\n");
                }
                AddText(fs, "program call was :sendmail -body " + body + " -f " + from + " -to " + to + " -server " + server + " -u " +
                                       login + " -pw 'password' -subject " + subject + " -attach " + attach + "\r\n");

                fs.Close();
                return;
                #endregion
            }
            catch (ArgumentOutOfRangeException aoe)
            {
                #region excpetion8
                FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                if ((aoe.InnerException != null) && (!(string.IsNullOrEmpty(aoe.InnerException.Message))))
                {
                    AddText(fs, "InnterExceptionMessage: " + aoe.InnerException.Message + "\r\n");
                }
                if (!(string.IsNullOrEmpty(aoe.Message)))
                {
                    AddText(fs, "Message:" + aoe.Message + "\r\n");
                }
                AddText(fs, "program call was :sendmail -body " + body + " -f " + from + " -to " + to + " -server " + server + " -u " +
                                      login + " -pw 'password' -subject " + subject + " -attach " + attach + "\r\n");

                fs.Close();
                return;
                #endregion
            }
            catch (InvalidOperationException ioe)
            {
                #region excpetion9
                FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                if ((ioe.InnerException != null) && (!(string.IsNullOrEmpty(ioe.InnerException.Message))))
                {
                    AddText(fs, "InnterExceptionMessage: " + ioe.InnerException.Message + "\r\n");
                }
                if (!(string.IsNullOrEmpty(ioe.Message)))
                {
                    AddText(fs, "Message:" + ioe.Message + "\r\n");
                }
                AddText(fs, "program call was :sendmail -body " + body + " -f " + from + " -to " + to + " -server " + server + " -u " +
                                      login + " -pw 'password' -subject " + subject + " -attach " + attach + "\r\n");

                fs.Close();
                return;
                #endregion

            }
            catch (SmtpException se)
            {
                #region excpetion10

                FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                if ((se.InnerException != null) && (!(string.IsNullOrEmpty(se.InnerException.Message))))
                {
                    AddText(fs, "InnterExceptionMessage: " + se.InnerException.Message + "\r\n");
                }
                if (!(string.IsNullOrEmpty(se.Message)))
                {
                    AddText(fs, "Message:" + se.Message + "\r\n");
                }
                // StatusCode is an enum whose text is never empty, so the status code is always
                // written.
                if (!(string.IsNullOrEmpty(se.StatusCode.ToString())))
                {
                    AddText(fs, "Statuscode: " + se.StatusCode + "\r\n");
                }
                AddText(fs, "program call was :sendmail -body " + body + " -f " + from + " -to " + to + " -server " + server + " -u " +
                                      login + " -pw 'password' -subject " + subject + " -attach " + attach + "\r\n");

                fs.Close();
                #endregion
            }
            #endregion

        }

        /// <summary>
        /// Encodes the text as code page 1252 and writes it at the stream's current position; it
        /// adds no line break, so callers append "\r\n" themselves.
        /// </summary>
        static void AddText(FileStream fs, string value)
        {
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(1252);
            byte[] values = encoding.GetBytes(value);
            fs.Write(values, 0, values.Length);
        }

        static bool CheckArguments(string[] arguments)
        {
            #region Test arguments

            // Twelve entries are exactly six switch and value pairs, for example -f a -to b
            // -server s -u l -pw p -subject x; anything shorter fails before parsing, and Main
            // then shows the usage text.
            if (arguments.Length < 12)
            {
                return false;
            }

            Arguments ms = new Arguments(arguments);

            from = ms["f"];
            to = ms["to"];
            server = ms["server"];
            login = ms["u"];
            password = ms["pw"];
            subject = ms["subject"];
            attach = ms["attach"];
            body = ms["body"];

            // "true" means -f was given without a value, so it is treated the same as a missing
            // sender.
            if ((String.IsNullOrEmpty(from)) || (from == "true"))
            {

                #region excpetion6.1
                MyException myex6 = new MyException();
                try
                {
                    FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                    // The message is written without a line break, and the method returns false,
                    // so Main prints the usage text.
                    AddText(fs, myex6.ParamterExpection("from"));
                    fs.Close();
                    return false;
                }
                catch (MyException ex)
                {
                    Console.WriteLine("Excpetion was: " + ex.ToString());
                    return false;
                }
                #endregion

            }
            // The recipient check mirrors the sender check and runs only after the sender has
            // passed it.
            if ((String.IsNullOrEmpty(to)) || (to == "true"))
            {
                #region excpetion6.2

                MyException myex6 = new MyException();
                try
                {
                    FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                    AddText(fs, myex6.ParamterExpection("to"));
                    fs.Close();
                    return false;
                }
                catch (MyException ex)
                {
                    Console.WriteLine("Excpetion was: " + ex.ToString());
                    return false;
                }
                #endregion

            }
            return true;
            #endregion
        }
        #endregion
    }

}
