/*
 * Maps four categories to fixed colour strings: Candidate is Green, Person is Blue, Unsubscribe is
 * Black and None is Red.
 */
namespace VeldaNix
{
    public class Flag
    {

        public string Candidate
        {
            // Read-only: no setters, so the colours cannot change.
            get { return "Green"; }
        }

        public string Person
        {
            get { return "Blue"; }
        }

        public string Unsubscribe
        {
            get { return "Black"; }
        }

        public string None
        {
            get { return "Red"; }
        }
    }
}
