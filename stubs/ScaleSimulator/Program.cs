// A stand-in for a networked label scale, not a scale: it answers GarsaVik's frames over TCP on 127.0.0.1
// and keeps the records it is sent in memory, so that the agent's code can run without a device.
//   ScaleSimulator <port> <model>      model: a ScaleTypeEnum name (bPro, I15, RL00, torvaTor, Cloth8442, ...)
// Frame: 0x02, TotalLength(2) = data + 8, PageNum(2), PageLength(2), cmdrsp(1), Command(2), Control(2),
// DepartNo(2), DeviceNo(1), data, CRC-16/XModem of bytes 1 .. n-3, high byte first. It answers 0x66 and one
// frame with the request's Command and Control = status | model << 4 (status 0 OK, 0x4000 no more data).
// A write adds its records, or replaces the one with the same first 4 bytes. A read hands back the next record of
// the command, counted per connection (each run of the agent reads from the first record), and at the end answers
// 'no more data' with a body as long as a record; A033 (memory blocks) ends instead on status 0 and the request's
// 4-byte address. A delete removes the records whose first 4 bytes are its key's, or the first 2 when the key's
// bytes 2-3 are zero (a 2-byte number sent as an int, as A006 and A029 on RL00 do).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MTStdDataExchange.Entity;

namespace ScaleSimulator
{
    public static class Program
    {
        const ushort ModelQuery = 0x00EE;
        const int NoData = 0x4000;
        const ushort MemoryBlocks = 0xA033;

        static int _model;
        static readonly Dictionary<ushort, List<byte[]>> _records = new Dictionary<ushort, List<byte[]>>();

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ScaleSimulator <port> <model>");
                return 2;
            }
            _model = (int)(ScaleTypeEnum)Enum.Parse(typeof(ScaleTypeEnum), args[1]) & 0xff;
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("ScaleSimulator " + args[1] + " listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread t = new Thread(() => Serve(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Dictionary<ushort, int> cursor = new Dictionary<ushort, int>();
                    NetworkStream stream = client.GetStream();
                    byte[] frame;
                    while ((frame = ReadFrame(stream)) != null)
                    {
                        byte[] reply = Answer(frame, cursor);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        static byte[] ReadFrame(Stream stream)
        {
            int b;
            while ((b = stream.ReadByte()) != 0x02)
            {
                if (b < 0) return null;
            }
            byte[] len = ReadExactly(stream, 2);
            if (len == null) return null;
            byte[] rest = ReadExactly(stream, BitConverter.ToUInt16(len, 0) + 6);
            if (rest == null) return null;
            byte[] frame = new byte[rest.Length + 3];
            frame[0] = 0x02;
            len.CopyTo(frame, 1);
            rest.CopyTo(frame, 3);
            return frame;
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buf = new byte[count];
            for (int got = 0, n; got < count; got += n)
            {
                n = stream.Read(buf, got, count - got);
                if (n <= 0) return null;
            }
            return buf;
        }

        static byte[] Answer(byte[] frame, Dictionary<ushort, int> cursor)
        {
            ushort pageNum = BitConverter.ToUInt16(frame, 3);
            ushort pageLength = BitConverter.ToUInt16(frame, 5);
            ushort command = BitConverter.ToUInt16(frame, 8);
            int control = BitConverter.ToUInt16(frame, 10) & 0x0f;
            byte[] data = new byte[frame.Length - 17];
            Array.Copy(frame, 15, data, 0, data.Length);
            if (Crc(frame, 1, frame.Length - 2) != (frame[frame.Length - 2] << 8 | frame[frame.Length - 1]))
            {
                Console.WriteLine("cmd {0:X4} ctrl {1:X} bad CRC", command, control);
                return Reply(command, 0x3000, new byte[0]);
            }
            lock (_records)
            {
                List<byte[]> list;
                if (!_records.TryGetValue(command, out list))
                {
                    _records[command] = list = new List<byte[]>();
                }
                if (!cursor.ContainsKey(command)) cursor[command] = 0;
                if (command == ModelQuery)
                {
                    Console.WriteLine("cmd {0:X4} model query", command);
                    return Reply(command, 0, new byte[0]);
                }
                if (control == 0x08)
                {
                    if (cursor[command] >= list.Count)
                    {
                        cursor[command] = 0;
                        Console.WriteLine("cmd {0:X4} ctrl {1:X} read: no more data", command, control);
                        if (command == MemoryBlocks) return Reply(command, 0, data);
                        // a reply as long as a record, so that it passes the agent's length check
                        int length = data.Length;
                        foreach (byte[] r in list) length = Math.Max(length, r.Length);
                        return Reply(command, NoData, new byte[length]);
                    }
                    Console.WriteLine("cmd {0:X4} ctrl {1:X} read record {2}", command, control, cursor[command]);
                    return Reply(command, 0, list[cursor[command]++]);
                }
                if (control == 0 || Array.TrueForAll(data, x => x == 0))
                {
                    Console.WriteLine("cmd {0:X4} ctrl {1:X} clear {2} records", command, control, list.Count);
                    list.Clear();
                    return Reply(command, 0, new byte[0]);
                }
                if (control == 0x04)
                {
                    int keyLength = data.Length >= 4 && (data[2] != 0 || data[3] != 0) ? 4 : 2;
                    int removed = list.RemoveAll(r => SameKey(r, data, keyLength));
                    Console.WriteLine("cmd {0:X4} ctrl {1:X} delete {2} records", command, control, removed);
                    return Reply(command, 0, new byte[0]);
                }
                for (int p = 0; p < pageNum && (p + 1) * pageLength <= data.Length; p++)
                {
                    byte[] record = new byte[pageLength];
                    Array.Copy(data, p * pageLength, record, 0, pageLength);
                    int at = list.FindIndex(r => SameKey(r, record, 4));
                    if (at >= 0) list[at] = record; else list.Add(record);
                }
                Console.WriteLine("cmd {0:X4} ctrl {1:X} write {2} x {3} bytes, {4} held", command, control, pageNum, pageLength, list.Count);
                return Reply(command, 0, data);
            }
        }

        static bool SameKey(byte[] a, byte[] b, int length)
        {
            for (int i = 0; i < length; i++)
            {
                if ((i < a.Length ? a[i] : 0) != (i < b.Length ? b[i] : 0)) return false;
            }
            return true;
        }

        static byte[] Reply(ushort command, int status, byte[] data)
        {
            byte[] reply = new byte[data.Length + 18];
            reply[0] = 0x66;
            reply[1] = 0x02;
            BitConverter.GetBytes((ushort)(data.Length + 8)).CopyTo(reply, 2);
            BitConverter.GetBytes((ushort)1).CopyTo(reply, 4);
            BitConverter.GetBytes((ushort)data.Length).CopyTo(reply, 6);
            reply[8] = 0x01;
            BitConverter.GetBytes(command).CopyTo(reply, 9);
            BitConverter.GetBytes((ushort)(status | _model << 4)).CopyTo(reply, 11);
            data.CopyTo(reply, 16);
            ushort crc = Crc(reply, 2, reply.Length - 2);
            reply[reply.Length - 2] = (byte)(crc >> 8);
            reply[reply.Length - 1] = (byte)crc;
            return reply;
        }

        /// <summary>CRC-16/XModem of buffer[start] .. buffer[end - 1]</summary>
        static ushort Crc(byte[] buffer, int start, int end)
        {
            ushort crc = 0;
            for (int i = start; i < end; i++)
            {
                crc ^= (ushort)(buffer[i] << 8);
                for (int j = 0; j < 8; j++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
