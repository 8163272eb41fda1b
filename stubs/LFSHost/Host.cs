// Stand-in for the Live for Speed server, which is not rebuilt: it listens on 127.0.0.1, writes a line
// for each InSim packet the program sends, and sends the packets given to Send. It answers nothing by itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LFSHost
{
    public class Host
    {
        public const string Usage = "usage: ncn UCID UName PName [Admin] | cnl UCID | cpr UCID PName Plate | mso UCID text... | npl PLID UCID PName CName H_Mass H_TRes | pll PLID | toc PLID OldUCID NewUCID";

        // Each command's packet Size and Type, then the offset and length of each of its words:
        // length 1 is a number byte, more is a string field (shared/insim-packets.md).
        private static readonly Dictionary<string, int[]> Layouts = new Dictionary<string, int[]>
        {
            { "ncn", new int[] { 56, 18, 3, 1, 4, 24, 28, 24, 52, 1 } },
            { "cnl", new int[] { 8, 19, 3, 1 } },
            { "cpr", new int[] { 36, 20, 3, 1, 4, 24, 28, 8 } },
            { "mso", new int[] { 136, 11, 4, 1, 8, 128 } },
            { "npl", new int[] { 76, 21, 3, 1, 4, 1, 8, 24, 40, 4, 64, 1, 65, 1 } },
            { "pll", new int[] { 4, 23, 3, 1 } },
            { "toc", new int[] { 8, 31, 3, 1, 4, 1, 5, 1 } }
        };

        private TcpListener listener;
        private TextWriter output;
        private NetworkStream stream;

        public Host(int port, TextWriter output)
        {
            this.output = output;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accepting = new Thread(Accept);
            accepting.IsBackground = true;
            accepting.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        // One line such as "ncn 3 bob Bob" becomes one packet to the program; the last word takes the rest of the line.
        public void Send(string line)
        {
            try
            {
                int[] layout = Layouts[line.Split(' ')[0]];
                string[] words = line.Split(new char[] { ' ' }, layout.Length / 2);
                byte[] p = new byte[layout[0]];
                p[0] = (byte)layout[0];
                p[1] = (byte)layout[1];
                for (int i = 1; i < words.Length; i++)
                {
                    int offset = layout[2 * i], length = layout[2 * i + 1];
                    if (length == 1) p[offset] = byte.Parse(words[i]);
                    else Encoding.ASCII.GetBytes(words[i], 0, Math.Min(words[i].Length, length), p, offset);
                }
                stream.Write(p, 0, p.Length);
            }
            catch (NullReferenceException)
            {
                output.WriteLine("no program connected");
            }
            catch (Exception)
            {
                output.WriteLine(Usage);
            }
        }

        private void Accept()
        {
            while (true)
            {
                // Only one program is served at a time, and the next is accepted only after the
                // current connection closes. Live for Speed takes several InSim connections at
                // once.
                TcpClient client = listener.AcceptTcpClient();
                stream = client.GetStream();
                output.WriteLine("program connected");
                try
                {
                    BinaryReader reader = new BinaryReader(stream);
                    while (true)
                    {
                        // Every packet is only printed. The IS_ISI admin password is not checked
                        // and no keep-alive TINY_NONE is ever sent, whereas Live for Speed refuses
                        // a wrong password and sends TINY_NONE to idle connections.
                        byte size = reader.ReadByte();
                        byte[] p = new byte[size];
                        p[0] = size;
                        reader.ReadBytes(size - 1).CopyTo(p, 1);
                        Print(p);
                    }
                }
                catch (Exception)
                {
                    stream = null;
                    client.Close();
                    output.WriteLine("connection closed");
                }
            }
        }

        private void Print(byte[] p)
        {
            switch (p[1])
            {
                case 1:
                    output.WriteLine("IS_ISI Admin={0} IName={1} Prefix={2} Interval={3} Flags={4}", Str(p, 12, 16), Str(p, 28, 16), (char)p[9], BitConverter.ToUInt16(p, 10), BitConverter.ToUInt16(p, 6));
                    break;
                case 3:
                    output.WriteLine("IS_TINY SubT={0}", p[3]);
                    break;
                case 13:
                    output.WriteLine("IS_MST {0}", Str(p, 4, 64));
                    break;
                default:
                    output.WriteLine("packet of Type {0}", p[1]);
                    break;
            }
        }

        private static string Str(byte[] p, int offset, int length)
        {
            return Encoding.ASCII.GetString(p, offset, length).Split('\0')[0];
        }
    }
}
