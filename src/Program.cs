/*
 * Starts the car restrictor form as the application's window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace LFSRestrictions
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new LFSCarRestrictor());
        }
    }
}
