/*
 * Frames byte arrays on a serial port with SLIP. send wraps data between END markers and escapes
 * each END or ESC byte inside it. recv reads one byte at a time, undoing those escapes, until an
 * END closes a non-empty frame.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace NNCLcl
{
    class SLIPTRx
    {//SLIP framing, RFC 1055
        const byte END = 0xC0;
        const byte ESC = 0xDB;
        const byte ESC_END = 0xDC;
        const byte ESC_ESC = 0xDD;

        SerialPort port;

        public SLIPTRx(SerialPort port)
        {
            this.port = port;
        }

        public void send(byte[] data)
        {
            List<byte> frame = new List<byte>();
            frame.Add(END);
            foreach (byte b in data)
            {
                // For example, data 01 C0 goes out as C0 01 DB DC C0.
                if (b == END)
                    frame.AddRange(new byte[] { ESC, ESC_END });
                else if (b == ESC)
                    frame.AddRange(new byte[] { ESC, ESC_ESC });
                else
                    frame.Add(b);
            }
            frame.Add(END);
            port.Write(frame.ToArray(), 0, frame.Count);
        }

        public byte[] recv(int timeout)
        {//first non-empty frame; TimeoutException when no byte comes
            port.ReadTimeout = timeout;
            List<byte> frame = new List<byte>();
            bool esc = false;
            while (true)
            {
                byte b = (byte)port.ReadByte();
                if (b == END)
                {
                    // Empty frames are skipped, so the leading END of each sent frame, or repeated
                    // ENDs, never yield an empty reply.
                    if (frame.Count > 0)
                        return frame.ToArray();
                }
                else if (esc)
                {
                    // Any other byte after ESC is kept as is.
                    frame.Add(b == ESC_END ? END : b == ESC_ESC ? ESC : b);
                    esc = false;
                }
                else if (b == ESC)
                    esc = true;
                else
                    frame.Add(b);
            }
        }
    }
}
