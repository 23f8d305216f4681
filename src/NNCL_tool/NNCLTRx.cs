namespace NNCLcl
{
    class NNCLTRx
    {//one NNCL command or reply a SLIP frame
        SLIPTRx slip;

        public NNCLTRx(SLIPTRx slip)
        {
            this.slip = slip;
        }

        /// <summary>
        /// The bytes go out as they are; SLIPTRx adds framing and escaping.
        /// </summary>
        public void send(NNCLcmd cmd)
        {
            slip.send(cmd.data);
        }

        /// <summary>
        /// Blocks until a whole frame arrives. A TimeoutException from SLIPTRx passes straight to
        /// the caller.
        /// </summary>
        public NNCLcmd recv(int timeout)
        {
            return new NNCLcmd(slip.recv(timeout));
        }
    }
}
