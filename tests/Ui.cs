/*
 * Runs each test body on one background STA thread and answers, from a per-run script, the modal
 * dialogs the body opens there. The static constructor, run on first use, refuses a home folder
 * outside /tmp/, empties it and starts the thread that drains the work queue. Run posts the body
 * to that queue, where a 50 ms Windows Forms timer hands each newly shown modal form the next
 * scripted answer and records its message text. Messages and answers are shared statics, so tests
 * run one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs test bodies on one UI thread and answers the modal dialogs they open (message boxes,
/// input boxes, file dialogs) from a script, recording each message box text.
/// </summary>
static class Ui
{
    public static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    public static readonly List<string> Messages = new List<string>();
    private static readonly Queue<Action<Form>> answers = new Queue<Action<Form>>();
    private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Ui()
    {
        // the test home comes from tests.runsettings; nothing of a real user's is touched
        if (!Home.StartsWith("/tmp/")) throw new InvalidOperationException("tests need tests.runsettings");
        Directory.CreateDirectory(Home);
        // Every file and folder left in the test home by an earlier run is removed once, when the
        // class is first used.
        foreach (string d in Directory.GetDirectories(Home)) Directory.Delete(d, true);
        foreach (string f in Directory.GetFiles(Home)) System.IO.File.Delete(f);
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        // The thread never ends on its own; being a background thread lets the process exit while
        // it waits for work, and STA is what Windows Forms dialogs require.
        var t = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
        t.IsBackground = true;
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
    }

    public static string Temp(string name)
    {
        // Only the work folder is created; a subfolder inside name, such as cfg in
        // cfg/measureAppCfg.xml, is left to the caller.
        string dir = Path.Combine(Home, "work");
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, name);
    }

    /// <summary>runs body on the UI thread; each modal dialog it opens takes the next answer</summary>
    public static void Run(Action body, params Action<Form>[] script)
    {
        Exception error = null;
        var done = new ManualResetEventSlim();
        work.Add(() =>
        {
            Messages.Clear();
            answers.Clear();
            foreach (var a in script) answers.Enqueue(a);
            var handled = new Dictionary<Form, DateTime>();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Copied first because setting DialogResult below closes a form and changes
                // Application.OpenForms.
                var open = new List<Form>();
                foreach (Form f in Application.OpenForms) open.Add(f);
                foreach (Form f in open)
                {
                    if (!f.Modal || !f.Visible) continue;
                    if (handled.ContainsKey(f))
                    {
                        // an answer that did not close its dialog must not hang the test run
                        if (DateTime.Now - handled[f] > TimeSpan.FromSeconds(5)) { Messages.Add("DIALOG '" + f.Text + "' STUCK"); handled[f] = DateTime.MaxValue; f.DialogResult = DialogResult.Cancel; }
                        continue;
                    }
                    // Removing the entry once the form hides lets the same form instance, if shown
                    // again, count as a new dialog and take the next answer.
                    handled[f] = DateTime.Now;
                    Form shown = f;
                    EventHandler hidden = null;
                    hidden = (o, a) => { if (!shown.Visible) { handled.Remove(shown); shown.VisibleChanged -= hidden; } };
                    f.VisibleChanged += hidden;
                    // Only forms that declare a private msgbox_text field have their text
                    // recorded.
                    var field = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field != null) Messages.Add((string)field.GetValue(f));
                    // With the script used up the answer is null, and the catch below logs NOT
                    // ANSWERED and cancels the dialog.
                    Action<Form> answer = answers.Count > 0 ? answers.Dequeue() : null;
                    // answered after the tick returns: an answer may open the next dialog
                    f.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            if (answer == null) throw new Exception("unexpected");
                            answer(f);
                        }
                        catch (Exception ex) { Messages.Add("DIALOG '" + f.Text + "' NOT ANSWERED: " + ex.Message); f.DialogResult = DialogResult.Cancel; }
                    }));
                }
            };
            timer.Start();
            try { body(); }
            catch (Exception ex) { error = ex; }
            finally { timer.Stop(); timer.Dispose(); done.Set(); }
        });
        if (!done.Wait(TimeSpan.FromSeconds(90))) throw new TimeoutException("UI body did not finish; messages: " + string.Join(" | ", Messages));
        if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        // Leftover answers mean fewer dialogs opened than the script expected, which fails the
        // test even when the body succeeded.
        if (answers.Count > 0) throw new Exception(answers.Count + " scripted answers unused; messages: " + string.Join(" | ", Messages));
    }

    public static Action<Form> Ok = f => f.DialogResult = DialogResult.OK;
    public static Action<Form> Yes = f => f.DialogResult = DialogResult.Yes;
    public static Action<Form> No = f => f.DialogResult = DialogResult.No;
    public static Action<Form> Cancel = f => f.DialogResult = DialogResult.Cancel;

    /// <summary>types text into the dialog's first text box and confirms it</summary>
    public static Action<Form> Type(string text)
    {
        return f => { Find<TextBox>(f).Text = text; f.DialogResult = DialogResult.OK; };
    }

    /// <summary>clicks the dialog's button with this text</summary>
    public static Action<Form> Click(string text)
    {
        return f => { foreach (Button b in All<Button>(f)) if (b.Text == text) { b.PerformClick(); return; } throw new Exception("no button " + text); };
    }

    /// <summary>picks a file in an open or save file dialog</summary>
    public static Action<Form> File(string path)
    {
        return f =>
        {
            foreach (ComboBox c in All<ComboBox>(f))
                if (c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox)) { c.Text = path; break; }
            foreach (Button b in All<Button>(f))
                if (b.Text == "Open" || b.Text == "Save") { b.PerformClick(); return; }
            throw new Exception("not a file dialog");
        };
    }

    public static T Find<T>(Control c) where T : Control
    {
        foreach (T t in All<T>(c)) return t;
        return null;
    }

    /// <summary>
    /// Depth-first: each control is listed before its own descendants, so Find returns the first
    /// match in that order.
    /// </summary>
    public static List<T> All<T>(Control c) where T : Control
    {
        var found = new List<T>();
        foreach (Control x in c.Controls)
        {
            if (x is T) found.Add((T)x);
            found.AddRange(All<T>(x));
        }
        return found;
    }

    public static object Get(object o, string field)
    {
        // Only fields found on the object's runtime type are seen; a private field declared in a
        // base class is not found, and GetValue then fails.
        return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
    }

    public static object Call(object o, string method, params object[] args)
    {
        // Walks up the base types because DeclaredOnly lists each type's own methods; the first
        // with a matching name and parameter count is invoked, without checking argument types.
        for (Type t = o.GetType(); t != null; t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                if (m.Name == method && m.GetParameters().Length == args.Length) return m.Invoke(o, args);
        throw new MissingMethodException(o.GetType().Name, method);
    }
}
