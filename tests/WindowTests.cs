/*
 * Drives the main window the way a user does and runs the tests from its own entry point. Main
 * hands the arguments to the in-process xUnit console runner and waits briefly before returning,
 * and test collections run one at a time. One test puts a fake browser script first on PATH and
 * raises the link's click through reflection. Another opens the window, answers each file dialog
 * and message box from a timer, then checks the saved XML and the form's private word tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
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
        // The script carries the browser's name and writes its arguments to a file named opened,
        // so the test can read which address was passed.
        File.WriteAllText(browser, "#!/bin/sh\necho \"$@\" > \"" + dir + "/opened\"\n");
        System.Diagnostics.Process.Start("chmod", "+x " + browser).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // Putting the directory first makes this script be found before any other browser; the
        // finally block restores PATH even when the assert fails.
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        try
        {
            using (Form1 form = new Form1())
            {
                LinkLabel link = (LinkLabel)form.Controls["linkLabel1"];
                // OnLinkClicked is not public, so reflection calls it to raise LinkClicked as a
                // real click would.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            }
            string opened = Path.Combine(dir, "opened");
            // The script runs as its own process, so the file is polled up to 50 times at 100 ms,
            // about five seconds.
            for (int i = 0; i < 50 && !File.Exists(opened); i++)
                Thread.Sleep(100);
            Assert.Equal("http://research.example/people/sporter/ESpotter", File.ReadAllText(opened).Trim());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public void RunESpotterSavesThePickedFilesToOneXmlFile()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "page.html"), "<p>Sam Porter works on the Semantic Web.</p>");
        File.WriteAllText(Path.Combine(dir, "notes.txt"), "Example Lab, 12 March 2005");
        File.WriteAllText(Path.Combine(dir, "empty.txt"), "");
        string saved = Path.Combine(dir, "out.xml");

        // Answers go in dialog order: the open dialog takes all three quoted paths at once, then
        // the save dialog takes the XML path.
        Form1 form = PressRunESpotter("\"" + dir + "/page.html\" \"" + dir + "/notes.txt\" \"" + dir + "/empty.txt\"", saved);

        XmlDocument xml = new XmlDocument();
        xml.Load(saved);
        XmlNodeList documents = xml.DocumentElement.SelectNodes("Document");
        Assert.Equal(3, documents.Count);
        Assert.Equal(dir + "/page.html", documents[0]["has-url"].InnerText);
        // The size is a token count, not a character length, and pos is a token index: here 9
        // tokens, the person at 1 and the research term at 6.
        Assert.Equal("9", documents[0]["has-document-size"].InnerText);
        XmlElement person = (XmlElement)documents[0].SelectSingleNode("mentions-person/instance");
        Assert.Equal("Sam Porter", person.GetAttribute("content"));
        Assert.Equal("1", person.GetAttribute("pos"));
        XmlElement research = (XmlElement)documents[0].SelectSingleNode("mentions-research-area/instance");
        Assert.Equal("semantic web", research.GetAttribute("content"));
        Assert.Equal("6", research.GetAttribute("pos"));
        Assert.Equal("Semantic Web", research.GetAttribute("alias"));
        Assert.Equal("Example Lab", documents[1].SelectSingleNode("mentions-organization/instance/@content").Value);
        Assert.Equal("2", documents[1].SelectSingleNode("mentions-date/instance/@pos").Value);
        // An empty file still gets a Document, with size 0 and only its three fixed children.
        Assert.Equal("0", documents[2]["has-document-size"].InnerText);
        Assert.Equal(3, documents[2].ChildNodes.Count);

        // each word and entity of the word tables has the weight table that constructHAL reads
        BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
        Hashtable weights = (Hashtable)typeof(Form1).GetField("wordHT", field).GetValue(form);
        foreach (Hashtable words in ((Hashtable)typeof(Form1).GetField("wordIDToWordPageHT", field).GetValue(form)).Values)
            foreach (string word in words.Values)
                Assert.True(weights.Contains(word), word);
    }

    // Presses "Run ESpotter!" as a user does: each file dialog gets the next answer typed into its
    // file name box and confirmed, and each message box gets OK.
    static Form1 PressRunESpotter(params string[] answers)
    {
        Queue<string> queue = new Queue<string>(answers);
        using (Form1 form = new Form1())
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
        {
            form.Show();
            timer.Interval = 200;
            // The modal dialog's message loop keeps this timer firing; each tick answers the first
            // open form that is not the main window.
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms)
                {
                    if (dialog != form)
                    {
                        Answer(dialog, queue);
                        break;
                    }
                }
            };
            timer.Start();
            ((Button)form.Controls["button1"]).PerformClick();
            return form;
        }
    }

    static void Answer(Form dialog, Queue<string> answers)
    {
        // Editable combo boxes are taken as the file name box, and each one found takes the next
        // answer from the queue.
        foreach (Control control in AllControls(dialog))
            if (control is ComboBox && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown)
                control.Text = answers.Dequeue();
        // Confirmation comes after filling and is matched by button text; message boxes have no
        // such combo box and only get OK pressed.
        foreach (Control control in AllControls(dialog))
            if (control is Button && (control.Text == "Open" || control.Text == "Save" || control.Text == "OK"))
                ((Button)control).PerformClick();
    }

    /// <summary>
    /// Depth-first, parent before children, so controls nested in panels are found too.
    /// </summary>
    static List<Control> AllControls(Control parent)
    {
        List<Control> controls = new List<Control>();
        foreach (Control child in parent.Controls)
        {
            controls.Add(child);
            controls.AddRange(AllControls(child));
        }
        return controls;
    }
}
