/*
 * Builds a transaction identifier from a batch number, a terminal number and the moment of
 * construction, and returns null unless both numbers are non-empty.
 */
using System;

namespace Quasarix
{
    public class TransId
    {
        DateTime _timeStamp { get; set; }
        string _batchNumber { get; set; }
        public string _baxNumber { get; set; }

        public TransId(string BatchNumber, string BaxNumber)
        {
            // Captured once, so every CreateId call on one instance returns the same text.
            _timeStamp = DateTime.Now;
            _batchNumber = BatchNumber;
            _baxNumber = BaxNumber;
        }
        public string CreateId()
        {
            if (!string.IsNullOrEmpty(_batchNumber) && !string.IsNullOrEmpty(_baxNumber))
            {
                // Batch "7" and bax "42" give "T7B42D" followed by twelve digits for year through
                // seconds.
                return String.Format("T{0}B{1}D{2:yyMMddHHmmss}", _batchNumber, _baxNumber, _timeStamp);
            }
            return null;
        }
    }
}
