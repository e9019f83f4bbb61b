/*
 * Holds a URL, user name and password as plain strings. Each property stores and returns its value
 * unchanged, with no validation, and reads null until it is assigned.
 */
namespace VeldaNix
{
    public class ConfigParams
    {
        private string _URL;
        private string _UserName;
        private string _Password;

        public string URL
        {
            set
            {
                _URL = value;

            }
            get
            {
                return _URL;

            }

        }

        public string UserName
        {
            set
            {
                _UserName = value;

            }
            get
            {
                return _UserName;

            }

        }

        /// <summary>
        /// The password is kept as an ordinary string field, so reading it back returns exactly
        /// what was set.
        /// </summary>
        public string Password
        {
            set
            {
                _Password = value;

            }
            get
            {
                return _Password;

            }

        }


    }
}
