using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace HyperROM2XML.Tests
{
    /// <summary>
    /// Builds and shows the real frmMain as Program.Main does, and reaches its private controls and
    /// handlers through reflection. Message boxes block, so every box the form shows, on the UI
    /// thread or on the copy worker, is answered with Answer and its text kept in Boxes.
    /// </summary>
    internal sealed class FormDriver : IDisposable
    {
        public const string TestKey = @"SOFTWARE\HYPERROM2XML_TESTS";
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public readonly frmMain Form = new frmMain();
        public readonly List<string> Boxes = new List<string>();
        public DialogResult Answer = DialogResult.OK;
        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer();

        public FormDriver()
        {
            this.Form.SubKey = TestKey;
            this.answerer.Interval = 50;
            this.answerer.Tick += delegate { this.AnswerBoxes(); };
            this.answerer.Start();
            this.Form.Show();
        }

        /// <summary>Points the settings of every form at the tests' own key, and empties it.</summary>
        public static void ClearSettings()
        {
            using (frmMain form = new frmMain())
            {
                form.SubKey = TestKey;
            }
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
        }

        public T Control<T>(string name) where T : Control
        {
            return (T)typeof(frmMain).GetField(name, Members).GetValue(this.Form);
        }

        public void Click(string handler)
        {
            typeof(frmMain).GetMethod(handler, Members).Invoke(this.Form, new object[] { this.Form, EventArgs.Empty });
        }

        /// <summary>Pumps the UI thread until the condition holds, for at most a minute.</summary>
        public void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromMinutes(1))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void AnswerBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
            {
                if (box.GetType().Name != "MessageBoxForm" || !box.IsHandleCreated || box.Tag != null)
                {
                    continue;
                }
                DialogResult answer = this.Answer;
                box.Tag = answer;
                this.Boxes.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", Members).GetValue(box));
                box.BeginInvoke((MethodInvoker)delegate { box.DialogResult = answer; });
            }
        }

        public void Dispose()
        {
            this.answerer.Dispose();
            this.Form.Dispose();
        }
    }
}
