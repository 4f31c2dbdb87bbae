using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TableEditor;
using Xunit;

// Windows Forms under Mono wants one window made at a time
[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]

public static class Program
{
    public static int Main(string[] args)
    {
        int result = Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult();
        // The runner's last work, a timed check on the thread pool, must have started before Mono
        // shuts down, which aborts a thread that is still starting it (SIGABRT).
        Thread.Sleep(200);
        return result;
    }
}

public class WindowTests
{
    [Fact]
    public void WindowOpensWithItsIcon()
    {
        using (Form1 form = new Form1())
        {
            Assert.Equal("ESpotter v1.0", form.Text);
            Assert.Equal(16, form.Icon.Width);
        }
    }

    [Fact]
    public void LinkStartsTheBrowserWithItsAddress()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string browser = Path.Combine(dir, "IExplore.exe");
        File.WriteAllText(browser, "#!/bin/sh\necho \"$@\" > \"" + dir + "/opened\"\n");
        System.Diagnostics.Process.Start("chmod", "+x " + browser).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        try
        {
            using (Form1 form = new Form1())
            {
                LinkLabel link = (LinkLabel)form.Controls["linkLabel1"];
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            }
            string opened = Path.Combine(dir, "opened");
            for (int i = 0; i < 50 && !File.Exists(opened); i++)
                Thread.Sleep(100);
            Assert.Equal("http://research.example/people/sporter/ESpotter", File.ReadAllText(opened).Trim());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
