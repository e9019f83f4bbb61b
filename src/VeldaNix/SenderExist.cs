namespace VeldaNix
{
    /// <summary>
    /// Four independent flags, all false until set; nothing keeps Success and Failure exclusive, so
    /// both may be true.
    /// </summary>
    public class SenderExist
    {

        private bool _bSE;
        private bool _bSF;
        private bool _bSC;
        private bool _bSP;

        public bool Success
        {
            get { return _bSE; }
            set { _bSE = value;  }
        }

        public bool Failure
        {
            get { return _bSF; }
            set { _bSF = value; }
        }

        public bool Candidate
        {
            get { return _bSC; }
            set { _bSC = value; }
        }

        public bool Contact
        {
            get { return _bSP; }
            set { _bSP = value; }
        }

    }

}
