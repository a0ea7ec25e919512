using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelnoLor.Tests
{
    /// <summary>
    /// The main window, started as Main starts it, in a scratch working folder whose radios/
    /// folder holds the stand-in's radio files. The window runs on the test's thread, which pumps
    /// messages while it waits; dialogs and message boxes are answered from a timer.
    /// </summary>
    public sealed class Bench : IDisposable
    {
        public static readonly string Output = Path.GetDirectoryName(typeof(Bench).Assembly.Location);
        public static readonly byte[] Sample = File.ReadAllBytes(Path.Combine(Output, "sample-radio.bin"));

        public readonly string Folder;
        public readonly Form1 Window;
        private readonly System.Windows.Forms.Timer m_Guard = new System.Windows.Forms.Timer { Interval = 100 };
        private readonly Dictionary<Form, DateTime> m_Modal = new Dictionary<Form, DateTime>();
        private readonly List<string> m_LeftOpen = new List<string>();

        static Bench()
        {
            Application.EnableVisualStyles();
        }

        public Bench(params string[] Radios)
        {
            Folder = Path.Combine(Path.GetTempPath(), "pelnolor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "radios"));
            foreach (string Name in Radios)
                Plug(Name);
            Directory.SetCurrentDirectory(Folder);

            // A box left open past its time fails the test instead of hanging the run
            m_Guard.Tick += (s, e) =>
            {
                foreach (Form Dialog in OpenForms().Where(f => f != Window && f.Modal && f.Visible))
                {
                    if (!m_Modal.ContainsKey(Dialog))
                        m_Modal[Dialog] = DateTime.Now;
                    else if (DateTime.Now - m_Modal[Dialog] > TimeSpan.FromSeconds(8) && !m_LeftOpen.Contains(Dialog.Text))
                    {
                        m_LeftOpen.Add(Dialog.Text);
                        Dialog.BeginInvoke(new Action(Dialog.Close));
                    }
                }
            };
            m_Guard.Start();

            Window = new Form1();
            Window.Show();
            Assert.True(WaitFor(() => Window.MainMenuStrip.Items.Count == 4), "menus not built");
        }

        public string RadioPath(string Name)
        {
            return Path.Combine(Folder, "radios", Name);
        }

        public void Plug(string Name, byte[] Image = null)
        {
            File.WriteAllBytes(RadioPath(Name), Image ?? Sample);
        }

        public void Unplug(string Name)
        {
            File.Delete(RadioPath(Name));
        }

        public string Status
        {
            get { return Window.Controls.OfType<StatusStrip>().Single().Items[0].Text; }
        }

        public List<string> Lines
        {
            get { return Window.Controls.OfType<ListBox>().Single().Items.Cast<object>().Select(i => i.ToString().Trim()).ToList(); }
        }

        public Button StopButton
        {
            get { return Window.Controls.OfType<Button>().Single(); }
        }

        public ToolStripDropDownButton Menu(string Name)
        {
            return Window.MainMenuStrip.Items.OfType<ToolStripDropDownButton>().Single(m => m.Text == "&" + Name);
        }

        /// <summary>
        /// Opens the menu through its button as a click does (the Devices menu is rebuilt on
        /// opening) and lists it.
        /// </summary>
        public List<ToolStripItem> Items(string MenuName)
        {
            ToolStripDropDownButton Button = Menu(MenuName);
            Button.ShowDropDown();
            List<ToolStripItem> Found = Button.DropDownItems.Cast<ToolStripItem>().ToList();
            Button.HideDropDown();
            return Found;
        }

        public void Choose(string MenuName, string Item)
        {
            Items(MenuName).Single(i => i.Text == Item).PerformClick();
        }

        /// <summary>
        /// Selects the radio, then runs the test and waits for the line.
        /// </summary>
        public void Run(string Test, string Expected, string Radio = "MELRORIAUsb0")
        {
            Choose("Devices", Radio);
            Choose("Tests", Test);
            Assert.True(Shows(Expected), Test + ": no line with \"" + Expected + "\" in:\n" + string.Join("\n", Lines));
        }

        public bool WaitFor(Func<bool> Condition, int Milliseconds = 5000)
        {
            DateTime End = DateTime.Now.AddMilliseconds(Milliseconds);
            while (!Condition())
            {
                if (DateTime.Now > End)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public bool Shows(string Text, int Milliseconds = 5000)
        {
            return WaitFor(() => Lines.Any(l => l.Contains(Text)), Milliseconds);
        }

        public int SamplesTaken()
        {
            string Line = Lines.FirstOrDefault(l => l.StartsWith("Samples Taken:"));
            int Count;
            return (Line != null && int.TryParse(Line.Substring(14), out Count)) ? Count : 0;
        }

        /// <summary>
        /// Acts on the next form with this title once it shows, on the form's own thread.
        /// </summary>
        public void Answer(string Title, Action<Form> Act)
        {
            System.Windows.Forms.Timer Timer = new System.Windows.Forms.Timer { Interval = 50 };
            Timer.Tick += (s, e) =>
            {
                Form Dialog = OpenForms().FirstOrDefault(f => f.Text == Title && f.Visible);
                if (Dialog == null)
                    return;
                Timer.Dispose();
                Dialog.BeginInvoke(Act, Dialog);
            };
            Timer.Start();
        }

        /// <summary>
        /// Types the values into the dialog's text boxes in tab order and presses OK.
        /// </summary>
        public static Action<Form> Fill(params string[] Values)
        {
            return Dialog =>
            {
                List<TextBox> Boxes = Dialog.Controls.OfType<TextBox>().OrderBy(b => b.TabIndex).ToList();
                for (int i = 0; i < Values.Length; i++)
                    Boxes[i].Text = Values[i];
                ((Button) Dialog.AcceptButton).PerformClick();
            };
        }

        public static void Cancel(Form Dialog)
        {
            ((Button) Dialog.CancelButton).PerformClick();
        }

        /// <summary>
        /// Answers the next error box: its text goes to the list, then it is closed.
        /// </summary>
        public void AnswerBox(List<string> Texts)
        {
            Answer("Error", Box =>
            {
                Texts.Add(string.Join(" ", Box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(string)).Select(f => (string) f.GetValue(Box))));
                Box.Close();
            });
        }

        private static List<Form> OpenForms()
        {
            try
            {
                return Application.OpenForms.Cast<Form>().ToList();
            }
            catch (InvalidOperationException)
            {
                return new List<Form>();
            }
        }

        public void Dispose()
        {
            m_Guard.Dispose();
            Window.Close();
            Window.Dispose();
            Application.DoEvents();
            Directory.SetCurrentDirectory(Output);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
            Assert.Empty(m_LeftOpen);
        }
    }
}
