/*
 * Provides the shared base for converters between scale records of type T and the framed byte
 * messages exchanged with a scale. Subclasses override the ConvertData overloads, Delete and
 * DeleteAll to lay out their command-specific payloads, and most virtual defaults here return
 * empty payloads. Outgoing payloads are wrapped by AssemblyData into a frame of header, payload
 * and CRC. Incoming buffers go through VerifyData, which finds the frame start, calls SplitData to
 * check the CRC and pull out the header and payload, then classifies the response's control bits.
 * A TransferDataParams object passed by ref carries per-transfer state, such as the expected
 * payload length and finish marker, between these calls.
 */
using System.Collections.Generic;
using MTStdDataExchange.Entity;

namespace GarsaVik
{
    abstract class AbstractConvertScaleData<T> : IConvertScaleData<T> where T : MTStdData
    {
        /// <summary>
        /// Log prefix naming the scale's DeviceID and the command's CommandID; it is built once in
        /// the constructor and placed before every message this class logs.
        /// </summary>
        string _logScale;

        public ScaleAgentSettings Settings { get; set; }

        public MTStdCommand Command { get; private set; }

        public MTStdScaleInfo ScaleInfo { get; private set; }

        public T RecvData { get; private set; }

        public AbstractConvertScaleData(MTStdScaleInfo scaleInfo, MTStdCommand command)
        {
            this.Command = command;
            this.ScaleInfo = scaleInfo;
            _logScale = "Scale (" + scaleInfo.DeviceID + ") " + "Command = " + command.CommandID + " ";
        }


        public virtual byte[] ConvertData(T scaledata, ref TransferDataParams<T> transferParam)
        {
            // Default for commands without an outgoing single-record payload: an empty array.
            return new byte[0];
        }

        public virtual T ConvertData(byte[] scaledata, int size, ref TransferDataParams<T> transferParam)
        {
            // The default receive path ends the transfer at once, with no next record to request
            // and Finished set.
            transferParam.NextData = default(T);
            transferParam.Finished = true;
            return default(T);
        }

        public virtual byte[] Delete(T scaledata, int from, int to)
        {
            return new byte[0];
        }

        public virtual byte[] DeleteAll()
        {
            return new byte[0];
        }

        public virtual bool DataProcess(T recvData, ref TransferDataParams<T> transferParam)
        {
            // Default processing only stores the record in the transfer state and reports success.
            transferParam.RecvData = recvData;

            return true;
        }

        public virtual List<byte[]> PrepareDeleteData(T recvData)
        {
            return new List<byte[]>();
        }

        public virtual bool WriteConvertData(byte[] scaledata, int size, ref T recvData, ref TransferDataParams<T> transferParam)
        {
            return size > 0;
        }

        public virtual List<byte[]> ConvertData(T[] lstscaledata, ref TransferDataParams<T> transferParam)
        {
            return new List<byte[]>();
        }

        #region CircleDataProcessRegion

        /// <summary>
        /// Outcome of VerifyData and SplitData. OK means a usable payload, and Finished means the
        /// scale's control bits matched the transfer's finish marker. DataLength, CRC and
        /// ScaleError name the failed check, and Other covers exceptions while splitting.
        /// </summary>
        public enum VerifyResult
        {
            OK = 0,
            DataLength = 1,
            CRC = 2,
            Finished = 3,
            ScaleError = 4,
            Other = 5
        }

        protected VerifyResult VerifyData(byte[] scaledata, int size, out byte[] data, ref TransferDataParams<T> transferParam)
        {
            int p;
            // Skips any leading bytes up to the first 0x02 start byte. If none is found, p equals
            // size and the copied frame is empty, which makes SplitData throw internally and
            // return Other.
            for (p = 0; p < size && scaledata[p] != 2; p++) ;
            byte[] newdata = new byte[size - p];
            for (int i = 0; i < size - p; i++)
                newdata[i] = scaledata[p + i];

            ScaleData_Command_Header head;
            VerifyResult ret = SplitData(newdata, size - p, out head, out data);
            if (ret != VerifyResult.OK)
            {
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(this._logScale + "Data Verify Result " + ret.ToString(), PRIRONOR.Framework.LogManager.LogLevel.Debug);
                return ret;
            }

            // The subclass sets DataLength before calling. A payload shorter than it is rejected,
            // while the default of 0 accepts any length.
            if (data.Length < transferParam.DataLength)
            {
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(this._logScale + "Data Verify Result " + VerifyResult.DataLength.ToString(), PRIRONOR.Framework.LogManager.LogLevel.Warning);
                return VerifyResult.DataLength;
            }

            // Header is stored only once the CRC and length checks have passed, so the transfer
            // state holds the header of the last accepted frame.
            transferParam.Header = head;

            // Only the response bits of Control decide the outcome. All-clear means OK, a value
            // equal to the negated FinishChar means Finished, and anything else is a scale error.
            int nControl = head.Control & (int)ResponseEnum.MASK_CTRL_RESPONSE;
            if (nControl == 0)
            {
                return VerifyResult.OK;
            }

            if (nControl == -transferParam.FinishChar)
            {
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(this._logScale + "Data Verify Result " + VerifyResult.Finished.ToString(), PRIRONOR.Framework.LogManager.LogLevel.Debug);
                return VerifyResult.Finished;
            }

            PRIRONOR.Framework.LogManager.MTLogger.WriteLog(this._logScale + "Data Verify Result " + VerifyResult.ScaleError.ToString(), PRIRONOR.Framework.LogManager.LogLevel.Debug);
            return VerifyResult.ScaleError;
        }

        #endregion

        #region convert&verify

        /// <summary>
        /// Maps a ControlTypeEnum to the control code put in a frame. DeleteAll gives 0; Deleted,
        /// Updated, NotKnow and New all give 3; any other value passes through as its numeric
        /// value.
        /// </summary>
        public ushort GetControl(ControlTypeEnum control)
        {
            if (control == ControlTypeEnum.DeleteAll) return 0x00;

            if (control == ControlTypeEnum.Deleted || control == ControlTypeEnum.Updated ||
                control == ControlTypeEnum.NotKnow || control == ControlTypeEnum.New)
            {
                return 0x03;
            }

            return (ushort)control;
        }

        /// <summary>
        /// Wraps a payload into a frame made of the marshalled header, the payload, then a two-byte
        /// CRC. If anything throws, it returns false with an empty frame; for example, a pageNum of
        /// 0 divides by zero when PageLength is computed.
        /// </summary>
        public bool AssemblyData(byte[] data, ushort pageNum,
                                    ushort control, ushort command,
                                    out byte[] scaledata)
        {
            try
            {
                ScaleData_Command_Header head = new ScaleData_Command_Header();

                head.Start = 0x02;
                // TotalLength is the payload length plus 8, e.g. 12 for a 4-byte payload.
                head.TotalLength = (ushort)(data.Length + 8);
                head.PageLength = (ushort)(data.Length / pageNum);
                head.PageNum = pageNum;
                head.cmdrsp = 0x00;
                head.Command = command;

                // Keeps only the low four bits of the control code and puts the low byte of the
                // scale type above them; e.g. control 3 with ScaleType 0x12 gives 0x123.
                int nControlLow = (control & 0x0f);
                int nControlHigh = (((int)ScaleInfo.ScaleType & 0xff) << 4);

                control = (ushort)(nControlHigh | nControlLow);
                head.Control = control;
                head.DepartNo = 0x01;
                head.DeviceNo = 0x00;

                byte[] bHead = Utility.StructToBytes(head);

                scaledata = new byte[bHead.Length + data.Length + 2];
                bHead.CopyTo(scaledata, 0);
                data.CopyTo(scaledata, bHead.Length);

                // The CRC covers everything after the start byte up to, but not including, the two
                // CRC slots. On a little-endian host bcrc[1] is the high byte, so the CRC is
                // stored high byte first, and SplitData expects exactly this order.
                ushort wcrc = Utility.CalcCRC16(scaledata, 1, scaledata.Length - 2);
                byte[] bcrc = System.BitConverter.GetBytes(wcrc);

                scaledata[scaledata.Length - 2] = bcrc[1];
                scaledata[scaledata.Length - 1] = bcrc[0];

                return true;
            }
            catch (System.Exception ex)
            {
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(this._logScale + ex.Message, ex, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                scaledata = new byte[0];
                return false;
            }
        }

        /// <summary>
        /// Checks the CRC over the first size bytes. If it matches, it reads the header fields at
        /// fixed offsets 0 through 14 and copies out the payload that follows.
        /// </summary>
        public VerifyResult SplitData(byte[] scaledata, int size, 
            out ScaleData_Command_Header header, out byte[] recvdata)
        {
            try
            {
                ushort wcrc = Utility.CalcCRC16(scaledata, 1, size - 2);
                byte[] bcrc = System.BitConverter.GetBytes(wcrc);

                // Uses the same byte range and order that AssemblyData writes, so a frame built
                // there passes this check.
                if (scaledata[size-2] != bcrc[1] || scaledata[size-1] != bcrc[0])
                {
                    header = new ScaleData_Command_Header();
                    recvdata = new byte[0];
                    return VerifyResult.CRC;
                }

                ScaleData_Command_Header headertmp = new ScaleData_Command_Header();

                headertmp.Start = scaledata[0];
                headertmp.TotalLength = System.BitConverter.ToUInt16(scaledata, 1);
                headertmp.PageNum = System.BitConverter.ToUInt16(scaledata, 3);
                headertmp.PageLength = System.BitConverter.ToUInt16(scaledata, 5);
                headertmp.cmdrsp = scaledata[7];
                headertmp.Command = System.BitConverter.ToUInt16(scaledata, 8);
                headertmp.Control = System.BitConverter.ToUInt16(scaledata, 10);
                headertmp.DepartNo = System.BitConverter.ToUInt16(scaledata, 12);
                headertmp.DeviceNo = scaledata[14];

                header = headertmp;

                // The payload is what lies between the 15 header bytes and the 2 CRC bytes; e.g. a
                // 27-byte array yields 10 payload bytes. A frame too short for these reads throws
                // and is reported as Other.
                recvdata = new byte[scaledata.Length - 17];
                for (int i = 0; i < scaledata.Length - 17; i++)
                {
                    recvdata[i] = scaledata[i + 15];
                }

                return VerifyResult.OK;
            }
            catch (System.Exception ex)
            {
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(this._logScale + ex.Message, ex, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                header = new ScaleData_Command_Header();
                recvdata = new byte[0];
                return VerifyResult.Other;
            }
        }

        #endregion
    }
}
