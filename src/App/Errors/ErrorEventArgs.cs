/*
 * Event arguments that hand an exception to handlers through the read-only Error property.
 */
using System;

namespace App.Errors
{
    public class ErrorEventArgs : EventArgs
    {
        private readonly Exception _Error;

        public Exception Error => _Error;
    }
}
