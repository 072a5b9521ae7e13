/*
 * Declares the merge step each concrete view must supply, with CollisionWinner telling whether the
 * local copy or the server copy prevails.
 */
using System.Diagnostics.CodeAnalysis;

using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.AccessControl;

namespace LocalView
{
    public abstract partial class ILocalView
    {
        public enum CollisionWinner { local, server }
        /// <summary>
        /// merges the doucment locally
        /// </summary>
        public abstract void Merge(Google.Documents.Document dt, CollisionWinner winner);
       
    }
}
