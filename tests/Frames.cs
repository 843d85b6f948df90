using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace ScaleAgentTests
{
    /// <summary>Puts a record on the stand-in as a scale would hold it, or reads what it holds, with frames of the wire format.</summary>
    public static class Frames
    {
        public static void Write(int port, ushort command, byte[] record)
        {
            byte[] frame = Frame(command, 0x01, record);
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                stream.Write(frame, 0, frame.Length);
                byte[] reply = new byte[frame.Length + 1];
                for (int got = 0, n; got < reply.Length; got += n)
                    if ((n = stream.Read(reply, got, reply.Length - got)) <= 0) break;
            }
        }

        /// <summary>The records the stand-in holds under a command, in the order it hands them out.</summary>
        public static List<byte[]> Read(int port, ushort command)
        {
            List<byte[]> records = new List<byte[]>();
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    // Each request on the same connection fetches the next record.
                    byte[] frame = Frame(command, 0x08, new byte[0]);
                    stream.Write(frame, 0, frame.Length);
                    // 0x66, then the frame: 0x02, TotalLength, the header's other 12 bytes, data, CRC
                    byte[] head = Exactly(stream, 4);
                    // TotalLength is the data length + 8, and the frame after it is data + 14
                    // bytes. For example, TotalLength 28 gives 34 bytes here and a 20-byte record.
                    byte[] rest = Exactly(stream, BitConverter.ToUInt16(head, 2) + 6);
                    // These bits are the control field. A control with 0x4 in its top four bits
                    // ends the list, and its data is not kept.
                    if ((BitConverter.ToUInt16(rest, 7) & 0xF000) == 0x4000) return records;
                    byte[] record = new byte[rest.Length - 14];
                    // Data starts 12 bytes into the rest, which is frame offset 15.
                    Array.Copy(rest, 12, record, 0, record.Length);
                    records.Add(record);
                }
            }
        }

        /// <summary>One frame of the wire format: header, data, CRC-16/XModem of bytes 1 .. n-3, high byte first.</summary>
        static byte[] Frame(ushort command, ushort control, byte[] record)
        {
            // A 15-byte header plus a 2-byte CRC; bytes 7 and 12..14 stay zero.
            byte[] frame = new byte[record.Length + 17];
            frame[0] = 0x02;
            // Header fields are in host byte order through BitConverter, which is little-endian on
            // x86.
            BitConverter.GetBytes((ushort)(record.Length + 8)).CopyTo(frame, 1);
            BitConverter.GetBytes((ushort)1).CopyTo(frame, 3);
            BitConverter.GetBytes((ushort)record.Length).CopyTo(frame, 5);
            BitConverter.GetBytes(command).CopyTo(frame, 8);
            BitConverter.GetBytes(control).CopyTo(frame, 10);
            record.CopyTo(frame, 15);
            ushort crc = 0;
            // Skips the 0x02 start byte and the CRC itself. The polynomial is 0x1021 with an
            // initial value of 0.
            for (int i = 1; i < frame.Length - 2; i++)
            {
                crc ^= (ushort)(frame[i] << 8);
                for (int j = 0; j < 8; j++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;
            return frame;
        }

        /// <summary>
        /// A single Read may return fewer bytes than asked, so this loops until all have arrived,
        /// and throws if the connection closes first.
        /// </summary>
        public static byte[] Exactly(Stream stream, int count)
        {
            byte[] buf = new byte[count];
            for (int got = 0, n; got < count; got += n)
                if ((n = stream.Read(buf, got, count - got)) <= 0) throw new IOException("connection closed");
            return buf;
        }
    }
}
