/*
 * Turns a line of space-separated hex tokens into an NNCLcmd. On PARSE_OK the result is in cmd,
 * and on PARSE_ERR the offending token is in message. A blank or all-space line gives PARSE_EMPTY
 * and leaves cmd unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NNCLcl
{
    class CmdParser
    {
        public enum PARSE_RESULT { PARSE_OK, PARSE_ERR, PARSE_EMPTY };

        public NNCLcmd cmd;
        public string message;

        public PARSE_RESULT parseCmd(string strCmd)
        {//hex bytes separated by spaces: "01 0a FF"
            List<byte> bytes = new List<byte>();
            foreach (string token in strCmd.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                byte b;
                // The length test rejects tokens like "0FF", which TryParse alone would accept as
                // a byte.
                if (token.Length > 2 || !byte.TryParse(token, NumberStyles.AllowHexSpecifier, null, out b))
                {
                    message = "not a hex byte: " + token;
                    return PARSE_RESULT.PARSE_ERR;
                }
                bytes.Add(b);
            }
            if (bytes.Count == 0)
                return PARSE_RESULT.PARSE_EMPTY;
            cmd = new NNCLcmd(bytes.ToArray());
            return PARSE_RESULT.PARSE_OK;
        }
    }
}
