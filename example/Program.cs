using System;
using System.Drawing;
using System.Windows.Forms;
using FSLib.Network.Http;
using FSLib.Windows.Controls;
using FSLib.Windows.Controls.Common;
using FSLib.Windows.Dialogs;
using FSLib.Windows.Utils;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // With a URL: fetch it and print the page's text.
        if (args.Length > 0)
        {
            Console.WriteLine(new Client().GetString(args[0]));
            return;
        }

        var form = new Form { Text = "FSLib example", ClientSize = new Size(560, 330) };

        // A list whose move buttons follow the selection.
        var list = new OrderEditListBox { Bounds = new Rectangle(10, 10, 150, 120) };
        list.Items.AddRange(new object[] { "Apple", "Banana", "Cherry", "Date" });
        var first = new Button { Text = "First", Bounds = new Rectangle(170, 10, 70, 25), Enabled = false };
        var up = new Button { Text = "Up", Bounds = new Rectangle(170, 40, 70, 25), Enabled = false };
        var down = new Button { Text = "Down", Bounds = new Rectangle(170, 70, 70, 25), Enabled = false };
        var last = new Button { Text = "Last", Bounds = new Rectangle(170, 100, 70, 25), Enabled = false };
        first.Click += (s, e) => list.MoveFirst();
        up.Click += (s, e) => list.MoveBackward();
        down.Click += (s, e) => list.MoveForward();
        last.Click += (s, e) => list.MoveLast();
        list.ActionValuableChanged += (s, e) =>
        {
            first.Enabled = up.Enabled = e.State.CanMoveUp;
            down.Enabled = last.Enabled = e.State.CanMoveDown;
        };

        // An icon that grows under the pointer and bounces when clicked.
        var art = new Bitmap(64, 64);
        using (Graphics g = Graphics.FromImage(art))
            g.FillEllipse(Brushes.SteelBlue, 4, 4, 56, 56);
        var icon = new DockIcon { Image = art, Location = new Point(280, 40) };
        icon.IconClick += (s, e) => Console.WriteLine("DockIcon clicked");

        // A list view whose double click does not toggle the check boxes.
        var view = new ListViewExtend { CheckBoxes = true, View = View.List, EnableDblClickToCheckItem = false, Bounds = new Rectangle(10, 140, 230, 90) };
        view.Items.Add("Check me");
        view.Items.Add("Or me");

        // The screen colour picker: Space takes the colour under the pointer, Escape cancels.
        var colour = new Label { Bounds = new Rectangle(400, 240, 150, 25), Text = "(no colour)" };
        var pick = new Button { Text = "Pick a screen colour", Bounds = new Rectangle(250, 240, 140, 25) };
        pick.Click += (s, e) =>
        {
            using (var cap = new ScreenColorCap())
                if (cap.ShowDialog() == DialogResult.OK)
                    colour.Text = ColorHelper.TransFormColor2String(cap.SelectedColor, true);
        };

        // Asks the shell for this program's property sheet.
        var props = new Button { Text = "Properties of this program", Bounds = new Rectangle(250, 275, 180, 25) };
        props.Click += (s, e) => SystemFun.ShowFilePropertys(typeof(Program).Assembly.Location);

        form.Controls.AddRange(new Control[] { list, first, up, down, last, icon, view, colour, pick, props });
        Application.Run(form);
    }
}
