/*
 * Holds one player's car, setup and tyre fields. UniqueID ties the player to a clsConnection.
 */
namespace LFSRestrictions
{
    public class clsPlayer
    {
        /// <summary>
        /// Each value is a single bit, so one byte can hold several of them together.
        /// </summary>
        public enum enuPType : byte
        {
            Female = 1,
            AI = 2,
            Remote = 4
        }

        public byte PlayerID;
        public byte UniqueID;
        public string PlayerName;
        public string CarName;
        public byte AddedMass;
        public byte IntakeRestriction;
        public ushort Flags;
        public byte Passengers;
        public string Plate;
        public enuPType PlayerType;
        public string SkinName;
        public byte Tyre_FL;
        public byte Tyre_FR;
        public byte Tyre_RL;
        public byte Tyre_RR;
    }
}
