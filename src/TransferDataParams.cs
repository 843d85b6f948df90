/*
 * Holds the per-transfer state that converters pass by ref between calls: the next record to
 * request, the finish flag, the last accepted header and the values VerifyData checks against.
 */
using System.Collections.Generic;
using MTStdDataExchange.Entity;

namespace GarsaVik
{
    class TransferDataParams<T> where T : MTStdData
    {
        public T NextData { get; set; }
        public bool Finished { get; set; }

        public int DayOffset { get; set; }
        /// <summary>
        /// VerifyData reports Finished when the response bits equal the negation of this value.
        /// Converters replace the default 0x4000 before verifying.
        /// </summary>
        public int FinishChar { get; set; }
        public int CurrentPart { get; set; }
        public ScaleData_Command_Header Header { get; set; }
        public int MaxDataCount { get; set; }

        public List<T> BuffList { get; set; }

        public T RecvData { get; set; }

        /// <summary>
        /// The minimum payload length VerifyData accepts; 0 accepts any length.
        /// </summary>
        public int DataLength { get; set; }
        public ControlTypeEnum Control { get; set; }

        public TransferDataParams()
        {
            this.FinishChar = 0x4000;
            this.Finished = false;
            // CreateInstance needs T to have a public parameterless constructor; otherwise it
            // throws during construction.
            this.NextData = System.Activator.CreateInstance<T>();
            this.RecvData = System.Activator.CreateInstance<T>();
            this.Header = new ScaleData_Command_Header();
            this.CurrentPart = 1;
            this.MaxDataCount = 8;
            this.BuffList = new List<T>();
            this.DataLength = 0;
            this.Control = ControlTypeEnum.Deleted;
        }
    }
}
