using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ML2Mini.Tests
{
    /// <summary>Runs test code on one UI thread, answering the dialogs that it opens and keeping their texts.</summary>
    internal static class Ui
    {
        private static Control host;
        private static Queue<DialogResult> pending = new Queue<DialogResult>();
        private static Func<string, bool> ticks;

        static Ui()
        {
            ResourceStrings.StringTable.MakeReady();
            ServiceAPILib.CoLogHelperClass.Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ML2Mini.Tests");
        }

        // The one UI thread of all tests, started at first use, with its message loop
        private static Control Host()
        {
            if (host != null) return host;
            var ready = new ManualResetEvent(false);
            Control created = null;
            var thread = new Thread(() =>
            {
                created = new Control();
                created.CreateControl();
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) => AnswerDialogs();
                timer.Start();
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return host = created;
        }

        /// <summary>Texts of the dialogs answered so far (their message, or their title where they have none).</summary>
        public static readonly List<string> Dialogs = new List<string>();

        // Answers each open dialog with the next answer (OK when none is left), check-lists after ticking their items
        private static void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Tag != Waiting).ToList())
            {
                // a file dialog is left to fill its view first: closing it meanwhile can deadlock Mono's
                if (form.GetType().FullName.Contains("CommonDialog") && (form.Tag == null || (DateTime)form.Tag > DateTime.Now))
                {
                    if (form.Tag == null) form.Tag = DateTime.Now.AddMilliseconds(1000);
                    continue;
                }
                var list = form.Controls.OfType<ListView>().FirstOrDefault();
                if (list != null && ticks != null)
                    foreach (ListViewItem item in list.Items) item.Checked = ticks(item.Text);
                Dialogs.Add(MessageOf(form));
                var accept = form.AcceptButton as Button;
                if (accept != null && form.Tag != null && (pending.Count == 0 || pending.Peek() == DialogResult.OK))
                {
                    if (pending.Count > 0) pending.Dequeue();
                    accept.PerformClick();
                    continue;
                }
                form.DialogResult = pending.Count > 0 ? pending.Dequeue() : DialogResult.OK;
            }
        }

        /// <summary>Runs the action on the UI thread; each dialog that opens meanwhile is answered with the next answer
        /// (OK when none is left), check-list dialogs after their items are ticked by <paramref name="check"/>.</summary>
        public static void Run(Action action, DialogResult[] answers = null, Func<string, bool> check = null)
        {
            Exception failure = null;
            Host().Invoke(new MethodInvoker(() =>
            {
                pending = new Queue<DialogResult>(answers ?? new DialogResult[0]);
                ticks = check;
                Dialogs.Clear();
                try { action(); }
                catch (Exception e) { failure = e; }
            }));
            if (failure != null) throw new Exception("UI code failed", failure);
        }

        /// <summary>Runs the action on a shown main window, disconnecting what it leaves connected.</summary>
        public static void WithForm(Action<ML2Mini> action, DialogResult[] answers = null, Func<string, bool> check = null)
        {
            Run(() =>
            {
                using (var form = new ML2Mini())
                {
                    form.Show();
                    try { action(form); }
                    finally { if (Get<object>(form, "connectionControl") != null) Call(form, "Disconnect"); }
                }
            }, answers, check);
        }

        /// <summary>Lets the UI thread handle its messages until the condition holds.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            using (var waiter = new Form { Tag = Waiting, ShowInTaskbar = false, Opacity = 0, Size = new System.Drawing.Size(1, 1) })
            using (var timer = new System.Windows.Forms.Timer { Interval = 10 })
            {
                timer.Tick += (s, e) => { if (condition() || DateTime.Now > end) waiter.Close(); };
                timer.Start();
                if (!condition()) waiter.ShowDialog();
            }
            return condition();
        }

        private static readonly object Waiting = new object();

        private static string MessageOf(Form form)
        {
            foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.FieldType == typeof(string) && field.Name.Contains("text") && field.GetValue(form) != null)
                    return (string)field.GetValue(form);
            return form.Text;
        }

        public static T Get<T>(object target, string name)
        {
            return (T)Find(target.GetType(), name, out FieldInfo field).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            Find(target.GetType(), name, out FieldInfo field).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            try { return method.Invoke(target is Type ? null : target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private static FieldInfo Find(Type type, string name, out FieldInfo field)
        {
            for (field = null; field == null && type != null; type = type.BaseType)
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            return field;
        }
    }
}
