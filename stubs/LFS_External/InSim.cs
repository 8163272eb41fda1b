// Stand-in for the LFS_External InSim library, which no registry serves: only the members that
// LFSCarRestrictor calls, speaking InSim 4 over TCP as laid out in shared/insim-packets.md.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LFS_External.InSim.Enums;
using LFS_External.InSim.Flags;
using LFS_External.InSim.Packets;

namespace LFS_External.InSim.Flags
{
    /// <summary>
    /// Only two flag bits are given; the InSim protocol defines more.
    /// </summary>
    public enum InSimFlags : ushort
    {
        ISF_MSO_COLS = 8,
        ISF_MCI = 32
    }
}

namespace LFS_External.InSim.Enums
{
    /// <summary>
    /// Only three subtypes are given, while InSim defines many more.
    /// </summary>
    public enum Tiny : byte
    {
        TINY_NONE = 0,
        TINY_NCN = 13,
        TINY_NPL = 14
    }
}

namespace LFS_External.InSim.Packets
{
    public class IS_MSO
    {
        public byte UCID;
        public string Msg;

        internal IS_MSO(byte[] p)
        {
            UCID = p[4];
            Msg = Packet.Str(p, 8, 128);
        }
    }

    public class IS_NCN
    {
        public byte UCID;
        public string UName;
        public string PName;
        public byte Admin;
        public byte Flags;

        internal IS_NCN(byte[] p)
        {
            UCID = p[3];
            UName = Packet.Str(p, 4, 24);
            PName = Packet.Str(p, 28, 24);
            Admin = p[52];
            Flags = p[54];
        }
    }

    public class IS_CNL
    {
        public byte UCID;

        internal IS_CNL(byte[] p)
        {
            UCID = p[3];
        }
    }

    public class IS_CPR
    {
        public byte UCID;
        public string PName;
        public string Plate;

        internal IS_CPR(byte[] p)
        {
            UCID = p[3];
            PName = Packet.Str(p, 4, 24);
            Plate = Packet.Str(p, 28, 8);
        }
    }

    public class IS_NPL
    {
        public byte PLID;
        public byte UCID;
        public byte PType;
        public ushort Flags;
        public string PName;
        public string Plate;
        public string CName;
        public string SName;
        public byte Tyre_RL;
        public byte Tyre_RR;
        public byte Tyre_FL;
        public byte Tyre_FR;
        public byte H_Mass;
        public byte H_TRes;
        public byte Pass;

        internal IS_NPL(byte[] p)
        {
            PLID = p[3];
            UCID = p[4];
            PType = p[5];
            Flags = BitConverter.ToUInt16(p, 6);
            PName = Packet.Str(p, 8, 24);
            Plate = Packet.Str(p, 32, 8);
            CName = Packet.Str(p, 40, 4);
            SName = Packet.Str(p, 44, 16);
            Tyre_RL = p[60];
            Tyre_RR = p[61];
            Tyre_FL = p[62];
            Tyre_FR = p[63];
            H_Mass = p[64];
            H_TRes = p[65];
            Pass = p[67];
        }
    }

    public class IS_PLL
    {
        public byte PLID;

        internal IS_PLL(byte[] p)
        {
            PLID = p[3];
        }
    }

    public class IS_TOC
    {
        public byte PLID;
        public byte NewUCID;

        internal IS_TOC(byte[] p)
        {
            PLID = p[3];
            // OldUCID at offset 4 is not read, though the InSim TOC packet carries it.
            NewUCID = p[5];
        }
    }

    internal static class Packet
    {
        // A fixed string field ends at its first zero byte, or fills the field.
        public static string Str(byte[] p, int offset, int length)
        {
            return Encoding.ASCII.GetString(p, offset, length).Split('\0')[0];
        }

        public static void Put(byte[] p, int offset, int length, string text)
        {
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, length - 1), p, offset);
        }
    }
}

namespace LFS_External.InSim
{
    public class ConnectionSettings
    {
        public string IP;
        public ushort Port;
        public ushort UDPPort;
        public InSimFlags Flags;
        public char Prefix;
        public ushort Interval;
        public string AdminPassword;
        public string Name;

        public ConnectionSettings(string ip, ushort port, ushort udpPort, InSimFlags flags, char prefix, ushort interval, string adminPassword, string name)
        {
            IP = ip;
            Port = port;
            UDPPort = udpPort;
            Flags = flags;
            Prefix = prefix;
            Interval = interval;
            AdminPassword = adminPassword;
            Name = name;
        }
    }

    public static class Events
    {
        public delegate void MSO_EventHandler(IS_MSO MSO);
        public delegate void NCN_EventHandler(IS_NCN NCN);
        public delegate void CNL_EventHandler(IS_CNL CNL);
        public delegate void CPR_EventHandler(IS_CPR CPR);
        public delegate void NPL_EventHandler(IS_NPL NPL);
        public delegate void PLL_EventHandler(IS_PLL PLL);
        public delegate void TOC_EventHandler(IS_TOC TOC);

        public static event MSO_EventHandler MSO_Received;
        public static event NCN_EventHandler NCN_Received;
        public static event CNL_EventHandler CNL_Received;
        public static event CPR_EventHandler CPR_Received;
        public static event NPL_EventHandler NPL_Received;
        public static event PLL_EventHandler PLL_Received;
        public static event TOC_EventHandler TOC_Received;

        // Raises the event of the packet's type; other packets are passed over.
        internal static void Raise(byte[] p)
        {
            switch (p[1])
            {
                case 11:
                    if (MSO_Received != null) MSO_Received(new IS_MSO(p));
                    break;
                case 18:
                    if (NCN_Received != null) NCN_Received(new IS_NCN(p));
                    break;
                case 19:
                    if (CNL_Received != null) CNL_Received(new IS_CNL(p));
                    break;
                case 20:
                    if (CPR_Received != null) CPR_Received(new IS_CPR(p));
                    break;
                case 21:
                    if (NPL_Received != null) NPL_Received(new IS_NPL(p));
                    break;
                case 23:
                    if (PLL_Received != null) PLL_Received(new IS_PLL(p));
                    break;
                case 31:
                    if (TOC_Received != null) TOC_Received(new IS_TOC(p));
                    break;
            }
        }
    }

    public class InSimInterface
    {
        private ConnectionSettings settings;
        private TcpClient client;
        private NetworkStream stream;

        public InSimInterface(ConnectionSettings settings)
        {
            this.settings = settings;
        }

        public void Connect()
        {
            client = new TcpClient(settings.IP, settings.Port);
            stream = client.GetStream();

            byte[] isi = new byte[44];
            isi[0] = 44;
            isi[1] = 1;
            BitConverter.GetBytes(settings.UDPPort).CopyTo(isi, 4);
            BitConverter.GetBytes((ushort)settings.Flags).CopyTo(isi, 6);
            isi[9] = (byte)settings.Prefix;
            BitConverter.GetBytes(settings.Interval).CopyTo(isi, 10);
            Packet.Put(isi, 12, 16, settings.AdminPassword);
            Packet.Put(isi, 28, 16, settings.Name);
            Send(isi);

            Thread reader = new Thread(Receive);
            reader.IsBackground = true;
            reader.Start();
        }

        public void Send_TINY(Tiny subType, byte reqI)
        {
            Send(new byte[] { 4, 3, reqI, (byte)subType });
        }

        public void Send_MST_Message(string text)
        {
            byte[] mst = new byte[68];
            mst[0] = 68;
            mst[1] = 13;
            Packet.Put(mst, 4, 64, text);
            Send(mst);
        }

        public void Close()
        {
            if (client != null) client.Close();
        }

        private void Send(byte[] packet)
        {
            lock (stream)
            {
                stream.Write(packet, 0, packet.Length);
            }
        }

        private void Receive()
        {
            byte[] p;
            while ((p = ReadPacket()) != null)
            {
                try
                {
                    if (p[1] == 3 && p[3] == (byte)Tiny.TINY_NONE) Send_TINY(Tiny.TINY_NONE, 0);
                    else Events.Raise(p);
                }
                catch (Exception)
                {
                    // A short packet, or a handler's error, is passed over: reading goes on.
                }
            }
        }

        // The next whole packet, or null once the connection is closed from either side.
        private byte[] ReadPacket()
        {
            try
            {
                int size = stream.ReadByte();
                if (size <= 0) return null;
                byte[] p = new byte[size];
                p[0] = (byte)size;
                for (int got = 1, n; got < size; got += n)
                {
                    n = stream.Read(p, got, size - got);
                    if (n == 0) return null;
                }
                return p;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
