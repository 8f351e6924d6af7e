/*
 * Event arguments that hand an EventPayload to handlers through the read-only Payload property.
 */
using MyReaderWriter;
using System;

namespace App.Events
{
    public class PayloadEventArgs : EventArgs
    {
        private readonly EventPayload _Payload;

        public EventPayload Payload => _Payload;
    }
}
