/*
 * Defines a contact record holding name, email, phone, company, a blocked flag and three
 * timestamps. It is nested in an outer class beside an interface that declares search, insert and
 * update operations.
 */
using System;

namespace LicenseManager
{
    public class EvdezaTypes
    {
        public interface EvdezaOperatable
        {
            void Search(object id);
            void Insert(object[] args);
            void Update(object id, object[] args);
        }
        public class EvdezaContact : EvdezaOperatable
        {
            public string ID { get; set; }
            public string FirtsName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
            public string Phone { get; set; }
            public bool Blocked { get; set; }
            public string Company { get; set; }
            public DateTime LastLogin { get; set; }
            public DateTime FirstLogin { get; set; }
            public DateTime ExpiredOn { get; set; }

            /// <summary>
            /// The contact carries data only. All three interface operations throw
            /// NotSupportedException, so any lookup or write has to be done by other code rather
            /// than through this interface.
            /// </summary>
            public void Search(object id)
            {
                throw new NotSupportedException();
            }

            public void Insert(object[] args)
            {
                throw new NotSupportedException();
            }

            public void Update(object id, object[] args)
            {
                throw new NotSupportedException();
            }
        }
    }
    
}
