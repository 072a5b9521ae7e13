using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Collections;

using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.AccessControl;

using DataType;

namespace LocalView
{
    public abstract partial class ILocalView
    {
        public enum Permission { Reader, Writer }

        /// <summary>
        /// shares the open document to the given list of string.
        /// delegates use can be achived if Control.beginInvoke is used in this methode
        /// </summary>
        public abstract void DoShareDocumentsAsync(IEnumerable users, Permission perm);

        /// <summary>
        /// Adds a "user" entry of the permission's role to the feed for each user; the views share it.
        /// </summary>
        protected void BuildListOfUsers(IEnumerable users, Permission perm, Google.GData.AccessControl.AclFeed feed)
        {
            string role = null;
            switch (perm)
            {
                // Only Reader and Writer map to a role name.
                case Permission.Reader: role = "reader"; break;
                case Permission.Writer: role = "writer"; break;
            }

            // Each element becomes one "user" scope entry keyed by its ToString(). Duplicates are
            // added as separate entries.
            foreach (object user in users)
            {
                Google.GData.AccessControl.AclEntry entry = new AclEntry();
                entry.Scope = new Google.GData.AccessControl.AclScope();
                entry.Scope.Type = "user";
                entry.Scope.Value = user.ToString();
                entry.Role = new Google.GData.AccessControl.AclRole(role);

                feed.Entries.Add(entry);
            }
        }
    }
}
