using System;
using System.Net.Sockets;

namespace ScaleAgentTests
{
    /// <summary>Puts a record on the stand-in as a scale would hold it, with one write frame of the wire format.</summary>
    public static class Frames
    {
        public static void Write(int port, ushort command, byte[] record)
        {
            byte[] frame = new byte[record.Length + 17];
            frame[0] = 0x02;
            BitConverter.GetBytes((ushort)(record.Length + 8)).CopyTo(frame, 1);
            BitConverter.GetBytes((ushort)1).CopyTo(frame, 3);
            BitConverter.GetBytes((ushort)record.Length).CopyTo(frame, 5);
            BitConverter.GetBytes(command).CopyTo(frame, 8);
            BitConverter.GetBytes((ushort)0x01).CopyTo(frame, 10);
            record.CopyTo(frame, 15);
            ushort crc = 0;
            for (int i = 1; i < frame.Length - 2; i++)
            {
                crc ^= (ushort)(frame[i] << 8);
                for (int j = 0; j < 8; j++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                stream.Write(frame, 0, frame.Length);
                byte[] reply = new byte[frame.Length + 1];
                for (int got = 0, n; got < reply.Length; got += n)
                    if ((n = stream.Read(reply, got, reply.Length - got)) <= 0) break;
            }
        }
    }
}
