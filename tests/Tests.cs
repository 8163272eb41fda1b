using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LFSHost;
using LFSRestrictions;
using Xunit;
using Xunit.Priority;

// One form and one stand-in for all: the InSim events are static, so every form answers every packet.
[TestCaseOrderer(PriorityOrderer.Name, PriorityOrderer.Assembly), DefaultPriority(0)]
public class Tests
{
    static readonly StringWriter Output = new StringWriter();
    /// <summary>
    /// Host writes from its accept thread while tests read, so writes go through a synchronized
    /// wrapper.
    /// </summary>
    static readonly TextWriter Writer = TextWriter.Synchronized(Output);
    /// <summary>
    /// Port 0 lets the system pick a free port, which is read back through Host.Port.
    /// </summary>
    static readonly Host Host = new Host(0, Writer);
    static readonly Thread UI;
    static readonly LFSCarRestrictor Form;

    static Tests()
    {
        File.WriteAllText("Restrictions.txt", "IP=127.0.0.1\nInSimPort=" + Host.Port + "\nPassword=pw\nName=Restrictor\nXRT Weight=40\nXRT Intake=0\nFZR Weight=0\nFZR Intake=20\nRB4 Weight=30\n");
        LFSCarRestrictor form = null;
        // Application.Run blocks, so the form runs on its own thread and the closure hands it
        // back.
        UI = new Thread(delegate() { Application.Run(form = new LFSCarRestrictor()); });
        UI.Start();
        // Form is only taken once the form has announced itself, by which time the closure
        // variable is set.
        WaitFor("running!");
        Form = form;
    }

    static string Text()
    {
        // Locking Writer takes the same lock as the synchronized wrapper's writes, so a read never
        // overlaps a write.
        lock (Writer) return Output.ToString();
    }

    // Sends the lines through the stand-in, then waits until what it received contains the text.
    static void WaitFor(string text, params string[] lines)
    {
        foreach (string line in lines) Host.Send(line);
        // The log is polled up to 100 times at 50 ms, about 5 seconds, before the assertion fails.
        for (int i = 0; i < 100 && !Text().Contains(text); i++) Thread.Sleep(50);
        Assert.Contains(text, Text());
    }

    [Fact]
    public void StartAnnouncesItself()
    {
        // The start of the log is checked, so this holds whichever test runs first. Flags=40 is
        // ISF_MSO_COLS 8 plus ISF_MCI 32, and SubT 14 then 13 asks for players and then
        // connections.
        Assert.StartsWith("program connected\nIS_ISI Admin=pw IName=InSim Prefix=! Interval=1000 Flags=40\nIS_TINY SubT=14\nIS_TINY SubT=13\nIS_MST /msg IP: 127.0.0.1\nIS_MST /msg InSimPort: " + Host.Port + "\nIS_MST /msg Restrictor running!\n", Text());
    }

    [Fact]
    public void RestrictedCarIsSentToSpectate()
    {
        // Ike's spectate line is the marker. Cal's XRT has 0 kg against a 40 kg limit, and Dee's
        // FZR has 0% against 20%.
        WaitFor("IS_MST /spec Ike", "npl 1 3 Cal XRT 0 0", "npl 2 4 Dee FZR 0 0", "npl 3 3 Ike RB4 0 0");
        Assert.Contains("IS_MST /msg Cal^2 XRT weight restrict 40 kg.\nIS_MST /spec Cal\nIS_MST /msg Dee^2 FZR intake restrict 20%\n", Text());
    }

    [Fact]
    public void CarWithinItsLimitsStays()
    {
        // Eve's 40 kg meets XRT's 40, and Fay's 20% meets FZR's 20, so neither name may appear.
        WaitFor("IS_MST /spec Gus", "npl 5 5 Eve XRT 40 0", "npl 6 6 Fay FZR 50 20", "npl 7 7 Gus XRT 0 0");
        Assert.DoesNotContain("Eve", Text());
        Assert.DoesNotContain("Fay", Text());
    }

    [Fact]
    public void WtfEarnsDriveThrough()
    {
        WaitFor("IS_MST /p_dt gil", "ncn 8 gil Gil", "mso 8 Gil : wtf");
        Assert.Contains("IS_MST /msg Gil... ^2Have a Drive-Through\n", Text());
    }

    [Fact]
    public void CleanChatEarnsNothing()
    {
        WaitFor("IS_MST /p_dt hal", "ncn 9 hal Hal", "mso 9 Hal : why?", "mso 9 Hal : WTF");
        // "why?" earns nothing and "WTF" earns one drive-through, so exactly one such line is
        // expected.
        Assert.Single(Text().Split('\n'), "IS_MST /p_dt hal");
    }

    [Fact]
    public void ConnectionsAndPlayersAreTracked()
    {
        WaitFor("IS_MST /msg Benny...", "ncn 10 ann Ann", "ncn 11 ben Ben", "cpr 11 Benny X", "npl 20 10 Ann FZR 0 20", "npl 21 11 Benny FZR 0 20", "toc 21 11 10", "mso 11 Benny : wtf");
        // Ben joined right after Ann and player 21 right after player 20, so each index is one
        // past the other's.
        int conn = Form.GetConnIdx(11), ply = Form.GetPlyIdx(21);
        Assert.Equal(Form.GetConnIdx(10) + 1, conn);
        Assert.Equal(Form.GetPlyIdx(20) + 1, ply);
        List<clsPlayer> players = (List<clsPlayer>)typeof(LFSCarRestrictor).GetField("Players", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        // After the TOC, player 21 belongs to connection 10.
        Assert.Equal(10, players[ply].UniqueID);

        // Removing connection 10 and player 20 shifts the later entries down by one. The rename to
        // Bert marks when all of it is handled.
        WaitFor("IS_MST /msg Bert...", "cnl 10", "pll 20", "cpr 11 Bert X", "mso 11 Bert : wtf");
        Assert.Equal(conn - 1, Form.GetConnIdx(11));
        Assert.Equal(ply - 1, Form.GetPlyIdx(21));
    }

    /// <summary>
    /// Priority 1 runs this after the default-priority tests, since it ends the shared form.
    /// </summary>
    [Fact, Priority(1)]
    public void CloseEndsConnectionAndProgram()
    {
        // The click must run on the UI thread, so it goes through Invoke.
        Form.Invoke(new MethodInvoker(((Button)Form.Controls["btnClose"]).PerformClick));
        WaitFor("connection closed");
        // Closing the form must end Application.Run, letting the UI thread finish within 5
        // seconds.
        Assert.True(UI.Join(5000));

        // A form whose start failed holds no InSim: Close must not throw.
        typeof(LFSCarRestrictor).GetMethod("btnClose_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new LFSCarRestrictor(), new object[2]);
    }

    [Fact]
    public void ConfigSavesAndLoads()
    {
        Config cfg = new Config();
        cfg.Set("s", "old");
        // A second Set replaces the first, and a value holding '=' must survive the round trip.
        cfg.Set("s", "te=xt");
        cfg.Set("i", -5);
        cfg.Set("u", (ushort)7);
        cfg.Set("b", true);
        cfg.Save("config.txt");
        // A line without '=' must be passed over when loading.
        File.AppendAllText("config.txt", "no pair\n");

        cfg = new Config("config.txt");
        Assert.Equal("te=xt", cfg.GetString("s"));
        Assert.Equal(-5, cfg.GetInt32("i"));
        Assert.Equal(7, cfg.GetUShort("u"));
        Assert.True(cfg.GetBool("b"));
    }
}
