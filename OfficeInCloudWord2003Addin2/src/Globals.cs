/*
 * Holds the one running add-in instance in a static slot, so code without a reference to it can
 * reach it.
 */
namespace OfficeInCloudWord2003Addin2
{
    using System;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using Microsoft.Office.Interop.Word;

    [System.Diagnostics.DebuggerNonUserCode()]
    internal sealed class Globals
    {
        public Globals()
        {
        }
        private static ThisAddIn _ThisAddIn;
        internal static ThisAddIn ThisAddIn
        {
            get
            {
                return _ThisAddIn;
            }
            set
            {
                // The slot can be filled only once; a second assignment throws
                // NotSupportedException, but assigning null while empty leaves it open.
                if ((_ThisAddIn == null))
                {
                    _ThisAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
    }
}
