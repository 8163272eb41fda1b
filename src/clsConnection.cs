/*
 * Holds one connection's ID, names, admin byte and flags.
 */
namespace LFSRestrictions
{
    public class clsConnection
    {
        public byte UniqueID;
        public string Username;
        public string PlayerName;
        public byte IsAdmin;
        public byte Flags;
    }
}
