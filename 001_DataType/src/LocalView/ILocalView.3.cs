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
    }
}
