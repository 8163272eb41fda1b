/*
 * A Windows Forms window that connects to an InSim server using settings from Restrictions.txt in
 * the current directory and enforces per-car weight and intake restrictions. Packet events, hooked
 * up in the constructor, keep the Connections and Players lists in step as people join, leave,
 * rename or take over a car. Each new-player packet rereads the file and spectates a player whose
 * added mass or intake restriction differs from the value set for that car. Chat containing "WTF"
 * or "wtf" earns the sender a drive-through penalty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using LFS_External.InSim;

namespace LFSRestrictions
{
    public partial class LFSCarRestrictor : Form
    {
        private LFS_External.InSim.InSimInterface InSim;
        private LFS_External.InSim.ConnectionSettings settings;

        /// <summary>
        /// Connections are matched by UniqueID and players by PlayerID; a player's UniqueID points
        /// at the connection that drives it.
        /// </summary>
        private List<clsConnection> Connections = new List<clsConnection>();
        private List<clsPlayer> Players = new List<LFSRestrictions.clsPlayer>();
        public LFSCarRestrictor()
        {
            InitializeComponent();

            // The handlers are attached to the static library events before the Load event
            // connects, so they already catch the list replies requested there.
            InitializeInSimEvents();
        }

        private void LFSCarRestrictor_Load(object sender, EventArgs e)
        {
            try
            {
                string path = System.IO.Path.Combine(Environment.CurrentDirectory, "Restrictions.txt");

                Config cfg = new Config();
                cfg.Load(path);

                string ip = cfg.GetString("IP");
                ushort port = cfg.GetUShort("InSimPort");
                string pass = cfg.GetString("Password");
                string name = cfg.GetString("Name");

                this.settings = new ConnectionSettings(ip, port, 0, LFS_External.InSim.Flags.InSimFlags.ISF_MCI | LFS_External.InSim.Flags.InSimFlags.ISF_MSO_COLS, '!', 1000, pass, "InSim");

                InSim = new InSimInterface(this.settings);
                InSim.Connect();
                Thread.Sleep(500);

                // TINY_NPL and TINY_NCN make the server report every player and connection already
                // present through the same NPL and NCN handlers. The lists are filled at start-up,
                // and players already in cars are checked against the restrictions too.
                InSim.Send_TINY(LFS_External.InSim.Enums.Tiny.TINY_NPL, 255);
                InSim.Send_TINY(LFS_External.InSim.Enums.Tiny.TINY_NCN, 255);

                InSim.Send_MST_Message("/msg IP: " + ip);
                InSim.Send_MST_Message("/msg InSimPort: " + port);
                InSim.Send_MST_Message("/msg " + name + " running!");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            // InSim is null when Load failed before creating it.
            if (InSim != null) InSim.Close();
            System.Windows.Forms.Application.Exit();
        }

        private void InitializeInSimEvents()
        {
            LFS_External.InSim.Events.CNL_Received += new Events.CNL_EventHandler(this.CNL);
            LFS_External.InSim.Events.CPR_Received += new Events.CPR_EventHandler(this.CPR);
            LFS_External.InSim.Events.MSO_Received += new Events.MSO_EventHandler(this.MSO);
            LFS_External.InSim.Events.NCN_Received += new Events.NCN_EventHandler(this.NCN);
            LFS_External.InSim.Events.NPL_Received += new Events.NPL_EventHandler(this.NPL);
            LFS_External.InSim.Events.PLL_Received += new Events.PLL_EventHandler(this.PLL);
            LFS_External.InSim.Events.TOC_Received += new Events.TOC_EventHandler(this.TOC);
        }

        private void RemoveFromConnectionsList(LFS_External.InSim.Packets.IS_CNL CNL)
        {
            // The loop keeps the last connection whose UniqueID equals the packet's UCID, and only
            // that one is removed.
            clsConnection DelConnection = new clsConnection();

            foreach (clsConnection conn in Connections)
            {
                if (CNL.UCID == conn.UniqueID)
                {
                    DelConnection = conn;
                }
            }

            Connections.Remove(DelConnection);
        }

        /// <summary>
        /// A UCID that is already listed is ignored, so a repeated NCN, such as one from the
        /// start-up request, neither duplicates the entry nor updates it.
        /// </summary>
        private void AddToConnectionsList(LFS_External.InSim.Packets.IS_NCN NCN)
        {
            bool found = false;

            foreach (clsConnection conn in Connections)
            {
                if (conn.UniqueID == NCN.UCID)
                {
                    found = true;
                }
            }

            if (found != true)
            {
                clsConnection conn = new clsConnection();

                conn.UniqueID = NCN.UCID;
                conn.Username = NCN.UName;
                conn.PlayerName = NCN.PName;
                conn.IsAdmin = NCN.Admin;
                conn.Flags = NCN.Flags;

                Connections.Add(conn);
            }
        }

        private void RemoveFromPlayersList(LFS_External.InSim.Packets.IS_PLL PLL)
        {
            clsPlayer Player = new clsPlayer();

            foreach (clsPlayer ply in Players)
            {
                if (PLL.PLID == ply.PlayerID)
                {
                    Player = ply;
                }
            }
            Players.Remove(Player);
        }
        /// <summary>
        /// Returns true when the PLID was already listed and its car details were refreshed in
        /// place, and false when a new entry was added. The refresh leaves UniqueID and PlayerName
        /// unchanged.
        /// </summary>
        private bool AddToPlayersList(LFS_External.InSim.Packets.IS_NPL NPL)
        {
            bool found = false;

            foreach (clsPlayer ply in Players)
            {
                if (ply.PlayerID == NPL.PLID)
                {
                    ply.AddedMass = NPL.H_Mass;
                    ply.CarName = NPL.CName;
                    ply.Flags = NPL.Flags;
                    ply.Passengers = NPL.Pass;
                    ply.Plate = NPL.Plate;
                    ply.PlayerType = (clsPlayer.enuPType)NPL.PType;
                    ply.SkinName = NPL.SName;
                    ply.Tyre_FL = NPL.Tyre_FL;
                    ply.Tyre_FR = NPL.Tyre_FR;
                    ply.Tyre_RL = NPL.Tyre_RL;
                    ply.Tyre_RR = NPL.Tyre_RR;
                    ply.IntakeRestriction = NPL.H_TRes;
                    found = true;
                    break;
                }
            }

            if (found != true)
            {
                clsPlayer ply = new clsPlayer();

                ply.AddedMass = NPL.H_Mass;
                ply.CarName = NPL.CName;
                ply.Flags = NPL.Flags;
                ply.Passengers = NPL.Pass;
                ply.Plate = NPL.Plate;
                ply.PlayerID = NPL.PLID;
                ply.UniqueID = NPL.UCID;
                ply.PlayerName = NPL.PName;
                ply.PlayerType = (clsPlayer.enuPType)NPL.PType;
                ply.SkinName = NPL.SName;
                ply.Tyre_FL = NPL.Tyre_FL;
                ply.Tyre_FR = NPL.Tyre_FR;
                ply.Tyre_RL = NPL.Tyre_RL;
                ply.Tyre_RR = NPL.Tyre_RR;

                Players.Add(ply);
            }

            return found;
        }

        /// <summary>
        /// Searches by UniqueID in list order and returns the first matching index.
        /// </summary>
        public int GetConnIdx(int UNID)
        {
            for (int i = 0; i < Connections.Count; i++)
            {
                if (Connections[i].UniqueID == UNID)
                {
                    return i;
                }
            }
            return 0;
        }

        public int GetPlyIdx(int PLID)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].PlayerID == PLID)
                {
                    return i;
                }
            }
            return 0;
        }

        private void NPL(LFS_External.InSim.Packets.IS_NPL NPL)
        {
            AddToPlayersList(NPL);

            // The file is reread on every new-player packet, so edited restriction values apply to
            // the next player who joins, without a restart.
            string path = System.IO.Path.Combine(Environment.CurrentDirectory, "Restrictions.txt");

            Config cfg = new Config();
            cfg.Load(path);

            bool rest = false;

            int weightRestriction = 0;
            int intakeRestriction = 0;

            // Keys are the car name plus " Weight" or " Intake", so for CName "ABC" the lines are
            // "ABC Weight=..." and "ABC Intake=...". An absent key leaves 0, which means no check;
            // text that is not a number throws FormatException, which is not caught here.
            try { weightRestriction = cfg.GetInt32(NPL.CName + " Weight"); } catch (KeyNotFoundException) { }
            try { intakeRestriction = cfg.GetInt32(NPL.CName + " Intake"); } catch (KeyNotFoundException) { }

            // Only an exact match passes: with "ABC Weight=20", an added mass of 30 fails and so
            // does 10. Both checks run, so a player can get two messages but is sent to spectate
            // once.
            if (weightRestriction != 0)
            {
                if (NPL.H_Mass != weightRestriction)
                {
                    InSim.Send_MST_Message("/msg " + NPL.PName + "^2 " + NPL.CName + " weight restrict " + weightRestriction + " kg.");
                    rest = true;
                }
            }

            if (intakeRestriction != 0)
            {
                if (NPL.H_TRes != intakeRestriction)
                {
                    InSim.Send_MST_Message("/msg " + NPL.PName + "^2 " + NPL.CName + " intake restrict " + intakeRestriction + "%");
                    rest = true;
                }
            }

            if (rest) InSim.Send_MST_Message("/spec " + NPL.PName);        
        }

        private void NCN(LFS_External.InSim.Packets.IS_NCN NCN)
        {
            AddToConnectionsList(NCN);
        }

        private void CNL(LFS_External.InSim.Packets.IS_CNL CNL)
        {
            RemoveFromConnectionsList(CNL);
        }

        private void MSO(LFS_External.InSim.Packets.IS_MSO MSO)
        {
            // The | operator evaluates both tests, and only these two spellings match, so "Wtf" is
            // not penalised.
            if (MSO.Msg.Contains("WTF") |
                MSO.Msg.Contains("wtf"))
            {
                // The chat message uses the connection's player name, while /p_dt is given its
                // username.
                InSim.Send_MST_Message("/msg " + Connections[GetConnIdx(MSO.UCID)].PlayerName + "... ^2Have a Drive-Through");
                InSim.Send_MST_Message("/p_dt " + Connections[GetConnIdx(MSO.UCID)].Username);
            }
        }

        /// <summary>
        /// A rename updates the connection, plus the name and plate of every player that shares its
        /// UCID.
        /// </summary>
        private void CPR(LFS_External.InSim.Packets.IS_CPR CPR)
        {
            foreach (clsConnection con in Connections)
            {
                if (con.UniqueID == CPR.UCID)
                {
                    con.PlayerName = CPR.PName;
                }
            }

            foreach (clsPlayer ply in this.Players)
            {
                if (ply.UniqueID == CPR.UCID)
                {
                    ply.PlayerName = CPR.PName;
                    ply.Plate = CPR.Plate;
                }
            }
        }

        private void PLL(LFS_External.InSim.Packets.IS_PLL PLL)
        {
            RemoveFromPlayersList(PLL);
        }

        private void TOC(LFS_External.InSim.Packets.IS_TOC TOC)
        {
            // A take-over keeps the car's PLID but hands it to another connection, so the player's
            // UniqueID is repointed to NewUCID.
            Players[GetPlyIdx(TOC.PLID)].UniqueID = TOC.NewUCID;
            Players[GetPlyIdx(TOC.PLID)].PlayerID = TOC.PLID;
        }
    }
}
