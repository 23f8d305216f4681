/*
 * Runs serial-port commands in one of three modes, chosen by the number of arguments: an
 * interactive prompt, a script file read line by line, or a single command given together with
 * port settings. Main builds the shared static SerialPort, wraps it in SLIPTRx and then in
 * NNCLTRx, and creates one CmdParser. Every command goes through doCommand, which handles pause,
 * set and sleep itself and hands anything else to the parser. A parsed command opens the port, is
 * sent through trx, waits for a reply using ReadTimeout, and then closes the port again. Settings
 * changes, requests, answers and exceptions are appended to a log file.
 */
using System;
using System.IO.Ports;
using System.IO;

namespace NNCLcl
{
    enum workModeType:int { MODE_FILE, MODE_CONSOLE, MODE_DIRECT };

    class Program
    {
        static workModeType mode;

        static CmdParser parser;
        static SLIPTRx SLIPtrx;
        static NNCLTRx trx;
        static SerialPort port;
        /// <summary>
        /// Passed to trx.recv for every exchange. It defaults to 30000, comes from argv[3] in
        /// direct mode, and can be changed with "set timeout".
        /// </summary>
        static int ReadTimeout;
        static NNCLService[] services;

        static void Main(string[] args)
        {
            try { 

            // No arguments selects console mode, exactly one selects file mode (a script path),
            // and two or more select direct mode. The three checks together cover every argument
            // count.
            if (args.Length<1)
            {//console mode
                mode=workModeType.MODE_CONSOLE;
            }

            if (args.Length==1)
            {//load this file as command line
                mode=workModeType.MODE_FILE;
                //we got here faster, slow down a bit, so comports can close
                System.Threading.Thread.Sleep(200);
            }

            if (args.Length > 1)
            {//direct mode, arg0=comport params, arg1=command
                mode = workModeType.MODE_DIRECT;
                //we got here faster, slow down a bit, so comports can close
                System.Threading.Thread.Sleep(200);
            }


            if (mode == workModeType.MODE_DIRECT)
            {//parse comport params: comport, speed, format, timeout
                // Expects four space-separated words, e.g. "COM3 115200 8n1 5000". Fewer words
                // throw, and the outer catch prints and logs the exception.
                string[] argv = args[0].Split(' ');
                port = new SerialPort(argv[0]);
                port.BaudRate = Convert.ToInt32(argv[1]);
                // Any other format text leaves parity, data bits and stop bits as the new
                // SerialPort had them.
                switch (argv[2].ToLower())
                {
                    case "8n1":
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        break;
                    case "8n2":
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.Two;
                        break;
                    case "7e1":
                        port.Parity = Parity.Even;
                        port.DataBits = 7;
                        port.StopBits = StopBits.One;
                        break;
                    case "7o1":
                        port.Parity = Parity.Odd;
                        port.DataBits = 7;
                        port.StopBits = StopBits.One;
                        break;
                }
                ReadTimeout = Convert.ToInt32(argv[3]);
            }
            else
            {//normal settings
                // Console and file modes start from these values. Set commands can change them
                // afterwards.
                port = new SerialPort("COM31");
                port.BaudRate = 9600;
                port.DataBits = 8;
                port.Parity = Parity.None;
                port.StopBits = StopBits.Two;
                ReadTimeout = 30000;
            }

            // SLIPtrx wraps the port and trx wraps SLIPtrx. doCommand sends and receives only
            // through trx.
            SLIPtrx = new SLIPTRx(port);
            trx = new NNCLTRx(SLIPtrx);
            

            parser = new CmdParser();

            bool run = true;
            string comm = "";
            switch (mode)
            {
                case workModeType.MODE_CONSOLE:
                    Console.WriteLine("options");
                    // An empty string makes doSetCommand print the current settings. It also
                    // writes an empty "set" entry to the log.
                    doSetCommand("");
                    Console.WriteLine("");
                    while (run)
                    {
                        Console.Write("NNCLtool (" + port.PortName + ")> ");//write prompt
                        comm = Console.ReadLine();
                        // Only trailing whitespace is trimmed, so " exit" with a leading space is
                        // sent on as a command instead of ending the loop.
                        comm = comm.TrimEnd();
                        if (comm != "exit")
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.WriteLine("\t" + comm);//echo command
                            Console.ForegroundColor = ConsoleColor.Gray;
                            // A failing command is printed and logged, and the prompt loop keeps
                            // going.
                            try
                            {
                                doCommand(comm);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                                LogWriteExc(ex.ToString());
                            }
                        }
                        else
                            run = false;
                    }
                    break;
                case workModeType.MODE_FILE:
                    // Lines run in order, including pause and sleep, so a script can wait between
                    // commands. Exceptions here are printed but not logged, and the next line
                    // still runs.
                    StreamReader filereader = new StreamReader(args[0]);
                    while (run)
                    {
                        if (!filereader.EndOfStream)
                        {
                            comm = filereader.ReadLine();
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.WriteLine("\t" + comm);//echo command
                            Console.ForegroundColor = ConsoleColor.Gray;
                            try
                            {
                                doCommand(comm);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                            }
                        }
                        else
                            run = false;
                    }
                    break;
                case workModeType.MODE_DIRECT:
                    // Only args[1] is used, so a multi-word command has to arrive as one quoted
                    // argument. Any further arguments are ignored.
                    comm = args[1];
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.WriteLine("\t" + comm);//echo command
                    Console.ForegroundColor = ConsoleColor.Gray;
                    try
                    {
                        doCommand(comm);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    break;
            }

            }
            catch(Exception e)
            {
                // Reached by any exception outside the per-command handlers, for example bad
                // direct-mode parameters or a missing script file. The program then ends.
                Console.WriteLine("global catch");
                Console.WriteLine(e.ToString());
                LogWriteExc("global catch");
                LogWriteExc(e.ToString());
            }
        }

        #region log functions
        static void LogWriteSet(string mess)
        { LogWriteLine("set",mess); }

        static void LogWriteReq(string mess)
        { LogWriteLine("req",mess); }

        static void LogWriteAns(string mess)
        { LogWriteLine("ans",mess); }

        static void LogWriteExc(string mess)
        { LogWriteLine("exc",mess); }

        /// <summary>
        /// Opens the log in append mode and closes it for each entry. An entry is date, time, tag
        /// and message, separated by tabs. Replacing CR and LF with tabs keeps multi-line exception
        /// text on a single log line.
        /// </summary>
        static void LogWriteLine(string name,string mess)
        {
            //write command to historylog file
            StreamWriter stream = new StreamWriter("nnclTool.log.txt", true);
            string str = DateTime.Now.ToShortDateString();
            str += " " + DateTime.Now.ToLongTimeString();
            str += "\t" + name + "\t" + mess;
            str = str.Replace('\n', '\t');
            str = str.Replace('\r', '\t');
            stream.WriteLine(str);
            stream.Close();
        }
        #endregion

        static void doCommand(string strCmd)
        {
            // Compared as the whole string before splitting, so "pause" followed by anything else
            // goes on to the parser.
            if (strCmd == "pause")
            {
                Console.WriteLine("press any key to continue");
                Console.ReadKey(true);
                return;
            }
            string[] cmd = strCmd.Split(' ');
            if (cmd[0] == "set")
            {//set
                // "set timeout 5000" passes "timeout 5000". "set" (length 3) and "set "
                // (Substring(4) of a length-4 string) both pass "", which prints the settings.
                if (strCmd.Length > 3)
                    doSetCommand(strCmd.Substring(4));//set <xxxxx>
                else
                    doSetCommand("");//set
                return;
            }

            if (cmd[0] == "sleep")
            {//sleep <miliseconds>
                int ms = 0;
                // A non-numeric value leaves ms at 0. A missing value throws
                // IndexOutOfRangeException, which the caller's catch reports.
                int.TryParse(cmd[1],out ms);
                System.Threading.Thread.Sleep(ms);
                return;
            }

            // Results other than PARSE_OK and PARSE_ERR print nothing.
            CmdParser.PARSE_RESULT result = parser.parseCmd(strCmd);
            if (result == CmdParser.PARSE_RESULT.PARSE_OK)
            {
                // The port is open only for one exchange. Discarding the input buffer keeps bytes
                // that arrived earlier from being read as this reply.
                port.Open();
                port.DiscardInBuffer();

                long tick1, tick2;
                tick1 = DateTime.Now.Ticks;//timing is not exact for small commands
                trx.send(parser.cmd);

                // The request is logged after sending and before the wait for the reply.
                LogWriteReq(strCmd);
                try
                {
                    NNCLcmd RPLY = trx.recv(ReadTimeout);
                    tick2 = DateTime.Now.Ticks;
                    port.Close();
                    Console.WriteLine(RPLY.ToString());
                    // A tick is 100 ns, so dividing by 10000 gives milliseconds. For example,
                    // 2,500,000 ticks print as 250 ms. The time covers send and receive together.
                    Console.WriteLine(string.Format("done in {0} ms", (float)(tick2 - tick1) / 10000.0));
                    LogWriteAns(RPLY.ToString());
                }
                catch (Exception exc)
                {
                    Console.WriteLine(string.Format("error {0}", exc));
                    LogWriteExc(exc.ToString());
                    // Closing on the error path too lets the next command call Open again.
                    // SerialPort.Open throws on a port that is already open.
                    port.Close();
                }
                Console.WriteLine("");
            }
            else
            if (result == CmdParser.PARSE_RESULT.PARSE_ERR)
                Console.WriteLine(parser.message);
            return;
        }

        static void doSetCommand(string strCmd)
        {
            string[] var = strCmd.Split(' ');
            LogWriteSet(strCmd);
            // Splitting "" yields a single empty element, which selects the settings printout.
            if (var[0] == "")
            {
                Console.WriteLine("comport: " + port.PortName);
                Console.WriteLine("baudrate: " + port.BaudRate.ToString());
                Console.WriteLine("parity: " + port.Parity.ToString());
                Console.WriteLine("bits: " + port.DataBits.ToString());
                Console.WriteLine("timeout: " + ReadTimeout.ToString());
            }
            else
            {
                switch (var[0].ToLower())
                {
                    case "comport":
                        // Needs four words, e.g. "comport COM5 19200 8n2". The name and baud rate
                        // change before the format is checked, so an unsupported format keeps only
                        // the old parity and bits. Only 8n1 and 8n2 are accepted here.
                        port.PortName = var[1];
                        port.BaudRate = Convert.ToInt32(var[2]);
                        switch (var[3].ToLower())
                        {
                            case "8n1":
                                port.Parity = Parity.None;
                                port.StopBits = StopBits.One;
                                port.DataBits = 8;
                                break;
                            case "8n2":
                                port.Parity = Parity.None;
                                port.StopBits = StopBits.Two;
                                port.DataBits = 8;
                                break;
                            default:
                                Console.WriteLine("unsupported byte format, keeping previous");
                                break;
                        }
                        break;
                    case "baudrate":
                        // Leaves the port closed. doCommand opens it again for the next exchange.
                        port.Close();
                        port.BaudRate = Convert.ToInt32(var[1]);
                        break;
                    case "timeout":
                        // Takes effect at the next trx.recv call.
                        ReadTimeout = Convert.ToInt32(var[1]);
                        break;
                    default:
                        Console.WriteLine("unknown SET command");
                        break;
                }
            }
        }


    }
}
