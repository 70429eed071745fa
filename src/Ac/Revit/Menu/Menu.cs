using System.Collections.Generic;
using System.Drawing;
using Autodesk.Revit.UI;

namespace Ac.Revit.Menu
{
    /// <summary>
    /// A ribbon panel and the pull-down buttons on it; built by MenuCreator.Create.
    /// </summary>
    public class Panel
    {
        public Panel(string id, string name)
        {
            Name = name;
        }

        public string Name { get; }
        public List<DropDownButton> Items { get; } = new List<DropDownButton>();
    }

    /// <summary>
    /// An entry of a pull-down button: a command or a separator.
    /// </summary>
    public abstract class MenuItem
    {
    }

    public class Separator : MenuItem
    {
    }

    /// <summary>
    /// A push button that runs the class className of the assembly at assemblyPath.
    /// </summary>
    public class Command : MenuItem
    {
        public Command(string name, string text, string assemblyPath, string className, Bitmap image)
        {
            Name = name;
            Text = text;
            AssemblyPath = assemblyPath;
            ClassName = className;
            Image = image;
        }

        public string Name { get; }
        public string Text { get; }
        public string AssemblyPath { get; }
        public string ClassName { get; }
        public Bitmap Image { get; }
    }

    /// <summary>
    /// A pull-down button of a panel.
    /// </summary>
    public class DropDownButton
    {
        public DropDownButton(string id, string text)
        {
            Id = id;
            Text = text;
        }

        public string Id { get; }
        public string Text { get; }
        public Bitmap LargeImage { get; set; }
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        /// <summary>
        /// The ribbon's button, once MenuCreator.Create has built it.
        /// </summary>
        public PulldownButton CreatedButton { get; internal set; }
    }
}
