using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using APP.Utility;
using Xunit;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APP.Tests;

/// <summary>Starts the backend stand-in (stubs/Backend) at the address that App.config names.</summary>
public sealed class Backend : IDisposable
{
    private readonly Process _process = Process.Start("dotnet", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/Backend/bin/Debug/net10.0/Backend.dll") + " --urls " + BackendComms.BaseUrl.TrimEnd('/'));

    public Backend()
    {
        for (var i = 0; i < 100 && BackendComms.GetSeason().Result == null; i++)
        {
            Thread.Sleep(200);
        }
    }

    public void Dispose() => _process.Kill();
}

internal static class Ui
{
    // Mono's WinForms serves only the thread that first used it, so every test runs on this one.
    private static readonly BlockingCollection<Action> Work = new();
    private static readonly HashSet<Form> Seen = new();
    private static List<string> _errors = new();
    private static Action<Form>? _dialog;

    static Ui()
    {
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // Closes each message box, so that no test hangs on one, and hands each other modal window to _dialog.
            var timer = new Timer() { Interval = 50, Enabled = true };
            timer.Tick += (_, _) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && Seen.Add(f)).ToList())
                {
                    if (form.Text != "FEHLER")
                    {
                        _dialog?.Invoke(form);
                        continue;
                    }
                    // Mono's message box keeps its text in this field.
                    _errors.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form));
                    form.Close();
                }
            };
            foreach (Action action in Work.GetConsumingEnumerable())
            {
                action();
            }
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    /// <summary>Runs the body on the UI thread, as Program.Main runs the app.</summary>
    public static void Run(Action body)
    {
        Exception? error = null;
        using var done = new ManualResetEventSlim();
        Work.Add(() =>
        {
            _errors = new List<string>();
            _dialog = null;
            try
            {
                body();
            }
            catch (Exception e)
            {
                error = e;
            }
            done.Set();
        });
        done.Wait();
        if (error != null)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>Handles the window's events until done is true.</summary>
    public static void Until(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Runs an async call off the UI thread, whose context would wait for it.</summary>
    public static T Off<T>(Func<Task<T>> call) => Task.Run(call).Result;

    public static T Get<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    public static ToolStripItem Menu(Form form, string name) => Get<MenuStrip>(form, "menuStrip").Items[name];

    /// <summary>
    /// Hands each modal window but message boxes to dialog; returns the texts of the test's message boxes.
    /// </summary>
    public static List<string> Dialogs(Action<Form>? dialog = null)
    {
        _dialog = dialog;
        return _errors;
    }
}
