/*
 * Declares an exception type with only a parameterless constructor and no fields.
 */
using System;

namespace LicenseManager
{
    public class EvdezaUserDataException : Exception
    {
        public EvdezaUserDataException()
        { }
    }
}
