using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CallaviaEditor.Tests
{
    /// <summary>
    /// One UI thread with a message loop for every test: the editor is built, shown and driven on it,
    /// as the program does, while the protocol's own threads call back into it.
    /// </summary>
    static class Ui
    {
        static Control Dispatcher;
        public static readonly List<Exception> Unhandled = new List<Exception>();

        static void Start()
        {
            // Callers hold the Unhandled lock around Start, so only one UI thread is ever created.
            if (Dispatcher != null)
                return;
            ManualResetEvent Ready = new ManualResetEvent(false);
            Thread UiThread = new Thread(() =>
            {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                // Exceptions on the UI thread are collected instead of ending the message loop.
                Application.ThreadException += (s, e) => { lock (Unhandled) Unhandled.Add(e.Exception); };
                Control Created = new Control();
                // Reading Handle creates the window on this thread. Invoke and BeginInvoke need a
                // handle and run on the thread that made it.
                IntPtr Handle = Created.Handle;
                Dispatcher = Created;
                // Ready is set only after Dispatcher is assigned, so no caller sees it null.
                Ready.Set();
                Application.Run();
            });
            // The thread is background so an endless loop does not hold the test host open, and
            // STA as WinForms windows and dialogs require.
            UiThread.IsBackground = true;
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.Start();
            Ready.WaitOne();
        }

        public static T Run<T>(Func<T> Action)
        {
            lock (Unhandled) Start();
            // Invoke blocks until the action has run and rethrows its exception on the caller.
            return (T)Dispatcher.Invoke(Action);
        }

        public static void Run(Action Action)
        {
            lock (Unhandled) Start();
            Dispatcher.Invoke(Action);
        }

        public static void Post(Action Action)
        {
            lock (Unhandled) Start();
            // BeginInvoke returns at once. It is used for clicks that open modal boxes, which
            // would keep Invoke from returning.
            Dispatcher.BeginInvoke(Action);
        }

        /// <summary>The editor as Program.Main builds it, shown, with Plik > Nowy done when asked.</summary>
        public static MainInterface Editor(bool New = true)
        {
            return Run(() =>
            {
                // This is cleared for each new editor, so errors from an earlier test do not carry
                // over.
                lock (Unhandled) Unhandled.Clear();
                MainInterface Mi = new MainInterface();
                // Code that reaches the editor through Program.mi gets this instance.
                Program.mi = Mi;
                Mi.Show();
                if (New) Menu(Mi, "NewCallaviaItem").PerformClick();
                return Mi;
            });
        }

        public static void Close(MainInterface Mi)
        {
            Run(() =>
            {
                // The port is closed before Dispose, so the protocol threads stop calling into a
                // disposed form.
                Field<ProtocolCallavia>(Mi, "Protocol").ClosePort();
                Mi.Dispose();
            });
        }

        public static ToolStripMenuItem Menu(MainInterface Mi, string Name)
        {
            // Only top items and their direct drop-down items are searched; deeper items throw.
            foreach (ToolStripMenuItem Top in Mi.MainMenuStrip.Items)
                foreach (ToolStripItem Item in Top.DropDownItems)
                    if (Item.Name == Name)
                        return (ToolStripMenuItem)Item;
            throw new ArgumentException(Name);
        }

        public static T Find<T>(Control Root, string Name) where T : Control
        {
            return Root.Controls.Find(Name, true).OfType<T>().First();
        }

        public static string Log(MainInterface Mi)
        {
            return Run(() => Find<TextBox>(Mi, "TextBox").Text);
        }

        public static byte[] Flash(MainInterface Mi)
        {
            // This is the editor's own array, so writes to it change the editor's image.
            return Field<byte[]>(Mi, "Flash");
        }

        public static byte[] Bytes(MainInterface Mi, int Offset, int Count)
        {
            return Flash(Mi).Skip(Offset).Take(Count).ToArray();
        }

        public static T Field<T>(object Owner, string Name)
        {
            // A missing field name makes GetField return null, and GetValue then throws
            // NullReferenceException.
            return (T)Owner.GetType().GetField(Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Owner);
        }

        public static object Call(object Owner, string Name, params object[] Args)
        {
            // This takes the first method with a matching count and types. A null argument matches
            // any parameter type.
            MethodInfo Method = Owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == Name && m.GetParameters().Length == Args.Length
                    && m.GetParameters().Select((p, i) => Args[i] == null || p.ParameterType.IsInstanceOfType(Args[i])).All(b => b));
            try
            {
                return Method.Invoke(Owner, Args);
            }
            catch (TargetInvocationException e)
            {
                // The inner exception is rethrown so assertions see the editor's own exception.
                throw e.InnerException;
            }
        }

        /// <summary>Selects a node of the "Flash" tree as a click does.</summary>
        public static void Select(MainInterface Mi, string Node)
        {
            TreeView Tv = Field<TreeView>(Mi, "TV");
            Tv.SelectedNode = Nodes(Tv.Nodes).First(n => n.Name == Node);
            // A user's next click comes after the 1 ms hide timer has stopped itself, as here.
            System.Timers.Timer Clock = Field<System.Timers.Timer>(Mi, "Clock");
            // The wait for Clock to stop is capped at about 1 s, then DoEvents handles what was
            // posted meanwhile.
            for (int i = 0; Clock.Enabled && i < 1000; i++) Thread.Sleep(1);
            Thread.Sleep(20);
            Application.DoEvents();
        }

        public static IEnumerable<TreeNode> Nodes(TreeNodeCollection Level)
        {
            foreach (TreeNode Node in Level)
            {
                yield return Node;
                foreach (TreeNode Child in Nodes(Node.Nodes))
                    yield return Child;
            }
        }

        /// <summary>The table of a section.</summary>
        public static DataGridView Grid(MainInterface Mi, string Section)
        {
            return Field<List<DataGridView>>(Mi, "Grids").First(g => g.Name == Section);
        }

        /// <summary>Column of a variable, as InitializeEditor names it.</summary>
        public static string Col(MainInterface Mi, string Section, string Name)
        {
            return "Col" + (int)Call(Mi, "VarToI", Section, Name);
        }

        /// <summary>Types a value into a table cell and leaves it, through the grid's own validation events.</summary>
        public static void Edit(MainInterface Mi, DataGridView Grid, string Column, int Row, object Value)
        {
            Grid.CurrentCell = Grid[Column, Row];
            Grid.BeginEdit(false);
            Grid.EditingControl.Text = Value.ToString();
            // Moving to column 0 ends the edit and runs validation. If Column is already column 0
            // the cell does not change.
            Grid.CurrentCell = Grid[0, Row];
        }

        /// <summary>Raises a control's event through its protected On... method, as the window system does.</summary>
        public static void Raise(object Target, string Method, EventArgs Args)
        {
            for (Type T = Target.GetType(); T != null; T = T.BaseType)
            {
                // The most derived declaration wins, and its parameter must be exactly the runtime
                // type of Args.
                MethodInfo On = T.GetMethod(Method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly, null, new[] { Args.GetType() }, null);
                if (On != null) { On.Invoke(Target, new object[] { Args }); return; }
            }
            throw new ArgumentException(Method);
        }

        /// <summary>Clicks a cell's tick box with the left button as the window system does: the button goes down and up,
        /// through WndProc, on whatever control lies topmost at the centre of the box (a label laid over it takes the click).</summary>
        public static void Click(DataGridView Grid, int Column, int Row)
        {
            Rectangle Box = Grid[Column, Row].ContentBounds;
            // This is the centre of the content box in grid coordinates: the cell's display
            // position plus the box offset and half its size.
            Point At = Grid.GetCellDisplayRectangle(Column, Row, false).Location + new Size(Box.X + Box.Width / 2, Box.Y + Box.Height / 2);
            Control Target = Grid.GetChildAtPoint(At, GetChildAtPointSkip.Invisible) ?? Grid;
            // When a child control takes the point, the coordinates are made relative to that
            // child.
            if (Target != Grid) At -= new Size(Target.Location);
            MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (int Msg in new[] { 0x0201, 0x0202 }) // WM_LBUTTONDOWN, WM_LBUTTONUP
                WndProc.Invoke(Target, new object[] { Message.Create(Target.Handle, Msg, (IntPtr)(Msg == 0x0201 ? 1 : 0), (IntPtr)((At.Y << 16) | At.X)) });
        }

        /// <summary>Picks an item of a flow-panel combo: enter, choose, leave.</summary>
        public static void Choose(Cell Cell, string Text)
        {
            Raise(Cell.Combo, "OnEnter", EventArgs.Empty);
            Cell.Combo.SelectedItem = Text;
            Raise(Cell.Combo, "OnValidated", EventArgs.Empty);
        }

        /// <summary>Types into a flow-panel text box: enter, type, leave.</summary>
        public static void Type(Cell Cell, string Text)
        {
            Raise(Cell.Box, "OnEnter", EventArgs.Empty);
            Cell.Box.Text = Text;
            Raise(Cell.Box, "OnValidated", EventArgs.Empty);
        }

        /// <summary>Waits until the condition holds, failing after the timeout.</summary>
        public static void WaitFor(Func<bool> Condition, int Milliseconds = 15000)
        {
            DateTime End = DateTime.Now.AddMilliseconds(Milliseconds);
            // The condition runs on the UI thread; the sleep is on the test thread, so the UI
            // keeps processing meanwhile.
            while (!Run(Condition))
            {
                // The timeout is checked only after a false result, so the condition is always
                // evaluated at least once.
                Assert.True(DateTime.Now < End, "Przekroczono czas oczekiwania");
                Thread.Sleep(50);
            }
        }

        /// <summary>The open modal form of the given kind (a MessageBox is a Form under Mono), or null.</summary>
        public static Form Dialog(Func<Form, bool> Which)
        {
            return Run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && Which(f)));
        }

        /// <summary>Answers the next message box of the editor with the given result and returns its text
        /// (Mono's MessageBox is a Form that keeps the text in msgbox_text).</summary>
        public static string Answer(DialogResult Result)
        {
            Form Box = null;
            // Boxes are recognised by the editor's title alone, so any visible form with that
            // title matches.
            WaitFor(() => (Box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Edytor pamięci Callavia")) != null);
            return Run(() =>
            {
                string Text = (string)Box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Box);
                // Setting DialogResult on a modal form closes it and ends its ShowDialog with
                // Result.
                Box.DialogResult = Result;
                return Text;
            });
        }
    }
}
