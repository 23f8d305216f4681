using System;

namespace NNCLcl
{
    class NNCLcmd
    {
        public byte[] data;

        /// <summary>
        /// Keeps the caller's array rather than a copy.
        /// </summary>
        public NNCLcmd(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// For example, {0x01, 0xC0} gives "01 C0", and an empty array gives "".
        /// </summary>
        public override string ToString()
        {//"01 C0 DB", the form the parser reads
            return BitConverter.ToString(data).Replace('-', ' ');
        }
    }
}
