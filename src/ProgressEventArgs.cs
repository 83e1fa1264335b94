/*
 * Event argument types for import reporting: one carries an integer Progress value, the other a
 * text message.
 */
using System;
using UBIK.SmartModelling.Common.Models;

namespace UBIK.SmartModelling.DataExchange
{
    public class ImportProgressEventArgs : EventArgs
    {
        public int Progress;

        public ImportProgressEventArgs()
        {
        }
    }

    public class ImportEventArgs : EventArgs
    {
        public string EventText;

        public ImportEventArgs()
        {
        }
    }
}
