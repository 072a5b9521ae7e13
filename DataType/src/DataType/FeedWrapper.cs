/*
 * Lets a typed Google Data feed travel as event arguments; the feed starts null.
 */
using System;

using Google.GData.Client;
using Google.GData.Contacts;

namespace DataType
{
    public class FeedWrapper<T> : EventArgs
        where T : Entry, new()
    {
        public Feed<T> m_Feed
        {
            get;
            set;
        }
    }
}
