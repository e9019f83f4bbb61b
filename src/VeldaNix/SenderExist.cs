/*
 * Carries four independent boolean flags about a sender: success, failure, candidate and contact.
 * All start false, and nothing links Success to Failure, so both can be true or both false at
 * once.
 */
namespace VeldaNix
{
    public class SenderExist
    {

        private bool _bSuccess;
        private bool _bFailure;
        private bool _bCandidate;
        private bool _bContact;

        public bool Success
        {
            get { return _bSuccess; }
            set { _bSuccess = value;  }
        }

        public bool Failure
        {
            get { return _bFailure; }
            set { _bFailure = value; }
        }

        public bool Candidate
        {
            get { return _bCandidate; }
            set { _bCandidate = value; }
        }

        public bool Contact
        {
            get { return _bContact; }
            set { _bContact = value; }
        }

    }

}
