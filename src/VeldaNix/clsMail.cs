/*
 * Holds one mail item's data as plain get/set properties: an entry identifier, sender, subject and
 * received time as strings, and type, ID, company ID and server status as integers. No property
 * checks or converts its value.
 */
using System;

namespace VeldaNix
{
    public class clsMail
    {
        private string _EntryID;
        private string _Sender;
        private string _Subject;
        /// <summary>
        /// The received time is stored as text, so no date parsing or format check happens here.
        /// </summary>
        private string _ReceivedTime;
        /// <summary>
        /// The integer fields start at 0 until set, so 0 cannot be told apart from a value that was
        /// never assigned.
        /// </summary>
        private int _Type;
        private int _ID;
        private int _CompID;

        private int _ServerStatus;
        public string EntryID
        {
            get { return _EntryID; }
            set { _EntryID = value; }
        }

        public string Sender
        {
            get { return _Sender; }
            set { _Sender = value; }
        }

        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }

        public string ReceivedTime
        {
            get { return _ReceivedTime; }
            set { _ReceivedTime = value; }
        }

        public int Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public int ID {
            get { return _ID; }
            set { _ID = value; }
        }

        public int CompID
        {
            get { return _CompID; }
            set { _CompID = value; }
        }

        public int ServerStatus
        {
            get { return _ServerStatus; }
            set { _ServerStatus = value; }
        }
    }
}
